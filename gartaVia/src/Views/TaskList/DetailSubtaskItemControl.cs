/*
 * Subtask row in the task list detail view. Selection and title edits are reported to the parent
 * list as subtask events keyed by both the subtask Id and its parent TaskId. Saving a changed
 * title records a sync status for the parent task.
 */
using System.Threading.Tasks;
using gartaVia.Dal;
using gartaVia.Resource;
using gartaVia.Util;

namespace gartaVia.Views.TaskList
{
    public class DetailSubtaskItemControl : DetailTaskItemControl
    {
        public DetailSubtaskItemControl()
        {
            InitializeComponent();
            OperationGrid.Visibility = System.Windows.Visibility.Collapsed;
        }

        protected override void SelectItem()
        {
            GetTaskList()?.SelectSubtask(new IdExtra(GetData()?.Id, GetData()?.TaskId), TaskSelectType.Click);
        }

        protected override void TitleTextChanged(object sender, string text)
        {
            if (IsTitleInFocus) GetTaskList()?.SubtaskTitleChanged(GetData()?.TaskId, GetData()?.Id, text);
        }

        protected override async Task TrySaveTitleChange(bool notify = true)
        {
            if (IsTitleChanged())
            {
                await SyncStatusDao.AddSyncStatus(GetData()?.TaskId, 0, 4);
                // notify is false on the operation dialog path, so no delayed sync is requested
                // there.
                if (notify) App.Window.TryDelaySync();
            }
        }
    }
}
