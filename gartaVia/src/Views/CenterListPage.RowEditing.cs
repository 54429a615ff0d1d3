/*
 * Handles row-level editing on the center task list: inline title editing, arrow-key movement
 * through the list or the tag popup, deleting a row to trash, toggling completion, clearing trash,
 * printing and highlighting the current sort option. A key-up in a title box sets isTitleChanged
 * and bumps needSyncNum; the lost-focus handler reads both to decide whether to save and when to
 * sync. The checkbox focus handler records selectedTaskId, and the checked-change handler compares
 * against it. Task changes are written to the TaskModel in projectData.Tasks, saved through
 * TaskDao, marked with SyncStatusDao, merged into the shown list, and then followed by TryToSync
 * and NotifyMenuDataChanged.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using TaskModel = gartaVia.Models.TaskModel;
using gartaVia.Dal;
using gartaVia.Event;
using gartaVia.Resource;
using gartaVia.Util;
using gartaVia.Util.Sync;
using gartaVia.ViewModels;
using SortType = gartaVia.Resource.Constants.SortType;

namespace gartaVia.Views {

    public partial class CenterListPage : Page, LeftMenuPage.ProjectSelectedCallback, RightDetailPage.TaskChangeCallback, CompletedListSyncService.Callback {

        /// <summary>
        /// 设置主界面单个Item的焦点
        /// </summary>
        /// <param name="taskViewModel"></param>
        void SetSelectedTaskFocused(TaskViewModel taskViewModel)
        {
            // Brings the row into view before asking for its container, because ContainerFromItem
            // returns null for an item whose container has not been generated; in that case the
            // TextBox lookup below has nothing to search and focus is skipped.
            taskListView.ScrollIntoView(taskViewModel);
            ListViewItem listViewItem = (ListViewItem)taskListView.ItemContainerGenerator.ContainerFromItem(taskViewModel);
            if (taskViewModel != null)
            {
                // These string values swap the row from its display text to its editing box, so
                // the TextBox searched for next is the one that becomes visible.
                taskViewModel.TextBlockVisibility = "Collapsed";
                taskViewModel.TextBoxVisibility = "Visible";
            }
            TextBox textBox = Utils.GetDescendantByType(listViewItem, typeof(TextBox), "TaskListItemTextBox") as TextBox;
            if (textBox != null)
            {
                FocusHelper.Focus(textBox);
            }
        }

        /// <summary>
        /// 任务标题改变事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TaskListItemTextBox_KeyUp(object sender, KeyEventArgs e)
        {
            // Up and Down are handled as navigation; every other key, even one that leaves the
            // text unchanged, is treated as a title edit.
            if (e.Key == Key.Up || e.Key == Key.Down)
            {
                // While the tag suggestion popup is open, the arrows move the tag highlight
                // instead of leaving the current row.
                if (tagPopup.IsOpen) // 如果Title输入tag的弹出框打开了
                {
                    MoveTagSelectedItem(e.Key); // 移动tag弹出框的Item
                }
                else
                {
                    MoveSelectedTask(e.Key);
                }
            }
            else
            {
                HandleTitleTextChanged(sender);
            }
        }

        /// <summary>
        /// Marks the title as dirty and increments needSyncNum, the counter NeedSync later compares
        /// to tell whether typing has stopped; the text is forwarded to the navigate callback only
        /// while the box has focus.
        /// </summary>
        private void HandleTitleTextChanged(object sender)
        {
            isTitleChanged = true;
            needSyncNum++;
            TextBox tb = sender as TextBox;
            if (tb.IsFocused)
            {
                taskItemNavigateCallback.onTaskTitleChanged(tb.Text);
            }
        }

        /// <summary>
        /// The highlighted tag is recognised by a Foreground equal to color_primary; the loop finds
        /// it, restores its normal colour and gives the highlight to its neighbour. Example: with
        /// three tags and index 1 highlighted, Down moves the highlight to index 2. At an edge,
        /// such as index 0 with Up, selectTagNum falls outside the range, that index is skipped and
        /// the highlight stays where it is.
        /// </summary>
        private void MoveTagSelectedItem(Key direction)
        {
            if (tagPopup.IsOpen && tagPopupStackPanel.Children.Count != 0)
            {
                for (int i = 0; i < tagPopupStackPanel.Children.Count; i++)
                {
                    int selectTagNum = direction == Key.Up ? i - 1 : i + 1;
                    if (selectTagNum >= 0 && selectTagNum < tagPopupStackPanel.Children.Count)
                    {
                        if ((tagPopupStackPanel.Children[i] as TextBox).Foreground == Utils.FindColorInResource("color_primary"))
                        {
                            (tagPopupStackPanel.Children[i] as TextBox).Foreground =
                                Utils.FindColorInResource("text_foreground_primary");
                            (tagPopupStackPanel.Children[selectTagNum] as TextBox).Foreground =
                                Utils.FindColorInResource("color_primary");
                            // Scrolls the popup so the newly highlighted tag stays visible, using
                            // the direction string as written.
                            TagUtils.ScrollTagItemInView(tagPopupScrollViewer, selectTagNum,
                                direction == Key.Up ? "UP" : "Down");
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Acts only on the single SelectedItem and only when its task is found in projectData. It
        /// first removes the matching row from the displayed list, then moves the task to trash in
        /// the database and records its trash sync status.
        /// </summary>
        private async void TryDeleteCurrentRow()
        {
            if (taskListView.SelectedItem != null)
            {
                TaskViewModel selectedTask = taskListView.SelectedItem as TaskViewModel;
                TaskModel selectedTaskModel = projectData.GetTaskById(selectedTask.id);

                if (selectedTaskModel != null)
                {
                    for (int i = 0; i < projectData.DisplayListTask.Count; i++)
                    {
                        TaskViewModel taskViewModel = projectData.DisplayListTask[i];

                        // Label rows are skipped, so only a real task row with the same id is
                        // removed, and the loop stops after the first match.
                        if (!taskViewModel.IsLabel && taskViewModel.id == selectedTask.id)
                        {
                            projectData.DisplayListTask.Remove(taskViewModel);
                            break;
                        }
                    }

                    await TaskDao.DeleteTaskToTrash(selectedTaskModel);
                    await SyncStatusDao.AddTrashTaskStatus(selectedTaskModel.id);
                }
            }
        }

        /// <summary>
        /// Finds the displayed row whose _Id matches the TextBox Tag by comparing both as strings;
        /// if no row matches, nothing is saved and the box is left as it is.
        /// </summary>
        private async void TaskListItemTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            var sd = Enumerable.FirstOrDefault<TaskViewModel>(projectData.DisplayListTask, p => p._Id.ToString() == (sender as TextBox).Tag.ToString());
            if (sd == null)
                return;

            // The title is saved only when a key-up marked it changed and fewer than two rows are
            // selected.
            if (isTitleChanged && taskListView.SelectedItems.Count < 2) //批量操作时不更新任务标题
            {
                // Here the Tag is unboxed as an int to match the stored task by _Id.
                TaskModel task = Enumerable.FirstOrDefault<TaskModel>(projectData.Tasks, p => p._Id == (int)(sender as TextBox).Tag);
                if (task != null)
                {
                    task.title = (sender as TextBox).Text;
                    await TaskDao.UpdateOrInsertTaskByIdListDBAsync(task);
                    await SyncStatusDao.AddSyncStatus(task.id, 0);
                    // Passes the counter value as it is now; the sync runs only if no further
                    // key-up raises needSyncNum during NeedSync's one-second wait.
                    NeedSync(needSyncNum);
                }
            }
            // The dirty flag is cleared whether or not the title was saved, so an edit made during
            // a multi-selection is not saved on a later focus loss.
            isTitleChanged = false;
            // Only a non-blank title switches the row back to display mode; a blank title keeps
            // the editing box visible.
            if (!String.IsNullOrWhiteSpace((sender as TextBox).Text))
            {
                sd.TextBlockVisibility = "Visible";
                sd.TextBoxVisibility = "Collapsed";
                // Yields once so that pending UI work from the visibility change can run before
                // the row's container is looked up by its index.
                await Task.Delay(1);
                var listViewItem = ListViewDropManage.GetListViewItem(taskListView, projectData.DisplayListTask.IndexOf(sd));
                if (listViewItem != null)
                {
                    try
                    {
                        // Walks a fixed child-index path through the row's visual tree (0, 0, 0,
                        // 1, 1, 0, 2), where child 0 is the editing TextBox and child 1 the
                        // display TextBlock. Any change to the row template alters this path; the
                        // resulting exception is swallowed, and the display text is then not
                        // refreshed here.
                        TextBox textbox = VisualTreeHelper.GetChild(VisualTreeHelper.GetChild(VisualTreeHelper.GetChild(VisualTreeHelper.GetChild(VisualTreeHelper.GetChild(VisualTreeHelper.GetChild(VisualTreeHelper.GetChild(VisualTreeHelper.GetChild(listViewItem, 0), 0), 0), 1), 1), 0), 2), 0) as TextBox;
                        TextBlock textBlock = VisualTreeHelper.GetChild(VisualTreeHelper.GetChild(VisualTreeHelper.GetChild(VisualTreeHelper.GetChild(VisualTreeHelper.GetChild(VisualTreeHelper.GetChild(VisualTreeHelper.GetChild(VisualTreeHelper.GetChild(listViewItem, 0), 0), 0), 1), 1), 0), 2), 1) as TextBlock;
                        if (textBlock != null)
                        {
                            // Copies the edited text into the display block directly, then
                            // reapplies highlighting using the row's CheckListHighIndexList.
                            textBlock.Text = textbox.Text;
                            TagUtils.HighLightTitle(textBlock, sd.CheckListHighIndexList);
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Debounces syncing. Example: three keystrokes raise needSyncNum to 7 and focus loss calls
        /// NeedSync(7). If another key-up makes it 8 within 1000 ms, this call's comparison fails
        /// and it does nothing, leaving the sync to the later call.
        /// </summary>
        private async void NeedSync(int a)
        {
            await Task.Delay(1000);
            if (a == needSyncNum)
            {
                NotifyMenuDataChanged();
                TryToSync();
            }
        }

        /// <summary>
        /// Reacts only for the checkbox that last received focus, whose TabIndex holds the row's
        /// _Id (set in TaskListItemCheckBox_GetFocus).
        /// </summary>
        private void TaskListItemCheckBox_CheckedChange(object sender, RoutedEventArgs e)
        {
            // 控制未选中和鼠标位置一致.
            if ((sender as CheckBox).TabIndex == selectedTaskId)
            {
                bool? isChecked = (sender as CheckBox).IsChecked;

                TaskViewModel selectedTask = Enumerable.FirstOrDefault<TaskViewModel>(projectData.DisplayListTask, p => p._Id == (sender as CheckBox).TabIndex);
                if (selectedTask != null && !selectedTask.IsLabel)
                {
                    TaskModel originalTaskModel = Enumerable.FirstOrDefault<TaskModel>(projectData.Tasks, p => p.id == selectedTask.id);
                    // Toggles only when the new check state disagrees with the stored status:
                    // status 2 being unchecked, or status 0 being checked. A state that already
                    // matches is ignored, and any other status is never toggled from here.
                    if (originalTaskModel != null && ((originalTaskModel.status == 2 && isChecked == false) || (originalTaskModel.status == 0 && isChecked == true)))  // 直接点击的选择才会事件.
                    {
                        UpdateTaskCompleteStatus(originalTaskModel);
                    }
                }
            }
        }

        /// <summary>
        /// Unlike the checkbox, a click on this grid toggles completion without any state check;
        /// the grid's Tag holds the row's _Id.
        /// </summary>
        private void TaskListItemModePathGrid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // 点击Grid.
            TaskViewModel selectedTask = Enumerable.FirstOrDefault<TaskViewModel>(projectData.DisplayListTask, p => p._Id == (int)(sender as Grid).Tag);
            if (selectedTask != null && !selectedTask.IsLabel)
            {
                TaskModel originalTaskModel = Enumerable.FirstOrDefault<TaskModel>(projectData.Tasks, p => p.id == selectedTask.id);
                if (originalTaskModel != null)
                {
                    UpdateTaskCompleteStatus(originalTaskModel);
                }
            }
        }

        private void TaskListItemCheckBox_GetFocus(object sender, RoutedEventArgs e)
        {
            selectedTaskId = (sender as CheckBox).TabIndex;
        }

        /// <summary>
        /// Waits 50 ms before completing the task, then starts a sync and refreshes the menu data
        /// once the model and list have been updated.
        /// </summary>
        private async void UpdateTaskCompleteStatus(TaskModel originalTaskModel)
        {
            await Task.Delay(50);
            await CompleteTask(originalTaskModel);
            TryToSync();
            NotifyMenuDataChanged();
        }

        /// <summary>
        /// Has two paths. A task with no repeat rule, or whose rule yields no next date, simply
        /// toggles between 0 and 2. A repeating task instead produces a completed copy, while the
        /// original moves to its next occurrence and stays open.
        /// </summary>
        private async Task CompleteTask(TaskModel originalTaskModel)
        {
            originalTaskModel.remindTime = null;
            DateTime? nextStartDate = originalTaskModel.startDate;
            // When repeatFrom is "1", the next date is computed from today: today's date with the
            // old start's hour and minute (seconds 0), or the current time if there was no start
            // date. Example: a start of 09:30 on an earlier day gives today at 09:30.
            if (originalTaskModel.repeatFrom == "1")
            {
                nextStartDate = Utils.IsEmptyDate(nextStartDate)
                    ? new DateTime?(DateTime.Now)
                    : new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, nextStartDate.Value.Hour, nextStartDate.Value.Minute, 0);
            }


            // An empty repeat rule, or one that gives an empty next date from nextStartDate, takes
            // the plain toggle path, which also clears repeatFlag so the task no longer repeats.
            if (string.IsNullOrEmpty(originalTaskModel.repeatFlag) || (!string.IsNullOrEmpty(originalTaskModel.repeatFlag) && Utils.IsEmptyDate(Utils.RRule2NextDateTime(originalTaskModel.repeatFlag, nextStartDate))))
            {
                // Any status other than 2 becomes 2; only a status of 2 reopens to 0.
                originalTaskModel.status = originalTaskModel.status == 2 ? 0 : 2;
                originalTaskModel.repeatFlag = "";

                if (originalTaskModel.status == 2)
                {
                    // A newly completed task takes the sort order from
                    // GetMinSortOrderInCompletedSection and gets the current time as
                    // completedTime; reopening clears completedTime.
                    originalTaskModel.sortOrder = TaskDao.GetMinSortOrderInCompletedSection(projectData.Tasks);
                    originalTaskModel.completedTime = DateTime.Now;
                }
                else
                {
                    originalTaskModel.completedTime = null;
                }

                await TaskListDiffer.Merge(projectData, originalTaskModel, ModifyType.Modify);
            }
            else
            {
                // The completed copy starts as a clone of the original; _Id 0 and a fresh guid
                // make it a separate record instead of overwriting the original.
                TaskViewModel newTask = new TaskViewModel(originalTaskModel);
                newTask._Id = 0;
                newTask.id = Utils.GetGuid();
                newTask.Status = 2;
                newTask.RepeatFlag = "";
                newTask.CompletedTime = DateTime.Now;
                newTask.sortOrder = TaskDao.GetMinSortOrderInCompletedSection(projectData.Tasks);

                // Moves the original to the next occurrence computed from the same rule and start
                // as the check above, and reopens it with status 0.
                originalTaskModel.startDate = Utils.RRule2NextDateTime(originalTaskModel.repeatFlag, nextStartDate);
                originalTaskModel.remindTime = null;
                originalTaskModel.status = 0;

                // Updates the visible row in place so it shows the reopened status and new start
                // date.
                TaskViewModel taskViewModel = projectData.DisplayListTask.FirstOrDefault(t => t.id == originalTaskModel.id);
                if (taskViewModel != null)
                {
                    taskViewModel.Status = 0;
                    taskViewModel.StartDate = (DateTime)originalTaskModel.startDate;
                }

                TaskModel repeatTask = await newTask.UpdateOrInsertTaskWithTask(true, "", "", "", true);
                // The new copy is recorded with sync code 4, while the modified original is
                // recorded with code 0 at the end of the method.
                await SyncStatusDao.AddSyncStatus(newTask.id, 4);

                //更新checkList列表
                if (originalTaskModel.items == null)
                {
                    originalTaskModel.items =
                        (await TaskDetailItemViewModel.taskDetailItemDataService.GetTaskDetailItemListDBByTaskServerIDAsync(
                            originalTaskModel
                                .id))
                        .ToArray();
                }

                //更新reminders列表
                if (originalTaskModel.reminders == null)
                {
                    originalTaskModel.reminders = (await TaskReminderDao.GetTaskReminderListDBByTaskServerIDAsync(originalTaskModel.id)).ToArray();
                }

                // Copies checklist items, reminders and attachments onto the completed copy, then
                // saves the copy again with them attached.
                repeatTask.items = await Utils.CopyCheckListItem(repeatTask, originalTaskModel.items);
                repeatTask.reminders = await Utils.CopyReminderItem(repeatTask, originalTaskModel.reminders);
                repeatTask.attachments = await Utils.CopyAttachmentItem(repeatTask, originalTaskModel.id);
                await TaskDao.UpdateOrInsertTaskByIdListDBAsync(repeatTask);

                // 删除原任务
                if (Utils.IsEmptyDate(originalTaskModel.startDate))
                {
                    originalTaskModel.deleted = 1;
                    await TaskDao.DeleteTaskToTrash(originalTaskModel);
                    await SyncStatusDao.AddTrashTaskStatus(originalTaskModel.id);
                }

                // Merges the reopened original and the completed copy into projectData together.
                await TaskListDiffer.Merge(projectData, originalTaskModel, repeatTask);
            }
            
            // Both paths end here: the original is saved, given sync status 0, and a
            // content-change event is posted with no delay.
            await new TaskViewModel(originalTaskModel).UpdateOrInsertTask(true, "", "", "", true);
            await SyncStatusDao.AddSyncStatus(originalTaskModel.id, 0);
            eventBus.Post(new TaskContentChangeEvent(), TimeSpan.Zero);
        }


        private void ShowTaskScrollViewer_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
        }

        /// <summary>
        /// Unless the date was saved or cleared, the calendar reverts to oldSaveDate, discarding
        /// any selection made while the popup was open.
        /// </summary>
        private void choosePopup_Closed(object sender, EventArgs e)
        {
            isChoosed = false;
            if (!isSaveTime && !isClearDate)
            {
                chooseDatePopupCalendar.SelectedDate = oldSaveDate;
            }
        }

        private async void clearGrid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            CustomerDialog dialog = new CustomerDialog(Application.Current.FindResource("Center_Clear_Trash_Title").ToString(), Application.Current.FindResource("Center_Clear_Trash_Content").ToString(), MessageBoxButton.OKCancel);
            dialog.Owner = Window.GetWindow(this);
            bool? dialogResult = dialog.ShowDialog();
            // A dialog result of null or false cancels, so trash is emptied only after OK.
            if (dialogResult == null || dialogResult == false) return;

            //network request
            string json = await NetWork.getHttpWebRequest("/api/v2/trash/empty", "", null, Properties.Settings.Default["LoginUserAuth"].ToString(), "DELETE", false, false);

            noTaskGridTitleTextBox.Text = Application.Current.FindResource("Center_NoTask_TextBox_Title_NoTrash").ToString();
            noTaskGridContentTextBox.Text = Application.Current.FindResource("Center_NoTask_TextBox_Content_NoTrash").ToString();
            noTaskGrid.Visibility = Visibility.Visible;

            LoadData();
            taskItemNavigateCallback.onClearTrash();
        }

        #region 打印
        private void printGrid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Print();
        }

        /// <summary>
        /// 打印
        /// </summary>
        private void Print()
        {
            System.Windows.Controls.PrintDialog printDialog = new System.Windows.Controls.PrintDialog();
            // Only when the print dialog returns true is centerListGrid printed as it is currently
            // rendered, with a resource string as the job description.
            if (printDialog.ShowDialog() == true)
            {
                printDialog.PrintVisual(centerListGrid, Application.Current.FindResource("Public_ValvoNix").ToString());
            }
        }

        #endregion

        private void orderGrid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // This placeholder Grid has no children, so if SortType.none, or a value not listed,
            // leaves it in place, no option is highlighted.
            Grid selectedItem = new Grid();
            ((((chooseOrderCustomComboBoxItem.Children[0] as StackPanel).Children[0]) as System.Windows.Shapes.Path).Fill) = Utils.FindColorInResource("text_foreground_primary");
            ((((chooseOrderCustomComboBoxItem.Children[0] as StackPanel).Children[1]) as TextBlock).Foreground) = Utils.FindColorInResource("text_foreground_primary");
            ((((chooseOrderProjectComboBoxItem.Children[0] as StackPanel).Children[0]) as System.Windows.Shapes.Path).Fill) = Utils.FindColorInResource("text_foreground_primary");
            ((((chooseOrderProjectComboBoxItem.Children[0] as StackPanel).Children[1]) as TextBlock).Foreground) = Utils.FindColorInResource("text_foreground_primary");
            ((((chooseOrderDueDateComboBoxItem.Children[0] as StackPanel).Children[0]) as System.Windows.Shapes.Path).Fill) = Utils.FindColorInResource("text_foreground_primary");
            ((((chooseOrderDueDateComboBoxItem.Children[0] as StackPanel).Children[1]) as TextBlock).Foreground) = Utils.FindColorInResource("text_foreground_primary");
            ((((chooseOrderTitleComboBoxItem.Children[0] as StackPanel).Children[0]) as System.Windows.Shapes.Path).Fill) = Utils.FindColorInResource("text_foreground_primary");
            ((((chooseOrderTitleComboBoxItem.Children[0] as StackPanel).Children[1]) as TextBlock).Foreground) = Utils.FindColorInResource("text_foreground_primary");
            ((((chooseOrderPriorityComboBoxItem.Children[0] as StackPanel).Children[0]) as System.Windows.Shapes.Path).Fill) = Utils.FindColorInResource("text_foreground_primary");
            ((((chooseOrderPriorityComboBoxItem.Children[0] as StackPanel).Children[1]) as TextBlock).Foreground) = Utils.FindColorInResource("text_foreground_primary");
            ((((chooseOrderAssignComboBoxItem.Children[0] as StackPanel).Children[0]) as System.Windows.Shapes.Path).Fill) = Utils.FindColorInResource("text_foreground_primary");
            ((((chooseOrderAssignComboBoxItem.Children[0] as StackPanel).Children[1]) as TextBlock).Foreground) = Utils.FindColorInResource("text_foreground_primary");

            // All six sort options were reset to the normal colour above; this picks the one
            // matching the current SortType so that it alone gets the primary colour.
            switch (projectData.SortType)
            {
                case SortType.sortOrder:
                    selectedItem = chooseOrderCustomComboBoxItem;
                    break;
                case SortType.project:
                    selectedItem = chooseOrderProjectComboBoxItem;
                    break;
                case SortType.dueDate:
                    selectedItem = chooseOrderDueDateComboBoxItem;
                    break;
                case SortType.title:
                    selectedItem = chooseOrderTitleComboBoxItem;
                    break;
                case SortType.priority:
                    selectedItem = chooseOrderPriorityComboBoxItem;
                    break;
                case SortType.assignee:
                    selectedItem = chooseOrderAssignComboBoxItem;
                    break;
                case SortType.none:
                    break;
            }

            if (selectedItem.Children.Count != 0)
            {
                ((((selectedItem.Children[0] as StackPanel).Children[0]) as System.Windows.Shapes.Path).Fill) = Utils.FindColorInResource("color_primary");
                ((((selectedItem.Children[0] as StackPanel).Children[1]) as TextBlock).Foreground) = Utils.FindColorInResource("color_primary");
            }
            // Toggles the popup, so a second click on the same grid closes it.
            chooseOrderPopup.IsOpen = !chooseOrderPopup.IsOpen;
        }


    }
}
