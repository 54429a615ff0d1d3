using System.Collections.Generic;
using System.Threading.Tasks;
using gartaVia.Models;

namespace gartaVia.Dal
{
    public class CommentDao : BaseDao<CommentModel>
    {
        /// <summary>
        /// The comments of the task not deleted, oldest first.
        /// </summary>
        public static async Task<List<CommentModel>> GetCommentsByTaskSid(string taskSid)
        {
            return await App.Connection.Table<CommentModel>().Where(c => c.taskSid == taskSid && c.deleted == 0)
                .OrderBy(c => c.createdTime).ToListAsync();
        }
    }
}
