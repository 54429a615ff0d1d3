using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using EventBus;
using Ical.Net;
using Ical.Net.DataTypes;
using Ical.Net.Interfaces.DataTypes;
using gartaVia.Models;
using gartaVia.Util;
using gartaVia.Util.DateParser;
using gartaVia.ViewModels;

namespace gartaVia.Views.Time
{
    /// <summary>
    /// The reminder and repeat choices of the date dialogs, on the TimeData that is their
    /// DataContext. Reminders are ticked in a list (timed and all-day tasks have their own) or made
    /// in CustomReminderControl; a repeat is picked from a list or made in CustomRepeatControl,
    /// which answers through the event bus. Each repeat change raises RepeatChanged, with the
    /// CustomRepeatControl as sender when the rule came from it.
    /// </summary>
    public partial class SelectReminderOrRepeatControl
    {
        private static readonly string[] TimeTriggers = { ValvoNixDuration.ON_TIME, "TRIGGER:-PT5M", "TRIGGER:-PT30M", "TRIGGER:-PT1H", "TRIGGER:-P1D" };
        private static readonly string[] AllDayTriggers = { ValvoNixDuration.ON_TIME, "TRIGGER:-P1D", "TRIGGER:-P2D", "TRIGGER:-P3D", "TRIGGER:-P1W" };

        private TimeData _timeData;
        private CustomRepeatControl _customRepeat;
        private bool _isDateSelected;

        public event EventHandler RepeatChanged;

        public SelectReminderOrRepeatControl()
        {
            InitializeComponent();
            IsDateSelected = false;
        }

        /// <summary>Reminders and repeats need a date: the buttons work once one is chosen.</summary>
        public bool IsDateSelected
        {
            get => _isDateSelected;
            set
            {
                _isDateSelected = value;
                SelectReminderButton.IsEnabled = value;
                SelectRepeatButton.IsEnabled = value;
            }
        }

        /// <summary>In the calendar the dialog sits at the foot of a day: its lists open beside the buttons.</summary>
        public void SetCalendarMode()
        {
            foreach (var popup in InnerPopups())
            {
                popup.Placement = PlacementMode.Right;
            }
        }

        /// <summary>A note has reminders but no repeat.</summary>
        public void ShowReminderOnly()
        {
            RepeatGrid.Visibility = Visibility.Collapsed;
        }

        public void DismissInnerPopups()
        {
            foreach (var popup in InnerPopups())
            {
                popup.IsOpen = false;
            }
        }

        private IEnumerable<Popup> InnerPopups()
        {
            return new[] { ReminderPopup, CustomReminderPopup, RepeatPopup, CustomRepeatPopup };
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            SimpleEventBus.GetDefaultEventBus().Register(this);
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (_timeData != null)
            {
                _timeData.PropertyChanged -= OnTimeDataChanged;
            }
            _timeData = DataContext as TimeData;
            if (_timeData != null)
            {
                _timeData.PropertyChanged += OnTimeDataChanged;
            }
            ShowChoices();
        }

        private void OnTimeDataChanged(object sender, PropertyChangedEventArgs e)
        {
            ShowChoices();
        }

        private bool IsAllDay => _timeData?.IsAllDay ?? true;

        private void ShowChoices()
        {
            var reminders = _timeData?.Reminders ?? new List<TaskReminderModel>();
            ReminderText.Text = reminders.Count == 0
                ? Utils.GetString("Center_Choose_Remind_Popup_Button_Content")
                : string.Join(", ", reminders.Select(r => TriggerText(r.trigger, IsAllDay)));
            var repeat = new RRuleUtils(_timeData?.RepeatFlag, _timeData?.RepeatFrom, _timeData?.StartDate).RRule2String();
            RepeatText.Text = string.IsNullOrEmpty(repeat) ? Utils.GetString("Center_Choose_Repeat_Popup_Button_Content") : repeat;
        }

