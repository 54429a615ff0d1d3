/*
 * Helpers for running work on the WPF dispatcher thread, disposing objects without throwing,
 * logging task failures and timings, adapting delegates into pass-through pipeline steps, and
 * simulating progress while a task runs. InvokeOnUI, Dispose, LogTask, Quiet and Watch report
 * through UtilLog instead of letting logging or cleanup failures spread. OnProgressAsync uses
 * Quiet as a continuation and IsDone as its loop check, and a continuation on the watched task
 * cancels its delays early.
 */
namespace GaldeTo.Lang
{
    using System;
    using System.Diagnostics;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows.Threading;

    /// <summary>
    /// 任务执行工具类
    /// </summary>
    public class UtilRun
    {
        /// <summary>
        /// 在UI线程同步执行并返回结果
        /// </summary>
        /// <typeparam name="R"></typeparam>
        /// <param name="func"></param>
        /// <returns></returns>
        public static R InvokeOnUI<R>(Func<R> func)
        {
            // A null message makes the slow-call or failure warning fall back to func.ToString().
            return InvokeOnUI(null, func);
        }

        /// <summary>
        /// 在UI线程同步执行并返回结果，异常或超过300ms时记录日志
        /// </summary>
        /// <typeparam name="R"></typeparam>
        /// <param name="msg">描述信息</param>
        /// <param name="func">执行回调</param>
        /// <returns></returns>
        public static R InvokeOnUI<R>(string msg, Func<R> func)
        {
            #region func == null 参数异常
            if (func == null)
            {
                throw new NullReferenceException("func=" + func);
            }
            #endregion

            #region 未开Dispatcher，直接执行
            // Without an application instance or dispatcher, or when already on the dispatcher
            // thread, func runs inline; this path is never timed or logged, and exceptions
            // propagate directly.
            var disp = GlobalSettings.AppInstance?.Dispatcher;
            if (disp == null || disp.Thread == Thread.CurrentThread)
            {
                return func();
            }
            #endregion

            #region UI线程同步执行
            var sw = Stopwatch.StartNew();
            var ret = default(R);
            Exception exception = null;
            // The semaphore starts at zero with a maximum of one, so only the release in the
            // callback's finally block can let Wait proceed.
            using (var semaphore = new SemaphoreSlim(0, 1))
            {
                disp.Invoke(new Action(() =>
                {
                    try
                    {
                        // The result and any exception are captured in locals so they can be
                        // handed back to the calling thread after Invoke returns.
                        ret = func();
                    }
                    catch (Exception ex)
                    {
                        exception = ex;
                    }
                    finally
                    {
                        semaphore.Release();
                    }
                }));

                // Returns once the callback has released the semaphore, which happens whether func
                // succeeded or threw.
                semaphore.Wait();
            }
            sw.Stop();
            #endregion

            #region 记录异常或慢方法
            // For example, a call that takes 450 ms, or one that throws after 20 ms, is logged as
            // a warning; a 100 ms success is not.
            if (exception != null || sw.ElapsedMilliseconds > 300)
            {
                UtilLog.Warn("InvokeOnUI " + sw.ElapsedMilliseconds + "ms, " + (msg ?? func.ToString()) + (exception == null ? "" : ", ex: " + exception));
            }
            #endregion

            #region 异常抛出
            if (exception != null)
            {
                // Exceptions from func are rethrown on the calling thread only after the warning
                // above has been written.
                throw exception;
            }
            #endregion

            return ret;
        }

        /// <summary>
        /// 释放资源，不抛异常
        /// </summary>
        /// <param name="disposable"></param>
        public static void Dispose(IDisposable disposable)
        {
            try
            {
                // A null argument does nothing; an exception from Dispose is logged as a warning
                // and swallowed.
                disposable?.Dispose();
            }
            catch (Exception ex)
            {
                UtilLog.Warn("UtilRun.Dispose disposable=" + disposable + ", ex: " + ex);
            }
        }

        #region Task associated

        /// <summary>
        /// async方法不能throw，有异常时记录下来
        /// </summary>
        /// <param name="task"></param>
        public static void LogTask(Task task)
        {
            // Only tasks already in the Faulted state are logged; running, canceled or successful
            // tasks are ignored, and nothing waits for the task.
            if (task != null && task.IsFaulted)
            {
                UtilLog.Warn("UtilRun.LogTask task: " + task + ", ex: " + task.Exception);
            }
        }

        /// <summary>
        /// 安静等结果，抑制调试过程异常输出
        /// </summary>
        /// <remarks>
        /// <para>有些任务失败不影响业务逻辑，等结果的任务进行异常保护</para>
        /// <para>该方法输出调试日志msg</para>
        /// </remarks>
        /// <param name="task"></param>
        public static void Quiet(Task task)
        {
            // Reading Exception observes a fault so it is not reported as unobserved; a canceled
            // task has no Exception and is not logged.
            if (task != null && task.Exception != null)
            {
                UtilLog.Debug("quiet wait task done: " + task + ", ex: " + task.Exception);
            }
        }
        #endregion

        #region 写日志 + 运行时间统计

        /// <summary>
        /// 运行时间统计(任务、函数)
        /// </summary>
        /// <param name="info">统计信息</param>
        /// <param name="action">回调</param>
        /// <param name="ignoreException">是否忽略异常</param>
        /// <exception cref="Exception">方法执行异常</exception>
        public static void Watch(string info, Action action, bool ignoreException = false)
        {
            var sw = Stopwatch.StartNew();
            try
            {
                // Success is logged at Info level with the elapsed time; failure is logged at Warn
                // level and rethrown with throw; unless ignoreException is true.
                action();
                sw.Stop();
                UtilLog.Info(info + ", elapsed: " + sw.Elapsed);
            }
            catch (Exception ex)
            {
                sw.Stop();
                UtilLog.Warn(info + ", elapsed: " + sw.Elapsed + ", ex: " + ex);
                if (!ignoreException)
                {
                    throw;
                }
            }
        }
        #endregion

