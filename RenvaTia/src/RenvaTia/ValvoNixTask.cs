/*
 * Registration points for task storage callbacks: lookup by id or parent sid, create, clone,
 * update with or without reminders, checklist and parent changes, reminder scheduling, and
 * pomodoro cleanup. Each method stores its function pointer in a matching static field of
 * TaskHandler and calls nothing itself, so registering the same callback twice keeps only the
 * newer pointer. Several callbacks return nothing, so their work is visible only through what the
 * host does with the TASK passed in.
 */
using System.Collections.Generic;
using KotlinModels;

namespace RenvaTia
{
    public class ValvoNixTask
    {
        public static unsafe void GetTaskByIdCallback(delegate*<string, TASK> function)
        {
            TaskHandler.GetTaskByIdFun=function;
        }

        public static unsafe void UpdateTaskCallback(delegate*<TASK, void> function)
        {
            TaskHandler.UpdateTaskFun = function;
        }

        public static unsafe void UpdateTaskAndRemindersCallback(delegate*<TASK, void> function)
        {
            TaskHandler.UpdateTaskAndRemindersFun = function;
        }

        /// <summary>
        /// The pointer receives a TASK and returns a TASK, which may differ from the one passed in.
        /// </summary>
        public static unsafe void CreateTaskCallback(delegate*<TASK,TASK> function)
        {
            TaskHandler.CreateTaskFun = function;
        }

        /// <summary>
        /// Clone takes an int alongside the source task and returns the new TASK.
        /// </summary>
        public static unsafe void CloneTaskCallback(delegate*<TASK, int, TASK> function)
        {
            TaskHandler.CloneTaskFun = function;
        }

        public static unsafe void UpdateCheckListItemsCallback(delegate*<TASK, List<CheckItem>, void> function)
        {
            TaskHandler.UpdateCheckListItemsFun = function;
        }

        public static unsafe void DeletePomodoroSummariesCallback(delegate*<string, void> function)
        {
            TaskHandler.DeletePomodoroSummariesFun = function;
        }

        /// <summary>
        /// The pointer takes a list of string ids plus an int and returns a list of TASK.
        /// </summary>
        public static unsafe void GetTasksByParentSidCallback(delegate* < List<string>, int, List < TASK >> function)
        {
            TaskHandler.GetTasksByParentSidFun = function;
        }

        /// <summary>
        /// The pointer takes two longs and an int and returns a long.
        /// </summary>
        public static unsafe void GetTaskInsertOrderCallback(delegate*<long, long, int, long> function)
        {
            TaskHandler.GetTaskInsertOrderFun = function;
        }

        /// <summary>
        /// Besides the task, the pointer receives two strings.
        /// </summary>
        public static unsafe void UpdateTaskParentCallback(delegate*<TASK, string, string, void> function)
        {
            TaskHandler.UpdateTaskParentFun = function;
        }

        public static unsafe void UnCompletedTaskLocationCallback(delegate*<TASK, void> function)
        {
            TaskHandler.UnCompletedTaskLocationFun = function;
        }

        public static unsafe void ResetTaskColumnToDefaultIdIfIsEmptyCallback(delegate*<TASK, void> function)
        {
            TaskHandler.ResetTaskColumnToDefaultIdIfIsEmptyFun = function;
        }

        /// <summary>
        /// Reminder scheduling receives an int alongside the task.
        /// </summary>
        public static unsafe void TryToScheduleReminderCallback(delegate*<TASK, int, void> function)
        {
            TaskHandler.TryToScheduleReminderFun = function;
        }

        public static unsafe void ResetPomoDataCallback(delegate*<TASK, void> function)
        {
            TaskHandler.ResetPomoDataFun = function;
        }

        /// <summary>
        /// This pointer receives a string and a long, not a TASK.
        /// </summary>
        public static unsafe void CorrectPomoAndStopwatchWhenTaskCompleteCallback(delegate*<string, long, void> function)
        {
            TaskHandler.CorrectPomoAndStopwatchWhenTaskCompleteFun = function;
        }
    }
}
