using System;

namespace gartaVia.Util.Provider
{
    /// <summary>
    /// A heading of the task list. Ordinal is the date heading (DuedateSection's numbers) or the
    /// priority its tasks get when one is dropped under it; SectionDate the day a task dropped
    /// under a date heading moves to; SectionId the list and SectionUserId the assignee of a list
    /// or assignee heading. Count is the number of tasks under it.
    /// </summary>
    public class Section
    {
        /// <summary>
        /// The name of the single heading of the custom and title orders, which shows no header.
        /// </summary>
        public const string Empty = "empty";

        private static Section _completed;

        public Section(string name, int ordinal) : this(name, ordinal, default(DateTime), "", "")
        {
        }

        public Section(string name, int ordinal, DateTime sectionDate, string sectionId, string sectionUserId)
        {
            Name = name;
            Ordinal = ordinal;
            SectionDate = sectionDate;
            SectionId = sectionId;
            SectionUserId = sectionUserId;
        }

        public string Name { get; }

        public int Ordinal { get; }

        public DateTime SectionDate { get; }

        public string SectionId { get; }

        public string SectionUserId { get; }

        public int Count { get; set; }

        /// <summary>
        /// The heading of the completed tasks, last in every list.
        /// </summary>
        public static Section Completed => _completed ??= new Section(Utils.GetString("Public_Completed_b"), -1);
    }
}
