/*
 * Handles the drop phase of dragging a task row in the center task list and applies the drop
 * according to the list's current sort type. While dragging, DrawLineOnMouseItem shows a drop line
 * on the hovered row and records that row in lastDropLineIndex. On release, the code checks that
 * the pointer is inside the list, and TryMoveItem captures the target row's section in
 * newDropSection. MoveItem turns the line row and the hovered half into a final index, and
 * MoveAndUpdate picks the UpdateDataOrderBy method that reorders, moves, reschedules,
 * reprioritizes, reassigns or completes the task. The value -2 in oldDropIndex and
 * lastDropLineIndex means no drag or no drop line, and both are reset to it after every release.
 */
using Ical.Net;
using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using gartaVia.Dal;
using gartaVia.ViewModels;
using gartaVia.Models;
using gartaVia.Resource;
using gartaVia.Util;
using gartaVia.Util.Sync;
using GaldeTo;
using gartaVia.Util.Provider;
using gartaVia.Views;
using Chronic;
using System.Runtime.CompilerServices;
using System.Windows.Threading;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

namespace gartaVia.Views
{
    /// <summary>
    /// Interaction logic for CenterListPage.xaml
    /// </summary>
    public partial class CenterListPage : Page, LeftMenuPage.ProjectSelectedCallback, RightDetailPage.TaskChangeCallback, CompletedListSyncService.Callback
    {
        /*
         * 根据SortType设置进行分类
         */
        #region Drag's other method
        private void DrawLineOnMouseItem(int newDropIndex, TaskViewModel temp, Rect bounds, Point mousePos)
        {
            // item_mouse_pos is the pointer's Y divided by half the row height, so values below 1
            // mean the top half: for a 40-pixel row, Y=15 gives 0.75 (top) and Y=30 gives 1.5
            // (bottom).
            var half_height = bounds.Height / 2;
            var item_mouse_pos = mousePos.Y / half_height;

            temp.DropLineVisibility = "Visible";
            // On a label row the line is put at the bottom for either half, so the line is not
            // drawn above a label; other rows get it on the hovered edge.
            if (item_mouse_pos < 1) // Top half of row
            {
                if (temp.IsLabel)
                {
                    temp.DropLineVerticalAlignment = "Bottom";
                }
                else
                {
                    temp.DropLineVerticalAlignment = "Top";
                }
            }
            else if (item_mouse_pos >= 1)// Bottom half of row
            {
                temp.DropLineVerticalAlignment = "Bottom";
            }

            // -2 and -1 mean no row holds a line yet; otherwise the previous row's line is
            // collapsed so only one line shows, and hovering the same row again keeps its line.
            if (lastDropLineIndex != -2 && lastDropLineIndex != -1 && lastDropLineIndex != newDropIndex)
            {
                projectData.DisplayListTask[lastDropLineIndex].DropLineVisibility = "Collapsed";
            }
            // TryMoveItem reads this index on release as the row the drop is aimed at.
            lastDropLineIndex = newDropIndex;
        }

        private void taskListView_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // The selection handler is attached on each left-button release.
            taskListView.SelectionChanged += taskListView_SelectionChanged;

            // With the drop popup open over a valid dragged row, a DropEvent carrying the dragged
            // task id is posted with no delay, before any move below is applied.
            if (oldDropIndex > -1 && taskListViewDropPopup.IsOpen)
            {
                TaskViewModel dropTask = projectData.DisplayListTask[oldDropIndex];
                if (dropTask != null)
                {
                    eventBus.Post(new DropEvent(dropTask.id), TimeSpan.Zero);
                }
            }
            // oldDropIndex is -2 when no drag started; otherwise the list's corners are mapped
            // into main-window coordinates to build its on-screen rectangle.
            if (oldDropIndex != -2)
            {
                Point p = taskListView.TranslatePoint(new Point(0, 0), Application.Current.MainWindow);
                Point p2 = taskListView.TranslatePoint(new Point(taskListView.ActualWidth, taskListView.ActualHeight), Application.Current.MainWindow);
                Rect r = new Rect(p, p2);

                Point m = new Point(e.GetPosition(Application.Current.MainWindow).X, e.GetPosition(Application.Current.MainWindow).Y);
                // A release outside the list's rectangle moves nothing, but the state below is
                // still reset.
                if (r.Contains(m))
                {
                    TryMoveItem(e);
                }
            }

