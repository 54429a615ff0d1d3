/*
 * Reads, lists and prunes the dated log files in AppPaths.DataDir, named yyyy-MM-dd_log.txt and
 * yyyy-MM-dd_postlog.txt. GetRecentLogs joins the last four days' files newest first.
 * RemoveTenDaysAgoLogs deletes matching files outside the last ten days, and GetUnPostLogs lists
 * main logs other than today's. Paths are built by plain concatenation, so DataDir must end with a
 * directory separator.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using GaldeTo.Lang;

namespace GaldeTo
{
    public static class TicketLogUtils
    {
        public static string GetRecentLogs()
        {
            // The cap is checked only after a whole file has been appended, so the result can pass
            // 10,485,760 chars by up to one file's length.
            int maxLen = 10 * 1024 * 1024;
            var sb = new StringBuilder(maxLen);
            //四天，不同的环境，表现不一样，有些时候，app记录的最后就几百行日志，直接到了前天去了，为了兼容，所以读4天
            for (int i = 0; i < 4; i++)
            {
                // i = 0 is today and i = 3 is three days earlier. For each day, the _log file is
                // appended before the _postlog file.
                var day = DateTime.Today;
                day = day.AddDays(i * -1);
                var dstr = day.ToString("yyyy-MM-dd");
                var s1 = dstr + "_log.txt";
                var f1 = AppPaths.DataDir + s1;
                if (File.Exists(f1))
                {
                    UtilLog.Info("GetRecentLogs() pos: " + sb.Length + ", file: " + f1);
                    sb.Append(ReadFile(f1));
                    if (sb.Length > maxLen)
                    {
                        return sb.ToString();
                    }
                }
                var s2 = dstr + "_postlog.txt";
                var f2 = AppPaths.DataDir + s2;
                if (File.Exists(f2))
                {
                    UtilLog.Info("GetRecentLogs() pos: " + sb.Length + ", file: " + f2);
                    sb.Append(ReadFile(f2));
                    if (sb.Length > maxLen)
                    {
                        return sb.ToString();
                    }
                }
            }
            return sb.ToString();
        }

        private static String ReadFile(String filePath)
        {
            byte[] bytes;
            String filedata;

            if (File.Exists(filePath))
            {
                // FileShare.ReadWrite lets the file be read while another writer still holds it
                // open.
                using (FileStream fs = File.Open(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                        bytes = new byte[fs.Length];
                        var len = (int)fs.Length;  
                        int n = 0;
                        // Read may return fewer bytes than asked for, so the loop continues until
                        // len reaches 0 or Read returns 0 at end of stream.
                        while (len > 0)
                        {
                            int r = fs.Read(bytes, n, len);
                            if (r == 0)
                            {
                                break;
                            }
                            n += r;
                            len -= r;
                        }
                        filedata = System.Text.Encoding.UTF8.GetString(bytes);
                    }

                
            }
            else
            {
                return String.Empty;
            }
            return filedata;
        }

        public static void RemoveTenDaysAgoLogs(){
            // The pattern matches both _log.txt and _postlog.txt names. The loop then removes the
            // paths for today and the nine days before from the list, and every file still listed
            // is deleted. The removal needs the concatenated path to equal the GetFiles string
            // exactly.
            var fileList = Directory.GetFiles(AppPaths.DataDir, "*_*log.txt").ToList();
            for (int i = 0; i < 10; i++)
            {
                var day = DateTime.Today;
                day = day.AddDays(i * -1);
                var dstr = day.ToString("yyyy-MM-dd");
                var file = dstr + "_log.txt";
                var filePath = AppPaths.DataDir + file;
                if (File.Exists(filePath))
                {
                    fileList.Remove(filePath);
                }
                day = DateTime.Today;
                day = day.AddDays(i * -1);
                var postlog = dstr + "_postlog.txt";
                var postlogpath = AppPaths.DataDir + postlog;
                if (File.Exists(postlogpath))
                {
                    fileList.Remove(postlogpath);
                }
            }
            foreach (var item in fileList)
            {
                if (File.Exists(item))
                {
                    try
                    {
                        // Setting Attributes to Normal clears read-only so Delete can succeed.
                        // Errors are swallowed so one locked file does not stop the rest.
                        var fi=new System.IO.FileInfo(item) { Attributes = FileAttributes.Normal };
                        fi.Delete();
                    }
                    catch (Exception ex)
                    {
                    }
                }
            }

        }

        public static String GetLogString(String log)
        {
            // Prefixes the message with the local time in 24-hour form, for example "14:05:09 -
            // msg".
            return DateTime.Now.ToString("HH:mm:ss") + " - " + log;
        }

        public static List<string> GetUnPostLogs()
        {
            // "*_log.txt" needs an underscore directly before "log", so _postlog files are not
            // listed.
            var fileList = Directory.GetFiles(AppPaths.DataDir, "*_log.txt").ToList();
            var todayFile = DateTime.Today.ToString("yyyy-MM-dd") + "_log.txt";
            // Only the file ending in today's name is dropped; any other date, past or future, is
            // returned.
            fileList.RemoveAll((f) =>
            {
                return f.EndsWith(todayFile);
            });
            return fileList;
        }
    }
}
