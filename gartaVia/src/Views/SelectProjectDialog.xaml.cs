/*
 * Builds a popup menu of the inbox, the ungrouped projects and the projects nested under their
 * groups, colours the entry whose id was passed in, and reports which entry the user clicks. On
 * initialization it loads the projects that are not closed and the project groups, orders them
 * through ProjectMoveListViewModel, and fills ProjectsMenu. Only then does it open the menu and
 * hook its Closed event. Each clickable item stores its project id in Tag, and ProjectItemClick
 * maps that id back to a ProjectModel before raising ProjectSelect.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Media;
using gartaVia.Dal;
using gartaVia.Models;
using gartaVia.Properties;
using gartaVia.Util;
using gartaVia.ViewModels;

namespace gartaVia.Views
{
    public partial class SelectProjectDialog : UserControl
    {
        /// <summary>
        /// Id compared with each item's id to choose the highlight colour; set once in the
        /// constructor and never changed.
        /// </summary>
        private readonly string _selectedProjectId;
        /// <summary>
        /// Fetched on the first load only, then reused; ProjectItemClick also needs it, and while
        /// it is still null a click raises no ProjectSelect.
        /// </summary>
        private ObservableCollection<ProjectModel> _projects;

        /// <summary>
        /// Raised with null event args every time ProjectsMenu closes, including right after an
        /// item is picked.
        /// </summary>
        public event EventHandler MenuClosed;

        /// <summary>
        /// The model passed can be null when a clicked id is neither the inbox nor a project in the
        /// cached list.
        /// </summary>
        public event EventHandler<ProjectModel> ProjectSelect;

        public SelectProjectDialog(string projectId)
        {
            InitializeComponent();

            _selectedProjectId = projectId;
        }

        private async void OnInitialized(object sender, EventArgs e)
        {
            await LoadProjects();

            // The menu opens only after LoadProjects has added its items, so it never appears
            // empty while loading.
            ProjectsMenu.IsOpen = true;

            ProjectsMenu.Closed += (obj, arg) => { MenuClosed?.Invoke(this, null); };
        }

        private async System.Threading.Tasks.Task LoadProjects()
        {
            // Only the project list is cached; the groups are read from storage on every call.
            if (_projects == null)
            {
                _projects = await ProjectDao.GetProjectListDbWithoutClosedAsync();
            }

            var projectGroups = await ProjectGroupDao.GetProjectGroupListDbAsync();
            // The result mixes group entries and ungrouped project entries, and each entry's type
            // picks the branch below.
            var projectOrderList = ProjectMoveListViewModel.GetProjectUseToOrderList(_projects, projectGroups);

            // The inbox is added before the ordered list, so it is always the first item.
            var inboxProject = CreateInboxProject();
            inboxProject.Click += ProjectItemClick;
            ProjectsMenu.Items.Add(inboxProject);

            foreach (var item in projectOrderList)
            {
                if (item.type == ProjectOrderType.Group)
                {
                    var projectGroup = CreateProjectGroup(item);
                    // Every project is checked against every group, so G groups and P projects
                    // cost G×P comparisons; nested items keep the order of _projects.
                    foreach (var project in _projects)
                    {
                        if (project.groupId == item.id)
                        {
                            // Resolves to the instance overload that takes a ProjectModel, which
                            // builds a clickable leaf item, not another group header.
                            var projItem = CreateProjectGroup(project);
                            projItem.Click += ProjectItemClick;
                            projectGroup.Items.Add(projItem);

                            // When the nested project is the selected one, its parent group header
                            // is also coloured so the header shows where the selection is.
                            SetProjectGroupHighlight(project, projItem, projectGroup);
                        }
                    }
                    if (projectGroup.Items.Count != 0)//会有项目分组下没项目的情况，加了IF不会显示分组
                    {
                        ProjectsMenu.Items.Add(projectGroup);
                    }
                }
                else
                {
                    var projectItem = CreateNormalProject(item);
                    projectItem.Click += ProjectItemClick;
                    ProjectsMenu.Items.Add(projectItem);
                }
            }
        }

        /// <summary>
        /// The parameter named group is the project's own item and projectGroup is its parent
        /// header; only the parent's icon is recoloured here, because the leaf icon already got its
        /// fill when it was created.
        /// </summary>
        private void SetProjectGroupHighlight(ProjectModel project, MenuItem group,
                                              MenuItem projectGroup)
        {
            if (project.id == _selectedProjectId)
            {
                group.Foreground = (System.Windows.Media.Brush)Utils.FindColorInResource("color_primary");
                projectGroup.Foreground = (System.Windows.Media.Brush)Utils.FindColorInResource("color_primary");

                var iconPath = projectGroup.Icon as System.Windows.Shapes.Path;

                if (iconPath != null)
                {
                    iconPath.Fill = (System.Windows.Media.Brush)Utils.FindColorInResource("color_primary");
                }
            }
        }

        #region 项目菜单项生成

        /// <summary>
        /// 生成项目菜单项
        /// </summary>
        private MenuItem CreateNormalProject(ProjectMoveListViewModel item)
        {
            // A userCount above 1 picks the shared-list icon, so 2 users gives the shared icon and
            // 1 or 0 gives the normal one; Tag holds the id used for selection and TabIndex holds
            // _Id.
            var result = new MenuItem
            {
                MinWidth = 210,
                Header = new TextBlock { Text = item.Name, VerticalAlignment = System.Windows.VerticalAlignment.Center },
                Template = (System.Windows.Controls.ControlTemplate)System.Windows.Application.Current.FindResource("MenuItemItemControlTemplate"),
                Height = 36,
                Foreground = (System.Windows.Media.Brush)Utils.FindColorInResource("text_foreground_primary"),
                Tag = item.id,
                TabIndex = item._Id,
                Icon = new System.Windows.Shapes.Path
                {
                    UseLayoutRounding = true,
                    Data = item.userCount > 1 ? Utils.GetIconData("ic_svg_path_share_list") : Utils.GetIconData("ic_svg_path_normal_list"),
                    Stretch = Stretch.Uniform,
                    Width = 16,
                    Height = 16,
                    Fill = item.id == _selectedProjectId ? (System.Windows.Media.Brush)Utils.FindColorInResource("color_primary") : (System.Windows.Media.Brush)Utils.FindColorInResource("text_foreground_primary")
                }
            };

            // The text colour is set separately from the icon fill, so both have to test the same
            // id.
            if (item.id == _selectedProjectId)
            {
                result.Foreground = (System.Windows.Media.Brush)Utils.FindColorInResource("color_primary");
            }

            return result;
        }

        private MenuItem CreateProjectGroup(ProjectModel project)
        {
            // Compared with CreateNormalProject it uses a narrower MinWidth of 150 and a white
            // background, and it does not colour its own text; SetProjectGroupHighlight does that
            // afterwards.
            return new MenuItem
            {
                MinWidth = 150,
                Header = new TextBlock { Text = project.name, VerticalAlignment = System.Windows.VerticalAlignment.Center },
                Template = (System.Windows.Controls.ControlTemplate)System.Windows.Application.Current.FindResource("MenuItemItemControlTemplate"),
                Background = new SolidColorBrush(System.Windows.Media.Colors.White),
                Height = 36,
                Foreground = (System.Windows.Media.Brush)Utils.FindColorInResource("text_foreground_primary"),
                Tag = project.id,
                TabIndex = project._Id,
                Icon = new System.Windows.Shapes.Path
                {
                    UseLayoutRounding = true,
                    Data = project.userCount > 1 ? Utils.GetIconData("ic_svg_path_share_list") : Utils.GetIconData("ic_svg_path_normal_list"),
                    Stretch = Stretch.Uniform,
                    Width = 16,
                    Height = 16,
                    Fill = project.id == _selectedProjectId ? (System.Windows.Media.Brush)Utils.FindColorInResource("color_primary") : (System.Windows.Media.Brush)Utils.FindColorInResource("text_foreground_primary")
                }
            };
        }

        /// <summary>
        /// 生成项目分类菜单项
        /// </summary>
        private static MenuItem CreateProjectGroup(ProjectMoveListViewModel item)
        {
            // Static because group headers never start highlighted; the header is a plain string
            // with the group template, and no Click handler is attached, so clicking a group
            // selects nothing.
            return new MenuItem
            {
                MinWidth = 210,
                Header = item.Name,
                Height = 36,
                Tag = item.id,
                Template = (System.Windows.Controls.ControlTemplate)System.Windows.Application.Current.FindResource("MenuItemGroupControlTemplate"),
                Foreground = (System.Windows.Media.Brush)Utils.FindColorInResource("text_foreground_primary"),
                Icon = new System.Windows.Shapes.Path
                {
                    UseLayoutRounding = true,
                    Data = Utils.GetIconData("ic_svg_path_folder_close"),
                    Stretch = Stretch.Uniform,
                    Width = 16,
                    Height = 16,
                    Fill = (System.Windows.Media.Brush)Utils.FindColorInResource("text_foreground_primary")
                }
            };
        }

        private MenuItem CreateInboxProject()
        {
            // Tag holds the server inbox id that ProjectItemClick compares against, and TabIndex
            // holds the local inbox id.
            var result = new MenuItem
            {
                Header = new TextBlock { Text = Utils.GetString("Left_Menu_Project_Inbox"), VerticalAlignment = System.Windows.VerticalAlignment.Center },
                Template = (System.Windows.Controls.ControlTemplate)System.Windows.Application.Current.FindResource("MenuItemItemControlTemplate"),
                Height = 36,
                Foreground = (System.Windows.Media.Brush)Utils.FindColorInResource("text_foreground_primary"),
                Tag = Settings.Default.InServerBoxId,
                TabIndex = Settings.Default.InBoxId,
                Icon = new System.Windows.Shapes.Path
                {
                    UseLayoutRounding = true,
                    Data = Utils.GetIconData("ic_svg_path_inbox_list"),
                    Stretch = Stretch.Uniform,
                    Width = 16,
                    Height = 16,
                    Fill = Settings.Default["InServerBoxId"].ToString() == _selectedProjectId ? (System.Windows.Media.Brush)Utils.FindColorInResource("color_primary") : (System.Windows.Media.Brush)Utils.FindColorInResource("text_foreground_primary")
                }
            };

            // Reads the same setting as the icon fill above, once through the typed property and
            // once through the indexer.
            if (Settings.Default.InServerBoxId == _selectedProjectId)
            {
                result.Foreground = (System.Windows.Media.Brush)Utils.FindColorInResource("color_primary");
            }

            return result;
        }

        #endregion

        private void ProjectItemClick(object sender, System.Windows.RoutedEventArgs e)
        {
            // The menu is closed before any checks, so MenuClosed fires even when the sender is
            // not a MenuItem.
            ProjectsMenu.IsOpen = false;
            if (!(sender is MenuItem menuItem))
            {
                return;
            }

            // Tag holds the id string that the create methods set.
            string projectId = menuItem.Tag.ToString();

            if (_projects != null)
            {
                var project = _projects.FirstOrDefault(p => p.id == projectId);

                // The inbox is not in _projects, so the lookup gives null; it is replaced by a
                // minimal model carrying only the server id and the local inbox id.
                if (projectId == Settings.Default.InServerBoxId)
                {
                    project = new ProjectModel
                    {
                        id = projectId,
                        _Id = Settings.Default.InBoxId
                    };
                }

                // Subscribers get the cached model itself for ordinary projects and a new model
                // for the inbox.
                ProjectSelect?.Invoke(this, project);
            }
        }
    }
}
