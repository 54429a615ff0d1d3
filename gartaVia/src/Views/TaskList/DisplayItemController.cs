using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using gartaVia.Dal;
using gartaVia.Models;
using gartaVia.Util;
using gartaVia.ViewModels;
using gartaVia.Views.Detail;
using gartaVia.Views.QuickAdd;
using gartaVia.Views.Tag;
using gartaVia.Views.Time;

namespace gartaVia.Views.TaskList
{
    /// <summary>
    /// What a row of the task list does, whichever control shows it: selection, completion, date,
    /// priority, tags, title edits, deletion and the operation menu. A change is saved through the
    /// data layer and the list the row sits in is told, so that it shows it.
    /// </summary>
    public class DisplayItemController
    {
        public DisplayItemController(FrameworkElement view, DisplayItemModel model)
        {
            View = view;
            Model = model;
        }

        /// <summary>
        /// Raised when the task's detail window, opened from the row, closes.
        /// </summary>
        public event EventHandler DetailClosed;

        protected FrameworkElement View { get; private set; }

        protected DisplayItemModel Model { get; private set; }

        protected ITaskList TaskList => Utils.FindParent<ITaskList>(View);

        private bool IsSubtask => Model?.Type == DisplayType.Subtask;

        public void Reset(FrameworkElement view, DisplayItemModel model)
        {
            View = view;
            Model = model;
        }

        /// <summary>
        /// The row's task changed: the list (or column) it sits in shows it anew.
        /// </summary>
        protected virtual void NotifyChanged()
        {
            if (Model != null) Utils.FindParent<TaskListControl>(View)?.ReloadOnTaskChanged(Model.TaskId);
        }

        /// <summary>
        /// The tasks an operation acts on: the chosen ones when several are, else the row's.
        /// </summary>
        private List<string> BatchIds()
        {
            var selected = Utils.FindParent<IBatchEditable>(View)?.GetSelectedTaskIds();
            return selected != null && selected.Count > 1 && selected.Contains(Model.TaskId) ? selected : null;
        }

        private async Task RunBatch(List<string> ids, Func<BatchTaskEditHelper, Task> action, bool deleted = false)
        {
            await action(new BatchTaskEditHelper(ids));
            var list = Utils.FindParent<TaskListControl>(View);
            if (list != null) list.NotifyBatch(ids, deleted);
            else NotifyChanged();
        }

        private bool CanChange()
        {
            if (Model == null) return false;
            if (!Model.CanEdit)
            {
                Utils.Toast(Utils.GetString("TeamExpiredOperate"));
                return false;
            }
            return true;
        }

        public void SelectItem()
        {
            if (Model == null) return;
            if (IsSubtask) TaskList?.SelectSubtask(new IdExtra(Model.Id, Model.TaskId), TaskSelectType.Click);
            else TaskList?.SelectTask(Model.Id, TaskSelectType.Click);
        }

        public async void ToggleItemCompleted()
        {
            if (!CanChange()) return;
            var batch = BatchIds();
            if (batch != null)
            {
                await RunBatch(batch, helper => helper.Complete());
                return;
            }
            if (IsSubtask)
            {
                var item = await TaskDetailItemDao.GetChecklistItemById(Model.Id);
                if (item == null) return;
                item.status = item.status == 0 ? 1 : 0;
                await TaskDetailItemDao.UpdateOrInsertTaskDetailItemModelListDBByIDAsync(item);
                await SyncStatusDao.AddSyncStatus(Model.TaskId, 0);
                Model.Status = item.status;
            }
            else
            {
                await TaskHelper.CompleteTask(Model.TaskId);
                Model.Status = Model.Status == 0 ? 2 : 0;
            }
            NotifyChanged();
        }

        public void OnCheckBoxClick()
        {
            ToggleItemCompleted();
        }

        public async void SetPriority(int priority)
        {
            if (!CanChange() || IsSubtask) return;
            var batch = BatchIds();
            if (batch != null)
            {
                await RunBatch(batch, helper => helper.SetPriority(priority));
                return;
            }
            await TaskHelper.SetPriority(Model.TaskId, priority);
            Model.Priority = priority;
            NotifyChanged();
        }

