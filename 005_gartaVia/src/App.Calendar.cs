using System.Linq;
using System.Windows;
using gartaVia.Views.Calendar;

namespace gartaVia
{
    public partial class App
    {
        /// <summary>
        /// The month of the desktop widget when it is open: the window, other than the main one,
        /// that holds a MonthView named so.
        /// </summary>
        public static ICalendarView GetGridWidgetCalendar()
        {
            return Current?.Windows.OfType<Window>().Where(window => window != Window)
                .Select(window => window.FindName("MonthView")).OfType<MonthView>().FirstOrDefault();
        }
    }
}
