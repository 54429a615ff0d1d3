/*
 * Reads, lists and prunes the daily log files in AppPaths.DataDir named yyyy-MM-dd_log.txt and
 * yyyy-MM-dd_postlog.txt. GetRecentLogs concatenates up to four days of them, newest first.
 * RemoveTenDaysAgoLogs deletes matching files outside the last ten days, and GetUnPostLogs lists
 * the _log files other than today's. ReadFile opens with ReadWrite sharing, so a file still held
 * open for appending can be read.
 */
namespace gartaVia.Util
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Text;
    using gartaVia.Framework.Lang;

    public static class TicketLogUtils
    {
        public static string GetRecentLogs()
        {
            // The cap counts chars, not bytes, and is checked only after a whole file is appended,
            // so the result can pass it by up to one file. For example, 9 million chars gathered
            // plus a 3-million-char file returns about 12 million.
            int maxLogSize = 10*1024*1024;
            StringBuilder sb=new StringBuilder(maxLogSize);
            // i = 0..3 covers today and the three previous days; for each day the _log file is
            // read before the _postlog file.
            for(int i=0;i<4;i++){
                DateTime date = DateTime.Today;
                date = date.AddDays(-1 * i);
                string fileDate = date.ToString("yyyy-MM-dd");

                string unPostLogFileName = fileDate + "_log.txt";
                string unPostLogFilePath = AppPaths.DataDir + unPostLogFileName;
                if (File.Exists(unPostLogFilePath))
                {
                    UtilLog.Info("GetRecentLogs() pos: " + sb.Length + ", file: " + unPostLogFilePath);
                    sb.Append(ReadFile(unPostLogFilePath));
                    if(sb.Length>maxLogSize) { return sb.ToString(); }
                }

                string postLogFileName = fileDate + "_postlog.txt";
                string postLogFilePath = AppPaths.DataDir + postLogFileName;
                if (File.Exists(postLogFilePath))
                {
                    UtilLog.Info("GetRecentLogs() pos: " + sb.Length + ", file: " + postLogFilePath);
                    sb.Append(ReadFile(postLogFilePath));
                    if (sb.Length > maxLogSize) { return sb.ToString(); }
                }
            }
            return sb.ToString();
        }

        private static string ReadFile(string filePath)
        {
            if (!File.Exists(filePath))
            {
                return string.Empty;
            }

            using (var fs = File.Open(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                // The buffer is sized from the length at open time, so bytes appended afterwards
                // are not read. If Read returns 0 early, the unread tail stays as zero bytes in
                // the decoded text.
                var fileBytes = new byte[fs.Length];
                var remaining = (int)fs.Length;
                var offset = 0;
                while (remaining > 0)
                {
                    var read = fs.Read(fileBytes, offset, remaining);
                    if (read == 0)
                    {
                        break;
                    }
                    offset += read;
                    remaining -= read;
                }

                return Encoding.UTF8.GetString(fileBytes);
            }
        }

        public static void RemoveTenDaysAgoLogs()
        {
            //最近十天的日志不删除
            List<string> logFilePath = Directory.GetFiles(AppPaths.DataDir, "*_*log.txt").ToList();
            // Takes off the candidate list the _log and _postlog paths for today and the nine
            // previous days (i = 0..9). Removal is by exact string match against the paths
            // Directory.GetFiles returned.
            for (int i = 0; i < 10; i++)
            {
                DateTime date = DateTime.Today;
                date = date.AddDays(-1*i);
                string fileDate = date.ToString("yyyy-MM-dd");
                
                string unPostLogFileName = fileDate + "_log.txt";
                string unPostLogFilePath = AppPaths.DataDir + unPostLogFileName;
                if (File.Exists(unPostLogFilePath))
                {
                    logFilePath.Remove(unPostLogFilePath);
                }

                date = DateTime.Today;
                date = date.AddDays(-1 * i);
                string postFileDate = date.ToString("yyyy-MM-dd");
                string postLogFileName = postFileDate + "_postlog.txt";
                string postLogFilePath = AppPaths.DataDir + postLogFileName;
                if (File.Exists(postLogFilePath))
                {
                    logFilePath.Remove(postLogFilePath);
                }
            }

            // Whatever remains is deleted, including other files matching the pattern, which are
            // never on the keep list. Resetting attributes clears read-only so Delete can succeed,
            // and any failure just skips that file.
            foreach (var logfile in logFilePath)
            {
                if (File.Exists(logfile))
                {
                    try
                    {
                        FileInfo fi = new FileInfo(logfile);
                        fi.Attributes = FileAttributes.Normal;
                        fi.Delete();
                    }
                    catch
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Prefixes the text with the local time of day in 24-hour form, e.g. "14:05:09 - text".
        /// </summary>
        public static string GetLogString(string log)
        {
            return DateTime.Now.ToString("HH:mm:ss") + " - " + log;
        }

        public static List<string> GetUnPostLogs()
        {
            // The pattern also matches other names ending in _log.txt, such as the sync_log.txt
            // debug file; only today's daily file is excluded, by suffix.
            List<string> logFilePath = Directory.GetFiles(AppPaths.DataDir, "*_log.txt").ToList();
            var todayFile = DateTime.Today.ToString("yyyy-MM-dd") + "_log.txt";
            logFilePath.RemoveAll(f=>f.EndsWith(todayFile));
            return logFilePath;
        }
    }
}
