/*
 * A view model for picking a future date, hour and minute for a scheduled message, plus two small
 * types it uses. Hour and minute choices are fixed lists of items whose IsEnabled flags are
 * recomputed from the current time: changing the date re-flags hours, and changing the hour
 * re-flags minutes. Each of these changes rebuilds the chosen date and time and sets IsTimeInPast,
 * and the schedule command can run only while that flag is false. Running it raises
 * ScheduleButtonClicked with the combined date and time, and hands a reset to the dispatch
 * provider. Until ResetDateAndTime or the setters run, hour and minute are null and every item is
 * disabled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TordeNia.Widget.BuddyCommon.Threading;
using TordeNia.Widget.Commands.Application;
using TordeNia.Widget.Common;
using TordeNia.Widget.Common.ViewModels;

namespace TordeNia.Widget.MessagingWindow
{
    public class ScheduledDateTimeSelectorViewModel : ViewModelBase, IScheduleDateTimeSelectorViewModel
    {
        private readonly ITimeProvider _timeProvider;
        private readonly IDispatchProvider _dispatchProvider;
        private DateTime _selectedDate;
        private ScheduleTimeComboBoxItem _scheduleMessageHour;
        private ScheduleTimeComboBoxItem _scheduleMessageMinute;
        private bool _isTimeInPast;

        public ScheduledDateTimeSelectorViewModel(ITimeProvider timeProvider, IDispatchProvider dispatchProvider)
        {
            // Writes the backing field directly, so the SelectedDate setter, with its hour
            // flagging and validation, does not run here.
            DateToday = _selectedDate = timeProvider.Now;
            _timeProvider = timeProvider;
            _dispatchProvider = dispatchProvider;

            ScheduleCommand = new RelayCommand(ExecuteSchedule, CanExecuteSchedule);
            BackCommand = new RelayCommand(ExecuteBack, CanExecuteBack);
            Hours = new List<ScheduleTimeComboBoxItem>();
            Minutes = new List<ScheduleTimeComboBoxItem>();

            InitalizeHoursAndMinute();
        }

        public List<ScheduleTimeComboBoxItem> Hours { get; }
        public List<ScheduleTimeComboBoxItem> Minutes { get; }

        public ScheduleTimeComboBoxItem ScheduleMessageMinute
        {
            get { return _scheduleMessageMinute; }
            set
            {
                // Returns early when Equals reports the item as the current one, so reselecting it
                // neither raises a change notice nor revalidates.
                if (Equals(_scheduleMessageMinute, value))
                    return;
                SetProperty(ref _scheduleMessageMinute, value, nameof(ScheduleMessageMinute));
                ValidateDateTime();
            }
        }

        public ScheduleTimeComboBoxItem ScheduleMessageHour
        {
            get { return _scheduleMessageHour; }
            set
            {
                if (Equals(_scheduleMessageHour, value))
                    return;
                SetProperty(ref _scheduleMessageHour, value, nameof(ScheduleMessageHour));
                // Minutes are re-flagged before validation because the allowed minutes depend on
                // whether the new hour is the current hour of today.
                EnableDisableMinutes();
                ValidateDateTime();
            }
        }

        public DateTime SelectedDate
        {
            get { return _selectedDate; }
            set
            {
                SetProperty(ref _selectedDate, value, nameof(SelectedDate));
                EnableDisableHours();
                ValidateDateTime();
            }
        }

        public DateTime DateToday { get; }

        public bool IsTimeInPast
        {
            get { return _isTimeInPast; }
            set { SetProperty(ref _isTimeInPast, value, nameof(IsTimeInPast)); }
        }

        public bool IsExecutingSchedule { get; set; }

        public RelayCommand ScheduleCommand { get; }
        public RelayCommand BackCommand { get; }

        public void ResetDateAndTime()
        {
            var now = _timeProvider.Now;
            // Selects a time 30 minutes ahead, e.g. 14:45 gives today at 15:15, while 23:50 gives
            // 00:20 on the next day, so the date, hour and minute all come from the shifted value.
            var dateTime = now.AddMinutes(30);
            SelectedDate = dateTime < now ? now : dateTime;
            var selectedHour = dateTime.Hour;
            // SelectedDate is set first so hours are flagged for the new day before one is chosen;
            // a match always exists because Hour is 0–23 and Minute 0–59.
            ScheduleMessageHour = Hours.First(t => t.Value == selectedHour);
            ScheduleMessageMinute = Minutes.First(t => t.Value == dateTime.Minute);
            IsTimeInPast = false;
        }

        public bool IsValidHours(ScheduleTimeComboBoxItem selectedItem)
        {
            // First throws InvalidOperationException when no item has the given value, e.g. an
            // hour outside 0–23.
            return Hours.First(t => t.Value == selectedItem.Value).IsEnabled;
        }

        public bool IsValidMinutes(ScheduleTimeComboBoxItem selectedItem)
        {
            return Minutes.First(t => t.Value == selectedItem.Value).IsEnabled;
        }

        public event EventHandler BackButtonClicked;
        public event EventHandler<ScheduleMessageEventArgs> ScheduleButtonClicked;

        private bool CanExecuteBack(object arg) => true;

        private void ExecuteBack(object obj)
        {
            var eventHandler = BackButtonClicked;
            eventHandler?.Invoke(this, EventArgs.Empty);
        }

        private bool CanExecuteSchedule(object arg) => !IsTimeInPast;

        private void ExecuteSchedule(object obj)
        {
            _dispatchProvider.BeginInvoke(() =>
            {
                ResetDateAndTime();
                IsTimeInPast = false;
            });
            var eventHandler = ScheduleButtonClicked;
            // The event time is built from the current date, hour and minute with seconds set to
            // zero.
            eventHandler?.Invoke(this,
                new ScheduleMessageEventArgs(new DateTime(SelectedDate.Year, SelectedDate.Month, SelectedDate.Day,
                    ScheduleMessageHour.Value, ScheduleMessageMinute.Value, 0)));
        }

        private void InitalizeHoursAndMinute()
        {
            // Items start disabled, and each item's Value equals its list index: hours 0–23,
            // minutes 0–59.
            for (var i = 0; i < 24; i++)
                Hours.Add(new ScheduleTimeComboBoxItem(i, false));
            for (var i = 0; i <= 59; i++)
                Minutes.Add(new ScheduleTimeComboBoxItem(i, false));
        }

        private void EnableDisableHours()
        {
            // For today only hours from the current hour onward are enabled, e.g. at 14:20 hours
            // 14–23; any other date enables all 24.
            if (SelectedDate.Date == _timeProvider.Now.Date)
                Hours.ForEach(t => { t.IsEnabled = t.Value >= _timeProvider.Now.Hour; });
            else
                Hours.ForEach(t => t.IsEnabled = true);
        }

        private void EnableDisableMinutes()
        {
            // Minutes are limited only for today's current hour, e.g. at 14:20 with hour 14
            // selected, minutes 20–59 stay enabled.
            if (SelectedDate.Date == _timeProvider.Now.Date && ScheduleMessageHour.Value == _timeProvider.Now.Hour)
                Minutes.ForEach(t => { t.IsEnabled = t.Value >= _timeProvider.Now.Minute; });
            else
                Minutes.ForEach(t => t.IsEnabled = true);
        }

        private void ValidateDateTime()
        {
            // Nothing is validated until both hour and minute are chosen, which covers the
            // constructor state and the first steps of ResetDateAndTime.
            if (ScheduleMessageHour == null || ScheduleMessageMinute == null)
                return;
            var dateTime = new DateTime(SelectedDate.Year, SelectedDate.Month, SelectedDate.Day,
                ScheduleMessageHour.Value, ScheduleMessageMinute.Value, 0);

            // A difference of zero or less counts as past, e.g. now 10:05:30 with 10:05 chosen
            // gives -30 seconds; because seconds are zero, the current minute is always flagged.
            IsTimeInPast = dateTime - _timeProvider.Now <= TimeSpan.FromMinutes(0);
        }
    }

    /// <summary>
    /// One selectable hour or minute value whose IsEnabled flag raises change notices, so bound
    /// controls can follow it.
    /// </summary>
    public class ScheduleTimeComboBoxItem : ViewModelBase
    {
        private bool _isEnabled;

        public ScheduleTimeComboBoxItem(int value, bool enable)
        {
            Value = value;
            _isEnabled = enable;
        }

        public int Value { get; }

        public bool IsEnabled
        {
            get { return _isEnabled; }
            set { SetProperty(ref _isEnabled, value, nameof(IsEnabled)); }
        }
    }

    public class ScheduleMessageEventArgs : EventArgs
    {
        public readonly DateTime ScheduleTime;

        public ScheduleMessageEventArgs(DateTime scheduleTime)
        {
            ScheduleTime = scheduleTime;
        }
    }
}
