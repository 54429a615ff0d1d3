/*
 * Registration entry points through which the host supplies function pointers for date and time
 * work: current time, zone lookup and conversion, millisecond conversion, weekday, week-of-year
 * and workday queries, and server date formatting and parsing. Each method only stores its pointer
 * in a matching static field on DateTimeHelper and calls nothing, so a later call for the same
 * callback replaces the earlier pointer for every reader of that field. Until a method is called,
 * its field keeps whatever value DateTimeHelper gives it.
 */
using KotlinModels;

namespace RenvaTia
{
    public class DateTime
    {
        public static unsafe void GetNowCallback(delegate*<TTCalendar> function)
        {
            DateTimeHelper.GetNowFun = function;
        }

        public static unsafe void GetNowByZoneCallback(delegate*<string, TTCalendar> function)
        {
            DateTimeHelper.GetNowByZoneFun = function;
        }

        /// <summary>
        /// The pointer is stored in GetTimeInMilisFun, spelled with one l, which matters when
        /// searching for its readers.
        /// </summary>
        public static unsafe void GetTimeInMillisCallback(delegate*<TTCalendar, long> function)
        {
            DateTimeHelper.GetTimeInMilisFun = function;
        }

        /// <summary>
        /// Likewise stored under the one-l spelling GetTimeByMilisAndZoneFun.
        /// </summary>
        public static unsafe void GetTimeByMillisAndZoneCallback(delegate*<long, string, TTCalendar> function)
        {
            DateTimeHelper.GetTimeByMilisAndZoneFun = function;
        }

        /// <summary>
        /// The pointer takes seven int arguments and a string and returns a TTCalendar;
        /// GetDayOfWeek and GetWeekOfYear take the same eight arguments but return an int.
        /// </summary>
        public static unsafe void GetTimeCallback(delegate*<int, int, int, int, int, int, int, string, TTCalendar> function)
        {
            DateTimeHelper.GetTimeFun = function;
        }

        public static unsafe void GetDayOfWeekCallback(delegate*<int, int, int, int, int, int, int, string, int> function)
        {
            DateTimeHelper.GetDayOfWeekFun = function;
        }

        public static unsafe void GetLocalZoneCallback(delegate*<string> function)
        {
          DateTimeHelper.GetLocalZoneFun= function;
        }

        public static unsafe void GetZoneOffsetCallback(delegate*<string, long, int> function)
        {
            DateTimeHelper.GetZoneOffsetFun = function;
        }

        /// <summary>
        /// The pointer returns an int rather than a bool; GetIsRestCallback has the same shape.
        /// </summary>
        public static unsafe void GetIsWorkDayCallback(delegate*<TTCalendar, int> function)
        {
            DateTimeHelper.GetIsWorkDayFun = function;
        }

        public static unsafe void GetIsRestCallback(delegate*<TTCalendar, int> function)
        {
            DateTimeHelper.GetIsRestFun = function;
        }

        public static unsafe void GetWeekOfYearCallback(delegate*<int, int, int, int, int, int, int, string, int> function)
        {
           DateTimeHelper.GetWeekOfYearFun = function;
        }

        public static unsafe void GetFirstDayOfWeekCallback(delegate*<int> function)
        {
           DateTimeHelper.GetFirstDayOfWeekFun = function;
        }

        /// <summary>
        /// This pointer takes three ints, a string and two more ints, an order unlike the seven-int
        /// callbacks above.
        /// </summary>
        public static unsafe void SetDayOfWeekCallback(delegate*<int, int, int, string, int, int, TTCalendar> function)
        {
           DateTimeHelper.SetDayOfWeekFun = function;
        }

        public static unsafe void CurrentTimeMillisCallback(delegate*<long> function)
        {
           DateTimeHelper.CurrentTimeMillisFun = function;
        }

        public static unsafe void FormatServerDateCallback(delegate*<TTCalendar, string> function)
        {
            DateTimeHelper.FormatServerDateFun = function;
        }

        public static unsafe void ParseServerDateCallback(delegate*<string, TTCalendar> function)
        {
            DateTimeHelper.ParseServerDateFun = function;
        }

        public static unsafe void ConvertDateToTimeCallback(delegate*<TTCalendar, long> function)
        {
          DateTimeHelper.ConvertDateToTimeFun=function;
        }

        /// <summary>
        /// The pointer takes a string and a TTCalendar and returns a new TTCalendar; the next
        /// callback adds a second string after the calendar.
        /// </summary>
        public static unsafe void ConvertDateToUTCCallback(delegate*<string, TTCalendar, TTCalendar> function)
        {
            DateTimeHelper.ConvertDateToUTCFun = function;
        }

        public static unsafe void ConvertDateFromOneTimeZoneToAnotherTimeZoneCallback(delegate*<string, TTCalendar, string, TTCalendar> function)
        {
            DateTimeHelper.ConvertDateFromOneTimeZoneToAnotherTimeZoneFun = function;
        }

        /// <summary>
        /// The pointer takes a string, a long and a second string and returns a string.
        /// </summary>
        public static unsafe void FormatDateByTimeZoneCallback(delegate*<string,long,string,string> function)
        {
          DateTimeHelper.FormatDateByTimeZoneFun = function;
        }
    }
}
