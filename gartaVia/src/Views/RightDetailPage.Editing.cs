/*
 * Handles the editing interactions of the task detail pane: completing a task (including advancing
 * a repeating task), title and checklist editing, assignee changes, attachment upload and
 * download, and hover styling of icons and popups. The completion and assignee handlers share one
 * save sequence: change reviseTaskModel, tell taskChangeCallback, reload the stored row into
 * deltaTaskModel, merge it with originalTask and reviseTaskModel through TaskMergeUtils, write the
 * result back, queue a TaskUpdated sync status and call TryToSync. ChangeIsLoadData(true) and
 * ChangeIsLoadData(false) bracket the longer operations. Many mouse handlers reach into fixed
 * child indexes of the XAML visual tree, so changing those templates means changing the indexes
 * here as well.
 */
using CefSharp;
using EventBus;
using Microsoft.Win32;
using NHotkey;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Shapes;
using gartaVia.Converter;
using gartaVia.Dal;
using gartaVia.Event;
using gartaVia.Models;
using static gartaVia.Resource.Constants;
using gartaVia.Util;
using gartaVia.Util.Provider;
using gartaVia.ViewModels;
using HotkeyManager = NHotkey.Wpf.HotkeyManager;
using UserControl = System.Windows.Controls.UserControl;
using Ical.Net;
using Ical.Net.DataTypes;
using System.Linq.Expressions;
using Application = System.Windows.Application;
using CheckBox = System.Windows.Controls.CheckBox;
using ContextMenu = System.Windows.Controls.ContextMenu;
using ContextMenuStrip = System.Windows.Controls.ContextMenu;
using Cursors = System.Windows.Input.Cursors;
using DragEventArgs = System.Windows.DragEventArgs;
using Keys = System.Windows.Forms.Keys;
using MenuItem = System.Windows.Controls.MenuItem;
using MessageBox = System.Windows.MessageBox;
using MouseEventArgs = System.Windows.Input.MouseEventArgs;
using Orientation = System.Windows.Controls.Orientation;
using Panel = System.Windows.Controls.Panel;
using Path = System.Windows.Shapes.Path;
using Point = System.Windows.Point;
using TextBox = System.Windows.Controls.TextBox;
using System.Windows.Threading;
using gartaVia.Util.Sync;

namespace gartaVia.Views
{
    /// <summary>
    /// RightDetailPage.xaml 的交互逻辑
    /// </summary>
    public partial class RightDetailPage : Page, CenterListPage.TaskItemNavigateCallback
    {
        /// <summary>
        /// Completes the task from the check path control. A one-off task is simply marked done. A
        /// repeating task stays open and moves to its next occurrence, while a completed,
        /// non-repeating copy records this occurrence.
        /// </summary>
        private async void TaskListItemModePathGrid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // The loading flag set here is cleared at the end of the method, after the merged task
            // has been saved.
            ChangeIsLoadData(true);
            // Completing drops any pending reminder time and hides the snooze preview, in both
            // branches.
            this.reviseTaskModel.remindTime = null;
            previewSnoozeTextBlock.Visibility = Visibility.Collapsed;
            DateTime? taskStartDate = reviseTaskModel.startDate;

            // When repeatFrom is "1", the next occurrence is counted from today, keeping only the
            // start time of day. For example, a start of two days ago at 09:30 becomes today at
            // 09:30 with seconds zeroed, and a task with no start date uses the current moment.
            if (reviseTaskModel.repeatFrom == "1")
            {
                if (Utils.IsEmptyDate(taskStartDate) == false)
                {
                    taskStartDate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, taskStartDate.Value.Hour,
                        taskStartDate.Value.Minute, 0);
                }
                else
                {
                    taskStartDate = DateTime.Now;
                }
            }


