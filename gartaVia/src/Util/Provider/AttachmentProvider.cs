using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using gartaVia.Models;
using gartaVia.ViewModels;
using static gartaVia.Resource.Constants;

namespace gartaVia.Util.Provider
{
    /// <summary>
    /// The attachments of one task as the detail lists them, oldest first, deleted ones left out.
    /// </summary>
    public class AttachmentProvider
    {
        private static readonly Dictionary<string, AttachmentKind> Kinds = new Dictionary<string, AttachmentKind>
        {
            { ".jpg", AttachmentKind.IMAGE }, { ".jpeg", AttachmentKind.IMAGE }, { ".png", AttachmentKind.IMAGE },
            { ".gif", AttachmentKind.IMAGE }, { ".bmp", AttachmentKind.IMAGE }, { ".webp", AttachmentKind.IMAGE },
            { ".mp3", AttachmentKind.AUDIO }, { ".wav", AttachmentKind.AUDIO }, { ".m4a", AttachmentKind.AUDIO },
            { ".amr", AttachmentKind.AUDIO }, { ".mp4", AttachmentKind.VIDEO }, { ".mov", AttachmentKind.VIDEO },
            { ".avi", AttachmentKind.VIDEO }, { ".wmv", AttachmentKind.VIDEO }, { ".pdf", AttachmentKind.PDF },
            { ".doc", AttachmentKind.DOC }, { ".docx", AttachmentKind.DOC }, { ".xls", AttachmentKind.XLS },
            { ".xlsx", AttachmentKind.XLS }, { ".ppt", AttachmentKind.PPT }, { ".pptx", AttachmentKind.PPT },
            { ".zip", AttachmentKind.ZIP }, { ".rar", AttachmentKind.ZIP }, { ".7z", AttachmentKind.ZIP },
            { ".txt", AttachmentKind.TEXT }, { ".md", AttachmentKind.TEXT }, { ".csv", AttachmentKind.TEXT }
        };

        private readonly List<AttachmentModel> _attachments = new List<AttachmentModel>();

        public AttachmentProvider()
        {
        }

        public AttachmentProvider(TaskModel task, IEnumerable<AttachmentModel> attachments)
            : this(task.id, task.projectId, attachments)
        {
        }

        public AttachmentProvider(string taskId, string projectId, IEnumerable<AttachmentModel> attachments)
        {
            TaskId = taskId;
            ProjectId = projectId;
            _attachments.AddRange(attachments.Where(attachment => attachment.deleted == 0));
        }

        public string TaskId { get; }

        public string ProjectId { get; }

        public ObservableCollection<AttachmentViewModel> DisplayAttachmentList { get; } = new ObservableCollection<AttachmentViewModel>();

        public ObservableCollection<AttachmentViewModel> displayAttachmentList => DisplayAttachmentList;

        /// <summary>
        /// Fills the display list, oldest attachment first.
        /// </summary>
        public void Sort()
        {
            DisplayAttachmentList.Clear();
            foreach (var attachment in _attachments.OrderBy(attachment => attachment.createdTime ?? System.DateTime.MinValue))
            {
                DisplayAttachmentList.Add(new AttachmentViewModel(attachment));
            }
        }

        /// <summary>
        /// The kind of a file by its extension, case aside; OTHER for a file that cannot be attached.
        /// </summary>
        public static AttachmentKind GetFileType(string fileName)
        {
            return Kinds.TryGetValue(Path.GetExtension(fileName ?? string.Empty).ToLowerInvariant(), out var kind)
                ? kind
                : AttachmentKind.OTHER;
        }
    }
}
