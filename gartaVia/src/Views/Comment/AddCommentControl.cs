using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using gartaVia.Models;
using gartaVia.Util;
using gartaVia.ViewModels;

namespace gartaVia.Views
{
    /// <summary>
    /// The box under the detail in which a comment is written; Enter (or the send button) hands
    /// the comment to OnCommentAdded. Above it, the latest comments show while ShowRecentComment.
    /// </summary>
    public class AddCommentControl : UserControl
    {
        private readonly TextBox _input;
        private string _projectId;

        public event EventHandler<CommentModel> OnCommentAdded;

        public AddCommentControl(CommentEditViewModel editModel)
        {
            var recent = new ItemsControl { DisplayMemberPath = nameof(CommentViewModel.Title) };
            recent.SetBinding(ItemsControl.ItemsSourceProperty, new Binding(nameof(CommentEditViewModel.RecentComments)));
            recent.SetBinding(VisibilityProperty, new Binding(nameof(CommentEditViewModel.ShowRecentComment)) { Converter = new BooleanToVisibilityConverter() });
            var topLine = new Border { Height = 1 };
            topLine.SetResourceReference(Border.BackgroundProperty, "BaseColorOpacity10");
            topLine.SetBinding(VisibilityProperty, new Binding(nameof(CommentEditViewModel.ShowTopLine)) { Converter = new BooleanToVisibilityConverter() });
            _input = new TextBox { TextWrapping = TextWrapping.Wrap, MaxLength = 1024, MinHeight = 32, VerticalContentAlignment = VerticalAlignment.Center };
            _input.KeyDown += OnInputKeyDown;
            var send = new Button { Content = Utils.GetString("Send"), Margin = new Thickness(6, 0, 0, 0), Padding = new Thickness(10, 2, 10, 2) };
            send.Click += (sender, e) => Send();
            DockPanel.SetDock(send, Dock.Right);
            var inputRow = new DockPanel { Margin = new Thickness(12, 8, 12, 8), Children = { send, _input } };
            Content = new StackPanel { Children = { recent, topLine, inputRow } };
            EditModel = editModel;
        }

        public CommentEditViewModel EditModel
        {
            get { return DataContext as CommentEditViewModel; }
            set { DataContext = value; }
        }

        public void SetProjectId(string projectId)
        {
            _projectId = projectId;
        }

        public void FocusInput()
        {
            _input.Focus();
        }

        public void ClearText()
        {
            _input.Text = string.Empty;
        }

        private void OnInputKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter && (Keyboard.Modifiers & ModifierKeys.Shift) == 0)
            {
                e.Handled = true;
                Send();
            }
        }

        private void Send()
        {
            var text = _input.Text.Trim();
            if (text.Length == 0)
            {
                return;
            }
            ClearText();
            OnCommentAdded?.Invoke(this, new CommentModel { title = text, projectSid = _projectId });
        }
    }
}
