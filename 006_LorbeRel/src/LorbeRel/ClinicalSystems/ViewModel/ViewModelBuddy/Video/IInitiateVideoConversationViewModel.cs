/*
 * Declares a disposable, cleanable view model for starting a video conversation, prefilled
 * asynchronously from a patient id and an earlier message's text, id and date.
 */
using TordeNia.Widget.Common.ViewModels;
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using TordeNia.Widget.BuddyCommon;

namespace TordeNia.Widget.Video
{
    public interface IInitiateVideoConversationViewModel : IViewModel, INotifyPropertyChanged, IDisposable, ICleanable
    {
        Task Prepopulate(string patientId, string messageText, string originalMessageId, string originalMessageDate);
    }
}
