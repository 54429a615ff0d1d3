using gartaVia.Properties;
using static gartaVia.Resource.Constants;
using System;
using gartaVia.Models;

namespace gartaVia.Util
{
    public class ProjectIdentity 
    {
        public string Id { get; set; }

        public string GroupId { get; set; }

        public SortType SortType { get; set; }

        public string FilterId { get; set; }

        public ProjectIdentity(string id)
        {
            Id = id;
        }

        public string GroupOpenStatusId
        {
            get
            {
                // Every filter list shares the Id "_special_id_filter", so open sections are keyed
                // by FilterId to keep each filter's state apart.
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
            // Calendar, completed and trash load no saved order, so SortType stays at the enum's
            // default value.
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
            var result = new ProjectIdentity("_special_id_filter") { FilterId= filterId };
            return result;
        }

        public static ProjectIdentity CreateInboxProject()
        {
            // The inbox Id is per logged-in user; this throws if LoginUserId is not set.
            var result = new ProjectIdentity("inbox" + Settings.Default["LoginUserId"].ToString()) { SortType = LoadSortType("sortTypeOfInbox") };
            return result;
        }

        public static ProjectIdentity CreateGroupAllProject(ProjectGroupModel projectGroup)
        {
            // Throws if the group's sortType is null or not a SortType member name.
            var result = new ProjectIdentity("_special_id_group_all") { GroupId = projectGroup.id, SortType = (SortType)Enum.Parse(typeof(SortType), projectGroup.sortType)};
            return result;
        }

        private static SortType LoadSortType(string index)
        {
            // A missing or empty setting falls back to dueDate; any other value must exactly match
            // a SortType member name, or Enum.Parse throws.
            if (Settings.Default[index] == null || string.IsNullOrEmpty(Settings.Default[index].ToString())) return SortType.dueDate;
            return (SortType)Enum.Parse(typeof(SortType), Settings.Default[index].ToString());
        }

        public string LoadMoreIdentity
        {
            get
            {
                if (SpecialListUtils.IsListAll(Id)) return "_special_id_all";//所有
                // Group-all lists share one Id, so paging is keyed by the group instead.
                if (SpecialListUtils.IsListGroupAll(Id)) return GroupId;//清单组
                return Id; //默认
            }
        }
    }
}
