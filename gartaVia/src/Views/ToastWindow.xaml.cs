/*
 * Shows a reminder popup for one due task near the bottom right of the work area, logs it and may
 * play a system sound. Closing reloads the task from the database and either marks it completed
 * or, for a repeating task, saves a completed copy and moves the stored task to its next
 * occurrence. Picking a remind-later option instead moves originalTask's dueDate forward, adds it
 * to App._TaskDueList and saves its reminder time. Both paths record a sync status, post refresh,
 * content-change and sync events on the default bus, then close the window.
 */
using EventBus;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using GaldeTo;
using gartaVia.Dal;
using gartaVia.Event;
using gartaVia.Models;
using gartaVia.Util;
using gartaVia.ViewModels;

namespace gartaVia.Views
{
    /// <summary>
    /// ToastWindow.xaml 的交互逻辑
    /// </summary>
    public partial class ToastWindow : Window
    {
        private TaskDueModel originalTask = new TaskDueModel();
        private SimpleEventBus eventBus = SimpleEventBus.GetDefaultEventBus();


        /// <summary>
        /// Option order must match the indexes in chooseRemindLaterComboBox_SelectionChanged: 15
        /// minutes, 1 hour, 3 hours, tomorrow. The labels come from application resources when the
        /// field is initialized.
        /// </summary>
        private ObservableCollection<ComboBoxItem> chooseRemindLaterComboBoxItemList = new ObservableCollection<ComboBoxItem>() {
            new ComboBoxItem(){Content= "15 " + Application.Current.FindResource("Public_Minutes").ToString()},
            new ComboBoxItem(){Content= "1 " + Application.Current.FindResource("Public_Hour").ToString()},
            new ComboBoxItem(){Content= "3 " + Application.Current.FindResource("Public_Hours").ToString()},
            new ComboBoxItem(){Content= Application.Current.FindResource("Public_Tomorrow").ToString()}
        };

        private bool isDueDateChanged = false;

        public ToastWindow()
        {
            InitializeComponent();
        }
        public ToastWindow(TaskDueModel task)
        {
            InitializeComponent();
            // originalTask is also the DataContext, so the remind-later handler changes the same
            // object the window is bound to.
            originalTask = task;
            this.DataContext = task;
            // The right edge lines up with the work area; Top sits 230 pixels above its bottom,
            // e.g. a height of 1040 gives 810.
            this.Left = SystemParameters.WorkArea.Width - this.Width;
            this.Top = SystemParameters.WorkArea.Height - 130 - 100;
            LogUtils.AddToastLog(task);
            if (Resource.LocalSettings.Settings.EnableRingtone)
            {
                System.Media.SystemSounds.Exclamation.Play();
            }

            this.chooseRemindLaterComboBox.ItemsSource = chooseRemindLaterComboBoxItemList;


        }


        /// <summary>
        /// Only opens the drop-down; choosing an entry there runs the remind-later handler.
        /// </summary>
        private void remindLaterButton_Click(object sender, RoutedEventArgs e)
        {
            //也是跳出选择提醒的ComboBox
            this.chooseRemindLaterComboBox.IsDropDownOpen = true;


        }


        private async void closeButton_Click(object sender, RoutedEventArgs e)
        {
            //执行复选框的逻辑，若是重复的，生成下一个副本
            var db = await TaskDao.QueryTaskListDBByIdAsync(originalTask.id);
            // The stored record, not originalTask, drives the completion logic below.
            var task = db;


           //日期要根据task来
            task.remindTime = null;
            // The next occurrence is counted from the popup task's dueDate, or from the stored
            // startDate when one is set.
            DateTime? useToRepeatDateTime = originalTask.dueDate;
            if (!Utils.IsEmptyDate(task.startDate))
            {
                useToRepeatDateTime = task.startDate;
            }
            //如果没有选择开始记时，就以当前时间开始计算，以设置开始时间为依据，如果今天选中了 RRule，那么应该是改动前的，-修改为今天的日期，否则会有问题
            if (task.repeatFrom == "1")
            {
                // With repeatFrom "1" the base moves to today and keeps its hour and minute, e.g.
                // a 09:15 start three days ago becomes today 09:15; with no date the base is now.
                if (!Utils.IsEmptyDate(useToRepeatDateTime))
                {
                    useToRepeatDateTime = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, useToRepeatDateTime.Value.Hour, useToRepeatDateTime.Value.Minute, 0);
                }
                else
                {
                    useToRepeatDateTime = DateTime.Now;
                }
            }
            var next = TaskDao.GetNextDate(task.repeatFlag, useToRepeatDateTime);
            bool isRepeatTask = false;
            // The task counts as repeating only if it has a repeatFlag, the next date is not empty
            // and that date falls on another calendar day than startDate.
            if (!string.IsNullOrEmpty(task.repeatFlag) && !Utils.IsEmptyDate(next))
            {
                if (next.Date != task.startDate.Value.Date)
                {
                    isRepeatTask = true;
                }
            }

