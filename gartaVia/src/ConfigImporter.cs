/*
 * Migrates user settings from an earlier build of the application into the current build, once per
 * installation. Import clears the shared Configs map and fills it with LoadConfig. LoadConfig
 * walks the britevia folder under local application data and records every user.config whose path
 * does not contain the current version string. Import picks the most recently written file and
 * reads its setting elements through two XML paths, both handed to LoadLastSettings.
 * LoadLastSettings copies known values into Properties.Settings.Default and
 * LocalSettings.Settings. DeleteConfig walks the same tree the opposite way and removes only the
 * current version's user.config files.
 */
using gartaVia.Resource;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace gartaVia
{
    public static class ConfigImporter
    {
        /// <summary>
        /// Maps each found user.config full path to its last write time. LoadConfig fills it and
        /// Import reads it. Because it is static, Import clears it before every scan so stale paths
        /// from an earlier call cannot win. Paths from one directory walk are unique, so Add never
        /// meets a duplicate key after that clear.
        /// </summary>
        private static readonly Dictionary<string, DateTime> Configs = new Dictionary<string, DateTime>();

        /// <summary>
        /// Runs the whole migration inside one try block that swallows any exception. An I/O, XML
        /// or parse failure ends the import quietly, and the caller receives nothing.
        /// </summary>
        public static void Import()
        {
            try
            {
                // Once a previous run has reached the end and saved the flag, later calls do
                // nothing, even if newer old configs appear.
                if (LocalSettings.Settings.Imported)
                {
                    return;
                }

                Configs.Clear();
                // The version string serves as a substring filter, so the current build's own
                // user.config is never picked as the source.
                var version = GetCurrentVersion();
                LoadConfig(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\britevia", version);
                if (Configs.Count > 0)
                {
                    // Picks the file with the newest write time. For example, with files written
                    // at 10:00 and 12:00, the 12:00 file is used. OrderByDescending is stable, so
                    // among equal times the one LoadConfig added first is chosen.
                    var path = Configs
                        .OrderByDescending(x => x.Value)
                        .FirstOrDefault()
                        .Key;
                    if (path != null)
                    {
                        // Both passes read the same file, and each ends by saving
                        // Properties.Settings.Default. A setting found by both passes keeps the
                        // value from ImportOldConfig because it runs second. Each pass resets
                        // SmartListAll to 0 unless its own elements contain it, so the final
                        // SmartListAll comes only from the second pass.
                        ImportLastConfig(path);
                        ImportOldConfig(path);
                    }
                }

                // Reached only when nothing above threw, so a failed scan or parse leaves Imported
                // false and the next Import call tries again. An empty folder still counts as
                // imported.
                LocalSettings.Settings.Imported = true;
                // Persists the LocalSettings values written by LoadLastSettings together with the
                // Imported flag. LoadLastSettings itself saves only Properties.Settings.Default.
                LocalSettings.Settings.Save();
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Reads setting elements stored directly under userSettings in the settings section
        /// element. If that path is absent, the sequence is empty, and LoadLastSettings only resets
        /// SmartListAll and saves.
        /// </summary>
        private static void ImportOldConfig(string path)
        {
            LoadLastSettings(XElement.Load(path).Elements("userSettings")
                .Elements("gartaVia.Properties.Settings").Elements("setting").Select(el => el));
        }

        /// <summary>
        /// Reads setting elements from the nested path userSettings, configSections, settings
        /// section. An empty match behaves the same as in ImportOldConfig.
        /// </summary>
        private static void ImportLastConfig(string path)
        {
            LoadLastSettings(XElement.Load(path).Elements("userSettings")
                .Elements("configSections").Elements("gartaVia.Properties.Settings").Elements("setting").Select(el => el));
        }

        /// <summary>
        /// Copies each recognised setting into either Properties.Settings.Default or
        /// LocalSettings.Settings, depending on the case, and ignores unrecognised names. Doubles
        /// are parsed with the invariant culture, so "812.5" reads as 812.5 on every machine
        /// locale. Int32.Parse uses the current culture, and bool.Parse accepts "True" or "false"
        /// in any letter case. A malformed value throws and stops the loop before settings.Save().
        /// The assignments already made then stay only in memory, and the exception reaches
        /// Import's catch.
        /// </summary>
        private static void LoadLastSettings(IEnumerable<XElement> configs)
        {
            var settings = Properties.Settings.Default;
            // Records whether the input contained SmartListAll, so the default below applies only
            // when it was absent.
            var setAll = false;
            foreach (var config in configs)
            {
                // The setting name is taken from the element's first attribute, whatever that
                // attribute is called. An element with no attributes makes FirstAttribute null,
                // and this line throws.
                var name = config.FirstAttribute.Value;
                // XElement.Value joins all descendant text, so a setting wrapped in a child value
                // element still yields its text. Surrounding whitespace is kept for string
                // settings.
                var value = config.Value;
                switch (name)
                {
                    case "UserChooseLanguage":
                        {
                            LocalSettings.Settings.UserChooseLanguage = value;
                            break;
                        }
                    case "MainWindowHeight":
                        {
                            settings.MainWindowHeight = Double.Parse(value, CultureInfo.InvariantCulture);
                            break;
                        }
                    case "MainWindowWidth":
                        {
                            settings.MainWindowWidth = Double.Parse(value, CultureInfo.InvariantCulture);
                            break;
                        }
                    case "InBoxId":
                        {
                            settings.InBoxId = Int32.Parse(value);
                            break;
                        }
                    case "LoginUserId":
                        {
                            settings.LoginUserId = value;
                            break;
                        }
                    case "LoginUserName":
                        {
                            settings.LoginUserName = value;
                            break;
                        }
                    case "LoginUserAuth":
                        {
                            settings.LoginUserAuth = value;
                            break;
                        }
                    case "LoginAvatarUrl":
                        {
                            settings.LoginAvatarUrl = value;
                            break;
                        }
                    case "InServerBoxId":
                        {
                            settings.InServerBoxId = value;
                            break;
                        }
                    case "isPro":
                        {
                            settings.isPro = bool.Parse(value);
                            break;
                        }
                    case "SmartListAll":
                        {
                            // Marked before parsing, so a malformed number still sets the flag but
                            // throws on the next statement anyway.
                            setAll = true;
                            settings.SmartListAll = Int32.Parse(value);
                            break;
                        }
                    case "SmartListToday":
                        {
                            settings.SmartListToday = Int32.Parse(value);
                            break;
                        }
                    case "SmartListTomorrow":
                        {
                            settings.SmartListTomorrow = Int32.Parse(value);
                            break;
                        }
                    case "SmartList7Day":
                        {
                            settings.SmartList7Day = Int32.Parse(value);
                            break;
                        }
                    case "SmartListForMe":
                        {
                            settings.SmartListForMe = Int32.Parse(value);
                            break;
                        }
                    case "SmartListForCalendar":
                        {
                            settings.SmartListForCalendar = Int32.Parse(value);
                            break;
                        }
                    case "SmartListComplete":
                        {
                            settings.SmartListComplete = Int32.Parse(value);
                            break;
                        }
                    case "SmartListTag":
                        {
                            settings.SmartListTag = Int32.Parse(value);
                            break;
                        }
                    case "ShowCustomSmartList":
                        {
                            settings.ShowCustomSmartList = Int32.Parse(value);
                            break;
                        }
                    case "shortcutOpenOrClose":
                        {
                            settings.shortcutOpenOrClose = value;
                            break;
                        }
                    case "ShortcutAddTask":
                        {
                            settings.ShortcutAddTask = value;
                            break;
                        }
                    case "HideComplete":
                        {
                            settings.HideComplete = Boolean.Parse(value);
                            break;
                        }
                    case "sortTypeOfInbox":
                        {
                            settings.sortTypeOfInbox = value;
                            break;
                        }
                    case "sortTypeOfAllProject":
                        {
                            settings.sortTypeOfAllProject = value;
                            break;
                        }
                    case "sortTypeOfAssignMe":
                        {
                            settings.sortTypeOfAssignMe = value;
                            break;
                        }
                    case "sortTypeOfToday":
                        {
                            settings.sortTypeOfToday = value;
                            break;
                        }
                    case "sortTypeOfTomorrow":
                        {
                            settings.sortTypeOfTomorrow = value;
                            break;
                        }
                    case "sortTypeOfWeek":
                        {
                            settings.sortTypeOfWeek = value;
                            break;
                        }
                    case "MainWindowTopmost":
                        {
                            settings.MainWindowTopmost = bool.Parse(value);
                            break;
                        }
                    case "TimeFormat":
                        {
                            // The settings routed to LocalSettings.Settings in this switch reach
                            // disk only through Import's final LocalSettings save, not through
                            // settings.Save() below.
                            LocalSettings.Settings.TimeFormat = value;
                            break;
                        }
                    case "WindowTop":
                        {
                            settings.WindowTop = Double.Parse(value, CultureInfo.InvariantCulture);
                            break;
                        }
                    case "DateParsing":
                        {
                            LocalSettings.Settings.DateParsing = bool.Parse(value);
                            break;
                        }
                    case "RemoveTimeText":
                        {
                            LocalSettings.Settings.RemoveTimeText = bool.Parse(value);
                            break;
                        }
                    case "GridWidgetHeight":
                        {
                            settings.GridWidgetHeight = Double.Parse(value, CultureInfo.InvariantCulture);
                            break;
                        }
                    case "GridWidgetWidth":
                        {
                            settings.GridWidgetWidth = Double.Parse(value, CultureInfo.InvariantCulture);
                            break;
                        }
                    case "GridWidgetLeft":
                        {
                            settings.GridWidgetLeft = Double.Parse(value, CultureInfo.InvariantCulture);
                            break;
                        }
                    case "GridWidgetTop":
                        {
                            settings.GridWidgetTop = Double.Parse(value, CultureInfo.InvariantCulture);
                            break;
                        }
                    case "ProjectPanelWidth":
                        {
                            settings.ProjectPanelWidth = Double.Parse(value, CultureInfo.InvariantCulture);
                            break;
                        }
                    case "DetailPanelWidth":
                        {
                            settings.DetailPanelWidth = Double.Parse(value, CultureInfo.InvariantCulture);
                            break;
                        }
                    case "PomoTimer":
                        {
                            settings.PomoTimer = Boolean.Parse(value);
                            break;
                        }
                    case "PomoDuration":
                        {
                            settings.PomoDuration = Int32.Parse(value);
                            break;
                        }
                    case "PomoSound":
                        {
                            settings.PomoSound = value;
                            break;
                        }
                    case "ShortBreakDuration":
                        {
                            settings.ShortBreakDuration = Int32.Parse(value);
                            break;
                        }
                    case "LongBreakDuration":
                        {
                            settings.LongBreakDuration = Int32.Parse(value);
                            break;
                        }
                    case "LongBreakEvery":
                        {
                            settings.LongBreakEvery = Int32.Parse(value);
                            break;
                        }
                    case "AutoNextPomo":
                        {
                            settings.AutoNextPomo = Boolean.Parse(value);
                            break;
                        }
                    case "AutoBreak":
                        {
                            settings.AutoBreak = Boolean.Parse(value);
                            break;
                        }
                    case "ShowDailyPomo":
                        {
                            settings.ShowDailyPomo = Boolean.Parse(value);
                            break;
                        }
                    case "PomoShortcut":
                        {
                            settings.PomoShortcut = value;
                            break;
                        }
                    case "WeekStartFrom":
                        {
                            LocalSettings.Settings.WeekStartFrom = value;
                            break;
                        }
                    case "SortOrderOfAll":
                        {
                            settings.SortOrderOfAll = Int32.Parse(value);
                            break;
                        }
                    case "SortOrderOfToday":
                        {
                            settings.SortOrderOfToday = Int32.Parse(value);
                            break;
                        }
                    case "SortOrderOfTomorrow":
                        {
                            settings.SortOrderOfTomorrow = Int32.Parse(value);
                            break;
                        }
                    case "SortOrderOfWeek":
                        {
                            settings.SortOrderOfWeek = Int32.Parse(value);
                            break;
                        }
                    case "SortOrderOfCalendar":
                        {
                            // Unlike the other sort orders, the calendar order is kept in
                            // LocalSettings, so it shares that object's save path.
                            LocalSettings.Settings.SortOrderOfCalendar = Int32.Parse(value);
                            break;
                        }
                    case "SortOrderOfAssign":
                        {
                            settings.SortOrderOfAssign = Int32.Parse(value);
                            break;
                        }
                    case "SortOrderOfInbox":
                        {
                            settings.SortOrderOfInbox = Int32.Parse(value);
                            break;
                        }
                    case "ThemeId":
                        {
                            LocalSettings.Settings.ThemeId = value;
                            break;
                        }
                    case "ProxyType":
                        {
                            settings.ProxyType = Int32.Parse(value);
                            break;
                        }
                    case "ProxyAddress":
                        {
                            settings.ProxyAddress = value;
                            break;
                        }
                    case "ProxyPort":
                        {
                            settings.ProxyPort = value;
                            break;
                        }
                    case "ProxyUsername":
                        {
                            settings.ProxyUsername = value;
                            break;
                        }
                    case "ProxyPassword":
                        {
                            settings.ProxyPassword = value;
                            break;
                        }
                    case "ProxyDomain":
                        {
                            settings.ProxyDomain = value;
                            break;
                        }
                    case "LockShortcut":
                        {
                            settings.LockShortcut = value;
                            break;
                        }
                    case "ShortcutPin":
                        {
                            settings.ShortcutPin = value;
                            break;
                        }
                    case "KeepTagsInText":
                        {
                            LocalSettings.Settings.KeepTagsInText = bool.Parse(value);
                            break;
                        }
                    case "ShowReminder":
                        {
                            LocalSettings.Settings.ShowReminder = bool.Parse(value);
                            break;
                        }
                    case "RecentProjects":
                        {
                            settings.RecentProjects = value;
                            break;
                        }
                    case "CollapsedStart":
                        {
                            settings.CollapsedStart = Int32.Parse(value);
                            break;
                        }
                    case "CollapsedEnd":
                        {
                            settings.CollapsedEnd = Int32.Parse(value);
                            break;
                        }
                    case "EnableLunar":
                        {
                            LocalSettings.Settings.EnableLunar = bool.Parse(value);
                            break;
                        }
                    case "EnableHoliday":
                        {
                            LocalSettings.Settings.EnableHoliday = bool.Parse(value);
                            break;
                        }
                    case "ShowSubtasks":
                        {
                            settings.ShowSubtasks = bool.Parse(value);
                            break;
                        }
                    case "ShowDetails":
                        {
                            settings.ShowDetails = bool.Parse(value);
                            break;
                        }
                    case "CompletionSound":
                        {
                            LocalSettings.Settings.CompletionSound = value;
                            break;
                        }
                    case "EnableRingtone":
                        {
                            LocalSettings.Settings.EnableRingtone = bool.Parse(value);
                            break;
                        }
                    case "CalendarHourHeight":
                        {
                            settings.CalendarHourHeight = Double.Parse(value, CultureInfo.InvariantCulture);
                            break;
                        }
                }
            }
            // When the old file had no SmartListAll entry, the value is forced to 0 rather than
            // left at whatever it held.
            if (!setAll) settings.SmartListAll = 0;
            // Saves only Properties.Settings.Default. If a parse error occurred earlier, this line
            // is skipped.
            settings.Save();
        }

        private static string GetCurrentVersion()
        {
            // GetEntryAssembly can return null when there is no managed entry point, such as under
            // some hosts. In that case the assembly containing this class supplies the version.
            var ass = Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();
            var ver = ass.GetName().Version.ToString();
            return ver;
        }

        /// <summary>
        /// Walks the directory tree depth first and deletes user.config files whose full path
        /// contains the version string. A missing directory ends that branch silently.
        /// </summary>
        private static void DeleteConfig(string directory, string version)
        {
            if (!Directory.Exists(directory))
            {
                return;
            }

            foreach (var file in Directory.GetFiles(directory))
            {
                if (!file.EndsWith("user.config") || !file.Contains(version)) continue;
                // Each delete is guarded on its own, so a locked or read-only file is skipped and
                // the rest are still removed.
                try
                {
                    File.Delete(file);
                }
                catch (Exception)
                {

                }
            }

            // Listing failures, such as access being denied, are not caught here and propagate to
            // the public DeleteConfig caller.
            foreach (var dir in Directory.GetDirectories(directory))
            {
                DeleteConfig(dir, version);
            }
        }

        /// <summary>
        /// Removes the running version's user.config files under the same britevia root that Import
        /// scans. Import is not reset, because the Imported flag is left untouched.
        /// </summary>
        public static void DeleteConfig()
        {
            var version = GetCurrentVersion();
            DeleteConfig(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\britevia", version);
        }

        /// <summary>
        /// Depth-first scan that adds each user.config not belonging to the current version to
        /// Configs. Files are added before subfolders are visited, which fixes the insertion order
        /// used to break time ties in Import.
        /// </summary>
        private static void LoadConfig(string directory, string version)
        {
            if (!Directory.Exists(directory))
            {
                return;
            }

            foreach (var file in Directory.GetFiles(directory))
            {
                // Only files whose path ends in user.config are considered, and all other files in
                // the tree are ignored.
                if (!file.EndsWith("user.config")) continue;
                var time = File.GetLastWriteTime(file);
                // Skips the current build's own file, using the same substring rule as
                // DeleteConfig.
                if (file.Contains(version)) continue;
                Configs.Add(file, time);
            }

            // Recursion has no depth limit. An unreadable subfolder throws here, and Import's
            // catch absorbs the exception without setting Imported.
            foreach (var dir in Directory.GetDirectories(directory))
            {
                LoadConfig(dir, version);
            }
        }
    }
}
