using System;
using System.Collections.Generic;
using gartaVia.Models;
using gartaVia.Resource;

namespace gartaVia.Util.Sync
{
    /// <summary>
    /// Brings a shown list up to date with the tasks it should show, changing only what differs,
    /// so that rows stay in place and keep their state.
    /// </summary>
    public static partial class TaskListDiffer
    {
        /// <summary>
        /// Applies one change of a task to the tasks of a list: a delete, a task moved to the trash
        /// or one that no longer belongs to the list leaves it; anything else replaces the stored
        /// row of the same id, or adds it. Returns whether the list changed.
        /// </summary>
        public static bool ApplyTask(List<TaskModel> tasks, TaskModel task, ModifyType type, Func<TaskModel, bool> belongs)
        {
            if (task == null) return false;
            var index = tasks.FindIndex(t => t.id == task.id);
            if (type == ModifyType.Delete || task.deleted != 0 || !belongs(task))
            {
                if (index < 0) return false;
                tasks.RemoveAt(index);
                return true;
            }
            if (index < 0) tasks.Add(task);
            else tasks[index] = task;
            return true;
        }

        /// <summary>
        /// Makes <paramref name="current"/> equal to <paramref name="target"/> with removes, moves
        /// and inserts, matching entries by <paramref name="key"/>; an entry kept is the current
        /// one, not the target's copy.
        /// </summary>
        public static void Sync<T>(IList<T> current, IList<T> target, Func<T, string> key)
        {
            var wanted = new HashSet<string>();
            foreach (var item in target) wanted.Add(key(item));
            for (var i = current.Count - 1; i >= 0; i--)
            {
                if (!wanted.Contains(key(current[i]))) current.RemoveAt(i);
            }
            for (var i = 0; i < target.Count; i++)
            {
                var k = key(target[i]);
                if (i < current.Count && key(current[i]) == k) continue;
                var found = -1;
                for (var j = i + 1; j < current.Count; j++)
                {
                    if (key(current[j]) == k)
                    {
                        found = j;
                        break;
                    }
                }
                if (found < 0)
                {
                    current.Insert(i, target[i]);
                }
                else
                {
                    var item = current[found];
                    current.RemoveAt(found);
                    current.Insert(i, item);
                }
            }
            while (current.Count > target.Count) current.RemoveAt(current.Count - 1);
        }
    }
}
