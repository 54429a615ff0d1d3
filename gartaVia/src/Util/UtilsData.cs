using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using gartaVia.Dal;
using gartaVia.Models;
using gartaVia.Properties;
using gartaVia.Resource;
using gartaVia.Views;

namespace gartaVia.Util
{
    /// <summary>
    /// The signed-in account, its limits and the copies made for a repeated task.
    /// </summary>
    public static partial class Utils
    {
        #region ids and account

        /// <summary>
        /// The signed-in user's id (Settings: LoginUserId), 0 when no one is signed in.
        /// </summary>
        public static long GetCurrentUserId()
        {
            return long.TryParse(Settings.Default.LoginUserId, out var userId) ? userId : 0;
        }

        /// <summary>
        /// The id of the signed-in user's inbox: "inbox" and the user's id.
        /// </summary>
        public static string GetInboxId()
        {
            return "inbox" + Settings.Default.LoginUserId;
        }

        /// <summary>
        /// Stores the signed-in user's inbox when it is not stored yet, and keeps its local _Id in
        /// Settings.InBoxId. The server holds every account's inbox, so the list is not sent.
        /// </summary>
        public static async Task CreateInbox()
        {
            var inbox = await ProjectDao.QueryProjectListDbByIdAsync(GetInboxId()) ?? new ProjectModel
            {
                id = GetInboxId(),
                name = GetString("Left_Menu_Project_Inbox"),
                Isinbox = true,
                isOwner = true,
                userid = Settings.Default.LoginUserId,
                sortOrder = long.MinValue,
                sync_status = Constants.SyncStatus.SYNC_DONE.ToString()
            };
            await ProjectDao.UpdateOrInsertProjectListDbAsync(inbox);
            Settings.Default.InBoxId = inbox._Id;
            Settings.Default.Save();
        }

        /// <summary>
        /// The members of a shared list. No server call for them stands in this program, so they are
        /// the signed-in user and the stored profiles of the users that its tasks are assigned to.
        /// </summary>
        public static async Task<ObservableCollection<ShareUserMode>> GetShareUserList(string projectId)
        {
            var members = new ObservableCollection<ShareUserMode>();
            var userIds = new List<long> { GetCurrentUserId() };
            foreach (var assignee in await App.Connection.QueryScalarsAsync<string>(
                         "select distinct assignee from TaskModel where projectId = ? and deleted = 0", projectId))
            {
                if (long.TryParse(assignee, out var userId) && userId > 0 && !userIds.Contains(userId))
                {
                    userIds.Add(userId);
                }
            }

            foreach (var userId in userIds.Where(id => id > 0))
            {
                var profile = await UserPublicProfilesDao.GetUserInfoDBByuserIdAsync(userId);
                if (profile != null)
                {
                    members.Add(new ShareUserMode
                    {
                        userId = profile.userId, userCode = profile.userCode, username = profile.username,
                        displayName = profile.displayName, avatarUrl = profile.avatarUrl, isAccept = true
                    });
                }
                else if (userId == GetCurrentUserId())
                {
                    members.Add(new ShareUserMode
                    {
                        userId = userId, username = Settings.Default.LoginUserName,
                        avatarUrl = Settings.Default.LoginAvatarUrl, isAccept = true
                    });
                }
            }
            return members;
        }

        #endregion

        #region limits

        private const long AttachmentSizeLimit = 20 * 1024 * 1024;

        private static readonly Dictionary<Constants.LimitKind, long> FreeLimits = new Dictionary<Constants.LimitKind, long>
        {
            { Constants.LimitKind.ProjectNumber, 9 },
            { Constants.LimitKind.ProjectTaskNumber, 99 },
            { Constants.LimitKind.SubtaskNumber, 19 },
            { Constants.LimitKind.TaskAttachmentNumber, 99 },
            { Constants.LimitKind.AttachmentSize, AttachmentSizeLimit }
        };

        private static readonly Dictionary<Constants.LimitKind, long> ProLimits = new Dictionary<Constants.LimitKind, long>
        {
            { Constants.LimitKind.ProjectNumber, 299 },
            { Constants.LimitKind.ProjectTaskNumber, 999 },
            { Constants.LimitKind.SubtaskNumber, 199 },
            { Constants.LimitKind.TaskAttachmentNumber, 99 },
            { Constants.LimitKind.AttachmentSize, AttachmentSizeLimit }
        };

        /// <summary>
        /// How many attachments a free and a paid account may add in a day.
        /// </summary>
        private const int FreeDailyAttachments = 1;

        private const int ProDailyAttachments = 99;

        /// <summary>
        /// The account's limit of the kind (AttachmentSize in bytes): a paid account's when
        /// Settings.isPro says so, else a free one's.
        /// </summary>
        public static Task<long> GetUserLimit(Constants.LimitKind kind)
        {
            return Task.FromResult((Settings.Default.isPro ? ProLimits : FreeLimits)[kind]);
        }

