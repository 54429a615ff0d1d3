/*
 * Appends text lines to a per-day log file and to separate ad-hoc debug files. WriteLineAsync lets
 * one caller in at a time through a one-slot semaphore, takes the shared stream from OpenStream,
 * writes, and flushes on request or once three seconds have passed since the last flush.
 * OpenStream keeps one stream in static fields and swaps it when the day's file name changes or a
 * write has failed, closing the old stream a second later. The AddDebugLog family instead writes
 * each message on its own new thread with its own short-lived stream.
 */
namespace gartaVia.Util
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Security.AccessControl;
    using System.Text;
    using System.Threading;
    using System.Threading.Tasks;
    using gartaVia.Framework.Lang;

    public static class LogUtils
    {
        /// <summary>
        /// Held across both OpenStream and the write, so at most one caller touches _fileStream,
        /// _fileName and _needClose at a time.
        /// </summary>
        private static readonly SemaphoreSlim Locker = new SemaphoreSlim(1, 1);
        private static readonly TimeSpan DelayTime = TimeSpan.FromSeconds(1);
        private const int BufferSize = 4096;
        private static string _fileName;
        private static FileStream _fileStream;
        /// <summary>
        /// Set after a failed write; the next OpenStream then drops the current stream and opens a
        /// fresh one, even on the same day.
        /// </summary>
        private static volatile bool _needClose;
        /// <summary>
        /// Time since the last flush; a flush happens only when a write arrives, so lines can stay
        /// buffered longer than FlushTimeout if no further writes come.
        /// </summary>
        private static readonly Stopwatch FlushWatch = Stopwatch.StartNew();
        private const int FlushTimeout = 3000;

        /// <summary>
        /// 写一行到日志，返回的task可直接忽略
        /// </summary>
        public static async Task WriteLineAsync(string line, bool flush = false)
        {
            // The text is encoded before taking the lock, so encoding does not happen while the
            // lock is held.
            var data = Encoding.UTF8.GetBytes(line + Environment.NewLine);
            await Locker.WaitAsync(); // 并发保护
            FileStream fs;
            try
            {
                fs = OpenStream(); // 找到正确的文件
            }
            catch
            {
                // OpenStream threw, so the semaphore is released here before rethrowing; otherwise
                // every later call would wait forever.
                Locker.Release();
                throw;
            }
            // The write runs while the lock is still held, so writes to the shared stream do not
            // overlap.
            try
            {
                await fs.WriteAsync(data, 0, data.Length);
                if (flush || FlushWatch.ElapsedMilliseconds > FlushTimeout)
                {
                    FlushWatch.Restart();
                    await fs.FlushAsync();
                }
            }
            catch (Exception ex)
            {
                // Write and flush errors are logged and swallowed rather than thrown; marking
                // _needClose makes the next call reopen the file.
                UtilConsole.WriteLine("LogUtils.WriteLineAsync() ex: " + ex);
                _needClose = true;
            }
            finally
            {
                Locker.Release();
            }
        }

        // 这个方法必须同步调用，后续可能还有其它异步写日志请求，它们用的是各自的fs!
        private static FileStream OpenStream()
        {
            var fs = _fileStream; // 可能是null
            // The date is fixed-width yyyy-MM-dd, so a later day's path compares greater than an
            // earlier one under ordinal comparison.
            var path = string.Format("{0}{1:yyyy'-'MM'-'dd}_log.txt", AppPaths.DataDir, DateTime.Now);
            if (fs != null)
            {
                // The open stream is kept while the new path is not greater; if the clock moves
                // back to an earlier day, the current file keeps being used.
                if (!_needClose && string.Compare(path, _fileName, StringComparison.Ordinal) <= 0)
                    return fs; // 日志没有切换到新文件
                UtilConsole.Info($"LogUtils.OpenStream() roll needClose={_needClose} delay={DelayTime}, logfile: {_fileName} => {path}");
                DisposeAsync(fs, DelayTime); // 关闭上一个文件，这里的延时写是考虑到还有一些异步写日志正在使用上一个捕获的fs
                _needClose = false;
                _fileStream = null;
                _fileName = null;
            }
            UtilConsole.Info("UtilLog open logfile: " + path);
            var dir = Path.GetDirectoryName(path);
            if (!string.IsNullOrEmpty(dir) && !Directory.Exists(dir))
                Directory.CreateDirectory(dir);
            // Append-only rights with ReadWrite sharing let other code open the same file for
            // reading or writing while this stream holds it.
            fs = new FileStream(path, FileMode.Append,
                FileSystemRights.AppendData | FileSystemRights.Synchronize,
                FileShare.ReadWrite, BufferSize, FileOptions.None);
            _fileName = path;
            _fileStream = fs;
            return fs;
        }

        /// <summary>
        /// Callers don't await this; Dispose catches its own exceptions, so none escape the async
        /// void method.
        /// </summary>
        private static async void DisposeAsync(FileStream fs, TimeSpan delay)
        {
            await Task.Delay(delay);
            Dispose(fs);
        }

        private static void Dispose(FileStream fs)
        {
            try { fs?.Dispose(); }
            catch (Exception ex) { UtilConsole.Warn("UtilLog ignore ex: " + ex); }
        }

        /// <summary>
        /// Each call starts a new thread that opens, appends to and closes the file. Calls
        /// therefore return at once, lines from concurrent calls may land in any order, and every
        /// failure is silently dropped.
        /// </summary>
        public static void AddDebugLog(string msg, string file)
        {
            try
            {
                var logMsg = msg + Environment.NewLine;
               
                var myByte = Encoding.UTF8.GetBytes(logMsg);
                // The name is the given base name plus .txt under AppPaths.DataDir; the three
                // wrappers below use fixed base names.
                var url = AppPaths.DataDir + file + ".txt";
                var thread = new Thread(() =>
                {
                    try
                    {
                        using (FileStream fs = new FileStream(url, FileMode.Append,
                            FileSystemRights.AppendData | FileSystemRights.Synchronize,
                            FileShare.ReadWrite, 4096, FileOptions.None))
                        {
                            fs.Write(myByte, 0, myByte.Length);
                        }
                    }
                    catch (Exception)
                    {
                        // ignored
                    }
                });
                thread.Start();
            }
            catch (Exception)
            {
                // ignored
            }
        }
        public static void AddPerfDebugLog(string msg)
        {
            AddDebugLog(msg, "performance");
        }
        public static void AddSyncDebugLog(string msg)
        {
            AddDebugLog(msg, "tick_debug_log");
        }

        public static void AddSyncLog(string msg)
        {
            AddDebugLog(msg, "sync_log");
        }
    }
}
