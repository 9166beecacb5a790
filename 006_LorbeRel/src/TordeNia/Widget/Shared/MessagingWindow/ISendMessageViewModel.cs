/*
 * Contract for the disposable, cleanable send-message view model: it initialises asynchronously,
 * can be prepopulated for a patient and a conversation's self-booking, and signals window title
 * changes.
 */
using System;
using TordeNia.Widget.Common.ViewModels;
using System.ComponentModel;
using System.Threading.Tasks;
using TordeNia.DataAccess.InTray;
using TordeNia.Widget.BuddyCommon;

namespace TordeNia.Widget.MessagingWindow
{
    public interface ISendMessageViewModel : IViewModel, INotifyPropertyChanged, IDisposable, ICleanable
    {
        string WindowTitle { get; }

        Task InitializeAsync();
        /// <summary>
        /// replyRequested and pqTemplateId are nullable, so callers can leave either one unset.
        /// </summary>
        Task Prepopulate(string patientId,string messageText,string originalMessageId,string originalMessageDate, bool? replyRequested, int? pqTemplateId, ConversationSelfbook selfbook);
        event EventHandler WindowTitleChanged;
    }
}
