using System.Configuration;

namespace gartaVia.Properties
{
    /// <summary>
    /// The user's settings, kept by .NET's user settings store. isPro stays false until the account's real
    /// status says otherwise.
    /// </summary>
    public sealed class Settings : ApplicationSettingsBase
    {
        public static Settings Default { get; } = (Settings)Synchronized(new Settings());

        [UserScopedSetting, DefaultSettingValue("false")] public bool isPro { get => (bool)this["isPro"]; set => this["isPro"] = value; }
        [UserScopedSetting, DefaultSettingValue("")] public string LoginUserId { get => (string)this["LoginUserId"]; set => this["LoginUserId"] = value; }
        [UserScopedSetting, DefaultSettingValue("")] public string LoginUserName { get => (string)this["LoginUserName"]; set => this["LoginUserName"] = value; }
        [UserScopedSetting, DefaultSettingValue("")] public string LoginUserAuth { get => (string)this["LoginUserAuth"]; set => this["LoginUserAuth"] = value; }
        /// <summary>
        /// The server that Communicator talks to; by default the local replacement in stubs/server.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("http://127.0.0.1:8086")] public string ServerUrl { get => (string)this["ServerUrl"]; set => this["ServerUrl"] = value; }
        [UserScopedSetting] public string LoginAvatarUrl { get => (string)this["LoginAvatarUrl"]; set => this["LoginAvatarUrl"] = value; }
        [UserScopedSetting, DefaultSettingValue("0")] public int InBoxId { get => (int)this["InBoxId"]; set => this["InBoxId"] = value; }
        [UserScopedSetting, DefaultSettingValue("")] public string InServerBoxId { get => (string)this["InServerBoxId"]; set => this["InServerBoxId"] = value; }
        [UserScopedSetting, DefaultSettingValue("en-US")] public string CultureInfoSetting { get => (string)this["CultureInfoSetting"]; set => this["CultureInfoSetting"] = value; }
        [UserScopedSetting, DefaultSettingValue("0")] public long CheckPoint { get => (long)this["CheckPoint"]; set => this["CheckPoint"] = value; }
        [UserScopedSetting, DefaultSettingValue("1100")] public double MainWindowWidth { get => (double)this["MainWindowWidth"]; set => this["MainWindowWidth"] = value; }
        [UserScopedSetting, DefaultSettingValue("720")] public double MainWindowHeight { get => (double)this["MainWindowHeight"]; set => this["MainWindowHeight"] = value; }
        [UserScopedSetting, DefaultSettingValue("false")] public bool MainWindowTopmost { get => (bool)this["MainWindowTopmost"]; set => this["MainWindowTopmost"] = value; }
        [UserScopedSetting, DefaultSettingValue("0")] public double WindowTop { get => (double)this["WindowTop"]; set => this["WindowTop"] = value; }
        [UserScopedSetting, DefaultSettingValue("240")] public double ProjectPanelWidth { get => (double)this["ProjectPanelWidth"]; set => this["ProjectPanelWidth"] = value; }
        [UserScopedSetting, DefaultSettingValue("360")] public double DetailPanelWidth { get => (double)this["DetailPanelWidth"]; set => this["DetailPanelWidth"] = value; }
        [UserScopedSetting, DefaultSettingValue("50")] public double CalendarHourHeight { get => (double)this["CalendarHourHeight"]; set => this["CalendarHourHeight"] = value; }
        [UserScopedSetting, DefaultSettingValue("0")] public int CalendarMode { get => (int)this["CalendarMode"]; set => this["CalendarMode"] = value; }
        [UserScopedSetting, DefaultSettingValue("true")] public bool ShowRepeatCircles { get => (bool)this["ShowRepeatCircles"]; set => this["ShowRepeatCircles"] = value; }
        [UserScopedSetting, DefaultSettingValue("true")] public bool ShowSubtasks { get => (bool)this["ShowSubtasks"]; set => this["ShowSubtasks"] = value; }
        [UserScopedSetting, DefaultSettingValue("false")] public bool HideComplete { get => (bool)this["HideComplete"]; set => this["HideComplete"] = value; }
        [UserScopedSetting, DefaultSettingValue("true")] public bool ShowDetails { get => (bool)this["ShowDetails"]; set => this["ShowDetails"] = value; }
        [UserScopedSetting, DefaultSettingValue("")] public string CalendarHiddenProjects { get => (string)this["CalendarHiddenProjects"]; set => this["CalendarHiddenProjects"] = value; }
        [UserScopedSetting, DefaultSettingValue("false")] public bool ShowArrangePanel { get => (bool)this["ShowArrangePanel"]; set => this["ShowArrangePanel"] = value; }
        [UserScopedSetting, DefaultSettingValue("false")] public bool ShowProjectWidget { get => (bool)this["ShowProjectWidget"]; set => this["ShowProjectWidget"] = value; }
        [UserScopedSetting, DefaultSettingValue("false")] public bool ShowGridWidget { get => (bool)this["ShowGridWidget"]; set => this["ShowGridWidget"] = value; }
        [UserScopedSetting, DefaultSettingValue("320")] public double GridWidgetWidth { get => (double)this["GridWidgetWidth"]; set => this["GridWidgetWidth"] = value; }
        [UserScopedSetting, DefaultSettingValue("400")] public double GridWidgetHeight { get => (double)this["GridWidgetHeight"]; set => this["GridWidgetHeight"] = value; }
        [UserScopedSetting, DefaultSettingValue("100")] public double GridWidgetLeft { get => (double)this["GridWidgetLeft"]; set => this["GridWidgetLeft"] = value; }
        [UserScopedSetting, DefaultSettingValue("100")] public double GridWidgetTop { get => (double)this["GridWidgetTop"]; set => this["GridWidgetTop"] = value; }
        [UserScopedSetting, DefaultSettingValue("False")] public string closedSectionStatus { get => (string)this["closedSectionStatus"]; set => this["closedSectionStatus"] = value; }
        [UserScopedSetting, DefaultSettingValue("0")] public int CollapsedStart { get => (int)this["CollapsedStart"]; set => this["CollapsedStart"] = value; }
        [UserScopedSetting, DefaultSettingValue("0")] public int CollapsedEnd { get => (int)this["CollapsedEnd"]; set => this["CollapsedEnd"] = value; }
        [UserScopedSetting, DefaultSettingValue("false")] public bool AutoBreak { get => (bool)this["AutoBreak"]; set => this["AutoBreak"] = value; }
        [UserScopedSetting, DefaultSettingValue("false")] public bool AutoNextPomo { get => (bool)this["AutoNextPomo"]; set => this["AutoNextPomo"] = value; }
        [UserScopedSetting, DefaultSettingValue("false")] public bool PomoTimer { get => (bool)this["PomoTimer"]; set => this["PomoTimer"] = value; }
        [UserScopedSetting, DefaultSettingValue("false")] public bool ShowDailyPomo { get => (bool)this["ShowDailyPomo"]; set => this["ShowDailyPomo"] = value; }
        [UserScopedSetting, DefaultSettingValue("25")] public int PomoDuration { get => (int)this["PomoDuration"]; set => this["PomoDuration"] = value; }
        [UserScopedSetting, DefaultSettingValue("5")] public int ShortBreakDuration { get => (int)this["ShortBreakDuration"]; set => this["ShortBreakDuration"] = value; }
        [UserScopedSetting, DefaultSettingValue("15")] public int LongBreakDuration { get => (int)this["LongBreakDuration"]; set => this["LongBreakDuration"] = value; }
        [UserScopedSetting, DefaultSettingValue("4")] public int LongBreakEvery { get => (int)this["LongBreakEvery"]; set => this["LongBreakEvery"] = value; }
        [UserScopedSetting] public string PomoSound { get => (string)this["PomoSound"]; set => this["PomoSound"] = value; }
        [UserScopedSetting] public string PomoShortcut { get => (string)this["PomoShortcut"]; set => this["PomoShortcut"] = value; }
        [UserScopedSetting] public string LockShortcut { get => (string)this["LockShortcut"]; set => this["LockShortcut"] = value; }
        [UserScopedSetting] public string ShortcutAddTask { get => (string)this["ShortcutAddTask"]; set => this["ShortcutAddTask"] = value; }
        [UserScopedSetting] public string ShortcutPin { get => (string)this["ShortcutPin"]; set => this["ShortcutPin"] = value; }
        [UserScopedSetting] public string shortcutOpenOrClose { get => (string)this["shortcutOpenOrClose"]; set => this["shortcutOpenOrClose"] = value; }
        [UserScopedSetting, DefaultSettingValue("0")] public int ProxyType { get => (int)this["ProxyType"]; set => this["ProxyType"] = value; }
        [UserScopedSetting] public string ProxyAddress { get => (string)this["ProxyAddress"]; set => this["ProxyAddress"] = value; }
        [UserScopedSetting] public string ProxyPort { get => (string)this["ProxyPort"]; set => this["ProxyPort"] = value; }
        [UserScopedSetting] public string ProxyDomain { get => (string)this["ProxyDomain"]; set => this["ProxyDomain"] = value; }
        [UserScopedSetting] public string ProxyUsername { get => (string)this["ProxyUsername"]; set => this["ProxyUsername"] = value; }
        [UserScopedSetting] public string ProxyPassword { get => (string)this["ProxyPassword"]; set => this["ProxyPassword"] = value; }
        [UserScopedSetting] public string RecentProjects { get => (string)this["RecentProjects"]; set => this["RecentProjects"] = value; }
        [UserScopedSetting, DefaultSettingValue("0")] public int ShowCustomSmartList { get => (int)this["ShowCustomSmartList"]; set => this["ShowCustomSmartList"] = value; }
        [UserScopedSetting, DefaultSettingValue("0")] public int SmartListAll { get => (int)this["SmartListAll"]; set => this["SmartListAll"] = value; }
        [UserScopedSetting, DefaultSettingValue("0")] public int SmartList7Day { get => (int)this["SmartList7Day"]; set => this["SmartList7Day"] = value; }
        [UserScopedSetting, DefaultSettingValue("0")] public int SmartListToday { get => (int)this["SmartListToday"]; set => this["SmartListToday"] = value; }
        [UserScopedSetting, DefaultSettingValue("0")] public int SmartListTomorrow { get => (int)this["SmartListTomorrow"]; set => this["SmartListTomorrow"] = value; }
        [UserScopedSetting, DefaultSettingValue("0")] public int SmartListComplete { get => (int)this["SmartListComplete"]; set => this["SmartListComplete"] = value; }
        [UserScopedSetting, DefaultSettingValue("0")] public int SmartListForCalendar { get => (int)this["SmartListForCalendar"]; set => this["SmartListForCalendar"] = value; }
        [UserScopedSetting, DefaultSettingValue("0")] public int SmartListForMe { get => (int)this["SmartListForMe"]; set => this["SmartListForMe"] = value; }
        [UserScopedSetting, DefaultSettingValue("0")] public int SmartListTag { get => (int)this["SmartListTag"]; set => this["SmartListTag"] = value; }
        [UserScopedSetting, DefaultSettingValue("0")] public int SortOrderOfAll { get => (int)this["SortOrderOfAll"]; set => this["SortOrderOfAll"] = value; }
        [UserScopedSetting, DefaultSettingValue("0")] public int SortOrderOfAssign { get => (int)this["SortOrderOfAssign"]; set => this["SortOrderOfAssign"] = value; }
        [UserScopedSetting, DefaultSettingValue("0")] public int SortOrderOfInbox { get => (int)this["SortOrderOfInbox"]; set => this["SortOrderOfInbox"] = value; }
        [UserScopedSetting, DefaultSettingValue("0")] public int SortOrderOfToday { get => (int)this["SortOrderOfToday"]; set => this["SortOrderOfToday"] = value; }
        [UserScopedSetting, DefaultSettingValue("0")] public int SortOrderOfTomorrow { get => (int)this["SortOrderOfTomorrow"]; set => this["SortOrderOfTomorrow"] = value; }
        [UserScopedSetting, DefaultSettingValue("0")] public int SortOrderOfWeek { get => (int)this["SortOrderOfWeek"]; set => this["SortOrderOfWeek"] = value; }
        [UserScopedSetting] public string sortTypeOfAllProject { get => (string)this["sortTypeOfAllProject"]; set => this["sortTypeOfAllProject"] = value; }
        [UserScopedSetting] public string sortTypeOfAssignMe { get => (string)this["sortTypeOfAssignMe"]; set => this["sortTypeOfAssignMe"] = value; }
        [UserScopedSetting] public string sortTypeOfInbox { get => (string)this["sortTypeOfInbox"]; set => this["sortTypeOfInbox"] = value; }
        [UserScopedSetting] public string sortTypeOfToday { get => (string)this["sortTypeOfToday"]; set => this["sortTypeOfToday"] = value; }
        [UserScopedSetting] public string sortTypeOfTomorrow { get => (string)this["sortTypeOfTomorrow"]; set => this["sortTypeOfTomorrow"] = value; }
        [UserScopedSetting] public string sortTypeOfWeek { get => (string)this["sortTypeOfWeek"]; set => this["sortTypeOfWeek"] = value; }
    }
}
