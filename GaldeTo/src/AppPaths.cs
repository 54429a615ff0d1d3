/*
 * Holds the application's file-system locations as static strings, all unset until Init runs, so
 * Init must be called before any property is read. Most paths hang off the data directory, while
 * the app icons, locale files and one font folder hang off the executable directory. Every path is
 * built by plain string concatenation, so both arguments must already end with a backslash; for
 * example, a data directory of "C:\data\" gives an ImageDir of "C:\data\Image\". The setters are
 * private, so calling Init again is the only way to move the paths.
 */
namespace GaldeTo
{
    public static class AppPaths
    {
        /// <summary>
        /// Fills every property in one pass; directory properties keep a trailing backslash so
        /// callers can append a file name directly.
        /// </summary>
        public static void Init(string dataDir, string exeDir)
        {
            DataDir = dataDir;
            ExeDir = exeDir;

            ImageDir = DataDir + @"Image\";
            CountdownDir = DataDir + @"Countdown\";
            DictionariesDir = DataDir + @"Dictionaries\";
            CustomDictionaryPath = DataDir + @"custom_dictionary.txt";
            ThemeDir = DataDir + @"Theme\";
            ResourceDir = DataDir + @"Resource\";
            ValvoNixDbPath = DataDir + @"ValvoNix.db";
            TTFDir = DataDir + @"TTF\";
            UpgradeProDir = DataDir + @"UpgradePro\";
            CalendarDir = DataDir + @"Calendar\";
            TimeZoneDictPath = DataDir + @"TimeZoneDict.txt";
            PomoSoundDir = DataDir + @"PomoSound\";
            PackageDir = DataDir + @"Package\";
            AvatarDir = DataDir + @"Avatar\";

            // These three are derived from exeDir rather than dataDir, so they stay with the
            // installed program files.
            AppIconDir = ExeDir + @"AppIcons\";
            LocaleDir = ExeDir + @"locales\";
            ENTTFDir = ExeDir + @"TTF\";

        }

        public static string ExeDir { get; private set; }

        public static string AppIconDir { get; private set; }

        public static string DataDir { get; private set; }

        public static string CountdownDir { get; private set; }

        public static string ImageDir { get; private set; }

        public static string AvatarDir { get; private set; }

        public static string DictionariesDir { get; private set; }

        public static string CustomDictionaryPath { get; private set; }

        public static string ThemeDir { get; private set; }

        public static string ResourceDir { get; private set; }

        public static string ValvoNixDbPath { get; private set; }

        public static string UpgradeProDir { get; private set; }

        public static string CalendarDir { get; private set; }

        public static string TimeZoneDictPath { get; private set; }

        public static string PomoSoundDir { get; private set; }

        public static string PackageDir { get; private set; }

        public static string TTFDir { get; private set; }

        public static string ENTTFDir { get; private set; }

        public static string LocaleDir { get; private set; }

    }
}
