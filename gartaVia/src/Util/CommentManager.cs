using System;
using System.Threading.Tasks;
using gartaVia.Dal;
using gartaVia.Models;

namespace gartaVia.Util
{
    /// <summary>
    /// Keeps a task's comments: a new one is stored and sent to the server; the server's are
    /// merged into the stored ones, and OnRemoteCommentMerged then tells the detail to show them.
    /// </summary>
    public class CommentManager
    {
        public static CommentManager Instance { get; } = new CommentManager();

        public event EventHandler OnRemoteCommentMerged;

        public async Task AddComment(CommentModel comment)
        {
            await CommentDao.SaveComment(comment);
            await Communicator.AddComment(comment.projectSid, comment.taskSid, comment);
        }

        public async void MergeRemoteComments(string projectId, string taskId)
        {
            var comments = await Communicator.GetComments(projectId, taskId);
            if (comments == null)
            {
                return;
            }
            foreach (var comment in comments)
            {
                comment.taskSid = taskId;
                comment.projectSid = projectId;
                await CommentDao.SaveComment(comment);
            }
            OnRemoteCommentMerged?.Invoke(this, EventArgs.Empty);
        }
    }
}
