/*
 * Reads Environment.OSVersion to tell Windows releases apart. Windows 11 still reports major
 * version 10, so it is recognised by build number 22000 or above. Any release outside 6.1–6.3 and
 * 10 is reported as "unknown".
 */
using System;

namespace GaldeTo
{
    public class EnvironmentUtils
    {
        public static bool IsWindows7()
        {
            if (Environment.OSVersion.Version.Major == 6 && Environment.OSVersion.Version.Minor == 1)
            {
                return true;
            }

            return false;
        }

        public static bool IsWindows11()
        {
            var major = Environment.OSVersion.Version.Major;
            var build = Environment.OSVersion.Version.Build;
            return major == 10 && build >= 22000;
        }

        public static string GetWindowsVersion()
        {
            var major = Environment.OSVersion.Version.Major;
            var minor = Environment.OSVersion.Version.Minor;
            var build = Environment.OSVersion.Version.Build;

            // Major version 6 covers 7, 8 and 8.1 through the minor numbers 1 to 3. Any other
            // minor number falls through to "unknown".
            if (major == 6)
            {
                switch (minor)
                {
                    case 1:
                        return "7";
                    case 2:
                        return "8";

                    case 3:
                        return "8.1";
                }
            }

            if (major == 10)
            {
                if (build >= 22000)
                {
                    return "11";
                }

                return "10";
            }

            return "unknown";
        }
    }
}
