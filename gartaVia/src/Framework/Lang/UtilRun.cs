/*
 * Threading helpers. InvokeOnUI runs a delegate synchronously on the WPF dispatcher thread, times
 * it, and rethrows its exception on the caller's thread. Dispose, LogTask and Quiet log failures
 * instead of throwing, and Watch times an action. The ToFunc adapters reshape delegates for
 * UtilCollection. OnProgressAsync raises periodic events through one shared ProgressEventArgs
 * while a task runs, and stops when the task finishes or Progress reaches 100.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace gartaVia.Framework.Lang
{
    public class UtilRun
    {
        public static R InvokeOnUI<R>(Func<R> func)
        {
            return InvokeOnUI(null, func);
        }

        public static R InvokeOnUI<R>(string msg, Func<R> func)
        {
            if (func == null) throw new NullReferenceException("func=" + func);

            var dispatcher = Application.Current?.Dispatcher;
            // Without an application dispatcher, or when already on its thread, func runs inline
            // with no timing or warning.
            if (dispatcher == null || dispatcher.Thread == Thread.CurrentThread) return func();

            var watch = Stopwatch.StartNew();
            R result = default(R);
            Exception ex = null;

            // dispatcher 线程在处理 Invoke 造成主线程等待而导致死锁的问题
            using (var semaphore = new SemaphoreSlim(0, 1))
            {
                // Invoke blocks until the delegate has run. The exception is captured rather than
                // thrown on the dispatcher, so it can be logged and rethrown here. The finally
                // releases the semaphore, so Wait returns even when func throws.
                dispatcher.Invoke(() =>
                {
                    try
                    {
                        result = func();
                    }
                    catch (Exception e)
                    {
                        ex = e;
                    }
                    finally
                    {
                        semaphore.Release();
                    }
                });

                semaphore.Wait();
            }

            watch.Stop();

            // A 450 ms call logs "InvokeOnUI 450ms, " plus msg, or plus the delegate's type name
            // from func.ToString() when msg is null.
            if (ex != null || watch.ElapsedMilliseconds > 300)
                UtilLog.Warn("InvokeOnUI " + watch.ElapsedMilliseconds + "ms, " +
                             (msg == null ? func.ToString() : msg) + (ex == null ? "" : ", ex: " + ex));

            //异常处理要在外面

            if (ex != null) throw ex;
            return result;
        }

        public static void Dispose(IDisposable disposable)
        {
            try
            {
                // A null disposable is a no-op; an exception from Dispose is logged at Warn and
                // swallowed.
                disposable?.Dispose();
            }
            catch (Exception e)
            {
                UtilLog.Warn("UtilRun.Dispose disposable=" + disposable + ", ex: " + e);
            }
        }

        /// <summary>
        /// Task.ContinueWith(task => LogTask(task));
        /// Await task;
        /// </summary>
        public static void LogTask(Task task)
        {
            // Only faulted tasks are logged; canceled or unfinished tasks pass silently.
            if (task != null && task.IsFaulted) UtilLog.Warn("UtilRun.LogTask task: " + task + ", ex: " + task.Exception);
        }

        /// <summary>
        /// Task.ContinueWith(Quiet);
        /// Await task.ContinueWith(Quiet);
        /// </summary>
        public static void Quiet(Task task)
        {
            // A canceled task has a null Exception, so the Task.Delay cancellations in
            // OnProgressAsync log nothing, and the ContinueWith(Quiet) task completes normally, so
            // awaiting it never throws.
            if (task != null && task.Exception != null)
                UtilLog.Debug("quiet wait task done: " + task + ", ex: " + task.Exception);
        }

        public static void Watch(string info, Action action, bool ignoreException = false)
        {
            var watch = Stopwatch.StartNew();
            try
            {
                action();
                watch.Stop();

                UtilLog.Info(info + ", elapsed: " + watch.Elapsed);
            }
            catch (Exception e)
            {
                watch.Stop();

                UtilLog.Warn(info + ", elapsed: " + watch.Elapsed + ", ex: " + e);
                // The bare throw keeps the original stack trace; with ignoreException set, the
                // failure is only logged.
                if (!ignoreException) throw;
            }
        }
        /// <summary>
        /// () => task
        /// </summary>
        public static Func<T, Task<T>> ToFuncTask<T>(Func<Task> func)
        {
            // Runs func and then returns the key it was given, so the result type matches T.
            return async t =>
            {
                await func();
                return t;
            };
        }
        /// <summary>
        /// () => task
        /// </summary>
        public static Func<T, Task<R>> ToFuncTask<T, R>(Func<Task<R>> func)
        {
            return t => func();
        }
        /// <summary>
        /// () => action t => t
        /// </summary>
        public static Func<T, T> ToFunc<T>(Action action)
        {
            return t =>
            {
                action();
                return t;
            };
        }
        /// <summary>
        /// t => action t => t
        /// </summary>
        public static Func<T, T> ToFunc<T>(Action<T> action)
        {
            return t =>
            {
                action(t);
                return t;
            };
        }

        /// <summary>
        /// Task.WhenAll(tasks)
        /// </summary>
        public static Task WhenAllAsync(params Task[] tasks)
        {
            return Task.WhenAll(tasks);
        }

        public static Task OnProgressAsync(Task task, Action<ProgressEventArgs> action)
        {
            // Defaults: 100 ticks, the first event after 50 ms, then one every 200 ms.
            return OnProgressAsync(task, 100, 50, 200, action);
        }

        /// <summary>
        /// 定时触发 onProgress 事件
        ///
        /// 常用于业务逻辑在执行长时间任务时，用于预估进度比实际进度快多少
        /// </summary>
        public static async Task OnProgressAsync(Task task, int max, int delay, int period,
            Action<ProgressEventArgs> action)
        {
            // 触发 onProgress
            var watch = Stopwatch.StartNew();
            var args = new ProgressEventArgs(max, delay, period);

            using (var cancelToken = new CancellationTokenSource())
            {
                var token = cancelToken.Token;

                // 截止条件 task 动态执行
                var waiter = task.ContinueWith(t => cancelToken.Cancel());

                // When the task finishes, the waiter cancels the token, which cuts the current
                // delay short, so the final event comes without waiting out the period.
                await Task.Delay(delay, token).ContinueWith(Quiet);

                // progress 从 0 - max
                var progress = 0;

                // With the defaults, events report 0, 1, 2 and so on, about 200 ms apart. If
                // Progress reaches 100 while the task still runs, the loop stops without an event.
                // With max 50, the loop ends after tick 50 without ever reporting 100.
                while (progress <= max)
                {
                    try
                    {
                        args.Elapsed = watch.ElapsedMilliseconds;
                        args.Progress = progress;
                        var done = IsDone(task);

                        // 截止条件
                        if (args.IsCompleted() && !done) break;

                        // A finished task always reports 100, whatever max is, and then ends the
                        // loop.
                        if (done) args.Progress = 100;

                        // 触发事件
                        action(args);

                        if (done) break;
                    }
                    catch (Exception e)
                    {
                        // An exception from action is logged and stops further events.
                        UtilLog.Error("OnProgress " + args + ", " + task + ", " + action + ", ex: " + e);
                        break;
                    }

                    await Task.Delay(period, token).ContinueWith(Quiet);

                    progress++;
                }

                // Waiting here keeps the token source undisposed until Cancel has run. The waiter
                // completes even when the task faults, so the fault does not surface from this
                // method.
                await waiter;
            }
        }

        public static bool IsDone(Task task)
        {
            // Task.IsCompleted is already true for faulted and canceled tasks; a null task counts
            // as done.
            return task == null || task.IsCompleted || task.IsFaulted || task.IsCanceled;
        }
    }

    public class ProgressEventArgs
    {
        /// <summary>
        /// Kept for ToString; the OnProgressAsync loop reads its own parameters instead.
        /// </summary>
        public readonly int max;
        public readonly int delay;
        public readonly int period;

        /// <summary>
        /// 用于处理一段ms数后取消继续递增,以免一直订阅
        /// </summary>
        public long Elapsed { get; set; }

        public int Progress { get; set; }

        public ProgressEventArgs(int max, int delay, int period)
        {
            this.max = max;
            this.delay = delay;
            this.period = period;
        }

        public bool IsCompleted()
        {
            // Completion is fixed at 100, independent of max.
            return Progress >= 100;
        }

        public override string ToString()
        {
            return "ProgressEventArgs{progress: " + Progress + ", elapsed: " + Elapsed + "ms" +
                   ", max: " + max + ", delay: " + delay + "ms, period: " + period + "}";
        }
    }
}
