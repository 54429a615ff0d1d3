/*
 * Level-tagged logging helpers. Info, Warn and Error build a line from the UtilLog.Env prefix for
 * the level plus the message and pass it to WriteLine. The format overload of Info runs
 * String.Format first.
 */
using System;

namespace GaldeTo.Lang
{
    public class UtilConsole
    {
        public static void Info(string format, params object[] arg)
        {
            // String.Format throws FormatException when a placeholder index exceeds the argument
            // count, for example "{1}" with a single argument.
            Info(String.Format(format, arg));
        }

        public static void Trace(string msg)
        {

        }
        public static void Debug(string msg)
        {

        }

        public static void Info(string msg)
        {
            Log(LogLevel.Info, msg);
        }
        public static void Warn(string msg)
        {
            Log(LogLevel.Warn, msg);
        }
        public static void Error(string msg)
        {

            Log(LogLevel.Error, msg);
        }
        public static void WriteLine(string msg)
        {
            try
            {
            }
            catch { }
        }

        private static void Log(LogLevel level, String msg)
        {
            WriteLine(UtilLog.Env(level) + msg);
        }
    }
}
