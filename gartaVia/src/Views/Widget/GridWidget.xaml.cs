/*
 * Hosts a month-calendar widget window that sits on the desktop behind other windows, restores its
 * saved size and position, and writes them back to the application settings whenever they change.
 * Once the native handle exists, the window's style and parent are changed so it stays at the
 * bottom of the z-order and cannot be maximized. The header buttons and the month picker all move
 * the embedded MonthView and then call NotifyTitleChanged, so the year-month text follows the date
 * the view reports. The sync button posts a SyncEvent on the default event bus and starts a
 * rotation animation.
 */
using EventBus;
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using gartaVia.Event;
using gartaVia.Util;
using gartaVia.Views.Time;
using System.Windows.Controls;
using gartaVia.Views.Calendar;
using System.Windows.Media.Animation;

namespace gartaVia.Views.Widget
{
    public partial class GridWidget
    {
        /// <summary>
        /// Fallback position used when the saved position lies past the screen's working area or
        /// the screen lookup throws.
        /// </summary>
        private const int DefaultTop = 100;
        private const int DefaultLeft = 600;

        public GridWidget()
        {
            InitializeComponent();
            // The native handle only exists once the source is initialized, so the style and
            // parent changes are hooked here rather than done in the constructor.
            SourceInitialized += OnWindowSourceInitialized;
        }

        // noted: run this code when  initialize - running
        private static void OnWindowSourceInitialized(object sender, EventArgs e)
        {
            //noted: get window handle by casting sender to window
            var helper = new WindowInteropHelper((Window)sender);
            // The handler is static and works only through the sender, so it relies on being
            // attached to a Window.
            var handle = helper.Handle;

            // noted: remove the maximize box from the window style
            var windowStyle = NativeUtils.GetWindowLong(handle, WinParameter.GWL_STYLE);
            // The current style is read first and only one bit is cleared, so all other style bits
            // are kept.
            NativeUtils.SetWindowLong(handle, WinParameter.GWL_STYLE, windowStyle & ~0x10000);
            //noted: set parent to desktop, otherwise will be child of the main window
            NativeUtils.SetWindowLong(handle, WinParameter.GWL_HWNDPARENT, (int)NativeUtils.GetDesktopPtr());
            //noted: set the window postion to the bottom
            NativeUtils.SetWindowPos(handle, WinStatus.HWND_BOTTOM, 0, 0, 0, 0, WinStatus.SWP_NOACTIVATE | WinStatus.SWP_NOOWNERZORDER |
                                                                                WinStatus.SWP_NOSIZE | WinStatus.SWP_NOSENDCHANGING | WinStatus.SWP_NOMOVE);
        }

        private void OnDragBarMouseDown(object sender, MouseButtonEventArgs e)
        {
            // WPF's DragMove requires the left button to be down, so any other button leaves the
            // window where it is.
            if (e.LeftButton != MouseButtonState.Pressed)
            {
                return;
            }
            DragMove();
        }

        private void OnWidgetInitialized(object sender, EventArgs e)
        {
            // Size and position are restored before the calendar is filled, from the values the
            // size and location handlers saved.
            InitSizeAndLocation();

            MonthView.GoTo(DateTime.Today);
            NotifyTitleChanged(DateTime.Today);

            // Removing the handler before adding it keeps a single subscription if this runs more
            // than once.
            MonthView.PivotDateChanged -= OnPivotDateChanged;
            MonthView.PivotDateChanged += OnPivotDateChanged;
        }

        private void OnPivotDateChanged(object sender, DateTime date)
        {
            NotifyTitleChanged(date);
        }


