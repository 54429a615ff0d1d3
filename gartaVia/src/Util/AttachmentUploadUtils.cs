using System;
using System.ComponentModel;
using System.Net;
using gartaVia.Dal;
using gartaVia.Models;
using gartaVia.Resource;
using gartaVia.Views;

namespace gartaVia.Util
{
    /// <summary>
    /// Sends an attachment's file to the server. The request carries the attachment's id in its
    /// "attachmentId" header, which the detail's progress and completion handlers read; once the
    /// server has the file, the attachment is stored as sent.
    /// </summary>
    public class AttachmentUploadUtils
    {
        /// <summary>
        /// Handlers of every upload's progress and end besides those of TaskDetailPage: the other
        /// form of the detail, RightDetailPage, adds its own.
        /// </summary>
        public static event UploadProgressChangedEventHandler ProgressChanged;

        public static event AsyncCompletedEventHandler Completed;

        private readonly string _projectId;
        private readonly string _taskId;
        private readonly AttachmentModel _attachment;

        public AttachmentUploadUtils(string projectId, string taskId, AttachmentModel attachment)
        {
            _projectId = projectId;
            _taskId = taskId;
            _attachment = attachment;
        }

        public void UpFile()
        {
#pragma warning disable SYSLIB0014
            var client = new WebClient();
#pragma warning restore SYSLIB0014
            client.Headers.Add("attachmentId", _attachment.id);
            Communicator.Authorize(client);
            client.UploadProgressChanged += TaskDetailPage.UploadProgressChanged;
            client.UploadProgressChanged += ProgressChanged;
            client.UploadFileCompleted += OnCompleted;
            client.UploadFileAsync(new Uri(Communicator.GetAttachmentUrl(_projectId, _taskId, _attachment.id)), "POST", _attachment.localPath);
        }

        private async void OnCompleted(object sender, UploadFileCompletedEventArgs e)
        {
            if (e.Error != null || e.Cancelled)
            {
                return;
            }
            var stored = await AttachmentDao.GetAttachmentById(_attachment.id);
            if (stored != null)
            {
                stored.sync_status = Constants.SyncStatus.SYNC_DONE.ToString();
                await AttachmentDao.UpdateAttachment(stored);
            }
            var args = new AsyncCompletedEventArgs(e.Error, e.Cancelled, e.UserState);
            TaskDetailPage.UploadCompleted(sender, args);
            Completed?.Invoke(sender, args);
        }
    }
}
