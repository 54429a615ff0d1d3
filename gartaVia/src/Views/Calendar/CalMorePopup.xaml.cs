/*
 * A menu control that hosts itself inside an EscPopup, which fades in at the mouse and closes on a
 * click outside it. Its items call the print or subscribe callbacks passed to the second
 * constructor and then close the popup. The two print items pass false and true and record the
 * same click event. A nested print popup follows the mouse over the print item and closes together
 * with the main popup.
 */
namespace gartaVia.Views.Calendar
{
    using gartaVia.Util;
    using gartaVia.Views.Misc;
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Input;

    /// <summary>
    /// CalMorePopup.xaml 的交互逻辑
    /// </summary>
    public partial class CalMorePopup : UserControl
    {
        private readonly EscPopup _popup;
        private readonly Action _showSubscribe;
        private readonly Action<bool> _print;

        public CalMorePopup()
        {
            InitializeComponent();
            _popup = new EscPopup
            {
                StaysOpen = false,
                PopupAnimation = PopupAnimation.Fade,
                Placement = PlacementMode.Mouse,
                Child = this
            };
            // Closing the nested print popup here keeps it from staying open after the main popup
            // closes.
            _popup.Closed += (sender, e) => PrintPopup.IsOpen = false;
        }

        public CalMorePopup(Action showSubscribe, Action<bool> print) : this()
        {
            _showSubscribe = showSubscribe;
            _print = print;
        }

        private void ShowOrHidePrintPopup(object sender, MouseEventArgs e)
        {
            PrintPopup.IsOpen = PrintItem.IsMouseOver;
        }
            
        private void PrintAvailable(object sender, RoutedEventArgs e)
        {
            _print(false);

            UserActCollectUtils.AddClickEvent("calendar", "toolbar", "print");
            _popup.IsOpen = false;
        }

        private void PrintDetail(object sender, RoutedEventArgs e)
        {
            _print(true);

            UserActCollectUtils.AddClickEvent("calendar", "toolbar", "print");
            _popup.IsOpen = false;
        }

        private void ShowSubscribe(object sender, RoutedEventArgs e)
        {
            _showSubscribe();
            _popup.IsOpen = false;
        }

        public void Show(double pointX, double pointY)
        {
            _popup.IsOpen = true;
            _popup.HorizontalOffset = pointX - ActualWidth;
            _popup.VerticalOffset = pointY;
            // The popup is opened first so the control gets laid out. The offset is set, layout is
            // forced, and the offset is set again because ActualWidth can still be 0 before the
            // first layout. The second value places the popup one control width to the left of
            // pointX.
            UpdateLayout();
            _popup.HorizontalOffset = pointX - ActualWidth;
        }
    }
}
