using System;
using System.Threading.Tasks;
using gartaVia.Dal;
using gartaVia.Models;

namespace gartaVia.ViewModels
{
    /// <summary>
    /// The task that the detail shows and edits. ToTaskModel writes the edits over the stored row.
    /// </summary>
    public class TaskDetailViewModel : BaseViewModel
    {
        private int _status;
        private string _kind = "TEXT";
        private DateTime? _startDate;
        private DateTime? _dueDate;
        private bool? _isAllDay;
        private int? _progress;
        private string _title;
        private int _priority;

        public TaskDetailViewModel()
        {
        }

        public TaskDetailViewModel(TaskModel task)
        {
            Id = task._Id;
            TaskId = task.id;
            ProjectId = task.projectId;
            _status = task.status;
            _kind = string.IsNullOrEmpty(task.kind) ? "TEXT" : task.kind;
            _startDate = task.startDate;
            _dueDate = task.dueDate;
            _isAllDay = task.isAllDay;
            _progress = task.progress;
            _title = task.title;
            _priority = task.priority;
            Content = task.content;
            Desc = task.desc;
            CommentCount = task.commentCount;
            RepeatFlag = task.repeatFlag;
            RepeatFrom = task.repeatFrom;
            RemindTime = task.remindTime;
            Assignee = task.assignee;
            Deleted = task.deleted;
            Reminders = task.reminders;
            Attachments = task.attachments;
        }

        /// <summary>
        /// The local row id (_Id) of the task.
        /// </summary>
        public int Id { get; set; }

        public string TaskId { get; set; }

        public string ProjectId { get; set; }

        public int Status
        {
            get { return _status; }
            set { _status = value; OnPropertyChanged(); }
        }

        public string Kind
        {
            get { return _kind; }
            set { _kind = value; OnPropertyChanged(); }
        }

        public DateTime? StartDate
        {
            get { return _startDate; }
            set { _startDate = value; OnPropertyChanged(); }
        }

        public DateTime? DueDate
        {
            get { return _dueDate; }
            set { _dueDate = value; OnPropertyChanged(); }
        }

        public bool? IsAllDay
        {
            get { return _isAllDay; }
            set { _isAllDay = value; OnPropertyChanged(); }
        }

        public int? Progress
        {
            get { return _progress; }
            set { _progress = value; OnPropertyChanged(); }
        }

        public string Title
        {
            get { return _title; }
            set { _title = value; OnPropertyChanged(); }
        }

        public int Priority
        {
            get { return _priority; }
            set { _priority = value; OnPropertyChanged(); }
        }

        public string Content { get; set; }

        public string Desc { get; set; }

        public string CommentCount { get; set; }

        public string RepeatFlag { get; set; }

        public string RepeatFrom { get; set; }

        public DateTime? RemindTime { get; set; }

        public string Assignee { get; set; }

        public int Deleted { get; set; }

        public TaskReminderModel[] Reminders { get; set; }

        public AttachmentModel[] Attachments { get; set; }

        /// <summary>
        /// A new, open text task with no date and no id yet, for the add form of the calendar.
        /// </summary>
        public static TaskDetailViewModel BuildInitModel()
        {
            return new TaskDetailViewModel
            {
                Status = 0,
                Kind = "TEXT",
                IsAllDay = true,
                Progress = 0,
                Title = string.Empty,
                Content = string.Empty,
                Desc = string.Empty
            };
        }

        /// <summary>
        /// The stored task with the edits of the detail written over it; a task that is not stored
        /// yet starts from an empty row. Null when the model has no task id.
        /// </summary>
        public static async Task<TaskModel> ToTaskModel(TaskDetailViewModel model)
        {
            if (string.IsNullOrEmpty(model?.TaskId))
            {
                return null;
            }
            var task = await TaskDao.GetThinTaskById(model.TaskId) ?? new TaskModel { id = model.TaskId };
            task.projectId = model.ProjectId;
            task.title = model.Title;
            task.content = model.Content;
            task.desc = model.Desc;
            task.kind = model.Kind;
            task.status = model.Status;
            task.priority = model.Priority;
            task.startDate = model.StartDate;
            task.dueDate = model.DueDate;
            task.isAllDay = model.IsAllDay;
            task.progress = model.Progress;
            task.repeatFlag = model.RepeatFlag;
            task.repeatFrom = model.RepeatFrom;
            task.remindTime = model.RemindTime;
            task.assignee = model.Assignee;
            task.commentCount = model.CommentCount;
            task.deleted = model.Deleted;
            task.reminders = model.Reminders;
            task.attachments = model.Attachments;
            return task;
        }
    }
}
