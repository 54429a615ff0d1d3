/*
 * Supplies three WPF binding converters for calendar day cells. One decides whether a day-name
 * line is shown at all, one returns a day's holiday text, and one multi-value converter picks the
 * single label under a day's number. The label and holiday converters build a ChineseCalendar for
 * the date and read its Gregorian-date, weekday and lunar holiday strings. LocalSettings.Settings
 * flags and the Utils package and region checks decide which of these sources wins. All three
 * converters are one-way, and ConvertBack returns null.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using gartaVia.Models;
using gartaVia.Resource;
using gartaVia.Util;
using gartaVia.Util.LunarUtils;

namespace gartaVia.Converter
{
    /// <summary>
    /// Yields true when lunar text, holidays or week numbers are enabled in settings. The bound
    /// value is ignored, so the result changes only when the binding re-evaluates the converter.
    /// </summary>
    public class DayNameVisibleConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter,
            CultureInfo culture)
        {
            if (LocalSettings.Settings.EnableLunar || LocalSettings.Settings.EnableHoliday || LocalSettings.Settings.ShowWeek)
            {
                return true;
            }
            return false;
        }

        public object ConvertBack(object value, Type targetType, object parameter,
            CultureInfo culture)
        {
            return null;
        }
    }


    public class HolidayTextConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter,
            CultureInfo culture)
        {
            // The tick package never shows holiday text through this converter.
            if (Utils.IsTickPackage()) return string.Empty;
            var dateTime = (DateTime?)value;
            if (dateTime != null)
            {
                // Checks run in a fixed order: date holiday, then weekday holiday, then lunar
                // holiday. The first non-empty string wins regardless of the lunar or holiday
                // settings. A null value, an empty calendar date or any exception thrown inside
                // this block yields an empty string.
                try
                {
                    var chineseCalendar = new ChineseCalendar(dateTime.Value);
                    if (Utils.IsEmptyDate(chineseCalendar.Date))
                    {
                        return string.Empty;
                    }
                    if (!string.IsNullOrEmpty(chineseCalendar.DateHoliday))
                    {
                        return chineseCalendar.DateHoliday;
                    }
                    if (!string.IsNullOrEmpty(chineseCalendar.WeekDayHoliday))
                    {
                        return chineseCalendar.WeekDayHoliday;
                    }
                    if (!string.IsNullOrEmpty(chineseCalendar.ChineseCalendarHoliday))
                    {
                        return chineseCalendar.ChineseCalendarHoliday;
                    }
                }
                catch (Exception e)
                {
                }
            }
            return string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter,
            CultureInfo culture)
        {
            return null;
        }
    }

    /// <summary>
    /// Picks one label per day and expects exactly six bound values, with the date at index 0 and a
    /// bool at index 2. Any other count, or a first value that is not a DateTime, gives an empty
    /// string.
    /// </summary>
    public class DayNameConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter,
            CultureInfo culture)
        {
            // In the tick package without holidays, only the week number can appear.
            if (Utils.IsTickPackage() && !Utils.IsShowHoliday())
            {
                return GetShowWeekNum(values);
            }

            if (values?.Length == 6)
            {
                if (values[0] is DateTime dateTime)
                {
                    // The Japanese region uses the cached holiday list instead of the Chinese
                    // calendar. A holiday on this exact date with region jp is shown when holidays
                    // are enabled; otherwise the week number is shown.
                    if (Utils.IsJp())
                    {
                        var holidayModel = HolidayManager.GetCacheHolidays(dateTime, dateTime).Find(item => item.date.Date.Equals(dateTime.Date));
                        if (holidayModel != null && holidayModel.region == HolidayRegion.jp && LocalSettings.Settings.EnableHoliday)
                        {
                            return holidayModel.name;
                        }
                        return GetShowWeekNum(values);
                    }
                    var chineseCalendar = new ChineseCalendar(dateTime);
                    if (Utils.IsEmptyDate(chineseCalendar.Date))
                    {
                        return string.Empty;
                    }
                    try
                    {
                        if (LocalSettings.Settings.EnableLunar || LocalSettings.Settings.EnableHoliday)
                        {
                            // Only lunar holidays containing one of the four names below outrank
                            // Gregorian and weekday holidays. Other lunar holidays, and any lunar
                            // holiday when Date is month 10 day 1, fall through to the later
                            // checks.
                            if (!string.IsNullOrEmpty(chineseCalendar.ChineseCalendarHoliday) && (chineseCalendar.Date.Month != 10 || chineseCalendar.Date.Day != 1))
                            {
                                var c = chineseCalendar.ChineseCalendarHoliday;
                                if (c.Contains("除夕") || c.Contains("春节") || c.Contains("中秋") || c.Contains("端午"))
                                {
                                    return c;
                                }
                            }
                        }
                        // After the major festivals, the priority is: date holiday, weekday
                        // holiday, any lunar holiday (when lunar is on), solar term, week number,
                        // then plain lunar day text.
                        if (LocalSettings.Settings.EnableHoliday)
                        {    
                            if (!string.IsNullOrEmpty(chineseCalendar.DateHoliday))
                            {
                                return chineseCalendar.DateHoliday;
                            }
                            if (!string.IsNullOrEmpty(chineseCalendar.WeekDayHoliday))
                            {
                                return chineseCalendar.WeekDayHoliday;
                            }
                        }

                        if (LocalSettings.Settings.EnableLunar && !string.IsNullOrEmpty(chineseCalendar.ChineseCalendarHoliday))
                        {
                            return chineseCalendar.ChineseCalendarHoliday;
                        }
                        var chineseTwentyFour = chineseCalendar.ChineseTwentyFourDay;
                        if (!string.IsNullOrEmpty(chineseTwentyFour))
                        {
                            // With lunar on, every solar term is shown. With only holidays on, a
                            // solar term shows only if it contains the listed name.
                            if (LocalSettings.Settings.EnableLunar ||
                                (LocalSettings.Settings.EnableHoliday && chineseTwentyFour.Contains("清明")))
                            {
                                return chineseTwentyFour;
                            }
                        }
                        var showWeek = GetShowWeekNum(values);
                        if (!string.IsNullOrEmpty(showWeek))
                        {
                            return showWeek;
                        }
                        // On lunar day 1 the month string replaces the day string, so each lunar
                        // month's first cell names the month.
                        if (LocalSettings.Settings.EnableLunar)
                        {
                            if (chineseCalendar.ChineseDay == 1)
                            {
                                return chineseCalendar.ChineseMonthString;
                            }
                            return chineseCalendar.ChineseDayString;
                        }
                    }
                    catch (Exception e)
                    {
                    }
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Returns a week number only on the cell that starts a row: the day whose name equals
        /// WeekStartFrom, or Monday when weekends are hidden. The number is taken from the row's
        /// last shown day, 6 days on with weekends or 4 days on without. For example, with weeks
        /// starting Sunday, Sunday 5 January is labelled with the week of Saturday 11 January.
        /// values[0] must be a DateTime and values[2] a bool, or it returns an empty string.
        /// </summary>
        private static string GetShowWeekNum(object[] values)
        {
            if (values[0] is DateTime dateTime && values[2] is bool direction && LocalSettings.Settings.ShowWeek)
            {
                if (dateTime.DayOfWeek.ToString() == LocalSettings.Settings.WeekStartFrom ||
                    (!LocalSettings.Settings.ShowCalWeekend && dateTime.DayOfWeek == DayOfWeek.Monday))
                {
                    return DateUtils.GetWeekNumStrOfYear(dateTime.AddDays(LocalSettings.Settings.ShowCalWeekend ? 6 : 4));
                }
            }
            return string.Empty;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter,
            CultureInfo culture)
        {
            return null;
        }
    }
}
