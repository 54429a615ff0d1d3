using System;
using System.Collections.Generic;

namespace gartaVia.Models
{
    /// <summary>
    /// Which tasks each smart list of the menu counts. An open task is one neither completed nor in
    /// the trash; its date is its start date, read in local time.
    /// </summary>
    public static class SmartProjectRules
    {
        public static bool IsOpen(TaskModel task) => task.deleted == 0 && task.status == 0;

        private static DateTime? LocalDate(TaskModel task)
        {
            if (!task.startDate.HasValue) return null;
            var date = task.startDate.Value;
            return (date.Kind == DateTimeKind.Utc ? date.ToLocalTime() : date).Date;
        }

        /// <summary>
        /// Due today or overdue.
        /// </summary>
        public static bool InToday(TaskModel task, DateTime today) => IsOpen(task) && LocalDate(task) <= today.Date;

        public static bool InTomorrow(TaskModel task, DateTime today) => IsOpen(task) && LocalDate(task) == today.Date.AddDays(1);

        /// <summary>
        /// Due in the seven days from today, or overdue.
        /// </summary>
        public static bool InWeek(TaskModel task, DateTime today) => IsOpen(task) && LocalDate(task) < today.Date.AddDays(7);

        /// <summary>
        /// Open tasks, except those of the lists hidden from "All".
        /// </summary>
        public static bool InAll(TaskModel task, ICollection<string> hiddenProjectIds) =>
            IsOpen(task) && !hiddenProjectIds.Contains(task.projectId);

        public static bool InAssignedToMe(TaskModel task, string userId) =>
            IsOpen(task) && !string.IsNullOrEmpty(userId) && task.assignee == userId;

        public static bool InCompleted(TaskModel task) => task.deleted == 0 && task.status != 0;

        public static bool InTrash(TaskModel task) => task.deleted != 0;
    }
}
