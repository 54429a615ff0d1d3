using System;
using System.IO;
using GaldeTo;
using Newtonsoft.Json;

namespace gartaVia.Resource
{
    /// <summary>
    /// The settings kept on this machine, in LocalSettings.json under AppPaths.DataDir.
    /// </summary>
    public class LocalSettings
    {
        private static LocalSettings _settings;

        public static LocalSettings Settings => _settings ??= Load();

        private static string FilePath => AppPaths.DataDir + "LocalSettings.json";

        public bool Imported { get; set; }
        public string UserChooseLanguage { get; set; }
        public string ThemeId { get; set; }
        public string TimeFormat { get; set; } = "12Hour";
        public string WeekStartFrom { get; set; } = nameof(DayOfWeek.Sunday);
        public bool ShowCalWeekend { get; set; } = true;
        public bool ShowWeek { get; set; }
        public bool EnableLunar { get; set; }
        public bool EnableHoliday { get; set; }
        public bool EnableTimeZone { get; set; }
        public bool ShowReminder { get; set; } = true;
        public bool ShowReminderInClient { get; set; }
        public bool EnableRingtone { get; set; } = true;
        public string CompletionSound { get; set; }
        public bool DateParsing { get; set; } = true;
        public bool RemoveTimeText { get; set; } = true;
        public bool KeepTagsInText { get; set; }
        public int PosOfOverdue { get; set; }
        public string ClosedSectionStatus { get; set; }
        public bool ExpandPersonalSection { get; set; } = true;
        public string NotificationOptions { get; set; } = "";
        public int SortOrderOfCalendar { get; set; }
        public bool ShowCountDown { get; set; } = true;
        public bool EnableCountDown { get; set; } = true;

        private static LocalSettings Load()
        {
            try
            {
                if (File.Exists(FilePath))
                {
                    return JsonConvert.DeserializeObject<LocalSettings>(File.ReadAllText(FilePath)) ?? new LocalSettings();
                }
            }
            catch (Exception ex)
            {
                GaldeTo.Lang.UtilLog.Warn("LocalSettings.Load " + ex.Message);
            }
            return new LocalSettings();
        }

        public void Save()
        {
            Directory.CreateDirectory(AppPaths.DataDir);
            File.WriteAllText(FilePath, JsonConvert.SerializeObject(this, Formatting.Indented));
        }
    }
}
