/*
 * Code-behind for hour and minute combo boxes used to pick a scheduled time. Preview handlers on
 * both boxes mark mouse-wheel and key events as handled while the control is disabled, so neither
 * value changes by scrolling or typing. Private validators pass the selected items to the view
 * model held in DataContext.
 */
using System.Windows.Controls;
using System.Windows.Input;

namespace TordeNia.Widget.MessagingWindow;

/// <summary>
/// Interaction logic for ScheduledDateTimeSelectorView.xaml.
/// </summary>
public partial class ScheduledDateTimeSelectorView : UserControl
{
    public ScheduledDateTimeSelectorView()
    {
        InitializeComponent();
        // This runs after InitializeComponent because the named combo boxes exist only once the
        // XAML is loaded.
        HoursComboBox.PreviewMouseWheel += HoursComboBox_PreviewMouseWheel;
        HoursComboBox.PreviewKeyDown += HoursComboBox_PreviewKeyDown;

        MinutesComboBox.PreviewMouseWheel += MinutesComboBox_PreviewMouseWheel;
        MinutesComboBox.PreviewKeyDown += MinutesComboBox_PreviewKeyDown;
    }

    private void MinutesComboBox_PreviewKeyDown(object sender, KeyEventArgs e)
    {
        if (!IsEnabled)
        {
            e.Handled = true;
        }
    }

    private void MinutesComboBox_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
    {
        if (!IsEnabled)
        {
            e.Handled = true;
        }
    }

    private bool ValidateMinutes()
    {
        // The cast throws if DataContext is another type, and a selected item that is not a
        // ScheduleTimeComboBoxItem arrives as null.
        return ((ScheduledDateTimeSelectorViewModel)DataContext)
            .IsValidMinutes(MinutesComboBox.SelectedItem as ScheduleTimeComboBoxItem);
    }

    private bool ValidateHours()
    {
        return ((ScheduledDateTimeSelectorViewModel)DataContext)
            .IsValidHours(HoursComboBox.SelectedItem as ScheduleTimeComboBoxItem);
    }

    private void HoursComboBox_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
    {
        if (!IsEnabled)
        {
            e.Handled = true;
        }
    }

    private void HoursComboBox_PreviewKeyDown(object sender, KeyEventArgs e)
    {
        if (!IsEnabled)
        {
            e.Handled = true;
        }
    }
}
