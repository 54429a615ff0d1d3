/*
 * Shows a menu of the user's projects so one can be picked, and raises ProjectSelect with the
 * chosen project. On initialization it loads projects that are not closed plus the project groups,
 * fills either a caller-supplied ContextMenu or its own InnerProjectsMenu, then opens that menu.
 * The inbox entry comes first, followed by the order from ProjectMoveListViewModel, with group
 * entries nesting their member projects. Each selectable entry stores its project id in Tag, which
 * the click handler uses to find the project, and the entry matching the initially selected id is
 * drawn in the primary color.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using gartaVia.Dal;
using gartaVia.Models;
using gartaVia.Util;
using gartaVia.ViewModels;

namespace gartaVia.Views.Misc
{
    public partial class SelectProjectDialog
	{
		public event EventHandler<ProjectModel> ProjectSelect;

		readonly string _selectedProjectId;
		/// <summary>
		/// Filled by LoadProjects and null until loading finishes; ProjectItemClick raises nothing
		/// while it is null.
		/// </summary>
		ObservableCollection<ProjectModel> _projects;

		readonly ContextMenu _outerProjectsMenu;

		public SelectProjectDialog(string projectId)
		{
			InitializeComponent();
			_selectedProjectId = projectId;
		}

		public SelectProjectDialog(string projectId, ContextMenu projectsMenu)
		{
			InitializeComponent();
			_selectedProjectId = projectId;
			_outerProjectsMenu = projectsMenu;
		}

		/// <summary>
		/// Loading, opening and closing all go through this, so the same menu is used whichever
		/// constructor was called.
		/// </summary>
		ContextMenu GetProjectsMenu()
		{
			if (_outerProjectsMenu != null)
			{
				return _outerProjectsMenu;
			}

			return InnerProjectsMenu;
		}

		async void OnInitialized(object sender, EventArgs e)
		{
			await LoadProjects();

			GetProjectsMenu().IsOpen = true;
		}

		async Task LoadProjects()
		{
			_projects = await ProjectDao.GetProjectsWithoutClosed(false);
			var projectGroups = await ProjectGroupDao.GetProjectGroups();

			var projectSorts = ProjectMoveListViewModel.GetProjectUseToOrderList(_projects, projectGroups);
			var inboxProject = CreateInboxProject();
			inboxProject.Click += ProjectItemClick;
			GetProjectsMenu().Items.Add(inboxProject);
			foreach (var item in projectSorts)
			{
				// A group entry gets one child for each loaded project whose groupId matches its
				// id, and groups with no such projects are left out of the menu. Group headers get
				// no click handler, so only their children select a project.
				if (item.type == ProjectSortType.Group)
				{
					var projectGroup = CreateProjectGroup(item);
					foreach (var project in _projects)
					{
						if (project.groupId == item.id)
						{
							var subItem = CreateProjectGroup(project);
							subItem.Click += ProjectItemClick;
							projectGroup.Items.Add(subItem);
							SetProjectGroupHighlight(project, subItem, projectGroup);
						}
					}

					if (projectGroup.Items.Count > 0)
					{
						GetProjectsMenu().Items.Add(projectGroup);
					}
				}
				else
				{
					var normalProject = CreateNormalProject(item);
					normalProject.Click += ProjectItemClick;
					GetProjectsMenu().Items.Add(normalProject);
				}
			}
		}

		/// <summary>
		/// When the project is the selected one, this colors its own entry and the enclosing group
		/// header, including the header's Path icon.
		/// </summary>
		void SetProjectGroupHighlight(ProjectModel project, Control group, MenuItem projectGroup)
		{
			if (project.id == _selectedProjectId)
			{
				group.Foreground = ThemeUtil.GetColor("PrimaryColor");
				projectGroup.Foreground = ThemeUtil.GetColor("PrimaryColor");
				if (projectGroup.Icon is Path path)
				{
					path.Fill = ThemeUtil.GetColor("PrimaryColor");
				}
			}
		}

		MenuItem CreateNormalProject(ProjectMoveListViewModel item)
		{
			var normalProject = new MenuItem
			{
				MinWidth = 210,
				Header = new TextBlock { Text = item.Name, VerticalAlignment = VerticalAlignment.Center },
				Template = (ControlTemplate)Application.Current.FindResource("MenuItemItemControlTemplate"),
				Height = 36,
				Foreground = ThemeUtil.GetColor("TextColorPrimary"),
				Tag = item.id,
				TabIndex = item._Id,
				Icon = new Path
				{
					UseLayoutRounding = true,
					Data = item.userCount > 1 ? Utils.GetIconData("ic_svg_path_share_list") : Utils.GetIconData("ic_svg_path_normal_list"),
					Stretch = Stretch.Uniform,
					Width = 16,
					Height = 16,
					Fill = item.id == _selectedProjectId
						  ? ThemeUtil.GetColor("PrimaryColor")
						  : ThemeUtil.GetColor("TextColorPrimary"),
				},
			};
			if (item.id == _selectedProjectId)
			{
				normalProject.Foreground = ThemeUtil.GetColor("PrimaryColor");
			}

			return normalProject;
		}

		/// <summary>
		/// Builds the child entry for a project inside a group. The shared-list icon is used when
		/// userCount is above 1.
		/// </summary>
		MenuItem CreateProjectGroup(ProjectModel project)
		{
			return new MenuItem
			{
				MinWidth = 150,
				Header = new TextBlock
				{
					Text = project.name,
					VerticalAlignment = VerticalAlignment.Center
				},
				Template = (ControlTemplate)Application.Current.FindResource("MenuItemItemControlTemplate"),
				Background = new SolidColorBrush(System.Windows.Media.Colors.White),
				Height = 36,
				Foreground = ThemeUtil.GetColor("TextColorPrimary"),
				Tag = project.id,
				TabIndex = project._Id,
				Icon = new Path
				{
					UseLayoutRounding = true,
					Data = project.userCount > 1 ? Utils.GetIconData("ic_svg_path_share_list") : Utils.GetIconData("ic_svg_path_normal_list"),
					Stretch = Stretch.Uniform,
					Width = 16,
					Height = 16,
					Fill = project.id == _selectedProjectId
						  ? ThemeUtil.GetColor("PrimaryColor")
						  : ThemeUtil.GetColor("TextColorPrimary"),
				},
			};
		}

		/// <summary>
		/// Group header entry: it carries no TabIndex, uses the group template with a fixed
		/// closed-group icon, and has no selection coloring of its own.
		/// </summary>
		static MenuItem CreateProjectGroup(ProjectMoveListViewModel item)
		{
			return new MenuItem
			{
				MinWidth = 210,
				Header = item.Name,
				Height = 36,
				Tag = item.id,
				Template = (ControlTemplate)Application.Current.FindResource("MenuItemGroupControlTemplate"),
				Foreground = ThemeUtil.GetColor("TextColorPrimary"),
				Icon = new Path
				{
					UseLayoutRounding = true,
					Data = Utils.GetIconData("IcProjectGroupClose"),
					Stretch = Stretch.Uniform,
					Width = 16,
					Height = 16,
					Fill = ThemeUtil.GetColor("TextColorPrimary"),
				}
			};
		}

		/// <summary>
		/// The inbox is not among the loaded projects, so its entry is built from the stored
		/// settings ids: InServerBoxId goes in Tag and InBoxId in TabIndex.
		/// </summary>
		MenuItem CreateInboxProject()
		{
			var inboxProject = new MenuItem
			{
				Header = new TextBlock { Text = Utils.GetString("Inbox"), VerticalAlignment = VerticalAlignment.Center },
				Template = (ControlTemplate)Application.Current.FindResource("MenuItemItemControlTemplate"),
				Height = 36,
				Foreground = ThemeUtil.GetColor("TextColorPrimary"),
				Tag = Properties.Settings.Default.InServerBoxId,
				TabIndex = Properties.Settings.Default.InBoxId,
				Icon = new Path
				{
					UseLayoutRounding = true,
					Data = Utils.GetIconData("ic_svg_path_inbox_list"),
					Stretch = Stretch.Uniform,
					Width = 16,
					Height = 16,
					Fill = Properties.Settings.Default["InServerBoxId"].ToString() == _selectedProjectId
						  ? ThemeUtil.GetColor("PrimaryColor")
						  : ThemeUtil.GetColor("TextColorPrimary"),
				},
			};
			if (Properties.Settings.Default.InServerBoxId == _selectedProjectId)
			{
				inboxProject.Foreground = ThemeUtil.GetColor("PrimaryColor");
			}

			return inboxProject;
		}

		void ProjectItemClick(object sender, RoutedEventArgs e)
		{
			// The menu is closed first, even when the sender is not a MenuItem.
			GetProjectsMenu().IsOpen = false;
			if (!(sender is MenuItem menuItem))
			{
				return;
			}

			var projectId = menuItem.Tag.ToString();
			if (_projects != null)
			{
				var project = _projects.FirstOrDefault(p => p.id == projectId);
				// The inbox has no entry in _projects, so a minimal ProjectModel holding only the
				// two inbox ids is sent. For any other id with no match, ProjectSelect receives
				// null.
				if (projectId == Properties.Settings.Default.InServerBoxId)
				{
					project = new ProjectModel
					{
						id = projectId,
						_Id = Properties.Settings.Default.InBoxId,
					};
				}

				ProjectSelect?.Invoke(this, project);
			}
		}
	}
}
