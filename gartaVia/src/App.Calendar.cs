using gartaVia.Views.Calendar;

namespace gartaVia
{
    public partial class App
    {
        /// <summary>
        /// The month of the desktop widget, which the calendar tells of each change; null while the
        /// widget is not shown.
        /// </summary>
        public static ICalendarView GetGridWidgetCalendar()
        {
            return GridWidget?.GetMonthView();
        }
    }
}
