using System;
using System.Windows;
using System.Windows.Input;
using EventBus;
using gartaVia.Dal;
using gartaVia.Event;
using gartaVia.Models;
using gartaVia.Properties;
using gartaVia.Resource;
using gartaVia.Util;

namespace gartaVia.Views
{
    /// <summary>
    /// Names a folder of lists: an existing one, or a new one under the given id. The lists menu
    /// reloads once it is saved.
    /// </summary>
    public partial class AddFolderDialog : Window
    {
        private readonly string _groupId;
        private readonly bool _isNew;
        private ProjectGroupModel _group;

        public AddFolderDialog(string groupId, bool isNew)
        {
            InitializeComponent();
            _groupId = groupId;
            _isNew = isNew;
            Loaded += OnLoaded;
        }

        private async void OnLoaded(object sender, RoutedEventArgs e)
        {
            _group = _isNew ? null : await ProjectGroupDao.GetProjectGroupListDBByidAsync(_groupId);
            NameTextBox.Text = _group?.name ?? Utils.GetString("NewFolder");
            NameTextBox.SelectAll();
            NameTextBox.Focus();
        }

        private void OnNameKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                OnSaveClick(sender, e);
            }
        }

        private async void OnSaveClick(object sender, RoutedEventArgs e)
        {
            var name = NameTextBox.Text.Trim();
            if (string.IsNullOrEmpty(name))
            {
                return;
            }
            if (_group == null)
            {
                var sortOrder = await ProjectGroupDao.GetMinProjectGroupSortOrder();
                _group = new ProjectGroupModel
                {
                    id = _groupId,
                    open = true,
                    userId = int.Parse(Settings.Default.LoginUserId),
                    sortOrder = Math.Min(sortOrder, await ProjectDao.GetMinProjectSortOrder()) - 5000L,
                    sortType = Constants.SortType.project.ToString(),
                    sync_status = Constants.SyncStatus.SYNC_NEW.ToString()
                };
                _group.name = name;
                await ProjectGroupDao.UpdateOrInsertProjectGroupByIdListDbAsync(_group, false);
            }
            else
            {
                _group.name = name;
                if (_group.sync_status != Constants.SyncStatus.SYNC_NEW.ToString())
                {
                    _group.sync_status = Constants.SyncStatus.SYNC_UPDATE.ToString();
                }
                await ProjectGroupDao.UpdateProjectGroup(_group);
            }
            var eventBus = SimpleEventBus.GetDefaultEventBus();
            eventBus.Post(new UpdateMenuEvent(), TimeSpan.Zero);
            eventBus.Post(new SyncEvent(), TimeSpan.Zero);
            Close();
        }
    }
}
