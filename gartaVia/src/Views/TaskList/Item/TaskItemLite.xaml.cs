/*
 * Code-behind for a lighter task row without tag handling. It creates a DisplayItemController from
 * the DataContext in OnDataBind and relays task operations, title focus and text edits, caret
 * moves, split, merge, paste, reordering, dragging and checkbox clicks to it. SetPriority, focus,
 * merge, paste, selection, drag and click handlers use ?.. SetDate, ClearDate, SelectDate,
 * ToggleTaskCompleted, TitleTextChanged, the move handlers and SplitNewTask do not.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using gartaVia.ViewModels;

namespace gartaVia.Views.TaskList.Item
{
    /// <summary>
    /// TaskItemLite.xaml 的交互逻辑
    /// </summary>
    public partial class TaskItemLite : ITaskOperation
    {
        /// <summary>
        /// Null until OnDataBind, and replaced on each rebind.
        /// </summary>
        private DisplayItemController _controller;
        public TaskItemLite()
        {
            InitializeComponent();
        }
        public void SetPriority(int priority)
        {
            _controller?.SetPriority(priority);
        }
        public void SetDate(string key)
        {
            // Throws if called before OnDataBind, because no null check protects _controller.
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

        private void OnDataBind(object sender, DependencyPropertyChangedEventArgs e)
        {
            // When the DataContext is not a DisplayItemModel, the as cast hands the controller a
            // null model.
            _controller = new DisplayItemController(this, DataContext as DisplayItemModel);
        }

        [SuppressMessage("ReSharper", "UnusedParameter.Local")]
        [SuppressMessage("ReSharper", "UnusedMember.Global")]
        [SuppressMessage("ReSharper", "UnusedMember.Local")]
        private void OnItemClick(object sender, MouseButtonEventArgs args)
        {
            _controller?.SelectItem();
        }

        [SuppressMessage("ReSharper", "VirtualMemberNeverOverridden.Global")]
        protected virtual void OnRightClick(object sender, MouseButtonEventArgs e)
        {
            _controller?.ShowOperationDialogSafely();
        }

        private void TitleLostFocus(object sender, System.EventArgs e)
        {
            _controller?.TitleLostFocus();
        }

        private void TitleGotFocus(object sender, System.EventArgs e)
        {
            _controller?.TitleGotFocus();
        }

        protected virtual void TitleTextChanged(object sender, string text)
        {
            // Overridable by subclasses, and unguarded, so an edit reaching it before binding
            // throws.
            _controller.TitleTextChanged(text);
        }

        private void OnMoveUp(object sender, System.EventArgs e)
        {
            _controller.MoveUp();
        }

        private void OnMoveDown(object sender, System.EventArgs e)
        {
            _controller.MoveDown();
        }

        private void SplitNewTask(object sender, SplitData data)
        {
            // The split payload goes to the controller as is. This row does no splitting itself.
            _controller.SplitNewTask(data);
        }

        private void OnMergeText(object sender, string text)
        {
            _controller?.OnMergeText(text);
        }

        private void OnMultipleTextPaste(object sender, string text)
        {
            _controller?.OnMultipleTextPaste(text);
        }

        private void TitleSelectionChanged(object sender, int caretIndex)
        {
            _controller?.TitleSelectionChanged(caretIndex);
        }

        private void OnTitleTagSelected(object sender, string tag)
        {
            _controller?.OnTitleTagSelected(tag);
        }

        [SuppressMessage("ReSharper", "UnusedParameter.Local")]
        [SuppressMessage("ReSharper", "UnusedMember.Global")]
        private void OperationClick(object sender, MouseButtonEventArgs e)
        {
            // Here the operation button is wired through a mouse-button event instead of
            // RoutedEventArgs, but it opens the same dialog as the right click.
            _controller?.ShowOperationDialogSafely();
        }

        [SuppressMessage("ReSharper", "UnusedParameter.Local")]
        [SuppressMessage("ReSharper", "UnusedMember.Global")]
        private void OnDragMouseDown(object sender, MouseButtonEventArgs e)
        {
            _controller?.OnDragMouseDown(sender, e);
        }

        [SuppressMessage("ReSharper", "UnusedParameter.Local")]
        [SuppressMessage("ReSharper", "UnusedMember.Local")]
        private void OnCheckBoxClick(object sender, MouseButtonEventArgs e)
        {
            // Handling the event first keeps the checkbox press from also reaching later handlers
            // on its route, so the click only toggles completion.
            e.Handled = true;
            _controller?.OnCheckBoxClick();
        }
    }
}