        /// <summary>
        /// How many of count attachments may still be added today.
        /// </summary>
        public static async Task<int> GetResidueAttachmentCount(int count)
        {
            DateTime? today = DateTime.Today;
            var added = await App.Connection.Table<AttachmentModel>().Where(a => a.createdTime >= today).CountAsync();
            var limit = Settings.Default.isPro ? ProDailyAttachments : FreeDailyAttachments;
            return Math.Max(0, Math.Min(count, limit - added));
        }

        /// <summary>
        /// Shows the upgrade dialog; from names what asked for it ("list_count": the number of lists).
        /// </summary>
        public static void StartUpgrade(string from)
        {
            new UpgradeProDialog(GetString("Manage_Everything_Without_Limit_Title"),
                GetString("Manage_Everything_Without_Limit_Content_Project"))
            {
                Owner = Application.Current.MainWindow
            }.ShowDialog();
        }

        /// <summary>
        /// Shows the window that offers the new version.
        /// </summary>
        public static Task DownloadNewVersion()
        {
            new UpdateAppWindow { Owner = Application.Current.MainWindow }.ShowDialog();
            return Task.CompletedTask;
        }

        #endregion

        #region tasks

        /// <summary>
        /// The list's sort order by its name; an unknown or empty name gives SortType.__default.
        /// </summary>
        public static Constants.SortType LoadSortType(string sortType)
        {
            Enum.TryParse(sortType, out Constants.SortType result);
            return result;
        }

        /// <summary>
        /// The brush of a priority: 5 high, 3 medium, 1 low, any other none.
        /// </summary>
        public static SolidColorBrush GetPriorityColor(int priority)
        {
            return ThemeUtil.FindColorInResource(PriorityColorKey(priority)) as SolidColorBrush;
        }

        internal static string PriorityColorKey(int priority)
        {
            switch (priority)
            {
                case 5:
                    return "priority_high";
                case 3:
                    return "priority_medium";
                case 1:
                    return "priority_low";
                default:
                    return "priority_none";
            }
        }

        /// <summary>
        /// Copies of the checklist items for the task, stored with new ids.
        /// </summary>
        public static async Task<TaskDetailItemModel[]> CopyCheckListItem(TaskModel task, TaskDetailItemModel[] items)
        {
            var copies = (items ?? new TaskDetailItemModel[0]).Select(item => new TaskDetailItemModel
            {
                id = GetGuid(),
                title = item.title,
                status = item.status,
                sortOrder = item.sortOrder,
                startDate = item.startDate,
                TaskId = task._Id,
                TaskServerId = task.id
            }).ToList();
            if (copies.Count > 0)
            {
                await TaskDetailItemDao.BatchInsertChecklists(copies);
            }
            return copies.ToArray();
        }

        /// <summary>
        /// Copies of the reminders for the task, stored with new ids.
        /// </summary>
        public static async Task<TaskReminderModel[]> CopyReminderItem(TaskModel task, TaskReminderModel[] reminders)
        {
            var copies = (reminders ?? new TaskReminderModel[0]).Select(reminder => new TaskReminderModel
            {
                id = GetGuid(),
                trigger = reminder.trigger,
                taskserverid = task.id
            }).ToArray();
            foreach (var copy in copies)
            {
                await TaskReminderDao.UpdateOrInsertTaskRemindeModelListDbByIdAsync(copy);
            }
            return copies;
        }

        /// <summary>
        /// Copies for the task of the attachments of the task with the id sourceTaskId, stored with new
        /// ids and still naming the same file (refId) and local copy.
        /// </summary>
        public static async Task<AttachmentModel[]> CopyAttachmentItem(TaskModel task, string sourceTaskId)
        {
            var copies = (await AttachmentDao.GetTaskAttachments(sourceTaskId)).Select(attachment => new AttachmentModel
            {
                id = GetGuid(),
                refId = attachment.refId,
                taskId = task.id,
                fileName = attachment.fileName,
                localPath = attachment.localPath,
                fileType = attachment.fileType,
                size = attachment.size,
                createdTime = attachment.createdTime,
                downloadStatus = attachment.downloadStatus,
                sync_status = ((int)AttachmentModel.syncStatus.NEW).ToString()
            }).ToArray();
            foreach (var copy in copies)
            {
                await AttachmentDao.InsertAttachment(copy);
            }
            return copies;
        }

        /// <summary>
        /// The text without the flag at its end.
        /// </summary>
        public static string RemoveLastFlag(string text, string flag)
        {
            return text != null && text.EndsWith(flag) ? text.Substring(0, text.Length - flag.Length) : text;
        }

        #endregion
    }
}
