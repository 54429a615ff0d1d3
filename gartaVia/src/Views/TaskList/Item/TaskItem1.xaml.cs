/*
 * Code-behind for an editable task row. It binds a DisplayItemController to the DataContext in
 * OnDataBind and forwards everything to it: task operations, title focus and text edits, caret
 * moves, line split and merge, multi-line paste, reordering, dragging, the checkbox, and tag
 * events. The view holds no task state of its own. Handlers with ?. are no-ops before the first
 * bind, while the others, such as SetDate, TitleTextChanged, OnMoveUp, SplitNewTask and the tag
 * handlers, throw if the controller is still null.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using gartaVia.ViewModels;

namespace gartaVia.Views.TaskList.Item
{
    /// <summary>
    /// TaskItem1.xaml 的交互逻辑
    /// </summary>
    public partial class TaskItem1 : ITaskOperation
    {
        /// <summary>
        /// Set only by OnDataBind, and replaced with a fresh controller each time the DataContext
        /// changes.
        /// </summary>
        private DisplayItemController _controller;

        public TaskItem1()
        {
            InitializeComponent();
        }

        public void SetPriority(int priority)
        {
            _controller?.SetPriority(priority);
        }

        public void SetDate(string key)
        {
            // Unguarded, like ClearDate, SelectDate and ToggleTaskCompleted: it needs OnDataBind
            // to have run first.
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
            // The as cast turns a DataContext of any other type into a null model passed to the
            // controller.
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

        /// <summary>
        /// Protected virtual, so a subclass can intercept title edits. Note that this handler does
        /// not guard against a null controller.
        /// </summary>
        protected virtual void TitleTextChanged(object sender, string text)
        {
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

        /// <summary>
        /// The SplitData from the title editor is handed over unchanged, and the controller decides
        /// how the split becomes a new task.
        /// </summary>
        private void SplitNewTask(object sender, SplitData data) 
        { 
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
            // Passes only the caret index. The controller reads the text itself through its own
            // model.
            _controller?.TitleSelectionChanged(caretIndex);
        }

        private void OnTitleTagSelected(object sender, string tag)
        {
            _controller?.OnTitleTagSelected(tag);
        }

        [SuppressMessage("ReSharper", "UnusedParameter.Local")]
        [SuppressMessage("ReSharper", "UnusedMember.Global")]
        private void OperationClick(object sender, RoutedEventArgs routedEventArgs)
        {
            // This handler takes RoutedEventArgs, unlike the mouse-button version in TaskItemLite,
            // so it matches a different event signature while opening the same operation dialog.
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
            // Marking the event handled before toggling stops later handlers on the routed path
            // from treating the same press as another click, unless they are registered for
            // handled events.
            e.Handled = true;
            _controller?.OnCheckBoxClick();
        }

        private void TagMouseEnter(object sender, MouseEventArgs e)
        {
            // Tag handlers have no null guard, so they need a bound controller.
            _controller.OnTagMouseEnter(sender, e);
        }

        private void OnTagDelete(object sender, string tag)
        {
            _controller.OnTagDelete(tag);
        }

        private void OnTagClick(object sender, MouseButtonEventArgs e)
        {
            _controller.OnTagClick(sender, e);
        }
    }
}
