/*
 * Builds the grouped task list for one project view. The constructor empties the shared output
 * list and the group dictionary, then seeds a completed group. GetTaskList runs one grouping
 * method chosen by sort type, which fills taskClassifyDictionary with a header row and task rows
 * per group key. GenerateTaskList then copies the groups into taskList, putting the completed
 * group last. LeftMenuPage._ProjectClickCount is captured at construction, and filling stops once
 * it changes, so a newer builder takes over. GetAvatarUrl is a later, separate pass that sets
 * avatar URLs on rows already in taskList.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using gartaVia.Dal;
using gartaVia.Models;
using static gartaVia.Resource.Constants;
using gartaVia.Util;
using gartaVia.Views;

namespace gartaVia.ViewModels
{
    /// <summary>
    /// 初始化任务列表,实现过程与结果分离
    /// 包括无排序、sortOrder、日期、文件夹排序部分
    /// </summary>
    public class TaskListBuilder
    {
        /// <summary>
        /// Group key to rows: element 0 of each collection is the header row made by
        /// AddGroupTitleInTaskClassifyDictionary, and the rest are task rows. Groups are added in
        /// display order, and GenerateTaskList walks them in enumeration order.
        /// </summary>
        private Dictionary<string, ObservableCollection<TaskViewModel>> taskClassifyDictionary;
        /// <summary>
        /// Output list, emptied in the constructor and then appended to group by group, or directly
        /// by GenerateNoOrderTaskList.
        /// </summary>
        private ObservableCollection<TaskViewModel> taskList;
        /// <summary>
        /// Source tasks. GetCustomOrderList and GetTitleOrderList replace this reference with a
        /// sorted copy, so a later GetAvatarUrl walks that copy.
        /// </summary>
        private ObservableCollection<TaskModel> taskSaveList;
        private bool isHideComplete;
        /// <summary>
        /// Value of LeftMenuPage._ProjectClickCount just after this builder incremented it. A
        /// different value later means another builder has started and this one must stop adding
        /// rows.
        /// </summary>
        private int oldProjectClickCount;
        private Dictionary<string, ObservableCollection<TaskViewModel>> dictionary;
        /// <summary>
        /// Project being listed. Its _Id selects the date-grouping variant, its id feeds the
        /// share-user lookups, and its Color is the fallback row color.
        /// </summary>
        private ListItemViewModel originalProjectListItemViewModel;
        /// <summary>
        /// 初始化builder
        /// </summary>
        /// <param name="taskClassifyDictionary">临时新建一个等价的字典,生成后替代MainWindowVm.非静态类无法替代</param>
        public TaskListBuilder(ObservableCollection<TaskViewModel> taskList, ObservableCollection<TaskModel> taskSaveList, Dictionary<string, ObservableCollection<TaskViewModel>> taskClassifyDictionary, ListItemViewModel originalProjectListItemViewModel, bool isHideComplete)
        {
            // The caller's dictionary is filled in place, and clearing it first drops groups left
            // from an earlier build.
            this.taskClassifyDictionary = taskClassifyDictionary;
            this.taskClassifyDictionary.Clear();
            this.isHideComplete = isHideComplete;
            this.taskList = taskList;
            this.taskSaveList = taskSaveList;
            this.originalProjectListItemViewModel = originalProjectListItemViewModel;
            // The pre-increment both bumps the shared counter, which halts any builder still
            // filling, and records the new value for this builder.
            oldProjectClickCount = ++LeftMenuPage._ProjectClickCount;
            // Rows from an earlier build disappear here, before GetTaskList is even awaited.
            taskList.Clear();
            // The completed group exists only when completed tasks are shown.
            // AddGroupItemInTaskClassifyDictionary ignores keys that were never created, so
            // completed tasks then have nowhere to go unless a mode routes them elsewhere.
            if (!isHideComplete)
            {
                //新建已完成分组
                AddGroupTitleInTaskClassifyDictionary((-30007).ToString(), Application.Current.FindResource("Public_Completed").ToString());
            }
        }


        /// <summary>
        /// 分类处理过程
        /// </summary>
        public async Task GetTaskList(SortType sortType)
        {
            // Every branch except none only fills taskClassifyDictionary. None writes rows
            // straight into taskList and leaves the dictionary with at most the completed header
            // row.
            switch (sortType)
            {
                case SortType.none:
                    await GenerateNoOrderTaskList();
                    break;
                case SortType.sortOrder:
                    await GetCustomOrderList();
                    break;
                case SortType.project:
                    await GetProjectOrderList();
                    break;
                case SortType.dueDate:
                    // For dueDate, three specific project ids get narrower date groupings, and
                    // every other project gets the general date buckets.
                    switch (originalProjectListItemViewModel._Id)
                    {
                        case -20001:
                            await GetTodayDateOrderList();
                            break;
                        case -20002:
                            await GetTomorrowDateOrderList();
                            break;
                        case -20003:
                            await GetWeekDateOrderList();
                            break;
                        default:
                            await GetDateOrderList();
                            break;
                    }
                    break;
                case SortType.title:
                    await GetTitleOrderList();
                    break;
                case SortType.priority:
                    await GetPriorityOrderList();
                    break;
                case SortType.assignee:
                    await GetAssigneeOrderList();
                    break;
                default:
                    break;
            }
            //加入分组
            await GenerateTaskList();
        }

        /// <summary>
        /// Emits groups in dictionary order but holds back the completed group, appending it after
        /// all others even though the constructor inserted it first. Example: with Completed,
        /// Today, Tomorrow inserted in that order, rows come out Today, Tomorrow, Completed.
        /// </summary>
        private async Task GenerateTaskList()
        {
            //依据分类字典生成任务列表
            KeyValuePair<string, ObservableCollection<TaskViewModel>> completedTaskGroup = new KeyValuePair<string, ObservableCollection<TaskViewModel>>();
            foreach (var taskGroup in taskClassifyDictionary)
            {
                // Keys are compared as strings because every group key is stored in string form.
                if (taskGroup.Key == (-30007).ToString())
                {
                    completedTaskGroup = taskGroup;
                }
                else
                {
                    await ConcatTaskList(taskGroup);
                }

                // Checked after each group, so a newer builder stops this walk. Returning here
                // also skips the completed group.
                if (oldProjectClickCount != LeftMenuPage._ProjectClickCount)
                {
                    return;
                }
            }

            //添加已完成在最后
            if (completedTaskGroup.Key != null && completedTaskGroup.Value != null)
            {
                // completedTaskGroup stays a default pair with a null Key when no completed group
                // exists, so this runs only when isHideComplete was false.
                await ConcatTaskList(completedTaskGroup);
            }
        }

        /// <summary>
        /// Appends one group's rows to taskList. A group holding only its header row is skipped
        /// unless that row is marked Visible, so groups with no tasks produce no header.
        /// </summary>
        private async Task ConcatTaskList(KeyValuePair<string, ObservableCollection<TaskViewModel>> taskGroup)
        {
            var taskModelGroup = taskGroup.Value;
            if (taskModelGroup.Count > 1 || (taskModelGroup.Count > 0 && taskModelGroup[0].ItemVisibility == "Visible"))
            {
                // The header's Num counts the rows after element 0. A header plus 4 tasks shows 4.
                taskModelGroup[0].Num = taskModelGroup.Count - 1;
                // Header rows are created with IsClassifyOpen true, so a fresh build expands each
                // group. In the headerless sortOrder and title groups, element 0 is a task row
                // with ItemVisibility Visible, which passes both checks.
                if (taskModelGroup[0].IsClassifyOpen || taskModelGroup[0].ItemVisibility == "Visible")
                {
                    foreach (var taskViewModel in taskModelGroup)
                    {
                        // Checked per row, so a long group stops promptly when a newer build
                        // begins.
                        if (oldProjectClickCount != LeftMenuPage._ProjectClickCount)
                        {
                            return;
                        }
                        taskList.Add(taskViewModel);
                        // Yields for 1 ms after every tenth row; with 25 rows it pauses after rows
                        // 10 and 20. This lets other queued work run, including a newer build
                        // bumping the counter.
                        if (taskList.Count % 10 == 0)
                        {
                            await Task.Delay(1);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Creates a group whose only element is a header row carrying the key as id and the
        /// display title. Dictionary.Add throws ArgumentException on a repeated key, which is why
        /// callers that may repeat a key test ContainsKey first.
        /// </summary>
        private void AddGroupTitleInTaskClassifyDictionary(string id, string title)
        {
            taskClassifyDictionary.Add(id,
                new ObservableCollection<TaskViewModel>()
                {
                    new TaskViewModel
                    {
                        id = id,
                        ClassifyVisibility = "Visible",
                        IsClassifyOpen = true,
                        Title = title
                    }
                });
        }

        /// <summary>
        /// Adds a task row only to an existing group; tasks whose key has no group are dropped,
        /// which is how each mode filters tasks out. A null or Transparent task color takes the
        /// project's color, or Transparent when there is no project.
        /// </summary>
        private void AddGroupItemInTaskClassifyDictionary(string id, TaskModel itemTaskModel)
        {
            if (taskClassifyDictionary.ContainsKey(id))
            {
                taskClassifyDictionary[id].Add(new TaskViewModel(itemTaskModel)
                {
                    ItemVisibility = "Visible",
                    Color = (itemTaskModel.Color == "Transparent" || itemTaskModel.Color == null)
                        ? (originalProjectListItemViewModel != null ? originalProjectListItemViewModel.Color : "Transparent")
                        : itemTaskModel.Color
                });
            }
        }
        /// <summary>
        /// 协作人的头像
        /// </summary>
        private async Task<string> GetAvatarUrl(string assignee)
        {
            // long.Parse throws for a non-numeric assignee and for values beyond the long range.
            // An unknown user yields an empty string.
            var user = await UserPublicProfilesDao.GetUserInfoDBByuserIdAsync(long.Parse(assignee));
            if (user != null)
            {
                return user.avatarUrl;
            }

            return "";
        }

        /// <summary>
        /// 获取头像
        /// </summary>
        public async Task GetAvatarUrl()
        {
            //先用本地的数据赋值给任务
            await AddAvatarInTaskList();
            //再去请求数据库中是否有最新信息
            if (originalProjectListItemViewModel.id != null &&
                originalProjectListItemViewModel.id != "" &&
                originalProjectListItemViewModel.userCount > 1)
            {
                // Only a project with a non-empty id and a userCount above 1 refreshes profiles.
                // The first pass has already set avatars from stored data, so a null or empty
                // share list leaves those values as they are.
                var shareUserList = await Utils.GetShareUserList(originalProjectListItemViewModel.id);
                if (shareUserList != null && shareUserList.Count != 0)
                {
                    //获取当前项目参与者的信息,用于当前项目参与者头像获取
                    foreach (var shareUser in shareUserList)
                    {
                        if (shareUser.userCode != null)
                        {
                            // Share users without a userCode are skipped. The rest are written to
                            // the local profile table so the second AddAvatarInTaskList pass can
                            // pick up new avatar URLs.
                            await UserPublicProfilesDao.UpdateOrInsertUserInfoDBByuserCodeAsync(new UserPublicProfilesModel(shareUser));
                        }
                    }
                    //第二次赋值
                    await AddAvatarInTaskList();
                }
            }
        }
        /// <summary>
        /// Matches each assigned task in taskSaveList to its row in taskList by id and copies the
        /// stored avatar URL, writing only when it differs. Any exception, such as from parsing a
        /// non-numeric assignee, ends the whole pass silently, and rows already updated keep their
        /// new values.
        /// </summary>
        private async Task AddAvatarInTaskList()
        {
            try
            {
                foreach (var taskModelItem in taskSaveList)
                {
                    if (taskModelItem.assignee != null && taskModelItem.assignee != "")
                    {
                        var userPublicProfilesModel =
                            await UserPublicProfilesDao.GetUserInfoDBByuserIdAsync(long.Parse(taskModelItem.assignee));
                        var userViewModel =
                            taskList.FirstOrDefault(p => p.id == taskModelItem.id);
                        if (userPublicProfilesModel != null && userViewModel != null && userViewModel.AvatarUrl != userPublicProfilesModel.avatarUrl)
                        {
                            userViewModel.AvatarUrl = userPublicProfilesModel.avatarUrl;
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// 生成无排序模式下的任务列表
        /// </summary>
        private async Task GenerateNoOrderTaskList()
        {
            // No grouping: every task, completed or not, becomes a visible row in source order,
            // bypassing the dictionary.
            foreach (var taskModelItem in taskSaveList)
            {
                taskList.Add(new TaskViewModel(taskModelItem) { ItemVisibility = "Visible" });
            }
        }
        /// <summary>
        /// 获取有序模式下的任务列表
        /// </summary>
        private async Task GetCustomOrderList()
        {
            // The group is created and its header row removed at once. This leaves one untitled
            // group whose element 0 will be the first task row, so ConcatTaskList emits its rows
            // without a header.
            AddGroupTitleInTaskClassifyDictionary((-30013).ToString(), "");
            //去除未分类组
            taskClassifyDictionary[(-30013).ToString()].RemoveAt(0);
            
            //根据sortOrder重新排序
            taskSaveList =
                new ObservableCollection<TaskModel>(taskSaveList.OrderBy(p => p.sortOrder).ToList());

            //第二次分配已完成任务分组
            foreach (var taskModelItem in taskSaveList)
            {
                // Sorting before routing puts rows into the group in ascending sortOrder. With
                // completed hidden, tasks with status 1 or more match neither branch and are
                // dropped, and so are negative statuses.
                if (!isHideComplete && taskModelItem.status >= 1)
                {
                    AddGroupItemInTaskClassifyDictionary((-30007).ToString(), taskModelItem);
                }
                else if (taskModelItem.status == 0)
                {
                    AddGroupItemInTaskClassifyDictionary((-30013).ToString(), taskModelItem);
                }
            }
        }

        /// <summary>
        /// 获取文件夹排序方式下的任务列表
        /// </summary>
        private async Task GetProjectOrderList()
        {
            //第一次分配文件夹分组
            //先把project进行排序
            var projectList = (await ProjectDao.GetProjectListWithInboxDBAsync()).ToList().OrderBy(p => p.sortOrder).ToList();

            //去掉空project
            for (var i = 0; i < projectList.Count; i++)
            {
                // Projects with no task in taskSaveList are removed so no empty group is created,
                // and i-- offsets the shift after Remove. Example: for projects A, B, C with tasks
                // only in C, A is removed at i = 0, i returns to 0, B is removed, and C stays.
                var task = taskSaveList.FirstOrDefault(p => p.projectId == projectList[i].id);
                if (task == null)
                {
                    projectList.Remove(projectList[i]);
                    i--;
                }
            }

            //根据sortOrder重组ProjectList
            foreach (var projectModel in projectList)
            {
                // Groups are created in project sortOrder, which fixes their display order.
                if (!taskClassifyDictionary.ContainsKey(projectModel.id.ToString()))
                {
                    AddGroupTitleInTaskClassifyDictionary(projectModel.id, projectModel.name);
                }
            }

            //第二次分配已完成任务分组
            foreach (var item in taskSaveList)
            {
                // Completed here means status above 0. When completed tasks are hidden they fall
                // through to their project group instead of being dropped.
                if (!isHideComplete && item.status > 0)
                {
                    AddGroupItemInTaskClassifyDictionary((-30007).ToString(), item);
                }
                else
                {
                    var projectModel = projectList.FirstOrDefault(p => p.id == item.projectId);
                    if (projectModel != null)
                    {
                        // The shared task model itself is recolored before its row is built. The
                        // color fallback in AddGroupItemInTaskClassifyDictionary therefore applies
                        // only when the project color is null or Transparent.
                        item.Color = projectModel.color;
                        AddGroupItemInTaskClassifyDictionary(item.projectId, item);
                    }
                }
            }
        }

        /// <summary>
        /// 获取日期方式下的任务列表
        /// </summary>
        private async Task GetDateOrderList()
        {
            // Header creation order is the display order: Outdated, Today, Tomorrow, 7 days,
            // Later, No date, with Completed moved last by GenerateTaskList.
            AddGroupTitleInTaskClassifyDictionary((-30006).ToString(), Application.Current.FindResource("Public_Outdated").ToString());
            AddGroupTitleInTaskClassifyDictionary((-30002).ToString(), Application.Current.FindResource("Public_Today").ToString());
            AddGroupTitleInTaskClassifyDictionary((-30003).ToString(), Application.Current.FindResource("Public_Tomorrow").ToString());
            AddGroupTitleInTaskClassifyDictionary((-30004).ToString(), Application.Current.FindResource("Public_7Day").ToString());
            AddGroupTitleInTaskClassifyDictionary((-30005).ToString(), Application.Current.FindResource("Public_Later").ToString());
            AddGroupTitleInTaskClassifyDictionary((-30001).ToString(), Application.Current.FindResource("Public_NoDate").ToString());
            foreach (var itemTaskModel in taskSaveList)
            {
                if (!isHideComplete && itemTaskModel.status >= 1)
                {
                    AddGroupItemInTaskClassifyDictionary((-30007).ToString(), itemTaskModel);
                }
                else if (itemTaskModel.status == 0)
                {
                    // Year 1 is DateTime's default value and is treated like a missing date.
                    if (!itemTaskModel.startDate.HasValue || itemTaskModel.startDate.Value.Year == 1)
                    {
                        AddGroupItemInTaskClassifyDictionary((-30001).ToString(), itemTaskModel);
                    }
                    else if (itemTaskModel.startDate.Value.DayOfYear == DateTime.Now.DayOfYear &&
                             itemTaskModel.startDate.Value.Year == DateTime.Now.Year)
                    {
                        // Today and tomorrow are matched by day-of-year plus year, so the time of
                        // day is ignored.
                        AddGroupItemInTaskClassifyDictionary((-30002).ToString(), itemTaskModel);
                    }
                    else if (itemTaskModel.startDate.Value.DayOfYear == DateTime.Now.AddDays(1.0).DayOfYear &&
                             itemTaskModel.startDate.Value.Year == DateTime.Now.AddDays(1.0).Year)
                    {
                        AddGroupItemInTaskClassifyDictionary((-30003).ToString(), itemTaskModel);
                    }
                    else if ((itemTaskModel.startDate.Value.DayOfYear == DateTime.Now.AddDays(2.0).DayOfYear ||
                              itemTaskModel.startDate.Value.DayOfYear == DateTime.Now.AddDays(3.0).DayOfYear ||
                              itemTaskModel.startDate.Value.DayOfYear == DateTime.Now.AddDays(4.0).DayOfYear ||
                              itemTaskModel.startDate.Value.DayOfYear == DateTime.Now.AddDays(5.0).DayOfYear ||
                              itemTaskModel.startDate.Value.DayOfYear == DateTime.Now.AddDays(6.0).DayOfYear ||
                              itemTaskModel.startDate.Value.DayOfYear == DateTime.Now.AddDays(7.0).DayOfYear) &&
                             (itemTaskModel.startDate.Value.Year == DateTime.Now.AddDays(2.0).Year ||
                              itemTaskModel.startDate.Value.Year == DateTime.Now.AddDays(7.0).Year))
                    {
                        // Days 2 to 7 ahead match by day-of-year, and the year may come from
                        // either end of that window, so a week crossing New Year still matches.
                        // Example: late in December, a task five days ahead in January matches
                        // AddDays(5) by day and AddDays(7) by year.
                        AddGroupItemInTaskClassifyDictionary((-30004).ToString(), itemTaskModel);
                    }
                    else
                    {
                        // Remaining dated tasks split on the sign of their distance from now:
                        // future goes to Later, anything else to Outdated. A task dated earlier
                        // today never gets here because the Today check matched first.
                        if ((itemTaskModel.startDate.Value - DateTime.Now).TotalDays > 0.0)
                        {
                            AddGroupItemInTaskClassifyDictionary((-30005).ToString(), itemTaskModel);
                        }
                        else if ((itemTaskModel.startDate.Value - DateTime.Now).TotalDays <= 0.0)
                        {
                            AddGroupItemInTaskClassifyDictionary((-30006).ToString(), itemTaskModel);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// 获取今天方式下的任务列表
        /// </summary>
        private async Task GetTodayDateOrderList()
        {
            // The Today view keeps only today's tasks and overdue ones. Undated and future tasks
            // have no group and are dropped.
            AddGroupTitleInTaskClassifyDictionary((-30002).ToString(), Application.Current.FindResource("Public_Today").ToString());
            AddGroupTitleInTaskClassifyDictionary((-30006).ToString(), Application.Current.FindResource("Public_Outdated").ToString());
            foreach (var itemTaskModel in taskSaveList)
            {
                if (!isHideComplete && itemTaskModel.status >= 1)
                {
                    AddGroupItemInTaskClassifyDictionary((-30007).ToString(), itemTaskModel);
                }
                else if (itemTaskModel.status == 0)
                {
                    if (itemTaskModel.startDate.HasValue &&
                        itemTaskModel.startDate.Value.DayOfYear == DateTime.Now.DayOfYear &&
                        itemTaskModel.startDate.Value.Year == DateTime.Now.Year)
                    {
                        AddGroupItemInTaskClassifyDictionary((-30002).ToString(), itemTaskModel);
                    }
                    else if (itemTaskModel.startDate.HasValue && itemTaskModel.startDate.Value.Year != 1 &&
                             (itemTaskModel.startDate.Value - DateTime.Now).TotalDays <= 0.0)
                    {
                        // Year 1 is excluded so a default date is not counted as overdue.
                        AddGroupItemInTaskClassifyDictionary((-30006).ToString(), itemTaskModel);
                    }
                }
            }
        }
        /// <summary>
        /// 获取明天方式下的任务列表
        /// </summary>
        private async Task GetTomorrowDateOrderList()
        {
            // The Tomorrow view keeps only tasks dated tomorrow, plus completed tasks when they
            // are shown.
            AddGroupTitleInTaskClassifyDictionary((-30003).ToString(), Application.Current.FindResource("Public_Tomorrow").ToString());
            foreach (var itemTaskModel in taskSaveList)
            {
                if (!isHideComplete && itemTaskModel.status >= 1)
                {
                    AddGroupItemInTaskClassifyDictionary((-30007).ToString(), itemTaskModel);
                }
                else if (itemTaskModel.status == 0)
                {
                    if (itemTaskModel.startDate.HasValue &&
                        itemTaskModel.startDate.Value.DayOfYear == DateTime.Now.AddDays(1.0).DayOfYear &&
                        itemTaskModel.startDate.Value.Year == DateTime.Now.AddDays(1.0).Year)
                    {
                        AddGroupItemInTaskClassifyDictionary((-30003).ToString(), itemTaskModel);
                    }
                }
            }
        }
        /// <summary>
        /// 获取7天方式下的任务列表
        /// </summary>
        private async Task GetWeekDateOrderList()
        {
            // One header per array entry, keyed -300040 + i + 1: entry 0 gets -300039, entry 1
            // gets -300038, and so on.
            var staticDayArray = Utils.GetDateIn7DayTaskList();
            AddGroupTitleInTaskClassifyDictionary((-30006).ToString(), Application.Current.FindResource("Public_Outdated").ToString());
            for (var i = 0; i < staticDayArray.Length; i++)
            {
                AddGroupTitleInTaskClassifyDictionary((-300040 + i + 1).ToString(), staticDayArray[i]);
            }
            foreach (var item in taskSaveList)
            {
                if (!isHideComplete && item.status >= 1)
                {
                    AddGroupItemInTaskClassifyDictionary((-30007).ToString(), item);
                }
                else
                {
                    if (item.startDate.HasValue && item.startDate.Value.Year != 1)
                    {
                        // Comparing .Date values ignores time of day. Tasks dated before today go
                        // to Outdated and skip the day matching below.
                        if ((item.startDate.Value.Date - DateTime.Now.Date).Days < 0)
                        {
                            AddGroupItemInTaskClassifyDictionary((-30006).ToString(), item);
                            continue;
                        }
                    }
                    if (item.startDate.HasValue && item.startDate.Value.Year != 1)
                    {
                        for (int i = 0; i < staticDayArray.Length; i++)
                        {
                            // Index i is a day offset: a task whose date minus i days falls on
                            // today's day-of-year lands in group i. Example: a task two days ahead
                            // matches at i = 2 and goes to -300037; a task matching no offset is
                            // dropped.
                            if (item.startDate.Value.AddDays(-i).DayOfYear == DateTime.Now.DayOfYear)
                            {
                                AddGroupItemInTaskClassifyDictionary((-300040 + i + 1).ToString(), item);
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// 获取标题方式下的任务列表
        /// </summary>
        private async Task GetTitleOrderList()
        {
            // This is the same headerless single group as sortOrder mode, filled in title order
            // using the default string comparison.
            AddGroupTitleInTaskClassifyDictionary((-30013).ToString(), "");
            //去除未分类组
            taskClassifyDictionary[(-30013).ToString()].RemoveAt(0);
            //根据标题重新排序
            taskSaveList =
                new ObservableCollection<TaskModel>(taskSaveList.OrderBy(p => p.title).ToList());
            foreach (var taskModelItem in taskSaveList)
            {
                if (!isHideComplete && taskModelItem.status >= 1)
                {
                    AddGroupItemInTaskClassifyDictionary((-30007).ToString(), taskModelItem);
                }
                else if (taskModelItem.status == 0)
                {
                    AddGroupItemInTaskClassifyDictionary((-30013).ToString(), taskModelItem);
                }

            }
        }
        /// <summary>
        /// 获取优先级方式下的任务列表
        /// </summary>
        private async Task GetPriorityOrderList()
        {
            // Headers run High, Medium, Low, None in that order. Priority values 5, 3, 1 and 0 map
            // to them, and any other value gets no group.
            AddGroupTitleInTaskClassifyDictionary((-30008).ToString(), Application.Current.FindResource("Center_Choose_Importance_High").ToString());
            AddGroupTitleInTaskClassifyDictionary((-30009).ToString(), Application.Current.FindResource("Center_Choose_Importance_Medium").ToString());
            AddGroupTitleInTaskClassifyDictionary((-30010).ToString(), Application.Current.FindResource("Center_Choose_Importance_Low").ToString());
            AddGroupTitleInTaskClassifyDictionary((-30011).ToString(), Application.Current.FindResource("Center_Choose_Importance_Null").ToString());
            foreach (var item in taskSaveList)
            {
                if (!isHideComplete && item.status >= 1)
                {
                    AddGroupItemInTaskClassifyDictionary((-30007).ToString(), item);
                }
                else if (item.status == 0)
                {
                    if (item.priority == 0)
                    {
                        AddGroupItemInTaskClassifyDictionary((-30011).ToString(), item);
                    }
                    else if (item.priority == 1)
                    {
                        AddGroupItemInTaskClassifyDictionary((-30010).ToString(), item);
                    }
                    else if (item.priority == 3)
                    {
                        AddGroupItemInTaskClassifyDictionary((-30009).ToString(), item);
                    }
                    else if (item.priority == 5)
                    {
                        AddGroupItemInTaskClassifyDictionary((-30008).ToString(), item);
                    }
                }
            }
        }
        /// <summary>
        /// 获取协作人方式下的任务列表
        /// </summary>
        private async Task GetAssigneeOrderList()
        {
            // Each share user with a userCode gets a group keyed by userId as text, titled by
            // displayName or else username, and its profile is saved locally. Tasks are grouped by
            // matching the assignee string to these keys, so an assignee not among the share users
            // is dropped rather than put under No assign.
            var shareUserList = await Utils.GetShareUserList(originalProjectListItemViewModel.id);
            //分配协作人分组
            if (shareUserList != null && shareUserList.Count != 0)
            {
                foreach (var shareUser in shareUserList)
                {
                    if (shareUser.userCode != null)
                    {
                        if (!taskClassifyDictionary.ContainsKey(shareUser.userId.ToString()))
                        {
                            AddGroupTitleInTaskClassifyDictionary(shareUser.userId.ToString(), (shareUser.displayName != null && shareUser.displayName != "") ? shareUser.displayName : shareUser.username);
                        }

                        await UserPublicProfilesDao.UpdateOrInsertUserInfoDBByuserCodeAsync(new UserPublicProfilesModel(shareUser));
                    }
                }
            }

            // The No assign group is created after all user groups, so it is listed after them.
            AddGroupTitleInTaskClassifyDictionary((-30012).ToString(), Application.Current.FindResource("Public_No_Assign").ToString());
            //分配各组数据
            foreach (var taskModelItem in taskSaveList)
            {
                // Completed here means status above 0. With completed hidden, such tasks are
                // grouped by assignee like open ones.
                if (!isHideComplete && taskModelItem.status > 0)
                {
                    AddGroupItemInTaskClassifyDictionary((-30007).ToString(), taskModelItem);
                }
                else if (taskModelItem.assignee != null && taskModelItem.assignee != "")
                {
                    AddGroupItemInTaskClassifyDictionary(taskModelItem.assignee, taskModelItem);
                }
                else
                {
                    AddGroupItemInTaskClassifyDictionary((-30012).ToString(), taskModelItem);
                }
            }
        }
    }
}
