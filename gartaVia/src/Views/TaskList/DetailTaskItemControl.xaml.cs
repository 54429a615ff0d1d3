/*
 * Renders one item row in the task list detail view and routes its user actions. Each DataContext
 * change builds a new DisplayItemController, which handles priority, date, completion, delete,
 * move and split actions. Selection, title text, caret, drag, paste and delete requests go to the
 * nearest ITaskList ancestor instead. IsTitleInFocus is set on title focus and cleared on blur,
 * and it decides which title edits and caret moves are forwarded. Mouse-enter handlers rewire
 * click handlers according to CanEdit, and virtual hooks let derived rows replace selection,
 * completion, title and right-click behaviour.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using gartaVia.Dal;
using gartaVia.Resource;
using gartaVia.Util;
using gartaVia.ViewModels;
using gartaVia.Views.QuickAdd;
using gartaVia.Views.Tag;

namespace gartaVia.Views.TaskList
{
    public partial class DetailTaskItemControl : ITaskOperation
    {
        private bool _canEdit = true;
        private bool _caretSelected;
        private DisplayItemController _controller;
        private string _originalTitle;
        /// <summary>
        /// True only between TitleGotFocus and TitleLostFocus. It is protected so derived rows can
        /// apply the same check to their own title forwarding.
        /// </summary>
        protected bool IsTitleInFocus = false;

        public DetailTaskItemControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// _controller is assigned only in OnDataBind, so these unguarded calls need a DataContext
        /// to have been bound first; Delete and OnInputSelected instead do nothing while it is
        /// null.
        /// </summary>
        public void SetPriority(int priority)
        {
            _controller.SetPriority(priority);
        }

        public void SetDate(string key)
        {
            _controller.SetDate(key);
        }

        public void ClearDate()
        {
            _controller.ClearDate();
        }

        public void SelectDate(bool relative)
        {
            _controller.SelectDate(relative);
        }

        public void ToggleTaskCompleted()
        {
            _controller.ToggleItemCompleted();
        }

        public void Delete()
        {
            _controller?.DeleteTask();
        }

        public void OnInputSelected<T>(InputItemViewModel<T> model)
        {
            _controller?.OnInputSelected(model);
        }

        /// <summary>
        /// A fresh controller is built on every DataContext change; if the new context is not a
        /// DisplayItemModel, the controller receives null.
        /// </summary>
        private void OnDataBind(object sender, DependencyPropertyChangedEventArgs e)
        {
            _controller = new DisplayItemController(this, DataContext as DisplayItemModel);
        }

        private void OnCheckBoxClick(object sender, MouseButtonEventArgs e)
        {
            // Marking the routed event handled keeps handlers further up the element tree from
            // also acting on this click.
            e.Handled = true;
            ToggleItemCompleted();
            var model = GetData();
            if (model != null)
            {
                _originalTitle = model.Title;
            }
        }

        protected virtual async Task TrySaveTitleChange(bool notify = true)
        {
            IsTitleChanged();
        }

        protected bool IsTitleChanged()
        {
            return false;
        }

        private void OnTagClick(object sender, MouseButtonEventArgs e)
        {
            if (sender is ListTagItem item && item.DataContext != null)
            {
                if (item.DataContext is TagViewModel model && !model.IsMore)
                {
                    e.Handled = true;
                    App.SelectTagProject(model.Tag);
                }
            }
        }

        private void OnTagDelete(object sender, string tag)
        {
            _controller.OnTagDelete(tag);
        }

        private void OnProjectNameClick(object sender, MouseButtonEventArgs e)
        {
            App.Window.NavigateNormalProject(GetData()?.ProjectId);
        }

        private void OnItemClick(object sender, MouseButtonEventArgs e)
        {
            SelectItem();
        }

        protected virtual void SelectItem()
        {
            GetTaskList()?.SelectTask(GetData()?.Id, TaskSelectType.Click);
        }

        /// <summary>
        /// Returns null for a missing context or one of another type, which is why callers use ?.
        /// on the result.
        /// </summary>
        protected DisplayItemModel GetData()
        {
            if (DataContext != null)
            {
                if (DataContext is DisplayItemModel model) return model;
            }

            return null;
        }

        /// <summary>
        /// Looked up again on every call rather than cached; callers use ?. so the action is
        /// skipped when no ITaskList is found.
        /// </summary>
        protected ITaskList GetTaskList()
        {
            return Utils.FindParent<ITaskList>(this);
        }

        protected virtual void OnRightClick(object sender, MouseButtonEventArgs e)
        {
            ShowOperationDialog();
        }

        /// <summary>
        /// The title save starts without being awaited and with notify false, so the dialog opens
        /// at once and the subtask row skips its delayed sync request. The row is then selected in
        /// the parent list.
        /// </summary>
        private void ShowOperationDialog()
        {
            TrySaveTitleChange(false);
            _controller?.ShowOperationDialogSafely();
            GetTaskList()?.SelectTask(GetData()?.Id, TaskSelectType.Click);
        }

        /// <summary>
        /// The focus flag is cleared before saving, so text changes after blur are not forwarded;
        /// the save runs unawaited with notify true.
        /// </summary>
        private void TitleLostFocus(object sender, EventArgs e)
        {
            GetTaskList()?.SetFocused(false);
            IsTitleInFocus = false;
            TrySaveTitleChange();
        }

        private void TitleGotFocus(object sender, EventArgs e)
        {
            GetTaskList()?.SetFocused(true);
            IsTitleInFocus = true;
            SelectItem();
            GetTaskList()?.TrySetTitleReadonly(GetData()?.Id);
        }

        protected virtual void TitleTextChanged(object sender, string text)
        {
            if (IsTitleInFocus) GetTaskList()?.TaskTitleChanged(GetData()?.Id, text);
        }

        protected virtual void ToggleItemCompleted()
        {
            ToggleTaskCompleted();
        }

        /// <summary>
        /// A subtask row passes its parent TaskId and its own Id, and any other row passes an empty
        /// string as the second argument. For example, a subtask with TaskId "t1" and Id "s1"
        /// passes ("t1", "s1"), while a task row passes (TaskId, "").
        /// </summary>
        private void OnMoveUp(object sender, EventArgs e)
        {
            var data = GetData();
            if (data != null)
            {
                _controller.MoveUp(data.TaskId, data.Type == DisplayType.Subtask ? data.Id : "");
            }
        }

        private void OnMoveDown(object sender, EventArgs e)
        {
            var data = GetData();
            if (data != null)
            {
                _controller.MoveDown(data.TaskId, data.Type == DisplayType.Subtask ? data.Id : "");
            }
        }

        private void SplitNewTask(object sender, SplitData e)
        {
            _controller?.SplitNewTask(e);
        }

        /// <summary>
        /// Only a null or empty merged text deletes the row, using TaskDeleteType.RemoveText; any
        /// non-empty text is ignored here.
        /// </summary>
        private void OnMergeText(object sender, string text)
        {
            if (string.IsNullOrEmpty(text)) GetTaskList()?.DeleteTask(GetData()?.Id, TaskDeleteType.RemoveText);
        }

        private void OnMultipleTextPaste(object sender, string e)
        {
            GetTaskList()?.MultipleTextPaste(e);
        }

        private void TitleSelectionChanged(object sender, int caretIndex)
        {
            if (IsTitleInFocus)
            {
                _caretSelected = true;
                GetTaskList()?.SetTitleCaretIndex(caretIndex);
            }
        }

        private void OnTitleTagSelected(object sender, string tag)
        {
            _controller?.OnTitleTagSelected(tag);
        }

        /// <summary>
        /// An expired team only adds a toast; the operation dialog is shown in either case.
        /// </summary>
        private void OperationClick(object sender, RoutedEventArgs routedEventArgs)
        {
            var data = GetData();
            if (data != null && TeamDao.IsTeamExpired(data.TeamId))
            {
                Utils.Toast(Utils.GetString("TeamExpiredOperate"));
            }
            ShowOperationDialog();
        }

        private void OnDragMouseDown(object sender, MouseButtonEventArgs e)
        {
            GetTaskList()?.StartDrag(GetData(), e);
        }

        /// <summary>
        /// CheckTeamExpired is always removed first, so repeated mouse-enters do not attach it
        /// twice. A non-editable item loses OnTagClick, gets the expiry check instead and has its
        /// delete area disabled.
        /// </summary>
        private void TagMouseEnter(object sender, MouseEventArgs e)
        {
            if (sender is ListTagItem item)
            {
                if (DataContext is DisplayItemModel model)
                {
                    item.Cursor = model.CanEdit ? Cursors.Hand : Cursors.No;
                    item.TagName.Cursor = model.CanEdit ? Cursors.Hand : Cursors.No;
                    item.MouseLeftButtonUp -= CheckTeamExpired;
                    if (!model.CanEdit)
                    {
                        item.MouseLeftButtonUp -= OnTagClick;
                        item.MouseLeftButtonUp += CheckTeamExpired;
                        item.DeleteGrid.IsEnabled = false;
                    }
                }
            }
        }

        /// <summary>
        /// Both handlers are removed and exactly one is re-added, so after each enter the grid has
        /// a single click handler matching the current CanEdit: true gives OnCheckBoxClick and
        /// false gives CheckTeamExpired.
        /// </summary>
        private void CheckBoxMouseEnter(object sender, MouseEventArgs e)
        {
            if (sender is Grid grid)
            {
                if (grid.DataContext is DisplayItemModel model)
                {
                    grid.Cursor = model.CanEdit ? Cursors.Hand : Cursors.No;
                    grid.MouseLeftButtonUp -= OnCheckBoxClick;
                    grid.MouseLeftButtonUp -= CheckTeamExpired;
                    if (model.CanEdit)
                    {
                        grid.MouseLeftButtonUp += OnCheckBoxClick;
                    }else
                    {
                        grid.MouseLeftButtonUp += CheckTeamExpired;
                    }
                }
            }
        }
        
        /// <summary>
        /// Same rewiring as the checkbox, except that a non-editable item gets no click handler at
        /// all.
        /// </summary>
        private void ProjectNameMouseEnter(object sender, MouseEventArgs e)
        {
            if (sender is Grid grid)
            {
                if (grid.DataContext is DisplayItemModel model)
                {
                    grid.Cursor = model.CanEdit ? Cursors.Hand : Cursors.No;
                    grid.MouseLeftButtonUp -= OnProjectNameClick;
                    if (model.CanEdit)
                    {
                        grid.MouseLeftButtonUp += OnProjectNameClick;
                    }
                }
            }
        }

        /// <summary>
        /// Shows the expiry toast only when the item's team has expired; otherwise the click does
        /// nothing.
        /// </summary>
        private void CheckTeamExpired(object sender, MouseButtonEventArgs e)
        {
            var data = GetData();
            if (data != null && TeamDao.IsTeamExpired(data.TeamId))
            {
                Utils.Toast(Utils.GetString("TeamExpiredOperate"));
            }
        }
    }
}
