/*
 * Describes which task list the app is showing: a user's own list, the inbox, a fixed special
 * list, a saved filter, a group, a tag or a search. Each kind is keyed by Id plus the optional
 * field that kind needs. Static factories build each kind, pairing fixed special Ids with a sort
 * order read from application settings. GetDisplayTitle turns the identity into a menu name by
 * trying the tag, the search key, the fixed Ids, the inbox and finally a database lookup.
 * GroupOpenStatusId and LoadMoreIdentity derive other keys from the same fields.
 */
using gartaVia.Properties;
using static gartaVia.Resource.Constants;
using System;
using gartaVia.Models;
using gartaVia.Util.Provider;
using gartaVia.Views.Search;

namespace gartaVia.Util
{
    public class ProjectIdentity 
    {
        /// <summary>
        /// For special lists this is one of the fixed "_special_id_…" strings; for the inbox it is
        /// "inbox" followed by the signed-in user's id.
        /// </summary>
        public virtual string Id { get; set; }

        /// <summary>
        /// False for a closed list: its tasks are shown but not changed.
        /// </summary>
        public virtual bool CanEdit { get; set; } = true;

        /// <summary>
        /// A list of the user's own (not a smart list, tag, filter or search).
        /// </summary>
        public bool IsNormal { get; set; }

        /// <summary>
        /// The tag of a tag list, with its leading "#", as App.TagList holds it.
        /// </summary>
        public string Tag { get; set; }

        /// <summary>
        /// Set here only by CreateSearchProject; when non-empty it takes precedence over Id in
        /// GetDisplayTitle.
        /// </summary>
        public string SearchKey { get; set; }

        public SearchFilterViewModel SearchFilter { get; set; }

        /// <summary>
        /// Set by CreateGroupAllProject; GetDisplayTitle uses it to look up the group name, and
        /// LoadMoreIdentity returns it for group-all lists.
        /// </summary>
        public string GroupId { get; set; }

        /// <summary>
        /// Stays at the enum's default unless a factory sets it; the calendar, completed, trash and
        /// filter factories leave it unset.
        /// </summary>
        public SortType SortType { get; set; }

        public string FilterId { get; set; }

        public ProjectIdentity(string id)
        {
            Id = id;
        }

        /// <summary>
        /// Leaves Id null so a subclass can set its members itself.
        /// </summary>
        protected ProjectIdentity()
        {
        }

        /// <summary>
        /// A copy of the given list's identity, of the same kind; subclasses with fixed members
        /// return a new one of their own.
        /// </summary>
        public virtual ProjectIdentity Copy(ProjectIdentity project)
        {
            // Clones the argument rather than this, keeping its runtime type; the copy is shallow,
            // so SearchFilter is shared with the original.
            return (ProjectIdentity)project.MemberwiseClone();
        }

        public virtual bool CanAddTask()
        {
            // For example, the trash Id fails here even when CanEdit is true, and a closed list
            // fails whatever its Id is.
            return CanEdit && !SpecialListUtils.IsCompleteProject(Id) && Id != "_special_id_trash";
        }

        /// <summary>
        /// The name the list shows under in the menu.
        /// </summary>
        public virtual string GetDisplayTitle()
        {
            // Drops the first character, the "#": "#work" shows as "work", and a tag of just "#"
            // shows as "".
            if (!string.IsNullOrEmpty(Tag)) return Tag.Substring(1);
            if (!string.IsNullOrEmpty(SearchKey)) return SearchKey;
            switch (Id)
            {
                case "_special_id_all": return Text("Left_Menu_Project_All");
                case "_special_id_today": return Text("Public_Today");
                case "_special_id_tomorrow": return Text("Public_Tomorrow");
                case "_special_id_week": return Text("Left_Menu_Project_7day");
                case "_special_id_assigned": return Text("Left_Menu_Project_Assigned");
                case "_special_id_completed": return Text("Public_Completed");
                case "_special_id_trash": return Text("Left_Menu_Project_Trash");
                case "_special_id_calendar": return Text("Calendar");
            }
            // An inbox identity built for a different user does not match here and falls through
            // to the database lookup.
            if (Id == "inbox" + Settings.Default.LoginUserId) return Text("Left_Menu_Project_Inbox");
            // The lookup tries FilterId first, then GroupId, then Id. Result blocks the calling
            // thread until the query finishes, and a missing row yields null.
            var name = !string.IsNullOrEmpty(FilterId) ? App.Connection.Table<FilterModel>().Where(f => f.id == FilterId).FirstOrDefaultAsync().Result?.name
                : !string.IsNullOrEmpty(GroupId) ? App.Connection.Table<ProjectGroupModel>().Where(g => g.id == GroupId).FirstOrDefaultAsync().Result?.name
                : App.Connection.Table<ProjectModel>().Where(p => p.id == Id).FirstOrDefaultAsync().Result?.name;
            return name ?? string.Empty;
        }