        /// <summary>
        /// A quick date: "today", "tomorrow" or "nextweek" (seven days from today).
        /// </summary>
        public async void SetDate(string key)
        {
            if (!CanChange()) return;
            var date = DateTime.Today.AddDays(key == "tomorrow" ? 1 : key == "nextweek" ? 7 : 0);
            var batch = BatchIds();
            if (batch != null)
            {
                await RunBatch(batch, helper => helper.SetStartDate(date));
                return;
            }
            if (IsSubtask) await SetItemDate(date);
            else await TaskHelper.SetStartDate(Model.TaskId, date);
            NotifyChanged();
        }

        private Task SetItemDate(DateTime? date)
        {
            return TaskHelper.SetCheckItemDate(Model.TaskId, Model.Id, new TimeDataModel { TaskId = Model.TaskId, ItemId = Model.Id, StartDate = date });
        }

        public async void ClearDate()
        {
            if (!CanChange()) return;
            var batch = BatchIds();
            if (batch != null)
            {
                await RunBatch(batch, helper => helper.ClearDate());
                return;
            }
            if (IsSubtask) await SetItemDate(null);
            else await TaskHelper.ClearDate(Model.TaskId);
            NotifyChanged();
        }

        /// <summary>
        /// Opens the date dialog under the row (relative) or at the mouse.
        /// </summary>
        public void SelectDate(bool relative)
        {
            SelectDate(relative ? View : null, 0);
        }

        /// <summary>
        /// Opens the date dialog under <paramref name="target"/>, or at the mouse without one.
        /// </summary>
        public void SelectDate(UIElement target, double offset)
        {
            if (!CanChange()) return;
            var timeData = new TimeData { StartDate = Model.StartDate, DueDate = Model.DueDate, IsAllDay = Model.IsAllDay ?? true };
            var dialog = new SetDateTimeDialog(timeData, !IsSubtask, !IsSubtask);
            var popup = new Popup
            {
                Child = dialog,
                StaysOpen = false,
                AllowsTransparency = true,
                PlacementTarget = target,
                Placement = target == null ? PlacementMode.MousePoint : PlacementMode.Bottom,
                VerticalOffset = offset
            };
            dialog.Save += async (sender, data) =>
            {
                popup.IsOpen = false;
                var batch = BatchIds();
                if (batch != null) await RunBatch(batch, helper => helper.SetDate(data));
                else
                {
                    if (IsSubtask) await SetItemDate(data.StartDate);
                    else await TaskHelper.SetDate(Model.TaskId, data, true);
                    NotifyChanged();
                }
            };
            dialog.Clear += (sender, e) =>
            {
                popup.IsOpen = false;
                ClearDate();
            };
            popup.Closed += (sender, e) => SetParentInOperation(false);
            SetParentInOperation(true);
            popup.IsOpen = true;
        }

        /// <summary>
        /// Deletes the row's task (or checklist item): the list it sits in deletes it and takes
        /// the row away; a card outside a list deletes it itself.
        /// </summary>
        public async void DeleteTask()
        {
            if (!CanChange()) return;
            var list = TaskList;
            if (list != null)
            {
                list.DeleteTask(Model.Id, TaskDeleteType.RemoveText);
                return;
            }
            await TaskHelper.DeleteTask(Model.TaskId);
            NotifyChanged();
        }

        /// <summary>
        /// Deletes the chosen tasks, or the row's task when no other is chosen.
        /// </summary>
        public async void DeleteSelectedTasks()
        {
            if (!CanChange()) return;
            var batch = BatchIds();
            if (batch == null)
            {
                DeleteTask();
                return;
            }
            await RunBatch(batch, helper => helper.Delete(), true);
        }

        public void ShowOperationDialog()
        {
            ShowOperationDialogSafely();
        }

