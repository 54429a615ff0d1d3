using System.Collections.Generic;
using System.Collections.ObjectModel;
using gartaVia.Cache;
using gartaVia.Models;
using gartaVia.Resource;
using gartaVia.Util;
using gartaVia.Util.Provider;
using gartaVia.Views.Project;

namespace gartaVia.ViewModels
{
    /// <summary>
    /// What a row of ProjectMenuControl's menu stands for; the side of the menu a row belongs to.
    /// </summary>
    public enum PtfType
    {
        Null,
        Project,
        Tag,
        Filter,
        Subscribe
    }

    public enum ContextActionKey
    {
        AddProject,
        Rename,
        Ungroup,
        Edit,
        Delete,
        MergeTags
    }

    /// <summary>
    /// An entry of a row's context menu.
    /// </summary>
    public class ContextAction
    {
        public ContextAction(ContextActionKey key, string titleKey)
        {
            Key = key;
            Title = Utils.GetString(titleKey);
        }

        public ContextActionKey Key { get; }
        public string Title { get; }
    }

    /// <summary>
    /// A row of ProjectMenuControl's menu. A row that stands for a list of tasks gives its identity,
    /// by which it is selected and its open tasks are counted.
    /// </summary>
    public abstract class ProjectItemViewModel : BaseViewModel
    {
        private int _count;
        private object _icon;

        public string Id { get; protected set; }

        public string Title { get; protected set; }

        public string TeamId { get; protected set; }

        /// <summary>
        /// The icon's geometry, or its path markup.
        /// </summary>
        public object Icon
        {
            get => _icon;
            set
            {
                _icon = value;
                OnPropertyChanged(nameof(Icon));
            }
        }

        public int Count
        {
            get => _count;
            set
            {
                _count = value;
                OnPropertyChanged(nameof(Count));
            }
        }

        /// <summary>
        /// The rows shown below this one while it is open (a folder's lists, a parent tag's tags,
        /// a team's lists).
        /// </summary>
        public List<ProjectItemViewModel> Children { get; } = new List<ProjectItemViewModel>();

        public virtual ProjectIdentity GetIdentity() => null;

        public virtual IEnumerable<ContextAction> GetContextActions() => null;

        public async void LoadCount()
        {
            var identity = GetIdentity();
            if (identity != null)
            {
                Count = await TaskCountCache.TryGetCount(identity);
            }
        }
    }

    public class SmartProjectViewModel : ProjectItemViewModel
    {
        public SmartProjectViewModel(SmartProject project)
        {
            Project = project;
            Id = project.Id;
            Title = project.Name;
            Icon = project.Icon;
        }

        public SmartProject Project { get; }

        public override ProjectIdentity GetIdentity() => Project is HabitProject ? new HabitProjectIdentity() : new ProjectIdentity(Id);
    }

    public class NormalProjectViewModel : ProjectItemViewModel
    {
        public NormalProjectViewModel(ProjectModel project)
        {
            Project = project;
            Id = project.id;
            Title = project.Isinbox ? Utils.GetString("Inbox") : project.name;
            TeamId = project.teamId;
            Icon = Utils.GetIconData(project.Isinbox ? "ic_svg_path_inbox_list" : project.userCount > 1 ? "ic_svg_path_share_list" : "ic_svg_path_normal_list");
        }

        public ProjectModel Project { get; }

        public override ProjectIdentity GetIdentity() =>
            Project.Isinbox ? ProjectIdentity.CreateInboxProject() : new ProjectIdentity(Id) { IsNormal = true, CanEdit = Project.closed != true };
    }

    /// <summary>
    /// A list inside a folder.
    /// </summary>
    public class SubProjectViewModel : NormalProjectViewModel
    {
        public SubProjectViewModel(ProjectModel project) : base(project)
        {
        }
    }

    public class ProjectGroupViewModel : ProjectItemViewModel
    {
        private bool _open;

        public ProjectGroupViewModel(ProjectGroupModel group, bool isNew = false)
        {
            ProjectGroup = group;
            Id = group.id;
            Title = group.name;
            TeamId = group.teamId;
            IsNew = isNew;
            _open = group.open;
            Icon = Utils.GetIconData(group.open ? "IcOpenedFolder" : "IcClosedFolder");
        }

        public ProjectGroupModel ProjectGroup { get; }

        /// <summary>
        /// Just made by dropping a list on another; its row waits for the stored folder.
        /// </summary>
        public bool IsNew { get; }

        public bool Open
        {
            get => _open;
            set
            {
                _open = value;
                OnPropertyChanged(nameof(Open));
            }
        }

        public override ProjectIdentity GetIdentity() => new GroupProjectIdentity(ProjectGroup);

        public override IEnumerable<ContextAction> GetContextActions() => new[]
        {
            new ContextAction(ContextActionKey.AddProject, "Add_List"),
            new ContextAction(ContextActionKey.Rename, "Left_Menu_Project_Edit"),
            new ContextAction(ContextActionKey.Ungroup, "Left_Menu_Project_Disband")
        };
    }

