/*
 * Keeps the same key's work from running twice at once. The key is added to the caller's set under
 * a lock on that set, the work runs outside the lock, and a finally block removes the key. A call
 * whose key is already present returns default without running anything. The shorter overloads
 * adapt parameterless delegates through UtilRun, and the dictionary helpers accept a null
 * dictionary or key.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace gartaVia.Framework.Lang
{
    public class UtilCollection
    {
        public static Task InvokeIfAbsentAsync<T>(HashSet<T> set, T key, Func<Task> func)
        {
            // The adapted delegate returns the key, and that Task<T> is handed back as a plain
            // Task.
            return InvokeIfAbsentAsync(set, key, UtilRun.ToFuncTask<T>(func));
        }

        public static Task<R> InvokeIfAbsentAsync<T, R>(HashSet<T> set, T key, Func<Task<R>> func)
        {
            return InvokeIfAbsentAsync(set, key, UtilRun.ToFuncTask<T, R>(func));
        }

        /// <summary>
        /// 异步: 如果 set 不包含 key 则将 set 的 key 加入 set 中再执行 func
        /// set 为 null 或 func 为 null 时抛出异常
        ///
        /// 防止重复调用,异步联网获取资料
        /// </summary>
        public static async Task<R> InvokeIfAbsentAsync<T, R>(HashSet<T> set, T key, Func<T, Task<R>> func)
        {
            if (set == null || func == null)
                throw new NullReferenceException("HashSet=" + set + ", key=" + key + ", func=" + func);

            // Callers that share work must pass the same set instance, because the set itself is
            // the lock object.
            lock (set)
            {
                // A skipped call returns default(R), such as 0 for int, which callers cannot tell
                // apart from a real result of that value.
                if (set.Contains(key)) return default(R);
                if (!set.Add(key)) return default(R);
            }

            // The lock is released before awaiting because C# forbids await inside a lock block.
            try
            {
                return await func(key);
            }
            finally
            {
                // Removal runs even when func throws, so a failed call does not block later calls
                // with that key.
                lock (set)
                {
                    set.Remove(key);
                }
            }
        }

        public static void InvokeIfAbsent<T>(HashSet<T> set, T key, Action action)
        {
            InvokeIfAbsent(set, key, UtilRun.ToFunc<T>(action));
        }

        public static void InvokeIfAbsent<T>(HashSet<T> set, T key, Action<T> action)
        {
            InvokeIfAbsent(set, key, UtilRun.ToFunc(action));
        }

        /// <summary>
        /// 同步: 如果 set 不包含 key 则将 set 的 key 加入 set 中再执行 func
        /// set 为 null 或 func 为 null 时抛出异常
        ///
        /// 防止重复执行同一个操作
        /// </summary>
        public static R InvokeIfAbsent<T, R>(HashSet<T> set, T key, Func<T, R> func)
        {
            if (set == null || func == null)
                throw new NullReferenceException("HashSet=" + set + ", key=" + key + ", func=" + func);

            lock (set)
            {
                if (set.Contains(key)) return default(R);
                if (!set.Add(key)) return default(R);
            }

            try
            {
                return func(key);
            }
            finally
            {
                lock (set)
                {
                    set.Remove(key);
                }
            }
        }

        public static V GetValue<K, V>(IDictionary<K, V> dict, K key)
        {
            TryGetValue(dict, key, out V value);
            return value;
        }

        public static bool TryGetValue<K, V>(IDictionary<K, V> dict, K key, out V value)
        {
            // Dictionary<K,V> throws on a null key, so a null dictionary or a null key is reported
            // as not found instead.
            if (dict == null || key == null)
            {
                value = default(V);
                return false;
            }

            return dict.TryGetValue(key, out value);
        }

    }
}
