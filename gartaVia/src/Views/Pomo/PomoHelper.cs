using System.Collections.Generic;

namespace gartaVia.Views.Pomo
{
    /// <summary>
    /// 提供番茄钟的常用帮助方法
    /// </summary>
    public static class PomoHelper
    {
        /// <summary>
        /// 开始暂停
        /// </summary>
        public const string StartPause = "StartPause";
        public static string Focus = "Focus";
        public static string Timing = "Timing";
        
        /// <summary>
        /// 未使用声音
        /// </summary>
        public const string KeyNone = "none";
        /// <summary>
        /// 早安
        /// </summary>
        public const string KeyMorning = "Morning";
        /// <summary>
        /// 早起的鸟儿
        /// </summary>
        public const string KeyChirp = "Chirp";
        /// <summary>
        /// 森林之声
        /// </summary>
        public const string KeyForest = "Forest";
        /// <summary>
        /// 流水声
        /// </summary>
        public const string KeyStream = "Stream";
        /// <summary>
        /// 深海
        /// </summary>
        public const string KeyDeepSea = "DeepSea";
        /// <summary>
        /// 海浪声
        /// </summary>
        public const string KeyWave = "Wave";
        /// <summary>
        /// 沙漠声
        /// </summary>
        public const string KeyDesert = "Desert";
        /// <summary>
        /// 暴风雨
        /// </summary>
        public const string KeyStorm = "Storm";
        /// <summary>
        /// 一个人的雨天
        /// </summary>
        public const string KeyRain = "Rain";
        /// <summary>
        /// 炉边
        /// </summary>
        public const string KeyStove = "Stove";
        /// <summary>
        /// 锅在沸腾
        /// </summary>
        public const string KeyBoiling = "Boiling";
        /// <summary>
        /// 美味炸鱼和薯条
        /// </summary>
        public const string KeyFries = "Fries";
        /// <summary>
        /// 咖啡馆
        /// </summary>
        public const string KeyCafe = "Cafe";
        /// <summary>
        /// 钟表狂想
        /// </summary>
        public const string KeyClock = "Clock";    

        /// <summary>
        /// 标识和声音Source字符串的映射，Source的命名与标识不同，因此需分离
        /// </summary>
        public static Dictionary<string, string> KeyIndexDict = new Dictionary<string, string>()
        {
            //未使用声音
            { KeyNone , "Mute"},
            //1早安
            { KeyMorning , "Morning"},
            //2早起的鸟儿
            { KeyChirp , "Chirp"},
            //3森林之声
            { KeyForest , "Forest"},
            //4流水声
            { KeyStream , "Stream"},
            //5深海
            { KeyDeepSea , "DeepSea"},
            //6海浪声
            { KeyWave , "Wave"},
            //7沙漠声
            { KeyDesert , "DesertSound"},
            //8暴风雨
            { KeyStorm , "Storm"},
            //9一个人的雨天
            { KeyRain , "Rain"},
            //10炉边
            { KeyStove , "Stove"},
            //11锅在沸腾
            { KeyBoiling , "Boiling"},
            //12美味炸鱼和薯条
            { KeyFries , "Fries"},
            //13咖啡馆
            { KeyCafe , "Cafe"},
            //14钟表狂想
            { KeyClock , "Clock"},
        };

        /// <summary>
        /// Always look up through here rather than using the key as a file name, because keys and
        /// source names can differ: KeyDesert maps to "DesertSound". The lookup is case-sensitive,
        /// so "Forest" matches but "forest" does not. Unknown keys fall back to "Mute", the same
        /// value KeyNone maps to. A null key is not caught here; ContainsKey throws on null.
        /// </summary>
        public static string GetSoundIndex(string key)
        {
            if (KeyIndexDict.ContainsKey(key))
            {
                return KeyIndexDict[key];
            }
            return "Mute";
        }
    }
}
