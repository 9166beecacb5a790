/*
 * Declares a disposable view model for sending a video invite, built from patient details and
 * message input child view models. Title changes are signalled through WindowTitleChanged, and
 * InitializeAsync prepares it asynchronously.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;

using TordeNia.Widget.Common.ViewModels;
using TordeNia.Widget.MessagingWindow;

namespace TordeNia.Widget.Video
{
    public interface ISendInviteViewModel : IViewModel, INotifyPropertyChanged, IDisposable
    {
        string WindowTitle { get; }
        IPatientDetailsViewModel PatientDetailsViewModel { get; }
        IMessageInputViewModel MessageInputViewModel { get; }

        event EventHandler WindowTitleChanged;

        Task InitializeAsync();
    }
}