            // Resetting to -2 here makes a later release without a new drag do nothing.
            oldDropIndex = -2;
            lastDropLineIndex = -2;
            taskListViewDropPopup.IsOpen = false;
        }

        /// <summary>
        /// 移动任务
        /// </summary>
        /// <param name="e"></param>
        private void TryMoveItem(MouseEventArgs e)
        {
            // Both the drop-line row and the dragged row must be real indices for a move.
            if (lastDropLineIndex > -1 && oldDropIndex > -1)
            {
                // The row container is fetched before the range check and may come back null,
                // which the branch below handles.
                ListViewItem mouseItem = ListViewDropManage.GetListViewItem(taskListView, lastDropLineIndex);
                // The range check guards the indexers below; an out-of-range line row resets the
                // drag state and returns without moving.
                if (lastDropLineIndex < 0 || lastDropLineIndex >= projectData.DisplayListTask.Count)
                {
                    oldDropIndex = -2;
                    lastDropLineIndex = -2;
                    taskListViewDropPopup.IsOpen = false;
                    return;
                }
                TaskViewModel newModel = projectData.DisplayListTask[lastDropLineIndex];
                // Every UpdateDataOrderBy method decides what the drop means from newDropSection,
                // so it must be set before MoveItem runs.
                newDropSection = newModel.Section;
                projectData.DisplayListTask[lastDropLineIndex].DropLineVisibility = "Collapsed";

                //计算对数据的移动方式
                if (mouseItem != null) // Mouse is hovering over item
                {
                    Rect bounds = VisualTreeHelper.GetDescendantBounds(mouseItem);
                    Point mousePos = e.GetPosition(mouseItem);

                    // oldDropIndex is passed as both the first and last argument; MoveItem reads
                    // only the last.
                    MoveItem(bounds, mousePos, oldDropIndex, lastDropLineIndex, oldDropIndex);
                }
                else
                {
                    // An all-zero Rect and Point make MoveItem use its rule for drops without row
                    // geometry.
                    MoveItem(new Rect(), new Point(), oldDropIndex, lastDropLineIndex, oldDropIndex);
                }
            }

            oldDropIndex = -2;
            lastDropLineIndex = -2;
            taskListViewDropPopup.IsOpen = false;
        }

