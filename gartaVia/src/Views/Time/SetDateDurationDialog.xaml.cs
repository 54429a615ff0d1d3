/*
 * Edits a start and due date-time range held in one shared TimeData object, which is also the
 * DataContext for the XAML bindings. Date pickers shown in popups and two time inputs write into
 * that object, and after each change NotifyChanged copies the values back into the time inputs.
 * Checking or unchecking all-day shifts the times and swaps in a different default reminder set.
 * Results leave through the Save, Clear and SwitchDate events rather than return values, and Save
 * passes out the same TimeData instance the dialog has been changing.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using gartaVia.Resource;
using gartaVia.Util;
using gartaVia.ViewModels;

namespace gartaVia.Views.Time
{
    /// <summary>
    /// Interaction logic for SetDateDurationDialog.xaml
    /// </summary>
    public partial class SetDateDurationDialog
    {
        private readonly TimeData _timeData;
        private SelectDateDialog _dueDateDialog;
        /// <summary>
        /// Filled by InitInnerPopups in the constructor, before any click handler can call
        /// CloseInnerPopups on it.
        /// </summary>
        private List<Popup> _innerPopups;
        /// <summary>
        /// OnDateSelected reads SelectEnd from this dialog, so the field is assigned in
        /// StartDateClick before the dialog's events can fire.
        /// </summary>
        private SelectDateDialog _startDateDialog;
        private TimeZoneSelectControl _tz;

        public SetDateDurationDialog(TimeData timeData, bool calendarMode = false, bool showRepeat = true)
        {
            _timeData = timeData;
            // Must come before the later init calls, which touch named XAML controls.
            InitializeComponent();
            InitInnerPopups();
            InitTimeZoneControl(_timeData.TimeZone);
            DataContext = _timeData;
            ReminderOrRepeatControl.IsDateSelected = true;
            InitTimeControl();
            // Calendar mode hides the switch title and the time zone picker and relabels the
            // cancel button.
            if (calendarMode)
            {
                SwitchTitle.Visibility = Visibility.Collapsed;
                CancelButton.Content = Utils.GetString("Cancel");
                ReminderOrRepeatControl.SetCalendarMode();
                TimeZone.Visibility = Visibility.Collapsed;
            }

            ReminderOrRepeatControl.SelectRepeatButton.Visibility = showRepeat ? Visibility.Visible : Visibility.Collapsed;
        }

        private void InitTimeZoneControl(TimeZoneViewModel tzModel)
        {
            // Created only once; its change handler writes each chosen zone straight into
            // _timeData.
            if (_tz == null)
            {
                _tz = new TimeZoneSelectControl(tzModel);
                _tz.OnTimeZoneChanged += (obj, model) =>
                {
                    _timeData.TimeZone = model;
                };
                TimeZoneGrid.Children.Add(_tz);
            }
        }

        public event EventHandler SwitchDate;
        public event EventHandler<TimeData> Save;
        public event EventHandler Clear;


        private void InitTimeControl()
        {
            StartTimeInput.SelectedTimeChanged += OnStartTimeSelected;
            DueTimeInput.SelectedTimeChanged += OnDueTimeSelected;
            // Fills both inputs after the handlers are attached; NotifyChanged's detach and
            // reattach keeps this fill from reaching them as a user edit.
            NotifyChanged();
            StartTimeInput.FocusHourText();
        }



        private void OnAllDayClick(object sender, RoutedEventArgs e)
        {
            // IsChecked is nullable, and an indeterminate null state is handled as unchecked.
            if (AllDayCheckBox.IsChecked != null && AllDayCheckBox.IsChecked.Value)
            {
                CheckAllDay();
            }
            else
            {
                UncheckAllDay();
            }
        }

        private void UncheckAllDay()
        {
            TrySetNextHour(_timeData);
            NotifyChanged();
            _timeData.Reminders = TimeData.GetDefaultTimeReminders();
        }

        private void CheckAllDay()
        {
            // A same-day range is pushed to end a day later; for example 10:00–11:00 on one day
            // becomes 10:00 that day through 11:00 the next. Reminders are replaced with the
            // all-day defaults whether or not the dates moved.
            if (_timeData.StartDate != null && _timeData.DueDate != null && _timeData.StartDate.Value.Date == _timeData.DueDate.Value.Date)
            {
                _timeData.DueDate = _timeData.DueDate.Value.AddDays(1);
                NotifyChanged();
            }

            _timeData.Reminders = TimeData.GetDefaultAllDayReminders();
        }

        private static void TrySetNextHour(TimeData timeData)
        {
            if (timeData.StartDate != null && timeData.DueDate != null)
            {
                var start = timeData.StartDate.Value;
                var due = timeData.DueDate.Value;
                // Only ranges where both ends sit at 00:00 are changed. The current hour is put on
                // each date, then start gets one hour added and due gets two, so at 14:20 the
                // start lands an hour past 14 and the due two hours past it.
                if (start.Hour == 0 && start.Minute == 0 && due.Hour == 0 && due.Minute == 0) //already all day
                {
                    var hour = DateTime.Now.Hour;
                    timeData.StartDate = timeData.StartDate.Value.SetHourAndMinuteOnly(hour).AddHours(1);
                    timeData.DueDate = timeData.DueDate.Value.SetHourAndMinuteOnly(hour).AddHours(2);
                }
            }
        }


        /// <summary>
        /// The except flags skip the input the user just edited, so its own text is not
        /// overwritten. Each assignment is bracketed by RemoveTextChange and AddTextChange so that
        /// setting SelectedTime does not count as typed input.
        /// </summary>
        private void NotifyChanged(bool exceptStart = false, bool exceptDue = false)
        {
            if (_timeData.StartDate != null && !exceptStart)
            {
                StartTimeInput.RemoveTextChange();

                StartTimeInput.SelectedTime = _timeData.StartDate.Value;

                StartTimeInput.AddTextChange();
            }

            if (_timeData.DueDate != null && !exceptDue)
            {
                DueTimeInput.RemoveTextChange();
                DueTimeInput.SelectedTime = _timeData.DueDate.Value;
                DueTimeInput.AddTextChange();
            }
        }

        private void InitInnerPopups()
        {
            StartTimeInput.DropdownPopup.HorizontalOffset = -25;
            DueTimeInput.DropdownPopup.HorizontalOffset = -25;
            // All four popups are closed together whenever another one is about to open.
            _innerPopups = new List<Popup>
            {
                StartDatePopup,
                EndDatePopup,
                StartTimeInput.DropdownPopup,
                DueTimeInput.DropdownPopup
            };
        }

        private void StartDateClick(object sender, MouseButtonEventArgs e)
        {
            PrepareOpenPopup(e);
            // A new picker is built on each click, seeded with the current range so the selection
            // can be drawn.
            _startDateDialog = new SelectDateDialog(StartDatePopup,
                new DurationModel {SelectedDate = _timeData.StartDate, SelectionStart = _timeData.StartDate, SelectionEnd = _timeData.DueDate}, true, true);
            _startDateDialog.SelectDate += SelectStartDate;
            _startDateDialog.SelectDateAndSave += SelectStartDateAndSave;
            _startDateDialog.Show();
        }

        private void SelectStartDateAndSave(object sender, DateTime e)
        {
            OnDateSelected(e);
            // SaveClick ignores its arguments, so passing nulls here is enough.
            SaveClick(null, null);
        }

        private void PrepareOpenPopup(RoutedEventArgs e)
        {
            // Marking the click handled stops it bubbling on to handlers of enclosing elements.
            e.Handled = true;
            CloseInnerPopups();
        }

        private void EndDateClick(object sender, MouseButtonEventArgs e)
        {
            PrepareOpenPopup(e);
            _dueDateDialog = new SelectDateDialog(EndDatePopup,
                new DurationModel {SelectedDate = _timeData.DueDate, SelectionStart = _timeData.StartDate, SelectionEnd = _timeData.DueDate}, false, true);
            _dueDateDialog.SelectDate += SelectDueDate;
            _dueDateDialog.Show();
        }


        private void SelectStartDate(object sender, DateTime date)
        {
            OnDateSelected(date);
        }

        private void OnDateSelected(DateTime date)
        {
            // The picked value replaces the whole start DateTime, and the picker's own end value,
            // when present, replaces the due date.
            _timeData.StartDate = date;
            if (_timeData.StartDate != null)
            {
                StartTimeInput.SelectedTime = _timeData.StartDate.Value;
            }

            if (_startDateDialog.SelectEnd != null)
            {
                _timeData.DueDate = _startDateDialog.SelectEnd.Value;
            }

            NotifyChanged();
        }

        private void SelectDueDate(object sender, DateTime date)
        {
            // Only the date part of due changes and its time of day stays; with no due date yet,
            // the picked date is used as is.
            _timeData.DueDate = (_timeData.DueDate ?? date).SetDateOnly(date);
            if (_dueDateDialog.SelectStart != null)
            {
                _timeData.StartDate = _dueDateDialog.SelectStart.Value;
                // In a timed range a start at or after due is pulled back one hour, for example
                // due 09:00 with start 09:00 becomes start 08:00. In an all-day range a due before
                // start becomes start plus one day. A null IsAllDay skips both checks.
                if (_timeData.StartDate >= _timeData.DueDate && _timeData.IsAllDay != null && !_timeData.IsAllDay.Value)
                {
                    _timeData.StartDate = _timeData.DueDate.Value.AddHours(-1);
                }
                if (_timeData.DueDate != null && _timeData.IsAllDay != null && _timeData.IsAllDay.Value && _timeData.DueDate < _timeData.StartDate)
                {
                    _timeData.DueDate = _timeData.StartDate.Value.AddDays(1);
                }
            }

            NotifyChanged();
        }


        private void CancelClick(object sender, RoutedEventArgs e)
        {
            // Raised with null event args; the listener decides what clearing means.
            Clear?.Invoke(this, null);
        }

        private async void SaveClick(object sender, RoutedEventArgs e)
        {
            // All-day ranges are always saved in the local time zone.
            if (_timeData.IsAllDay.GetValueOrDefault())
            {
                _timeData.TimeZone = TimeZoneData.LocalTimeZoneModel;
            }
            DueTimeInput.FocusEmpty();
            StartTimeInput.FocusEmpty();
            // Focus is first moved off both time inputs, and this await lets work triggered by
            // that focus change run before Save hands out _timeData.
            await Task.Delay(100);
            Save?.Invoke(this, _timeData);
        }


        private void StartTimeClick(object sender, MouseButtonEventArgs e)
        {
            PrepareOpenPopup(e);
            StartTimeInput.ClearSelection();
            e.Handled = true;
        }

        private async void OnStartTimeSelected(object sender, DateTime time)
        {
            if (_timeData.StartDate != null)
            {
                // Only hour and minute change. If the new start passes due, due follows one hour
                // later, for example start 15:30 against due 11:00 gives due 16:30. With no due
                // date the lifted comparison is false and due stays null.
                _timeData.StartDate = _timeData.StartDate.Value.SetHourAndMinuteOnly(time.Hour, time.Minute);
                if (_timeData.StartDate > _timeData.DueDate)
                {
                    _timeData.DueDate = _timeData.StartDate.Value.AddHours(1);
                }
                NotifyChanged(true);
            }
        }


        private void EndTimeClick(object sender, MouseButtonEventArgs e)
        {
            PrepareOpenPopup(e);
            DueTimeInput.ClearSelection();
            e.Handled = true;
        }

        private void OnDueTimeSelected(object sender, DateTime time)
        {
            // Runs only when IsAllDay is explicitly false, so due times are ignored for all-day
            // and unknown states.
            if (_timeData.DueDate != null && _timeData.IsAllDay != null && !_timeData.IsAllDay.Value)
            {
                var dueDate = _timeData.DueDate.Value.SetHourAndMinuteOnly(time.Hour, time.Minute);
                // A start after the new due is moved one hour before it, and the due input is
                // skipped on refresh because it holds the user's entry.
                if (_timeData.StartDate > dueDate)
                {
                    _timeData.StartDate = dueDate.AddHours(-1);
                }
                _timeData.DueDate = dueDate;
                NotifyChanged(false, true);
            }
        }

        private void SwitchDateOrDurationClick(object sender, MouseButtonEventArgs e)
        {
            // Only closes the other popups and consumes the click.
            PrepareOpenPopup(e);
        }

        private void PopupClick(object sender, MouseButtonEventArgs e)
        {
            // A click anywhere on the outer popup closes every inner popup and drops any
            // highlighted time text.
            CloseInnerPopups();
            StartTimeInput.ClearSelection();
            DueTimeInput.ClearSelection();
        }

        private void CloseInnerPopups()
        {
            foreach (var popup in _innerPopups)
            {
                // Only open popups are changed, so closed ones get no redundant IsOpen writes.
                if (popup.IsOpen)
                {
                    popup.IsOpen = false;
                }
            }
        }

        private void SwitchDurationClick(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            // The listener decides how to switch modes; this dialog only raises the event with
            // null args.
            SwitchDate?.Invoke(this, null);
        }
    }
}