            if (!isRepeatTask)
            {
                //2020年3月30日 更新
                task.completedTime = DateTime.Now;
                task.status = 2;
                await TaskDao.UpdateOrInsertTaskByIdListDBAsync(task);
            }
            else
            {
                // The copy records this occurrence as completed under a new id with an empty
                // repeatFlag, so it does not repeat, while the stored task keeps its id and moves
                // forward.
                var newTask = new TaskModel();
                newTask.title = task.title;

                newTask.content = task.content;
                newTask.Color = task.Color;
                newTask.sortOrder = task.sortOrder;
                newTask.priority = task.priority;
                newTask.projectId = task.projectId;
                newTask.reminder = task.reminder;

                newTask.status = 2;
                newTask.completedTime = System.DateTime.Now;
                newTask.startDate = task.startDate;
                newTask.kind = task.kind;
                newTask.deleted = task.deleted;
                newTask.id = Utils.GetGuid();
                newTask.repeatFlag = "";
                if (!Utils.IsEmptyDate(task.startDate) && task.dueDate.HasValue)
                {
                    // Keeps the start-to-due gap, e.g. start 09:00 and due 10:30 with next at
                    // tomorrow 09:00 gives due tomorrow 10:30.
                    task.dueDate = next + (task.dueDate.Value - task.startDate.Value);
                }
                task.startDate = next;
                #region copy and insert items 放外面
                task.remindTime = null;
                if (Utils.IsEmptyDate(task.startDate))
                {
                    task.deleted = 1;
                    await TaskDao.DeleteTaskToTrash(task);
                    await SyncStatusDao.AddTrashTaskStatus(task.id);
                }
                if (task.items == null)
                {
                    // Loads the checklist from the database when the record has none, so the copy
                    // below gets the items too.
                    task.items = (await TaskDetailItemViewModel.taskDetailItemDataService.GetTaskDetailItemListDBByTaskServerIDAsync(task.id)).ToArray();
                }
                if (task.reminders != null)
                {
                    task.reminders = (await TaskReminderDao.GetTaskReminderListDBByTaskServerIDAsync(task.id)).ToArray();
                }
                // The copied checklist, reminders and attachments are created for newTask's new
                // id.
                newTask.items = await Utils.CopyCheckListItem(newTask, task.items);
                newTask.reminders = await Utils.CopyReminderItem(newTask, task.reminders);
                newTask.attachments = await Utils.CopyAttachmentItem(newTask, task.id);

                // The new copy gets sync status code 4; the stored task gets code 0 after the
                // branch.
                await SyncStatusDao.AddSyncStatus(newTask.id, 4);
                await TaskDao.UpdateOrInsertTaskByIdListDBAsync(task);
                await TaskDao.UpdateOrInsertTaskByIdListDBAsync(newTask);
                #endregion
            }

            await SyncStatusDao.AddSyncStatus(task.id, 0);


            // Only this path sets ForeceRefresh on the refresh event.
            eventBus.Post(new RefreshListEvent() { ForeceRefresh = true }, TimeSpan.Zero);
            eventBus.Post(new TaskContentChangeEvent(), TimeSpan.Zero);
            eventBus.Post(new SyncEvent(true), TimeSpan.Zero);

            this.Close();
        }

        /// <summary>
        /// Any index outside 0–3 leaves dueDate unchanged but still saves and closes; e.g. at
        /// 14:50, index 1 gives 15:50.
        /// </summary>
        private async void chooseRemindLaterComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            this.isDueDateChanged = true;
            //目前：一共四个选项，间隔15分钟 1小时 3小时后 明天
            switch (this.chooseRemindLaterComboBox.SelectedIndex)
            {
                case 0:
                    this.originalTask.dueDate = DateTime.Now.AddMinutes(15);
                    break;
                case 1:
                    this.originalTask.dueDate = DateTime.Now.AddHours(1);
                    break;
                case 2:
                    this.originalTask.dueDate = DateTime.Now.AddHours(3);
                    break;
                case 3:
                    this.originalTask.dueDate = DateTime.Now.AddDays(1);
                    break;

            }
            // The task is added to App._TaskDueList with its new dueDate before it is written to
            // the database.
            App._TaskDueList.Add(this.originalTask);

            //存入数据库DB中！
            await TaskDao.UpdateTaskReminderTimeStatusByIdDBAsync(originalTask);

            //修改sync status
            await SyncStatusDao.AddSyncStatus(originalTask.id, 0);
            eventBus.Post(new RefreshListEvent(), TimeSpan.Zero);
            eventBus.Post(new TaskContentChangeEvent(), TimeSpan.Zero);
            eventBus.Post(new SyncEvent(true), TimeSpan.Zero);

            this.Close();
        }

        private async void statusCheckBox_CheckChanged(object sender, RoutedEventArgs e)
        {

        }
    }
}
