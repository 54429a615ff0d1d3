/*
 * A clickable bar that takes the given display model as its data context and, in widget mode,
 * draws its title text in white. A press sets a flag and the matching release clears it, so
 * LoadMore fires only when both the press and the release land on this bar.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace gartaVia.Views.Calendar
{
    /// <summary>
    /// Interaction logic for LoadMoreBar.xaml
    /// </summary>
    public partial class LoadMoreBar : UserControl
    {
        private bool _pressed;

        public LoadMoreBar(CalendarDisplayViewModel model, bool widgetMode = false)
        {
            this.InitializeComponent();
            DataContext = model;
            if (widgetMode)
            {
                TitleText.Foreground = new SolidColorBrush(Colors.White);
            }
        }

        public event System.EventHandler<MouseEventArgs> LoadMore;

        private void OnPreviewUp(object sender, MouseButtonEventArgs e)
        {
            // A release with no press on this bar, such as a drag that began elsewhere, raises
            // nothing.
            if (!_pressed)
            {
                return;
            }

            _pressed = false;
            // Marking the preview event handled stops the release from being processed further up
            // the element tree.
            e.Handled = true;
            LoadMore?.Invoke(this, e);
        }

        private void OnPreviewDown(object sender, MouseButtonEventArgs e)
        {
            _pressed = true;
        }
    }
}