            // Treated as a plain completion when there is no repeat rule, when the rule yields no
            // next date, or when the next date falls on the same day as the current start date.
            // Otherwise the else branch advances the task.
            if (reviseTaskModel.repeatFlag == null || reviseTaskModel.repeatFlag == "" || Utils.IsEmptyDate(Utils.RRule2NextDateTime(reviseTaskModel.repeatFlag, taskStartDate)) || (Utils.RRule2NextDateTime(reviseTaskModel.repeatFlag, taskStartDate).Date == reviseTaskModel.startDate.Value.Date))
            {
                // Status 2 is the completed value used throughout this method. The checkbox is
                // shown checked in place of the repeat path icon before the callback is told about
                // the change.
                reviseTaskModel.status = 2;
                reviseTaskModel.completedTime = DateTime.Now;
                KindShow = "TEXT";
                taskDetailCheckBox.Visibility = Visibility.Visible;
                taskDetailCheckBoxPathGrid.Visibility = Visibility.Collapsed;
                taskDetailCheckBox.IsChecked = true;
                taskChangeCallback.OnTaskChanged(reviseTaskModel,
                    reviseTaskModel.status == 0, "", "", "", true);
            }
            else
            {
                // The original row is reopened with status 0 so it can carry the next occurrence
                // forward.
                ChangeIsLoadData(true);
                taskDetailCheckBox.IsChecked = false;
                reviseTaskModel.status = 0;

                // The copy is built from the current model, then given _Id 0 and a fresh guid so
                // it is inserted as a new task. Its RepeatFlag is emptied so the completed copy
                // never repeats itself.
                var newTask = new TaskViewModel(reviseTaskModel);
                newTask._Id = 0;
                newTask.id = Utils.GetGuid();
                newTask.Status = 2;
                newTask.RepeatFlag = "";
                newTask.CompletedTime = System.DateTime.Now;

                // The open task's start moves to the next date produced by the rule from the base
                // date chosen above.
                reviseTaskModel.startDate = Utils.RRule2NextDateTime(reviseTaskModel.repeatFlag, taskStartDate); ;
                reviseTaskModel.remindTime = null;
                
                // If no next date is produced, the task is moved to the trash and its deletion is
                // queued for sync.
                if (Utils.IsEmptyDate(reviseTaskModel.startDate))
                {
                    reviseTaskModel.deleted = 1;
                    await TaskDao.DeleteTaskToTrash(reviseTaskModel);
                    await SyncStatusDao.AddTrashTaskStatus(reviseTaskModel.id);
                }
                UpdateShowTime(null);
                // Inserts the completed copy and queues it for sync as an added task.
                var repeatTask = await newTask.UpdateOrInsertTaskWithTask(true);
                await SyncStatusDao.AddSyncStatus(newTask.id, UpdateKind.TaskAdded);


                #region  如果是重复任务 插入副本

                //将当前task的副本直接插入，插入后为新id，_id从0开始。如果任务设为完成，则将repeat任务的副本的status改为完成
                repeatTask.items = await Utils.CopyCheckListItem(repeatTask, reviseTaskModel.items);
                // Checklist items and reminders are copied from the live model onto the new copy.
                // Attachments are copied by looking them up under the original task's id.
                repeatTask.reminders = await Utils.CopyReminderItem(repeatTask, reviseTaskModel.reminders);
                repeatTask.attachments = await Utils.CopyAttachmentItem(repeatTask, reviseTaskModel.id);

                // The copy is saved again so the copied items, reminders and attachments are
                // stored with it.
                await TaskDao.UpdateOrInsertTaskByIdListDBAsync(repeatTask);

                // The callback receives both the advanced task and its completed copy so the lists
                // can show each.
                taskChangeCallback.OnRepeatTaskComplete(reviseTaskModel,repeatTask);
                ChangeIsLoadData(false);
                #endregion
            }
            // Reloads the stored row and merges it with originalTask and the edited model before
            // the edited task is written back and queued as TaskUpdated.
            deltaTaskModel = await TaskDao.QueryTaskListDBByIdAsync(this.reviseTaskModel.id);

