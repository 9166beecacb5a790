/*
 * Contract for a disposable, notifying view model for the no-patient state, exposing a
 * refresh-error flag, a diagnostics command and a help URL.
 */
using TordeNia.Widget.Common.ViewModels;
using System;
using System.ComponentModel;
using System.Windows.Input;

namespace TordeNia.Widget.MessagingWindow
{
    public interface INoPatientViewModel : IViewModel, INotifyPropertyChanged, IDisposable
    {
        bool HasPatientRefreshError { get; }

        ICommand ShowDiagnosticsCommand { get; }

        string HelpUrl { get; }
    }
}
