/*
 * Builds console lines with the same prefix UtilLog.Env produces and passes them to WriteLine.
 * Info, Warn and Error format this way with no level filter, while Trace and Debug take no action.
 */
using System;

namespace gartaVia.Framework.Lang
{
    public class UtilConsole
    {
        public static void Info(string format, params object[] arg)
        {
            // The placeholders must match arg, or string.Format throws FormatException.
            Info(string.Format(format, arg));
        }

        public static void Trace(string msg)
        {
        }
        public static void Debug(string msg)
        {
        }

        /// Info
        public static void Info(string msg)
        {
            Log(LogLevel.Info, msg);
        }

        /// Warn
        public static void Warn(string msg)
        {
            Log(LogLevel.Warn, msg);
        }

        /// Error
        public static void Error(string msg)
        {
            Log(LogLevel.Error, msg);
        }

        public static void WriteLine(string msg)
        {
            try
            {
            }
            catch (Exception e)
            {
                // ignored
            }
        }

        private static void Log(LogLevel level, string msg)
        {
            WriteLine(UtilLog.Env(level) + msg);
        }
    }
}
