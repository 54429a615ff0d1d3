using gartaVia.Resource;

namespace gartaVia.Util
{
    /// <summary>
    /// Writes the preferences kept on this machine. The server keeps no copy: no call of the
    /// sync layer takes these settings, so PushLocalSettings stores them here only.
    /// </summary>
    public static class SettingsHelper
    {
        public static void PushLocalSettings()
        {
            LocalSettings.Settings.Save();
        }

        public static void SetShowLunar(bool show)
        {
            LocalSettings.Settings.EnableLunar = show;
            LocalSettings.Settings.Save();
        }

        public static void SetShowHoliday(bool show)
        {
            LocalSettings.Settings.EnableHoliday = show;
            LocalSettings.Settings.Save();
        }
    }
}
