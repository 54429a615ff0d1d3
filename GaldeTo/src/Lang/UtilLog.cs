/*
 * Sends messages through a level filter to an asynchronous writer. Every public method funnels
 * into Log, which drops lines ranked after the fixed Info level. Log prefixes the remaining lines
 * with Env's timestamp, level, thread id and task id, then hands them to LogUtils.WriteLineAsync
 * without waiting. A failed write is reported through UtilConsole.Error rather than thrown to the
 * caller.
 */
using System;
using System.Diagnostics;
using System.IO.Compression;
using System.Threading;
using System.Threading.Tasks;

namespace GaldeTo.Lang
{
    public static class UtilLog
    {
        private const string TimeFormat = "yyyy'-'MM'-'dd'T'HH':'mm':'ss'.'fffzzz";

        /// <summary>
        /// Fixed at Info, so Error, Admin, Warn and Info pass, while Debug and Trace are dropped.
        /// </summary>
        private static LogLevel LogLevel { get; } = LogLevel.Info;

        /// <summary>
        /// The message is formatted before Log filters it, so the string is built even though Debug
        /// lines are dropped at the Info level.
        /// </summary>
        public static void Debug(string format, params object[] arg)
        {
            Debug(string.Format(format, arg));
        }

        public static void Debug(string msg)
        {
            Log(LogLevel.Debug, msg);
        }

        public static void Admin(string format, params object[] arg)
        {
            Admin(string.Format(format, arg));
        }

        public static void Admin(string msg)
        {
            // Admin lines appear only when GlobalSettings.IsAdmin. They still pass the level filter, since
            // Admin ranks below Info.
            if (GlobalSettings.IsAdmin) Log(LogLevel.Admin, msg);
        }

        public static void Info(string format, params object[] arg)
        {
            Info(string.Format(format, arg));
        }

        /// Info
        public static void Info(string msg)
        {
            Log(LogLevel.Info, msg);
        }

        public static void Trace(string msg)
        {
            Log(LogLevel.Trace, msg);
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

        /// Error
        public static void Error(Exception ex)
        {
            Log(LogLevel.Error, ExceptionUtils.BuildExceptionMessage(ex));
        }

        private static void Log(LogLevel level, string msg)
        {
            // Compares enum positions: for a Debug line, Info(4) < Debug(5) is true, so the line
            // is discarded.
            if (LogLevel < level) return;

            var line = Env(level) + msg;

            WriteLineAsync(line).ContinueWith(t =>
            {
                if (t.IsFaulted) UtilConsole.Error("UtilLog.Log() line=" + line + ", ex: " + t.Exception);
            });
        }

        private static Task WriteLineAsync(string line)
        {
            return LogUtils.WriteLineAsync(line, false);
        }

        internal static string Env(LogLevel level)
        {
            // Produces a prefix like "<time>  Warn [7,] ". The level name is right-aligned in five
            // characters, so Warn gets a leading space. Task.CurrentId is null outside a task,
            // which leaves the second slot empty.
            return string.Format("{0} {1,5} [{2},{3}] ", DateTime.Now.ToString(TimeFormat),
                Enum.GetName(typeof(LogLevel), level), Thread.CurrentThread.ManagedThreadId, Task.CurrentId);
        }
    }
}
