using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using KotlinModels;
using RenvaTia;
using Xunit;

namespace ValvoNix.Tests;

/// <summary>
/// Each public class of RenvaTia stores the function it is handed in a holder of Handlers.cs. Every
/// registered function below records its own name, so calling each holder shows which function it reached
/// (the ones sharing a signature could be swapped without a compile error).
/// </summary>
public unsafe class RenvaTiaTests
{
    static readonly List<string> Calls = new List<string>();
    static T Hit<T>([CallerMemberName] string name = null) { Calls.Add(name); return default; }
    static void Hit0([CallerMemberName] string name = null) => Calls.Add(name);

    static readonly Type[] Holders = { typeof(DateTimeHelper), typeof(TaskHandler), typeof(UtilsHandler), typeof(ToolsHandler), typeof(SingleRepeatHandler) };
    static FieldInfo[] Pointers(Type holder) => holder.GetFields(BindingFlags.Public | BindingFlags.Static);

    /// <summary>Names of the holder's pointers that are null; checked before calling, as a null one would crash the run.</summary>
    static string[] Unset(Type holder) => Pointers(holder).Where(f => (IntPtr)f.GetValue(null) == IntPtr.Zero).Select(f => f.Name).ToArray();

    public RenvaTiaTests()
    {
        Calls.Clear();
        foreach (var f in Holders.SelectMany(Pointers)) f.SetValue(null, IntPtr.Zero);
    }

    static TTCalendar GetNow() => Hit<TTCalendar>();
    static TTCalendar GetNowByZone(string z) => Hit<TTCalendar>();
    static long GetTimeInMillis(TTCalendar c) => Hit<long>();
    static TTCalendar GetTimeByMillisAndZone(long m, string z) => Hit<TTCalendar>();
    static TTCalendar GetTime(int y, int mo, int d, int h, int mi, int s, int ms, string z) => Hit<TTCalendar>();
    static int GetDayOfWeek(int y, int mo, int d, int h, int mi, int s, int ms, string z) => Hit<int>();
    static string GetLocalZone() => Hit<string>();
    static int GetZoneOffset(string z, long m) => Hit<int>();
    static int GetIsWorkDay(TTCalendar c) => Hit<int>();
    static int GetIsRest(TTCalendar c) => Hit<int>();
    static int GetWeekOfYear(int y, int mo, int d, int h, int mi, int s, int ms, string z) => Hit<int>();
    static int GetFirstDayOfWeek() => Hit<int>();
    static TTCalendar SetDayOfWeek(int y, int mo, int d, string z, int w, int f) => Hit<TTCalendar>();
    static long CurrentTimeMillis() => Hit<long>();
    static string FormatServerDate(TTCalendar c) => Hit<string>();
    static TTCalendar ParseServerDate(string s) => Hit<TTCalendar>();
    static long ConvertDateToTime(TTCalendar c) => Hit<long>();
    static TTCalendar ConvertDateToUTC(string z, TTCalendar c) => Hit<TTCalendar>();
    static TTCalendar ConvertZone(string from, TTCalendar c, string to) => Hit<TTCalendar>();
    static string FormatDateByTimeZone(string f, long m, string z) => Hit<string>();

