/*
 * Callers poll CheckDateChanged to learn when the local calendar day has moved on; the static
 * field holds the last date seen, and DayChanged fires once for each change detected.
 */
using System;

namespace gartaVia.Notifier
{
    public static class DateChangeNotifier
    {
        private static DateTime? _currentDate;
        public static event EventHandler<EventArgs> DayChanged;

        public static void CheckDateChanged()
        {
            // The first call only records today's date, so no event fires for it.
            if (!_currentDate.HasValue)
            {
                _currentDate = DateTime.Now.Date;
            }
            else if (_currentDate.Value.Date != DateTime.Now.Date)
            {
                _currentDate = DateTime.Now.Date;
                OnDayChanged();
            }
        }

        private static void OnDayChanged()
        {
            DayChanged?.Invoke(null, null);
        }
    }
}
