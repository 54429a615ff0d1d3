using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using gartaVia.Dal;
using gartaVia.Models;

namespace gartaVia.Cache
{
    /// <summary>
    /// The lists and tags as stored now, for callers that cannot wait. Each call reads the
    /// database on a pool thread, so that the UI thread never waits on itself.
    /// </summary>
    public static class CacheManager
    {
        /// <summary>
        /// Every stored list, the inbox and closed lists included.
        /// </summary>
        public static List<ProjectModel> GetProjects()
        {
            return Task.Run(() => ProjectDao.GetProjectListWithInboxDbAsync()).GetAwaiter().GetResult().ToList();
        }

        /// <summary>
        /// The tags, in name order.
        /// </summary>
        public static List<TagModel> GetTags()
        {
            return Task.Run(() => TagDao.GetAllTags()).GetAwaiter().GetResult();
        }
    }
}