    [Fact]
    public void DateTime_HolderCallsTheRegisteredFunction()
    {
        RenvaTia.DateTime.GetNowCallback(&GetNow);
        RenvaTia.DateTime.GetNowByZoneCallback(&GetNowByZone);
        RenvaTia.DateTime.GetTimeInMillisCallback(&GetTimeInMillis);
        RenvaTia.DateTime.GetTimeByMillisAndZoneCallback(&GetTimeByMillisAndZone);
        RenvaTia.DateTime.GetTimeCallback(&GetTime);
        RenvaTia.DateTime.GetDayOfWeekCallback(&GetDayOfWeek);
        RenvaTia.DateTime.GetLocalZoneCallback(&GetLocalZone);
        RenvaTia.DateTime.GetZoneOffsetCallback(&GetZoneOffset);
        RenvaTia.DateTime.GetIsWorkDayCallback(&GetIsWorkDay);
        RenvaTia.DateTime.GetIsRestCallback(&GetIsRest);
        RenvaTia.DateTime.GetWeekOfYearCallback(&GetWeekOfYear);
        RenvaTia.DateTime.GetFirstDayOfWeekCallback(&GetFirstDayOfWeek);
        RenvaTia.DateTime.SetDayOfWeekCallback(&SetDayOfWeek);
        RenvaTia.DateTime.CurrentTimeMillisCallback(&CurrentTimeMillis);
        RenvaTia.DateTime.FormatServerDateCallback(&FormatServerDate);
        RenvaTia.DateTime.ParseServerDateCallback(&ParseServerDate);
        RenvaTia.DateTime.ConvertDateToTimeCallback(&ConvertDateToTime);
        RenvaTia.DateTime.ConvertDateToUTCCallback(&ConvertDateToUTC);
        RenvaTia.DateTime.ConvertDateFromOneTimeZoneToAnotherTimeZoneCallback(&ConvertZone);
        RenvaTia.DateTime.FormatDateByTimeZoneCallback(&FormatDateByTimeZone);

        Assert.Empty(Unset(typeof(DateTimeHelper)));
        var c = new TTCalendar();
        DateTimeHelper.GetNowFun();
        DateTimeHelper.GetNowByZoneFun("z");
        DateTimeHelper.GetTimeInMilisFun(c);
        DateTimeHelper.GetTimeByMilisAndZoneFun(1, "z");
        DateTimeHelper.GetTimeFun(2024, 3, 5, 0, 0, 0, 0, "z");
        DateTimeHelper.GetDayOfWeekFun(2024, 3, 5, 0, 0, 0, 0, "z");
        DateTimeHelper.GetLocalZoneFun();
        DateTimeHelper.GetZoneOffsetFun("z", 1);
        DateTimeHelper.GetIsWorkDayFun(c);
        DateTimeHelper.GetIsRestFun(c);
        DateTimeHelper.GetWeekOfYearFun(2024, 3, 5, 0, 0, 0, 0, "z");
        DateTimeHelper.GetFirstDayOfWeekFun();
        DateTimeHelper.SetDayOfWeekFun(2024, 3, 5, "z", 1, 1);
        DateTimeHelper.CurrentTimeMillisFun();
        DateTimeHelper.FormatServerDateFun(c);
        DateTimeHelper.ParseServerDateFun("d");
        DateTimeHelper.ConvertDateToTimeFun(c);
        DateTimeHelper.ConvertDateToUTCFun("z", c);
        DateTimeHelper.ConvertDateFromOneTimeZoneToAnotherTimeZoneFun("a", c, "b");
        DateTimeHelper.FormatDateByTimeZoneFun("f", 1, "z");

        Assert.Equal("GetNow GetNowByZone GetTimeInMillis GetTimeByMillisAndZone GetTime GetDayOfWeek " +
            "GetLocalZone GetZoneOffset GetIsWorkDay GetIsRest GetWeekOfYear GetFirstDayOfWeek " +
            "SetDayOfWeek CurrentTimeMillis FormatServerDate ParseServerDate ConvertDateToTime " +
            "ConvertDateToUTC ConvertZone FormatDateByTimeZone",
            string.Join(" ", Calls));
    }

    static TASK GetTaskById(string id) => Hit<TASK>();
    static void UpdateTask(TASK t) => Hit0();
    static void UpdateTaskAndReminders(TASK t) => Hit0();
    static TASK CreateTask(TASK t) => Hit<TASK>();
    static TASK CloneTask(TASK t, int i) => Hit<TASK>();
    static void UpdateCheckListItems(TASK t, List<CheckItem> items) => Hit0();
    static void DeletePomodoroSummaries(string id) => Hit0();
    static List<TASK> GetTasksByParentSid(List<string> ids, int i) => Hit<List<TASK>>();
    static long GetTaskInsertOrder(long a, long b, int i) => Hit<long>();
    static void UpdateTaskParent(TASK t, string a, string b) => Hit0();
    static void UnCompletedTaskLocation(TASK t) => Hit0();
    static void ResetTaskColumn(TASK t) => Hit0();
    static void TryToScheduleReminder(TASK t, int i) => Hit0();
    static void ResetPomoData(TASK t) => Hit0();
    static void CorrectPomoAndStopwatch(string id, long m) => Hit0();

    [Fact]
    public void ValvoNixTask_HolderCallsTheRegisteredFunction()
    {
        ValvoNixTask.GetTaskByIdCallback(&GetTaskById);
        ValvoNixTask.UpdateTaskCallback(&UpdateTask);
        ValvoNixTask.UpdateTaskAndRemindersCallback(&UpdateTaskAndReminders);
        ValvoNixTask.CreateTaskCallback(&CreateTask);
        ValvoNixTask.CloneTaskCallback(&CloneTask);
        ValvoNixTask.UpdateCheckListItemsCallback(&UpdateCheckListItems);
        ValvoNixTask.DeletePomodoroSummariesCallback(&DeletePomodoroSummaries);
        ValvoNixTask.GetTasksByParentSidCallback(&GetTasksByParentSid);
        ValvoNixTask.GetTaskInsertOrderCallback(&GetTaskInsertOrder);
        ValvoNixTask.UpdateTaskParentCallback(&UpdateTaskParent);
        ValvoNixTask.UnCompletedTaskLocationCallback(&UnCompletedTaskLocation);
        ValvoNixTask.ResetTaskColumnToDefaultIdIfIsEmptyCallback(&ResetTaskColumn);
        ValvoNixTask.TryToScheduleReminderCallback(&TryToScheduleReminder);
        ValvoNixTask.ResetPomoDataCallback(&ResetPomoData);
        ValvoNixTask.CorrectPomoAndStopwatchWhenTaskCompleteCallback(&CorrectPomoAndStopwatch);

        Assert.Empty(Unset(typeof(TaskHandler)));
        var t = new TASK();
        TaskHandler.GetTaskByIdFun("id");
        TaskHandler.UpdateTaskFun(t);
        TaskHandler.UpdateTaskAndRemindersFun(t);
        TaskHandler.CreateTaskFun(t);
        TaskHandler.CloneTaskFun(t, 1);
        TaskHandler.UpdateCheckListItemsFun(t, new List<CheckItem>());
        TaskHandler.DeletePomodoroSummariesFun("id");
        TaskHandler.GetTasksByParentSidFun(new List<string>(), 1);
        TaskHandler.GetTaskInsertOrderFun(1, 2, 3);
        TaskHandler.UpdateTaskParentFun(t, "a", "b");
        TaskHandler.UnCompletedTaskLocationFun(t);
        TaskHandler.ResetTaskColumnToDefaultIdIfIsEmptyFun(t);
        TaskHandler.TryToScheduleReminderFun(t, 1);
        TaskHandler.ResetPomoDataFun(t);
        TaskHandler.CorrectPomoAndStopwatchWhenTaskCompleteFun("id", 1);

        Assert.Equal("GetTaskById UpdateTask UpdateTaskAndReminders CreateTask CloneTask UpdateCheckListItems " +
            "DeletePomodoroSummaries GetTasksByParentSid GetTaskInsertOrder UpdateTaskParent " +
            "UnCompletedTaskLocation ResetTaskColumn TryToScheduleReminder ResetPomoData " +
            "CorrectPomoAndStopwatch",
            string.Join(" ", Calls));
    }