        /// <summary>"On time" (or "On the day" for an all-day task), or "30 Minutes early" and the like.</summary>
        public static string TriggerText(string trigger, bool isAllDay)
        {
            var before = Utils.TRIGGER2TimeSpan(trigger);
            if (before <= TimeSpan.Zero)
            {
                return isAllDay ? Utils.GetString("Center_Today").Trim() : Utils.GetString("Center_Ontime");
            }
            if (before.TotalDays >= 7 && before.TotalDays % 7 == 0)
            {
                return Before((int)before.TotalDays / 7, "Public_Week", "Public_Weeks");
            }
            if (before.TotalDays >= 1 && before.TotalDays % 1 == 0)
            {
                return Before((int)before.TotalDays, "Public_Day", "Public_Days");
            }
            return before.TotalHours >= 1 && before.TotalHours % 1 == 0
                ? Before((int)before.TotalHours, "Public_Hour", "Public_Hours")
                : Before((int)before.TotalMinutes, "Public_Minute", "Public_Minutes");
        }

        private static string Before(int count, string one, string many)
        {
            return Utils.BuildReminderString(count, Utils.GetString(count == 1 ? one : many), string.Empty);
        }

        private void OnReminderClick(object sender, RoutedEventArgs e)
        {
            DismissInnerPopups();
            if (_timeData == null)
            {
                return;
            }
            ReminderPanel.Children.Clear();
            var chosen = _timeData.Reminders ?? new List<TaskReminderModel>();
            var none = new CheckBox { Content = Utils.GetString("Public_None"), IsChecked = chosen.Count == 0, Margin = new Thickness(4) };
            none.Click += (obj, arg) => SetReminders(new List<TaskReminderModel>());
            ReminderPanel.Children.Add(none);
            var triggers = (IsAllDay ? AllDayTriggers : TimeTriggers).Union(chosen.Select(r => r.trigger)).ToList();
            foreach (var trigger in triggers)
            {
                var item = new CheckBox { Content = TriggerText(trigger, IsAllDay), IsChecked = chosen.Any(r => r.trigger == trigger), Margin = new Thickness(4) };
                item.Click += (obj, arg) => ToggleReminder(trigger, item.IsChecked == true);
                ReminderPanel.Children.Add(item);
            }
            var custom = new Button { Content = Utils.GetString("Public_Custom"), Margin = new Thickness(4) };
            custom.Click += (obj, arg) => ShowCustomReminder();
            ReminderPanel.Children.Add(custom);
            ReminderPopup.IsOpen = true;
        }

        private void ToggleReminder(string trigger, bool on)
        {
            var reminders = (_timeData.Reminders ?? new List<TaskReminderModel>()).Where(r => r.trigger != trigger).ToList();
            if (on)
            {
                reminders.Add(new TaskReminderModel { id = Utils.GetGuid(), trigger = trigger });
            }
            SetReminders(reminders);
        }

        private void SetReminders(List<TaskReminderModel> reminders)
        {
            _timeData.Reminders = reminders;
            ReminderPopup.IsOpen = false;
        }

        private void ShowCustomReminder()
        {
            ReminderPopup.IsOpen = false;
            var control = new CustomReminderControl(IsAllDay);
            control.OnCancel += (obj, arg) => CustomReminderPopup.IsOpen = false;
            control.OnSave += (obj, trigger) =>
            {
                CustomReminderPopup.IsOpen = false;
                if (!string.IsNullOrEmpty(trigger) && (_timeData.Reminders == null || _timeData.Reminders.All(r => r.trigger != trigger)))
                {
                    ToggleReminder(trigger, true);
                }
            };
            CustomReminderPopup.Child = new Border { Child = control, Background = (System.Windows.Media.Brush)FindResource("popup_item_background") };
            CustomReminderPopup.IsOpen = true;
        }

