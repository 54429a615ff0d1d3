/*
 * Drives the right-hand detail pane, switching it between a summary of several selected tasks and
 * the full editor for one task. For a multi-selection, UpdateMultipleSelectedView groups the tasks
 * by each property and shows the shared value or a neutral display. It records in the multiple*
 * fields whether due date, reminder and repeat rule are shared. onNavigate does the reverse for a
 * single TaskModel: it clears those fields, makes the task the current reviseTaskModel and rebinds
 * the controls to it. It then starts async checks on the task's project that can disable the page
 * or change the assignee display. TrySaveTask persists pending edits to reviseTaskModel, but only
 * while the single-task view is showing.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using gartaVia.Dal;
using gartaVia.Models;
using gartaVia.Util;
using SingleClickCheckBox = gartaVia.Util.SingleClickCheckBox;
using gartaVia.ViewModels;
using gartaVia.Converter;
using System;
using System.Windows.Input;
using System.Collections.ObjectModel;
using gartaVia.Views.CustomControl;
using NHotkey.Wpf;
using gartaVia.Properties;
using gartaVia.Service;
using CalleBex;
using File = System.IO.File;
using Path = System.IO.Path;

namespace gartaVia.Views
{
    public partial class RightDetailPage : Page, CenterListPage.TaskItemNavigateCallback
    {
        /// <summary>
        /// Each section groups the tasks by one property: one group means every task agrees and the
        /// shared value is shown, more than one means a neutral display. The list must not be
        /// empty, because taskList[0] is read whenever a group count is not above one. As async
        /// void it cannot be awaited, so callers return before the per-task reminder and share-user
        /// queries finish.
        /// </summary>
        private async void UpdateMultipleSelectedView(ObservableCollection<TaskViewModel> taskList)
        {
            // Paired with ChangeIsLoadData(false) at the end of this method, after every await, so
            // the whole update is bracketed.
            ChangeIsLoadData(true);
            taskDetailGrid.Visibility = Visibility.Visible;
            // onNavigate sets this back to null when a single task is shown.
            multipleSelectedList = taskList;
            detailMultipleSelectedGrid.Visibility = Visibility.Visible;
            detailMultipleSelectedTextBlock.Text = string.Format(Utils.GetString("You_Have_Chosen_Tasks"), taskList.Count);
            taskDetailCheckBox.Visibility = Visibility.Visible;
            taskDetailCheckBoxPathGrid.Visibility = Visibility.Collapsed;
            // onNavigate resets this cursor to null when a single task is loaded.
            TaskDetailAttachmentGrid.Cursor = Cursors.No;
            // Grouping compares the full DateTime, so two tasks on the same day at different times
            // form two groups and count as differing.
            var list = taskList.GroupBy(p => p.StartDate).ToList();
            if (list.Count > 1)
            {
                chooseTimePath.Fill = Utils.FindColorInResource("detail_icon_color");
                chooseTimeTextBlock.Foreground = Utils.FindColorInResource("detail_icon_color");
                chooseTimeTextBlock.Text = Application.Current.FindResource("Right_Set_Date").ToString();
                multipleIsSameDueDate = false;
            }
            else
            {
                // In this branch all tasks share one start date, so taskList[0] stands for the
                // whole selection.
                if (!Utils.IsEmptyDate(taskList[0].StartDate))
                {
                    // Only calendar dates are compared: a task due earlier today is not overdue
                    // and gets the future color.
                    if (taskList[0].StartDate.Date < DateTime.Now.Date)
                    {
                        chooseTimePath.Fill = Utils.FindColorInResource("detail_outdate_color");
                        chooseTimeTextBlock.Foreground = Utils.FindColorInResource("detail_outdate_color");
                    }
                    else
                    {
                        chooseTimePath.Fill = Utils.FindColorInResource("detail_future_color");
                        chooseTimeTextBlock.Foreground = Utils.FindColorInResource("detail_future_color");
                    }
                    chooseTimeTextBlock.Text = Utils.GetDueDateString(taskList[0].StartDate, taskList[0].isAllDay);
                }
                else
                {
                    chooseTimePath.Fill = Utils.FindColorInResource("detail_icon_color");
                    chooseTimeTextBlock.Foreground = Utils.FindColorInResource("detail_icon_color");
                    chooseTimeTextBlock.Text = Application.Current.FindResource("Right_Set_Date").ToString();
                }
                // Stored even when the shared date is empty, so multipleIsSameDueDate can be true
                // with an empty multipleDueDate.
                multipleIsAllDay = taskList[0].isAllDay;
                multipleDueDate = taskList[0].StartDate;
                multipleIsSameDueDate = true;
            }
            // Each task's reminders are reduced to one string of its triggers, concatenated in
            // sorted order, or "" when it has none. Tasks whose trigger sets match therefore give
            // equal strings whatever order the reminders were stored in.
            List<string> reminderStringList = new List<string>();
            foreach (var item in taskList)
            {
                // Reloaded from the local database by task id and written back onto the view
                // model, with one awaited query per task in sequence.
                item.reminders = (await TaskReminderDao.GetTaskReminderListDBByTaskServerIDAsync(item.id)).ToArray();
                if (item.reminders != null && item.reminders.Count()>0)
                {
                    List<TaskReminderModel> reminderList = item.reminders.OrderBy(p => p.trigger).ToList();
                    var sb = new StringBuilder();
                    foreach (var reminder in reminderList)
                    {
                        sb.Append(reminder.trigger);
                    }
                    reminderStringList.Add(sb.ToString());
                }
                else
                {
                    reminderStringList.Add("");
                }

            }
            // A single distinct string also covers the case where no task has any reminder.
            if (reminderStringList.GroupBy(p => p).ToList().Count() > 1)
            {
                multipleIsSameReminder = false;
            }
            else
            {
                multipleIsSameReminder = true;
            }
            var rruleList = taskList.GroupBy(p => p.RepeatFlag).ToList();
            if (rruleList.Count > 1)
            {
                multipleIsSameRRule = false;
                // The repeat display is hidden whenever the tasks' rules differ.
                repertGrid.Visibility = Visibility.Collapsed;
            }
            else
            {
                multipleIsSameRRule = true;
                // Null, empty and "RRULE:FREQ=NONE" all mean no repetition, so the repeat display
                // stays collapsed.
                if (taskList[0].RepeatFlag != null && taskList[0].RepeatFlag != "" && taskList[0].RepeatFlag != "RRULE:FREQ=NONE")
                {
                    repertGrid.Visibility = Visibility.Visible;
                }
                else
                {
                    repertGrid.Visibility = Visibility.Collapsed;
                }
            }

            var priorityList = taskList.GroupBy(p => p.Priority).ToList();
            if (priorityList.Count > 1)
            {
                // Mixed priorities show the high-priority icon in the none color, and -1 marks
                // that there is no common priority.
                chooseImportancePath.Data = (Application.Current.FindResource("ic_svg_path_priority_h") as System.Windows.Shapes.Path).Data;
                chooseImportancePath.Fill = Utils.FindColorInResource("priority_none");
                chooseImportancePriority = -1;
            }
            else
            {
                // The priority is matched as a string: 5 is high, 3 medium, 1 low, 0 none. Any
                // other value matches no case, so the icon and chooseImportancePriority keep their
                // previous state.
                string priority = taskList[0].Priority.ToString();
                switch (priority)
                {
                    case "5":
                        chooseImportancePath.Data = (Application.Current.FindResource("ic_svg_path_priority_h") as System.Windows.Shapes.Path).Data;
                        chooseImportancePath.Fill = Utils.FindColorInResource("priority_high");
                        chooseImportancePriority = 5;
                        break;
                    case "3":
                        chooseImportancePath.Data = (Application.Current.FindResource("ic_svg_path_priority_m") as System.Windows.Shapes.Path).Data;
                        chooseImportancePath.Fill = Utils.FindColorInResource("priority_medium");
                        chooseImportancePriority = 3;
                        break;
                    case "1":
                        chooseImportancePath.Data = (Application.Current.FindResource("ic_svg_path_priority_l") as System.Windows.Shapes.Path).Data;
                        chooseImportancePath.Fill = Utils.FindColorInResource("priority_low");
                        chooseImportancePriority = 1;
                        break;
                    case "0":
                        chooseImportancePath.Data = (Application.Current.FindResource("ic_svg_path_priority_h") as System.Windows.Shapes.Path).Data;
                        chooseImportancePath.Fill = Utils.FindColorInResource("priority_none");
                        chooseImportancePriority = 0;
                        break;
                }
            }

            var projectList = taskList.GroupBy(p => p.ProjectsId).ToList();
            // With tasks from several projects the move text is cleared and the list is loaded for
            // "None" instead of a real project id.
            if (projectList.Count > 1)
            {
                TaskDetailMoveTextBlock.Text = "";
                LoadProjectMoveList("None");
            }
            else
            {
                LoadProjectMoveList(taskList[0].ProjectsId);
            }
            // Checked only when no task has Status 0: statuses {2, 2} give a checked box, {2, 0}
            // an unchecked one.
            if (taskList.FirstOrDefault(p => p.Status == 0) == null)
            {
                taskDetailCheckBox.IsChecked = true;
            }
            else
            {
                taskDetailCheckBox.IsChecked = false;
            }
            var assignList   = taskList.GroupBy(p => p.Assignee).ToList();
            // When the tasks span more than one project, every assignment control is hidden,
            // whatever the assignees are. When they share a project and assignee, this block
            // leaves the controls unchanged.
            if (projectList.Count > 1)
            {
                assignOtherGrid.Visibility = Visibility.Collapsed;
                avatarImageRectangle.Visibility = Visibility.Collapsed;
                avatarComboBox.Visibility = Visibility.Collapsed;
            }
            else if (assignList.Count > 1)
            {
                assignOtherGrid.Visibility = Visibility.Visible;
                avatarComboBox.Visibility = Visibility.Visible;
                avatarImageRectangle.Visibility = Visibility.Collapsed;
                // Only reached when all tasks share one project, so taskList[0].ProjectsId is that
                // common project.
                var shareUserList =await Utils.GetShareUserList(taskList[0].ProjectsId);
                if (shareUserList != null &&shareUserList.Count>0)
                {
                    avatarlist.Clear();
                    // The first entry is a no-avatar item with userId "-1", the same value
                    // CheckIsShareProject treats as unassigned.
                    avatarlist.Add(new AvatarComboxBoxItemViewModel()
                    {
                        isNoAvatar = true,userId = "-1"
                    });
                    foreach (var item in shareUserList)
                    {
                        // Only users who accepted the share are listed, and a userId already in
                        // the list is skipped, so duplicates collapse to one entry.
                        if (item.isAccept 
                            && avatarlist.FirstOrDefault(p => p.userId == item.userId.ToString()) == null)
                        {
                            // The logged-in user is shown as the localized "Me". Anyone else shows
                            // displayName, or username when displayName is null or empty.
                            avatarlist.Add(new AvatarComboxBoxItemViewModel()
                            {
                                isNoAvatar = false,
                                AvatarUrl = item.avatarUrl,
                                Name = item.userId.ToString()== Properties.Settings.Default["LoginUserId"].ToString()? Application.Current.FindResource("Me").ToString() : item.displayName==null||item.displayName==""? item.username : item.displayName,
                                userId = item.userId.ToString()
                            });
                        }

                        // Every share user's profile is written to the local store, accepted or
                        // not, so later lookups by assignee id, as in CheckIsShareProject, can
                        // find it.
                        await UserPublicProfilesDao.UpdateOrInsertUserInfoDBByuserCodeAsync(new UserPublicProfilesModel(item));

                    }

                    // The handler is detached while the selection is cleared, so setting
                    // SelectedIndex to -1 does not run avatarComboBox_SelectionChanged as if a
                    // user had been picked.
                    avatarComboBox.SelectionChanged -= avatarComboBox_SelectionChanged;
                    avatarComboBox.SelectedIndex = -1;
                    avatarComboBox.SelectionChanged += avatarComboBox_SelectionChanged;
                }

            }
            ChangeIsLoadData(false);

        }

        /// <summary>
        /// Entry point of CenterListPage.TaskItemNavigateCallback. It passes forceRefresh as false,
        /// so choosing the task already shown does not reload it.
        /// </summary>
        public async void onNavigate(TaskModel task)
        {
            await onNavigate(task, false);
        }

        /// <summary>
        /// Does nothing unless isChanged is set. Without a current task the flag is simply cleared.
        /// In the multi-select view nothing is saved and isChanged stays true.
        /// </summary>
        private async Task TrySaveTask()
        {
            if (isChanged)
            {
                if (reviseTaskModel == null)
                {
                    isChanged = false;
                    return;
                }
                if (detailMultipleSelectedGrid.Visibility != Visibility.Visible)
                {

                 await new TaskViewModel(reviseTaskModel).UpdateOrInsertTask(true, "", "", "", true);
                   
                    isChanged = false;
                    // isChanged is cleared before this check, so an edit made while a text box has
                    // focus is still saved locally, but syncing waits for a later save.
                    if (!IsInEditMode()) //如果不是在调整内容的过程中 则自动同步
                    {
                        TryToSync();
                    }

                }
            }
        }

        /// <summary>
        /// True while the title, description or content text box holds focus.
        /// </summary>
        private bool IsInEditMode()
        {
            if (taskTitleTextBox.IsFocused ||
                taskDescribeTextBox.IsFocused ||
                taskContentTextBox.IsFocused)
            {
                return true;
            }
            return false;
        }

        public async Task onNavigate(TaskModel task, bool forceRefresh)
        {
            // Skips the reload when the same task id is already shown in the single-task view.
            // Passing forceRefresh bypasses this.
            if (!forceRefresh && reviseTaskModel != null && reviseTaskModel.id == task.id &&
                taskDetailGrid.Visibility == Visibility.Visible && detailMultipleSelectedGrid.Visibility != Visibility.Visible)
            {
                return;
            }
            // Nulling every multiple* field marks that no multi-selection summary is active any
            // more.
            multipleSelectedList = null;
            multipleDueDate = null;
            multipleIsAllDay = null;
            multipleIsSameDueDate = null;
            multipleIsSameReminder = null;
            multipleIsSameRRule = null;
            // Kept as a snapshot of the task as it was when navigation began, before any bound
            // control writes into it.
            originalTask = task.Clone();
            navigateNewNum += 1;
            ChangeIsLoadData(true);
            changeNum = 0;
            isChangeMode = false;
            addEmptyCheckListNum = 1;
            App.mouseTagName = "";
            // The move text is cleared only when the new task belongs to a different project than
            // the previous one.
            if (reviseTaskModel != null && reviseTaskModel.projectId != task.projectId)
            {
                TaskDetailMoveTextBlock.Text = "";
            }
            if (task.startDate != null)
            {
                task.startDate = task.startDate.Value;
            }
            // Reminders are reloaded only when both the start date and the remind time are set.
            // Otherwise the task keeps the reminders it arrived with.
            if (!Utils.IsEmptyDate(task.startDate) && !Utils.IsEmptyDate(task.remindTime))
            {
                task.reminders = (await TaskReminderDao.GetTaskReminderListDBByTaskServerIDAsync(task.id)).ToArray();
            }
            // From here reviseTaskModel is the task the page edits: TrySaveTask saves it, and the
            // early-return check and the async project checks read it.
            reviseTaskModel = task;
            //修正之前有界面没适配底层数据变化的问题。。这里无奈
            page.DataContext = task;
            // A task with status 0 shows its own kind, while any other status is shown as "TEXT".
            // For example, a checklist task with status 2 gets the TEXT presentation.
            KindShow = task.status == 0 ? task.kind : "TEXT";
            // Bindings are recreated on every navigation so they point at the new task object. All
            // are one-way except title and content, which write edits straight back into the task.
            taskDetailCheckBox.SetBinding(VisibilityProperty, new Binding(".") { Source = KindShow, Mode = BindingMode.OneWay, Converter = new TaskListTEXTORCHECKLISTConverter(), ConverterParameter = "CheckBox" });
            taskDetailCheckBoxPathGrid.SetBinding(VisibilityProperty, new Binding(".") { Source = KindShow, Mode = BindingMode.OneWay, Converter = new TaskListTEXTORCHECKLISTConverter(), ConverterParameter = "Path" });
            taskDetailCheckBox.SetBinding(System.Windows.Controls.Primitives.ToggleButton.IsCheckedProperty, new Binding("status") { Source = task, Mode = BindingMode.OneWay, Converter = new TaskListCheckBoxConverter() });
            previewSnoozeTextBlock.SetBinding(VisibilityProperty, new Binding(".") { Source = task, Mode = BindingMode.OneWay, Converter = new previewSnoozeTextBlockVisibilityConverter() });
            previewSnoozeTextBlock.SetBinding(System.Windows.Controls.TextBlock.TextProperty, new Binding("remindTime") { Source = task, Mode = BindingMode.OneWay, Converter = new previewSnoozeTextBlockTextConverter() });
            chooseImportancePath.SetBinding(Shape.FillProperty, new Binding("priority") { Source = task, Mode = BindingMode.OneWay, Converter = new TaskListPriorityColorConverter() });
            chooseImportancePath.SetBinding(System.Windows.Shapes.Path.DataProperty, new Binding("priority") { Source = task, Mode = BindingMode.OneWay, Converter = new TaskDetailPriorityIconConverter() });
            chooseModePath.SetBinding(System.Windows.Shapes.Path.DataProperty, new Binding("kind") { Source = task, Mode = BindingMode.OneWay, Converter = new TaskDetailModePathConverter(), ConverterParameter = "Path" });
            chooseModePopupGridTextModePath.SetBinding(Shape.FillProperty, new Binding("kind") { Source = task, Mode = BindingMode.OneWay, Converter = new TaskDetailModePathConverter(), ConverterParameter = "TextModePath" });
            chooseModePopupGridSubtaskModePath.SetBinding(Shape.FillProperty, new Binding("kind") { Source = task, Mode = BindingMode.OneWay, Converter = new TaskDetailModePathConverter(), ConverterParameter = "SubtaskModePath" });
            taskTitleTextBox.SetBinding(System.Windows.Controls.TextBox.TextProperty, new Binding("title") { Source = task, Mode = BindingMode.TwoWay});
            taskContentTextBox.SetBinding(System.Windows.Controls.TextBox.TextProperty, new Binding("content") { Source = task, Mode = BindingMode.TwoWay });
            // The task's repeat rule is copied into addTaskRRule before SetRepertGridVisibility
            // runs.
            addTaskRRule = task.repeatFlag;
            addCommentGrid.Visibility = Visibility.Collapsed;
            SetRepertGridVisibility();
            // A null date and a year-1 date both count as no date. Otherwise the same date-only
            // overdue comparison as in the multi-select view applies.
            if (task.startDate != null && task.startDate.Value.Year != 1)
            {
                if (task.startDate.Value.Date < DateTime.Now.Date)
                {
                    chooseTimePath.Fill = Utils.FindColorInResource("detail_outdate_color");
                    chooseTimeTextBlock.Foreground = Utils.FindColorInResource("detail_outdate_color");
                }
                else
                {
                    chooseTimePath.Fill = Utils.FindColorInResource("detail_future_color");
                    chooseTimeTextBlock.Foreground = Utils.FindColorInResource("detail_future_color");
                }
                chooseTimeTextBlock.Text = Utils.GetDueDateString(task.startDate.Value, task.isAllDay);
            }
            else
            {
                chooseTimePath.Fill = Utils.FindColorInResource("detail_icon_color");
                chooseTimeTextBlock.Foreground = Utils.FindColorInResource("detail_icon_color");
                chooseTimeTextBlock.Text = Application.Current.FindResource("Right_Set_Date").ToString();
            }
            
            // Plain text tasks show the content box, and every other kind shows the checklist
            // grid.
            taskContentTextGrid.Visibility = task.kind == "TEXT" ? Visibility.Visible : Visibility.Collapsed;
            taskContentListGrid.Visibility = task.kind == "TEXT" ? Visibility.Collapsed : Visibility.Visible;
            taskDescribeTextBox.Visibility = ((bool)Properties.Settings.Default["isPro"]) ? Visibility.Visible : Visibility.Collapsed;
            // Only the TEXT path ends the loading state here. For other kinds it is left set when
            // LoadListGrid is called.
            if (task.kind != "TEXT")
            {
                LoadListGrid(task);
            }
            else
            {
                ChangeIsLoadData(false);
            }
            // A task with deleted equal to 1 is shown with editing turned off.
            if (task.deleted == 1)
            {
                SetDetailPageEnable(false);
            }
            else
            {
                SetDetailPageEnable(true);
            }
            LoadAttachment();
            TryLoadComments(true);
            LoadCurrentProjectName();
            taskDetailGrid.Visibility = Visibility.Visible;
            detailMultipleSelectedGrid.Visibility = Visibility.Collapsed;
            TaskDetailAttachmentGrid.Cursor = null;
            // The bound title text is read back here, so it reflects the new task. Non-blank text
            // is shown in the read-only block with highlights from titleHighIndexList, and blank
            // text shows the editable box. Content and description below follow the same pattern.
            if (!string.IsNullOrWhiteSpace(taskTitleTextBox.Text))
            {
                taskTitleTextBlock.Visibility = Visibility.Visible;
                TagUtils.HighLightTitle(taskTitleTextBlock, titleHighIndexList);
                taskTitleTextBox.Visibility = Visibility.Collapsed;
            }
            else
            {
                taskTitleTextBlock.Visibility = Visibility.Collapsed;
                taskTitleTextBox.Visibility = Visibility.Visible;
            }
            if (!string.IsNullOrWhiteSpace(taskContentTextBox.Text))
            {
                taskContentTextBlock.Visibility = Visibility.Visible;
                TagUtils.HighLightTitle(taskContentTextBlock, contentHighIndexList);
                taskContentTextBox.Visibility = Visibility.Collapsed;
            }
            else
            {
                taskContentTextBlock.Visibility = Visibility.Collapsed;
                taskContentTextBox.Visibility = Visibility.Visible;
            }
            // The description appears only when the isPro setting is true, and both of its
            // controls are collapsed otherwise.
            if ((bool)Properties.Settings.Default["isPro"])
            {
                if (!string.IsNullOrWhiteSpace(taskDescribeTextBox.Text))
                {
                    taskDescribeTextBlock.Visibility = Visibility.Visible;
                    TagUtils.HighLightTitle(taskDescribeTextBlock, describeHighIndexList);
                    taskDescribeTextBox.Visibility = Visibility.Collapsed;
                }
                else
                {
                    taskDescribeTextBlock.Visibility = Visibility.Collapsed;
                    taskDescribeTextBox.Visibility = Visibility.Visible;
                }
            }
            else
            {
                taskDescribeTextBox.Visibility = Visibility.Collapsed;
                taskDescribeTextBlock.Visibility = Visibility.Collapsed;
            }
            // Both calls are async void and not awaited, so they finish after onNavigate returns.
            // CheckIfTaskClosed can therefore disable the page after the SetDetailPageEnable(true)
            // above.
            CheckIfTaskClosed();
            CheckIsShareProject();
        }

        /// <summary>
        /// The assign control shows only when the task's project has more than one user. A real
        /// assignee (not null, empty or "-1") with a cached profile replaces it with the avatar.
        /// </summary>
        private async void CheckIsShareProject()
        {
            var project =await ProjectDao.QueryProjectListDBByIdAsync(reviseTaskModel.projectId);

            if (project!=null && project.userCount>1)
            {
                assignOtherGrid.Visibility = Visibility.Visible;
            }
            else
            {
                assignOtherGrid.Visibility = Visibility.Collapsed;
            }

            if (reviseTaskModel.assignee != null && reviseTaskModel.assignee!= "" && reviseTaskModel.assignee!="-1")
            {
                // The assignee is parsed as a long, so a non-numeric value throws. The profile
                // comes from the local store that UpdateMultipleSelectedView fills.
                var userinfo = await UserPublicProfilesDao.GetUserInfoDBByuserIdAsync(long.Parse(reviseTaskModel.assignee));
                if (userinfo != null)
                {
                    avatarComboBox.Visibility = Visibility.Visible;
                    avatarImage.ImageSource = Utils.GetImage(userinfo.avatarUrl);
                    assignOtherGrid.Visibility = Visibility.Collapsed;
                    avatarImageRectangle.Visibility = Visibility.Visible;

                }
            }
            else
            {
                // Without an assignee only the image is cleared. The visibility of the avatar
                // controls is not changed here.
                avatarImage.ImageSource = null;
            }
        }

        /// <summary>
        /// The page is disabled only when the project is found and its closed flag is true. A
        /// missing project, or a closed flag that is null or false, leaves the enabled state set by
        /// onNavigate.
        /// </summary>
        private async void CheckIfTaskClosed()
        {
            var res = await ProjectDao.QueryProjectListDBByIdAsync(reviseTaskModel.projectId);
            if (res != null)
            {
                if (res.closed != null)
                {
                    if (res.closed.Value)
                    {
                        SetDetailPageEnable(false);
                    }
                }
            }
        }
    }
}
