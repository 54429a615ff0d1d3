using System;

namespace gartaVia.Models
{
    /// <summary>
    /// A file attached to a task. A deleted attachment keeps its row (deleted = 1) until the
    /// deletion has been sent.
    /// </summary>
    [Serializable]
    public class AttachmentModel : BaseModel
    {
        /// <summary>
        /// The values of sync_status, stored as their number in text.
        /// </summary>
        public enum syncStatus
        {
            NEW = 0
        }

        public string id { get; set; }
        public string refId { get; set; }
        /// <summary>
        /// The server id of the task.
        /// </summary>
        public string taskId { get; set; }
        public string fileName { get; set; }
        public string localPath { get; set; }
        public string fileType { get; set; }
        public int size { get; set; }
        public DateTime? createdTime { get; set; }
        public string sync_status { get; set; }
        /// <summary>
        /// 1 while downloading, 2 when downloaded.
        /// </summary>
        public int downloadStatus { get; set; }
        public int deleted { get; set; }
    }
}
