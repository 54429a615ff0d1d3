/*
 * Merges a task that changed both locally and on the server, field by field, and writes each
 * result into revised. A field that is unchanged locally keeps the server value, a field unchanged
 * on the server takes the local value, and a field changed on both sides keeps the server value.
 * Title and content instead merge text edits, and status always keeps the server value.
 */
using System;
using gartaVia.Models;
using gartaVia.Util;
using DiffMatchPatch;


namespace gartaVia.Util.Sync
{
    public class TaskMergeUtils
    {
        /// <summary>
        /// 3路合并
        /// </summary>
        /// <param name="original">原始版本</param>
        /// <param name="delta">本地最新版本</param>
        /// <param name="revised">服务端最新版本</param>
        public static void MergeTask(TaskModel original, TaskModel delta, TaskModel revised)
        {
            // 状态
            revised.status = GetRevisedStatus(original.status, delta.status, revised.status);

            // 标题
            revised.title = GetRevisedTextByDiff(original.title, delta.title, revised.title);

            // 内容
            revised.content = GetRevisedTextByDiff(original.content, delta.content, revised.content);

            // 排序 
            revised.sortOrder = GetRevisedSortOrder(original.sortOrder, delta.sortOrder, revised.sortOrder);

            // 开始时间
            revised.startDate = GetRevisedDueDate(original.startDate, delta.startDate, revised.startDate);

            // 优先级
            revised.priority = GetRevisedPriority(original.priority, delta.priority, revised.priority);

            // 重复规则
            revised.repeatFlag = GetRevisedText(original.repeatFlag, delta.repeatFlag, revised.repeatFlag);

            // revised.startDate already holds the merged value here, so remindTime is merged only
            // when both start dates exist and differ; otherwise the server's remindTime stays.
            if (original.startDate != null
                && revised.startDate != null
                && original.startDate != revised.startDate)
            {
                revised.remindTime = GetRevisedDueDate(original.remindTime, delta.remindTime, revised.remindTime);
            }

            //完成时间
            revised.completedTime = GetRevisedDueDate(original.completedTime, delta.completedTime, revised.completedTime);

            //重复的设置规则
            revised.repeatFrom = GetRevisedText(original.repeatFrom, delta.repeatFrom, revised.repeatFrom);
        }

        private static string GetRevisedText(string original, string delta, string revised)
        {
            if (original == delta)
            {
                return revised;
            }
            else if (original == revised)
            {
                return delta;
            }
            return revised;
        }

        private static int GetRevisedPriority(int original, int delta, int revised)
        {
            if (original == delta)
            {
                return revised;
            }
            else if (original == revised)
            {
                return delta;
            }
            return revised;
        }

        /// <summary>
        /// The branches are swapped, but the result is the same as GetRevisedText. Example: the
        /// values 10, 20, 10 give 20, and 10, 20, 30 give 30.
        /// </summary>
        private static long GetRevisedSortOrder(long original, long delta, long revised)
        {
            if (original == delta)
            {
                return revised;
            }
            else if (original != revised)
            {
                return revised;
            }
            return delta;
        }

        /// <summary>
        /// 根据Diff匹配算法。合并内容
        /// </summary>
        /// <param name="original">原始版本文本内容</param>
        /// <param name="delta">本地最新文本内容</param>
        /// <param name="revised">服务端最新文本内容</param>
        private static string GetRevisedTextByDiff(string original, string delta, string revised)
        {
            // Nulls become empty strings before the comparison, so a merged title or content that
            // is null on the server comes back as "".
            if (original == null)
            {
                original = string.Empty;
            }
            if (delta == null)
            {
                delta = string.Empty;
            }
            if (revised == null)
            {
                revised = string.Empty;
            }
            // When the local text equals the original or already matches the server, there is
            // nothing local to apply, so the server text is kept.
            if (delta == revised || delta == original)
            {
                return revised;
            }
            diff_match_patch dfm = new diff_match_patch();
            // The patch from original to delta is applied to the server text, so edits from both
            // sides survive where they don't overlap. The per-hunk success flags at index 1 are
            // not checked. Example: "Buy milk", "Buy milk today", "Buy oat milk" gives "Buy oat
            // milk today".
            return (string)dfm.patch_apply(dfm.patch_make(original, delta), revised)[0];
        }

        private static int GetRevisedStatus(int original, int delta, int revised)
        {
            // The original and local values are ignored.
            return revised;
        }

        /// <summary>
        /// 获取DueDate。服务端未修改时使用本地修改，否则使用服务端修改
        /// </summary>
        /// <param name="original">原始版本</param>
        /// <param name="delta">本地最新</param>
        /// <param name="revised">服务端最新</param>
        private static DateTime? GetRevisedDueDate(DateTime? original, DateTime? delta, DateTime? revised)
        {
            // Used for startDate, remindTime and completedTime alike, with the GetRevisedText rule
            // but comparing through IsSameDate.
            if (IsSameDate(original, delta))
            {
                return revised;
            }
            else if (IsSameDate(original, revised))
            {
                return delta;
            }
            return revised;

        }

        /// <summary>
        /// Two nulls match and a null never matches a value; two values match when DateTime
        /// equality holds, which compares ticks and ignores Kind.
        /// </summary>
        private static bool IsSameDate(DateTime? original, DateTime? delta)
        {
            if (original == null && delta != null)
            {
                return false;
            }
            if (original != null && delta == null)
            {
                return false;
            }
            if (original == null)
            {
                return true;
            }

            if (original.Value != delta.Value)
            {
                return false;
            }
            return true;
        }
    }
}