        /// <summary>
        /// 1,2,3,4,5 拖动到3之前，oldDropIndex1=2,newDropIndex=2,oldDropIndex2=2
        /// 1,2,3,4,5 拖动到3之后，oldDropIndex1=2,newDropIndex=2,oldDropIndex2=2
        /// 1,2,3,4,5 拖动到1之前，oldDropIndex1=2,newDropIndex=0,oldDropIndex2=2
        /// 1,2,3,4,5 拖动到1之后，oldDropIndex1=2,newDropIndex=0,oldDropIndex2=2
        /// 
        /// 1,2,3,4,5 拖动到5之前，oldDropIndex1=0,newDropIndex=4,oldDropIndex2=0
        /// 1,2,3,4,5 拖动到5之后，oldDropIndex1=0,newDropIndex=4,oldDropIndex2=0
        /// </summary>
        /// <param name="bounds"></param>
        /// <param name="mousePos"></param>
        /// <param name="oldDropIndex1"></param>
        /// <param name="newDropIndex"></param>
        /// <param name="oldDropIndex2"></param>
        private void MoveItem(Rect bounds, Point mousePos, int oldDropIndex1, int newDropIndex, int oldDropIndex2)
        {
            // Finds the index the dragged row should take, as Move(old, new) on the display list
            // would place it; a pointer exactly at the row's top-left corner also takes this path.
            if (bounds == new Rect() || mousePos == new Point())
            {
                // Without geometry a downward drag lands on the line row's index and an upward
                // drag one index after it, the same results as a bottom-half drop.
                if (oldDropIndex2 < newDropIndex)
                {
                    MoveAndUpdate(oldDropIndex2, newDropIndex);
                }
                else
                {
                    MoveAndUpdate(oldDropIndex2, newDropIndex+1);
                }
            }
            else
            {
                // The same half test as DrawLineOnMouseItem, so the move matches the line the user
                // saw.
                var half_height = bounds.Height / 2;
                var item_mouse_pos = mousePos.Y / half_height;

                // Dragging down, the rows between shift up once the dragged row leaves, so the top
                // half of row k means index k-1: dragging row 1 of a,b,c,d,e onto the top half of
                // row 3 gives Move(1,2), leaving a,c,b,d,e with b just above d.
                if (oldDropIndex2 < newDropIndex)
                {
                    if (item_mouse_pos < 1) // Top half of row
                    {
                        MoveAndUpdate(oldDropIndex2, newDropIndex-1);
                    }

                    else if (item_mouse_pos >= 1) // Bottom half of row
                    {
                        MoveAndUpdate(oldDropIndex2, newDropIndex);
                    }
                }
                else
                {
                    // Dragging up, the rows between shift down, so the top half of row k means
                    // index k and the bottom half k+1: dragging row 3 onto the bottom half of row
                    // 1 gives Move(3,2), leaving a,b,d,c,e.
                    if (item_mouse_pos < 1) // Top half of row
                    {
                        MoveAndUpdate(oldDropIndex2, newDropIndex);
                    }

                    else if (item_mouse_pos >= 1) // Bottom half of row
                    {
                        MoveAndUpdate(oldDropIndex2, newDropIndex+1);
                    }
                }
            }

            // The selection is cleared after the update call returns, while the async void update
            // methods may still be awaiting storage.
            taskListView.SelectedItems.Clear();
        }

        private void MoveAndUpdate(int oldDropIndex2, int newDropIndex)
        {
            // Only these six sort types do anything on a drop; any other value leaves the list and
            // data unchanged.
            switch (projectData.SortType)
            {
                case Constants.SortType.sortOrder:
                    UpdateDataOrderBySortOrder(oldDropIndex2, newDropIndex);
                    break;

                case Constants.SortType.project:
                    UpdateDataOrderByProject(oldDropIndex2, newDropIndex);
                    break;

                case Constants.SortType.dueDate:
                    UpdateDataOrderByDueDate(oldDropIndex2, newDropIndex);
                    break;

                case Constants.SortType.title:
                    UpdateDataOrderByTitle(oldDropIndex2, newDropIndex);
                    break;

                case Constants.SortType.priority:
                    UpdateDataOrderByPriority(oldDropIndex2, newDropIndex);
                    break;

                case Constants.SortType.assignee:
                    UpdateDataOrderByAssignee(oldDropIndex2, newDropIndex);
                    break;
            }
        }

        private void UpdateDataOrderBySortOrder(int oldDropIndex2, int newDropIndex)
        {
            // Proceeds when the target is the "empty" section or the first row carrying the target
            // section's name is an open group.
            if (newDropSection.Name == ("empty") || projectData.DisplayListTask.FirstOrDefault(p => p.Section.Name == newDropSection.Name).IsClassifyOpen)
            {
                //更新界面
                if (newDropSection.Name == ("empty"))
                {
                    // Only the "empty" section moves the row on screen here; this must come before
                    // UpdateSortOrder, which expects the dragged task to already sit at
                    // newDropIndex.
                    projectData.DisplayListTask.Move(oldDropIndex2, newDropIndex);
                }

                //更新数据库数据
                UpdateSortOrder(oldDropIndex2, newDropIndex);
            }
            else//“已完成”分组
            {
                // For a closed target group, only a drag from the "empty" section onto the
                // completed group does anything: it marks the task complete.
                if (oldDropSection.Name == "empty" && newDropSection.Name == Utils.GetString("Public_Completed_b"))
                {
                    UpdateTaskCompleteStatus(projectData.Tasks.FirstOrDefault(p => p._Id == projectData.DisplayListTask[oldDropIndex2]._Id));
                }
            }
        }