    static void Toast(string s) => Hit0();
    static void ToastTime(TTCalendar c) => Hit0();
    static void TestRemindValid(TASK t) => Hit0();
    static void TestEarlyMorning(TTCalendar a, TTCalendar b) => Hit0();
    static void ToastRepeatCountRemaining(TASK t) => Hit0();
    static long GetCurrentRemoteUserId() => Hit<long>();
    static string GetUserId() => Hit<string>();

    static void RegisterUtils()
    {
        Utils.ToastCallback(&Toast);
        Utils.ToastTimeCallback(&ToastTime);
        Utils.TestRemindValidCallback(&TestRemindValid);
        Utils.TestTaskIsModifiedInEarlyMorningCallback(&TestEarlyMorning);
        Utils.ToastRepeatCountRemainingCallback(&ToastRepeatCountRemaining);
        Utils.GetCurrentRemoteUserIdCallback(&GetCurrentRemoteUserId);
        Utils.GetUserIdCallback(&GetUserId);
    }

    [Fact]
    public void Utils_HolderCallsTheRegisteredFunction()
    {
        RegisterUtils();
        Assert.Empty(Unset(typeof(UtilsHandler)));
        UtilsHandler.GetToastFun("s");
        UtilsHandler.GetToastTimeFun(new TTCalendar());
        UtilsHandler.TestRemindValidFun(new TASK());
        UtilsHandler.TestTaskIsModifiedInEarlyMorningFun(new TTCalendar(), new TTCalendar());
        UtilsHandler.ToastRepeatCountRemainingFun(new TASK());
        UtilsHandler.GetCurrentRemoteUserIdFun();
        UtilsHandler.GetUserIdFun();
        Assert.Equal("Toast ToastTime TestRemindValid TestEarlyMorning ToastRepeatCountRemaining " +
            "GetCurrentRemoteUserId GetUserId",
            string.Join(" ", Calls));
    }

    [Fact]
    public void Utils_DetachDll_ClearsEveryUtilsPointer()
    {
        RegisterUtils();
        Utils.DetachDll();
        Assert.Equal(Pointers(typeof(UtilsHandler)).Select(f => f.Name), Unset(typeof(UtilsHandler)));
    }

    static string GetUUID() => Hit<string>();
    static string ShowDeleteChoice(List<string> options) => Hit<string>();
    static string ShowUpdateDateChoice(List<string> options) => Hit<string>();
    static void OnEndDetermined(string s, List<TASK> tasks, TaskDeletedUndoModel undo) => Hit0();

    [Fact]
    public void ToolsAndModifySingleRepeat_HolderCallsTheRegisteredFunction()
    {
        Tools.GetUUIDFunCallback(&GetUUID);
        ModifySingleRepeat.ShowDeleteChoiceDialogCallback(&ShowDeleteChoice);
        ModifySingleRepeat.ShowUpdateDateChoiceDialogCallback(&ShowUpdateDateChoice);
        ModifySingleRepeat.OnEndDeterminedCallback(&OnEndDetermined);
        Assert.Empty(Unset(typeof(ToolsHandler)).Concat(Unset(typeof(SingleRepeatHandler))));
        ToolsHandler.GetUUIDFun();
        SingleRepeatHandler.ShowDeleteChoiceDialogFun(new List<string>());
        SingleRepeatHandler.ShowUpdateDateChoiceDialogFun(new List<string>());
        SingleRepeatHandler.OnEndDeterminedFun("s", new List<TASK>(), new TaskDeletedUndoModel());
        Assert.Equal("GetUUID ShowDeleteChoice ShowUpdateDateChoice OnEndDetermined", string.Join(" ", Calls));
    }
}
