using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using EventBus;
using gartaVia.Dal;
using gartaVia.Event;
using gartaVia.Models;
using gartaVia.Resource;
using gartaVia.Util;
using gartaVia.ViewModels;

namespace gartaVia.Views
{
    /// <summary>
    /// What the rows of this menu (Views/Project) ask of it. It changes the stored lists, folders and
    /// tags, and the lists menu of the main window (ProjectMenuPage) reloads on UpdateMenuEvent.
    /// </summary>
    public partial class ProjectMenuControl : SaveAddCallback
    {
        private readonly SimpleEventBus _eventBus = SimpleEventBus.GetDefaultEventBus();

        public event EventHandler<ProjectIdentity> ProjectSelected;

        public event EventHandler<TabType> TabChanged;

        public void OnProjectClick(ProjectItemViewModel model)
        {
            var identity = model?.GetIdentity();
            if (identity == null)
            {
                return;
            }
            SelectedProject = identity;
            ProjectSelected?.Invoke(this, identity);
        }

        public void SwitchTab(TabType type)
        {
            TabChanged?.Invoke(this, type);
        }

        public void OnOpenGroupClick(ProjectItemViewModel group)
        {
            ShowChildren(group, group is ProjectGroupViewModel folder ? folder.Open : group is TagProjectViewModel tag && tag.Open);
        }

        public void OnSectionClick(TeamGroupViewModel team)
        {
            ShowChildren(team, team.Open);
        }

        private void ShowChildren(ProjectItemViewModel parent, bool open)
        {
            var items = ProjectItems;
            foreach (var child in parent.Children)
            {
                items.Remove(child);
            }
            if (open)
            {
                var index = items.IndexOf(parent);
                foreach (var child in parent.Children)
                {
                    items.Insert(++index, child);
                }
            }
        }

        public void OnAddProjectClick(string groupId, string teamId)
        {
            var dialog = new AddListDialog(new ProjectViewModel { groupId = groupId, TeamId = teamId, InAll = true })
            {
                Owner = Window.GetWindow(this)
            };
            dialog.setSaveAddCallback(this);
            dialog.ShowDialog();
        }

        public async Task<bool> onListChange(ProjectViewModel projectViewModel)
        {
            if (!await projectViewModel.SaveAsync())
            {
                return false;
            }
            MenuChanged();
            return true;
        }

        public void OnRenameGroup(ProjectGroupModel group)
        {
            new AddFolderDialog(group.id, false) { Owner = Window.GetWindow(this) }.ShowDialog();
        }

        /// <summary>
        /// Its lists leave the folder, which is deleted.
        /// </summary>
        public async void OnDeleteProjectGroup(ProjectGroupModel group)
        {
            if (new CustomerDialog(Utils.GetString("Left_Menu_Project_Delete_Group_Title"),
                    string.Format(Utils.GetString("Left_Menu_Project_Delete_Group_Message"), group.name), MessageBoxButton.OKCancel)
                { Owner = Window.GetWindow(this) }.ShowDialog() != true)
            {
                return;
            }
            var projects = await ProjectDao.QueryProjectListDbByGroupIdAsync(group.id);
            foreach (var project in projects)
            {
                project.groupId = "NONE";
                project.sync_status = Constants.SyncStatus.SYNC_UPDATE.ToString();
                await ProjectDao.UpdateOrInsertProjectListDbAsync(project);
            }
            await ProjectGroupDao.DeleteProjectGroupListDBByidAsync(group.id);
            MenuChanged();
            await Communicator.DeleteProjectGroup(group.id);
        }

        public async void EditTag(TagModel tag, bool canEdit)
        {
            if (!canEdit)
            {
                Utils.Toast(Utils.GetString("NoNetwork"));
                return;
            }
            var name = AskTagName(Utils.GetString("Left_Menu_Project_Edit"), tag.name);
            if (string.IsNullOrEmpty(name) || name == tag.name)
            {
                return;
            }
            var oldName = tag.name;
            tag.name = name;
            await TagDao.UpdateTag(tag, oldName);
            await ReplaceTagInTasks(oldName, name);
            MenuChanged();
        }

        public async void DeleteTag(TagModel tag)
        {
            if (new CustomerDialog(Utils.GetString("Left_Menu_Project_Delete"), tag.GetDisplayName(), MessageBoxButton.OKCancel)
                { Owner = Window.GetWindow(this) }.ShowDialog() != true)
            {
                return;
            }
            await App.Connection.DeleteAsync(tag);
            await ReplaceTagInTasks(tag.name, null);
            MenuChanged();
        }

        /// <summary>
        /// The tag's tasks take the tag named, and the tag goes.
        /// </summary>
        public async void MergeTag(TagModel tag)
        {
            var name = AskTagName(Utils.GetString("MergeTags"), string.Empty);
            if (string.IsNullOrEmpty(name) || name == tag.name)
            {
                return;
            }
            await TagDao.BatchAddTags(new System.Collections.Generic.List<string> { name });
            await App.Connection.DeleteAsync(tag);
            await ReplaceTagInTasks(tag.name, name);
            MenuChanged();
        }

        /// <summary>
        /// Renames the tag in every task that carries it, or takes it off them when the new name is
        /// null.
        /// </summary>
        private static async Task ReplaceTagInTasks(string oldName, string newName)
        {
            foreach (var task in await TaskDao.GetAllTaskWithoutDeleted())
            {
                var tags = TagSerializer.FromJsonContent(task.tag);
                if (!tags.Remove(oldName))
                {
                    continue;
                }
                if (newName != null && !tags.Contains(newName))
                {
                    tags.Add(newName);
                }
                task.tag = TagSerializer.ToJsonContent(tags);
                await TaskDao.UpdateOrInsertTaskByIdListDbAsync(task);
                await SyncStatusDao.AddSyncStatus(task.id, SyncStatusDao.Modify);
            }
        }

        private string AskTagName(string title, string name)
        {
            var textBox = new TextBox { Text = name, Margin = new Thickness(16, 16, 16, 8) };
            var ok = new Button { Content = Utils.GetString("OK"), IsDefault = true, MinWidth = 80, Margin = new Thickness(16, 0, 16, 16), HorizontalAlignment = HorizontalAlignment.Right };
            var panel = new StackPanel();
            panel.Children.Add(textBox);
            panel.Children.Add(ok);
            var window = new Window
            {
                Title = title, Content = panel, Width = 300, SizeToContent = SizeToContent.Height,
                ResizeMode = ResizeMode.NoResize, WindowStartupLocation = WindowStartupLocation.CenterOwner,
                Owner = Window.GetWindow(this)
            };
            ok.Click += (sender, e) => window.DialogResult = true;
            textBox.Loaded += (sender, e) => textBox.Focus();
            return window.ShowDialog() == true ? textBox.Text.Trim().TrimStart('#', '＃') : null;
        }

        private void MenuChanged()
        {
            _eventBus.Post(new UpdateMenuEvent(), TimeSpan.Zero);
            _eventBus.Post(new SyncEvent(), TimeSpan.Zero);
        }
    }
}
