using System;
using System.Diagnostics;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using gartaVia.Views.MarkDown;

namespace gartaVia.Views
{
    /// <summary>
    /// A markdown editor for a task's title, content or description, its tables edited as tables.
    /// Ctrl+click on a web address opens it; ApplyStyle wraps the selection in a markdown mark.
    /// TextChanged tells each edit made by the user, in the text or in a table, not text set by
    /// the program.
    /// </summary>
    public class LinkTextBox : UserControl
    {
        private static readonly Regex Url = new Regex(@"(https?://|www\.)[^\s)\]>]+", RegexOptions.IgnoreCase);
        private readonly MarkDownEditor _editor = new MarkDownEditor();
        private readonly TextBox _textBox;
        private bool _settingText;

        public event EventHandler<string> TextChanged;

        public LinkTextBox()
        {
            _textBox = _editor.EditBox;
            _textBox.AllowDrop = true;
            _textBox.TextChanged += (sender, e) =>
            {
                if (!_settingText)
                {
                    TextChanged?.Invoke(this, _textBox.Text);
                }
            };
            _textBox.PreviewMouseLeftButtonUp += OnPreviewMouseLeftButtonUp;
            Content = _editor;
        }

        public string Text
        {
            get { return _textBox.Text; }
            set
            {
                _settingText = true;
                _editor.Content = value;
                _settingText = false;
            }
        }

        public void SetMaxLength(int length)
        {
            _editor.MaxLength = length;
        }

        public void FocusText()
        {
            _textBox.Focus();
            _textBox.CaretIndex = _textBox.Text.Length;
        }

        /// <summary>
        /// Wraps the selection in the mark of an editor action (Bold, Italic, UnderLine,
        /// StrikeThrough, Code, HighLight, Link); an unknown action changes nothing.
        /// </summary>
        public void ApplyStyle(string action)
        {
            _editor.ApplyEditorAction(action);
        }

        private void OnPreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if ((Keyboard.Modifiers & ModifierKeys.Control) == 0)
            {
                return;
            }
            var caret = _textBox.CaretIndex;
            foreach (Match match in Url.Matches(_textBox.Text))
            {
                if (caret >= match.Index && caret <= match.Index + match.Length)
                {
                    var url = match.Value.StartsWith("www.", StringComparison.OrdinalIgnoreCase) ? "http://" + match.Value : match.Value;
                    Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
                    e.Handled = true;
                    return;
                }
            }
        }
    }
}
