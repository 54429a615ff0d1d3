using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using gartaVia.Util;

namespace gartaVia.Views.Time
{
    /// <summary>
    /// A month calendar for a task's date. A date the user picks raises SelectedDateChanged (a
    /// double click raises SelectDateAndSave as well); a date set from code raises nothing.
    /// RenderRepeat marks the days of the shown month on which the repeat rule falls, from the
    /// selected date on, less the excluded dates, and names the rule below.
    /// </summary>
    public partial class TickDatePicker
    {
        private bool _settingFromCode;
        private HashSet<DateTime> _repeatDays = new HashSet<DateTime>();

        public event EventHandler<DateTime> SelectedDateChanged;
        public event EventHandler<DateTime> SelectDateAndSave;

        public TickDatePicker()
        {
            InitializeComponent();
            Loaded += (sender, e) => RefreshRepeatDays();
        }

        public string RepeatFlag { get; set; }

        public string RepeatFrom { get; set; }

        /// <summary>Days left out of the repeat, as "yyyyMMdd".</summary>
        public List<string> ExDates { get; set; }

        public DateTime? SelectedDate
        {
            get => MonthCalendar.SelectedDate;
            set
            {
                _settingFromCode = true;
                MonthCalendar.SelectedDate = value?.Date;
                if (value.HasValue)
                {
                    MonthCalendar.DisplayDate = value.Value.Date;
                }
                _settingFromCode = false;
            }
        }

        public void RenderRepeat()
        {
            var text = new RRuleUtils(RepeatFlag, RepeatFrom, SelectedDate).RRule2String();
            RepeatText.Text = text;
            RepeatText.Visibility = string.IsNullOrEmpty(text) ? Visibility.Collapsed : Visibility.Visible;
            _repeatDays = RepeatDaysOfMonth(MonthCalendar.DisplayDate);
            MarkRepeatDays();
        }

        private HashSet<DateTime> RepeatDaysOfMonth(DateTime month)
        {
            var days = new HashSet<DateTime>();
            if (SelectedDate == null || string.IsNullOrEmpty(RepeatFlag))
            {
                return days;
            }
            // The calendar shows up to six weeks around the month.
            var first = new DateTime(month.Year, month.Month, 1).AddDays(-7);
            var last = first.AddDays(50);
            var excluded = new HashSet<string>(ExDates ?? new List<string>());
            var day = SelectedDate.Value.Date;
            for (var i = 0; i < 400 && day <= last; i++)
            {
                if (day >= first && !excluded.Contains(day.ToString("yyyyMMdd")))
                {
                    days.Add(day);
                }
                var next = Utils.RRule2NextDateTime(RepeatFlag, day);
                if (Utils.IsEmptyDate(next) || next.Date <= day)
                {
                    break;
                }
                day = next.Date;
            }
            return days;
        }

        private void MarkRepeatDays()
        {
            foreach (var button in DayButtons(MonthCalendar))
            {
                if (button.DataContext is DateTime date && _repeatDays.Contains(date.Date))
                {
                    button.SetResourceReference(ForegroundProperty, "color_primary");
                    button.FontWeight = FontWeights.Bold;
                }
                else
                {
                    button.ClearValue(ForegroundProperty);
                    button.ClearValue(FontWeightProperty);
                }
            }
        }

        private static IEnumerable<CalendarDayButton> DayButtons(DependencyObject parent)
        {
            for (var i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                if (child is CalendarDayButton button)
                {
                    yield return button;
                }
                foreach (var inner in DayButtons(child))
                {
                    yield return inner;
                }
            }
        }

        private void OnSelectedDatesChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!_settingFromCode && MonthCalendar.SelectedDate.HasValue)
            {
                SelectedDateChanged?.Invoke(this, MonthCalendar.SelectedDate.Value);
                // The repeat starts on the picked date.
                RefreshRepeatDays();
            }
        }

        private void OnDisplayDateChanged(object sender, CalendarDateChangedEventArgs e)
        {
            RefreshRepeatDays();
        }

        // After the day buttons of the shown month are laid out.
        private void RefreshRepeatDays()
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                _repeatDays = RepeatDaysOfMonth(MonthCalendar.DisplayDate);
                MarkRepeatDays();
            }), System.Windows.Threading.DispatcherPriority.Loaded);
        }

        // The calendar keeps the mouse after a click on a day, so the next click elsewhere is lost.
        private void OnCalendarMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (Mouse.Captured is CalendarItem)
            {
                Mouse.Capture(null);
            }
        }

        private void OnCalendarDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var element = e.OriginalSource as DependencyObject;
            while (element != null && !(element is CalendarDayButton))
            {
                element = VisualTreeHelper.GetParent(element);
            }
            if ((element as CalendarDayButton)?.DataContext is DateTime date)
            {
                SelectDateAndSave?.Invoke(this, date);
            }
        }
    }
}
