/*
 * Defines string keys for focus sounds and maps each key to a sound name, falling back to "Mute",
 * plus a timer limit and unit words.
 */
using System.Collections.Generic;

namespace GaldeTo
{
    public static class FocusConstance
    {
        public const string StartPause = "StartPause";
        public const string KeyNone = "none";
        public const string KeyMorning = "Morning";
        public const string KeyChirp = "Chirp";
        public const string KeyForest = "Forest";
        public const string KeyStream = "Stream";
        public const string KeyDeepSea = "DeepSea";
        public const string KeyWave = "Wave";
        public const string KeyDesert = "Desert";
        public const string KeyStorm = "Storm";
        public const string KeyRain = "Rain";
        public const string KeyStove = "Stove";
        public const string KeyBoiling = "Boiling";
        public const string KeyCafe = "Cafe";
        public const string KeyClock = "Clock";
        public const string KeyMusicBox = "MusicBox";
        public const string KeySummer = "Summer";
        public const string KeyStreetTraffic = "StreetTraffic";
        public const string KeyTempleBlock = "TempleBlock";

        /// <summary>
        /// Three hours in seconds: 60 × 60 × 3 = 10800.
        /// </summary>
        public const int MaxPomoSecond = 60 * 60 * 3;

        /// <summary>
        /// Looks the key up in KeyIndexDict with case-sensitive matching; a null or unlisted key
        /// yields "Mute". For example "Desert" gives "DesertSound", "none" gives "Mute", and
        /// StartPause, which has no entry, also gives "Mute".
        /// </summary>
        public static string GetSoundIndex(string key)
        {
            if (key != null && KeyIndexDict.ContainsKey(key))
            {
                return KeyIndexDict[key];
            }
            return "Mute";
        }


        public static string Focus = "Focus";
        public static string Timing = "Timing";
        /// <summary>
        /// Public and mutable, so entries can change at run time; the initializer calls Add, so a
        /// repeated key throws while the class is first initialized. Most keys map to themselves;
        /// Desert, Summer and none are renamed.
        /// </summary>
        public static Dictionary<string, string> KeyIndexDict = new Dictionary<string, string>
        {
            {KeyNone, "Mute"},
            {KeyClock, KeyClock},
            {KeyMorning, KeyMorning},
            {KeyChirp, KeyChirp},
            {KeyForest, KeyForest},
            {KeyStream, KeyStream},
            {KeyDeepSea, KeyDeepSea},
            {KeyWave, KeyWave},
            {KeyDesert, "DesertSound"},
            {KeyStorm, KeyStorm},
            {KeyRain, KeyRain},
            {KeyStove, KeyStove},
            {KeyBoiling, KeyBoiling},
            {KeyCafe, KeyCafe},
            {KeyMusicBox, KeyMusicBox},
            {KeySummer, "SummerDay"},
            {KeyStreetTraffic, KeyStreetTraffic},
            {KeyTempleBlock, KeyTempleBlock},
        };

        /// <summary>
        /// In both unit lists the Chinese form comes first and the English form second.
        /// </summary>
        public static List<string> HourUnit = new List<string>
        {
            "小时",
            "hour"
        };

        public static List<string> MinuteUnit = new List<string>
        {
            "分钟",
            "minute"
        };
    }
}
