/*
 * Shows one task list at a time: it chooses All or Inbox at start, then whichever list the menu, a
 * search or a bus event asks for, loads that list's data through ProjectTaskDataProvider, and
 * drives the TaskList control, the quick-add box, the sort popup and the more menu from it.
 * SelectProject is the hub. It stores the loaded SortProjectData in _projectData and the identity
 * in _projectIdentity, and the click and change handlers read both later, so they expect a list to
 * have been loaded. Events from TaskList are raised again as this page's own public events.
 * Changes from a detail view come in through public methods that refresh one row or reload the
 * list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;
using EventBus;
using gartaVia.Converter;
using gartaVia.Dal;
using gartaVia.Event;
using gartaVia.Models;
using gartaVia.Resource;
using gartaVia.Util;
using gartaVia.Util.Provider;
using gartaVia.ViewModels;
using gartaVia.Views.Search;
using gartaVia.Views.TaskList;
using gartaVia.Views.Widget;

namespace gartaVia.Views
{
    /// <summary>
    /// TaskListPage.xaml 的交互逻辑
    /// </summary>
    public partial class TaskListPage : Page
    {
        #region Public Fields

        public delegate void SortOrderChangeDelegate(string projectId, Constants.SortType sortType);

        public delegate void TaskMoveDelegate(string taskId, string fromProjectId, string toProjectId);

        public delegate void TaskSelectDelegate(string taskId, string itemId, TaskSelectType type);

        #endregion Public Fields

        #region Private Fields

        /// <summary>
        /// Source of the SortProjectData for an identity; SelectProject is its only caller in this
        /// class.
        /// </summary>
        private readonly ProjectTaskDataProvider _taskDataProvider = new ProjectTaskDataProvider();
        private readonly SimpleEventBus _eventBus = SimpleEventBus.GetDefaultEventBus();
        /// <summary>
        /// Ids of closed projects that TryLoadClosedProjectData has flagged for a task pull while
        /// this page exists; the HashSet holds each id once.
        /// </summary>
        private readonly HashSet<string> _pulledProjectId = new HashSet<string>();

        /// <summary>
        /// Data of the list last loaded by SelectProject. It is set before UpdateView runs and is
        /// read by the sort, share and quick-add code, so those handlers need a load to have
        /// succeeded first.
        /// </summary>
        private SortProjectData _projectData;

        /// <summary>
        /// Identity of the shown list. Reloads reuse it (RefreshListEvent, ReloadSelectedProject,
        /// batch and detail changes), and its SortType is changed in place when the user picks an
        /// order.
        /// </summary>
        private ProjectIdentity _projectIdentity;
        /// <summary>
        /// Latest identity passed to SelectProject. It is compared by reference after the data
        /// await, so a slower earlier load drops its result instead of overwriting a newer
        /// selection.
        /// </summary>
        private ProjectIdentity _loadingIdentity;
        private ProjectIdentity _lastSelectedProject;
        /// <summary>
        /// Quick-add box currently placed in AddTaskGrid; InitQuickAddView rebuilds it when the
        /// list id changes or a forced refresh asks for it.
        /// </summary>
        private QuickAddView _quickAddView;

        #endregion Private Fields

        #region Public Constructors

        public TaskListPage()
        {
            InitializeComponent();
            // The TaskList handlers are hooked before Init starts the first load, so TasksLoaded
            // from that load already reaches RefreshEmptyView.
            InitTaskList();
            Init();
        }

        #endregion Public Constructors

        #region Private Methods

        private void Init()
        {
            // Registering subscribes the HandleEvent overloads marked EventSubscriber to the
            // default bus.
            _eventBus.Register(this);
            // Project sort starts hidden and custom sort visible; InitSortData sets both from the
            // first loaded list.
            ChooseOrderProjectComboBoxItem.Visibility = Visibility.Collapsed;
            ChooseOrderCustomComboBoxItem.Visibility = Visibility.Visible;
            InitData();
        }

        private void InitData()
        {
            // Runs the choice through the page's Dispatcher because SelectProject touches
            // controls. LoadData also reaches this method whenever a DisplayItemModel event
            // arrives.
            Utils.RunOnUiThread(Dispatcher, SelectAllOrInbox);
        }

        private async void SelectAllOrInbox()
        {
            // SmartListAll setting: Show always opens All; Auto opens All only when the task table
            // holds at least one task; any other value opens Inbox. For example, Auto with zero
            // tasks gives Inbox.
            var showMode = (ShowStatus)Properties.Settings.Default["SmartListAll"];
            var show = showMode == ShowStatus.Show ||
                       (showMode == ShowStatus.Auto && await TaskDao.GetAllTaskCount() > 0);

            if (show)
            {
                // The returned Task is not awaited, so this method finishes before the list has
                // loaded.
                SelectProject(ProjectIdentity.CreateAllProject());
            }
            else
            {
                SelectProject(ProjectIdentity.CreateInboxProject());
            }
        }

        [EventSubscriber]
        public void HandleEvent(ShowMenuEvent showMenuEvent)
        {
            Utils.RunOnUiThread(Dispatcher, () =>
            {
                // A menuVisibility of 0 shows the menu path grid; any other value collapses it.
                MenuPathGrid.Visibility = showMenuEvent.menuVisibility == 0 ? 
                    Visibility.Visible : 
                    Visibility.Collapsed;
            });
        }

        [EventSubscriber]
        public void HandleEvent(RefreshListEvent showMenuEvent)
        {
            Utils.RunOnUiThread(Dispatcher, () =>
            {
                // Reloads the current identity without forcing; a null _projectIdentity makes
                // SelectProject return at once.
                SelectProject(_projectIdentity);
            });
        }

        /// <summary>
        /// Only "Logout", "QuickAddTask" and "Setting" are acted on; other strings are ignored. Logout
        /// only resets the title and shows the empty hint; the others load the shown list again.
        /// </summary>
        [EventSubscriber]
        public void HandleEvent(string str)
        {
            if (str == "Logout")
            {
                Utils.RunOnUiThread(Dispatcher, () =>
                {
                    ListNameTextBlock.Text = Utils.GetString("Left_Menu_Project_Inbox");
                    NoTaskGrid.Visibility = Visibility.Visible;
                });
            }
            else if(str == "QuickAddTask" || str == "Setting")
            {
                Utils.RunOnUiThread(Dispatcher, () =>
                {
                    if (_projectIdentity != null)
                    {
                        // Forced, so the quick-add box is rebuilt with the current defaults along
                        // with the tasks; before any list is loaded nothing happens.
                        SelectProject(_projectIdentity, foreceRefresh: true);
                    }
                });
            }
        }

        [EventSubscriber]
        public void HandleEvent(DisplayItemModel displayItemModel)
        {
            // Any DisplayItemModel event restarts the All/Inbox choice, so the page leaves
            // whatever list it was showing.
            LoadData();
        }

        private void LoadData()
        {
            InitData();
        }

        public async void ProjectSelected(object sender, ProjectIdentity selectedProject)
        {
            // A menu selection forces a refresh, which rebuilds the quick-add box even when the
            // same list id is chosen again.
            await SelectProject(selectedProject, foreceRefresh: true);
        }

        public async void ProjectUpdated(object sender, ProjectIdentity editProject)
        {
            // Not forced: the quick-add box is rebuilt only if the edited list's id differs from
            // the shown one.
            await SelectProject(editProject);
        }

        public void OnSearch(object sender, string key)
        {
            // Closes the calendar before the search results are shown.
            _eventBus.Post(new CalendarEvent() {isShowCalendar = false}, TimeSpan.Zero);
            SearchFilterControl.ViewModel.SearchKey = key;
            SearchTasks(key, SearchFilterControl.ViewModel);
        }

        private void SearchTasks(string key, SearchFilterViewModel filter)
        {
            // Local results are shown first. The remote search then runs without being awaited and
            // reloads only if merging changed stored tasks.
            LoadSearchData(key, filter);
            SearchRemoteTask(key, filter);
        }

        private async void SearchRemoteTask(string key, SearchFilterViewModel filter)
        {
            var tasks = await Communicator.SearchRemoteTasks(key);
            // A null or empty remote result leaves the local view as it is.
            if (tasks != null && tasks.Count > 0)
            {
                // True from MergeTasks means stored tasks changed, so the same key and filter are
                // loaded again through a new search identity.
                if (await TaskHelper.MergeTasks(tasks))
                {
                    LoadSearchData(key, filter);
                }
            }
        }

        private async void LoadSearchData(string key, SearchFilterViewModel filter)
        {
            // Each call builds a new search identity, so through _loadingIdentity an older search
            // load gives way to a newer one; the refresh is not forced and loadMore is off.
            await SelectProject(ProjectIdentity.CreateSearchProject(key, filter), false, false);
        }


        private async void SearchFilterChanged(object sender, SearchFilterViewModel filter)
        {
            // Raised with null args before any reload, so listeners see every filter change, even
            // while no search is shown.
            OnSearchFilterChanged?.Invoke(this, null);
            // A filter change re-runs the search only while a search list is shown, reusing the
            // key stored in the current identity.
            if (_projectData is SearchListData)
            {
                SearchTasks(_projectIdentity.SearchKey, filter);
            }
        }

        /// <summary>
        /// Awaitable reload of the shown list without forcing, unlike the async void event-handler
        /// wrappers.
        /// </summary>
        public async Task ReloadSelectedProject()
        {
            await SelectProject(_projectIdentity);
        }

        /// <summary>
        /// Loads and shows a list; null returns at once. Order: collapse the left project list,
        /// fetch the data, drop a stale result, rebuild the quick-add box if needed, store the
        /// identity, then load TaskList and update the search filter, the closed-project flag and
        /// the header. If the provider returns null, the identity is still stored but TaskList and
        /// the header stay unchanged.
        /// </summary>
        public async Task SelectProject(ProjectIdentity selectedProject, bool foreceRefresh = false, bool loadMore = true)
        {
            if (selectedProject == null)
            {
                return;
            }
            _eventBus.Post(new MenuEvent()
            {
                leftProjectListVisibility = Visibility.Collapsed
            }, TimeSpan.Zero);

            _loadingIdentity = selectedProject;
            var projectData = await _taskDataProvider.GetProjectDataWithCompleted(selectedProject);
            // If another SelectProject started during the await, this call ends without touching
            // _projectData or the view. Because the check compares references, two overlapping
            // calls with the same instance both go on.
            if (!ReferenceEquals(_loadingIdentity, selectedProject)) return;
            _projectData = projectData;

            // The null check comes first, so _projectIdentity is read only once a box exists,
            // which means a list was already stored. It still holds the previous list here because
            // it is assigned below, and _projectData is already the new list's data, so the box
            // takes the new defaults.
            if (_quickAddView == null || foreceRefresh || _projectIdentity.Id != selectedProject.Id)
            {
                InitQuickAddView();
            }

            _projectIdentity = selectedProject;

            if (selectedProject.Id == "_special_id_group_all")
            {
                // The All list treats an unset sort (default or none) as sort by project. This
                // writes to the identity itself, so later reloads of the same instance keep
                // project sort.
                if (selectedProject.SortType == default(Constants.SortType) || selectedProject.SortType == Constants.SortType.none)
                {
                    selectedProject.SortType = Constants.SortType.project;
                }
            }

            if(_projectData == null)
            {
                return;
            }

            // The identity's sort type overrides whatever the provider put into the data.
            _projectData.SortType = selectedProject.SortType;
            
            TaskList.Load(selectedProject, foreceRefresh, "", loadMore, true, false);

           
            // Search lists show the filter bar and hook its change event; other lists hide the bar
            // and reset it.
            if (_projectData is SearchListData)
            {
                InitSearchData();
            }
            else
            {
                SearchFilterControl.Visibility = Visibility.Collapsed;
                SearchFilterControl.Reset();
            }

            // Not awaited; it acts only on closed normal projects.
            TryLoadClosedProjectData(_projectData);

            UpdateView();
        }

        private void InitTaskList()
        {
            // Each handler is removed before it is added, so a second call leaves one subscription
            // per event instead of two.
            TaskList.ItemSelect -= OnItemSelect;
            TaskList.ItemSelect += OnItemSelect;

            TaskList.TaskTitleChanged -= OnTitleChanged;
            TaskList.TaskTitleChanged += OnTitleChanged;

            TaskList.CheckItemTitleChanged -= OnCheckItemTitleChanged;
            TaskList.CheckItemTitleChanged += OnCheckItemTitleChanged;

            TaskList.TaskDelete -= OnTaskDelete;
            TaskList.TaskDelete += OnTaskDelete;

            TaskList.TaskChanged -= OnTaskChange;
            TaskList.TaskChanged += OnTaskChange;

            TaskList.TaskTitleSaved -= OnTaskTitleSaved;
            TaskList.TaskTitleSaved += OnTaskTitleSaved;

            TaskList.TasksLoaded -= OnTasksLoaded;
            TaskList.TasksLoaded += OnTasksLoaded;

            TaskList.BatchSelect -= OnBatchTaskSelected;
            TaskList.BatchSelect += OnBatchTaskSelected;

            TaskList.BatchChanged -= OnBatchTaskChanged;
            TaskList.BatchChanged += OnBatchTaskChanged;

            TaskList.BatchDeleted -= OnBatchTaskDeleted;
            TaskList.BatchDeleted += OnBatchTaskDeleted;

            TaskList.DragOver -= OnTaskDragging;
            TaskList.DragOver += OnTaskDragging;

            TaskList.DragDropped -= OnTaskDrop;
            TaskList.DragDropped += OnTaskDrop;
        }

        private void OnBatchTaskDeleted(object sender, List<string> taskIds)
        {
            // These forwarders raise TaskList events again as this page's events, with the page as
            // sender; OnTaskTitleSaved passes the original sender through instead.
            BatchTaskDeleted?.Invoke(this, taskIds);
        }

        private void OnTaskDrop(object sender, string taskId)
        {
            TaskDrop?.Invoke(this, taskId);
        }

        private void OnTaskDragging(object sender, DragMouseEvent e)
        {
            TaskDragging?.Invoke(this, e);
        }

        private void OnBatchTaskChanged(object sender, List<string> taskIds)
        {
            BatchTaskChanged?.Invoke(this, taskIds);
        }

        private void OnBatchTaskSelected(object sender, List<string> taskIds)
        {
            BatchTaskSelected?.Invoke(this, taskIds);
        }

        private void OnTaskTitleSaved(object sender, string taskId)
        {
            TaskTitleSaved?.Invoke(sender, taskId);
        }


        private void OnTasksLoaded(object sender, int count)
        {
            // count is the number of tasks TaskList reports after a load.
            RefreshEmptyView(count);
        }

        private void RefreshEmptyView(int count)
        {
            // Zero shows the empty-state grid; any positive count hides it.
            NoTaskGrid.Visibility = count > 0 ? Visibility.Collapsed : Visibility.Visible;
        }

        private void OnTaskChange(object sender, string taskId)
        {
            TaskChanged?.Invoke(this, taskId);
        }

        private void OnTaskDelete(object sender, string taskId)
        {
            // Reads the count left after the delete, so removing the last task shows the empty
            // state.
            RefreshEmptyView(TaskList.ItemCount);
            TaskDeleted?.Invoke(this, taskId);
        }

        private void OnCheckItemTitleChanged(string taskid, string itemId, string title)
        {
            // The delegate-typed forwarders keep TaskList's argument lists, which have no sender.
            ItemTitleChanged?.Invoke(taskid, itemId, title);
        }

        private void OnTitleChanged(string taskid, string title)
        {
            TaskTitleChanged?.Invoke(taskid, title);
        }

        private void OnItemSelect(string taskId, string itemId, TaskSelectType type)
        {
            TaskSelect?.Invoke(taskId, itemId, type);
        }

        private void InitQuickAddView()
        {
            // Without list data there are no defaults to build from, so the old box, if any, stays
            // in place.
            if (_projectData == null)
            {
                return;
            }

            // Falls back to the inbox id, and below to the localized Inbox name, when the list has
            // no default project.
            var projectId = _projectData.DefaultProjectModel == null ? Utils.GetInboxId() : _projectData.DefaultProjectModel.id;


            var timeData = new TimeData
            {
                StartDate = _projectData.DefaultTaskDate
            };

            AddTaskViewModel data = new AddTaskViewModel()
            {
                ProjectId = projectId,
                TimeData = timeData,
                ProjectName = _projectData.DefaultProjectModel == null
                    ? Utils.GetString("Left_Menu_Project_Inbox")
                    : _projectData.DefaultProjectModel.name            
            };

            // Tag lists preset the tag as "#" plus the list title; filter lists preset the
            // filter's default task priority; other list types add nothing.
            switch (_projectData)
            {
                case TagListData tagListData:
                    data.Tag = "#" + tagListData.GetTitle();
                    break;

                case FilterListData filterListData:
                    data.Priority = filterListData.TaskDefault.Priority;
                    break;
            }

            _quickAddView = new QuickAddView(data, false);
            // Subscribes on the new instance; the old box is removed from the grid below.
            _quickAddView.TaskAdded -= OnTaskAdded;
            _quickAddView.TaskAdded += OnTaskAdded;

            // Clearing first keeps a single quick-add box in the grid.
            AddTaskGrid.Children.Clear();
            AddTaskGrid.Children.Add(_quickAddView);
        }

        private void OnTaskAdded(object sender, TaskModel taskModel)
        {

            // Set before the reload, so the new task is selected once TaskList has loaded it.
            TaskList.SelectedId = taskModel.id;

            TaskList.Load(_projectIdentity, foreceRefresh: true);

            TaskAdded?.Invoke(this, taskModel.id);
        }

        public void NavigateTask(string taskId)
        {
            TaskList.SetItemSelected(taskId);
        }

        private void InitSearchData()
        {
            SearchFilterControl.Visibility = Visibility.Visible;
            // Remove-then-add, so repeated searches don't stack FilterChanged handlers.
            SearchFilterControl.FilterChanged -= SearchFilterChanged;
            SearchFilterControl.FilterChanged += SearchFilterChanged;
        }

        private async void TryLoadClosedProjectData(SortProjectData projectDataModel)
        {
            // Only normal project lists qualify.
            if (!(projectDataModel is NormalListData normalListData))
            {
                return;
            }

            var project = normalListData.Project;

            // Skips projects that aren't closed (a null closed counts as open) or are already
            // flagged, so a closed project is flagged and saved only while needPullTask is false.
            if (project?.closed == null || project.closed.Value == false || project.needPullTask)
            {
                return;
            }

            // The flag is set on the project model held by the list data and then written to the
            // database.
            project.needPullTask = true;

            await ProjectDao.UpdateOrInsertProjectListDbAsync(project);

            if (!_pulledProjectId.Contains(project.id))
            {
                _pulledProjectId.Add(project.id);
            }
        }

        private void UpdateView()
        {
            // Relies on _projectData being non-null, which SelectProject checks before calling.
            ListNameTextBlock.Text = _projectData.GetTitle();

            ShareGrid.Visibility = Visibility.Collapsed;

            SetEmptyView(_projectData);

            // The quick-add area shows only when the list supplies a hint text.
            AddTaskGrid.Visibility = string.IsNullOrEmpty(_projectData.AddTaskHint) ? Visibility.Collapsed : Visibility.Visible;

            // Share appears as a more-menu item when the list is shareable without assignee sort,
            // or as its own button when it has assignee sort and isn't closed; a closed list with
            // assignee sort shows neither.
            MoreShareItem.Visibility = _projectData.ShowShare && !_projectData.ShowAssignSort ? Visibility.Visible : Visibility.Collapsed;
            ShareGrid.Visibility = _projectData.ShowShare && _projectData.ShowAssignSort && !_projectData.IsProjectClosed ? Visibility.Visible : Visibility.Collapsed;
            // The hide-subtasks option is offered only for the Today, Tomorrow and Week lists.
            MoreHideSubTask.Visibility =
                SpecialListUtils.IsTodayProject(_projectData.ProjectIdentity.Id)
                || SpecialListUtils.IsTomorrowProject(_projectData.ProjectIdentity.Id)
                || SpecialListUtils.IsWeekProject(_projectData.ProjectIdentity.Id)
                    ? Visibility.Visible
                    : Visibility.Collapsed;
            // Completed and closed lists hide both the sort button and the more button.
            OrderGrid.Visibility = _projectData.IsCompleted || _projectData.IsProjectClosed ? Visibility.Collapsed : Visibility.Visible;
            MoreGrid.Visibility = _projectData.IsCompleted || _projectData.IsProjectClosed ? Visibility.Collapsed : Visibility.Visible;
            SetOrderPathData(_projectData.SortType);

            InitSortData(_projectData);
        }

        private void SetEmptyView(ProjectData projectDataModel)
        {
            // Texts and image of the empty state come from the list data; RefreshEmptyView decides
            // whether it is visible.
            NoTaskGridContentTextBox.Text = projectDataModel.EmptyContent;
            NoTaskGridTitleTextBox.Text = projectDataModel.EmptyTitle;
            NoTaskImg.Source = projectDataModel.EmptyImage;
        }

        /// <summary>
        /// async void: the default-date item updates after GetShowDefaultDate completes, which can
        /// be after SelectProject has returned.
        /// </summary>
        private async void InitSortData(SortProjectData projectDataModel)
        {
            ChooseOrderProjectComboBoxItem.Visibility = projectDataModel.ShowProjectSort ? Visibility.Visible : Visibility.Collapsed;
            ChooseOrderCustomComboBoxItem.Visibility = projectDataModel.ShowCustomSort ? Visibility.Visible : Visibility.Collapsed;
            ChooseOrderAssignComboBoxItem.Visibility = projectDataModel.ShowAssignSort ? Visibility.Visible : Visibility.Collapsed;
            SortByDuedateDefaultComboBoxItem.Visibility =
                (await projectDataModel.GetShowDefaultDate() ? Visibility.Visible : Visibility.Collapsed);
        }

        private void SetOrderPathData(Constants.SortType sortType)
        {
            // Sort types without a case keep the previous icon.
            switch (sortType)
            {
                case Constants.SortType.sortOrder:
                    OrderPath.Data = Utils.GetIconData("ic_svg_path_sort_by_custom");
                    break;

                case Constants.SortType.project:
                    OrderPath.Data = Utils.GetIconData("ic_svg_path_sort_by_list");
                    break;

                case Constants.SortType.dueDate:
                    OrderPath.Data = Utils.GetIconData("ic_svg_path_sort_by_duedate");
                    break;

                case Constants.SortType.title:
                    OrderPath.Data = Utils.GetIconData("ic_svg_path_sort_by_title");
                    break;

                case Constants.SortType.priority:
                    OrderPath.Data = Utils.GetIconData("ic_svg_path_sort_by_priority");
                    break;

                case Constants.SortType.assignee:
                    OrderPath.Data = Utils.GetIconData("ic_svg_path_sort_by_assign");
                    break;
            }
        }

        /// <summary>
        /// Redraws the sort popup's highlight on each toggle: each option's icon (first child of
        /// its StackPanel) and label (second child) are reset to the primary text colour, then the
        /// option for the current sort gets the primary accent colour. Each option grid's first
        /// child must be that StackPanel.
        /// </summary>
        private async void SelectOrderClick(object sender, MouseButtonEventArgs e)
        {
            // Empty placeholder: if the sort type matches no option, Children.Count stays 0 and
            // nothing is highlighted.
            var grid = new Grid();

            if (ChooseOrderCustomComboBoxItem.Children[0] is StackPanel customPath)
            {
                if (customPath.Children[0] is Path path)
                {
                    path.Fill = ThemeUtil.FindColorInResource("text_foreground_primary");
                }
            }

            if (ChooseOrderCustomComboBoxItem.Children[0] is StackPanel customText)
            {
                if (customText.Children[1] is TextBlock textBlock)
                {
                    textBlock.Foreground = ThemeUtil.FindColorInResource("text_foreground_primary");
                }
            }

            if (ChooseOrderProjectComboBoxItem.Children[0] is StackPanel projectPath)
            {
                if (projectPath.Children[0] is Path path)
                {
                    path.Fill = ThemeUtil.FindColorInResource("text_foreground_primary");
                }
            }

            if (ChooseOrderProjectComboBoxItem.Children[0] is StackPanel projectText)
            {
                if (projectText.Children[1] is TextBlock textBlock)
                {
                    textBlock.Foreground = ThemeUtil.FindColorInResource("text_foreground_primary");
                }
            }

            if (ChooseOrderDueDateComboBoxItem.Children[0] is StackPanel duedatePath)
            {
                if (duedatePath.Children[0] is Path path)
                {
                    path.Fill = ThemeUtil.FindColorInResource("text_foreground_primary");
                }
            }

            if (ChooseOrderDueDateComboBoxItem.Children[0] is StackPanel duedateText)
            {
                if (duedateText.Children[1] is TextBlock textBlock)
                {
                    textBlock.Foreground = ThemeUtil.FindColorInResource("text_foreground_primary");
                }
            }

            if (ChooseOrderTitleComboBoxItem.Children[0] is StackPanel titlePath)
            {
                if (titlePath.Children[0] is Path path)
                {
                    path.Fill = ThemeUtil.FindColorInResource("text_foreground_primary");
                }
            }

            if (ChooseOrderTitleComboBoxItem.Children[0] is StackPanel titleText)
            {
                if (titleText.Children[1] is TextBlock textBlock)
                {
                    textBlock.Foreground = ThemeUtil.FindColorInResource("text_foreground_primary");
                }
            }

            if (ChooseOrderPriorityComboBoxItem.Children[0] is StackPanel priorityPath
            )
            {
                if (priorityPath.Children[0] is Path path)
                {
                    path.Fill = ThemeUtil.FindColorInResource("text_foreground_primary");
                }
            }

            if (ChooseOrderPriorityComboBoxItem.Children[0] is StackPanel priorityText)
            {
                if (priorityText.Children[1] is TextBlock textBlock)
                {
                    textBlock.Foreground = ThemeUtil.FindColorInResource("text_foreground_primary");
                }
            }

            if (ChooseOrderAssignComboBoxItem.Children[0] is StackPanel assignPath)
            {
                if (assignPath.Children[0] is Path path)
                {
                    path.Fill = ThemeUtil.FindColorInResource("text_foreground_primary");
                }
            }

            if (ChooseOrderAssignComboBoxItem.Children[0] is StackPanel assignText)
            {
                if (assignText.Children[1] is TextBlock textBlock)
                {
                    textBlock.Foreground = ThemeUtil.FindColorInResource("text_foreground_primary");
                }
            }

            // Reads _projectData, so a list must have been loaded before the sort button is
            // clicked.
            switch (_projectData.SortType)
            {
                case Constants.SortType.sortOrder:
                    grid = ChooseOrderCustomComboBoxItem;
                    break;

                case Constants.SortType.project:
                    grid = ChooseOrderProjectComboBoxItem;
                    break;

                case Constants.SortType.dueDate:
                    grid = ChooseOrderDueDateComboBoxItem;
                    break;

                case Constants.SortType.title:
                    grid = ChooseOrderTitleComboBoxItem;
                    break;

                case Constants.SortType.priority:
                    grid = ChooseOrderPriorityComboBoxItem;
                    break;

                case Constants.SortType.assignee:
                    grid = ChooseOrderAssignComboBoxItem;
                    break;
            }
            if (grid.Children.Count != 0)
            {
                if ((grid.Children[0] as StackPanel)?.Children[0] is Path selectedPath)
                {
                    selectedPath.Fill = ThemeUtil.FindColorInResource("color_primary");
                }
                if ((grid.Children[0] as StackPanel)?.Children[1] is TextBlock selectedText)
                {
                    selectedText.Foreground = ThemeUtil.FindColorInResource("color_primary");
                }
            }
                

            // Checked again on every toggle because the answer comes from an async call.
            SortByDuedateDefaultComboBoxItem.Visibility =
                (await _projectData.GetShowDefaultDate() ? Visibility.Visible : Visibility.Collapsed);
            // Toggles, so a second click on the sort button closes the popup.
            ChooseOrderPopup.IsOpen = !ChooseOrderPopup.IsOpen;
        }

        private async void OnSelectSortClick(object sender, MouseButtonEventArgs e)
        {
            // While the static IsSortDate flag is set, sort clicks are ignored entirely: nothing
            // is saved and the popup stays open.
            if (SortProjectData.IsSortDate)
            {
                return;
            }

            // Tag "6" is handled apart: it clears the stored per-date sort orders instead of
            // changing the sort type. The key is the filter id if set, else the group id, else the
            // list id.
            if (sender is Grid g && g.Tag.ToString() == "6")
            {
                string id = _projectData.ProjectIdentity.Id;
                if (!string.IsNullOrEmpty(_projectData.ProjectIdentity.FilterId))
                {
                    id = _projectData.ProjectIdentity.FilterId;
                }
                else if (!string.IsNullOrEmpty(_projectData.ProjectIdentity.GroupId))
                {
                    id = _projectData.ProjectIdentity.GroupId;
                }
                await TaskSortOrderInDateDao.DeleteTaskSortOrderInDateDbByProjectIdAsync(id);
                if (_projectIdentity != null)
                {
                    // Copies the data's sort type into the shown identity, then reloads without
                    // forcing.
                    _projectIdentity.SortType = _projectData.SortType;
                }

                SortByDuedateDefaultComboBoxItem.Visibility = Visibility.Collapsed;
                TaskList.Load(_projectData.ProjectIdentity);
            }
            else
            {
                // Any other option copies its icon into the sort button at once.
                if ((sender as Grid)?.Children[0] is StackPanel gridChild)
                    if (gridChild.Children[0] is Path path)
                    {
                        OrderPath.Data = path.Data;
                    }

                if (sender is Grid _grid)
                {
                    // Tag must be an integer string that maps to a SortType value. The list
                    // reloads with force only when that value differs from the current sort, so
                    // clicking the option already in use skips the reload.
                    var orderMode = int.Parse(_grid.Tag.ToString());
                    var sortType = (Constants.SortType)orderMode;

                    if (orderMode != (int)_projectData.SortType)
                    {
                        _projectData.SortType = sortType;
                        SortByDuedateDefaultComboBoxItem.Visibility =
                            (await _projectData.GetShowDefaultDate() ? Visibility.Visible : Visibility.Collapsed);
                        if (_projectIdentity != null)
                        {
                            _projectIdentity.SortType = sortType;
                        }

                        TaskList.Load(_projectData.ProjectIdentity, foreceRefresh: true);
                    }
                }

                // Marks the project or group as updated for sync, even when the sort didn't
                // change.
                if (_projectData is NormalListData normalListData)
                {
                    normalListData.Project.sync_status = Constants.SyncStatus.SYNC_UPDATE.ToString();
                }
                else if (_projectData is ProjectGroupData projectGroupData)
                {
                    projectGroupData.ProjectGroup.sync_status = Constants.SyncStatus.SYNC_UPDATE.ToString();
                }
            }

            // Both branches save and announce the sort, using the data's current sort type.
            _projectData.SaveSortType(_projectData.SortType);

            // Listeners get the sort type stored in _projectData's identity, not the local
            // sortType.
            ProjectSortOrderChanged?.Invoke(_projectData.ProjectIdentity.Id, _projectData.ProjectIdentity.SortType);

            ChooseOrderPopup.IsOpen = false;
            // Widgets reload after every sort click that gets past the IsSortDate check.
            WidgetRefreshHelper.ReloadProject();
        }
        private void ShowOrHideCompleteClick(object sender, MouseButtonEventArgs e)
        {
            MorePopup.IsOpen = false;
            if (sender is Grid grid)
            {
                // Tag 0 shares the list's default project, 1 flips HideComplete and 2 flips
                // ShowSubtasks; each flip is saved, then the list and widgets reload. Other tags
                // only close the popup.
                switch (int.Parse(grid.Tag.ToString()))
                {
                    case 0:
                        // Needs a non-null DefaultProjectModel on the current list data.
                        ShareProject(_projectData.DefaultProjectModel.id);
                        break;

                    case 1:
                        Properties.Settings.Default.HideComplete = !Properties.Settings.Default.HideComplete;
                        Properties.Settings.Default.Save();
                        TaskList.Load(_projectIdentity, foreceRefresh: true);
                        WidgetRefreshHelper.ReloadProject();
                        break;

                    case 2:
                        Properties.Settings.Default.ShowSubtasks = !Properties.Settings.Default.ShowSubtasks;
                        Properties.Settings.Default.Save();
                        TaskList.Load(_projectIdentity, foreceRefresh: true);
                        WidgetRefreshHelper.ReloadProject();
                        break;
                }
            }
        }
        private void moreGrid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            MorePopup.IsOpen = !MorePopup.IsOpen;
        }


        private void shareGrid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            ShareProject(_projectData.DefaultProjectModel.id);
        }

        private void ShareProject(string projectid)
        {
            // Shown modally with this page's window as owner, so the call returns only after the
            // dialog closes.
            new ShareProjectDialog(projectid)
            {
                Owner = Window.GetWindow(this)
            }.ShowDialog();
        }

        private void PopupMenuItem_MouseEnter(object sender, MouseEventArgs e)
        {
            // The due-date default item highlights only the inner Grid, the second child of its
            // StackPanel; every other item highlights its whole grid.
            if (Equals(sender as Grid, SortByDuedateDefaultComboBoxItem))
            {
                if ((sender as Grid)?.Children[0] is StackPanel gridChild)
                    if (gridChild.Children[1] is Grid ggrd)
                        ggrd.Background = ThemeUtil.FindColorInResource("popup_item_background_hover");
            }
            else
            {
                if (sender is Grid _grid) _grid.Background = ThemeUtil.FindColorInResource("popup_item_background_hover");
            }
        }

        private void PopupMenuItem_MouseLeave(object sender, MouseEventArgs e)
        {
            if (Equals(sender as Grid, SortByDuedateDefaultComboBoxItem))
            {
                if ((sender as Grid)?.Children[0] is StackPanel gridChild)
                    if (gridChild.Children[1] is Grid ggrd) ggrd.Background = ThemeUtil.FindColorInResource("popup_item_background");
            }
            else
            {
                if (sender is Grid _grid) _grid.Background = ThemeUtil.FindColorInResource("popup_item_background");
            }
        }

        private void iconGrid_MouseEnter(object sender, MouseEventArgs e)
        {
            // Only grids whose first child is a Path change colour on hover.
            if ((sender as Grid)?.Children[0] is Path gridChild) gridChild.Fill = ThemeUtil.FindColorInResource("icon_fill_hover");
        }

        private void iconGrid_MouseLeave(object sender, MouseEventArgs e)
        {
            if ((sender as Grid)?.Children[0] is Path gridChild) gridChild.Fill = ThemeUtil.FindColorInResource("icon_fill");
        }

        public void OnTaskTitleChanged(string taskId, string title)
        {
            // Passes an empty item id, where NotifyCheckItemTitleChanged passes a checklist item
            // id.
            TaskList.SyncItemTitle(taskId, string.Empty, title);
        }

        public void OnTaskContentChanged(string taskId, string content)
        {
            TaskList.SyncItemContent(taskId, content);
        }

        private async void MenuGrid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {

            // Marking the event handled stops the click from bubbling further.
            e.Handled = true;
            // page_PreviewMouseLeftButtonUp posts Collapsed for every click in the page, this one
            // included; the short delay yields before posting Visible, so the menu ends up shown.
            await Task.Delay(1);
            _eventBus.Post(new MenuEvent()
            {
                leftProjectListVisibility = Visibility.Visible
            }, TimeSpan.Zero);
        }

        private void page_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Any left-button release inside the page collapses the left project list unless a
            // later handler posts Visible.
            _eventBus.Post(new MenuEvent()
            {
                leftProjectListVisibility = Visibility.Collapsed
            }, TimeSpan.Zero);
        }

        public async void TaskBatchDeleted(object sender, List<string> taskIds)
        {
            // Both batch handlers reload the current list with force and don't use the ids.
            await SelectProject(_projectIdentity, true);
        }

        public async void TaskBatchChanged(object sender, List<string> taskIds)
        {
            await SelectProject(_projectIdentity, true);
        }
        public async void OnTaskCopied(object sender, TaskModel copy)
        {
            // Selects the copy after a reload that is not forced.
            TaskList.SelectedId = copy.id;
            TaskList.Load(_projectIdentity);
        }

        public void NotifyCheckItemTitleChanged(string taskId, string itemid, string title)
        {
            TaskList.SyncItemTitle(taskId, itemid, title);
        }

        /// <summary>
        /// Picks a refresh per change type. Priority, date, assignee, status, delete and project
        /// changes reload the whole list with force. Content-like changes refresh only that task's
        /// row. Checklist item changes refresh the row and may reload. Title, text, item title and
        /// order changes do nothing here. Any other value throws.
        /// </summary>
        public void OnDetailTaskChanged(string taskId, string itemId, TaskModifyType type)
        {
            GaldeTo.Lang.UtilLog.Debug("detail_changed type:" + type + ", taskId:" + taskId + ", itemId" + itemId);

            switch (type)
            {
                case TaskModifyType.TaskPriority:
                case TaskModifyType.TaskDate:
                case TaskModifyType.TaskAssignee:
                case TaskModifyType.TaskStatus:
                case TaskModifyType.TaskDelete:
                case TaskModifyType.TaskProject:
                    TaskList.Load(_projectIdentity, foreceRefresh: true);
                    break;

                case TaskModifyType.TaskContent:
                case TaskModifyType.TaskKind:
                case TaskModifyType.TaskProgress:
                case TaskModifyType.TaskAttachment:
                case TaskModifyType.ItemEmpty:
                    NotifyTaskPropertyChanged(taskId);
                    break;

                case TaskModifyType.ItemStatus:
                case TaskModifyType.ItemDate:
                case TaskModifyType.ItemSplit:
                case TaskModifyType.ItemMerge:
                case TaskModifyType.ItemDelete:
                    NotifyOnItemChanged(taskId, itemId, type);
                    break;

                case TaskModifyType.TaskTitle:
                case TaskModifyType.TaskText:
                case TaskModifyType.ItemTitle:
                case TaskModifyType.ItemOrder:
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(type), type, null);
            }
        }

        private async void NotifyOnItemChanged(string taskId, string itemId, TaskModifyType type)
        {
            // Waits 100 ms before reading the task back.
            await Task.Delay(100);
            NotifyTaskPropertyChanged(taskId);

            // Only filter lists and the Today, Tomorrow and Week lists go on to the reload check.
            if (!CanShowItemInProject())
                return;

            var itemModel = await TaskDetailItemDao.GetChecklistItemById(itemId);
            if (itemModel?.startDate != null || //新增加了时间的子任务
                type == TaskModifyType.ItemDelete || type == TaskModifyType.ItemDate) //从副任务移动出去了
            {
                //重新加载
                TaskList.Load(_projectIdentity, foreceRefresh: true);
            }
        }

        private async void NotifyTaskPropertyChanged(string taskId)
        {
            // Reads the thin task; if none is found, the row stays unchanged.
            var task = await TaskDao.GetThinTaskById(taskId);
            if (task != null)
            {
                TaskList.NotifyTaskChanged(task);
            }
        }

        private bool CanShowItemInProject()
        {
            // Requires _projectIdentity to be set; any identity with a filter id qualifies,
            // whatever its Id.
            if (!string.IsNullOrEmpty(_projectIdentity.FilterId))
            {
                return true;
            }
            return _projectIdentity.Id == "_special_id_today" || _projectIdentity.Id == "_special_id_tomorrow" ||
                   _projectIdentity.Id == "_special_id_week";
        }

        public void ReloadOnTaskChanged(object sender, string taskId)
        {
            // Any task change forces a full reload; the id isn't used.
            TaskList.Load(_projectIdentity, foreceRefresh: true);
        }

        public void TryMergeTasks(object sender, EventArgs e)
        {
            // Delegates the merge to TaskList; the sender and args aren't used.
            TaskList.MergeTasks();
        }
        #endregion Private Methods

        #region Public Events

        public event TaskSelectDelegate TaskSelect;

        public event CheckItemTitleChangeDelegate ItemTitleChanged;

        public event TaskTitleChangeDelegate TaskTitleChanged;

        public event EventHandler<string> TaskTitleSaved;
        public event EventHandler<string> TaskChanged;
        public event EventHandler<List<string>> BatchTaskChanged;
        public event EventHandler<List<string>> BatchTaskDeleted;
        public event EventHandler<string> TaskStatusChanged;
        public event EventHandler<string> TaskAdded;
        public event EventHandler<TaskModel> TaskCopied;
        public event EventHandler<string> TaskDeleted;

        public event EventHandler<List<string>> BatchTaskSelected;


        public event TaskMoveDelegate TaskMoveTo;

        /// <summary>
        /// Raised by OnSelectSortClick after the sort type has been saved.
        /// </summary>
        public event SortOrderChangeDelegate ProjectSortOrderChanged;

        /// <summary>
        /// Raised with null args each time the search filter changes.
        /// </summary>
        public event EventHandler OnSearchFilterChanged;

        /// <summary>
        /// TaskDragging and TaskDrop pass TaskList's drag events on to the page's listeners.
        /// </summary>
        public event EventHandler<DragMouseEvent> TaskDragging;
        public event EventHandler<string> TaskDrop;

        #endregion Public Events
    }
}