        private async void UpdateDataOrderByProject(int oldDropIndex2, int newDropIndex)
        {
            // Dropping on the completed group completes the task; any other section is a project,
            // and the task is moved to that section's SectionId.
            if (newDropSection.Name == (Utils.GetString("Public_Completed_b")))
            {
                UpdateTaskCompleteStatus(projectData.Tasks.FirstOrDefault(p => p._Id == projectData.DisplayListTask[oldDropIndex2]._Id));
            }
            else
            {
                TaskModel task = projectData.Tasks.FirstOrDefault(p => p.id == projectData.DisplayListTask[oldDropIndex2].id);
                string oldProject = "";
                if (task != null)
                {
                    task.status = TaskStatus.Normal;
                    // The old project id is kept so AddMoveProjectStatus can record the source
                    // project with the task id before the task is flagged as modified.
                    oldProject = task.projectId;
                    task.projectId = newDropSection.SectionId;
                    await SyncStatusDao.AddMoveProjectStatus(projectData.DisplayListTask[oldDropIndex2].id, oldProject);
                    await SyncStatusDao.AddSyncStatus(projectData.DisplayListTask[oldDropIndex2].id, SyncStatus.Modify);
                    // Merge updates the in-memory lists before the task is written to storage;
                    // nothing at all happens when the task is not found.
                    await TaskListDiffer.Merge(projectData, task, ModifyType.Modify);
                    await TaskDao.UpdateOrInsertTaskByIdListDBAsync(task);

                    NeedSync(needSyncNum);
                    NotifyMenuDataChanged();
                }
            }
        }