        private static string Text(string key)
        {
            // A missing resource, or one that is not a string, shows the key itself.
            return System.Windows.Application.Current.TryFindResource(key) as string ?? key;
        }

        public string GroupOpenStatusId
        {
            get
            {
                // Filter lists all share the Id "_special_id_filter", so each one is told apart by
                // its FilterId.
                if (string.IsNullOrEmpty(FilterId)) return Id;
                return FilterId;
            }
        }

        public static ProjectIdentity CreateTodayProject()
        {
            var result = new ProjectIdentity("_special_id_today") { SortType = LoadSortType("sortTypeOfToday") };
            return result;
        }

        public static ProjectIdentity CreateAllProject()
        {
            var result = new ProjectIdentity("_special_id_all") { SortType = LoadSortType("sortTypeOfAllProject") };
            return result;
        }

        public static ProjectIdentity CreateTomorrowProject()
        {
            var result = new ProjectIdentity("_special_id_tomorrow") { SortType = LoadSortType("sortTypeOfTomorrow") };
            return result;
        }

        public static ProjectIdentity CreateWeekProject()
        {
            var result = new ProjectIdentity("_special_id_week") { SortType = LoadSortType("sortTypeOfWeek") };
            return result;
        }

        public static ProjectIdentity CreateAssignProject()
        {
            var result = new ProjectIdentity("_special_id_assigned") { SortType = LoadSortType("sortTypeOfAssignMe") };
            return result;
        }

        public static ProjectIdentity CreateCalendarProject()
        {
            var result = new ProjectIdentity("_special_id_calendar");
            return result;
        }

        public static ProjectIdentity CreateCompleteProject()
        {
            var result = new ProjectIdentity("_special_id_completed");
            return result;
        }

        public static ProjectIdentity CreateTrashProject()
        {
            var result = new ProjectIdentity("_special_id_trash");
            return result;
        }

        public static ProjectIdentity CreateFilterProject(string filterId)
        {
            // FilterId is what distinguishes one filter identity from another.
            var result = new ProjectIdentity("_special_id_filter") { FilterId= filterId };
            return result;
        }

        /// <summary>
        /// The list of the tasks that carry a tag; a tag given without its "#" gets one.
        /// </summary>
        public static ProjectIdentity CreateTagProject(string tag)
        {
            return new TagProjectIdentity(tag);
        }

        public static ProjectIdentity CreateSearchProject(string key, SearchFilterViewModel filter)
        {
            // Search results are always sorted by due date; no setting is read.
            var result = new ProjectIdentity("_special_id_search") { SearchKey = key, SearchFilter = filter, SortType = SortType.dueDate };
            return result;
        }

        public static ProjectIdentity CreateInboxProject()
        {
            // The inbox Id is per logged-in user (LoginUserId, "" while nobody is signed in).
            var result = new ProjectIdentity("inbox" + Settings.Default["LoginUserId"].ToString()) { SortType = LoadSortType("sortTypeOfInbox") };
            return result;
        }

        public static ProjectIdentity CreateGroupAllProject(ProjectGroupModel projectGroup)
        {
            // Enum.Parse is case-sensitive and throws if sortType is null or is not a SortType
            // name.
            var result = new ProjectIdentity("_special_id_group_all") { GroupId = projectGroup.id, SortType = (SortType)Enum.Parse(typeof(SortType), projectGroup.sortType)};
            return result;
        }

        private static SortType LoadSortType(string index)
        {
            // A setting that is missing or empty falls back to dueDate.
            if (Settings.Default[index] == null || string.IsNullOrEmpty(Settings.Default[index].ToString())) return SortType.dueDate;
            // A stored name that is not a SortType member makes Enum.Parse throw
            // ArgumentException.
            return (SortType)Enum.Parse(typeof(SortType), Settings.Default[index].ToString());
        }

        public string LoadMoreIdentity
        {
            get
            {
                // Every Id accepted by IsListAll maps to "_special_id_all", group-all lists map to
                // their GroupId, and all other lists use their own Id.
                if (SpecialListUtils.IsListAll(Id)) return "_special_id_all";//所有
                if (SpecialListUtils.IsListGroupAll(Id)) return GroupId;//清单组
                return Id; //默认
            }
        }
    }
}
