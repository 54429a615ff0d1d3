/*
 * Code-behind for a task item's detail view that forwards title editing, focus, moves, splits,
 * merges, pastes, tag picks and checkbox clicks to a DisplayItemController. On each DataContext
 * change it reloads the title only when the item id differs, then creates the controller once and
 * resets it on later binds. Most handlers use null-conditional calls, so they do nothing until the
 * first bind has created the controller.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using gartaVia.ViewModels;
using gartaVia.Views.QuickAdd;

namespace gartaVia.Views.TaskList.Item
{
    /// <summary>
    /// DetailItemContent.xaml 的交互逻辑
    /// </summary>
    public partial class DetailItemContent
    {
        /// <summary>
        /// Created on the first bind and reused through Reset for every later model.
        /// </summary>
        private DisplayItemController _controller;
        /// <summary>
        /// Id of the item whose title is loaded, so rebinding the same item leaves the text box and
        /// its undo history untouched.
        /// </summary>
        private string _id;

        public DetailItemContent()
        {
            InitializeComponent();
        }

        private void OnDataBind(object sender,
            DependencyPropertyChangedEventArgs e)
        {
            var newModel = DataContext as DisplayItemModel;
            // A null model yields a null id, so moving from an item to no item clears the title to
            // "".
            if (_id != newModel?.Id)
            {
                _id = newModel?.Id;
                // Unsubscribed while Text is set so the programmatic load is not passed to the
                // controller as a user edit.
                TitleTextBox.TextChanged -= TitleTextChanged;
                // 如果前后 Text 一样, 就不会触发绑定
                TitleTextBox.Text = newModel?.Title ?? "";
                // Turning undo off and on clears the undo stack, so undo cannot bring back the
                // previous item's title.
                TitleTextBox.TextBox.IsUndoEnabled = false;
                TitleTextBox.TextBox.IsUndoEnabled = true;
                TitleTextBox.TextChanged += TitleTextChanged;
            }

            if (_controller is null)
            {
                _controller = new DisplayItemController(this, newModel);
            }
            else
            {
                // Reset also runs with a null model.
                _controller.Reset(this, newModel);
            }
        }

        private void TitleLostFocus(object sender, EventArgs e)
        {
            // Scrolls the title back to its start before the controller handles focus loss.
            TitleTextBox.TextBox.ScrollToHome();
            _controller?.TitleLostFocus();
        }

        private void TitleGotFocus(object sender, EventArgs e)
        {
            _controller?.TitleGotFocus();
        }

        protected virtual void TitleTextChanged(object sender, string text)
        {
            _controller.TitleTextChanged(text);
        }

        private void OnMoveUp(object sender, EventArgs e)
        {
            // 解决 bug: 样式错乱
            // 解决方法: 滚动到首行
            TitleTextBox.TextBox.ScrollToHome();
            _controller.MoveUp();
        }

        private void OnMoveDown(object sender, EventArgs e)
        {
            // 解决 bug: 样式错乱
            // 解决方法: 滚动到首行
            TitleTextBox.TextBox.ScrollToHome();
            _controller.MoveDown();
        }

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
            _controller?.TitleSelectionChanged(caretIndex);
        }

        private void OnTitleTagSelected(object sender, string tag) 
            => _controller?.OnTitleTagSelected(tag);

        // QuickAdd

        public void OnInputSelected<T>(InputItemViewModel<T> model)
        {
            // The current title text goes along with the chosen quick-add input.
            _controller?.OnInputSelected(model, TitleTextBox.Text);
        }

        // ItemData

        private void OnCheckBoxClick(object sender, MouseButtonEventArgs e)
        {
            // Marked handled first so the click is not routed on to ancestor elements.
            e.Handled = true;
            _controller?.OnCheckBoxClick();
        }

        public void FocusTitle()
        {
            TitleTextBox.Focus();
        }

        private void OnOpenPathClick(object sender, MouseButtonEventArgs e)
        {
            _controller?.OnOpenPathClick(sender, e);
            e.Handled = true;
        }

        /// <summary>
        /// Pairs with OnTagPopOpened: the parent's in-operation flag stays true while the tag popup
        /// is open.
        /// </summary>
        private void OnTagPopClosed(object sender, EventArgs e)
            => _controller?.SetParentInOperation(false);

        private void OnTagPopOpened(object sender, EventArgs e)
            => _controller?.SetParentInOperation(true);

        private void OnTextInput(object sender, TextCompositionEventArgs e)
        {
            _controller?.OnTextInput();
        }

        public bool IsNote()
        {
            var model=DataContext as DisplayItemModel;
            // False when DataContext is null or not a DisplayItemModel.
            return model is { IsNote: true };
        }
    }
}