            TaskMergeUtils.MergeTask(originalTask, deltaTaskModel, this.reviseTaskModel);
            int result =await TaskDao.UpdateOrInsertTaskByIdListDBAsync(this.reviseTaskModel);
            await SyncStatusDao.AddSyncStatus(reviseTaskModel.id, UpdateKind.TaskUpdated);
            TryToSync();
            ChangeIsLoadData(false);
        }

        /// <summary>
        /// Swaps the read-only title block for the editable text box and marks title editing as
        /// active.
        /// </summary>
        private void Title_TextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            taskTitleTextBlock.Visibility = Visibility.Collapsed;
            taskTitleTextBox.Visibility = Visibility.Visible;

            this.isEditingTitle = true;

            TextBox textBox = sender as TextBox;
            // Puts the caret at the end of the title instead of selecting the whole text.
            textBox.Select(textBox.Text.Length, 0);
            if (textBox.Text != null)
            {
                // Keeps the title as it stood when editing began in startEditTitle.
                this.startEditTitle = textBox.Text;
            }
        }



        /// <summary>
        /// Places the caret at the end of the checklist item and flags checklist editing as active.
        /// </summary>
        private void CheckItem_TextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            TextBox textBox = sender as TextBox;
            textBox.Select(textBox.Text.Length, 0);

            this.isEditingChecklistItem = true;
        }

        /// <summary>
        /// Shows the item's fourth inner control while the mouse moves over a checklist row. The
        /// MouseLeave handler below collapses it again, so both depend on the same child layout.
        /// </summary>
        private void TaskCheckListItemGrid_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            ((sender as Grid).Children[0] as Grid).Children[3].Visibility =
                 Visibility.Visible;
        }

        private void TaskCheckListItemGrid_MouseLeave(object sender, MouseEventArgs e)
        {
            ((sender as Grid).Children[0] as Grid).Children[3].Visibility =
                 Visibility.Collapsed;
        }


        /// <summary>
        /// The text block's Tag carries the checklist item id, and a null or empty Tag is ignored.
        /// </summary>
        private async void TaskCheckListItemDeleteTextBlock_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if ((sender as TextBlock).Tag != null && (sender as TextBlock).Tag.ToString() != "")
            {
                DeleteCheckListItem((sender as TextBlock).Tag.ToString());
            }
        }

        /// <summary>
        /// Removes a checklist item, moves keyboard focus to a neighbouring row and keeps at least
        /// one row in the list.
        /// </summary>
        private async void DeleteCheckListItem(string id)
        {
            // A list made up of one blank item is left alone, so the last placeholder row cannot
            // be deleted.
            if (this.checkListItems.Count == 1 && this.checkListItems[0].Title == "")
            {
                return;
            }
            // The item is found by id among the displayed checklist items.
            TaskDetailItemViewModel taskDetailItem = this.checkListItems.First(p => p.id == id);
            if (taskDetailItem != null)
            {
                SetDataChanged();
                changeNum++;
                // Focus goes to the previous row. When the first of several rows is deleted, focus
                // goes to the following row instead.
                int index = checkListItems.IndexOf(taskDetailItem);
                if (index > 0)
                {
                    var item1 = ListViewDropManage.GetListViewItem(this.taskContentListView, index - 1);
                    if (item1 != null)
                    {
                        this.checkListItems[index - 1].TextBoxVisibility="Visible";
                        this.checkListItems[index - 1].TextBlockVisibility="Collapsed";
                        // Walks five levels down the generated list item and takes the second
                        // child at the last level as the row's TextBox. This path is bound to the
                        // item template.
                        var textBox1 = VisualTreeHelper.GetChild(VisualTreeHelper.GetChild(VisualTreeHelper.GetChild(VisualTreeHelper.GetChild(VisualTreeHelper.GetChild(item1, 0), 0), 0), 0), 1) as System.Windows.Controls.TextBox;
                        Keyboard.Focus(textBox1);
                        textBox1.Select(textBox1.Text.Length, 0);
                    }
                }
                else if(index==0 && checkListItems.Count>1)
                {
                    var item1 = ListViewDropManage.GetListViewItem(this.taskContentListView, index + 1);
                    if (item1 != null)
                    {
                        this.checkListItems[index + 1].TextBoxVisibility="Visible";
                        this.checkListItems[index + 1].TextBlockVisibility="Collapsed";
                        var textBox1 = VisualTreeHelper.GetChild(VisualTreeHelper.GetChild(VisualTreeHelper.GetChild(VisualTreeHelper.GetChild(VisualTreeHelper.GetChild(item1, 0), 0), 0), 0), 1) as System.Windows.Controls.TextBox;
                        Keyboard.Focus(textBox1);
                        textBox1.Select(textBox1.Text.Length, 0);
                    }

                }

                // Removing the last row leaves an empty list. A blank placeholder with sortOrder 0
                // is then added, linked to the task by both its local _Id and its server id.
                this.checkListItems.Remove(taskDetailItem);
                if (this.checkListItems.Count == 0)
                {
                    TaskDetailItemModel taskDetailItemModel = new TaskDetailItemModel()
                    {
                        title = "",
                        TaskId = this.reviseTaskModel._Id,
                        id = Utils.GetGuid(),
                        TaskServerId = this.reviseTaskModel.id,
                        status = 0,
                        sortOrder = 0,
                        op = 200
                    };
                    checkListItems.Add(
                        new TaskDetailItemViewModel(taskDetailItemModel));
                    // The short await returns control to the dispatcher so the list view can
                    // create the container for the new row before it is looked up.
                    await Task.Delay(1);
                    var item1 = ListViewDropManage.GetListViewItem(this.taskContentListView,0);
                    if (item1 != null)
                    {
                        this.checkListItems[0].TextBoxVisibility="Visible";
                        this.checkListItems[0].TextBlockVisibility="Collapsed";
                        var textBox1 = VisualTreeHelper.GetChild(VisualTreeHelper.GetChild(VisualTreeHelper.GetChild(VisualTreeHelper.GetChild(VisualTreeHelper.GetChild(item1, 0), 0), 0), 0), 1) as System.Windows.Controls.TextBox;
                        Keyboard.Focus(textBox1);
                        textBox1.Select(textBox1.Text.Length, 0);
                    }
                }
                else if(this.checkListItems.Count == 1)
                {
                    // A single remaining row is given the same Op value that the placeholder row
                    // is created with.
                    this.checkListItems[0].Op = 200;
                }
                // The item is deleted from storage only after the view has been updated.
                await taskDetailItem.DeleteTaskDetailItem();

                try
                {
                    // Also drops the item from the pending save list. First throws when the id is
                    // not there, and that exception is swallowed.
                    this.taskDetailItemSaveList.Remove(this.taskDetailItemSaveList.First(p => p.id ==id));
                }
                catch (Exception e)
                {
                }


                // The task as a whole is queued as updated so the checklist removal syncs.
                await SyncStatusDao.AddSyncStatus(reviseTaskModel.id, UpdateKind.TaskUpdated);

            }
        }

        /// <summary>
        /// Applies the assignee picked in the combo box. A SelectedIndex of -1 means nothing is
        /// selected, and the handler then does nothing.
        /// </summary>
        private async void avatarComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (avatarComboBox.SelectedIndex != -1)
            {
                string assignee = avatarlist[avatarComboBox.SelectedIndex].userId;
                // A real assignee is any id other than null, empty or "-1". It is parsed as a long
                // to look up the stored public profile, and the avatar image is shown when that
                // profile exists.
                if (assignee != null && assignee != "" && assignee != "-1")
                {
                    var user = await UserPublicProfilesDao.GetUserInfoDBByuserIdAsync(long.Parse(assignee));
                    if (user != null)
                    {
                        avatarComboBox.Visibility = Visibility.Visible;
                        avatarImage.ImageSource = Utils.GetImage(user.avatarUrl);

                        assignOtherGrid.Visibility = Visibility.Collapsed;
                        avatarImageRectangle.Visibility = Visibility.Visible;

                    }

                }
                else
                {
                    // With no real assignee, the "assign other" control is shown in place of the
                    // avatar.
                    assignOtherGrid.Visibility = Visibility.Visible;
                    avatarImageRectangle.Visibility = Visibility.Collapsed;

                }
                // With a multiple selection, the change is applied to every selected task and the
                // single-task save below is skipped.
                if (multipleSelectedList != null && multipleSelectedList.Count > 0)
                {
                    MultipleListChangeAssign();
                    return;
                }
                // The assignment is sent to the server first, with "-1" standing in for an empty
                // user id.
                if (avatarlist[avatarComboBox.SelectedIndex].userId != null && avatarlist[avatarComboBox.SelectedIndex].userId != "")
                {
                    string id = await Communicator.SetAssign(reviseTaskModel.projectId, reviseTaskModel.id, avatarlist[avatarComboBox.SelectedIndex].userId);
                }
                else
                {
                    string id = await Communicator.SetAssign(reviseTaskModel.projectId, reviseTaskModel.id, "-1");

                }
                // The local model keeps the selected value as it was, then goes through the
                // reload, merge, save and sync sequence.
                reviseTaskModel.assignee = assignee;
                taskChangeCallback.OnTaskChanged(reviseTaskModel, false, "", "Assign");

                this.deltaTaskModel = await TaskDao.QueryTaskListDBByIdAsync(this.reviseTaskModel.id);

                TaskMergeUtils.MergeTask(originalTask, deltaTaskModel, this.reviseTaskModel);
                int result = await TaskDao.UpdateOrInsertTaskByIdListDBAsync(this.reviseTaskModel);
                await SyncStatusDao.AddSyncStatus(reviseTaskModel.id, UpdateKind.TaskUpdated);

                TryToSync();
            }

        }

        /// <summary>
        /// Assigns every task in the multiple selection to the current combo box choice, one task
        /// at a time.
        /// </summary>
        private async void MultipleListChangeAssign()
        {
            string assignee = avatarlist[avatarComboBox.SelectedIndex].userId;
            foreach (var task in this.multipleSelectedList)
            {
                // A blank or whitespace assignee is sent to the server as "-1", while the task's
                // Assignee keeps the blank value.
                if (!string.IsNullOrWhiteSpace(assignee))
                {
                    string id = await Communicator.SetAssign(task.ProjectsId, task.id, assignee);
                }
                else
                {
                    string id = await Communicator.SetAssign(task.ProjectsId, task.id, "-1");
                }
                task.Assignee = assignee;
                await task.UpdateOrInsertTask(false);
                await SyncStatusDao.AddSyncStatus(task.id, UpdateKind.TaskUpdated);
            }
            // After every task is saved and queued, one sync is started and the lists are forced
            // to refresh.
            TryToSync();
            eventBus.Post(new RefreshListEvent() { ForeceRefresh = true });
        }

        /// <summary>
        /// Opening the assignee list needs the network. Options are loaded for the current task
        /// before the drop-down opens.
        /// </summary>
        private async void assignOtherGrid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (Utils.IsNetworkAvailable() == false)
            {
                eventBus.Post(new ToastEvent() { ToastText = Utils.GetString("No_Network") });
                return;
            }
            await LoadAssignee(reviseTaskModel);
            avatarComboBox.IsDropDownOpen = true;
        }

        private void taskContentTextGrid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Keyboard.Focus(taskContentTextBox);
        }



        /// <summary>
        /// The clear button shows only while the pointer is over the popup. Only the Hidden and
        /// Visible states are toggled, so a Collapsed button stays collapsed.
        /// </summary>
        private void setTimePopupGrid_MouseEnter(object sender, MouseEventArgs e)
        {
            if (this.chooseTimePopupClearGrid.Visibility == Visibility.Hidden)
            {
                this.chooseTimePopupClearGrid.Visibility = Visibility.Visible;
            }
        }

        private void setTimePopupGrid_MouseLeave(object sender, MouseEventArgs e)
        {
            if (this.chooseTimePopupClearGrid.Visibility == Visibility.Visible)
            {
                this.chooseTimePopupClearGrid.Visibility = Visibility.Hidden;
            }
        }

        private void chooseRemindPopupGrid_MouseEnter(object sender, MouseEventArgs e)
        {
            if (this.chooseRemindPopupClearGrid.Visibility == Visibility.Hidden)
            {
                this.chooseRemindPopupClearGrid.Visibility = Visibility.Visible;
            }
        }

        private void chooseRemindPopupGrid_MouseLeave(object sender, MouseEventArgs e)
        {
            if (this.chooseRemindPopupClearGrid.Visibility == Visibility.Visible)
            {
                this.chooseRemindPopupClearGrid.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Hover highlight for popup menu rows, with colours taken from the theme resources.
        /// </summary>
        private void PopupMenuItem_MouseEnter(object sender, MouseEventArgs e)
        {
            (sender as Grid).Background = Utils.FindColorInResource("popup_item_background_hover");
        }

        private void PopupMenuItem_MouseLeave(object sender, MouseEventArgs e)
        {
            (sender as Grid).Background = Utils.FindColorInResource("popup_item_background");
        }

        private void chooseDatePopupCalendar_SelectedDatesChanged(object sender, SelectionChangedEventArgs e)
        {
            // Releases the mouse capture that the calendar keeps after a date is picked, so the
            // next click reaches other controls.
            Mouse.Capture(null);
        }

        private void iconGrid_MouseEnter(object sender, MouseEventArgs e)
        {
            // The icon is either a Path as the first child, or a Path inside a nested Grid in that
            // position. Both layouts get the hover fill.
            if ((sender as Grid).Children[0] is Grid)
            {
                ((((sender as Grid).Children[0] as Grid).Children[0]) as Path).Fill =
                    Utils.FindColorInResource("icon_fill_hover");
            }
            else
            {
                ((sender as Grid).Children[0] as Path).Fill =
                    Utils.FindColorInResource("icon_fill_hover");
            }

        }

        private void iconGrid_MouseLeave(object sender, MouseEventArgs e)
        {
            if ((sender as Grid).Children[0] is Grid)
            {
                ((((sender as Grid).Children[0] as Grid).Children[0]) as Path).Fill =
                    Utils.FindColorInResource("icon_fill");
            }
            else
            {
                ((sender as Grid).Children[0] as Path).Fill =
                    Utils.FindColorInResource("icon_fill");
            }
        }

        //将编辑后的任务标题同步到详情页面，用于modify
        public void onTaskTitleChanged(string title)
        {
            // Updates the text box and the model only. Nothing is saved or queued for sync here.
            taskTitleTextBox.Text = title;
            reviseTaskModel.title = title;
        }

        /// <summary>
        /// Dropping onto the assignee box without a network is cancelled, a toast is shown and the
        /// drop-down is closed.
        /// </summary>
        private void avatarComboBox_Drop(object sender, DragEventArgs e)
        {
            if (Utils.IsNetworkAvailable() == false)
            {
                eventBus.Post(new ToastEvent() { ToastText = Utils.GetString("No_Network") });
                e.Handled = true;
                avatarComboBox.IsDropDownOpen = false;
            }
        }

        /// <summary>
        /// Uploads files chosen by the user as attachments of the current task.
        /// </summary>
        private async void TaskDetailAttachmentGrid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // A "No" cursor marks attachments as unavailable for this task, and the click is
            // ignored.
            if (TaskDetailAttachmentGrid.Cursor == Cursors.No)
            {
                return;
            }
            if (Utils.IsNetworkAvailable() == false)
            {
                eventBus.Post(new ToastEvent() { ToastText = Utils.GetString("No_Network") });

                return;
            }

            System.Windows.Forms.OpenFileDialog openFileDialog = new System.Windows.Forms.OpenFileDialog();
            openFileDialog.Filter = Utils.GetString("Attachment_Filter");
            // Picking several files at once is allowed only when the isPro setting is true.
            openFileDialog.Multiselect = Properties.Settings.Default.isPro;
            if (openFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // Limits are checked for the whole selection first, and a failed check cancels the
                // upload of every file.
                bool result = await CheckAttachmentLimit(openFileDialog.FileNames);
                if (result == false)
                {
                    return;
                }
                foreach (var item in openFileDialog.FileNames)
                {
                    if (File.Exists(item.ToString()))
                    {
                        string filePath = item.ToString();
                        // The file name is the part after the last backslash of the full path.
                        string fileName = item.ToString().Split('\\').Last();
                        // Files whose type maps to OTHER are skipped with a toast, and the
                        // remaining files still upload.
                        if (AttachmentProvider.GetFileType(fileName) != AttachmentKind.OTHER)
                        {
                            await UploadAttachment(fileName, filePath);

                        }
                        else
                        {
                            eventBus.Post(new ToastEvent() { ToastText = Utils.GetString("Attachment_type_Limit") });
                        }
                    }
                }
                // After the loop the attachment list is reloaded, the model's attachments are
                // refreshed from storage, the callback is notified and a sync is requested.
                LoadAttachment();
                reviseTaskModel.attachments =  (await AttachmentDao.GetTaskAttachments(reviseTaskModel.id)).ToArray();
                taskChangeCallback.OnTaskChanged(reviseTaskModel, false, "", "");

                eventBus.Post(new SyncEvent(true));
            }
        }
        /// <summary>
        /// Checks one file against the user's size limit, then starts its upload and records it
        /// locally.
        /// </summary>
        private async Task UploadAttachment(string fileName, string filePath)
        {
            if (System.IO.File.Exists(filePath) == false)
            {
                return;
            }
            FileInfo file = new FileInfo(filePath);
            long size = file.Length;
            var curLimit = await Utils.GetUserLimit(LimitKind.attachmentSize);
            // The limit is compared in bytes after an int cast. For example, a 12,000,000-byte
            // file against a 10,000,000 limit is rejected with a toast and nothing is stored.
            if (size > (int)curLimit)
            {
                eventBus.Post(new ToastEvent() { ToastText = Utils.GetString("Attachment_Size_Limit") });
                return;
            }

            AttachmentModel attachment = new AttachmentModel();
            attachment.id = Utils.GetGuid();
            // refId is set to the new attachment's own id. The sync status starts as "0" and the
            // size is stored as an int.
            attachment.refId =attachment.id;
            attachment.taskId = this.reviseTaskModel.id;
            attachment.fileName = fileName.ToString();
            attachment.localPath = filePath.ToString();
            attachment.fileType = AttachmentProvider.GetFileType(fileName.ToString()).ToString();
            attachment.createdTime = DateTime.Now;
            attachment.sync_status = 0.ToString();
            attachment.size = (int)file.Length;
            AttachmentUploadUtils attachmentUploadUtils = new AttachmentUploadUtils(this.reviseTaskModel.projectId, this.reviseTaskModel.id, attachment);
            // UpFile is started without awaiting it, so the attachment row is inserted while the
            // upload runs.
            attachmentUploadUtils.UpFile();
            await AttachmentDao.InsertAttachment(attachment);
        }
        /// <summary>
        /// Shows the attachment's third child overlay while hovered, and the MouseLeave handler
        /// collapses it.
        /// </summary>
        private void attachmenImageGrid_MouseEnter(object sender, MouseEventArgs e)
        {
            ((sender as Grid).Children[2] as Grid).Visibility = Visibility.Visible;
        }

        private void attachmenImageGrid_MouseLeave(object sender, MouseEventArgs e)
        {
            ((sender as Grid).Children[2] as Grid).Visibility = Visibility.Collapsed;
        }
        private async void attachmentDownLoadGrid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // The Grid's Tag holds the attachment id. When no displayed attachment matches,
            // nothing is downloaded.
            AttachmentViewModel viewModel= attachmentProvider.displayAttachmentList.FirstOrDefault(p => p.id == (sender as Grid).Tag.ToString());
            if (viewModel == null)
            {
                return;
            }
            await DownloadAttachment(viewModel);
        }
    }
}
