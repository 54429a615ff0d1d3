/*
 * WPF row control for a single task, used in task lists and in kanban columns. Each time the
 * DataContext changes it creates a DisplayItemController around the bound DisplayItemModel, and
 * priority, date, completion and tag actions go to that controller. Actions that affect the whole
 * list, such as selection, insert, delete, focus and drag, go to the nearest ITaskList, IKanban or
 * IKanbanColumn found by walking up the visual tree. The control remembers the bound title and
 * saves the edited text when the title loses focus, the row is clicked or a menu is opened.
 * Mouse-up toggles selection and opens a task detail window, whose close event reloads data
 * through the controller.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using gartaVia.Resource;
using gartaVia.Service;
using gartaVia.Util;
using gartaVia.ViewModels;
using gartaVia.Views.Detail;
using gartaVia.Views.Kanban;
using gartaVia.Views.Tag;

namespace gartaVia.Views.TaskList
{
    /// <summary>
    /// TaskItemControl.xaml 的交互逻辑
    /// </summary>
    public partial class TaskItemControl : UserControl, ITaskOperation
    {
        /// <summary>
        /// Set to true whenever the caret moves while the title has focus.
        /// </summary>
        private bool _caretSelected;
        private bool _canEdit = true;
        /// <summary>
        /// Null until the first DataContext change creates it. Handlers that call it without ?.
        /// assume binding has already happened.
        /// </summary>
        private DisplayItemController _controller;
        /// <summary>
        /// Title as bound. IsTitleChanged compares against it, and it is refreshed when the
        /// DataContext changes or a title change is saved.
        /// </summary>
        private string _originalTitle;
        /// <summary>
        /// Gates TitleTextChanged and TitleSelectionChanged, so text or caret changes made while
        /// the title is not focused are not reported to the list.
        /// </summary>
        protected bool IsTitleInFocus;

        public TaskItemControl()
        {
            InitializeComponent();
        }

        public async void SetPriority(int priority)
        {
            _controller.SetPriority(priority);
        }

        public void ToggleTaskCompleted()
        {
            _controller.ToggleItemCompleted();
        }

        public void SetDate(string key)
        {
            _controller?.SetDate(key);
        }

        public void ClearDate()
        {
            _controller.ClearDate();
        }

        public void SelectDate(bool relative)
        {
            _controller.SelectDate(relative);
        }

        /// <summary>
        /// A new controller is created on every DataContext change. If the new context is not a
        /// DisplayItemModel, _originalTitle keeps the previous item's title.
        /// </summary>
        private void OnDataBind(object sender, DependencyPropertyChangedEventArgs e)
        {
            _controller = new DisplayItemController(this, GetData());
            var todoModel = GetData();
            if (todoModel != null)
            {
                _originalTitle = todoModel.Title;
            }
        }

        /// <summary>
        /// Returns null both when there is no DataContext and when it is another type.
        /// </summary>
        protected DisplayItemModel GetData()
        {
            if (DataContext != null)
            {
                var model = DataContext as DisplayItemModel;
                if (model != null) return model;
            }
            return null;
        }

        protected ITaskList GetTaskList()
        {
            return Utils.FindParent<ITaskList>(this);
        }

        private void OnMoveUp(object sender, EventArgs e)
        {
            _controller?.MoveUp(GetData()?.Id);
        }

        private void OnMoveDown(object sender, EventArgs e)
        {
            _controller?.MoveDown(GetData()?.Id);
        }
        private void OnMergeText(object sender, string text)
        {
            // Merging with nothing left deletes this task and marks the deletion as text removal.
            // Non-empty text is ignored here.
            if (string.IsNullOrEmpty(text))
            {
                GetTaskList()?.DeleteTask(GetData()?.Id, TaskDeleteType.RemoveText);
            }
        }

        private void SplitNewTask(object sender, SplitData e)
        {
            GetTaskList()?.InsertNewTask(GetData()?.Id);
        }

        protected virtual void TitleTextChanged(object sender, string text)
        {
            if (IsTitleInFocus)
            {
                GetTaskList()?.TitleChanged(GetData()?.Id, text);
            }
        }

        private async void OnItemClick(object sender, MouseButtonEventArgs e)
        {
            // The X offset inside this control is truncated to whole pixels and later chooses
            // between a checkbox hit and a row click.
            var currentX = (long)e.GetPosition(this).X;
            // While an app-wide operation is running, a click only cancels it and does nothing
            // else.
            if (App.IsInOperation())
            {
                App.CancelOperation();
                return;
            }

            // The leftmost 19 pixels, X from 0 to 18, are ignored here.
            if (currentX >= 0 && currentX <= 18)
            {
                return;
            }
            if (IsTitleInFocus)
            {
                // The pending title edit is saved before the selection changes, so it is stored
                // under the task that was being edited.
                TrySaveTitleChange();
            }
            ResetUndoFunction();
            SelectItem(currentX);
        }

        protected virtual void SelectItem(TaskSelectType type)
        {
            GetTaskList()?.SelectTask(GetData()?.Id, type);
        }

        /// <summary>
        /// X above 32 counts as a click and anything else as a check. For example, X = 40 gives
        /// Click, X = 25 gives Check, and X = 10 never gets here because of the early return.
        /// </summary>
        private void SelectItem(long currentX)
        {
            SelectItem(currentX > 32
                ? TaskSelectType.Click
                : TaskSelectType.Check);
        }

        /// <summary>
        /// In WPF, setting IsUndoEnabled to false clears the TextBox undo stack, and switching it
        /// back on starts a fresh history, so Ctrl+Z cannot undo into another item's edits.
        /// </summary>
        private void ResetUndoFunction()
        {
            TitleTextBox.TextBox.IsUndoEnabled = false;
            TitleTextBox.TextBox.IsUndoEnabled = true;
        }

        /// <summary>
        /// 失去焦点时要保存数据
        /// </summary>
        private async void TitleLostFocus(object sender, EventArgs eventArgs)
        {
            GetTaskList()?.SetFocused(false);
            // The focus flag is cleared before saving, so any text events raised while saving are
            // not forwarded as live title changes.
            IsTitleInFocus = false;
            TrySaveTitleChange();
        }

        private void TitleGotFocus(object sender, EventArgs eventArgs)
        {
            GetTaskList()?.SetFocused(true);
            IsTitleInFocus = true;
            // The list gets the caret position on focus as well as on every later selection
            // change.
            GetTaskList()?.SetTitleCaretIndex(TitleTextBox.CaretIndex);
            SelectItem(TaskSelectType.Click);
            GetTaskList()?.TrySetAgendaTitleReadonly(GetData()?.Id);
        }

        private void TitleSelectionChanged(object sender, int caretIndex)
        {
            if (IsTitleInFocus)
            {
                _caretSelected = true;
                GetTaskList()?.SetTitleCaretIndex(caretIndex);
            }
        }

        protected bool IsTitleChanged()
        {
            // Plain string comparison against the last bound or saved title.
            return _originalTitle != TitleTextBox.Text;
        }

        private void OperationClick(object sender, MouseButtonEventArgs e)
        {
            TrySaveTitleChange();
            _controller?.ShowOperationDialog();
        }
        /// <summary>
        /// Selects the row as a normal click before the dialog opens. The handler is removed and
        /// then added again so repeated right-clicks leave only one DetailClosed subscription.
        /// </summary>
        private void OnRightClick(object sender, MouseButtonEventArgs e)
        {
            TrySaveTitleChange();
            GetTaskList()?.SelectTask(GetData()?.Id, TaskSelectType.Click);
            if (_controller != null)
            {
                _controller?.ShowOperationDialog();
                _controller.DetailClosed -= OnWindowClosed;
                _controller.DetailClosed += OnWindowClosed;
            }
        }
        /// <summary>
        /// _originalTitle is set right after the save call, so a second call with the same text
        /// does not save again.
        /// </summary>
        protected virtual async Task TrySaveTitleChange()
        {
            if (IsTitleChanged())
            {
                TaskService.SaveTaskTitle(GetData()?.Id, TitleTextBox.Text);
                _originalTitle = TitleTextBox.Text;
            }
        }
        private async void OnCheckBoxClick(object sender, MouseButtonEventArgs e)
        {
            // Marks the event as handled so the checkbox click does not reach row-level mouse
            // handlers as well.
            e.Handled = true;
            _controller.ToggleItemCompleted();
        }

        private void OnDragMouseDown(object sender, MouseButtonEventArgs e)
        {
            GetTaskList()?.StartDrag(GetData(), e);
        }

        private void OnTagClick(object sender, MouseButtonEventArgs e)
        {
            if (sender is ListTagItem tagItem && tagItem.DataContext != null)
            {
                // The "more" placeholder tag is not handled here, so its event keeps routing.
                if (tagItem.DataContext is TagViewModel tag && !tag.IsMore)
                {
                    e.Handled = true;
                    App.SelectTagProject(tag.Tag);
                }
            }
        }
        private void OnTagDelete(object sender, string tag)
        {
            _controller.OnTagDelete(tag);
        }

        private void OnTitleTagSelected(object sender, string tag)
        {
            _controller.OnTitleTagSelected(tag);
        }

        private void OnMultipleTextPaste(object sender, string e)
        {
            GetTaskList()?.MultipleTextPaste(e);
        }

        /// <summary>
        /// Computes the drag position in the coordinates of the enclosing KanbanContainer, or from
        /// (0, 0) if there is none. For example, a row whose top-left is at (100, 50) in the
        /// container, dragged by (10, 5), reports (110, 55).
        /// </summary>
        private void OnColumnDrag(object sender, System.Windows.Controls.Primitives.DragDeltaEventArgs e)
        {
            var portScreenPoint = new Point();
            var firstCrtOfKanban = Utils.FindParent<KanbanContainer>(this);
            if (firstCrtOfKanban != null)
            {
                portScreenPoint = TransformToAncestor(firstCrtOfKanban).Transform(new Point(0, 0));
            }

            var screenX = e.HorizontalChange + portScreenPoint.X;
            var screenY = e.VerticalChange + portScreenPoint.Y;
            var taskCopy = DisplayItemModel.Copy(GetData());
            var columnId = GetColumn().GetColumnId();

            var multiSelectTasks = Utils.FindParent<IBatchEditable>(this)?.GetSelectedTaskIds();
            // When tasks are multi-selected, a placeholder model carrying the count in its title
            // and all selected ids is dragged instead of a copy of this row.
            if (multiSelectTasks != null && multiSelectTasks.Count > 0)
            {
                var multipleTask = new DisplayItemModel
                {
                    Title = string.Format(Utils.GetString("MultiTasks"), multiSelectTasks.Count),
                    TaskIds = multiSelectTasks
                };
                GetKanban()?.StartDragTask(columnId, multipleTask);
                GetData().MultiDragging = true;
            }
            else
            {
                GetKanban()?.StartDragTask(columnId, taskCopy);
                GetData().Dragging = true;
            }
            
            GetKanban()?.MoveTaskPopup(screenX, screenY);
        }

        private void OnDragMouseUp(object sender, MouseButtonEventArgs e)
        {
            var model = GetData();
            if (model == null) return;
            // A drop ends both single and multi drags: the kanban drop runs first, then listeners
            // are notified, and the Dragging flag is cleared only after NotifyTaskDrop.
            if (model.Dragging || model.MultiDragging)
            {
                model.MultiDragging = false;
                GetKanban()?.DropTask();
                ItemDragNotifier.NotifyTaskDrop(model);
                model.Dragging = false;
            }
            else
            {
                // Shift and Ctrl clicks change the batch selection and return without touching
                // this row's own selection or opening details.
                if (Utils.IfShiftPressed())
                {
                    GetTaskList().BatchShiftSelected(model.TaskId);
                    return;
                }

                if (Utils.IfCtrlPressed())
                {
                    GetTaskList().BatchCtrlSelected(model.TaskId);
                    return;
                }
                
                // A plain click toggles selection, and the detail window opens only when the row
                // becomes selected.
                if (!model.Selected)
                {
                    model.Selected = true;
                    GetTaskList()?.SetTaskSelected(model.TaskId, true);
                    ShowTaskDetail(e);
                }
                else
                {
                    model.Selected = false;
                    GetTaskList()?.SetTaskSelected(model.TaskId, false);
                }
            }
        }

        private IKanban GetKanban()
        {
            return Utils.FindParent<IKanban>(this);
        }

        private IKanbanColumn GetColumn()
        {
            return Utils.FindParent<IKanbanColumn>(this);
        }

        private void ShowTaskDetail(MouseEventArgs e)
        {
            GetData().Selected = true;
            var detailWindow = new TaskDetailWindow();
            // Without mouse event data, the popup is placed with zero margins.
            var margin = e != null ? Utils.GetPopupMargin(e, this, false, 0d) : new Thickness();
            detailWindow.Show(GetData().TaskId, string.Empty, margin.Left, margin.Right);
            // Each handler is removed before it is added, so a handler is never subscribed twice
            // to the same window. TaskCopied reloads the column, while the other two events reload
            // the task.
            detailWindow.Disappear -= OnWindowClosed;
            detailWindow.Disappear += OnWindowClosed;
            detailWindow.Detail.TaskChanged -= OnTaskChanged;
            detailWindow.Detail.TaskChanged += OnTaskChanged;
            detailWindow.Detail.TaskTagsChanged -= OnTaskChanged;
            detailWindow.Detail.TaskTagsChanged += OnTaskChanged;
            detailWindow.Detail.TaskCopied -= ReloadOnTaskChanged;
            detailWindow.Detail.TaskCopied += ReloadOnTaskChanged;
            // Puts the kanban into operation mode, and OnWindowClosed cancels it when the detail
            // window disappears.
            GetKanban()?.SetInOperation();
        }

        private void ReloadOnTaskChanged(object sender, Models.TaskModel e)
        {
            _controller.ReloadColumn();
        }
        private void OnTaskChanged(string taskId, List<string> tags)
        {
            _controller.ReloadOnTaskChanged();
        }
        private void OnTaskChanged(string taskId, string itemId, TaskModifyType type)
        {
            _controller.ReloadOnTaskChanged();
        }

        private async void OnWindowClosed(object sender, EventArgs e)
        {
            // Reloads through the controller first, then clears the kanban operation state set
            // when the detail window was opened.
            _controller.ReloadOnDetailClosed();
            GetKanban()?.CancelOperation();
        }
    }
}
