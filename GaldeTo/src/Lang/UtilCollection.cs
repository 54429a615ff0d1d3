/*
 * Keeps at most one call per key running at a time, using a caller-owned HashSet as both the
 * record of running keys and the lock object. Overlapping callers for the same key return default
 * at once instead of waiting. The Action and parameterless forms are wrapped by UtilRun helpers
 * and routed into the core sync or async overloads. Any other code that touches the same set must
 * also lock on it, or the check-and-add and the removal stop being atomic. The file also has
 * dictionary lookups that tolerate a null dictionary or key.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GaldeTo.Lang
{
    public class UtilCollection
    {
        #region Task InvokeIfAbsentAsync(HashSet<T> set, T key, Func<Task> func)

        /// <summary>
        /// 如果Key不存在，则执行func方法，方法执行完毕后，把key从集合中移除
        /// <para>即，如果方法fun正在执行，则InvokeIfAbsent方法直接返回，不会执行func</para>
        /// </summary>
        /// <param name="set">同步集合</param>
        /// <param name="key">键值</param>
        /// <param name="func">执行方法</param>
        public static Task InvokeIfAbsentAsync<T>(HashSet<T> set, T key, Func<Task> func)
        {
            // The result is exposed only as a plain Task, so the caller cannot tell a skipped call
            // from a completed one.
            return InvokeIfAbsentAsync<T, T>(set, key, UtilRun.ToFuncTask<T>(func));
        }
        #endregion

        #region Task<R> InvokeIfAbsentAsync(HashSet<T> set, T key, Func<Task<R>> func)

        /// <summary>
        /// 如果Key不存在，则执行func方法，方法执行完毕后，把key从集合中移除
        /// <para>即，如果方法fun正在执行，则InvokeIfAbsent方法直接返回，不会执行func</para>
        /// </summary>
        /// <param name="set">同步集合</param>
        /// <param name="key">键值</param>
        /// <param name="func">执行方法</param>
        public static Task<R> InvokeIfAbsentAsync<T, R>(HashSet<T> set, T key, Func<Task<R>> func)
        {
            return InvokeIfAbsentAsync<T, R>(set, key, UtilRun.ToFuncTask<T, R>(func));
        }
        #endregion

        #region Task<R> InvokeIfAbsentAsync(HashSet<T> set, T key, Func<T, Task<R>> func)

        /// <summary>
        /// 如果Key不存在，则执行func方法，方法执行完毕后，把key从集合中移除
        /// <para>即，如果方法fun正在执行，则InvokeIfAbsent方法直接返回，不会执行func</para>
        /// </summary>
        /// <param name="set">同步集合</param>
        /// <param name="key">键值</param>
        /// <param name="func">执行方法</param>
        public static async Task<R> InvokeIfAbsentAsync<T, R>(HashSet<T> set, T key, Func<T, Task<R>> func)
        {
            // The key itself is not checked; HashSet accepts a single null element, so null works
            // as an ordinary key.
            if (set == null || func == null)
            {
                throw new NullReferenceException(
                    "HashSet=" + set + ", key=" + key + ", func=" + func
                );
            }
            // Contains and Add run under one lock, so two callers with the same key cannot both
            // get through. The await stays outside the lock, because C# forbids await inside a
            // lock block.
            lock (set)
            {
                // A caller turned away here gets default(R), for example 0 for int or null for a
                // class. This cannot be told apart from func genuinely returning that value.
                if (set.Contains(key))
                {
                    return default(R);
                }

                if (false == set.Add(key))
                {
                    return default(R);
                }
            }

            // The finally block removes the key even when func throws or its task faults, so a
            // failure never leaves the key stuck and blocking later calls. The exception still
            // reaches the caller.
            try
            {
                return await func(key);
            }
            finally
            {
                // The lock is taken again for removal, because the continuation may run on another
                // thread while other callers are testing the set.
                lock (set)
                {
                    set.Remove(key);
                }
            }
        }
        #endregion

        #region void InvokeIfAbsent(HashSet<T> set, T key, Action action)

        /// <summary>
        /// 如果Key不存在，则执行func方法，方法执行完毕后，把key从集合中移除
        /// <para>即，如果方法fun正在执行，则InvokeIfAbsent方法直接返回，不会执行func</para>
        /// </summary>
        /// <param name="set">同步集合</param>
        /// <param name="key">键值</param>
        /// <param name="action">执行方法</param>
        public static void InvokeIfAbsent<T>(HashSet<T> set, T key, Action action)
        {
            InvokeIfAbsent<T, T>(set, key, UtilRun.ToFunc<T>(action));
        }
        #endregion

        #region void InvokeIfAbsent(HashSet<T> set, T key, Action<T> action)

        /// <summary>
        /// 如果Key不存在，则执行func方法，方法执行完毕后，把key从集合中移除
        /// <para>即，如果方法fun正在执行，则InvokeIfAbsent方法直接返回，不会执行func</para>
        /// </summary>
        /// <param name="set">同步集合</param>
        /// <param name="key">键值</param>
        /// <param name="action">执行方法</param>
        public static void InvokeIfAbsent<T>(HashSet<T> set, T key, Action<T> action)
        {
            InvokeIfAbsent<T, T>(set, key, UtilRun.ToFunc<T>(action));
        }
        #endregion

        #region R InvokeIfAbsent(HashSet<T> set, T key, Func<T, R> func)

        /// <summary>
        /// 如果Key不存在，则执行func方法，方法执行完毕后，把key从集合中移除
        /// <para>即，如果方法fun正在执行，则InvokeIfAbsent方法直接返回，不会执行func</para>
        /// </summary>
        /// <param name="set">同步集合</param>
        /// <param name="key">键值</param>
        /// <param name="func">执行方法</param>
        public static R InvokeIfAbsent<T, R>(HashSet<T> set, T key, Func<T, R> func)
        {
            if (set == null || func == null)
            {
                throw new NullReferenceException(
                    "HashSet=" + set + ", key=" + key + ", func=" + func
                );
            }
            // The sync version follows the same protocol. The lock is released before func runs,
            // so if func calls back in with the same key, that inner call finds the key present
            // and returns default rather than running again.
            lock (set)
            {
                if (set.Contains(key))
                {
                    return default(R);
                }

                if (false == set.Add(key))
                {
                    return default(R);
                }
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
        #endregion

        #region V GetValue<K, V>(IDictionary<K, V> dict, K key)

        /// <summary>
        /// 获取字典项
        /// </summary>
        /// <param name="dict">字典</param>
        /// <param name="key">键值</param>
        public static V GetValue<K, V>(IDictionary<K, V> dict, K key)
        {
            // A missing key yields default(V), the same as a stored default. Use TryGetValue when
            // the two must be told apart.
            TryGetValue(dict, key, out V v);
            return v;
        }
        #endregion

        #region bool TryGetValue<K, V>(IDictionary<K, V> dict, K key, out V value)

        /// <summary>
        /// 获取字典项
        /// </summary>
        /// <param name="dict">字典</param>
        /// <param name="key">键值</param>
        /// <param name="value">返回值，布尔操作的返回值，表示该项是否可以从字典中检索得出</param>
        public static bool TryGetValue<K, V>(IDictionary<K, V> dict, K key, out V value)
        {
            // A null dictionary or null key returns false instead of reaching the underlying
            // TryGetValue, which throws ArgumentNullException on a null key for Dictionary. For a
            // value-type K, the null test is always false.
            if (dict == null || key == null)
            {
                value = default(V);
                return false;
            }
            return dict.TryGetValue(key, out value);
        }
        #endregion
    }
}
