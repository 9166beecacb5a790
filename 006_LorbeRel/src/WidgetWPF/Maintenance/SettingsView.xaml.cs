/*
 * Code-behind for the settings view: the caller sets its view model, and once loaded it hooks the
 * host window's close to coerce pending changes.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace TordeNia.Widget.Maintenance;

public partial class SettingsView : UserControl
{
    public SettingsView()
    {
        InitializeComponent();
    }

    public ISettingsViewModel ViewModel => (ISettingsViewModel)DataContext;

    public void SetViewModel(ISettingsViewModel viewModel)
    {
        DataContext = viewModel;
    }

    private void UserControl_Loaded(object sender, RoutedEventArgs e)
    {
        var window = Window.GetWindow(this);
        window.Closed += SettingsView_Closed;
    }

    /// <summary>
    /// Needs DataContext to be the concrete SettingsViewModel when the window closes, because it
    /// casts to that type.
    /// </summary>
    private void SettingsView_Closed(object? sender, EventArgs e) => ((SettingsViewModel)DataContext).CoerceChanges();
}
