/*
 * Loads calendar display models for a date range through TaskDao and keeps each result in a static
 * dictionary. Later calls for the same days reuse the stored list.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using gartaVia.Dal;
using gartaVia.Models;

namespace gartaVia.Views.Calendar.Month
{
    public static class MonthDataProvider
    {
        private static Dictionary<string, List<CalendarDisplayModel>> _data = new Dictionary<string, List<CalendarDisplayModel>>();

        public static async Task<List<CalendarDisplayModel>> GetCalendarDisplayModels(DateTime startDate, DateTime endDate, bool withCompleted = false)
        {
            // The cache key is the start and end day in yyyyMMdd form, and
            // entries are never removed.
            var key = startDate.ToString("yyyyMMdd") + "-" + endDate.ToString("yyyyMMdd");
            if (_data.ContainsKey(key)) return _data[key];
            var v = await TaskDao.GetCalendarDisplayModels(startDate, endDate);
            // Checked again after the await because another call for the same key may have stored
            // a list in the meantime, and Add throws on a duplicate key.
            if (!_data.ContainsKey(key))
            {
                _data.Add(key, v);
            }

            return v;
        }
    }
}
