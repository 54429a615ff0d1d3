using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using gartaVia.Util;

namespace gartaVia.Views
{
    /// <summary>
    /// Quick dates for a task (today, tomorrow, next Monday) and a calendar, shown at the mouse;
    /// choosing one closes it and tells DateSelect the day.
    /// </summary>
    public class QuickDateDialog : UserControl
    {
        private readonly System.Windows.Controls.Calendar _calendar = new System.Windows.Controls.Calendar();
        private readonly Popup _popup = new Popup { StaysOpen = false, Placement = PlacementMode.MousePoint, AllowsTransparency = true };

        public event EventHandler<DateTime> DateSelect;

        public QuickDateDialog()
        {
            var today = DateTime.Today;
            var quick = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Center };
            AddItem(quick, "Center_Today", today);
            AddItem(quick, "Public_Tomorrow", today.AddDays(1));
            var toMonday = ((int)DayOfWeek.Monday - (int)today.DayOfWeek + 7) % 7;
            AddItem(quick, "Monday", today.AddDays(toMonday == 0 ? 7 : toMonday));
            _calendar.SelectedDatesChanged += (sender, e) =>
            {
                if (_calendar.SelectedDate.HasValue && _popup.IsOpen)
                {
                    Select(_calendar.SelectedDate.Value);
                }
            };
            var panel = new StackPanel { Children = { quick, _calendar } };
            panel.SetResourceReference(Panel.BackgroundProperty, "PopupBackground");
            Content = panel;
            _popup.Child = this;
        }

        public void SetSelected(DateTime? date)
        {
            _calendar.SelectedDate = date?.Date;
            _calendar.DisplayDate = date ?? DateTime.Today;
        }

        public void Show()
        {
            _popup.IsOpen = true;
        }

        private void AddItem(Panel panel, string key, DateTime date)
        {
            var item = new TextBlock { Text = Utils.GetString(key), Padding = new Thickness(10, 6, 10, 6), Cursor = Cursors.Hand, Background = System.Windows.Media.Brushes.Transparent };
            item.MouseLeftButtonUp += (sender, e) => Select(date);
            panel.Children.Add(item);
        }

        private void Select(DateTime date)
        {
            _popup.IsOpen = false;
            DateSelect?.Invoke(this, date);
        }
    }
}
