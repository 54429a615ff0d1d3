using System.IO;
using gartaVia.Models;

namespace gartaVia.ViewModels
{
    /// <summary>
    /// An attachment as the detail lists it. The buttons show by state: download while the file is
    /// not on this computer, upload while it has not reached the server, save for a local image.
    /// </summary>
    public class AttachmentViewModel : BaseViewModel
    {
        private string _localPath;
        private string _downloadVisibility;
        private string _uploadVisibility;
        private string _saveVisibility;
        private string _progressBarVisibility = "Collapsed";
        private int _downloadProgressPercentage;

        public AttachmentViewModel(AttachmentModel model)
        {
            id = model.id;
            FileName = model.fileName;
            FileType = model.fileType;
            CreatedTime = model.createdTime;
            _localPath = model.localPath;
            var isLocal = !string.IsNullOrEmpty(model.localPath) && File.Exists(model.localPath);
            var isUploaded = model.sync_status != ((int)AttachmentModel.syncStatus.NEW).ToString();
            _downloadVisibility = isLocal ? "Collapsed" : "Visible";
            _uploadVisibility = isLocal && !isUploaded ? "Visible" : "Collapsed";
            _saveVisibility = isLocal && FileType == "IMAGE" ? "Visible" : "Collapsed";
        }

        public string id { get; }

        public string FileName { get; }

        public string FileType { get; }

        public System.DateTime? CreatedTime { get; }

        public string LocalPath
        {
            get { return _localPath; }
            set { _localPath = value; OnPropertyChanged(); }
        }

        public string DownloadVisibility
        {
            get { return _downloadVisibility; }
            set { _downloadVisibility = value; OnPropertyChanged(); }
        }

        public string UploadVisibility
        {
            get { return _uploadVisibility; }
            set { _uploadVisibility = value; OnPropertyChanged(); }
        }

        public string SaveVisibility
        {
            get { return _saveVisibility; }
            set { _saveVisibility = value; OnPropertyChanged(); }
        }

        public string ProgressBarVisibility
        {
            get { return _progressBarVisibility; }
            set { _progressBarVisibility = value; OnPropertyChanged(); }
        }

        public int DownloadProgressPercentage
        {
            get { return _downloadProgressPercentage; }
            set { _downloadProgressPercentage = value; OnPropertyChanged(); }
        }
    }
}
