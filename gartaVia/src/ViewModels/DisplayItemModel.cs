using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using gartaVia.Dal;
using gartaVia.Models;
using gartaVia.Util;
using gartaVia.Util.Provider;

namespace gartaVia.ViewModels
{
    /// <summary>
    /// One row of the task list or card of the kanban: a task, or a checklist item shown as a
    /// subtask (Type Subtask: Id is the item's id, TaskId its task's). A row dragged for a batch
    /// carries the selected tasks' ids in TaskIds.
    /// </summary>
    public class DisplayItemModel : BaseViewModel
    {
        private string _title;
        private bool _selected;
        private bool _dragging;
        private bool _multiDragging;
        private int _status;
        private int _priority;
        private DateTime? _startDate;
        private PomodoroSummaryModel _pomoSummary;

        public string Id { get; set; }

        public string TaskId { get; set; }

        public DisplayType Type { get; set; }

        public string ProjectId { get; set; }

        public string ProjectName { get; set; }

        public string TeamId { get; set; }

        public string Kind { get; set; }

        public string Content { get; set; }

        public bool? IsAllDay { get; set; }

        public DateTime? DueDate { get; set; }

        public long SortOrder { get; set; }

        /// <summary>
        /// The heading the row is listed under.
        /// </summary>
        public Section Section { get; set; }

        public List<string> TaskIds { get; set; }

        /// <summary>
        /// The task's tags, as its row shows them.
        /// </summary>
        public List<TagViewModel> Tags { get; set; } = new List<TagViewModel>();

        /// <summary>
        /// False in a closed list: the row is shown but not changed.
        /// </summary>
        public bool CanEdit { get; set; } = true;

        /// <summary>
        /// False while the list it is shown in is closed.
        /// </summary>
        public bool Enable { get; set; } = true;

        public bool IsHabit { get; set; }

        public bool IsNote => Type == DisplayType.Task && Kind == "NOTE";

        public bool IsTaskOrNote => Type == DisplayType.Task && !IsHabit;

        public string Title
        {
            get => _title;
            set { _title = value; OnPropertyChanged(); }
        }

        public bool Selected
        {
            get => _selected;
            set { _selected = value; OnPropertyChanged(); }
        }

        public bool Dragging
        {
            get => _dragging;
            set { _dragging = value; OnPropertyChanged(); }
        }

        public bool MultiDragging
        {
            get => _multiDragging;
            set { _multiDragging = value; OnPropertyChanged(); }
        }

        public int Status
        {
            get => _status;
            set { _status = value; OnPropertyChanged(); }
        }

        public int Priority
        {
            get => _priority;
            set { _priority = value; OnPropertyChanged(); }
        }

        public DateTime? StartDate
        {
            get => _startDate;
            set { _startDate = value; OnPropertyChanged(); }
        }

        public PomodoroSummaryModel PomoSummary
        {
            get => _pomoSummary;
            private set { _pomoSummary = value; OnPropertyChanged(); }
        }

        public static DisplayItemModel Build(TaskModel task, Section section, string projectName, bool canEdit)
        {
            var model = new DisplayItemModel { Section = section, ProjectName = projectName, CanEdit = canEdit, Enable = canEdit };
            model.SetTask(task);
            return model;
        }

        public static DisplayItemModel Build(TaskDetailItemModel item, TaskModel task, Section section, bool canEdit)
        {
            return new DisplayItemModel
            {
                Id = item.id,
                TaskId = task.id,
                Type = DisplayType.Subtask,
                ProjectId = task.projectId,
                Title = item.title,
                Status = item.status,
                StartDate = item.startDate,
                IsAllDay = true,
                Priority = task.priority,
                SortOrder = item.sortOrder,
                Section = section,
                CanEdit = canEdit,
                Enable = canEdit
            };
        }

        /// <summary>
        /// Takes the stored values of the row's task (a task row only).
        /// </summary>
        public void SetTask(TaskModel task)
        {
            Id = task.id;
            TaskId = task.id;
            Type = DisplayType.Task;
            ProjectId = task.projectId;
            Kind = task.kind;
            Content = task.content;
            Title = task.title;
            Status = task.status;
            Priority = task.priority;
            StartDate = task.startDate;
            DueDate = task.dueDate;
            IsAllDay = task.isAllDay;
            SortOrder = task.sortOrder;
            Tags = TagSerializer.FromJsonContent(task.tag).Concat(TagParser.ParseTags(task.title))
                .Distinct().Select(tag => new TagViewModel { Tag = tag }).ToList();
            OnPropertyChanged(nameof(Tags));
        }

        /// <summary>
        /// A copy of the row's values, without its listeners (for the row shown while dragging).
        /// </summary>
        public static DisplayItemModel Copy(DisplayItemModel origin)
        {
            if (origin == null) return null;
            return new DisplayItemModel
            {
                Id = origin.Id, TaskId = origin.TaskId, Type = origin.Type, ProjectId = origin.ProjectId,
                ProjectName = origin.ProjectName, TeamId = origin.TeamId, Kind = origin.Kind, Content = origin.Content,
                IsAllDay = origin.IsAllDay, DueDate = origin.DueDate, SortOrder = origin.SortOrder, Section = origin.Section,
                TaskIds = origin.TaskIds == null ? null : new List<string>(origin.TaskIds), Tags = origin.Tags, CanEdit = origin.CanEdit,
                Enable = origin.Enable, IsHabit = origin.IsHabit, Title = origin.Title, Status = origin.Status,
                Priority = origin.Priority, StartDate = origin.StartDate, PomoSummary = origin.PomoSummary
            };
        }

        /// <summary>
        /// Loads the task's focus summary; true when it has focus time or an estimate to show.
        /// </summary>
        public async Task<bool> GetPomoSummary()
        {
            if (!IsTaskOrNote) return false;
            var summary = await PomoSummaryDao.GetPomoByTaskId(Id);
            PomoSummary = summary;
            return summary != null && (summary.count > 0 || summary.duration > 0 || summary.estimatedPomo > 0);
        }
    }
}
