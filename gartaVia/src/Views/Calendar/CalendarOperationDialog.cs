using System;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using gartaVia.Util;

namespace gartaVia.Views.Calendar
{
    /// <summary>
    /// What can be done with an event of a subscribed calendar, at the mouse: outside the calendar
    /// it is shown there, on its day.
    /// </summary>
    public class CalendarOperationDialog : ContextMenu
    {
        public CalendarOperationDialog(string id, bool? isAllDay, DateTime? startDate, DateTime? dueDate, bool inCalendar)
        {
            Placement = PlacementMode.MousePoint;
            var item = new MenuItem
            {
                Header = Utils.GetString("CalendarViewInCalendar"),
                IsEnabled = !inCalendar && startDate.HasValue
            };
            item.Click += (sender, e) => App.Window?.ShowCalendarAt(startDate ?? DateTime.Today);
            Items.Add(item);
        }

        public void Show()
        {
            IsOpen = true;
        }
    }
}
