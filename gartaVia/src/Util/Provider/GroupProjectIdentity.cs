using System;
using gartaVia.Models;
using static gartaVia.Resource.Constants;

namespace gartaVia.Util.Provider
{
    /// <summary>
    /// All the lists of a folder as one list.
    /// </summary>
    public class GroupProjectIdentity : ProjectIdentity
    {
        public GroupProjectIdentity(ProjectGroupModel projectGroup) : base("_special_id_group_all")
        {
            GroupId = projectGroup.id;
            if (Enum.TryParse(projectGroup.sortType, out SortType sortType))
            {
                SortType = sortType;
            }
        }
    }
}
