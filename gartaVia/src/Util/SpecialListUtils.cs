namespace gartaVia.Util
{
    /// <summary>
    /// Tells the built-in lists apart by the Id of their ProjectIdentity. A tag list's Id is the
    /// tag itself, written with its leading "#".
    /// </summary>
    public static class SpecialListUtils
    {
        public static bool IsListAll(string id) => id == "_special_id_all";

        public static bool IsListGroupAll(string id) => IsGroupAllProject(id);

        public static bool IsGroupAllProject(string id) => id == "_special_id_group_all";

        public static bool IsTodayProject(string id) => id == "_special_id_today";

        public static bool IsTomorrowProject(string id) => id == "_special_id_tomorrow";

        public static bool IsWeekProject(string id) => id == "_special_id_week";

        public static bool IsAssignToMeProject(string id) => id == "_special_id_assigned";

        public static bool IsCompleteProject(string id) => id == "_special_id_completed";

        public static bool IsCalendarProject(string id) => id == "_special_id_calendar";

        public static bool IsFilterProject(string id) => id == "_special_id_filter";

        public static bool IsTagProject(string id) => id != null && id.StartsWith("#");

        /// <summary>
        /// The smart lists of the menu, each with one fixed Id: all, today, tomorrow, next 7 days,
        /// assigned to me, completed, trash and calendar.
        /// </summary>
        public static bool IsDefaultSmartList(string id)
        {
            return IsListAll(id) || IsTodayProject(id) || IsTomorrowProject(id) || IsWeekProject(id)
                   || IsAssignToMeProject(id) || IsCompleteProject(id) || id == "_special_id_trash"
                   || IsCalendarProject(id);
        }
    }
}
