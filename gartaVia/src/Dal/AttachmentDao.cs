using System.Collections.ObjectModel;
using System.Threading.Tasks;
using gartaVia.Models;

namespace gartaVia.Dal
{
    /// <summary>
    /// Attachments of tasks. A deleted attachment keeps its row with deleted = 1 so that the sync
    /// can send the deletion; it is no longer listed with its task.
    /// </summary>
    public class AttachmentDao : BaseDao<AttachmentModel>
    {
        public static async Task<ObservableCollection<AttachmentModel>> GetTaskAttachments(string taskId)
        {
            return new ObservableCollection<AttachmentModel>(await App.Connection.Table<AttachmentModel>()
                .Where(a => a.taskId == taskId && a.deleted == 0).OrderBy(a => a.createdTime).ToListAsync());
        }

        public static async Task<AttachmentModel> GetAttachmentById(string id)
        {
            return await App.Connection.Table<AttachmentModel>().Where(a => a.id == id).FirstOrDefaultAsync();
        }

        public static async Task<int> InsertAttachment(AttachmentModel attachment)
        {
            return await App.Connection.InsertAsync(attachment);
        }

        public static async Task<int> UpdateAttachment(AttachmentModel attachment)
        {
            return await App.Connection.UpdateAsync(attachment);
        }

        public static async Task<int> FakeDeleteAttachment(string id)
        {
            return await App.Connection.ExecuteAsync("update AttachmentModel set deleted = 1 where id = ?", id);
        }
    }
}
