/*
 * Popup text-entry window placed at caller-given coordinates. It attaches a QuickInputItems list,
 * filters that list as the title text changes, and routes navigation and selection keys to it. It
 * ends input by raising one of three events with the current text and then hiding. SetInputSource
 * must be called before any typing, because the key and text handlers use _inputItems without a
 * null check. Losing activation closes the window.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using gartaVia.Util;

namespace gartaVia.Views.QuickAdd
{
    /// <summary>
    /// QuickInputWindow.xaml 的交互逻辑
    /// </summary>
    public partial class QuickInputWindow : Window
    {
        private bool _filtered;
        private QuickInputItems _inputItems;
        private double _left;
        private double _top;
        public QuickInputWindow()
        {
            InitializeComponent();
        }

        public event EventHandler<string> Exit;
        public event EventHandler<string> ExitRemove;
        public event EventHandler<string> ExitEnter;

        public void SetInputSource(QuickInputItems items)
        {
            _inputItems = items;
            ItemContainer.Children.Add(_inputItems);
        }

        /// <summary>
        /// The coordinates are only stored here. InitLocation applies them when the Loaded event
        /// fires.
        /// </summary>
        public void Show(double left, double top)
        {
            _left = left;
            _top = top;
            Show();
            FocusTextEnd();
        }

        private void FocusTextEnd()
        {
            TitleText.Focus();
            // Puts the caret after the last character with an empty selection. For "abc", the
            // selection starts at 3 with length 0.
            TitleText.Select(TitleText.Text.Length, 0);
        }

        private void InitLocation()
        {
            Left = _left;
            Top = _top;
        }

        private void OnWindowLoaded(object sender, RoutedEventArgs e)
        {
            InitLocation();
        }

        private void OnWindowDeactivated(object sender, EventArgs e)
        {
            Close();
        }

        private void OnTitleKeyDown(object sender, KeyEventArgs e)
        {
            var key = e.Key;
            switch (key)
            {
                case Key.Escape:
                    this.ExitInputMode();
                    break;
                case Key.Back:
                    // Backspace only exits, raising ExitRemove, when the text is already empty.
                    if (string.IsNullOrEmpty(this.TitleText.Text))
                        ExitInputMode(true);
                    break;
                case Key.Up:
                    _inputItems.Move(true);
                    break;
                case Key.Down:
                    _inputItems.Move(false);
                    break;
                case Key.Tab:
                    // Shift+Tab moves the same way as Up (Move(true)), and plain Tab moves the
                    // same way as Down.
                    _inputItems.Move(Utils.IfShiftPressed());
                    break;
                case Key.Return:
                    // When no suggestions are shown, Return finishes input through ExitEnter.
                    // Otherwise it selects the highlighted item.
                    if (SelectionContent.Visibility == Visibility.Hidden)
                        ExitInputMode(false, true);
                    else
                        _inputItems.TrySelectItem();
                    break;
                case Key.Space:
                    _inputItems.TrySelectItem(true);
                    break;
            }
        }

        /// <summary>
        /// Raises at most one event, and enter takes precedence over remove. Each event receives
        /// the current title text, and the window always hides afterwards.
        /// </summary>
        public void ExitInputMode(bool remove = false, bool enter = false)
        {
            if (enter)
            {
                ExitEnter?.Invoke(this, TitleText.Text);
            }
            else if (remove)
            {
                this.ExitRemove?.Invoke(this, TitleText.Text);
            }
            else
            {
                if (this.Exit != null)
                {
                    Exit(this, TitleText.Text);
                }
            }
            Hide();
        }

        private void OnTitleTextChanged(object sender, TextChangedEventArgs e)
        {
            var text = TitleText.Text;
            // Filter's result decides whether the suggestion list is shown. With no match, a
            // trailing space ends input through the plain Exit event. For example, "abc " with no
            // matching items exits.
            if (_inputItems.Filter(text))
            {
                this.SelectionContent.Visibility = Visibility.Visible;
            }
            else
            {
                this.SelectionContent.Visibility = Visibility.Hidden;
                if (text.EndsWith(" "))
                    ExitInputMode();
            }
        }
    }
}
