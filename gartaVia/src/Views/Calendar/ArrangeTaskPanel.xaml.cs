using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using gartaVia.Cache;
using gartaVia.Dal;
using gartaVia.Models;
using gartaVia.Util;
using gartaVia.ViewModels;

namespace gartaVia.Views.Calendar
{
    /// <summary>
    /// The open tasks that have no date, by list, beside the calendar: each is dragged onto a day or
    /// a time to give it that date (the views take the drag; TaskAdded hands them each bar).
    /// </summary>
    public partial class ArrangeTaskPanel : UserControl
    {
        public event EventHandler Close;

        public event EventHandler<TaskBar> TaskAdded;

        /// <summary>
        /// The mouse moving over the panel while a bar is dragged from it.
        /// </summary>
        public event EventHandler<MouseEventArgs> DragMove;

        public ArrangeTaskPanel()
        {
            InitializeComponent();
        }

        public void Reload()
        {
            LoadTask();
        }

        public async void DelayReload()
        {
            await Task.Delay(100);
            LoadTask();
        }

        /// <summary>
        /// Notes are left out: they take no date.
        /// </summary>
        public async void LoadTask()
        {
            var projects = CacheManager.GetProjects().Where(p => p.id != null && !p.delete_status)
                .GroupBy(p => p.id).ToDictionary(g => g.Key, g => g.First());
            // A list with no stored row (the inbox before a sign-in stores it) is open, as in TaskDao's
            // calendar queries; its tasks go with the inbox.
            var inbox = projects.Values.FirstOrDefault(p => p.Isinbox) ?? new ProjectModel { Isinbox = true };
            ProjectModel ListOf(TaskModel task) => task.projectId != null && projects.TryGetValue(task.projectId, out var project) ? project : inbox;
            var tasks = (await TaskDao.GetAllUncompletedTasks())
                .Where(t => t.startDate == null && t.kind != "NOTE" && ListOf(t).closed != true)
                .OrderBy(t => ListOf(t).Isinbox ? 0 : 1)
                .ThenBy(t => ListOf(t).sortOrder)
                .ThenBy(t => t.sortOrder)
                .ToList();
            TaskPanel.Children.Clear();
            EmptyText.Visibility = tasks.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
            foreach (var group in tasks.GroupBy(ListOf))
            {
                var project = group.Key;
                var title = new TextBlock
                {
                    Text = project.Isinbox ? Utils.GetString("Inbox") : project.name,
                    Margin = new Thickness(8, 10, 8, 4),
                    FontSize = 12
                };
                title.SetResourceReference(TextBlock.ForegroundProperty, "text_foreground_black_36");
                TaskPanel.Children.Add(title);
                foreach (var task in group)
                {
                    var bar = new TaskBar(new CalendarDisplayViewModel
                    {
                        TaskId = task.id,
                        ItemId = string.Empty,
                        Title = task.title,
                        Color = project.color,
                        Status = task.status,
                        RepeatFlag = task.repeatFlag,
                        RepeatFrom = task.repeatFrom,
                        DateSpan = DateSpanType.Full
                    }, false);
                    TaskPanel.Children.Add(bar);
                    TaskAdded?.Invoke(this, bar);
                }
            }
        }

        public void TaskTitleChanged(string taskId, string title)
        {
            foreach (var bar in TaskPanel.Children.OfType<TaskBar>())
            {
                if (bar.DataContext is CalendarDisplayViewModel model && model.TaskId == taskId)
                {
                    model.Title = title;
                }
            }
        }

        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                DragMove?.Invoke(this, e);
            }
        }

        private void OnCloseClick(object sender, RoutedEventArgs e)
        {
            Close?.Invoke(this, EventArgs.Empty);
        }
    }
}
