using System;
using EventBus;
using gartaVia.Event;
using gartaVia.Views;
using gartaVia.Views.TaskList;

namespace gartaVia
{
    public partial class MainWindow
    {
        /// <summary>
        /// The tasks of the list selected in the menu, in the middle.
        /// </summary>
        public TaskListPage TaskList { get; private set; }

        /// <summary>
        /// The menu selects the list shown; a task dragged out of the list drops on the menu's lists.
        /// The task detail is joined once every part is set up.
        /// </summary>
        partial void InitList()
        {
            TaskList = new TaskListPage();
            ListFrame.Navigate(TaskList);
            ProjectMenu.ProjectSelected += TaskList.ProjectSelected;
            ProjectMenu.ProjectUpdated += TaskList.ProjectUpdated;
            ProjectMenu.ProjectRestored += TaskList.ProjectUpdated;
            ProjectMenu.TaskDropChanged += TaskList.ReloadOnTaskChanged;
            TaskList.TaskDragging += ProjectMenu.OnTaskDragging;
            TaskList.TaskDrop += ProjectMenu.OnTaskDropped;
            ItemDragNotifier.TaskDropped += ProjectMenu.OnTaskDropped;
            Loaded += JoinListAndDetail;
        }

        /// <summary>
        /// A task selected in the list opens in the detail; what the detail changes shows in the list.
        /// </summary>
        private void JoinListAndDetail(object sender, EventArgs e)
        {
            Loaded -= JoinListAndDetail;
            var detail = TaskDetail.Page;
            ProjectMenu.ProjectSelected += detail.ProjectSelected;
            TaskList.TaskSelect += detail.TaskSelect;
            TaskList.TaskAdded += detail.TaskAdded;
            TaskList.TaskChanged += detail.TaskInListChanged;
            TaskList.TaskDeleted += detail.OnTaskInListDeleted;
            TaskList.TaskMoveTo += detail.OnTaskMoveTo;
            TaskList.TaskTitleChanged += detail.OnTaskTitleChanged;
            TaskList.ItemTitleChanged += detail.OnCheckItemTitleChanged;
            TaskList.BatchTaskSelected += detail.OnBatchSelect;
            TaskList.BatchTaskChanged += detail.OnBatchChanged;
            TaskList.BatchTaskDeleted += detail.OnBatchChanged;
            TaskList.OnSearchFilterChanged += detail.OnSearchFilterChanged;
            detail.TaskTitleChanged += TaskList.OnTaskTitleChanged;
            detail.TaskContentChanged += TaskList.OnTaskContentChanged;
            detail.CheckItemTitleChanged += TaskList.NotifyCheckItemTitleChanged;
            detail.TaskChanged += TaskList.ReloadOnTaskChanged;
            detail.TaskDeleted += TaskList.ReloadOnTaskChanged;
            detail.TaskBatchChanged += TaskList.TaskBatchChanged;
            detail.TaskBatchDeleted += TaskList.TaskBatchDeleted;
            detail.TaskCopied += TaskList.OnTaskCopied;
        }

        /// <summary>
        /// Asks for a sync shortly, so that edits made in a row in quick succession go in one.
        /// </summary>
        public void TryDelaySync()
        {
            SimpleEventBus.GetDefaultEventBus().Post(new SyncEvent(true), TimeSpan.FromSeconds(2));
        }
    }
}
