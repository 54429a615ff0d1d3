using System.Collections.Generic;
using KotlinModels;

namespace RenvaTia
{
    // The holders that the public classes of RenvaTia fill: each keeps the function pointer it is
    // handed, so that the native core's calls can be answered through it.

    public static unsafe class DateTimeHelper
    {
        public static delegate*<TTCalendar> GetNowFun;
        public static delegate*<string, TTCalendar> GetNowByZoneFun;
        public static delegate*<TTCalendar, long> GetTimeInMilisFun;
        public static delegate*<long, string, TTCalendar> GetTimeByMilisAndZoneFun;
        public static delegate*<int, int, int, int, int, int, int, string, TTCalendar> GetTimeFun;
        public static delegate*<int, int, int, int, int, int, int, string, int> GetDayOfWeekFun;
        public static delegate*<string> GetLocalZoneFun;
        public static delegate*<string, long, int> GetZoneOffsetFun;
        public static delegate*<TTCalendar, int> GetIsWorkDayFun;
        public static delegate*<TTCalendar, int> GetIsRestFun;
        public static delegate*<int, int, int, int, int, int, int, string, int> GetWeekOfYearFun;
        public static delegate*<int> GetFirstDayOfWeekFun;
        public static delegate*<int, int, int, string, int, int, TTCalendar> SetDayOfWeekFun;
        public static delegate*<long> CurrentTimeMillisFun;
        public static delegate*<TTCalendar, string> FormatServerDateFun;
        public static delegate*<string, TTCalendar> ParseServerDateFun;
        public static delegate*<TTCalendar, long> ConvertDateToTimeFun;
        public static delegate*<string, TTCalendar, TTCalendar> ConvertDateToUTCFun;
        public static delegate*<string, TTCalendar, string, TTCalendar> ConvertDateFromOneTimeZoneToAnotherTimeZoneFun;
        public static delegate*<string, long, string, string> FormatDateByTimeZoneFun;
    }

    public static unsafe class TaskHandler
    {
        public static delegate*<string, TASK> GetTaskByIdFun;
        public static delegate*<TASK, void> UpdateTaskFun;
        public static delegate*<TASK, void> UpdateTaskAndRemindersFun;
        public static delegate*<TASK, TASK> CreateTaskFun;
        public static delegate*<TASK, int, TASK> CloneTaskFun;
        public static delegate*<TASK, List<CheckItem>, void> UpdateCheckListItemsFun;
        public static delegate*<string, void> DeletePomodoroSummariesFun;
        public static delegate*<List<string>, int, List<TASK>> GetTasksByParentSidFun;
        public static delegate*<long, long, int, long> GetTaskInsertOrderFun;
        public static delegate*<TASK, string, string, void> UpdateTaskParentFun;
        public static delegate*<TASK, void> UnCompletedTaskLocationFun;
        public static delegate*<TASK, void> ResetTaskColumnToDefaultIdIfIsEmptyFun;
        public static delegate*<TASK, int, void> TryToScheduleReminderFun;
        public static delegate*<TASK, void> ResetPomoDataFun;
        public static delegate*<string, long, void> CorrectPomoAndStopwatchWhenTaskCompleteFun;
    }

    public static unsafe class SingleRepeatHandler
    {
        public static delegate*<List<string>, string> ShowDeleteChoiceDialogFun;
        public static delegate*<List<string>, string> ShowUpdateDateChoiceDialogFun;
        public static delegate*<string, List<TASK>, TaskDeletedUndoModel, void> OnEndDeterminedFun;
    }

    public static unsafe class ToolsHandler
    {
        public static delegate*<string> GetUUIDFun;
    }

    public static unsafe class UtilsHandler
    {
        public static delegate*<string, void> GetToastFun;
        public static delegate*<TTCalendar, void> GetToastTimeFun;
        public static delegate*<TASK, void> TestRemindValidFun;
        public static delegate*<TTCalendar, TTCalendar, void> TestTaskIsModifiedInEarlyMorningFun;
        public static delegate*<TASK, void> ToastRepeatCountRemainingFun;
        public static delegate*<long> GetCurrentRemoteUserIdFun;
        public static delegate*<string> GetUserIdFun;

        /// <summary>
        /// The native core is being let go: drops every function pointer it was handed, so that
        /// nothing calls back through a stale one.
        /// </summary>
        public static void DetachDll()
        {
            GetToastFun = null;
            GetToastTimeFun = null;
            TestRemindValidFun = null;
            TestTaskIsModifiedInEarlyMorningFun = null;
            ToastRepeatCountRemainingFun = null;
            GetCurrentRemoteUserIdFun = null;
            GetUserIdFun = null;
        }
    }
}