    /// <summary>
    /// The folded section of the closed lists at the end of the lists; it keeps its open state in
    /// LocalSettings.
    /// </summary>
    public class ClosedProjectGroupViewModel : ProjectGroupViewModel
    {
        public ClosedProjectGroupViewModel() : base(new ProjectGroupModel
        {
            id = "_special_id_closed",
            name = Utils.GetString("Closed_Lists"),
            open = LocalSettings.Settings.ClosedSectionStatus == true.ToString()
        })
        {
        }

        public override ProjectIdentity GetIdentity() => null;

        public override IEnumerable<ContextAction> GetContextActions() => null;
    }

    public class TagProjectViewModel : ProjectItemViewModel
    {
        private bool _open;

        public TagProjectViewModel(TagModel tag, bool isParent)
        {
            TagModel = tag;
            IsParent = isParent;
            Id = "#" + tag.name;
            Title = tag.GetDisplayName();
            _open = !tag.collapsed;
            Icon = Utils.GetIconData("ic_svg_path_tag");
        }

        public TagModel TagModel { get; }

        /// <summary>
        /// A tag with tags under it, shown as a folder of them.
        /// </summary>
        public bool IsParent { get; }

        public bool Open
        {
            get => _open;
            set
            {
                _open = value;
                OnPropertyChanged(nameof(Open));
            }
        }

        public override ProjectIdentity GetIdentity() => new TagProjectIdentity(Id);

        public override IEnumerable<ContextAction> GetContextActions() => new[]
        {
            new ContextAction(ContextActionKey.Edit, "Left_Menu_Project_Edit"),
            new ContextAction(ContextActionKey.MergeTags, "MergeTags"),
            new ContextAction(ContextActionKey.Delete, "Left_Menu_Project_Delete")
        };
    }

    public class FilterProjectViewModel : ProjectItemViewModel
    {
        public FilterProjectViewModel(FilterModel filter)
        {
            Filter = filter;
            Id = filter.id;
            Title = filter.name;
            Icon = Utils.GetIconData("ic_svg_path_filter");
        }

        public FilterModel Filter { get; }

        public override ProjectIdentity GetIdentity() => ProjectIdentity.CreateFilterProject(Id);
    }

    /// <summary>
    /// The row shown where there is no tag yet.
    /// </summary>
    public class EmptyTagViewModel : ProjectItemViewModel
    {
        public EmptyTagViewModel()
        {
            Title = Utils.GetString("NoTags");
        }
    }

    /// <summary>
    /// The row shown where there is no filter yet.
    /// </summary>
    public class EmptyFilterViewModel : ProjectItemViewModel
    {
        public EmptyFilterViewModel()
        {
            Title = Utils.GetString("add_custom_smart_list");
        }
    }

    /// <summary>
    /// The row shown for an empty side (lists, tags or filters) of the menu.
    /// </summary>
    public class EmptyProjectViewModel : ProjectItemViewModel
    {
        public EmptyProjectViewModel(PtfType type)
        {
            Type = type;
        }

        public PtfType Type { get; }
    }

    /// <summary>
    /// The heading row of a side of the menu, which folds it.
    /// </summary>
    public class PtfAllViewModel : ProjectItemViewModel
    {
        public PtfAllViewModel(PtfType type, string titleKey)
        {
            Type = type;
            Id = "_special_id_ptf_" + type;
            Title = Utils.GetString(titleKey);
        }

        public PtfType Type { get; }
    }

    /// <summary>
    /// The section of a team's lists.
    /// </summary>
    public class TeamGroupViewModel : ProjectItemViewModel
    {
        private bool _open;

        public TeamGroupViewModel(TeamModel team)
        {
            Team = team;
            Id = team.id;
            TeamId = team.id;
            Title = team.name;
            _open = team.open;
        }

        public TeamModel Team { get; }

        public bool Open
        {
            get => _open;
            set
            {
                _open = value;
                OnPropertyChanged(nameof(Open));
            }
        }
    }

    public class BindCalendarAccountProjectViewModel : ProjectItemViewModel
    {
        public BindCalendarAccountProjectViewModel(BindCalendarAccountModel account)
        {
            Account = account;
        }

        public BindCalendarAccountModel Account { get; }
    }

    public class SubscribeCalendarProjectViewModel : ProjectItemViewModel
    {
        public SubscribeCalendarProjectViewModel(CalendarSubscribeProfileModel profile)
        {
            Profile = profile;
        }

        public CalendarSubscribeProfileModel Profile { get; }
    }

    /// <summary>
    /// The row that switches the menu between lists, tags and filters.
    /// </summary>
    public class SwitchViewModel : ProjectItemViewModel
    {
        public SwitchViewModel(ObservableCollection<TabViewModel> tabs)
        {
            Tabs = tabs;
        }

        public ObservableCollection<TabViewModel> Tabs { get; }
    }
}
