using System.Collections.Generic;
using System.Windows;
using gartaVia.Dal;
using gartaVia.Models;
using gartaVia.Util;

namespace gartaVia.Views
{
    /// <summary>
    /// The people a list is shared with.
    /// </summary>
    public partial class ShareProjectDialog : Window
    {
        private readonly string _projectId;

        public ShareProjectDialog(string projectId)
        {
            InitializeComponent();
            _projectId = projectId;
            Loaded += OnLoaded;
        }

        private async void OnLoaded(object sender, RoutedEventArgs e)
        {
            var project = await ProjectDao.QueryProjectListDbByIdAsync(_projectId);
            ProjectNameText.Text = project?.name;
            var members = await Utils.GetShareUserList(_projectId);
            MemberList.ItemsSource = members;
        }
    }
}
