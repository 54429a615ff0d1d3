using System.IO;
using GaldeTo;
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
        public void SettingsThatTheProgramReadsWithoutANullCheck_StartNonNull()
        {
            var settings = new Settings();
            Assert.Equal(("", "", "", "", "en-US", ""), (settings.LoginUserId, settings.LoginUserName, settings.LoginUserAuth,
                settings.InServerBoxId, settings.CultureInfoSetting, new LocalSettings().NotificationOptions));
        }
    }
}
