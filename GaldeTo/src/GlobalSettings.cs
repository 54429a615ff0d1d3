/*
 * Process-wide mutable settings shared through static properties. All of them except Ci stay at
 * their defaults until other code assigns them. Ci captures the current culture when the class is
 * first used.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Threading;

namespace GaldeTo
{
    public static class GlobalSettings
    {
        public static string UserId { get; set; }
        public static string AppVersion { get; set; }
        public static bool IsAdmin { get; set; }
        public static Dispatcher Dispatcher { get; set; }

        public static Application AppInstance { get; set; }
        public static bool UseCustomWindowChrome { get; set; }

        /// <summary>
        /// A public field read once at type initialisation, so later changes to the thread culture
        /// are not seen here.
        /// </summary>
        public static CultureInfo Ci = CultureInfo.CurrentCulture;
    }
}
