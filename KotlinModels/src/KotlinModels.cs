/*
 * Plain data holders for tasks, their check items, reminders and due-date settings, plus records
 * for undoing a task deletion. The only behaviour is in TaskDeleteRecurrenceUndoEntity, which
 * copies a TaskDeleteUndoUpdateEntity field by field. DueDataResult pairs a revised DueDataModel
 * with the origin one and carries a BatchEditModel. In most classes the list fields start as empty
 * lists, while those on TASK and TaskDefaultReminderParams start as null.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace KotlinModels
{
    public class Attachment
    {
        public long uniqueId;
        public IntPtr id;
    }

    public class CheckItem
    {
        public long uniqueId;
        public int isChecked;
        public string id;
        public TTCalendar startDate;
        public TTCalendar completedDate;
    }

    /// <summary>
    /// Both lists start empty, so code reading reminders or exDate on a freshly built model gets
    /// zero items instead of a null reference.
    /// </summary>
    public class DueDataModel
    {
        public List<Reminder> reminders = new List<Reminder>();
        public string repeatFlag;
        public string repeatFrom;
        public string timeZone;
        public int isAllDay;
        public int isFloating;
        public int isClearDate;
        public TTCalendar startDate;
        public TTCalendar dueDate;
        public TTCalendar completedDate;
        public List<TTCalendar> exDate = new List<TTCalendar>();
        public TTCalendar repeatOriginStartDate;
    }

    public class BatchEditModel
    {
        public int isTimeUnified;
        public int isRepeatUnified;
        public int isReminderUnified;
    }

    /// <summary>
    /// revise and origin start null, while batchEditModel is created up front, so reading its flags
    /// never needs a null check.
    /// </summary>
    public class DueDataResult
    {
        public DueDataModel revise;
        public DueDataModel origin;
        public int isReminderChanged;
        public int onlyDateChanged;
        public BatchEditModel batchEditModel = new BatchEditModel();
    }

    public class TaskDeleteUndoUpdateEntity
    {
        public long id;
        public string sid;
        public int taskStatus;
        public TTCalendar startDate;
        public TTCalendar dueDate;
        public TTCalendar snoozeRemindTime;
        public TTCalendar repeatFirstDate;
        public string repeatFlag;
        public List<string> exDate = new List<string>();
    }

    /// <summary>
    /// The only constructor takes a source entity, so C# gives this class no parameterless
    /// constructor.
    /// </summary>
    public class TaskDeleteRecurrenceUndoEntity
    {
        public long id;
        public string sid;
        public int taskStatus;
        public TTCalendar startDate;
        public TTCalendar dueDate;
        public TTCalendar snoozeRemindTime;
        public TTCalendar repeatFirstDate;
        public string repeatFlag;
        public List<string> exDate = new List<string>();

        /// <summary>
        /// Passing null for undo throws NullReferenceException at the first field read, and a null
        /// undo.exDate makes ToList throw ArgumentNullException.
        /// </summary>
        public TaskDeleteRecurrenceUndoEntity(TaskDeleteUndoUpdateEntity undo)
        {
            id = undo.id;
            sid = undo.sid;
            taskStatus = undo.taskStatus;
            startDate = undo.startDate;
            dueDate = undo.dueDate;
            repeatFirstDate = undo.repeatFirstDate;
            snoozeRemindTime = undo.snoozeRemindTime;
            // ToList builds a new list, so adding or removing exception dates on either entity
            // later leaves the other unchanged, though both hold the same string objects. The
            // TTCalendar fields above are assigned, not copied.
            exDate = undo.exDate.ToList();
            repeatFlag = undo.repeatFlag;
        }
    }

    /// <summary>
    /// Each of the three lists starts empty, so a model with nothing recorded holds zero items
    /// rather than null.
    /// </summary>
    public class TaskDeletedUndoModel
    {
        public List<long> deleteIds = new List<long>();
        public List<string> deleteSids = new List<string>();
        public List<TaskDeleteUndoUpdateEntity> updateEntities = new List<TaskDeleteUndoUpdateEntity>();
    }

    public class Reminder
    {
        public long id;
        public string sid;
        public string userId;
        public long taskId;
        public string taskSid;
        public string duration;
        public Reminder()
        {
        }
    }

    /// <summary>
    /// Unlike DueDataModel, its lists are left null, so exDate, childIds, reminders and items need
    /// a null check before use.
    /// </summary>
    public class TASK
    {
        public long uniqueId;
        public long completedUserId;
        public long projectUid;
        public long sortOrder;
        public string id;
        public string projectId;
        public string parentId;
        public string attendId;
        public string repeatFlag;
        public string repeatTaskId;
        public string repeatFrom;
        public string kind;
        public string timeZone;
        public string userId;
        public List<string> exDate;
        public List<string> childIds;
        public List<Reminder> reminders;
        public List<CheckItem> items;
        public int taskStatus;
        public int isAllDay;
        public int isFloating;
        public int progress;
        public TTCalendar startDate;
        public TTCalendar dueDate;
        public TTCalendar completedDate;
        public TTCalendar repeatFirstDate;
        public TTCalendar recurringStartDate;
        public TTCalendar recurringDueDate;
        public TTCalendar tempStartDate;
        public TTCalendar tempDueDate;
        public TTCalendar modifiedTime;
        public TTCalendar snoozeRemindTime;
        public TASK()
        {
        }
    }

    /// <summary>
    /// Assigning this struct copies it, but both copies point to the same list objects, so changing
    /// a list's contents through one copy shows in the other.
    /// </summary>
    public struct TaskDefaultReminderParams
    {
        public List<string> defaultReminderDueTime;
        public List<string> defaultReminderAllDay;
    }
}
