using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using gartaVia.Models;
using gartaVia.Util;

namespace gartaVia.Views.Calendar
{
    /// <summary>
    /// The top of the week view: the seven days' titles, and their all-day tasks with the tasks
    /// longer than a day as bars over the days they cover. Pressing on a day and releasing on
    /// another opens the form of a new all-day task over those days.
    /// </summary>
    public partial class WeekAllDaySection : UserControl
    {
        private readonly List<WeekAllDayCell> _cells = new List<WeekAllDayCell>();
        private readonly DayCellSelection _selection;
        private readonly List<FrameworkElement> _titles = new List<FrameworkElement>();

        public event EventHandler<TaskBar> TaskAdded;

        /// <summary>
        /// Whether a task is being dragged; the days are not selected meanwhile.
        /// </summary>
        public event Func<bool> IsDragging;

        public WeekAllDaySection()
        {
            InitializeComponent();
            _selection = new DayCellSelection(() => _cells.Select(cell => (DayCellViewModel)cell.DataContext), () => IsDragging?.Invoke() ?? false);
        }

        public void LoadTasks(DateTime pivotDate, List<CalendarDisplayModel> models)
        {
            var startDate = pivotDate.Date.AddDays(-(int)pivotDate.DayOfWeek).AddDays(Utils.GetWeekFromDiff());
            foreach (var element in _cells.Cast<FrameworkElement>().Concat(_titles))
            {
                SectionGrid.Children.Remove(element);
            }
            _cells.Clear();
            _titles.Clear();
            for (var i = 0; i < 7; i++)
            {
                var date = startDate.AddDays(i);
                var title = BuildTitle(startDate, i);
                Grid.SetColumn(title, i + 1);
                SectionGrid.Children.Add(title);
                _titles.Add(title);

                var cell = new WeekAllDayCell(new DayCellViewModel { Date = date, PivotDate = pivotDate });
                cell.TaskBarAdd += OnTaskBarAdd;
                cell.SelectStart += _selection.OnSelectStart;
                cell.SelectEnd += _selection.OnSelectEnd;
                cell.GetSelectStart += _selection.GetSelectStart;
                cell.SelectFinished += _selection.OnSelectFinished;
                Grid.SetRow(cell, 1);
                Grid.SetColumn(cell, i + 1);
                SectionGrid.Children.Add(cell);
                _cells.Add(cell);
            }
            Reload(models);
        }

        private FrameworkElement BuildTitle(DateTime startDate, int day)
        {
            var date = startDate.AddDays(day);
            var color = (Brush)((IValueConverter)FindResource("TitleColorConverter"))
                .Convert(startDate, typeof(Brush), day, CultureInfo.CurrentCulture);
            var holiday = (string)((IValueConverter)FindResource("HolidayTextConverter"))
                .Convert((DateTime?)date, typeof(string), null, CultureInfo.CurrentCulture);
            var panel = new StackPanel { Margin = new Thickness(0, 4, 0, 4) };
            panel.Children.Add(new TextBlock { Text = date.ToString("ddd"), FontSize = 12, Foreground = color, HorizontalAlignment = HorizontalAlignment.Center });
            panel.Children.Add(new TextBlock { Text = date.Day.ToString(), FontSize = 18, Foreground = color, HorizontalAlignment = HorizontalAlignment.Center });
            if (!string.IsNullOrEmpty(holiday))
            {
                panel.Children.Add(new TextBlock { Text = holiday, FontSize = 10, Foreground = color, HorizontalAlignment = HorizontalAlignment.Center });
            }
            return panel;
        }

        /// <summary>
        /// Draws the all-day tasks and those over 24 hours; the others are in the time grid. A
        /// checklist item shows only while its task is open.
        /// </summary>
        public void Reload(List<CalendarDisplayModel> models)
        {
            var allDay = (models ?? new List<CalendarDisplayModel>()).Where(m =>
                (m.type != 1 || m.showItem)
                && (m.isAllDay == true || m.dueDate.HasValue && m.startDate.HasValue && (m.dueDate.Value - m.startDate.Value).TotalHours > 24));
            CalendarHelper.FillDayCells(_cells.Cast<IDayCell>().ToList(), allDay);
            foreach (var cell in _cells)
            {
                cell.Load();
            }
        }

        public IDayCell GetDisplayModelsByDate(DateTime date)
        {
            return _cells.FirstOrDefault(cell => cell.Date.Date == date.Date);
        }

        public void OnTitleChanged(string taskId, string itemId, string title)
        {
            foreach (var model in _cells.SelectMany(cell => ((IDayCell)cell).Models()))
            {
                if (model.TaskId == taskId && (model.ItemId ?? string.Empty) == (itemId ?? string.Empty))
                {
                    model.Title = title;
                }
            }
        }

        private void OnTaskBarAdd(object sender, TaskBar taskBar)
        {
            TaskAdded?.Invoke(this, taskBar);
        }
    }
}