        private async void UpdateDataOrderByDueDate(int oldDropIndex2, int newDropIndex)
        {
            // Dropping on the completed group completes the task; any other section may get a new
            // per-date custom order and then sets the task's start date from the section.
            if (newDropSection.Name == (Utils.GetString("Public_Completed_b")))
            {
                UpdateTaskCompleteStatus(projectData.Tasks.FirstOrDefault(p => p._Id == projectData.DisplayListTask[oldDropIndex2]._Id));
            }
            else
            {
                TaskModel task = projectData.Tasks.FirstOrDefault(p => p.id == projectData.DisplayListTask[oldDropIndex2].id);
               
                // Only sections tied to one date keep a custom order inside that date; Outdated,
                // Week, Later, Nodate and completed drops skip straight to the date update.
                if (newDropSection.Name != (ds.Outdated.Name)
                    && newDropSection.Name != (ds.Week.Name)
                    && newDropSection.Name != (ds.Later.Name)
                    && newDropSection.Name != (ds.Nodate.Name)
                    && newDropSection.Name != (Utils.GetString("Public_Completed_b")))////拖拽到可移动分组
                {
                    //显示按自定义排序按钮
                    sortByDuedateDefaultComboBoxItem.Visibility = Visibility.Visible;

                    #region 批量更新分组内序列
                    // Any exception in this ordering block is swallowed, and the date update below
                    // still runs.
                    try
                    {

                        // Renumbering is needed when either neighbour of row newDropIndex is
                        // within 1 of it, such as 5 and 6, since no distinct whole midpoint fits
                        // between them.
                        if ((newDropIndex > 0 && Math.Abs(projectData.DisplayListTask[newDropIndex - 1].SortOrderInDate - projectData.DisplayListTask[newDropIndex].SortOrderInDate) <= 1)
                            || (newDropIndex < projectData.DisplayListTask.Count - 1 && Math.Abs(projectData.DisplayListTask[newDropIndex + 1].SortOrderInDate - projectData.DisplayListTask[newDropIndex].SortOrderInDate) <= 1)
                            )
                        {//离目标位置过近

                            // Non-label rows of the target section get 0, 102400, 204800 and so on
                            // in display order, saved under the user, the section's date and
                            // SortOrderId; the rows are updated in place, so the position math
                            // below reads the new values.
                            long nowSortOrderInDate = 0;
                            foreach (TaskViewModel model in projectData.DisplayListTask)
                            {

                                if (model.Section.Name == newDropSection.Name && !model.IsLabel)
                                {
                                    TaskSortOrderInDateModel singleModel = new TaskSortOrderInDateModel();
                                    singleModel.userid = Properties.Settings.Default.LoginUserId;
                                    singleModel.date = Utils.DateToSortOrderDate(newDropSection.SectionDate);
                                    singleModel.taskid = model.id;
                                    singleModel.taskName = model.Title;
                                    singleModel.projectid = projectData.SortOrderId;
                                    singleModel.sortOrder = nowSortOrderInDate;
                                    model.SortOrderInDate = nowSortOrderInDate;
                                    await TaskSortOrderInDateDao.UpdateOrInsertTaskSortOrderInDateAsync(singleModel);
                                    nowSortOrderInDate = nowSortOrderInDate + 102400;
                                }
                            }
                        }

                        #region 更新自定义排序

                        long nowOrder = 0;

                        // With an upward drag the row goes before the current row newDropIndex, so
                        // its neighbours are rows newDropIndex-1 and newDropIndex.
                        if (oldDropIndex2 > newDropIndex)//向上拖拽
                        {
                            // When row newDropIndex-2 is outside the section, or the index is 0 or
                            // 1, row newDropIndex is treated as first in its section and the new
                            // order is placed 102400 below it.
                            if (newDropIndex == 0 || newDropIndex == 1
                                || projectData.DisplayListTask[newDropIndex - 2].Section.Name != newDropSection.Name
                                )//拖拽到第一行
                            {
                                nowOrder = projectData.DisplayListTask[newDropIndex].SortOrderInDate - 102400;
                            }
                            else if (
                                projectData.DisplayListTask[newDropIndex].Section.Name != newDropSection.Name
                                )//拖拽到最后一行
                            {
                                // When row newDropIndex is outside the section, the drop is at the
                                // section's end, 102400 after the previous row.
                                nowOrder = projectData.DisplayListTask[newDropIndex - 1].SortOrderInDate + 102400;
                            }
                            else
                            {
                                // Otherwise the midpoint is used: neighbours at 102400 and 204800
                                // give 153600.
                                nowOrder = (projectData.DisplayListTask[newDropIndex - 1].SortOrderInDate
                                + projectData.DisplayListTask[newDropIndex].SortOrderInDate) / 2;
                            }

                        }
                        else//向下拖拽
                        {
                            // With a downward drag the row goes after the current row
                            // newDropIndex, so its neighbours are rows newDropIndex and
                            // newDropIndex+1.
                            if (newDropIndex == 0 || projectData.DisplayListTask[newDropIndex - 1].Section.Name != newDropSection.Name)
                            {
                                nowOrder = projectData.DisplayListTask[newDropIndex].SortOrderInDate - 102400;

                            }
                            else if (newDropIndex >= projectData.DisplayListTask.Count - 1 || projectData.DisplayListTask[newDropIndex + 1].Section.Name != newDropSection.Name)
                            {
                                // At the list's end, or when the next row is in another section,
                                // the order is 102400 past row newDropIndex.
                                nowOrder = projectData.DisplayListTask[newDropIndex].SortOrderInDate + 102400;

                            }
                            else
                            {
                                // Otherwise the row takes the midpoint of rows newDropIndex and
                                // newDropIndex+1.
                                nowOrder = (projectData.DisplayListTask[newDropIndex + 1].SortOrderInDate
                               + projectData.DisplayListTask[newDropIndex].SortOrderInDate) / 2;

                            }
                        }

                        // Only the dragged row's order changes here; the other rows keep theirs
                        // unless the block above renumbered them.
                        projectData.DisplayListTask[oldDropIndex2].SortOrderInDate = nowOrder;

                        await TaskSortOrderInDateDao.UpdateOrInsertTaskSortOrderInDateAsync(new TaskSortOrderInDateModel()
                        {
                            userid = Properties.Settings.Default.LoginUserId,
                            date = Utils.DateToSortOrderDate(newDropSection.SectionDate),
                            taskid = projectData.DisplayListTask[oldDropIndex2].id,
                            taskName = projectData.DisplayListTask[oldDropIndex2].Title,
                            projectid = projectData.SortOrderId,
                            sortOrder = nowOrder
                        });
                        #endregion

                    }
                    catch (Exception)
                    {
                    }

                    #endregion
                }

                // The date update runs for every non-completed section, including those that
                // skipped the custom-order block.
                if (task != null)
                {
                    task.status = TaskStatus.Normal;
                    // Dropping on Nodate clears the start date and deletes the task's stored
                    // reminders.
                    if(newDropSection.Name == (ds.Nodate.Name))
                    {
                        task.startDate = null;
                        await TaskReminderDao.DeleteTaskReminderListDBByTaskIDAsync(task.id);
                    }else if (!Utils.IsEmptyDate(newDropSection.SectionDate))
                    {
                        // A task without a start date becomes an all-day task on the section date;
                        // otherwise only the day changes, so a 14:30 start stays at 14:30 on the
                        // section's day with seconds set to 0.
                        if (Utils.IsEmptyDate(task.startDate))
                        {
                            task.startDate = newDropSection.SectionDate;
                            task.isAllDay = true;
                        }
                        else
                        {
                            task.startDate = new DateTime(newDropSection.SectionDate.Year,
                                newDropSection.SectionDate.Month,
                                newDropSection.SectionDate.Day,
                                task.startDate.Value.Hour,
                                task.startDate.Value.Minute,
                                0);
                        }
                    } 
                    // The reminder time follows the new start date and becomes null on a Nodate
                    // drop.
                    task.remindTime = task.startDate;
                }

                // The task is flagged Normal for sync, merged into the lists, tag highlights are
                // refreshed, and then the task is written to storage.
                await SyncStatusDao.AddSyncStatus(projectData.DisplayListTask[oldDropIndex2].id, SyncStatus.Normal);
                await TaskListDiffer.Merge(projectData, task, ModifyType.Modify);
                UpdateAllListTagHighLight();
                await TaskDao.UpdateOrInsertTaskByIdListDBAsync(task);

                NeedSync(needSyncNum);
                NotifyMenuDataChanged();
            }
        }

