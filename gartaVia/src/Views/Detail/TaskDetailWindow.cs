using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using gartaVia.Dal;
using gartaVia.Models;
using gartaVia.Util;
using gartaVia.ViewModels;

namespace gartaVia.Views.Detail
{
    /// <summary>
    /// A task on its own, beside the calendar or the kanban: an existing task in the detail, or a
    /// new one from the calendar, written as a title and added on Enter (TaskAdded). Only one is
    /// open at a time; it goes when it loses focus, and Disappear tells that it has gone.
    /// </summary>
    public class TaskDetailWindow : Window
    {
        private static TaskDetailWindow _current;
        private TaskDetailViewModel _newTask;
        private string _projectId;

        public event EventHandler<TaskModel> TaskAdded;
        public event EventHandler Disappear;

        public TaskDetailWindow()
        {
            Width = 420;
            Height = 560;
            WindowStyle = WindowStyle.ToolWindow;
            ShowInTaskbar = false;
            WindowStartupLocation = WindowStartupLocation.Manual;
            Detail = new TaskDetailControl();
            Content = Detail;
            Deactivated += (sender, e) => TryClose(false);
            Closed += (sender, e) =>
            {
                if (_current == this)
                {
                    _current = null;
                }
                Disappear?.Invoke(this, EventArgs.Empty);
            };
        }

        public TaskDetailControl Detail { get; }

        public static TaskDetailWindow GetWindow()
        {
            return _current;
        }

        /// <summary>
        /// Shows the task at <paramref name="left"/>, or ending at <paramref name="right"/> where
        /// the screen has no room on the left side's right.
        /// </summary>
        public void Show(string taskId, string itemId, double left, double right)
        {
            Place(left + Width <= SystemParameters.WorkArea.Right ? left : right - Width, System.Windows.Forms.Cursor.Position.Y);
            Detail.Navigate(taskId, itemId, string.Empty, string.Empty, true, false);
            Open();
        }

        /// <summary>
        /// Shows the form of a new task with the dates of <paramref name="initModel"/>, in list
        /// <paramref name="projectId"/> (the inbox when empty), at the margin's left and top.
        /// </summary>
        public void Show(Thickness margin, TaskDetailViewModel initModel, string projectId)
        {
            _newTask = initModel;
            _projectId = string.IsNullOrEmpty(projectId) ? Utils.GetInboxId() : projectId;
            var title = new TextBox { Margin = new Thickness(12), MinHeight = 28, VerticalContentAlignment = VerticalAlignment.Center };
            title.KeyDown += async (sender, e) =>
            {
                if (e.Key != Key.Enter || string.IsNullOrWhiteSpace(title.Text))
                {
                    return;
                }
                e.Handled = true;
                _newTask.Title = title.Text.Trim();
                var task = await AddTask();
                Content = Detail;
                Detail.Navigate(task.id, string.Empty, _projectId, string.Empty, true, false);
            };
            Content = new StackPanel
            {
                Children =
                {
                    new TextBlock { Margin = new Thickness(12, 12, 12, 0), Text = Utils.GetDueDateString(initModel.StartDate ?? DateTime.Today, initModel.IsAllDay) },
                    title
                }
            };
            Height = 140;
            Place(margin.Left, margin.Top);
            Open();
            title.Focus();
        }

        /// <summary>
        /// Closes the window; without <paramref name="force"/> only while nothing in it has the
        /// keyboard focus. Tells whether it closed.
        /// </summary>
        public bool TryClose(bool force)
        {
            if (!force && IsKeyboardFocusWithin)
            {
                return false;
            }
            Close();
            return true;
        }

        private async System.Threading.Tasks.Task<TaskModel> AddTask()
        {
            _newTask.TaskId = Utils.GetGuid();
            _newTask.ProjectId = _projectId;
            var task = await TaskDetailViewModel.ToTaskModel(_newTask);
            task.sortOrder = await TaskDao.GetNewTaskSortOrderInProject(_projectId);
            task.modifiedTime = DateTime.Now;
            await TaskDao.InsertTask(task);
            await SyncStatusDao.AddSyncStatus(task.id, UpdateKind.TaskAdded);
            Height = 560;
            TaskAdded?.Invoke(this, task);
            return task;
        }

        private void Place(double left, double top)
        {
            var area = SystemParameters.WorkArea;
            Left = Math.Max(area.Left, Math.Min(left, area.Right - Width));
            Top = Math.Max(area.Top, Math.Min(top, area.Bottom - Height));
        }

        private void Open()
        {
            if (_current != null && _current != this)
            {
                _current.TryClose(true);
            }
            _current = this;
            Owner = Application.Current.MainWindow;
            Show();
            Activate();
        }
    }
}
