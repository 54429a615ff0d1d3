using System;
using System.ComponentModel;
using System.Net;
using gartaVia.Views;

namespace gartaVia.Util
{
    /// <summary>
    /// Fetches an attachment's file from the server into a chosen path. The request carries the
    /// attachment's id in its "attachmentId" header, which the detail's progress and completion
    /// handlers read.
    /// </summary>
    public class AttachmentDownloadUtils
    {
        /// <summary>
        /// Handlers of every download's progress and end besides those of TaskDetailPage: the other
        /// form of the detail, RightDetailPage, adds its own.
        /// </summary>
        public static event DownloadProgressChangedEventHandler ProgressChanged;

        public static event AsyncCompletedEventHandler Completed;

        private readonly string _projectId;
        private readonly string _taskId;
        private readonly string _attachmentId;
        private readonly string _refId;

        public AttachmentDownloadUtils(string projectId, string taskId, string attachmentId)
        {
            _projectId = projectId;
            _taskId = taskId;
            _attachmentId = attachmentId;
        }

        /// <summary>
        /// A copied attachment shares the file of the one it was copied from, its
        /// <paramref name="refId"/>; an empty refId fetches the attachment's own file.
        /// </summary>
        public AttachmentDownloadUtils(string projectId, string taskId, string attachmentId, string refId)
            : this(projectId, taskId, attachmentId)
        {
            _refId = refId;
        }

        public void DownloadFile(string path)
        {
#pragma warning disable SYSLIB0014
            var client = new WebClient();
#pragma warning restore SYSLIB0014
            client.Headers.Add("attachmentId", _attachmentId);
            Communicator.Authorize(client);
            client.DownloadProgressChanged += TaskDetailPage.DownloadProgressChanged;
            client.DownloadProgressChanged += ProgressChanged;
            client.DownloadFileCompleted += TaskDetailPage.Completed;
            client.DownloadFileCompleted += Completed;
            client.DownloadFileAsync(new Uri(Communicator.GetAttachmentUrl(_projectId, _taskId, string.IsNullOrEmpty(_refId) ? _attachmentId : _refId)), path);
        }
    }
}
