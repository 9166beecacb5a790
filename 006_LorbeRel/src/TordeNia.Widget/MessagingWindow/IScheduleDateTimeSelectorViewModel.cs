/*
 * Contract for a schedule date-time picker view model: it resets its date and time, validates hour
 * and minute combo-box items, and raises a back event and a schedule event carrying
 * ScheduleMessageEventArgs.
 */
using TordeNia.Widget.Common.ViewModels;
using System;
using System.ComponentModel;

namespace TordeNia.Widget.MessagingWindow
{
    public interface IScheduleDateTimeSelectorViewModel : IViewModel, INotifyPropertyChanged
    {
        event EventHandler BackButtonClicked;
        event EventHandler<ScheduleMessageEventArgs> ScheduleButtonClicked;
        void ResetDateAndTime();
        bool IsValidHours(ScheduleTimeComboBoxItem selectedItem);
        bool IsValidMinutes(ScheduleTimeComboBoxItem selectedItem);
    }
}
