using System;
using System.Diagnostics;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace gartaVia.Views
{
    /// <summary>
    /// A wrapping text box for a task's title, content or description. Ctrl+click on a web address
    /// opens it; ApplyStyle wraps the selection in a markdown mark. TextChanged tells each edit
    /// made by the user, not text set by the program.
    /// </summary>
    public class LinkTextBox : UserControl
    {
        private static readonly Regex Url = new Regex(@"(https?://|www\.)\S+", RegexOptions.IgnoreCase);
        private readonly TextBox _textBox;
        private bool _settingText;

        public event EventHandler<string> TextChanged;

        public LinkTextBox()
        {
            _textBox = new TextBox
            {
                TextWrapping = TextWrapping.Wrap,
                AcceptsReturn = true,
                BorderThickness = new Thickness(0),
                Background = System.Windows.Media.Brushes.Transparent,
                AllowDrop = true
            };
            _textBox.TextChanged += (sender, e) =>
            {
                if (!_settingText)
                {
                    TextChanged?.Invoke(this, _textBox.Text);
                }
            };
            _textBox.PreviewMouseLeftButtonUp += OnPreviewMouseLeftButtonUp;
            Content = _textBox;
        }

        public string Text
        {
            get { return _textBox.Text; }
            set
            {
                _settingText = true;
                _textBox.Text = value ?? string.Empty;
                _settingText = false;
            }
        }

        public void SetMaxLength(int length)
        {
            _textBox.MaxLength = length;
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
            string open, close;
            switch (action)
            {
                case "Bold": open = close = "**"; break;
                case "Italic": open = close = "*"; break;
                case "UnderLine": open = "<u>"; close = "</u>"; break;
                case "StrikeThrough": open = close = "~~"; break;
                case "Code": open = close = "`"; break;
                case "HighLight": open = close = "=="; break;
                case "Link": open = "["; close = "]()"; break;
                default: return;
            }
            var start = _textBox.SelectionStart;
            var selected = _textBox.SelectedText;
            _textBox.SelectedText = open + selected + close;
            _textBox.Select(start + open.Length, selected.Length);
            _textBox.Focus();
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
