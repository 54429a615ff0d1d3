/*
 * Wraps one row of a task list for data binding, and the same type also serves as a section header
 * row and as a "load more" row, picked by which constructor or factory builds it. Public
 * properties raise change notifications, while constructors and Copy often write the private
 * backing members directly, which raises none. Visibility values are kept as the strings Visible,
 * Collapsed or Hidden, and a null backing value reads as Collapsed. UpdateOrInsertTask and
 * UpdateOrInsertTaskWithTask turn the view state back into a TaskModel, merge it with the stored
 * row, save it through the shared TaskDao and may record a sync status. DeleteTask removes the row
 * by its local integer key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using gartaVia.Dal;
using gartaVia.Models;
using gartaVia.Util;
using gartaVia.Util.DateParser;
using gartaVia.Util.Provider;

namespace gartaVia.ViewModels
{
    [Serializable]
    public class TaskViewModel : BaseViewModel
    {
        /// <summary>
        /// These strings are handed straight to bindings as visibility values; every visibility
        /// getter below returns Collapsed while its backing value is null.
        /// </summary>
        public const string Visible = "Visible";
        public const string Collapsed = "Collapsed";
        public const string Hidden = "Hidden";

        /// <summary>
        /// Kind values; the TaskModel constructor shows TEXT in KindShow for any task whose status
        /// is not 0.
        /// </summary>
        public const string TEXT = "TEXT";
        public const string CHECKLIST = "CHECKLIST";
        /// <summary>
        /// Static, so every instance saves and deletes through this one DAO object.
        /// </summary>
        public static TaskDao taskDataService = new TaskDao();

        private bool isLabel;

        /// <summary>
        /// Set only by the TaskModel constructor and passed along by Copy.
        /// </summary>
        private TaskModel originalTaskModel { get; set; }
        private TaskServerModel originalTaskServerModel{get;set;}

        /// <summary>
        /// _Id is the local integer key that DeleteTask uses, while id is the string key used for
        /// lookups and saves; header rows put the section ordinal in id.
        /// </summary>
        public int _Id { get; set; }

        public string id { get; set; }

        /// <summary>
        /// These private auto-properties are the backing stores for the notifying public properties
        /// below, so assigning them directly changes state without notifying bindings.
        /// </summary>
        private string content { get; set; }

        private string avatarUrl { get; set; }

        public int ProjectId { get; set; }

        public Section Section { get; set; }

        public string Assignee { get; set; }

        public string RepeatFrom { get; set; }

        public string ProjectsId { get; set; }

        public long sortOrder { get; set; }

        public int deleted { get; set; }

        /// <summary>
        /// Nullable; the TaskModel constructor treats null as not all-day when it decides reminder
        /// visibility.
        /// </summary>
        public bool? isAllDay { get; set; }

        public string reminder { get; set; }
        public TaskReminderModel[] reminders { get; set; }
        public AttachmentModel[] attachments { get; set; }

        public DateTime startDate { get; set; }

        /// <summary>
        /// Holds default(DateTime) when the source task has no due date; it is passed on to
        /// Utils.UpdateDueDate when saving.
        /// </summary>
        public DateTime dueDate { get; set; }

        public DateTime remindTime { get; set; }

        private DateTime completedTime { get; set; }

        private string kind { get; set; }

        private string kindShow { get; set; }

        private string color { get; set; }

        private string desc { get; set; }

        public int priority { get; set; }

        public int status { get; set; }

        private bool isClassifyOpen { get; set; }

        private string title { get; set; }

        private int num { get; set; }

        private string classifyVisibility { get; set; }

        private string itemVisibility { get; set; }

        private string repertVisibility { get; set; }

        private string reminderVisibility { get; set; }

        private string attachmentVisibility { get; set; }

        private string repeatFlag { get; set; }

        private string commentCount { get; set; }

        private bool isLoadMore { get; set; }

        TaskViewModel innerTaskViewModel { get; set; }

        /// <summary>
        /// Each constructor points this at the instance itself, and the StartDate, Priority and
        /// Status setters also raise its change event, so bindings that go through this property
        /// re-read the whole item when one of those changes.
        /// </summary>
        public TaskViewModel InnerTaskViewModel
        {
            get { return innerTaskViewModel; }
            set { innerTaskViewModel = value; OnPropertyChanged("InnerTaskViewModel"); }
        }

        private string textBoxVisibility { get; set; }

        private string textBlockVisibility { get; set; }

        private string dropLineVisibility { get; set; }

        private string dropLineVerticalAlignment { get; set; }
		public long SortOrderInDate { get; set; }


        private bool isEnable = true;
        public bool IsEnable { get { return this.isEnable; } set { this.isEnable = value; this.OnPropertyChanged("IsEnable"); } }

        public bool IsLabel { get { return isLabel; } set { isLabel = value; OnPropertyChanged("IsLabel"); } }

        public string Content { get { return content; } set { content = value; OnPropertyChanged("Content"); } }

        public string Title { get { return title; } set { title = value; OnPropertyChanged("Title"); } }

        /// <summary>
        /// A null URL reads as an empty string, so bindings never receive null.
        /// </summary>
        public string AvatarUrl { get { if (avatarUrl == null) { return ""; } else { return avatarUrl; } } set { avatarUrl = value; OnPropertyChanged("AvatarUrl"); } }

        public string Desc { get { return desc; } set { desc = value; OnPropertyChanged("Desc"); } }

        public int Deleted { get { return deleted; } set { deleted = value; OnPropertyChanged("Deleted"); } }

        public string RepeatFlag { get { return repeatFlag; } set { repeatFlag = value; OnPropertyChanged("RepeatFlag"); } }

        public string Kind { get { return kind; } set { kind = value; OnPropertyChanged("Kind"); } }

        public DateTime StartDate { get { return startDate; } set { startDate = value; OnPropertyChanged("StartDate"); OnPropertyChanged("InnerTaskViewModel"); } }

        public DateTime CompletedTime { get { return completedTime; } set { completedTime = value; OnPropertyChanged("CompletedTime"); } }

        public string KindShow { get { return kindShow; } set { kindShow = value; OnPropertyChanged("KindShow"); } }

        /// <summary>
        /// A null color reads as "Transparent".
        /// </summary>
        public string Color { get { if (color == null) { return "Transparent"; } else { return color; } } set { color = value; OnPropertyChanged("Color"); } }

        public int Num { get { return num; } set { num = value; OnPropertyChanged("Num"); } }

        public int Priority { get { return priority; } set { priority = value; OnPropertyChanged("Priority"); OnPropertyChanged("InnerTaskViewModel"); } }

        public int Status { get { return status; } set { status = value; OnPropertyChanged("Status"); OnPropertyChanged("InnerTaskViewModel"); } }

        public string ClassifyVisibility { get { if (classifyVisibility == null) { return Collapsed; } else { return classifyVisibility; } } set { classifyVisibility = value; OnPropertyChanged("ClassifyVisibility"); } }

        public string ItemVisibility { get { if (itemVisibility == null) { return Collapsed; } else { return itemVisibility; } } set { itemVisibility = value; OnPropertyChanged("ItemVisibility"); } }

        public string RepertVisibility { get { if (repertVisibility == null) { return Collapsed; } else { return repertVisibility; } } set { repertVisibility = value; OnPropertyChanged("RepertVisibility"); } }

        public string ReminderVisibility { get { if (reminderVisibility == null) { return Collapsed; } else { return reminderVisibility; } } set { reminderVisibility = value; OnPropertyChanged("ReminderVisibility"); } }

        public string AttachmentVisibility { get { if (attachmentVisibility == null) { return Collapsed; } else { return attachmentVisibility; } } set { attachmentVisibility = value; OnPropertyChanged("AttachmentVisibility"); } }

        public bool IsClassifyOpen { get { return isClassifyOpen; } set { isClassifyOpen = value; OnPropertyChanged("IsClassifyOpen"); } }

        public bool IsLoadMore { get { return isLoadMore; } set { isLoadMore = value; OnPropertyChanged("IsLoadMore"); } }

        public string TextBoxVisibility { get { if (textBoxVisibility == null) { return Collapsed; } else { return textBoxVisibility; } } set { textBoxVisibility = value; OnPropertyChanged("TextBoxVisibility"); } }

        public string TextBlockVisibility { get { if (textBlockVisibility == null) { return Collapsed; } else { return textBlockVisibility; } } set { textBlockVisibility = value; OnPropertyChanged("TextBlockVisibility"); } }


        /// <summary>
        /// When the field is null, the getter returns a new empty list without storing it, so the
        /// field stays null.
        /// </summary>
        public List<HithIndexModel> checkListHighIndexList = new List<HithIndexModel>();
        public List<HithIndexModel> CheckListHighIndexList
        {
            get
            {
                if (this.checkListHighIndexList == null)
                {
                    return new List<HithIndexModel>();
                }
                else
                {
                    return checkListHighIndexList;
                }
            }
            set
            {
                this.checkListHighIndexList = value;
                OnPropertyChanged("CheckListHighIndexList");
            }
        }
        public string DropLineVisibility { get { if (dropLineVisibility == null) { return Collapsed; } else { return dropLineVisibility; } } set { dropLineVisibility = value; OnPropertyChanged("DropLineVisibility"); } }

        public string DropLineVerticalAlignment { get { return dropLineVerticalAlignment; } set { dropLineVerticalAlignment = value; OnPropertyChanged("DropLineVerticalAlignment"); } }

        /// <summary>
        /// Runs first for object initializers too, so Copy and BuildLoadMore both get the
        /// self-reference before their own assignments.
        /// </summary>
        public TaskViewModel()
        {
            InnerTaskViewModel = this;
        }

        /// <summary>
        /// Makes a shallow copy of a chosen subset of members, mostly through the backing fields,
        /// so only the two text visibilities raise notifications. Members not listed, such as
        /// sortOrder, dueDate, desc, deleted, repeatFlag, reminders and attachments, keep their
        /// defaults. The visibilities are read through their getters, so a null on the origin
        /// becomes an explicit "Collapsed" on the copy.
        /// </summary>
        public static TaskViewModel Copy(TaskViewModel origin)
        {
            return new TaskViewModel
            {
                _Id = origin._Id,
                id = origin.id,
                title = origin.title,
                originalTaskModel = origin.originalTaskModel,
                num = origin.num,
                kind = origin.kind,
                isLabel = origin.isLabel,
                itemVisibility = origin.itemVisibility,
                Section = origin.Section,
                classifyVisibility = origin.classifyVisibility,
                Assignee = origin.Assignee,
                color = origin.color,
                priority = origin.priority,
                isAllDay = origin.isAllDay,
                startDate = origin.startDate,
                repertVisibility = origin.repertVisibility,
                kindShow = origin.kindShow,
                content = origin.content,
                RepeatFrom = origin.RepeatFrom,
                remindTime = origin.remindTime,
                TextBoxVisibility = origin.TextBoxVisibility,
                TextBlockVisibility = origin.TextBlockVisibility,
                ProjectId = origin.ProjectId,
                ProjectsId = origin.ProjectsId,
                status = origin.status,
                avatarUrl = origin.avatarUrl,
                commentCount = origin.commentCount,
            };
        }
        /// <summary>
        /// Builds a task row from a stored TaskModel, mapping its fields across and then working
        /// out which icons and editors are visible from the task's status, dates and counts.
        /// </summary>
        public TaskViewModel(TaskModel task)
        {
            originalTaskModel = task;

            _Id = task._Id;
            id = task.id;
            sortOrder = task.sortOrder;
            color = task.Color;
            Content = task.content;
            Desc = task.desc;
            priority = task.priority;
            ProjectId = task.projectintId;
            ProjectsId = task.projectId;
            title = task.title;
            reminder = task.reminder;
            reminders = task.reminders;
            attachments = task.attachments;
            status = task.status;
            // A missing date becomes default(DateTime), 0001-01-01, so later checks on these
            // properties see that value rather than null.
            StartDate = ((task.startDate == null ? default(DateTime) : task.startDate.Value));
            dueDate = ((task.dueDate == null ? default(DateTime) : task.dueDate.Value));
            CompletedTime = ((task.completedTime == null ? default(DateTime) : task.completedTime.Value));
            Kind = task.kind;
            // Example: a CHECKLIST task with status 0 shows CHECKLIST, and the same task with any
            // other status shows TEXT.
            KindShow = task.status == 0 ? task.kind : ViewModels.TaskViewModel.TEXT;
            Deleted = task.deleted;
            RepeatFlag = task.repeatFlag;
            RepeatFrom = task.repeatFrom;
            isAllDay = task.isAllDay;
            Assignee = task.assignee;
            commentCount = task.commentCount;
            this.ItemVisibility = ViewModels.TaskViewModel.Visible;
            isLoadMore = false;
            if (task.status == 0)
            {
                // The repeat marker appears only for uncompleted tasks whose flag is non-empty,
                // not "FREQ=NONE", and for which Utils.RRule2NextDateTime does not return
                // DateTime.MinValue from StartDate.
                if ("" != RepeatFlag && null != RepeatFlag && "FREQ=NONE" != RepeatFlag)
                {
                    if (Utils.RRule2NextDateTime(RepeatFlag, StartDate) != DateTime.MinValue)
                    {
                        RepertVisibility = ViewModels.TaskViewModel.Visible;
                    }
                }
            }
            if (task.status == 0)
            {
                // First reminder rule: an uncompleted task that is either timed (isAllDay false or
                // null) or has reminders, and whose start lies in the future. For example, a timed
                // task starting tomorrow at 9:00 shows the marker.
                if (!(task.isAllDay ?? false) || task.reminderCount > 0)
                {
                    if (!Utils.IsEmptyDate(task.startDate))
                    {
                        if (task.startDate.Value > DateTime.Now)
                        {
                            ReminderVisibility = ViewModels.TaskViewModel.Visible;
                        }
                    }
                }
            }
            if (task.status == 0)
            {
                // Second rule: a separate remind time that is set, differs from the start and is
                // still in the future. Both rules only ever set Visible, so the marker shows if
                // either rule matches.
                if (!Utils.IsEmptyDate(task.remindTime) && !Utils.IsEmptyDate(task.startDate))
                {
                    if (task.startDate != task.remindTime)
                    {
                        if (task.remindTime > DateTime.Now)
                        {
                            ReminderVisibility = ViewModels.TaskViewModel.Visible;
                        }
                    }
                }
            }
            if (task.attachmentCount > 0)
            {
                AttachmentVisibility = ViewModels.TaskViewModel.Visible;
            }
            // A blank title shows the editable text box in place of the text block, so a new or
            // empty task opens ready for typing.
            if (string.IsNullOrWhiteSpace(Title))
            {
                TextBlockVisibility = Collapsed;
                TextBoxVisibility = Visible;
            }
            else
            {
                TextBlockVisibility = Visible;
                TextBoxVisibility = Collapsed;
            }
            InnerTaskViewModel = this;
        }

        /// <summary>
        /// Header row for a section: id holds the section ordinal as a string, Title holds the
        /// section name, Num holds the count passed in, and the row starts expanded.
        /// </summary>
        public TaskViewModel(Section section, int num = 0)
        {
            isLabel = true;
            Section = section;
            ClassifyVisibility = Visible;
            id = section.Ordinal.ToString();
            Title = section.Name;
            IsClassifyOpen = true;
            Num = num;
            InnerTaskViewModel = this;
            isLoadMore = false;
        }

        public static TaskViewModel BuildLoadMore()
        {
            // isLoadMore is set through its field, so no notification fires, and IsLabel goes
            // through the setter.
            var taskViewModel = new TaskViewModel { isLoadMore = true, IsLabel = false };
            taskViewModel.InnerTaskViewModel = taskViewModel;
            taskViewModel.Section = Section.Completed;
            return taskViewModel;
        }

        //Assignee

        private async void getAvatarImg(string assignee, string projectId)
        {
            // Looks up the assignee's cached profile by numeric user id. If none is cached, it
            // fetches the project's share users, caches each one that has a userCode and takes the
            // avatar of the one whose userId matches. long.Parse throws on a non-numeric assignee,
            // and since the method is async void, callers cannot await it or catch that exception.
            var dbInfo = await Dal.UserPublicProfilesDao.GetUserInfoDBByuserIdAsync(long.Parse(assignee));
            if (dbInfo != null)
            {
                AvatarUrl = dbInfo.avatarUrl;
            }
            else
            {
                var shareUsers = await Utils.GetShareUserList(projectId);
                // Each share user with a userCode is written to the profile table, not only the
                // match, so later lookups for other users can hit the cache.
                if (shareUsers.Count != 0)
                {
                    foreach (var item in shareUsers)
                    {
                        if (item.userCode != null)
                        {
                            await Dal.UserPublicProfilesDao.UpdateOrInsertUserInfoDBByuserCodeAsync(new UserPublicProfilesModel(item));

                            if (item.userId.ToString() == assignee)
                            {
                                AvatarUrl = item.avatarUrl;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Inserts a fresh TaskModel built from the view state through TaskDao.InsertTask and
        /// returns it. Unlike UpdateOrInsertTask, it does not copy dueDate, completedTime,
        /// remindTime or etag, and it records no sync status.
        /// </summary>
        public async Task<TaskModel> CreateTask()
        {
            var task = new TaskModel();
            task._Id = _Id;
            // A GUID is generated first and replaced when the view already has an id.
            task.id = Utils.GetGuid();
            if (!string.IsNullOrEmpty(id)) task.id = id;
            task.content = Content;
            task.sortOrder = sortOrder;
            task.desc = Desc;
            task.projectId = ProjectsId;
            task.projectintId = ProjectId;
            task.priority = Priority;
            task.title = Title;
            task.status = Status;
            task.isAllDay = isAllDay;
            task.startDate = StartDate;
            task.kind = Kind;
            task.deleted = Deleted;
            task.repeatFlag = RepeatFlag;
            task.repeatFrom = RepeatFrom;
            task.reminder = reminder;
            task.assignee = Assignee;
            task.commentCount = commentCount;
            await TaskDao.InsertTask(task);
            return task;
        }

        /// <summary>
        /// Loads the stored row by id, builds a new TaskModel from the view state and merges in the
        /// values the view does not hold, then saves it with the DAO method chosen by projectId.
        /// Any exception is swallowed and reported as false.
        /// </summary>
        public async Task<bool> UpdateOrInsertTask(bool isNeedUpload = false, string fromProjectId = "", string type = "", string mode = "", bool addContentSyncStatus = true)
        {
            try
            {
                TaskModel originalTask = await Dal.TaskDao.QueryTaskListDBByIdAsync(id);
                var newTask = new TaskModel();
                newTask._Id = _Id;
                if (id == null || id == "")
                {
                    newTask.id = Utils.GetGuid();
                }
                else newTask.id = id;
                // A blank assignee in the view keeps the stored one. For example, with view "" and
                // stored "42", the result is "42"; with no stored row, it is null.
                newTask.assignee = string.IsNullOrWhiteSpace(Assignee) ? (originalTask != null ? originalTask.assignee : null) : Assignee;
                // The etag comes only from the stored row, because the view model does not keep
                // one.
                newTask.etag = originalTask != null ? originalTask.etag : null;
                newTask.content = Content;
                newTask.sortOrder = sortOrder;
                newTask.desc = Desc;
                newTask.projectId = ProjectsId;
                newTask.projectintId = ProjectId;
                newTask.priority = Priority;
                newTask.title = Title;
                newTask.status = Status;
                newTask.isAllDay = isAllDay;
                newTask.completedTime = CompletedTime;
                // dueDate is put on newTask before Utils.UpdateDueDate runs and before
                // newTask.startDate is set, so that call sees the view's due date, the stored row
                // and the new start date passed to it.
                newTask.dueDate = dueDate;
                newTask.dueDate = Utils.UpdateDueDate(originalTask, newTask, StartDate);
                newTask.startDate = StartDate;
                newTask.kind = Kind;
                newTask.deleted = Deleted;
                newTask.repeatFlag = RepeatFlag;
                newTask.repeatFrom = RepeatFrom;
                newTask.modifiedTime = DateTime.Now;
                newTask.remindTime = remindTime;
                newTask.commentCount = commentCount;
                // Checklist items are loaded and attached only when mode is "Content"; otherwise
                // newTask.items is left unset.
                if (mode == "Content")
                    newTask.items = (await TaskDetailItemViewModel.taskDetailItemDataService.GetTaskDetailItemListDBByTaskServerIDAsync(id)).ToArray();

                newTask.reminder = reminder;
                // Only an exact empty string takes this path, which records no sync status; a null
                // projectId goes to the project-based save below.
                if (newTask.projectId == "")
                {
                    await taskDataService.UpdateOrInsertModelListDBAsync(newTask);
                }
                else
                {
                    if (newTask.id == "")
                    {
                        newTask.id = Utils.GetGuid();
                    }
                    await taskDataService.UpdateOrInsertTaskByProjectsIdListDBAsync(newTask);
                    // When addContentSyncStatus is true, a sync-status entry with value 0 is
                    // recorded for the saved task's id after the project-based save.
                    if (addContentSyncStatus)
                    {
                        await SyncStatusDao.AddSyncStatus(newTask.id, 0);
                    }
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Follows the same steps as UpdateOrInsertTask but returns the saved model, or null on any
        /// exception. It also leaves modifiedTime and remindTime unset on the saved model.
        /// </summary>
        public async Task<TaskModel> UpdateOrInsertTaskWithTask(bool isNeedUpload = false, string fromProjectId = "", string type = "", string mode = "", bool addContentSyncStatus = true)
        {
            try
            {
                TaskModel originalTask = await Dal.TaskDao.QueryTaskListDBByIdAsync(id);
                var newTask = new TaskModel();
                newTask._Id = _Id;
                if (id == null || id == "")
                {
                    newTask.id = Utils.GetGuid();
                }
                else newTask.id = id;
                newTask.assignee = string.IsNullOrWhiteSpace(Assignee) ? (originalTask != null ? originalTask.assignee : null) : Assignee;
                newTask.etag = originalTask != null ? originalTask.etag : null;
                newTask.content = Content;
                newTask.sortOrder = sortOrder;
                newTask.desc = Desc;
                newTask.projectId = ProjectsId;
                newTask.projectintId = ProjectId;
                newTask.priority = Priority;
                newTask.title = Title;
                newTask.status = Status;
                newTask.isAllDay = isAllDay;
                newTask.completedTime = CompletedTime;
                newTask.dueDate = dueDate;
                newTask.dueDate = Utils.UpdateDueDate(originalTask, newTask, StartDate);
                newTask.startDate = StartDate;
                newTask.kind = Kind;
                newTask.deleted = Deleted;
                newTask.repeatFlag = RepeatFlag;
                newTask.repeatFrom = RepeatFrom;
                newTask.commentCount = commentCount;
                if (mode == "Content")
                    newTask.items = (await TaskDetailItemViewModel.taskDetailItemDataService.GetTaskDetailItemListDBByTaskServerIDAsync(id)).ToArray();

                newTask.reminder = reminder;
                if (newTask.projectId == "")
                {
                    await taskDataService.UpdateOrInsertModelListDBAsync(newTask);
                }
                else
                {
                    if (newTask.id == "")
                    {
                        newTask.id = Utils.GetGuid();
                    }
                    await taskDataService.UpdateOrInsertTaskByProjectsIdListDBAsync(newTask);
                    if (addContentSyncStatus)
                    {
                        await SyncStatusDao.AddSyncStatus(newTask.id, 0);
                    }
                }
                // Returns the model that was saved, including the GUID generated when the view had
                // no id.
                return newTask;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Runs the delete on the thread pool, keyed by the local _Id rather than the string id,
        /// and turns any exception into false.
        /// </summary>
        public async Task<bool> DeleteTask()
        {
            return await Task.Run(async () =>
            {
                try
                {
                    return await taskDataService.DeleteModelListDBAsync(this._Id);
                }
                catch (Exception)
                {
                    return false;
                }
            });
        }
    }
}
