using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Threading;
using CalleBex;
using GaldeTo;
using gartaVia.Dal;
using gartaVia.Models;
using gartaVia.Resource;
using gartaVia.Util;
using gartaVia.Views;
using gartaVia.Views.Pomo;
using ObdaNo;

namespace gartaVia
{
    public partial class App
    {
        private static readonly DispatcherTimer ReminderTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(30) };

        private static DateTime _reminderCheckTime;

        private static PomoWindow _pomoWindow;

        /// <summary>
        /// The reminders snoozed in ToastWindow, kept until they fall due.
        /// </summary>
        public static TaskDueList _TaskDueList { get; } = new TaskDueList();

        /// <summary>
        /// From the main window's start, once: the table of the saved focus sessions, the focus
        /// operations the server has not had yet, the desktop widgets, and the check that shows each
        /// reminder when it falls due.
        /// </summary>
        internal static void StartFocus()
        {
            // The user signed in now (a sign-in makes a new main window). CalleBex keeps rows by user
            // and matches them with "UserId = ?", which never holds for null: signed out, the user is "".
            GlobalSettings.UserId = gartaVia.Properties.Settings.Default.LoginUserId ?? "";
            if (ReminderTimer.IsEnabled)
            {
                return;
            }
            _ = FocusSync.Push();
            OpenWidgets();
            _reminderCheckTime = DateTime.Now;
            ReminderTimer.Tick += (sender, e) => CheckReminders();
            ReminderTimer.Start();
        }

        static partial void OpenWidgets();

        static partial void ToggleWidget(bool grid);

        /// <summary>
        /// Shows the desktop calendar widget, or closes it when it is shown (Settings.ShowGridWidget).
        /// </summary>
        public static void ToggleGridWidget()
        {
            ToggleWidget(true);
        }

        /// <summary>
        /// Shows the desktop list widget, or closes it when it is shown (Settings.ShowProjectWidget).
        /// </summary>
        public static void ToggleProjectWidget()
        {
            ToggleWidget(false);
        }

        /// <summary>
        /// Shows the focus timer on <paramref name="focusId"/> (a task, or with
        /// <paramref name="isHabit"/> a habit; null keeps what it is on), starting the focus when
        /// <paramref name="start"/>, full screen and on top when <paramref name="immerse"/>.
        /// </summary>
        public static void StartPomo(string title, string focusId, bool isHabit, bool start, bool immerse)
        {
            if (_pomoWindow == null)
            {
                _pomoWindow = new PomoWindow();
                _pomoWindow.Closed += (sender, e) => _pomoWindow = null;
            }
            if (focusId != null)
            {
                _pomoWindow.SetFocus(title, focusId, isHabit);
            }
            _pomoWindow.SetImmerse(immerse);
            if (start)
            {
                _pomoWindow.Start();
            }
            _pomoWindow.Show();
            _pomoWindow.Activate();
        }

        public static void ResetPomoSetting()
        {
            _pomoWindow?.ResetSettings();
        }

        /// <summary>
        /// Writes the reminder times of the tasks not done, then shows those that fell due since the
        /// last check, with the snoozed ones, in ToastWindow or as a system notification.
        /// </summary>
        private static async void CheckReminders()
        {
            var now = DateTime.Now;
            var times = new List<ReminderTimeModel>();
            foreach (var task in await TaskDao.GetAllUncompletedTasks())
            {
                if (Utils.IsEmptyDate(task.startDate))
                {
                    continue;
                }
                foreach (var reminder in await TaskReminderDao.GetTaskReminderListDbByTaskServerIdAsync(task.id))
                {
                    var time = task.startDate.Value - Utils.TRIGGER2TimeSpan(reminder.trigger);
                    times.Add(new ReminderTimeModel(task.id, TaskDueList.TaskType, time.Ticks));
                }
            }
            await ReminderTimeDao.DeleteReminderTimeByType(TaskDueList.TaskType);
            await ReminderTimeDao.AddReminderTimes(times);
            var due = await TaskDueList.TakeDue(_reminderCheckTime, now);
            _reminderCheckTime = now;
            if (!LocalSettings.Settings.ShowReminder)
            {
                return;
            }
            foreach (var id in due.Select(d => d.EntityId).Distinct())
            {
                var task = await TaskDao.GetThinTaskById(id);
                if (task == null || task.status != 0 || task.deleted != 0)
                {
                    continue;
                }
                var model = new TaskDueModel
                {
                    id = task.id, title = task.title, content = task.content, repeatFlag = task.repeatFlag,
                    status = task.status, dueDate = task.startDate ?? now
                };
                if (!LocalSettings.Settings.ShowReminderInClient && SystemToastUtils.CheckSystemToastEnable())
                {
                    SystemToastUtils.Show(model);
                }
                else
                {
                    new ToastWindow(model).Show();
                }
            }
        }
    }
}
