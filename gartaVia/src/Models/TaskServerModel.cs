/*
 * Describes one task record as flat settable properties. It is marked Serializable and is mapped
 * by SQLite-net, with two array members left out of the table mapping.
 */
using SQLite;
using System;

namespace gartaVia.Models
{
    [Serializable]
    public class TaskServerModel : BaseModel
    {
        public string id { get; set; }
        public string projectId { get; set; }
        public long sortOrder { get; set; }
        public string title { get; set; }
        public string content { get; set; }
        public string desc { get; set; }
        /// <summary>
        /// Nullable values such as startDate, isAllDay, completedTime and remindTime can stay null
        /// when unset, while modifiedTime and createdTime always hold some DateTime.
        /// </summary>
        public DateTime? startDate { get; set; }
        public string timeZone { get; set; }
        public bool? isAllDay { get; set; }
        public string reminder { get; set; }
        public DateTime? repeatFirstDate { get; set; }
        public string repeatFlag { get; set; }
        public DateTime? completedTime { get; set; }
        public string completedUserId { get; set; }
        public string repeatTaskId { get; set; }
        public int priority { get; set; }
        /// <summary>
        /// 0 未完成   2：完成
        /// </summary>
        public int status { get; set; }
        /// <summary>
        /// progress is nullable, so a task with no progress keeps null instead of 0.
        /// </summary>
        public int? progress { get; set; }

        public DateTime modifiedTime { get; set; }
        public string etag { get; set; }
        public int deleted { get; set; }
        public DateTime createdTime { get; set; }
        public DateTime? remindTime { get; set; }
        public string location { get; set; }
        /// <summary>
        /// 重复任务的设置规则：DATE_COMPLETION  ON_DRAG   ON_DATES
        /// DATE_COMPLETION：按任务完成日期
        /// ON_DRAG：按拖动日期
        /// ON_DATES：按截止日期
        /// </summary>
        public string repeatFrom { get; set; }

        /// <summary>
        /// 附件信息
        /// </summary>
        public string attachments { get; set; }
        /// <summary>
        /// 待处理评论数
        /// </summary>
        public string commentCount { get; set; }
        /// <summary>
        /// 指定人
        /// </summary>
        public string assignee { get; set; }
        public string userId { get; set; }
        public string kind { get; set; }
        /// <summary>
        /// 使用这个参数主要是为了防止有的子清单是从任务详情创建的没有在detail里面
        /// 所以在这里缓存一下子清单的信息以防丢失
        /// </summary>
        [Ignore]
        public TaskDetailItemModel[] items { get; set; }

        /// <summary>
        /// [Ignore] on both items and reminders keeps the two arrays out of the SQLite table, so
        /// they are not saved or loaded with the row.
        /// </summary>
        [Ignore]
        public TaskReminderModel[] reminders { get; set; }
    }
}