        /// <summary>
        /// Opens the menu of operations on the row (or on the chosen rows); false when the row
        /// cannot be changed, and nothing opened.
        /// </summary>
        public Task<bool> ShowOperationDialogSafely()
        {
            if (Model == null || !Model.CanEdit || !Model.Enable)
            {
                return Task.FromResult(false);
            }
            var menu = new ContextMenu { PlacementTarget = View, Placement = PlacementMode.MousePoint };
            AddItem(menu, "SetToday", () => SetDate("today"));
            AddItem(menu, "SetTomorrow", () => SetDate("tomorrow"));
            AddItem(menu, "SetNextWeek", () => SetDate("nextweek"));
            AddItem(menu, "SetDate", () => SelectDate(false));
            AddItem(menu, "ClearDate", ClearDate);
            menu.Items.Add(new Separator());
            if (!IsSubtask)
            {
                AddItem(menu, "SetHighPriority", () => SetPriority(5));
                AddItem(menu, "SetMediumPriority", () => SetPriority(3));
                AddItem(menu, "SetLowPriority", () => SetPriority(1));
                AddItem(menu, "SetNoPriority", () => SetPriority(0));
                menu.Items.Add(new Separator());
            }
            AddItem(menu, "CompleteTask", ToggleItemCompleted);
            AddItem(menu, "Left_Menu_Project_Delete", DeleteSelectedTasks);
            menu.Opened += (sender, e) => SetParentInOperation(true);
            menu.Closed += (sender, e) => SetParentInOperation(false);
            menu.IsOpen = true;
            return Task.FromResult(true);
        }

        private static void AddItem(ContextMenu menu, string key, Action action)
        {
            var item = new MenuItem { Header = Utils.GetString(key) };
            item.Click += (sender, e) => action();
            menu.Items.Add(item);
        }

        /// <summary>
        /// Opens the task's detail in its own window beside the row.
        /// </summary>
        public void ShowTaskDetail(MouseEventArgs e)
        {
            if (Model == null) return;
            Model.Selected = true;
            var window = new TaskDetailWindow();
            var margin = e != null ? Utils.GetPopupMargin(e, View, false, 0d) : new Thickness();
            window.Show(Model.TaskId, IsSubtask ? Model.Id : string.Empty, margin.Left, margin.Right);
            window.Disappear += (sender, args) =>
            {
                Model.Selected = false;
                ReloadOnDetailClosed();
                DetailClosed?.Invoke(this, EventArgs.Empty);
            };
            window.Detail.TaskChanged += (taskId, itemId, type) => ReloadOnTaskChanged();
        }

        public void ReloadOnTaskChanged()
        {
            NotifyChanged();
        }

        public void ReloadColumn()
        {
            NotifyChanged();
        }

        public void ReloadOnDetailClosed()
        {
            NotifyChanged();
        }

        public void NavigateProject()
        {
            if (Model != null && !string.IsNullOrEmpty(Model.ProjectId)) App.Window.NavigateNormalProject(Model.ProjectId);
        }

        /// <summary>
        /// The row's arrow: opens the task on its own.
        /// </summary>
        public void OnOpenPathClick(object sender, MouseButtonEventArgs e)
        {
            ShowTaskDetail(e);
        }

        public void OnAvatarMouseEnter(object sender)
        {
            if (sender is FrameworkElement element && Model != null)
            {
                element.ToolTip = Model.ProjectName;
            }
        }

        public void OnDragMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (Model != null && Model.Enable) TaskList?.StartDrag(Model, e);
        }

        /// <summary>
        /// A popup or menu of the row opened or closed; a click elsewhere first closes it.
        /// </summary>
        public void SetParentInOperation(bool inOperation)
        {
            if (inOperation) App.SetInOperation(View);
            else App.EndOperation(View);
        }

        public void OnTextInput()
        {
            CanChange();
        }

        public void TitleGotFocus()
        {
            TaskList?.SetFocused(true);
            SelectItem();
        }

        public void TitleLostFocus()
        {
            TaskList?.SetFocused(false);
        }

        public void TitleTextChanged(string text)
        {
            if (Model == null) return;
            if (IsSubtask) TaskList?.SubtaskTitleChanged(Model.TaskId, Model.Id, text);
            else TaskList?.TaskTitleChanged(Model.Id, text);
        }

        public void TitleSelectionChanged(int caretIndex)
        {
            TaskList?.SetTitleCaretIndex(caretIndex);
        }

        public void MoveUp(string id = null, string itemId = "")
        {
            Utils.FindParent<TaskListControl>(View)?.FocusNext(string.IsNullOrEmpty(itemId) ? id ?? Model?.Id : itemId, -1);
        }

        public void MoveDown(string id = null, string itemId = "")
        {
            Utils.FindParent<TaskListControl>(View)?.FocusNext(string.IsNullOrEmpty(itemId) ? id ?? Model?.Id : itemId, 1);
        }

        /// <summary>
        /// Enter in the title: the text before the caret stays, the rest becomes a new task below.
        /// </summary>
        public void SplitNewTask(SplitData data)
        {
            if (Model == null || IsSubtask) return;
            Utils.FindParent<TaskListControl>(View)?.SplitTask(Model.Id, data.Front, data.Back);
        }

