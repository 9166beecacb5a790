/*
 * Declares a bindable, disposable toolbar view model whose contract is eight parameterless events,
 * one per toolbar action such as help, minimize, log off or close. The subscriber decides what
 * each event does.
 */
using System;
using System.ComponentModel;
using TordeNia.Widget.Common.ViewModels;

namespace TordeNia.Widget.Toolbar
{
    public interface IBuddyToolbarViewModel : IViewModel, INotifyPropertyChanged, IDisposable
    {
        event EventHandler PQViewerRequested;
        event EventHandler CampaignsRequested;
        event EventHandler HelpRequested;
        event EventHandler MinimizeRequested;
        event EventHandler LogOffRequested;
        event EventHandler CloseRequested;
        event EventHandler PatientListRequested;
        event EventHandler NHSServiceDirectoryRequested;
    }
}
