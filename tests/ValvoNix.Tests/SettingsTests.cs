using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using GaldeTo;
using gartaVia;
using gartaVia.Properties;
using gartaVia.Resource;
using Newtonsoft.Json;
using Xunit;

namespace ValvoNix.Tests
{
    /// <summary>
    /// The machine's settings are saved under AppPaths.DataDir and read back from there.
    /// </summary>
    [Collection("AppPaths")]
    public class SettingsTests
    {
        [Fact]
        public void LocalSettings_SavedUnderTheDataFolder_ReadBackWithTheirValues()
        {
            var dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()) + Path.DirectorySeparatorChar;
            AppPaths.Init(dir, dir);
            var settings = new LocalSettings { WeekStartFrom = "Monday", EnableLunar = true, PosOfOverdue = 2, NotificationOptions = "DONE;DELETE" };
            settings.Save();
            var read = JsonConvert.DeserializeObject<LocalSettings>(File.ReadAllText(dir + "LocalSettings.json"));
            Assert.Equal(("Monday", true, 2, "DONE;DELETE", true),
                (read.WeekStartFrom, read.EnableLunar, read.PosOfOverdue, read.NotificationOptions, read.DateParsing));
            Directory.Delete(dir, true);
        }

        [Fact]
        public void AnOldInstallsSettings_AreImportedWhereTheProgramReadsThem()
        {
            // Import reads the user.config files under LocalApplicationData (XDG_DATA_HOME here) + "\\britevia".
            var home = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            var dataHome = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
            Directory.CreateDirectory(home);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", home);
            var configDir = Path.Combine(home + "\\britevia", "gartaVia", "0.9.0.0");
            Directory.CreateDirectory(configDir);
            var old = new Dictionary<string, string>
            {
                ["UserChooseLanguage"] = "zh-TW", ["TimeFormat"] = "24Hour", ["WeekStartFrom"] = "Monday", ["ThemeId"] = "Dark",
                ["CompletionSound"] = "Beep", ["SortOrderOfCalendar"] = "3", ["KeepTagsInText"] = "True", ["ShowReminder"] = "False",
                ["EnableLunar"] = "True", ["EnableHoliday"] = "True", ["EnableRingtone"] = "False",
                ["MainWindowHeight"] = "812.5"
            };
            new XElement("configuration", new XElement("userSettings", new XElement("gartaVia.Properties.Settings",
                old.Select(v => new XElement("setting", new XAttribute("name", v.Key), new XElement("value", v.Value))))))
                .Save(Path.Combine(configDir, "user.config"));
            var dir = home + Path.DirectorySeparatorChar;
            AppPaths.Init(dir, dir);
            var cached = typeof(LocalSettings).GetField("_settings", BindingFlags.NonPublic | BindingFlags.Static);
            cached.SetValue(null, null);

            // The importer also saves Properties.Settings, to the test host's own user.config; it goes after.
            var userConfig = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.PerUserRoamingAndLocal).FilePath;
            var hadUserConfig = File.Exists(userConfig);
            // Sizes are stored in invariant form, also for a user whose culture writes a decimal comma.
            var culture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            ConfigImporter.Import();
            CultureInfo.CurrentCulture = culture;
            if (!hadUserConfig) File.Delete(userConfig);

            var read = JsonConvert.DeserializeObject<LocalSettings>(File.ReadAllText(dir + "LocalSettings.json"));
            Assert.Equal((true, "zh-TW", "24Hour", "Monday", "Dark", "Beep", 3), (read.Imported, read.UserChooseLanguage,
                read.TimeFormat, read.WeekStartFrom, read.ThemeId, read.CompletionSound, read.SortOrderOfCalendar));
            Assert.Equal((true, false, true, true, false),
                (read.KeepTagsInText, read.ShowReminder, read.EnableLunar, read.EnableHoliday, read.EnableRingtone));
            Assert.Equal(812.5, Settings.Default.MainWindowHeight);
            cached.SetValue(null, null);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", dataHome);
            Directory.Delete(home, true);
            Directory.Delete(home + "\\britevia", true);
        }

        [Fact]
        public void SettingsThatTheProgramReadsWithoutANullCheck_StartNonNull()
        {
            var settings = new Settings();
            Assert.Equal(("", "", "", "", "en-US", ""), (settings.LoginUserId, settings.LoginUserName, settings.LoginUserAuth,
                settings.InServerBoxId, settings.CultureInfoSetting, new LocalSettings().NotificationOptions));
        }
    }
}
