/*
 * Handles the center task list's user events and the callbacks that other pages and the
 * completed-task sync send it. Sort and "more" menu clicks change the shared projectData, rebind
 * taskListView to its DisplayListTask, mark the project or group for update and call TryToSync.
 * Task change, title change and paging callbacks merge results into projectData and restore the
 * list's selection. The add-task box reparses its text on each change, colours the date words it
 * recognises, and lets a click on a coloured word exclude that word from later parses through
 * notNeedRecognizeStrings and hithIndexList.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using gartaVia.Dal;
using gartaVia.Views.Search;
using gartaVia.Models;
using gartaVia.Resource;
using gartaVia.Util;
using gartaVia.Util.DateParser;
using gartaVia.Util.Provider;
using gartaVia.Util.Sync;
using gartaVia.ViewModels;
using gartaVia.Properties;
using Chronic;
using Newtonsoft.Json;

namespace gartaVia.Views
{
    /// <summary>
    /// CenterListPage.xaml 的交互逻辑
    /// </summary>
    public partial class CenterListPage : Page, LeftMenuPage.ProjectSelectedCallback,
        RightDetailPage.TaskChangeCallback, CompletedListSyncService.Callback
    {
        #region 排序

        /// <summary>
        /// Applies the sort chosen in the order popup, whose Grid Tag holds either "6" or the
        /// integer value of a Constants.SortType.
        /// </summary>
        private async void chooseOrderItemGrid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // 按日期排序时无法切换顺序
            if (SortProjectData.isSortDate)
            {
                return;
            }

            // Writes the selected task's edited title to the database first, so the rebinding
            // below does not drop the edit; the call is async void, so it is not awaited.
            SaveLastEditTask();
            // With two or more tasks selected the detail pane is hidden, because the selection
            // will not survive the rebinding.
            if (taskListView.SelectedItems != null && taskListView.SelectedItems.Count >= 2)
            {
                eventBus.Post("HideDetail");
            }
            // Tag "6" clears the per-date manual order stored under the project's SortOrderId and
            // reapplies the current sort type, without changing it.
            if ((sender as Grid).Tag.ToString() == "6")
            {
                await TaskSortOrderInDateDao.DeleteTaskSortOrderInDateDBByProjectIdAsync(projectData.SortOrderId);
                if (this.projectIdentity != null)
                {
                    this.projectIdentity.SortType = projectData.SortType;
                }
                this.sortByDuedateDefaultComboBoxItem.Visibility = Visibility.Collapsed;
                await projectData.Sort(projectData.SortType);
                this.taskListView.ItemsSource = projectData.DisplayListTask;
            }
            else
            {
                // Copies the icon geometry of the clicked item (Grid > StackPanel > first Path)
                // into orderPath, so the sort button shows the chosen mode.
                this.orderPath.Data = ((((sender as Grid).Children[0] as StackPanel).Children[0] as System.Windows.Shapes.Path).Data);
                int orderMode = int.Parse((sender as Grid).Tag.ToString());
                // Data is reloaded and resorted only when the mode really changes; clicking the
                // current mode still marks the project for sync below.
                if (orderMode != (int)projectData.SortType)
                {
                    projectData.SortType = (Constants.SortType)orderMode;
                    // Whether the "default due date" item shows depends on the new sort type, so
                    // it is evaluated after SortType is set.
                    this.sortByDuedateDefaultComboBoxItem.Visibility = await projectData.GetShowDefaultDuedate() ? Visibility.Visible : Visibility.Collapsed;
                    if (this.projectIdentity != null)
                    {
                        this.projectIdentity.SortType = (Constants.SortType)orderMode;
                    }
                    // Reloads the data, completed tasks included, for the same identity, whose
                    // SortType was just updated, and then sorts it by the new mode.
                    projectData = await taskDataProvider.GetProjectDataWithCompleted(projectIdentity);
                    await projectData.Sort((Constants.SortType)orderMode);
                    this.taskListView.ItemsSource = projectData.DisplayListTask;
                }
                // Only a normal list or a project group carries a sync_status to mark; for other
                // list kinds the sort is applied only locally.
                if (projectData is NormalListData)
                {
                    (projectData as NormalListData).Project.sync_status = Constants.SyncStatus.SYNC_UPDATE.ToString();
                }
                else if (projectData is ProjectGroupData)
                {
                    (projectData as ProjectGroupData).projectGroup.sync_status = Constants.SyncStatus.SYNC_UPDATE.ToString();
                }
            }
            // Runs after both branches, so a Tag "6" reset is also pushed to the server; the popup
            // closes last.
            TryToSync();
            this.chooseOrderPopup.IsOpen = false;
        }

        #endregion

        #region 更多
        /// <summary>
        /// Dispatches the "more" popup by Grid Tag: 0 shares the project, 1 toggles hiding of
        /// completed tasks, 3 prints; any other tag only closes the popup.
        /// </summary>
        private void chooseMoreItemGrid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            this.morePopup.IsOpen = false;
            switch (int.Parse((sender as Grid).Tag.ToString()))
            {
                case 0:
                    ShareProject(projectData.DefaultProjectModel.id);
                    break;
                case 1:
                    // Flips the stored HideComplete flag and saves it before applying it; the
                    // differ receives "show", the inverse of the new flag. Example: HideComplete
                    // false becomes true, so HideOrShowCompleted gets false and hides completed
                    // tasks.
                    Properties.Settings.Default["HideComplete"] = !(bool)Properties.Settings.Default["HideComplete"];
                    Properties.Settings.Default.Save();
                    TaskListDiffer.HideOrShowCompleted(projectData, !(bool)Properties.Settings.Default["HideComplete"]);
                    break;
                case 3:
                    Print();
                    break;
            }
        }

        /// <summary>
        /// Finds the TaskModel by local _Id behind the selected TaskViewModel, copies the view
        /// model's title into it, saves it and queues a SYNC_UPDATE status; nothing happens if
        /// nothing is selected or no model matches.
        /// </summary>
        async private void SaveLastEditTask()
        {
            if (taskListView.SelectedItem != null)
            {
                TaskViewModel model = (TaskViewModel)taskListView.SelectedItem;
                var task = projectData.Tasks.FirstOrDefault(p => p._Id == model._Id);
                if (task != null)
                {
                    task.title = model.Title;
                    await TaskDao.UpdateOrInsertTaskByIdListDBAsync(task);
                    await SyncStatusDao.AddSyncStatus(task.id, Constants.SyncStatus.SYNC_UPDATE);
                }
            }
        }

        #endregion

        #region Button Mouse事件
        /// <summary>
        /// Clicking the more button toggles the popup, so a second click closes it.
        /// </summary>
        private void moreGrid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            this.morePopup.IsOpen = !this.morePopup.IsOpen;
        }

        private void shareGrid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            ShareProject(projectData.DefaultProjectModel.id);
        }

        /// <summary>
        /// The dialog is modal and owned by this page's window, so it stays above that window and
        /// blocks it until closed.
        /// </summary>
        private void ShareProject(string projectid)
        {
            Window share = new ShareProjectDialog(projectid) {Owner = Window.GetWindow(this)};
            share.ShowDialog();
        }

        /// <summary>
        /// The clear button of the time popup is shown only while the pointer is over the popup;
        /// Hidden keeps its layout space.
        /// </summary>
        private void setTimePopupGrid_MouseEnter(object sender, MouseEventArgs e)
        {
            if (chooseTimePopupClearGrid.Visibility == Visibility.Hidden)
                chooseTimePopupClearGrid.Visibility = Visibility.Visible;
        }

        private void setTimePopupGrid_MouseLeave(object sender, MouseEventArgs e)
        {
            if (chooseTimePopupClearGrid.Visibility == Visibility.Visible)
                chooseTimePopupClearGrid.Visibility = Visibility.Hidden;
        }

        private void chooseRemindPopupGrid_MouseEnter(object sender, MouseEventArgs e)
        {
            if (chooseRemindPopupClearGrid.Visibility == Visibility.Hidden)
                chooseRemindPopupClearGrid.Visibility = Visibility.Visible;
        }

        private void chooseRemindPopupGrid_MouseLeave(object sender, MouseEventArgs e)
        {
            if (chooseRemindPopupClearGrid.Visibility == Visibility.Visible)
                chooseRemindPopupClearGrid.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// For the default-due-date item only its inner Grid (second child of the first StackPanel)
        /// gets the hover brush; every other popup item highlights its whole Grid.
        /// </summary>
        private void PopupMenuItem_MouseEnter(object sender, MouseEventArgs e)
        {
            if ((sender as Grid) == this.sortByDuedateDefaultComboBoxItem)
            {
                (((sender as Grid).Children[0] as StackPanel).Children[1] as Grid).Background = (Utils.FindColorInResource("popup_item_background_hover") as Brush);
            }
            else
            {
                (sender as Grid).Background =
                (Utils.FindColorInResource("popup_item_background_hover") as Brush);
            }
        }

        /// <summary>
        /// Mirrors PopupMenuItem_MouseEnter and restores the normal brush on the same element it
        /// changed.
        /// </summary>
        private void PopupMenuItem_MouseLeave(object sender, MouseEventArgs e)
        {
            if ((sender as Grid) == this.sortByDuedateDefaultComboBoxItem)
            {
                (((sender as Grid).Children[0] as StackPanel).Children[1] as Grid).Background = (Utils.FindColorInResource("popup_item_background") as Brush);
            }
            else
            {
                (sender as Grid).Background = (Utils.FindColorInResource("popup_item_background") as Brush);
            }
        }

        /// <summary>
        /// Releasing mouse capture after a date is picked keeps the calendar from holding the
        /// mouse, so the next click reaches the rest of the popup.
        /// </summary>
        private void chooseDatePopupCalendar_SelectedDatesChanged(object sender, SelectionChangedEventArgs e)
        {
            Mouse.Capture(null);
        }

        #endregion

        #region 添加任务流 MouseMove事件

        private void iconGrid_MouseEnter(object sender, MouseEventArgs e)
        {
            ((sender as Grid).Children[0] as System.Windows.Shapes.Path).Fill = (Utils.FindColorInResource("icon_fill_hover") as Brush);
        }

        private void iconGrid_MouseLeave(object sender, MouseEventArgs e)
        {
            ((sender as Grid).Children[0] as System.Windows.Shapes.Path).Fill = (Utils.FindColorInResource("icon_fill") as Brush);
        }

        /// <summary>
        /// The hover brush is applied only when the icon shows the base add-task brush; the brushes
        /// are compared by reference, so an icon that holds another brush keeps it.
        /// </summary>
        private void add_Task_Icon_Grid_MouseEnter(object sender, MouseEventArgs e)
        {
            if (((sender as Grid).Children[0] as System.Windows.Shapes.Path).Fill == Utils.FindColorInResource("add_task_stackpanel_icon_fill"))
            {
                ((sender as Grid).Children[0] as System.Windows.Shapes.Path).Fill = (Utils.FindColorInResource("add_task_stackpanel_icon_fill_hover") as Brush);
            }
        }

        /// <summary>
        /// Restores the base brush only if the hover brush is still set, so it mirrors the enter
        /// handler.
        /// </summary>
        private void add_Task_Icon_Grid_MouseLeave(object sender, MouseEventArgs e)
        {
            if (((sender as Grid).Children[0] as System.Windows.Shapes.Path).Fill == Utils.FindColorInResource("add_task_stackpanel_icon_fill_hover"))
            {
                ((sender as Grid).Children[0] as System.Windows.Shapes.Path).Fill = (Utils.FindColorInResource("add_task_stackpanel_icon_fill") as Brush);
            }


        }

        #endregion

        #region RightDetailPage.TaskChangeCallback

        /// <summary>
        /// 其他页面通知CenterList，Task发生修改
        /// </summary>
        /// <param name="task">被修改的Task</param>
        public async void OnTaskChanged(TaskModel task, bool isReload = false, string type = "", string kind = "", string fromProjectId = "", bool isNeedUpload = true)
        {
            // Callbacks that arrive before any project is loaded are ignored.
            if (projectData == null)
            {
                return;
            }
            if (type == "DELETE")
            {
                await TaskListDiffer.Merge(projectData, task, ModifyType.Delete);
            }
            else
            {
                // After the merge, if the task is no longer in this project's Tasks (for example
                // it moved elsewhere), the detail pane showing it is hidden.
                await TaskListDiffer.Merge(projectData, task, ModifyType.Modify);
                var doTask = projectData.Tasks.FirstOrDefault(p => p.id == task.id);
                if (doTask == null)
                {
                    eventBus.Post("HideDetail");
                }
            }
        }

        /// <summary>
        /// 收到详情任务Title发生改变的事件
        /// </summary>
        /// <param name="taskId"></param>
        /// <param name="title"></param>
        public void OnTaskTitleChanged(string taskId, string title)
        {
            //更新Task列表中的title
            var model = projectData.DisplayListTask.FirstOrDefault(p => p.id == taskId);
            // Only the displayed view model's title changes here; nothing is saved.
            if (model != null)
            {
                model.Title = title;
            }

        }

        #endregion

        /// <summary>
        /// 重复任务完成后回调函数
        /// </summary>
        /// <param name="originalTask"></param>
        /// <param name="repeatTask"></param>
        public void OnRepeatTaskComplete(TaskModel originalTask, TaskModel repeatTask)
        {
            // Reloads the whole current project on the UI thread, so the completed instance and
            // the newly created repeat task both show.
            Utils.RunOnUIThread(Dispatcher, () => { OnProjectSelected(projectIdentity); });
        }

        /// <summary>
        /// Receives paged or completed-task loads; results for an earlier LoadMoreIdentity are
        /// dropped, so a load that finishes after the user switched lists cannot overwrite the
        /// current one.
        /// </summary>
        public async void OnLoaded(ProjectIdentity projectId, bool drainOff)
        {

            if (projectId.LoadMoreIdentity != this.projectIdentity.LoadMoreIdentity)
            {
                return;
            }
            var nextLoadProjectData = await taskDataProvider.GetDisplayTaskNextLimit(projectId);
            if (nextLoadProjectData != null)
            {
                // The new data replaces projectData entirely, taking over the identity and the
                // DrainOff flag from the loader, and is sorted before display.
                projectData = nextLoadProjectData;
                projectData.ProjectIdentity = projectId;
                projectData.DrainOff = drainOff;
                await projectData.Sort(projectData.SortType);
                // The current selection is copied before ItemsSource is replaced, because
                // rebinding clears it; a single selection is kept by id because the old view model
                // objects are not in the new list.
                string oldSelectedid = "";
                List<Object> list = new List<Object>();
                if (taskListView.SelectedItems != null)
                {
                    foreach (Object item in taskListView.SelectedItems)
                    {
                        list.Add(item);
                    }
                    if (list == null || taskListView.SelectedItems.Count == 1)
                    {
                        oldSelectedid = (taskListView.SelectedItem as TaskViewModel).id;
                    }
                }


                // Closed projects are greyed before binding, so the list never shows them as
                // editable.
                SetListDisable();

                this.taskListView.ItemsSource = projectData.DisplayListTask;
                this.ResetEmptyView(projectData);
                // Several selected items are matched by id in the new list, with SelectionChanged
                // detached so that re-adding each item does not run the selection handler.
                if (list != null && list.Count > 1)
                {
                    taskListView.SelectionChanged -= taskListView_SelectionChanged;
                    foreach (object item in list)
                    {
                        var find = this.projectData.DisplayListTask.FirstOrDefault(p => p.id == (item as TaskViewModel).id);
                        if (find != null)
                        {
                            taskListView.SelectedItems.Add(find);
                        }
                    }
                    taskListView.SelectionChanged += taskListView_SelectionChanged;
                }
                else if (!string.IsNullOrWhiteSpace(oldSelectedid))
                {
                    // A single selection is restored by id; the one-millisecond delay yields
                    // before ScrollIntoView so the rebound list can settle first.
                    this.taskListView.SelectedItem = this.projectData.DisplayListTask.FirstOrDefault(p => p.id == oldSelectedid);
                    await Task.Delay(1);
                    this.taskListView.ScrollIntoView(this.taskListView.SelectedItem);
                }
            }
        }

        /// <summary>
        /// 当项目下所有未完成任务都完成，所有任务删去；
        /// 再取消这个操作，任务变为closed，无法编辑，颜色需设置为灰色；
        /// </summary>
        private void SetListDisable()
        {
            // Only disables the items; when the project is not closed the items keep their current
            // IsEnable.
            if (projectData.IsProjectClosed)
            {
                foreach (var item in projectData.DisplayListTask)
                {
                    item.IsEnable = false;
                }
            }
        }

        /// <summary>
        /// 如果已完成页面还没有加载过，切换已完成项目的页面
        /// </summary>
        void TryLoadMoreWhenSelected()
        {
            // Asks the loader first, so changing selection does not fetch completed tasks again
            // once they are loaded, unlike TryLoadMore, which always asks.
            if (completedTaskLoader.NeedPullCompletedTasks(projectIdentity))
            {
                completedTaskLoader.TryLoadCompletedTasks(this.projectIdentity);
            }
        }

        void TryLoadMore()
        {
            completedTaskLoader.TryLoadCompletedTasks(this.projectIdentity);
        }

        /// <summary>
        /// 设置中间列表选中的Task的Sid
        /// </summary>
        /// <param name="taskId">task Id</param>
        /// <param name="focus">是否要focus住该Task</param>
        private void SetSelectedTask(String taskId, bool focus = false)
        {
            // The id is stored even when no displayed task matches it, so selectedTaskSid can name
            // a task that is not in the list.
            this.selectedTaskSid = taskId;
            var task = this.projectData.DisplayListTask.FirstOrDefault(p => p.id == taskId);
            if (task != null)
            {
                this.taskListView.SelectedItem = task;
                if (focus)
                {
                    this.SetSelectedTaskFocused(task);
                }
            }
        }

    #region 添加任务

        #region RichTextBox事件

        /// <summary>
        /// Every edit of the add-task box updates the tag popup and hint text, then starts a title
        /// parse.
        /// </summary>
        private void addTaskRichTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextRange docTr = new TextRange(this.addTaskRichTextBox.Document.ContentStart, this.addTaskRichTextBox.Document.ContentEnd);
            // The trimmed text without line breaks is used for the tag check; the popup gets the
            // text after the last '#', e.g. "buy milk #wor" gives "wor", along with the caret X
            // position and the viewport height.
            string color = docTr.Text.Replace("\r", "").Replace("\n", "").Trim();

            if (TagUtils.TryShowTag(color))
            {
                ShowTagPopup(sender as RichTextBox, color.Split('#').Last(), color.Length, this.addTaskRichTextBox.CaretPosition.GetCharacterRect(LogicalDirection.Forward).X, this.addTaskRichTextBox.ViewportHeight);
            }
            else
            {
                this.tagPopup.IsOpen = false;
            }

            // The emptiness check removes only line breaks, so text made only of spaces counts as
            // non-empty and keeps the hint hidden.
            color = docTr.Text.Replace("\r", "").Replace("\n", "");
            if (string.IsNullOrEmpty(color))
            {
                addTaskHintTextBlock.Visibility = Visibility.Visible;
                // Emptying the box forgets the words the user chose not to recognise and turns
                // parsing back on.
                notNeedRecognizeStrings.Clear();
                isNeedParserTitle = true;
            }
            else
            {
                addTaskHintTextBlock.Visibility = Visibility.Collapsed;
            }
            try
            {
                if (isNeedParserTitle)
                {
                    string value = docTr.Text;
                    // changeCount is increased on every parse request, so ParserTitle can tell
                    // whether a newer edit has followed it.
                    ParserTitle(value, ++changeCount);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Shows a hand cursor over recognised date words and an I-beam elsewhere, but only while
        /// parsing is on.
        /// </summary>
        private void addTaskRichTextBox_MouseMove(object sender, MouseEventArgs e)
        {
            if (!isNeedParserTitle)
            {
                return;
            }
            Point mousePoint = e.GetPosition(addTaskRichTextBox);
            TextPointer startPoint = addTaskRichTextBox.Document.ContentStart;
            TextPointer move = addTaskRichTextBox.GetPositionFromPoint(mousePoint, true);
            // Moving the pointer on to the end of the text (two symbols before ContentEnd, facing
            // forward) gives an I-beam and skips the word search.
            if (move.GetNextInsertionPosition(move.LogicalDirection) != null)
            {
                //当鼠标黑色I在全文本的末尾时，不实行编辑操作
                if (move.GetOffsetToPosition(addTaskRichTextBox.Document.ContentEnd)
                    == 2 && move.LogicalDirection == LogicalDirection.Forward)
                {
                    addTaskRichTextBox.Document.Cursor = Cursors.IBeam;
                    return;
                }

                // Find word from position
                int index = new TextRange(startPoint, move).Text.Length;
                foreach (var item in hithIndexList)
                {
                    if (index >= item.start && index <= item.end)
                    {
                        addTaskRichTextBox.Document.Cursor = Cursors.Hand;
                        return;
                    }
                }
                addTaskRichTextBox.Document.Cursor = Cursors.IBeam;
            }
        }
        /// <summary>
        /// 添加任务语义化改变颜色
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void addTaskRichTextBox_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Point mousePoint = e.GetPosition(addTaskRichTextBox);
            TextPointer startPoint = addTaskRichTextBox.Document.ContentStart;
            TextPointer move = addTaskRichTextBox.GetPositionFromPoint(mousePoint, true);
            // Uses the same hit test as the mouse-move handler, so a click acts on exactly the
            // span that showed the hand cursor.
            if (move.GetNextInsertionPosition(move.LogicalDirection) != null)
            {
                //当鼠标黑色I在全文本的末尾时，不实行编辑操作
                if (move.GetOffsetToPosition(addTaskRichTextBox.Document.ContentEnd)
                    == 2 && move.LogicalDirection == LogicalDirection.Forward)
                {
                    return;
                }

                // Find word from position
                int index = new TextRange(startPoint, move).Text.Length;
                foreach (var item in hithIndexList)
                {
                    if (index >= item.start && index <= item.end)
                    {
                        notNeedRecognizeStrings.Add(item.text);
                        TextRange tr = new TextRange(item.startTP, item.endTP);

                        tr.ApplyPropertyValue(TextElement.ForegroundProperty, new SolidColorBrush(Colors.Black));
                        addTaskRichTextBox.Document.Cursor = Cursors.IBeam;
                        return;
                    }
                }
            }
        }

        #endregion
        /// <summary>
        /// Parses the add-task text for a date, repeat rule and reminder; the call is stale if
        /// changeCount has moved on, so during fast typing only the last edit's parse continues.
        /// </summary>
        private async void ParserTitle(string text, int a)
        {
            // The one-millisecond delay yields so that quickly following TextChanged events can
            // raise changeCount first.
            await Task.Delay(1);
            if (a != changeCount)
            {
                return;
            }
            // A date the user picked by hand takes priority, so parsing stops.
            if (isUserChooseDate)
            {
                return;
            }
            // The handler is detached because recolouring the recognised words changes the
            // document and would raise TextChanged again, starting another parse.
            addTaskRichTextBox.TextChanged -= addTaskRichTextBox_TextChanged;
            ParseDueDate newParserTask = null;
            try
            {
                // Tomorrow and week lists parse relative to tomorrow, so undated words fall on the
                // next day; tag lists are not parsed, which leaves the result null.
                if (projectData is TomorrowListData || projectData is WeekListData)
                {
                    newParserTask = TitleParser.parse(text, notNeedRecognizeStrings, DateTime.Now.AddDays(1));
                }
                else if (!(projectData is TagListData))
                {
                    newParserTask = TitleParser.parse(text, notNeedRecognizeStrings);
                }
            }
            catch (Exception)
            {

            }
            // No date was found: the chosen date, repeat rule and parser state are reset, the
            // recognised spans are forgotten and the handler is reattached.
            if (newParserTask == null)
            {
                isChooseDate = false;
                isClearDate = true;
                oldSaveDate = null;
                addTaskRRule = "";
                parsertask = null;
                if (!isUserChooseDate)
                {
                    this.initDateTime();
                    clearChooseTimePopup();
                    this.chooseRepeatPopupButton.Content = Application.Current.FindResource("Center_Choose_Repeat_Popup_Button_Content").ToString();
                    this.customChooseRepeatPopupTextBlock.Visibility = Visibility.Collapsed;
                }
                hithIndexList.Clear();
                addTaskRichTextBox.TextChanged += addTaskRichTextBox_TextChanged;
                return;
            }

            // A relative duration with no due date becomes a date: with a reminder the due date is
            // today at midnight; with a positive duration it is now plus the duration, with an
            // on-time reminder.
            if (newParserTask.getValvoNixDuration() != null && Utils.IsEmptyDate(newParserTask.dueDate))
            {
                if (!String.IsNullOrEmpty(newParserTask.reminder))
                {
                    newParserTask.dueDate = DateTime.Now.Date;
                }
                else if (newParserTask.getValvoNixDuration().IsPositive())
                {
                    // Each unit is added in turn, starting from now. Example: at 10:00 a duration
                    // of 2 hours and 1 day gives 12:00 on the next day.
                    newParserTask.dueDate = DateTime.Now;

                    newParserTask.dueDate = newParserTask.dueDate.AddMinutes(newParserTask.getValvoNixDuration().getMinutes());
                    newParserTask.dueDate = newParserTask.dueDate.AddHours(newParserTask.getValvoNixDuration().getHours());
                    newParserTask.dueDate = newParserTask.dueDate.AddDays(newParserTask.getValvoNixDuration().getDays());
                    newParserTask.dueDate = newParserTask.dueDate.AddMonths(newParserTask.getValvoNixDuration().getMonths());
                    newParserTask.dueDate = newParserTask.dueDate.AddYears(newParserTask.getValvoNixDuration().getYears());
                    newParserTask.setReminder(ValvoNixDuration.ON_TIME);
                }
            }
            // The parsed date is applied to the add-task controls before logging and before the
            // recognised words are coloured.
            SetDateOnTask(text, newParserTask);

            log(newParserTask);
            await ChangeColor(addTaskRichTextBox, newParserTask.getRecognizeStrings(), newParserTask.lang);
        }
        #endregion
    }
}