        #region Task Func Lamda 转换

        /// <summary>
        /// 转换Func
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="func">无参无返回Func任务</param>
        /// <returns>有参有返回Task</returns>
        public static Func<T, Task<T>> ToFuncTask<T>(Func<Task> func)
        {
            // The returned step waits for func and then passes its input through unchanged, so a
            // side effect can sit in a chain of Func<T, Task<T>> steps.
            return async (T t) =>
            {
                await func();
                return t;
            };
        }

        /// <summary>
        /// 转换Func
        /// </summary>
        /// <typeparam name="T">参数类型</typeparam>
        /// <typeparam name="R">返回类型</typeparam>
        /// <param name="func">返回参数有Task的Func函数</param>
        /// <returns>返回参数有Task的输出Func函数</returns>
        public static Func<T, Task<R>> ToFuncTask<T, R>(Func<Task<R>> func)
        {
            // The input t is ignored and func's task is returned directly, without awaiting it.
            return (T t) =>
            {
                return func();
            };
        }

        /// <summary>
        /// 转换Func
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="action">无参无返回Action</param>
        /// <returns>有参有返回Func</returns>
        public static Func<T, T> ToFunc<T>(Action action)
        {
            // Runs the action for its side effect and returns the input unchanged.
            return (T t) =>
            {
                action();
                return t;
            };
        }
        /// <summary>
        /// 转换Func
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="action">有参无返回Action</param>
        /// <returns>有参有返回Func</returns>
        public static Func<T, T> ToFunc<T>(Action<T> action)
        {
            return (T t) =>
            {
                action(t);
                return t;
            };
        }
        #endregion

        #region Task
        /// <summary>
        /// 等待全部任务完成
        /// </summary>
        /// <param name="tasks"></param>
        /// <returns></returns>
        public static Task WhenAllAsync(params Task[] tasks)
        {
            return Task.WhenAll(tasks);
        }
        /// <summary>
        /// 仿制网络进度
        /// </summary>
        /// <param name="task">等待任务</param>
        /// <param name="action">进度回调</param>
        /// <returns></returns>
        public static Task OnProgressAsync(Task task, Action<ProgressEventArgs> action)
        {
            // Defaults: maximum 100, first report after 50 ms, then one report every 200 ms.
            return OnProgressAsync(task, 100, 50, 200, action);
        }

        /// <summary>
        /// 仿制网络进度
        /// </summary>
        /// <param name="task">等待任务</param>
        /// <param name="max">进度最大值，默认100</param>
        /// <param name="delay">第一次反馈等待时长，默认50ms</param>
        /// <param name="period">连续等待时长，默认200ms</param>
        /// <param name="action">进度回调</param>
        /// <returns></returns>
        public static async Task OnProgressAsync(Task task, int max, int delay, int period, Action<ProgressEventArgs> action)
        {
            //任务执行时间计时器
            var watch = Stopwatch.StartNew();

            //任务进度参数
            var args = new ProgressEventArgs(max, delay, period);

            //任务完成源，定义线程取消条件
            using (var source = new CancellationTokenSource())
            {
                //任务完成令牌
                var token = source.Token;

                //等待任务完成
                var waiter = task.ContinueWith((t) => { source.Cancel(); });

                //第一次等待时长
                await Task.Delay(delay, token).ContinueWith(Quiet);

                //循环体
                int i = 0;
                // Bound is inclusive, so at most max + 1 reports. Example with defaults and a task
                // finishing at 700 ms: reports of 0, 1, 2 and 3 come near 50, 250, 450 and 650 ms.
                // The delay after the fourth report is cut short at 700 ms, and the next pass
                // reports 100 and exits.
                while (i <= max)
                {
                    try
                    {
                        //更新耗时与进度
                        args.Elapsed = watch.ElapsedMilliseconds;
                        // The progress value is the loop counter, not a measure of the task's real
                        // progress.
                        args.Progress = i;

                        //任务结束指示
                        var done = IsDone(task);

                        //进度已完成但任务未结束
                        if (args.IsCompleted() && !done)
                        {
                            //停止进度
                            break;
                        }

                        //结束直接100%
                        if (done)
                        {
                            // When the task has finished, Progress is set to 100 before the last
                            // report, even if the counter is lower.
                            args.Progress = 100;
                        }

                        //反馈进度
                        action(args);

                        //任务结束，退出循环
                        if (done)
                        {
                            break;
                        }
                    }
                    catch (Exception ex)
                    {
                        // An exception from the callback or the progress update is logged as an
                        // error and ends reporting; it does not fail the returned task.
                        UtilLog.Error("OnProgress " + args + ", " + task + ", " + action + ", ex: " + ex);
                        break;
                    }

                    //等待period，任务完成时提前结束等待
                    await Task.Delay(period, token).ContinueWith(Quiet);

                    // When the task is done, the delay above ends at once. The canceled Delay
                    // reaches Quiet through ContinueWith, so the await does not throw.
                    i++;
                }

                //等待任务完成
                await waiter;
            }
        }

        /// <summary>
        /// 任务是否结束
        /// </summary>
        /// <param name="task"></param>
        /// <returns></returns>
        public static bool IsDone(Task task)
        {
            // IsCompleted is also true for faulted and canceled tasks, so any finished task counts
            // as done; a null task is also treated as done.
            return task == null || task.IsCompleted || task.IsFaulted || task.IsCanceled;
        }
        #endregion
    }
}
