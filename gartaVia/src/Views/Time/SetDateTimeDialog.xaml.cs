/*
 * Edits a TimeData object in place: it becomes the DataContext, seeds the time picker and
 * calendar, and every user change is written straight back into that same instance. The
 * constructor runs InitTime, then InitSelectedDate, then InitShow. InitTime wires the picker and
 * repeat handlers. InitSelectedDate positions the calendar. InitShow hides or reveals parts for
 * the caller's mode. Date picks flow through OnDateSelected and time picks through the picker's
 * SelectedTimeChanged handler. Saving merges the calendar date into StartDate and raises Save with
 * the edited object, while Clear and SwitchDuration are left for the host to handle.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using gartaVia.Resource;
using gartaVia.Util;
using gartaVia.ViewModels;
using gartaVia.Views.Common;

namespace gartaVia.Views.Time
{
    public partial class SetDateTimeDialog
    {
        /// <summary>
        /// The caller's instance, not a copy; Save hands this same object back, so edits are
        /// visible to the caller even without saving.
        /// </summary>
        public TimeData TimeData { get; }
        private Component.SelectTimeDropControl _selectTimeDialog;
        public event EventHandler<TimeData> Save;
        public event EventHandler Clear;
        public event EventHandler SwitchDuration;


        public SetDateTimeDialog(TimeData timeData, bool showRepeat = true, bool showSwitch = true, bool calendarMode = false, bool noteMode = false)
        {
            InitializeComponent();
            TimeData = timeData;
            DataContext = TimeData;
            InitTime();
            InitSelectedDate();
            InitShow(showRepeat, showSwitch, calendarMode, noteMode);
        }

        /// <summary>
        /// The flags only change visibility and modes. Both calendarMode and noteMode collapse
        /// DateOrDurationSwitch, and noteMode also limits the control to reminders.
        /// </summary>
        private void InitShow(bool showRepeat, bool showSwitch, bool calendarMode, bool noteMode)
        {
            if (!showRepeat)
            {
                this.ReminderOrRepeatControl.Visibility = Visibility.Collapsed;
                this.LocalReminderTimeGrid.Visibility = Visibility.Visible;
                // The local-time line has just become visible, so it is filled now; later
                // refreshes happen only while the grid is visible.
                this.ShowSubTaskLocalTime();
            }

            if (!showSwitch)
            {
                this.SwitchGrid.Visibility = Visibility.Collapsed;
                this.TimePointControl.EnableEditTimeZone = false;
            }

            if (calendarMode)
            {
                this.ClearButton.Content = Utils.GetString("Cancel");
                this.DateOrDurationSwitch.Visibility = Visibility.Collapsed;
            }

            if (noteMode)
            {
                this.DateOrDurationSwitch.Visibility = Visibility.Collapsed;
                this.ReminderOrRepeatControl.ShowReminderOnly();
                this.LocalReminderTimeGrid.Visibility = Visibility.Visible;
                this.Title.Visibility = Visibility.Visible;
            }
        }

        private void InitTime()
        {
            // A null IsAllDay takes the else branch like true. A timed task with no StartDate
            // leaves the picker's time and visibility untouched.
            if (TimeData.IsAllDay == false)
            {
                if (TimeData.StartDate != null)
                {
                    TimePointControl.SelectedTime = TimeData.StartDate.Value;
                    TimePointControl.Visibility = Visibility.Visible;
                }
            }
            else
            {
                // All-day tasks get the next hour as a ready default for when the user switches to
                // timed; a floating zone passes an empty zone name.
                TimePointControl.SelectedTime = DateUtils.GetNextHour(TimeData.TimeZone.IsFloat ? "" : TimeData.TimeZone.TimeZoneName);
                TimePointControl.Visibility = Visibility.Collapsed;
            }

            TimePointControl.SelectedTimeChanged += (sender, time) =>
            {
                // Keeps StartDate's date (or today's when unset) and replaces only hour and
                // minute, e.g. an unset start with 14:30 picked becomes today at 14:30.
                TimeData.StartDate = (TimeData.StartDate ?? DateTime.Now).SetHourAndMinuteOnly(time.Hour, time.Minute);
                if (LocalReminderTimeGrid.IsVisible)
                {
                    ShowSubTaskLocalTime();
                }
            };

            TimePointControl.DropdownPopup.HorizontalOffset = LocalSettings.Settings.EnableTimeZone ? -5 : 25;
            TimePointControl.DropdownPopup.VerticalOffset = -17;

            TimePointControl.TimeZone = TimeData.TimeZone;
            TimePointControl.TimeZoneChanged += (sender, tzModel) => { TimeData.TimeZone = tzModel; };
            ReminderOrRepeatControl.RepeatChanged += (sender, obj) =>
            {
                // Computed before the calendar's flag is overwritten below, because the comparison
                // needs the calendar's previous rule.
                var repeatFlagChanged = IsRepeatFlagChanged(this.Calendar.RepeatFlag, TimeData.RepeatFlag) || Calendar.RepeatFrom != TimeData.RepeatFrom;

                Calendar.RepeatFlag = TimeData.RepeatFlag;
                Calendar.RepeatFrom = TimeData.RepeatFrom;
                // Detaching the handler keeps the programmatic SelectedDate change from running
                // OnDateSelected, which would rewrite StartDate and lunar flags.
                Calendar.SelectedDateChanged -= this.OnSelectedDateChanged;
                if (sender is CustomRepeatControl)
                {
                    Calendar.SelectedDate = TimeData.StartDate;
                }
                else if (Calendar.SelectedDate == null)
                {
                    Calendar.SelectedDate = DateTime.Today;
                }
                Calendar.SelectedDateChanged += this.OnSelectedDateChanged;
                if (repeatFlagChanged)
                {
                    // Excluded dates belong to the old rule, so they are dropped only when the
                    // rule or its RepeatFrom really changed.
                    Calendar.ExDates = new List<string>();
                }
                Calendar.RenderRepeat();
            };
        }

        /// <summary>
        /// Does nothing for all-day tasks or an unset start, leaving LocalReminderTime as it was. A
        /// non-local zone with time zones enabled is converted to local time (floating zones are
        /// shown as stored) and labelled as local; otherwise the raw time is shown with an empty
        /// label.
        /// </summary>
        private void ShowSubTaskLocalTime()
        {
            if (!(TimeData.IsAllDay ?? false) && TimeData.StartDate != null)
            {
                LocalReminderTime.Visibility = Visibility.Visible;
                var localTime = TimeData.StartDate.Value;
                var formatString = DateUtils.GetTimeFormatString();
                if (LocalSettings.Settings.EnableTimeZone && TimeData.TimeZone.TimeZoneName != TimeZoneData.LocalTimeZoneModel.TimeZoneName)
                {
                    localTime = TimeData.TimeZone.IsFloat ? TimeData.StartDate.Value : TimeZoneUtils.ToLocalTime(TimeData.StartDate.Value, TimeData.TimeZone.TimeZoneName);
                    LocalReminderTime.Text = string.Format(Utils.GetString("RemindTime"), localTime.ToString("M", App.Ci),
                        localTime.ToString(formatString, App.Ci), Utils.GetString("LocalTimeZone"));
                }
                else
                {
                    LocalReminderTime.Text = string.Format(Utils.GetString("RemindTime"), localTime.ToString("M", App.Ci),
                        localTime.ToString(formatString, App.Ci), "");
                }
            }
        }

        /// <summary>
        /// Null is treated as empty. Appending only a COUNT or UNTIL part is not a change:
        /// "FREQ=DAILY;" to "FREQ=DAILY;COUNT=5" leaves "COUNT=5" and returns false, but any other
        /// difference returns true.
        /// </summary>
        private static bool IsRepeatFlagChanged(string original, string revised)
        {
            original ??= string.Empty;
            revised ??= string.Empty;
            if (original == revised) return false;
            if (revised.StartsWith(original))
            {
                var ext = revised.Substring(original.Length);
                if (ext.ToUpper().StartsWith("COUNT") || ext.ToUpper().StartsWith("UNTIL"))
                {
                    return false;
                }
            }

            return true;
        }

        private void CloseInnerPopups()
        {
            TimePointControl.CloseReminderPopup();
            ReminderOrRepeatControl.DismissInnerPopups();
        }

        private void InitSelectedDate()
        {
            // && binds tighter than ||: a set StartDate qualifies if it is not today or the data
            // is not default, and the calendar then takes the start date, repeat settings and
            // excluded dates.
            if (TimeData.StartDate != null && TimeData.StartDate.Value.Date != DateTime.Today
                    || !TimeData.IsDefault && TimeData.StartDate != null)
            {
                ReminderOrRepeatControl.IsDateSelected = true;
                Calendar.SelectedDate = TimeData.StartDate.Value;
                Calendar.RepeatFrom = TimeData.RepeatFrom;
                Calendar.RepeatFlag = TimeData.RepeatFlag;
                Calendar.ExDates = TimeData.ExDates;
                Calendar.RenderRepeat();
            }
            else
            {
                // Timed tasks, and any non-floating zone, use today's date in the task's zone;
                // otherwise the machine's local today.
                if (TimeData.IsAllDay != null && TimeData.IsAllDay == false || !TimeData.TimeZone.IsFloat)
                {
                    var time = TimeZoneUtils.ToTargetTzTime(DateTime.Now, TimeData.TimeZone.TimeZoneName);
                    Calendar.SelectedDate = time.Date;
                }
                else
                {
                    Calendar.SelectedDate = DateTime.Today;
                }
            }
        }

        private void OnSelectedDateChanged(object sender, DateTime dateTime)
        {
            OnDateSelected(dateTime);
        }

        private void OnDateSelected(DateTime dateTime)
        {
            ReminderOrRepeatControl.IsDateSelected = true;

            // A lunar rule is tied to the chosen day, so it is rebuilt from the new date.
            if (TimeData.RepeatFlag != null && TimeData.RepeatFlag.Contains("LUNAR"))
            {
                TimeData.RepeatFrom = "2";
                TimeData.RepeatFlag = RepeatUtils.GetLunarRepeatFlag(dateTime);
            }

            // Only the date part changes. An unset StartDate stays null here and is filled from
            // the calendar on save.
            if (TimeData.StartDate != null)
            {
                TimeData.StartDate = TimeData.StartDate.Value.SetDateOnly(dateTime);
            }
        }

        private void SelectTimeClick(object sender, RoutedEventArgs e)
        {
            this.TimePointControl.Visibility = Visibility.Visible;
            this.TimePointControl.ToggleReminderPopup();
            this.TimePointControl.FocusHourText();

            // Going from all-day or unset to timed replaces any reminders with the timed defaults
            // and takes the time shown (the next hour) as the start's time.
            if (TimeData.IsAllDay == null || TimeData.IsAllDay == true)
            {
                TimeData.IsAllDay = false;
                TimeData.Reminders = TimeData.GetDefaultTimeReminders();
                var shown = TimePointControl.SelectedTime;
                TimeData.StartDate = (TimeData.StartDate ?? DateTime.Now).SetHourAndMinuteOnly(shown.Hour, shown.Minute);
            }

            // StartDate may just have gained a time, so the local-time line is refreshed.
            if (this.LocalReminderTimeGrid.IsVisible)
            {
                this.ShowSubTaskLocalTime();
            }
        }


        private void OnCancelClick(object sender, RoutedEventArgs e)
        {
            Clear?.Invoke(this, null);
        }

        /// <summary>
        /// Moving focus off a visible picker and waiting 100 ms gives an in-progress time edit the
        /// chance to reach TimeData before StartDate is read.
        /// </summary>
        private async void OnSaveClick(object sender, RoutedEventArgs e)
        {
            if (TimePointControl.IsVisible)
            {
                TimePointControl.FocusEmpty();
                await Task.Delay(100);
            }

            // The calendar's date always wins. An existing StartDate keeps its time of day but
            // takes the calendar's date, and all-day tasks then drop hour and minute.
            TimeData.StartDate ??= Calendar.SelectedDate;
            if (Calendar.SelectedDate != null)
            {
                if (TimeData.StartDate != null)
                {
                    TimeData.StartDate = TimeData.StartDate.Value.SetDateOnly(Calendar.SelectedDate.Value);
                    if (TimeData.IsAllDay ?? false)
                    {
                        TimeData.StartDate = TimeData.StartDate.Value.CropHourAndMinute();
                    }
                }
            }

            Save?.Invoke(this, TimeData);
        }


        private void Grid_MouseEnter(object sender, MouseEventArgs e)
        {
            // The clear-time button is offered only for explicitly timed tasks, not null or
            // all-day ones.
            if (TimeData.IsAllDay != null && TimeData.IsAllDay == false)
                this.ChooseTimePopupClearGrid.Visibility = Visibility.Visible;
        }

        private void Grid_MouseLeave(object sender, MouseEventArgs e)
        {
            this.ChooseTimePopupClearGrid.Visibility = Visibility.Collapsed;
        }

        private void OnClearTimeClick(object sender, MouseButtonEventArgs e)
        {
            // Marked handled so the click does not bubble to parent mouse handlers.
            e.Handled = true;
            TimeData.IsAllDay = true;
            TimeData.Reminders = null;
            // The zone is reset to local only when the local-time line is hidden; otherwise the
            // chosen zone is kept.
            if (!LocalReminderTimeGrid.IsVisible)
            {
                TimeData.TimeZone = TimeZoneData.LocalTimeZoneModel;
            }

            TimePointControl.Visibility = Visibility.Collapsed;
            LocalReminderTime.Visibility = Visibility.Collapsed;
            TimePointControl.HidePopup();
        }

        private void SwitchDurationClick(object sender, RoutedEventArgs e)
        {
            // Returns before marking the event handled, so a failed check does not raise
            // SwitchDuration.
            if (!ProChecker.CheckPro(ProType.Duration)) return;
            e.Handled = true;
            SwitchDuration?.Invoke(this, null);
        }

        /// <summary>
        /// Applies the picked date and saves in one step. Passing nulls is harmless because
        /// OnSaveClick reads neither argument.
        /// </summary>
        private void OnDateSelectedAndSave(object sender, DateTime e)
        {
            OnDateSelected(e);
            OnSaveClick(null, null);
        }
    }
}
