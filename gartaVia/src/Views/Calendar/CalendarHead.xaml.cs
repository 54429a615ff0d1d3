using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using gartaVia.Cache;
using gartaVia.Dal;
using gartaVia.Properties;
using gartaVia.Util;
using gartaVia.Views.Config;

namespace gartaVia.Views.Calendar
{
    /// <summary>
    /// The calendar's bar: the month shown (a click picks another), last / today / next, month or
    /// week, the arrange panel, what the calendar shows (completed tasks, checklist items, repeats,
    /// which lists) and more (subscribing to calendars, printing).
    /// </summary>
    public partial class CalendarHead : UserControl
    {
        private DateTime _pivotDate = DateTime.Today;

        public event EventHandler SwitchWeek;
        public event EventHandler SwitchMonth;
        public event EventHandler ArrangeTask;
        public event Func<DateTime> Next;
        public event Func<DateTime> Last;
        public event Func<DateTime> Today;
        public event EventHandler<DateTime> DateSelect;
        public event EventHandler ShowCompletedChanged;
        public event EventHandler ShowSubtasksChanged;
        public event EventHandler ShowRepeatCirclesChanged;
        public event EventHandler ProjectFilterChanged;

        public CalendarHead()
        {
            InitializeComponent();
            MonthButton.IsChecked = Settings.Default.CalendarMode == 0;
            WeekButton.IsChecked = Settings.Default.CalendarMode != 0;
            TitleText.Text = DateUtils.FormatYearMonth(_pivotDate);
        }

        public DateTime PivotDate
        {
            get => _pivotDate;
            set
            {
                _pivotDate = value;
                TitleText.Text = DateUtils.FormatYearMonth(value);
            }
        }

        private void OnLastClick(object sender, RoutedEventArgs e)
        {
            if (Last != null) PivotDate = Last();
        }

        private void OnNextClick(object sender, RoutedEventArgs e)
        {
            if (Next != null) PivotDate = Next();
        }

        private void OnTodayClick(object sender, RoutedEventArgs e)
        {
            if (Today != null) PivotDate = Today();
        }

        private void OnMonthClick(object sender, RoutedEventArgs e)
        {
            SwitchMonth?.Invoke(this, EventArgs.Empty);
        }

        private void OnWeekClick(object sender, RoutedEventArgs e)
        {
            SwitchWeek?.Invoke(this, EventArgs.Empty);
        }

        private void OnArrangeClick(object sender, RoutedEventArgs e)
        {
            ArrangeTask?.Invoke(this, EventArgs.Empty);
        }

        private void OnTitleClick(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
            var picker = new MonthPicker(PivotDate);
            picker.MonthSelected += (o, date) =>
            {
                MonthPickerPopup.IsOpen = false;
                PivotDate = date;
                DateSelect?.Invoke(this, date);
            };
            MonthPickerPopup.Child = picker;
            MonthPickerPopup.IsOpen = true;
        }

        #region options

        private void OnOptionClick(object sender, RoutedEventArgs e)
        {
            var menu = new ContextMenu { PlacementTarget = OptionButton, Placement = PlacementMode.Bottom };
            menu.Items.Add(BuildOption("CalendarShowCompleted", !Settings.Default.HideComplete, value =>
            {
                Settings.Default.HideComplete = !value;
                Settings.Default.Save();
                ShowCompletedChanged?.Invoke(this, EventArgs.Empty);
            }));
            menu.Items.Add(BuildOption("CalendarShowSubtasks", Settings.Default.ShowSubtasks, value =>
            {
                Settings.Default.ShowSubtasks = value;
                Settings.Default.Save();
                ShowSubtasksChanged?.Invoke(this, EventArgs.Empty);
            }));
            menu.Items.Add(BuildOption("CalendarShowRepeatCircles", Settings.Default.ShowRepeatCircles, value =>
            {
                Settings.Default.ShowRepeatCircles = value;
                Settings.Default.Save();
                ShowRepeatCirclesChanged?.Invoke(this, EventArgs.Empty);
            }));
            menu.Items.Add(BuildListFilter());
            menu.IsOpen = true;
        }

        private static MenuItem BuildOption(string key, bool isChecked, Action<bool> changed)
        {
            var item = new MenuItem { Header = Utils.GetString(key), IsCheckable = true, IsChecked = isChecked };
            item.Click += (sender, e) => changed(item.IsChecked);
            return item;
        }

        /// <summary>
        /// The open lists, each shown in the calendar while checked; the unchecked ones are kept
        /// in the CalendarHiddenProjects setting.
        /// </summary>
        private MenuItem BuildListFilter()
        {
            var lists = new MenuItem { Header = Utils.GetString("CalendarLists") };
            var hidden = TaskDao.GetHiddenProjects();
            foreach (var project in CacheManager.GetProjects().Where(p => p.closed != true && !p.delete_status)
                         .OrderBy(p => p.Isinbox ? 0 : 1).ThenBy(p => p.sortOrder))
            {
                var name = project.Isinbox ? Utils.GetString("Inbox") : project.name;
                lists.Items.Add(BuildOption(name, !hidden.Contains(project.id), value =>
                {
                    var now = TaskDao.GetHiddenProjects();
                    if (value) now.Remove(project.id);
                    else now.Add(project.id);
                    Settings.Default.CalendarHiddenProjects = string.Join(",", now);
                    Settings.Default.Save();
                    ProjectFilterChanged?.Invoke(this, EventArgs.Empty);
                }));
            }
            return lists;
        }

        #endregion

        #region more

        private void OnMoreClick(object sender, RoutedEventArgs e)
        {
            // The menu opens at the mouse, its right edge there.
            new CalMorePopup(() => ShowSubscribe(App.Window), Print).Show(0, 0);
        }

        internal static void ShowSubscribe(Window owner)
        {
            new SubscribeCalendarWindow { Owner = owner }.ShowDialog();
            // The calendars load again: an added address's events show, a removed one's go.
            CalendarHelper.Reload();
            CalendarHelper.GetGridWidget()?.Reload();
        }

        /// <summary>
        /// Prints the view shown; without details the tasks are blocks of color, so that only the
        /// free and the taken times show.
        /// </summary>
        private static void Print(bool showDetail)
        {
            if (!(CalendarHelper.GetCalendar() is FrameworkElement view)) return;
            var dialog = new PrintDialog();
            if (dialog.ShowDialog() != true) return;
            var resources = Application.Current.Resources;
            resources["CalendarTaskTextOpacity"] = showDetail ? 1.0 : 0.0;
            view.UpdateLayout();
            dialog.PrintVisual(view, Utils.GetString("Calendar"));
            resources["CalendarTaskTextOpacity"] = 1.0;
        }

        #endregion
    }
}
