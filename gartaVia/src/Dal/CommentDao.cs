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

        /// <summary>
        /// Updates the row with the comment's id, or inserts the comment when there is none.
        /// </summary>
        public static async Task<int> SaveComment(CommentModel comment)
        {
            var stored = await App.Connection.Table<CommentModel>().Where(c => c.id == comment.id).FirstOrDefaultAsync();
            if (stored != null)
            {
                comment._Id = stored._Id;
            }
            return await UpdateOrInsertModelListDbAsync(comment);
        }
    }
}
