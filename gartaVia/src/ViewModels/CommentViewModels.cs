using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using gartaVia.Models;

namespace gartaVia.ViewModels
{
    /// <summary>
    /// One comment as the detail lists it.
    /// </summary>
    public class CommentViewModel : BaseViewModel
    {
        public CommentViewModel(CommentModel model)
        {
            Model = model;
        }

        public CommentModel Model { get; }

        public string Title => Model.title;

        public string UserName => Model.userName;

        public string AvatarUrl => Model.avatarUrl;

        public bool IsMySelf => Model.isMySelf;

        public string CreatedTimeText => Model.createdTime?.ToLocalTime().ToString("g") ?? string.Empty;
    }

    /// <summary>
    /// The comments of the task shown in the detail, oldest first.
    /// </summary>
    public class CommentListViewModel : BaseViewModel
    {
        public CommentListViewModel(List<CommentViewModel> comments, CommentEditViewModel editModel)
        {
            Comments = new ObservableCollection<CommentViewModel>(comments);
            EditModel = editModel;
        }

        public ObservableCollection<CommentViewModel> Comments { get; }

        public CommentEditViewModel EditModel { get; }

        public int Count => Comments.Count;
    }

    /// <summary>
    /// The state of the add-comment box: whether it shows the latest comments above it
    /// (ShowRecentComment) and a separator line (ShowTopLine).
    /// </summary>
    public class CommentEditViewModel : BaseViewModel
    {
        private bool _showRecentComment;
        private bool _showTopLine;
        private List<CommentViewModel> _commentList = new List<CommentViewModel>();

        public CommentListViewModel ListViewModel { get; set; }

        public List<CommentViewModel> CommentList
        {
            get { return _commentList; }
            set { _commentList = value ?? new List<CommentViewModel>(); OnPropertyChanged(); OnPropertyChanged(nameof(CommentCount)); OnPropertyChanged(nameof(RecentComments)); }
        }

        public int CommentCount => _commentList.Count;

        /// <summary>
        /// The last two comments, shown above the box while the list is scrolled away.
        /// </summary>
        public IEnumerable<CommentViewModel> RecentComments =>
            _commentList.GetRange(Math.Max(0, _commentList.Count - 2), Math.Min(2, _commentList.Count));

        public bool ShowRecentComment
        {
            get { return _showRecentComment; }
            set { _showRecentComment = value; OnPropertyChanged(); }
        }

        public bool ShowTopLine
        {
            get { return _showTopLine; }
            set { _showTopLine = value; OnPropertyChanged(); }
        }
    }
}
