/*
 * Bundles the extra arguments passed to completion handling: the original task and its repeat
 * task, plus an item id for checklist items.
 */
using gartaVia.Models;

namespace gartaVia.Util
{
    /// <summary>
    ///  子清单完成之后的方法需要的额外参数
    /// </summary>
    public class CheckItemCompleteExtra
    {
        public string ItemId;
        public TaskModel OriginalTask;
        public TaskModel RepeatTask;
    }

    /// <summary>
    ///  任务完成时的方法需要的额外参数
    /// </summary>
    public class TaskCompleteExtra
    {
        public TaskModel OriginalTask;
        public TaskModel RepeatTask;
    }
}
