/*
 * Builds the application's folder and file paths once and keeps them in static properties for the
 * rest of the program to read. Init must run before any property is used, otherwise each property
 * is still null. Per-user data sits under DataDir in the roaming ApplicationData folder, while
 * AppIconDir and LocaleDir sit under ExeDir, the application's base directory.
 */
using System;

namespace gartaVia
{
    public static class AppPaths
    {
        /// <summary>
        /// Only composes strings: it neither creates nor checks any folder or file, and calling it
        /// again simply reassigns the same values.
        /// </summary>
        public static void Init()
        {
            // base dirs
            DataDir = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\ValvoNix\";
            ExeDir = AppDomain.CurrentDomain.BaseDirectory;

            // derived dirs
            ImageDir = DataDir + @"Image\";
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
            AppIconDir = ExeDir + @"AppIcons\";
            LocaleDir = ExeDir + @"locales\";

        }

        // Base directories
        public static string ExeDir { get; private set; }
        public static string AppIconDir { get; private set; }
        public static string DataDir { get; private set; }

        // Paths (files and folders) derived from the base directories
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
        public static string LocaleDir { get; private set; }
    }
}