        private void OnRepeatClick(object sender, RoutedEventArgs e)
        {
            DismissInnerPopups();
            if (_timeData == null)
            {
                return;
            }
            RepeatPanel.Children.Clear();
            AddRepeatItem(Utils.GetString("Public_None"), () => SetRepeat(string.Empty, string.Empty));
            AddRepeatItem(Utils.GetString("Repeat_Daily"), () => SetRepeat(Rule(FrequencyType.Daily), "2"));
            AddRepeatItem(Utils.GetString("Repeat_Weekly"), () => SetRepeat(Rule(FrequencyType.Weekly), "2"));
            AddRepeatItem(Utils.GetString("Repeat_Weekdays"), () => SetRepeat(Rule(FrequencyType.Weekly,
                DayOfWeek.Monday, DayOfWeek.Tuesday, DayOfWeek.Wednesday, DayOfWeek.Thursday, DayOfWeek.Friday), "2"));
            AddRepeatItem(Utils.GetString("Repeat_Monthly"), () => SetRepeat(Rule(FrequencyType.Monthly), "2"));
            AddRepeatItem(Utils.GetString("Repeat_Yearly"), () => SetRepeat(Rule(FrequencyType.Yearly), "2"));
            AddRepeatItem(Utils.GetString("Repeat_Lunar_Yearly"), () => SetRepeat(RepeatUtils.GetLunarRepeatFlag(_timeData.StartDate ?? DateTime.Today), "2"));
            AddRepeatItem(Utils.GetString("Public_Custom"), ShowCustomRepeat);
            RepeatPopup.IsOpen = true;
        }

        private void AddRepeatItem(string text, Action choose)
        {
            var item = new Button { Content = text, HorizontalContentAlignment = HorizontalAlignment.Left, Margin = new Thickness(4) };
            item.Click += (obj, arg) => choose();
            RepeatPanel.Children.Add(item);
        }

        private static string Rule(FrequencyType frequency, params DayOfWeek[] days)
        {
            var pattern = new RecurrencePattern { Frequency = frequency, Interval = 1 };
            if (days.Length > 0)
            {
                pattern.ByDay = days.Select(d => (IWeekDay)new WeekDay(d)).ToList();
            }
            return "RRULE:" + pattern;
        }

        private void SetRepeat(string repeatFlag, string repeatFrom)
        {
            RepeatPopup.IsOpen = false;
            _timeData.RepeatFlag = repeatFlag;
            _timeData.RepeatFrom = repeatFrom;
            RepeatChanged?.Invoke(this, EventArgs.Empty);
        }

        private void ShowCustomRepeat()
        {
            RepeatPopup.IsOpen = false;
            var repeatFrom = _timeData.RepeatFrom == "1" ? "1" : "0";
            var repeatFlag = _timeData.RepeatFlag != null && _timeData.RepeatFlag.StartsWith("RRULE:") ? _timeData.RepeatFlag : string.Empty;
            _customRepeat = new CustomRepeatControl(repeatFrom, repeatFlag);
            CustomRepeatPopup.Child = new Border { Child = _customRepeat, Background = (System.Windows.Media.Brush)FindResource("popup_item_background") };
            CustomRepeatPopup.IsOpen = true;
        }

        /// <summary>The rule made in the open CustomRepeatControl; the bus posts it from another thread.</summary>
        [EventSubscriber]
        public void HandleEvent(CustomRepeatEvent repeatEvent)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                if (!CustomRepeatPopup.IsOpen || _timeData == null)
                {
                    return;
                }
                CustomRepeatPopup.IsOpen = false;
                _timeData.RepeatFlag = repeatEvent.Rule;
                _timeData.RepeatFrom = repeatEvent.RepeatFrom;
                RepeatChanged?.Invoke(_customRepeat, EventArgs.Empty);
            }));
        }

        [EventSubscriber]
        public void HandleEvent(CustomRepeatCloseEvent closeEvent)
        {
            Dispatcher.BeginInvoke(new Action(() => CustomRepeatPopup.IsOpen = false));
        }
    }
}
