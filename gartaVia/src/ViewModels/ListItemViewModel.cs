/*
 * Builds and holds the view-model for each row of a side menu: special projects, switch buttons,
 * separator lines, add entries, tags, filters, inbox, project groups, their "all" entries and
 * ordinary or nested projects. Static builder methods and two constructors copy fields from a
 * source model and set a row Type plus string visibility flags. Unset string and number fields
 * fall back to defaults in their getters. Settable display properties raise OnPropertyChanged when
 * assigned. Project rows can also write themselves back to the database (upsert with a sync
 * status) or delete themselves, keyed by _Id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using gartaVia.Dal;
using gartaVia.Models;
using gartaVia.Resource;
using gartaVia.Util;

namespace gartaVia.ViewModels
{
    [Serializable]
    public class ListItemViewModel : BaseViewModel
    {
        public static ProjectDao ProjectDataService = new ProjectDao();
        /// <summary>
        /// Set only by the ProjectModel constructor; UpdateOrInsertProject falls back to its color
        /// and name when the row's values are empty strings.
        /// </summary>
        public ProjectModel OriginalProject { get; set; }

        /// <summary>
        /// These equal the names of the WPF Visibility members, so they match the
        /// Visibility.X.ToString() values used in BuildSpecialButton.
        /// </summary>
        public const string Visible = "Visible";
        public const string Collapsed = "Collapsed";

        #region 初始化

        /// <summary>
        /// Starts as an empty list, so Children is non-null until a caller assigns null.
        /// </summary>
        private List<ListItemViewModel> _children = new List<ListItemViewModel>();
        /// <summary>
        /// Leaves every field unset, so the getter fallbacks below supply the defaults (Collapsed,
        /// 36 height, Transparent color and so on).
        /// </summary>
        public ListItemViewModel() { }

        #region 自动生成的Project

        /// <summary>
        /// Copies identity, icon, name and count from the special project. The count badge is shown
        /// only when Count is above zero, so a count of 0 yields NumVisibility "Collapsed".
        /// </summary>
        public static ListItemViewModel BuildSpecialProject(ISpecialProject specialProject)
        {
            var vm = new ListItemViewModel()
            {
                _Id = specialProject._Id,
                id = specialProject.Id,
                Type = ListItemType.SpecialProject,
                Entity = specialProject,
                Icon = specialProject.Icon,
                DisplayName = specialProject.Name,
                Num = specialProject.Count,
                NumVisibility = specialProject.Count > 0 ? Visible : Collapsed,
                icontext = specialProject.IconText
            };
            return vm;
        }

        #endregion

        #region 自动生成的Button

        /// <summary>
        /// Two layouts are chosen by the button's string id. The empty-tag id gives a 180-high
        /// EmptyTag row. Any other id gives a SwitchButton whose three tabs each map a flag to
        /// "Visible" or "Collapsed". For example, showBoth=false, showTag=true, showFilter=false
        /// shows only the tag tab, hides the line and sets height 46. All three false shows the
        /// line and shrinks the row to 20.
        /// </summary>
        public static ListItemViewModel BuildSpecialButton(ISpecialButton specialButton, bool showBoth, bool showTag, bool showFilter)
        {
            var vm = new ListItemViewModel()
            {
                _Id = specialButton._Id,
                id = specialButton.Id,
                Entity = specialButton
            };
            if (vm.id == "_special_id_emptytag")
            {
                vm.Type = ListItemType.EmptyTag;
                vm.EmptyTagVisibility = Visible;
                vm.ItemHeight = 180;
            }
            else
            {
                vm.Type = ListItemType.SwitchButton;
                vm.ShowBothTab = showBoth ? Visibility.Visible.ToString() : Visibility.Collapsed.ToString();
                vm.ShowTagTab = showTag ? Visibility.Visible.ToString() : Visibility.Collapsed.ToString();
                vm.ShowFilterTab = showFilter ? Visibility.Visible.ToString() : Visibility.Collapsed.ToString();
                if (!(showBoth || showTag || showFilter))
                {
                    vm.LineVisibility = Visibility.Visible.ToString();
                    vm.ItemHeight = 20;
                }
                else
                {
                    vm.LineVisibility = Visibility.Collapsed.ToString();
                    vm.ItemHeight = 46;
                }
            }
            return vm;
        }

        #endregion

        #region 自动生成的Line

        /// <summary>
        /// Sets no id or height, so ItemHeight reads the 36 fallback and both ids stay at their
        /// defaults (0 and null).
        /// </summary>
        public static ListItemViewModel BuildLineSection()
        {
            return new ListItemViewModel()
            {
                LineVisibility = Visible,
                Type = ListItemType.Line
            };
        }

        #endregion

        #region 自动生成的Add Project

        public static ListItemViewModel BuildAddProject()
        {
            // The numeric _Id and the string id carry the same value, so lookups by either form
            // agree. The count badge is hidden because NumVisibility is Collapsed.
            return new ListItemViewModel()
            {
                _Id = -10007,
                id = (-10007).ToString(),
                FirstVisibility = Visible,
                Icon = Utils.GetIcon("ic_svg_path_add_new_list"),
                DisplayName = Utils.GetString("Left_Menu_Project_Add_List"),
                NumVisibility = Collapsed,
                Type = ListItemType.AddProject
            };
        }

        #endregion

        #region 自动生成的AddFilter

        public static ListItemViewModel BuildAddFilter()
        {
            // Same shape as BuildAddProject, with its own fixed id pair and display string.
            return new ListItemViewModel()
            {
                _Id = -10013,
                id = (-10013).ToString(),
                FirstVisibility = Visible,
                Icon = Utils.GetIcon("ic_svg_path_add_new_list"),
                DisplayName = Utils.GetString("add_custom_smart_list"),
                NumVisibility = Collapsed,
                Type = ListItemType.AddFilter
            };
        }

        #endregion

        #region 数据库查询出的子清单

        /// <summary>
        /// Mutates the passed instance in place and returns it, so the caller's reference already
        /// shows the change. Num, Draggable and Droppable are left as they were.
        /// </summary>
        public static ListItemViewModel ProjectToSubProject(ListItemViewModel project)
        {
            project.Type = ListItemType.SubProject;
            project.FirstVisibility = Collapsed;
            project.SecVisibility = Visible;
            project.BackgroundColor = ThemeUtil.FindColorInResource("primary_blue_infolder").ToString();
            return project;
        }

        public static async Task<ListItemViewModel> BuildSubProject(ProjectModel project)
        {
            // The object initializer runs after the ProjectModel constructor, so its Type,
            // SecVisibility and drag flags override the constructor's Project type and
            // unconditional true flags. A null closed value counts as open, so only closed == true
            // disables dragging and dropping.
            var vm = new ListItemViewModel(project)
            {
                Type = ListItemType.SubProject,
                SecVisibility = Visible,
                BackgroundColor = ThemeUtil.FindColorInResource("primary_blue_infolder").ToString(),
                Draggable = !project.closed.HasValue || !project.closed.Value,
                Droppable = !project.closed.HasValue || !project.closed.Value
            };
            // The badge count is the length of the list returned for this project id; awaiting it
            // means the row is returned with Num already filled.
            var taskList = await TaskDao.GetTaskListDbByProjectsIdNotCompleteAsync(project.id);
            vm.Num = taskList.Count;
            vm.NumVisibility = vm.Num > 0 ? Visible : Collapsed;
            return vm;
        }
        #endregion

        #region 数据库查询出的标签

        public static ListItemViewModel BuildTagItem(string tagName)
        {
            // Assigns the firstVisibility backing field directly; no change notification is needed
            // on a new object.
            return new ListItemViewModel()
            {
                id = tagName,
                Icon = Utils.GetIcon("ic_svg_path_tag"),
                name = tagName,
                DisplayName = tagName.Substring(1),
                firstVisibility = Visible,
                Type = ListItemType.Tag,
                Num = App.TagDictionary.ContainsKey(tagName)?App.TagDictionary[tagName]:0,
                NumVisibility = Visible
            };
        }

        #endregion

        #region 数据库查询出的筛选

        /// <summary>
        /// The count is supplied by the caller rather than queried. The badge hides at 0, and
        /// filters are always draggable and droppable.
        /// </summary>
        public static ListItemViewModel BuildFilterItem(FilterModel filter, int count)
        {
            return new ListItemViewModel()
            {
                id = filter.id,
                Icon = Utils.GetIcon("ic_svg_path_filter"),
                name = filter.name,
                DisplayName = filter.name,
                firstVisibility = Visible,
                Type = ListItemType.Filter,
                Num = count,
                NumVisibility = count > 0 ? Visible : Collapsed,
                Draggable = true,
                Droppable = true
            };
        }

        #endregion

        #region 数据库查询出的InboxProject

        /// <summary>
        /// Built like BuildSpecialProject but typed as an ordinary Project, so it takes the Project
        /// row handling while keeping the inbox's own icon and count.
        /// </summary>
        public static ListItemViewModel BuildInboxProject(InboxProject project)
        {
            return new ListItemViewModel()
            {
                _Id = project._Id,
                id = project.Id,
                Type = ListItemType.Project,
                Entity = project,
                Icon = project.Icon,
                DisplayName = project.Name,
                Num = project.Count,
                NumVisibility = project.Count > 0 ? Visible : Collapsed,
                icontext = project.IconText
            };
        }

        #endregion

        #region 数据库查询出的GroupAll

        /// <summary>
        /// The id is the group id plus a "GroupAll" suffix, so it differs from the group row, whose
        /// id is the bare group id. Num stays 0 while its badge is forced Visible. The row is
        /// droppable but not draggable, since Draggable keeps its default false.
        /// </summary>
        public static ListItemViewModel BuildGroupAllProject(ProjectGroupModel projectGroup)
        {
            var vm=new ListItemViewModel();

            vm.Type=ListItemType.GroupAll;
            vm.id = projectGroup.id + "GroupAll";
            // Writes the backing fields for entity and display name directly, skipping
            // DisplayName's change notification on this fresh object.
            vm._entity = projectGroup; 
            vm._Id = -20007;
            vm.SecVisibility = Visible;
            // FindResource throws when the key is missing. If the resource is not a Path, the
            // as-cast yields null and reading .Data throws NullReferenceException.
            vm.Icon = (Application.Current.FindResource("ic_svg_path_folder_all_list") as System.Windows.Shapes.Path).Data.ToString();
            vm._displayName = Application.Current.FindResource("Left_Menu_Project_Group_All_Tasks").ToString();
            vm.BackgroundColor = ThemeUtil.FindColorInResource("primary_blue_infolder").ToString();
            vm.NumVisibility = Visible;
            vm.Droppable = true;
            vm.Type = ListItemType.GroupAll;
            return vm;
        }
        #endregion

        #region 数据库查询出的ProjectGroup

        public static ListItemViewModel BuildProjectGroup(ProjectGroupModel itemGroup)
        {
            return new ListItemViewModel(itemGroup);
        }

        /// <summary>
        /// The group's open flag chooses the open or closed folder icon, an arrow angle of 0 (open)
        /// or 90 (closed), and the in-folder or normal background. The expand arrow is always shown
        /// and the count badge always hidden.
        /// </summary>
        public ListItemViewModel(ProjectGroupModel itemGroup)
        {
            Type = ListItemType.ProjectGroup;
            _Id = itemGroup._Id;
            id = itemGroup.id;
            FirstVisibility = Visible;
            Icon = itemGroup.open
                ? (Application.Current.FindResource("ic_svg_path_folder_open") as System.Windows.Shapes.Path).Data.ToString()
                : (Application.Current.FindResource("ic_svg_path_folder_close") as System.Windows.Shapes.Path).Data.ToString();
            FolderExpandVisibility = Visible;
            FolderExpandAngle = itemGroup.open ? 0 : 90;
            _displayName = itemGroup.name;
            sortOrder = itemGroup.sortOrder;
            BackgroundColor = itemGroup.open ? ThemeUtil.FindColorInResource("primary_blue_infolder").ToString() : ThemeUtil.FindColorInResource("primary_blue_normal_project").ToString();
            NumVisibility = Collapsed;
            Entity = itemGroup;
            Isclose = itemGroup.open;
            Draggable = true;
            Droppable = true;
        }

        #endregion

        #region 数据库查询出的Project

        /// <summary>
        /// A null closed value counts as open. An open project shows the first visibility slot and
        /// hides the second, and a closed one does the reverse. userCount must be assigned before
        /// Icon, because the icon choice reads it: more than one user picks the shared-list icon.
        /// Num is not set here; BuildProject fills it in.
        /// </summary>
        public ListItemViewModel(ProjectModel project)
        {
            Type = ListItemType.Project;
            Entity = project;
            OriginalProject = project;
            _Id = project._Id;
            id = project.id;
            firstVisibility = project.closed.HasValue && project.closed.Value ? Collapsed : Visible;
            SecVisibility = project.closed.HasValue && project.closed.Value ? Visible : Collapsed;
            Color = project.color;
            userCount = project.userCount;
            Icon = (Application.Current.FindResource(userCount > 1 ? "ic_svg_path_share_list" : "ic_svg_path_normal_list") as System.Windows.Shapes.Path).Data.ToString();
            _displayName = project.name;
            userCount = project.userCount;
            Isclose = project.closed.HasValue && project.closed.Value;
            Ishide = project.Ishide;
            isOwner = project.isOwner;
            sortOrder = project.sortOrder;
            Draggable = true;
            Droppable = true;
        }

        /// <summary>
        /// Adds the task count and narrows drag and drop to open projects; the constructor alone
        /// leaves both flags true even for closed projects.
        /// </summary>
        public static async Task<ListItemViewModel> BuildProject(ProjectModel project)
        {
            var viewModel = new ListItemViewModel(project);
            var count = await TaskDao.GetProjectTaskCount(project.id);
            // Assigns the num field directly, so no Num change notification fires; NumVisibility
            // is still set through its property and does notify.
            viewModel.num = count;
            viewModel.NumVisibility = viewModel.Num > 0 ? Visible : Collapsed;
            viewModel.Draggable = !project.closed.HasValue || !project.closed.Value;
            viewModel.Droppable = !project.closed.HasValue || !project.closed.Value;
            return viewModel;
        }

        /// <summary>
        /// Runs on a thread pool thread and returns true once the upsert is awaited. Any exception,
        /// including a missing LoginUserId setting whose ToString fails, yields false. The existing
        /// row fetched by _Id supplies inAll (true if absent), userCount (0 if absent) and groupId
        /// ("" if absent).
        /// </summary>
        public async Task<bool> UpdateOrInsertProject()
        {
            return await Task.Run(async () =>
            {
                try
                {
                    var oproject = await BaseDao<ProjectModel>.QueryModelListDbByIdAsync(_Id);
                    var projectModel = new ProjectModel()
                    {
                        _Id = _Id,
                        id = id,
                        userid = Properties.Settings.Default["LoginUserId"].ToString(),
                        color = Color == "" ? (OriginalProject != null ? OriginalProject.color : Color) : Color,
                        name = _displayName == "" ? (OriginalProject != null ? OriginalProject.name : _displayName) : _displayName,
                        Ishide = Ishide,
                        closed = Isclose,
                        isOwner = isOwner,
                        sortOrder = sortOrder,
                        sortType = sortType,
                        inAll = oproject?.inAll ?? true,
                        userCount = oproject?.userCount ?? 0,
                        groupId = oproject == null ? "" : oproject.groupId,
                    };
                    // Sync status rule: a stored row not marked SYNC_NEW becomes SYNC_UPDATE, a
                    // stored SYNC_NEW row keeps SYNC_NEW, and no stored row gives SYNC_NEW.
                    if (oproject != null && oproject.sync_status != Constants.SyncStatus.SYNC_NEW.ToString())
                        projectModel.sync_status = Constants.SyncStatus.SYNC_UPDATE.ToString();
                    else
                        projectModel.sync_status = oproject != null ? oproject.sync_status : Constants.SyncStatus.SYNC_NEW.ToString();
                    await BaseDao<ProjectModel>.UpdateOrInsertModelListDbAsync(projectModel);
                    return true;
                }
                catch (Exception e)
                {
                    return false;
                }
            });
        }

        /// <summary>
        /// Returns the DAO's own result for the delete by _Id, or false if it throws.
        /// </summary>
        public async Task<bool> DeleteProject()
        {
            return await Task.Run(async () =>
            {
                try
                {
                    return await BaseDao<ProjectModel>.DeleteModelListDbAsync(_Id);
                }
                catch (Exception e)
                {
                    return false;
                }
            });
        }

        #endregion   
        #endregion   

        #region 系统自带的属性
        /// <summary>
        /// Numeric key used by UpdateOrInsertProject and DeleteProject for database reads, upserts
        /// and deletes; id is the string identifier copied from the source model.
        /// </summary>
        public int _Id { get; set; }

        public string id { get; set; }

        /// <summary>
        /// Copied from projects and groups and written back into ProjectModel on save, along with
        /// sortType.
        /// </summary>
        public long sortOrder { get; set; }

        public string sortType { get; set; }
        #endregion

        #region 可见性属性

        /// <summary>
        /// Private auto-properties act as backing stores. A null value means unset, and each public
        /// getter maps it to a default, usually Collapsed.
        /// </summary>
        private string firstVisibility { get; set; }

        private string secVisibility { get; set; }

        private string lineVisibility { get; set; }

        private string numVisibility { get; set; }

        private string switchVisibility { get; set; }

        private string showBothTab { get; set; }

        private string showTagTab { get; set; }

        private string showFilterTab { get; set; }

        private string emptyTagVisibility { get; set; }

        private string folderExpandVisibility { get; set; }

        private string switchToProjectButtonForeground { get; set; }
        private string switchToCslButtonForeground { get; set; }

        private string switchToTagButtonForeground { get; set; }

        /// <summary>
        /// A stored 0 reads back as 60 through SwitchLineX, so 0 cannot be observed.
        /// </summary>
        private int switchLineX { get; set; }

        private int folderExpandAngle { get; set; }

        private string color { get; set; }
        private string backgroundColor { get; set; }

        public string icon { get; set; }

        public string icontext { get; set; }

        public string name { get; set; }

        /// <summary>
        /// Written directly by BuildProject, which skips the Num notification.
        /// </summary>
        private int num { get; set; }

        public bool Isclose { get; set; }

        public bool Ishide { get; set; }

        public bool isOwner { get; set; }

        public int userCount { get; set; }

        /// <summary>
        /// 0 means unset; ItemHeight then reports 36.
        /// </summary>
        private double itemHeight { get; set; }

        #region ItemHeight
        /// <summary>
        /// Rows that never set a height read 36, and assigning 0 later also reads back as 36.
        /// BuildSpecialButton uses 180, 46 or 20.
        /// </summary>
        public double ItemHeight
        {
            get
            {
                if (itemHeight == 0) return 36;
                return itemHeight;
            }
            set
            {
                itemHeight = value;
                OnPropertyChanged("ItemHeight");
            }
        }
        #endregion

        #region Color
        /// <summary>
        /// Only null maps to "Transparent". An empty string is returned unchanged, which
        /// UpdateOrInsertProject relies on to detect a missing color.
        /// </summary>
        public string Color
        {
            get
            {
                if (color == null) return "Transparent";
                return color;
            }
            set
            {
                color = value;
                OnPropertyChanged("Color");
            }
        }
        #endregion

        #region backgroundColor
        /// <summary>
        /// While unset, the fallback is looked up from the theme resources on every read, so it
        /// follows the current resource value. Once assigned, the stored string wins.
        /// </summary>
        public string BackgroundColor
        {
            get
            {
                if (backgroundColor == null) return ThemeUtil.FindColorInResource("ProjectMenuBackGround").ToString();
                return backgroundColor;
            }
            set
            {
                backgroundColor = value;
                OnPropertyChanged("BackgroundColor");
            }
        }
        #endregion

        #region FolderExpandAngle
        /// <summary>
        /// The group constructor sets 0 for an open group and 90 for a closed one.
        /// </summary>
        public int FolderExpandAngle
        {
            get { return folderExpandAngle; }
            set
            {
                folderExpandAngle = value;
                OnPropertyChanged("FolderExpandAngle");
            }
        }
        #endregion

        #region Icon
        /// <summary>
        /// Holds either path geometry text taken from a Path resource's Data or the value from
        /// Utils.GetIcon.
        /// </summary>
        public string Icon
        {
            get { return icon; }
            set
            {
                icon = value;
                OnPropertyChanged("Icon");
            }
        }
        #endregion

        #region FolderExpandVisibility

        /// <summary>
        /// Shown only on project group rows, where the constructor sets it Visible.
        /// </summary>
        public string FolderExpandVisibility
        {
            get
            {
                if (folderExpandVisibility == null)
                    return Collapsed;
                return folderExpandVisibility;
            }
            set
            {
                folderExpandVisibility = value;
                OnPropertyChanged("FolderExpandVisibility");
            }
        }
        #endregion

        #region FirstVisibility

        /// <summary>
        /// BuildTagItem, BuildFilterItem and the project constructor write the backing field
        /// directly, so only later assignments through this property notify.
        /// </summary>
        public string FirstVisibility
        {
            get
            {
                if (firstVisibility == null)
                    return Collapsed;
                return firstVisibility;
            }
            set
            {
                firstVisibility = value;
                OnPropertyChanged("FirstVisibility");
            }
        }
        #endregion

        #region SwitchVisibility

        public string SwitchVisibility
        {
            get
            {
                if (switchVisibility == null)
                    return Collapsed;
                return switchVisibility;
            }
            set
            {
                switchVisibility = value;
                OnPropertyChanged("SwitchVisibility");
            }
        }

        /// <summary>
        /// Set by BuildSpecialButton from its showBoth flag; unset rows read Collapsed.
        /// </summary>
        public string ShowBothTab
        {
            get
            {
                if (showBothTab == null)
                    return Collapsed;
                return showBothTab;
            }
            set
            {
                showBothTab = value;
                OnPropertyChanged("ShowBothTab");
            }
        }
        public string ShowTagTab
        {
            get
            {
                if (showTagTab == null)
                    return Collapsed;
                return showTagTab;
            }
            set
            {
                showTagTab = value;
                OnPropertyChanged("ShowTagTab");
            }
        }
        public string ShowFilterTab
        {
            get
            {
                if (showFilterTab == null)
                    return Collapsed;
                return showFilterTab;
            }
            set
            {
                showFilterTab = value;
                OnPropertyChanged("ShowFilterTab");
            }
        }

        /// <summary>
        /// Made Visible only for the empty-tag button built by BuildSpecialButton.
        /// </summary>
        public string EmptyTagVisibility
        {
            get
            {
                if (emptyTagVisibility == null)
                    return Collapsed;
                return emptyTagVisibility;
            }
            set
            {
                emptyTagVisibility = value;
                OnPropertyChanged("EmptyTagVisibility");
            }
        }
        #endregion
        #region NumVisibility

        /// <summary>
        /// The builders derive it from the count, Visible when above 0, except tag and group-all
        /// rows, which force Visible.
        /// </summary>
        public string NumVisibility
        {
            get
            {
                return numVisibility == null ? Collapsed : numVisibility;
            }
            set
            {
                numVisibility = value;
                OnPropertyChanged("NumVisibility");
            }
        }
        #endregion

        #region SecVisibility

        /// <summary>
        /// Visible for closed projects, sub-projects and group-all rows; Collapsed otherwise.
        /// </summary>
        public string SecVisibility
        {
            get
            {
                return secVisibility == null ? Collapsed : secVisibility;
            }
            set
            {
                secVisibility = value;
                OnPropertyChanged("SecVisibility");
            }
        }
        #endregion

        #region LineVisibility 

        /// <summary>
        /// Visible for separator rows and for switch buttons with no tab shown.
        /// </summary>
        public string LineVisibility
        {
            get
            {
                if (lineVisibility == null)
                    return Collapsed;
                return lineVisibility;
            }
            set
            {
                lineVisibility = value;
                OnPropertyChanged("LineVisibility");
            }
        }
        #endregion

        #region Num

        /// <summary>
        /// Setting through this property notifies bindings, unlike writing the num field directly.
        /// </summary>
        public int Num
        {
            get
            {
                return num;
            }
            set
            {
                num = value;
                OnPropertyChanged("Num");
            }
        }
        #endregion   
        /// <summary>
        /// Raises no change notification; replacing the list is not observed by bindings.
        /// </summary>
        public List<ListItemViewModel> Children
        {
            get
            {
                return _children;
            }
            set
            {
                _children = value;
            }
        }

        /// <summary>
        /// Holds the source model, whose type depends on the builder: a special project or button,
        /// InboxProject, ProjectModel or ProjectGroupModel. Filter, tag, line and add rows leave it
        /// null, so callers must check the type before casting.
        /// </summary>
        public object Entity
        {
            get
            {
                return _entity;
            }
            set
            {
                _entity = value;
            }
        }

        /// <summary>
        /// Raises no notification, so a later change of Type is not pushed to bindings.
        /// </summary>
        public ListItemType Type
        {
            get { return _type; }
            set { _type = value; }
        }

        private ListItemType _type;
        private object _entity;

        public string DisplayName
        {
            get
            {
                return _displayName;
            }
            set
            {
                _displayName = value;
                OnPropertyChanged("DisplayName");
            }
        }
        private string _displayName;

        /// <summary>
        /// Plain fields, not properties, so they raise no change notification and are read directly
        /// by code.
        /// </summary>
        public bool Draggable;

        public bool Droppable;
        #region SwitchToProjectButtonForeground

        /// <summary>
        /// Empty or whitespace-only values count as unset and fall back to the theme text color;
        /// the three switch foregrounds share this rule.
        /// </summary>
        public string SwitchToProjectButtonForeground
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(switchToProjectButtonForeground)) return switchToProjectButtonForeground;
                return ThemeUtil.FindColorInResource("text_foreground_black_85").ToString();
            }
            set
            {
                switchToProjectButtonForeground = value;
                OnPropertyChanged("SwitchToProjectButtonForeground");
            }
        }

        public string SwitchToCslButtonForeground
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(switchToCslButtonForeground)) return switchToCslButtonForeground;
                return ThemeUtil.FindColorInResource("text_foreground_black_85").ToString();
            }
            set
            {
                switchToCslButtonForeground = value;
                OnPropertyChanged("SwitchToCslButtonForeground");
            }
        }

        public string SwitchToTagButtonForeground
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(switchToTagButtonForeground)) return switchToTagButtonForeground;
                return ThemeUtil.FindColorInResource("text_foreground_black_85").ToString();
            }
            set
            {
                switchToTagButtonForeground = value;
                OnPropertyChanged("SwitchToTagButtonForeground");
            }
        }
        #endregion

        #region SwitchLineX

        /// <summary>
        /// Reads 60 until a non-zero value is stored.
        /// </summary>
        public int SwitchLineX
        {
            get
            {
                if (switchLineX == 0) return 60;
                return switchLineX;
            }
            set
            {
                switchLineX = value;
                OnPropertyChanged("SwitchLineX");
            }
        }

        /// <summary>
        /// Backing stores for the three switch tab flags below; a null value reads as Collapsed.
        /// </summary>
        private string showProject { get; set; }
        private string showTag { get; set; }
        private string showFilter { get; set; }

        #endregion

        #region ShowProject
        public string ShowProject
        {
            get { return showProject == null ? Collapsed : showProject; }
            set
            {
                showProject = value;
                OnPropertyChanged("ShowProject");
            }
        }
        #endregion

        #region ShowTag
        public string ShowTag
        {
            get { return showTag == null ? Collapsed : showTag; }
            set
            {
                showTag = value;
                OnPropertyChanged("ShowTag");
            }
        }
        #endregion
        #region ShowFilter
        public string ShowFilter
        {
            get { return showFilter == null ? Collapsed : showFilter; }
            set
            {
                showFilter = value;
                OnPropertyChanged("ShowFilter");
            }
        }

        #endregion
        #region 拖拽
        private string dropSelected { get; set; }
        private string dragSelected { get; set; }
        /// <summary>
        /// Like the other flags, a null value reads as Collapsed; assigning through the property
        /// notifies the drag-and-drop visuals.
        /// </summary>
        public string DropSelected
        {
            get {
                return dropSelected == null ? Collapsed : dropSelected; }
            set
            {
                dropSelected = value;
                OnPropertyChanged("DropSelected");
            }
        }
        public string DragSelected
        {
            get { return dragSelected == null ? Collapsed : dragSelected; }
            set
            {
                dragSelected = value;
                OnPropertyChanged("DragSelected");
            }
        }
        #endregion
        private string showAddProjectEditBox { get; set; }
        /// <summary>
        /// Reads Collapsed until a value is assigned.
        /// </summary>
        public string ShowAddProjectEditBox
        {
            get { return showAddProjectEditBox == null ? Collapsed : showAddProjectEditBox; }
            set
            {
                showAddProjectEditBox = value;
                OnPropertyChanged("ShowAddProjectEditBox");
            }
        }
        #endregion
    }
}