        private async void UpdateDataOrderByTitle(int oldDropIndex2, int newDropIndex)
        {
            if (newDropSection.Name == (Utils.GetString("Public_Completed_b")))
            {
                // Dropping on the completed group completes the task; any other title section
                // changes only the task's status to Normal.
                UpdateTaskCompleteStatus(projectData.Tasks.FirstOrDefault(p => p._Id == projectData.DisplayListTask[oldDropIndex2]._Id));
            }
            else
            {
                TaskModel task = projectData.Tasks.FirstOrDefault(p => p.id == projectData.DisplayListTask[oldDropIndex2].id);
                if (task != null)
                {
                    task.status = TaskStatus.Normal;
                }
                await SyncStatusDao.AddSyncStatus(projectData.DisplayListTask[oldDropIndex2].id, SyncStatus.Normal);
                await TaskListDiffer.Merge(projectData, task, ModifyType.Modify);
                await TaskDao.UpdateOrInsertTaskByIdListDBAsync(task);

                NeedSync(needSyncNum);
                NotifyMenuDataChanged();
            }
        }

        private async void UpdateDataOrderByPriority(int oldDropIndex2, int newDropIndex)
        {
            if (newDropSection.Name == (Utils.GetString("Public_Completed_b")))
            {
                // Dropping on the completed group completes the task; any other section sets the
                // priority to that section's Ordinal.
                UpdateTaskCompleteStatus(projectData.Tasks.FirstOrDefault(p => p._Id == projectData.DisplayListTask[oldDropIndex2]._Id));
            }
            else
            {
                TaskModel task = projectData.Tasks.FirstOrDefault(p => p.id == projectData.DisplayListTask[oldDropIndex2].id);
                if (task != null)
                {
                    task.status = TaskStatus.Normal;
                    task.priority = newDropSection.Ordinal;
                }
                await SyncStatusDao.AddSyncStatus(projectData.DisplayListTask[oldDropIndex2].id, SyncStatus.Normal);
                await TaskListDiffer.Merge(projectData, task, ModifyType.Modify);
                await TaskDao.UpdateOrInsertTaskByIdListDBAsync(task);

                NeedSync(needSyncNum);
                NotifyMenuDataChanged();
            }
        }

