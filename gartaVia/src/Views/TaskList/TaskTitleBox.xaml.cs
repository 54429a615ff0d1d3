using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using gartaVia.Util;

namespace gartaVia.Views.TaskList
{
    /// <summary>
    /// The title of a row, edited in place: Enter splits it at the caret, Backspace at its start
    /// merges it into the row above, Up and Down at its ends move to the next row, a paste of
    /// several lines gives several tasks, and a "#" offers the user's tags.
    /// </summary>
    public partial class TaskTitleBox : UserControl
    {
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(nameof(Text), typeof(string),
            typeof(TaskTitleBox), new FrameworkPropertyMetadata("", FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnTextPropertyChanged));

        public TaskTitleBox()
        {
            InitializeComponent();
            DataObject.AddPastingHandler(TitleBox, OnPasting);
        }

        public event EventHandler<string> TextChanged;

        public event EventHandler<int> SelectionChanged;

        public event EventHandler MoveUp;

        public event EventHandler MoveDown;

        public event EventHandler<SplitData> Split;

        /// <summary>
        /// Backspace at the start: the text left, to join the row above (empty: the row goes).
        /// </summary>
        public event EventHandler<string> MergeText;

        public event EventHandler<string> MultipleTextPaste;

        public event EventHandler<string> TagSelected;

        public event EventHandler PopOpened;

        public event EventHandler PopClosed;

        public TextBox TextBox => TitleBox;

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        public int CaretIndex => TitleBox.CaretIndex;

        public new bool Focus()
        {
            return TitleBox.Focus();
        }

        private static void OnTextPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var box = (TaskTitleBox)d;
            var text = (string)e.NewValue ?? "";
            if (box.TitleBox.Text != text) box.TitleBox.Text = text;
        }

        private void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            if (Text != TitleBox.Text) SetCurrentValue(TextProperty, TitleBox.Text);
            TextChanged?.Invoke(this, TitleBox.Text);
            var beforeCaret = TitleBox.Text.Substring(0, Math.Min(TitleBox.CaretIndex, TitleBox.Text.Length));
            if (TitleBox.IsFocused && TagUtils.TryShowTag(beforeCaret))
            {
                ShowTags(beforeCaret.Split('#').Last());
            }
            else
            {
                TagPopup.IsOpen = false;
            }
        }

        private void ShowTags(string prefix)
        {
            var tags = (App.TagList ?? Enumerable.Empty<string>())
                .Where(t => t.StartsWith("#" + prefix, StringComparison.CurrentCultureIgnoreCase))
                .Select(t => t.Substring(1)).ToList();
            TagList.ItemsSource = tags;
            TagList.SelectedIndex = tags.Count > 0 ? 0 : -1;
            TagPopup.IsOpen = tags.Count > 0;
        }

        private void OnSelectionChanged(object sender, RoutedEventArgs e)
        {
            SelectionChanged?.Invoke(this, TitleBox.CaretIndex);
        }

        private void OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (TagPopup.IsOpen)
            {
                switch (e.Key)
                {
                    case Key.Up:
                        TagList.SelectedIndex = Math.Max(0, TagList.SelectedIndex - 1);
                        e.Handled = true;
                        return;
                    case Key.Down:
                        TagList.SelectedIndex = Math.Min(TagList.Items.Count - 1, TagList.SelectedIndex + 1);
                        e.Handled = true;
                        return;
                    case Key.Enter:
                        InsertTag(TagList.SelectedItem as string);
                        e.Handled = true;
                        return;
                    case Key.Escape:
                        TagPopup.IsOpen = false;
                        e.Handled = true;
                        return;
                }
            }
            var caret = TitleBox.CaretIndex;
            switch (e.Key)
            {
                case Key.Enter:
                    e.Handled = true;
                    Split?.Invoke(this, new SplitData(TitleBox.Text.Substring(0, caret), TitleBox.Text.Substring(caret)));
                    break;
                case Key.Back when caret == 0 && TitleBox.SelectionLength == 0:
                    e.Handled = true;
                    MergeText?.Invoke(this, TitleBox.Text);
                    break;
                case Key.Up when TitleBox.GetLineIndexFromCharacterIndex(caret) <= 0:
                    e.Handled = true;
                    MoveUp?.Invoke(this, EventArgs.Empty);
                    break;
                case Key.Down when TitleBox.GetLineIndexFromCharacterIndex(caret) >= TitleBox.LineCount - 1:
                    e.Handled = true;
                    MoveDown?.Invoke(this, EventArgs.Empty);
                    break;
            }
        }

        private void OnPasting(object sender, DataObjectPastingEventArgs e)
        {
            if (!(e.SourceDataObject.GetData(DataFormats.UnicodeText) is string text)) return;
            if (text.IndexOf('\n') < 0 && text.IndexOf('\r') < 0) return;
            e.CancelCommand();
            MultipleTextPaste?.Invoke(this, text);
        }

        private void OnTagListClick(object sender, MouseButtonEventArgs e)
        {
            InsertTag(TagList.SelectedItem as string);
        }

        /// <summary>
        /// Completes the "#" being typed with the chosen tag.
        /// </summary>
        private void InsertTag(string tag)
        {
            TagPopup.IsOpen = false;
            if (string.IsNullOrEmpty(tag)) return;
            var caret = TitleBox.CaretIndex;
            var start = TitleBox.Text.LastIndexOf('#', Math.Max(0, caret - 1));
            if (start < 0) return;
            TitleBox.Text = TitleBox.Text.Substring(0, start + 1) + tag + " " + TitleBox.Text.Substring(caret);
            TitleBox.CaretIndex = start + tag.Length + 2;
            TagSelected?.Invoke(this, tag);
        }

        private void OnTagPopupOpened(object sender, EventArgs e)
        {
            PopOpened?.Invoke(this, EventArgs.Empty);
        }

        private void OnTagPopupClosed(object sender, EventArgs e)
        {
            PopClosed?.Invoke(this, EventArgs.Empty);
        }
    }
}
