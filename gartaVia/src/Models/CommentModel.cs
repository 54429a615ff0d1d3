using System;

namespace gartaVia.Models
{
    /// <summary>
    /// A comment on a task; replyCommentId names the comment it answers.
    /// </summary>
    [Serializable]
    public class CommentModel : BaseModel
    {
        public string id { get; set; }
        public string taskSid { get; set; }
        public string projectSid { get; set; }
        public string title { get; set; }
        public string userName { get; set; }
        public string avatarUrl { get; set; }
        public bool isMySelf { get; set; }
        public string replyCommentId { get; set; }
        public DateTime? createdTime { get; set; }
        public int status { get; set; }
        public int deleted { get; set; }
    }
}
