using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using gartaVia.Dal;
using gartaVia.Models;
using gartaVia.Util;

namespace gartaVia.Views.Search
{
    /// <summary>
    /// Narrows the search results to one list; the first entry stands for every list.
    /// </summary>
    public partial class SearchFilterControl : UserControl
    {
        private bool _loading;

        public SearchFilterControl()
        {
            InitializeComponent();
        }

        public SearchFilterViewModel ViewModel { get; } = new SearchFilterViewModel();

        public event EventHandler<SearchFilterViewModel> FilterChanged;

        private async void OnLoaded(object sender, RoutedEventArgs e)
        {
            _loading = true;
            var projects = (await ProjectDao.GetProjectListDbWithoutClosedAsyncWithInbox()).ToList();
            projects.Insert(0, new ProjectModel { name = Utils.GetString("AllList") });
            foreach (var inbox in projects.Where(p => p.Isinbox))
            {
                inbox.name = Utils.GetString("Inbox");
            }
            ProjectComboBox.ItemsSource = projects;
            ProjectComboBox.SelectedItem = projects.FirstOrDefault(p => p.id == ViewModel.ProjectId) ?? projects[0];
            _loading = false;
        }

        private void OnProjectChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_loading) return;
            ViewModel.ProjectId = (ProjectComboBox.SelectedItem as ProjectModel)?.id;
            FilterChanged?.Invoke(this, ViewModel);
        }

        /// <summary>
        /// Back to every list, and no search under way.
        /// </summary>
        public void Reset()
        {
            _loading = true;
            ViewModel.ProjectId = null;
            ViewModel.SearchKey = string.Empty;
            ProjectComboBox.SelectedIndex = ProjectComboBox.Items.Count > 0 ? 0 : -1;
            _loading = false;
        }
    }
}
