/*
 * Appends log lines to a per-day file under the data directory through one shared FileStream
 * guarded by a semaphore, and writes ad hoc debug lines to named files on throwaway threads.
 * WriteLineAsync locks, asks OpenStream for the current stream, which rolls to a new file on a
 * date change or after a failed write, then writes and sometimes flushes. The debug helpers use
 * neither the shared stream nor the lock.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using GaldeTo.Lang;

namespace GaldeTo
{
    public static class LogUtils
    {
        const int BufferSize = 4096;
        const int FlushTimeout = 3000;

        //更新日志文件
        static string _fileName;
        /// <summary>
        /// The stream, its file name and _needClose are read and changed only while Locker is held.
        /// </summary>
        static FileStream _fileStream;
        static readonly SemaphoreSlim Locker = new SemaphoreSlim(1, 1);
        static volatile bool _needClose;
        static readonly TimeSpan DelayTime = TimeSpan.FromSeconds(1);
        /// <summary>
        /// Times the interval since the last flush, starting when the class is initialized.
        /// </summary>
        static readonly Stopwatch FlushWatch = Stopwatch.StartNew();

        public static async Task WriteLineAsync(string line, bool flush = false)
        {
            var bytes = Encoding.UTF8.GetBytes(line + Environment.NewLine);
            // The lock covers choosing or rolling the stream, and also the write and flush.
            await Locker.WaitAsync();
            var fs = default(FileStream);
            try
            {
                fs = OpenStream();
            }
            catch
            {
                // An open failure releases the lock here and reaches the caller, unlike write
                // failures below, which are logged and swallowed.
                Locker.Release();
                throw;
            }
            try
            {
                await fs.WriteAsync(bytes, 0, bytes.Length);
                // Flushes when asked or when more than 3000 ms have passed since the last flush;
                // otherwise bytes may stay in the 4096-byte buffer until a later write.
                if (flush || FlushWatch.ElapsedMilliseconds > FlushTimeout)
                {
                    FlushWatch.Restart();
                    await fs.FlushAsync();
                }
            }
            catch (Exception ex)
            {
                UtilConsole.WriteLine("LogUtils.WriteLineAsync() ex: " + ex);
                // Forces the next OpenStream call to replace this stream even if the date is
                // unchanged.
                _needClose = true;
            }
            finally
            {
                Locker.Release();
            }
        }

        static FileStream OpenStream() //暂时不异步了, IO.Async会CPU100%
        {
            var fs = _fileStream;
            var fileName = string.Format("{0}{1:yyyy'-'MM'-'dd}_log.txt", AppPaths.DataDir, DateTime.Now);
            if (fs != null)
            {
                // The name embeds yyyy-MM-dd, so ordinal order follows the date: the same day
                // reuses the stream, a later day compares greater and rolls, and a clock set back
                // compares less and keeps the current file.
                if (!_needClose && string.Compare(fileName, _fileName, StringComparison.Ordinal) <= 0)
                {
                    return fs;
                }
                UtilConsole.Info("LogUtils.OpenStream() roll needClose=" + _needClose
                    + " delay=" + DelayTime
                    + ", logfile: " + _fileName
                    + " => " + fileName);
                // Not awaited: the old stream closes one second later while this call goes on to
                // open the new one.
                DisposeAsync(fs, DelayTime);
                _needClose = false;
                _fileStream = null;
                _fileName = null;
            }
            UtilConsole.Info("UtilLog open logfile: " + fileName);
            var path = Path.GetDirectoryName(fileName);
            if (!string.IsNullOrEmpty(path) && !Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
            fs = new FileStream(fileName, FileMode.Append,
                FileAccess.Write, FileShare.ReadWrite,
                BufferSize, FileOptions.None);
            _fileName = fileName;
            _fileStream = fs;
            return fs;
        }

        /// <summary>
        /// Although async void, Dispose catches its own exceptions, so none escape this
        /// continuation.
        /// </summary>
        static async void DisposeAsync(FileStream fs, TimeSpan delay)
        {
            await Task.Delay(delay);
            Dispose(fs);
        }

        static void Dispose(FileStream fs)
        {
            try
            {
                fs?.Dispose();
            }
            catch (Exception ex)
            {
                UtilConsole.Warn("UtilLog ignore ex: " + ex);
            }
        }

        public static void AddDebugLog(string msg, string file)
        {
            try
            {
                var content = msg + Environment.NewLine;
                var myByte = Encoding.UTF8.GetBytes(content);
                var url = AppPaths.DataDir + file + ".txt";
                // Each call starts a new thread with its own FileStream, so concurrent calls may
                // append in any order and every failure is silently dropped.
                Thread thread = new Thread(() =>
                {
                    try
                    {
                        using (var myFileStream =
                                new FileStream(url, FileMode.Append,
                                    FileAccess.Write, FileShare.ReadWrite,
                                    BufferSize, FileOptions.None))
                            myFileStream.Write(myByte, 0, myByte.Length);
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

        /// <summary>
        /// A reminder shown to the user, as one line of JSON in toast_log.
        /// </summary>
        public static void AddToastLog(object task)
        {
            // The "s" format puts a sortable local timestamp before the serialized object.
            AddDebugLog(DateTime.Now.ToString("s") + " " + Newtonsoft.Json.JsonConvert.SerializeObject(task), "toast_log");
        }
    }
}
