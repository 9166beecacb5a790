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

    private void UserControl_Loaded(object sender, RoutedEventArgs e)
    {
        var window = Window.GetWindow(this);
        window.Closed += SettingsView_Closed;
    }

    private void SettingsView_Closed(object? sender, EventArgs e) => ((SettingsViewModel)DataContext).CoerceChanges();
}
