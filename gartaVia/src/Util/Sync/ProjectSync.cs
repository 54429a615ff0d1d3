using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GaldeTo.Lang;
using gartaVia.Dal;
using gartaVia.Models;
using gartaVia.Resource;

namespace gartaVia.Util.Sync
{
    /// <summary>
    /// The lists' part of a sync (folders have no call of their own on the server): the lists marked
    /// SYNC_NEW or SYNC_UPDATE are sent through Communicator.UpdatePutProject and marked SYNC_DONE;
    /// the lists of a batch check's answer are stored.
    /// </summary>
    public static class ProjectSync
    {
        public static async Task Push()
        {
            foreach (var project in await ProjectDao.GetNeedPostProjects())
            {
                if (!await Communicator.UpdatePutProject(project))
                {
                    UtilLog.Warn("Sync: the server did not take list " + project.id);
                    continue;
                }
                project.sync_status = Constants.SyncStatus.SYNC_DONE.ToString();
                await ProjectDao.UpdateOrInsertProjectListDbAsync(project);
            }
        }

        /// <summary>
        /// Stores the server's lists, as sent, except those whose etag is the stored one or that
        /// have a change not yet sent; gives the lists stored.
        /// </summary>
        public static async Task<List<ProjectModel>> Pull(IEnumerable<ProjectModel> remote)
        {
            var stored = new List<ProjectModel>();
            var pending = (await ProjectDao.GetNeedPostProjects()).Select(p => p.id).ToList();
            foreach (var project in (remote ?? new List<ProjectModel>()).Where(p => !string.IsNullOrEmpty(p?.id) && !pending.Contains(p.id)))
            {
                if ((await ProjectDao.QueryProjectListDbByIdAsync(project.id))?.etag == project.etag)
                {
                    continue;
                }
                project.sync_status = Constants.SyncStatus.SYNC_DONE.ToString();
                await ProjectDao.UpdateOrInsertProjectListDbAsync(project);
                stored.Add(project);
            }
            return stored;
        }
    }
}