        private async void UpdateDataOrderByAssignee(int oldDropIndex2, int newDropIndex)
        {
            if (newDropSection.Name == (Utils.GetString("Public_Completed_b")))
            {
                // Dropping on the completed group completes the task; any other section sets the
                // assignee to that section's SectionUserId.
                UpdateTaskCompleteStatus(projectData.Tasks.FirstOrDefault(p => p._Id == projectData.DisplayListTask[oldDropIndex2]._Id));
            }
            else
            {
                TaskModel task = projectData.Tasks.FirstOrDefault(p => p.id == projectData.DisplayListTask[oldDropIndex2].id);
                if (task != null)
                {
                    task.status = TaskStatus.Normal;
                    task.assignee = newDropSection.SectionUserId;
                }
                await SyncStatusDao.AddSyncStatus(projectData.DisplayListTask[oldDropIndex2].id, SyncStatus.Normal);
                await TaskListDiffer.Merge(projectData, task, ModifyType.Modify);
                await TaskDao.UpdateOrInsertTaskByIdListDBAsync(task);

                NeedSync(needSyncNum);
                NotifyMenuDataChanged();
            }
        }

        private async void UpdateSortOrder(int oldDropIndex2, int newDropIndex)
        {
            // Acts only on the "empty" section, after the display list Move, so row newDropIndex
            // is already the dragged task and takes the target section.
            if (newDropSection.Name == ("empty"))
            {
                projectData.DisplayListTask[newDropIndex].Status = TaskStatus.Normal;
                projectData.DisplayListTask[newDropIndex].Section = newDropSection;
                //排序
                if (newDropIndex > 0 && newDropIndex < projectData.DisplayListTask.Count - 1
                    && projectData.DisplayListTask[newDropIndex + 1].Section.Name == projectData.DisplayListTask[newDropIndex].Section.Name)
                {
                    // With rows on both sides and the next row in the same section, sortOrder
                    // becomes the neighbours' midpoint: 1000 and 3000 give 2000.
                    projectData.DisplayListTask[newDropIndex].sortOrder =
                        (projectData.DisplayListTask[newDropIndex - 1].sortOrder + projectData.DisplayListTask[newDropIndex + 1].sortOrder) / 2;
                }
                else
                {
                    // At the top the row is placed a fixed step of 274877906944 below the next
                    // row, otherwise that step above the previous row; lastDropLineIndex still
                    // holds the line row here because this runs synchronously before TryMoveItem
                    // resets it.
                    if (lastDropLineIndex == 0 || newDropIndex == 0)
                    {
                        projectData.DisplayListTask[newDropIndex].sortOrder = projectData.DisplayListTask[newDropIndex + 1].sortOrder - 274877906944;
                    }
                    else
                    {
                        projectData.DisplayListTask[newDropIndex].sortOrder = projectData.DisplayListTask[newDropIndex - 1].sortOrder + 274877906944;
                    }
                }

                // The new status and sortOrder are copied to the matching TaskModel so
                // projectData.Tasks agrees with the display row.
                TaskModel upModel = projectData.Tasks.FirstOrDefault(p => p.id == projectData.DisplayListTask[newDropIndex].id);
                if (upModel != null)
                {
                    upModel.status = TaskStatus.Normal;
                    upModel.sortOrder = projectData.DisplayListTask[newDropIndex].sortOrder;
                }

                // The task is flagged Normal for sync and saved through its view model before
                // NeedSync and the menu refresh run.
                await SyncStatusDao.AddSyncStatus(projectData.DisplayListTask[newDropIndex].id, SyncStatus.Normal);
                await projectData.DisplayListTask[newDropIndex].UpdateOrInsertTask(false, "", "", "", true);

                NeedSync(needSyncNum);
                NotifyMenuDataChanged();
            }
        }


        #endregion
    }
}