        /// <summary>
        /// Backspace at the start of the title: an empty row goes, other text joins the row above.
        /// </summary>
        public void OnMergeText(string text)
        {
            if (Model == null) return;
            if (string.IsNullOrEmpty(text)) TaskList?.DeleteTask(Model.Id, TaskDeleteType.RemoveText);
            else Utils.FindParent<TaskListControl>(View)?.MergeIntoPrevious(Model.Id, text);
        }

        public void OnMultipleTextPaste(string text)
        {
            TaskList?.MultipleTextPaste(text);
        }

        /// <summary>
        /// A tag chosen in the title: the task keeps it.
        /// </summary>
        public async void OnTitleTagSelected(string tag)
        {
            if (!CanChange() || IsSubtask) return;
            var task = await TaskDao.GetThinTaskById(Model.TaskId);
            if (task == null) return;
            var tags = TagSerializer.FromJsonContent(task.tag);
            if (!tags.Contains(tag)) tags.Add(tag);
            task.tag = TagSerializer.ToJsonContent(tags);
            await SaveTask(task);
        }

        public async void OnTagDelete(string tag)
        {
            if (!CanChange() || IsSubtask) return;
            var task = await TaskDao.GetThinTaskById(Model.TaskId);
            if (task == null) return;
            task.tag = TagSerializer.ToJsonContent(TagSerializer.FromJsonContent(task.tag).Where(t => t != tag).ToList());
            task.title = (task.title ?? "").Replace("#" + tag + " ", "").Replace("#" + tag, "").Trim();
            await SaveTask(task);
        }

        private async Task SaveTask(TaskModel task)
        {
            task.modifiedTime = DateTime.Now;
            await TaskDao.UpdateOrInsertTaskByIdListDbAsync(task);
            await SyncStatusDao.AddSyncStatus(task.id, 0);
            NotifyChanged();
        }

        public void OnTagClick(object sender, MouseButtonEventArgs e)
        {
            if (sender is ListTagItem item && item.DataContext is TagViewModel tag && !tag.IsMore)
            {
                e.Handled = true;
                App.SelectTagProject(tag.Tag);
            }
        }

        public void OnTagMouseEnter(object sender, MouseEventArgs e)
        {
            if (sender is ListTagItem item && Model != null)
            {
                item.Cursor = Model.CanEdit ? Cursors.Hand : Cursors.No;
                item.DeleteGrid.IsEnabled = Model.CanEdit;
            }
        }

        /// <summary>
        /// An entry chosen from the quick input of the title: a list, a tag or a priority.
        /// </summary>
        public async void OnInputSelected<T>(InputItemViewModel<T> model, string text = null)
        {
            if (!CanChange() || IsSubtask) return;
            var task = await TaskDao.GetThinTaskById(Model.TaskId);
            if (task == null) return;
            if (text != null) task.title = text;
            switch (model.Entity)
            {
                case TagModel tag:
                    var tags = TagSerializer.FromJsonContent(task.tag);
                    if (!tags.Contains(tag.name)) tags.Add(tag.name);
                    task.tag = TagSerializer.ToJsonContent(tags);
                    break;
                case ProjectModel project:
                    await SyncStatusDao.AddMoveProjectStatus(task.id, task.projectId);
                    task.projectId = project.id;
                    break;
                case int priority:
                    task.priority = priority;
                    break;
            }
            await SaveTask(task);
        }
    }

    /// <summary>
    /// The edits a list applies to its chosen tasks together.
    /// </summary>
    public class BatchTaskEditHelper
    {
        private readonly List<string> _taskIds;

        public BatchTaskEditHelper(List<string> taskIds)
        {
            _taskIds = taskIds;
        }

        public Task SetPriority(int priority) => TaskHelper.BatchSetPriority(_taskIds, priority);

        public Task SetStartDate(DateTime date) => TaskHelper.BatchSetStartDate(_taskIds, date);

        public Task SetDate(TimeData timeData) => TaskHelper.BatchSetDate(_taskIds, timeData);

        public Task ClearDate() => TaskHelper.BatchClearDate(_taskIds);

        public Task Complete() => TaskHelper.BatchCompleteTasks(_taskIds);

        public Task Delete() => TaskHelper.BatchDeleteTask(_taskIds);
    }
}
