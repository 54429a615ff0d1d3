using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using gartaVia.Models;
using gartaVia.Util;
using gartaVia.Views.MarkDown;

namespace gartaVia.Views.Detail
{
    public delegate void TaskChangedDelegate(string taskId, string itemId, TaskModifyType type);

    public delegate void TaskTagsChangedDelegate(string taskId, List<string> tags);

    /// <summary>
    /// The task detail as the main window, the detail window and the immersive editor hold it: the
    /// detail page, its changes told as TaskChanged with their kind, and a button that opens the
    /// task's content in the immersive editor.
    /// </summary>
    public class TaskDetailControl : UserControl
    {
        private static readonly Regex Tag = new Regex(@"#([^\s#]+)");
        private readonly Button _immersiveButton;
        private string _taskId;

        public event TaskChangedDelegate TaskChanged;
        public event TaskTagsChangedDelegate TaskTagsChanged;
        public event EventHandler<TaskModel> TaskCopied;

        public TaskDetailControl()
        {
            Page = new TaskDetailPage();
            Page.TaskChanged += (sender, taskId) => TaskChanged?.Invoke(taskId, string.Empty, TaskModifyType.TaskStatus);
            Page.TaskTitleChanged += (taskId, title) =>
            {
                TaskChanged?.Invoke(taskId, string.Empty, TaskModifyType.TaskTitle);
                TaskTagsChanged?.Invoke(taskId, Tag.Matches(title ?? string.Empty).Select(match => match.Groups[1].Value).ToList());
            };
            Page.TaskContentChanged += (taskId, text) => TaskChanged?.Invoke(taskId, string.Empty, TaskModifyType.TaskContent);
            Page.CheckItemTitleChanged += (taskId, itemId, title) => TaskChanged?.Invoke(taskId, itemId, TaskModifyType.ItemTitle);
            Page.TaskDeleted += (sender, taskId) => TaskChanged?.Invoke(taskId, string.Empty, TaskModifyType.TaskDelete);
            Page.TaskCopied += (sender, task) => TaskCopied?.Invoke(this, task);

            _immersiveButton = new Button
            {
                Content = Utils.GetString("ImmersiveEdit"),
                HorizontalAlignment = HorizontalAlignment.Right,
                VerticalAlignment = VerticalAlignment.Bottom,
                Margin = new Thickness(0, 0, 100, 10),
                Visibility = Visibility.Collapsed
            };
            _immersiveButton.Click += (sender, e) => new ImmersiveEditor(_taskId) { Owner = Window.GetWindow(this) }.Show();
            Content = new Grid
            {
                Children =
                {
                    new Frame { Content = Page, NavigationUIVisibility = NavigationUIVisibility.Hidden },
                    _immersiveButton
                }
            };
        }

        public TaskDetailPage Page { get; }

        /// <summary>
        /// The list the task was opened from, empty when it was opened from its own.
        /// </summary>
        public string ProjectId { get; private set; }

        /// <summary>
        /// The search the task was found by, empty outside a search.
        /// </summary>
        public string SearchKey { get; private set; }

        /// <summary>
        /// Shows the task, scrolled to the checklist item <paramref name="itemId"/> when one is
        /// given. The task already shown is loaded again only with <paramref name="forceReload"/>.
        /// In the immersive editor (<paramref name="isImmersive"/>) the button that opens it is hidden.
        /// </summary>
        public async void Navigate(string taskId, string itemId, string projectId, string searchKey, bool forceReload, bool isImmersive)
        {
            ProjectId = projectId;
            SearchKey = searchKey;
            _immersiveButton.Visibility = isImmersive || string.IsNullOrEmpty(taskId) ? Visibility.Collapsed : Visibility.Visible;
            if (!forceReload && taskId == _taskId && Page.TaskDetailGrid.Visibility == Visibility.Visible)
            {
                return;
            }
            _taskId = taskId;
            await Page.OnNavigate(taskId, itemId);
        }

        /// <summary>
        /// Loads the shown task again, as it is stored now; <paramref name="force"/> also shows it
        /// when the detail was hidden meanwhile.
        /// </summary>
        public async Task Reload(bool force)
        {
            if (string.IsNullOrEmpty(_taskId))
            {
                return;
            }
            if (force)
            {
                await Page.OnNavigate(_taskId);
            }
            else
            {
                await Page.Reload(_taskId);
            }
        }

        /// <summary>
        /// Applies an editor menu action (bold, italic, …) to the selected content.
        /// </summary>
        public void SetContentStyle(string action)
        {
            Page.ContentLinkTextBox.ApplyStyle(action);
        }
    }
}