        private void InitSizeAndLocation()
        {
            var width = Properties.Settings.Default.GridWidgetWidth;
            var height = Properties.Settings.Default.GridWidgetHeight;
            var left = Properties.Settings.Default.GridWidgetLeft;
            var top = Properties.Settings.Default.GridWidgetTop;

            this.Width = width;
            this.Height = height;
            try
            {
                var helper = new WindowInteropHelper(this);
                var screen = System.Windows.Forms.Screen.FromHandle(helper.Handle);

                // Only the upper bound is checked: for example, a saved left of 2500 on a
                // 1920-wide working area becomes 600, while the saved top is kept if it fits.
                if (left > screen.WorkingArea.Width)
                {
                    left = DefaultLeft;
                }
                if (top > screen.WorkingArea.Height)
                {
                    top = DefaultTop;
                }
            }
            catch (Exception)
            {
                // Any failure in the screen lookup resets both coordinates to the defaults, even
                // if only one was out of range.
                left = DefaultLeft;
                top = DefaultTop;
            }
            Left = left;
            Top = top;
        }

        #region Header

        private void OnSyncClick(object sender, MouseButtonEventArgs e)
        {
            //noted: fire update event 
            SimpleEventBus.GetDefaultEventBus().Post(new SyncEvent(true), TimeSpan.Zero);
            //noted: SyncPah start rotate
            var rotateStoryboard = (Storyboard)FindResource("SyncPathRotateStoryboard");
            // The storyboard is started here and is not stopped anywhere in this class.
            rotateStoryboard.Begin(SyncPath);
        }

        private void OnLastClick(object sender, RoutedEventArgs e)
        {
            // Last moves the view back and returns the date it now shows, which is what the header
            // displays.
            var navigateDate = MonthView.Last();
            NotifyTitleChanged(navigateDate); ;

        }
        private void OnTodayClick(object sender, RoutedEventArgs e)
        {
            MonthView.GoTo(DateTime.Today);
            NotifyTitleChanged(DateTime.Today);
        }
        private void OnNextClick(object sender, RoutedEventArgs e)
        {
            var navigateDate = MonthView.Next();
            NotifyTitleChanged(navigateDate);
        }

        private void NotifyTitleChanged(DateTime date)
        {
            DateText.Text = DateUtils.FormatYearMonth(date);
        }

        #endregion

        private void OnGridWidgetSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Settings are saved on every size change, so each resize step during a drag writes to
            // disk.
            Properties.Settings.Default.GridWidgetWidth = Width;
            Properties.Settings.Default.GridWidgetHeight = Height;
            Properties.Settings.Default.Save();
        }


        private void OnGridWidgetLocationChanged(object sender, EventArgs e)
        {
            // These are the values InitSizeAndLocation reads back when the widget next starts.
            Properties.Settings.Default.GridWidgetLeft = Left;
            Properties.Settings.Default.GridWidgetTop = Top;
            Properties.Settings.Default.Save();
        }

        public MonthView GetMonthView()
        {
            return MonthView;
        }

        private void OnDateClick(object sender, MouseButtonEventArgs e)
        {
            // Marking the event handled keeps the click from reaching parent elements.
            e.Handled = true;

            //noted: init monthPicker when click
            var monthPicker = new MonthPicker(MonthView.PivotDate);
            //noted:select month event listener
            MonthPickerPopup.Child = monthPicker;
            MonthPickerPopup.IsOpen = true;
            // A fresh picker is built on each click and replaces the popup's previous child;
            // picking a month closes the popup and moves the view and title to that month.
            monthPicker.MonthSelected += (o, time) => 
            {
                MonthPickerPopup.IsOpen = false;
                MonthView.GoTo(time);
                NotifyTitleChanged(time);
            };
           
        }

        public void Reload()
        {
            // The null-conditional call makes Reload do nothing when no MonthView is present.
            GetMonthView()?.Reload();
          
        }


        // noted: keep it from being maximized
        private void OnWindowStateChanged(object sender, EventArgs e)
        {
            if (WindowState == WindowState.Maximized)
            {
                // Any maximize, for example from a double-click on a caption, is turned straight
                // back to the normal state.
                WindowState = WindowState.Normal;
            }
        }
    }
}
