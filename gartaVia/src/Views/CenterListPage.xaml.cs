/*
 * Code-behind for the center task-list page: it decides which list to show, loads that list's data
 * through ProjectTaskDataProvider, sorts it and binds its DisplayListTask to taskListView, then
 * sets up the header, sort menu, add-task defaults and empty-state panel. A list is shown at
 * startup (All or Inbox, by the SmartListAll setting), and again when a tag, refresh, quick-add,
 * logout or task event arrives on the event bus. The fields projectIdentity and projectData are
 * shared by every handler. OnProjectSelected writes them, and every later view update reads them.
 * After each await, a reference check throws away a load that a newer selection has overtaken. A
 * closed project that still needs its tasks pulled triggers one sync per project id for the life
 * of the page.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;
using EventBus;
using gartaVia.Dal;
using gartaVia.Event;
using gartaVia.Resource;
using gartaVia.Util;
using gartaVia.Util.DateParser;
using gartaVia.Util.Provider;
using gartaVia.Util.Sync;
using gartaVia.Models;
using gartaVia.ViewModels;
using static gartaVia.Resource.Constants;
using MColor = System.Windows.Media.Color;
using Image = System.Windows.Controls.Image;
using ListBox = System.Windows.Controls.ListBox;

namespace gartaVia.Views
{
    /// <summary>
    /// CenterListPage.xaml 的交互逻辑
    /// </summary>
    public partial class CenterListPage : Page, LeftMenuPage.ProjectSelectedCallback, RightDetailPage.TaskChangeCallback, CompletedListSyncService.Callback
    {
        private readonly List<HithIndexModel> hithIndexList = new List<HithIndexModel>();

        private SortProjectData projectData;

        private bool isTitleChanged;

        private ProjectIdentity projectIdentity;

        private bool isChoosed;

        private bool isSaveTime;

        private bool isChooseDate;

        private bool isUserChooseDate;

        private bool isClearDate;

        private readonly string oldSelectTaskViewListItemid = "";

        private readonly ProjectTaskDataProvider taskDataProvider = new ProjectTaskDataProvider();

        private readonly CompletedListSyncService completedTaskLoader = new CompletedListSyncService();

        private readonly int addTaskInGroupTempID;

        /// <summary>
        /// Holds the priority chosen for a new task. It starts at -1 until SetPriorityValue runs,
        /// and after that it is only ever 0, 1, 3 or 5.
        /// </summary>
        private int chooseImportancePriority = -1;

        private string addTaskInGroupTempSID = "";

        private int needSyncNum = 0;

        private int changeCount = 0;

        private string selectedTaskSid = string.Empty;

        private bool isNeedParserTitle = true;

        private TaskModel parsertask;

        private string addTaskRRule = "";

        private string addTaskRepeatFrom = "2";

        private readonly ObservableCollection<TaskReminderModel> addTaskReminder = new ObservableCollection<TaskReminderModel>();

        private DateTime? oldSaveDate = null;

        private readonly List<string> notNeedRecognizeStrings = new List<string>();

        private int oldDropIndex = -2;

        private int lastDropLineIndex = -1;

        private gartaVia.Util.Provider.Section oldDropSection;

        private gartaVia.Util.Provider.Section newDropSection;

        /// <summary>
        /// Replaced with a fresh DuedateSection each time a list is selected, so date state from
        /// the previous list is not carried over.
        /// </summary>
        private gartaVia.Util.Provider.DuedateSection ds = new gartaVia.Util.Provider.DuedateSection();

        private readonly SimpleEventBus eventBus = SimpleEventBus.GetDefaultEventBus();

        private ObservableCollection<ProjectModel> projectMoveSaveList = new ObservableCollection<ProjectModel>();

        private ObservableCollection<ProjectGroupModel> projectGroupMoveSaveList = new ObservableCollection<ProjectGroupModel>();

        private ObservableCollection<ProjectMoveListViewModel> projectUseToOrderList = new ObservableCollection<ProjectMoveListViewModel>();

        /// <summary>
        /// Ids of closed projects that have already triggered a sync from this page instance, so
        /// each such project posts at most one sync.
        /// </summary>
        private readonly HashSet<string> _pulledProjectId = new HashSet<string>();

        private CenterListPage.TaskItemNavigateCallback taskItemNavigateCallback;

        /// <summary>
        /// Reminder choices for a task with a date but no time: none, the same day at 09:00, and 1,
        /// 3 or 5 days or 1 week earlier. Init sets this list as the popup's first ItemsSource.
        /// Like the list below, it is built from Application.Current resources, so those resources
        /// must be loaded before the page is constructed.
        /// </summary>
        private readonly ObservableCollection<ComboBoxItem> defaultChooseRemindPopupComboBoxItemList = new ObservableCollection<ComboBoxItem>
        {
            new ComboBoxItem{Content = System.Windows.Application.Current.FindResource("Public_None").ToString()},
            new ComboBoxItem{Content = System.Windows.Application.Current.FindResource("Center_Today")+"(09:00 AM)"},
            new ComboBoxItem{Content = Utils.BuildReminderString(1,System.Windows.Application.Current.FindResource("Public_Day").ToString(),"(09:00 AM)")},
            new ComboBoxItem{Content = Utils.BuildReminderString(3,System.Windows.Application.Current.FindResource("Public_Day").ToString(),"(09:00 AM)")},
            new ComboBoxItem{Content = Utils.BuildReminderString(5,System.Windows.Application.Current.FindResource("Public_Day").ToString(),"(09:00 AM)")},
            new ComboBoxItem{Content = Utils.BuildReminderString(1,System.Windows.Application.Current.FindResource("Public_Week").ToString(),"(09:00 AM)")}
        };

        /// <summary>
        /// Reminder choices for a task that has a time: on time, 5 or 30 minutes, 1 hour or 1 day
        /// earlier. These five entries carry no fixed clock suffix.
        /// </summary>
        private ObservableCollection<ComboBoxItem> hasTimeChooseRemindPopupComboBoxItemList = new ObservableCollection<ComboBoxItem>
        {
            new ComboBoxItem{Content = System.Windows.Application.Current.FindResource("Center_Ontime").ToString() },
            new ComboBoxItem{Content = Utils.BuildReminderString(5,System.Windows.Application.Current.FindResource("Public_Minute").ToString(),"")},
            new ComboBoxItem{Content = Utils.BuildReminderString(30,System.Windows.Application.Current.FindResource("Public_Minute").ToString(),"")},
            new ComboBoxItem{Content = Utils.BuildReminderString(1,System.Windows.Application.Current.FindResource("Public_Hour").ToString(),"")},
            new ComboBoxItem{Content = Utils.BuildReminderString(1,System.Windows.Application.Current.FindResource("Public_Day").ToString(),"")},
        };


        private int selectedTaskId = -1;
        public CenterListPage()
        {
            this.InitializeComponent();
            this.Init();
        }

        /// <summary>
        /// Runs once from the constructor. The remind popup, the choose items and the bus
        /// registration are set up before InitData, which schedules the first list selection.
        /// Project sort starts hidden and custom sort starts shown; InitSortData later changes both
        /// to suit the loaded list.
        /// </summary>
        private void Init()
        {
            this.chooseRemindPopupComboBox.ItemsSource = this.defaultChooseRemindPopupComboBoxItemList;
            this.InitChooseItems();
            this.eventBus.Register(this);//比页面调用生命周期更早，所以需要放到构造函数
            this.chooseOrderProjectComboBoxItem.Visibility = Visibility.Collapsed;
            this.chooseOrderCustomComboBoxItem.Visibility = Visibility.Visible;
            this.completedTaskLoader.SetCallback(this);
            InitData();
        }

        /// <summary>
        /// Schedules SelectAllOrInbox through the page's Dispatcher. LoadData reaches this method
        /// again, so a TaskViewModel event sends the page back to the All or Inbox list.
        /// </summary>
        private void InitData()
        {
            this.completedTaskLoader.SetCallback(this);
            Utils.RunOnUIThread(Dispatcher, () =>
            {
                this.SelectAllOrInbox();
            });
        }

        /// <summary>
        /// Asks for a sync with no delay. TryToSyncQuiet posts the same event with IsQuiet set.
        /// </summary>
        private void TryToSync()
        {
            this.eventBus.Post(new SyncEvent(true), TimeSpan.Zero);
        }

        private void TryToSyncQuiet()
        {
            this.eventBus.Post(new SyncEvent(true) { IsQuiet = true }, TimeSpan.Zero);
        }

        /// <summary>
        /// Chooses the startup list from the SmartListAll setting. Show always opens All. Auto
        /// opens All only when TaskDao reports more than zero tasks, so an empty account opens
        /// Inbox. Any other status opens Inbox. The selection task is not awaited.
        /// </summary>
        private async void SelectAllOrInbox()
        {
            var ss = (ShowStatus)gartaVia.Properties.Settings.Default["SmartListAll"];
            var showAll = ss == ShowStatus.Show;
            if (!showAll)
            {
                if (ss == ShowStatus.Auto)
                {
                    showAll = await TaskDao.GetAllTaskCount() > 0;
                }
            }

            if (showAll)
            {
                this.OnProjectSelected(ProjectIdentity.CreateAllProject(), false, true);
            }
            else
            {
                this.OnProjectSelected(ProjectIdentity.CreateInboxProject(), false, true);
            }
        }

        public void SetTaskItemNavigateCallback(TaskItemNavigateCallback taskItemNavigateCallback)
        {
            this.taskItemNavigateCallback = taskItemNavigateCallback;
        }

        /// <summary>
        /// 当选择的list发生变化时自动触发
        /// </summary>
        /// <param name="selectedProject"></param>
        /// <param name="isNewProject"></param>
        /// <param name="hideDetailPage"></param>
        public async Task OnProjectSelected(ProjectIdentity selectedProject, bool isNewProject = false, bool hideDetailPage = true)
        {
            //清空防止影响选中状态
            this.isChooseDate = false;
            this.isUserChooseDate = false;
            this.parsertask = null;
            this.ds = new DuedateSection();
            this.isNeedParserTitle = true;
            this.needSyncNum = 0;

            //如果切换了project，那么关闭菜单，关闭右侧task detail page
            this.eventBus.Post(new MenuEvent { leftProjectListVisibility = Visibility.Collapsed }, TimeSpan.Zero);
            if (hideDetailPage)
            {
                this.eventBus.Post(new HideWindowEvent(), TimeSpan.Zero);
            }
            // The add-task box formatting is cleared and focus moves to the list title only when
            // the Id or FilterId really changes, not when the same list is reloaded.
            if (projectIdentity != null)
            {
                if (projectIdentity.Id != selectedProject.Id || projectIdentity.FilterId != selectedProject.FilterId)
                {
                    TextRange documentTextRange = new TextRange(addTaskRichTextBox.Document.ContentStart,
                        addTaskRichTextBox.Document.ContentEnd);
                    documentTextRange.ClearAllProperties();

                    Keyboard.Focus(listNameTextBlock);
                }
            }

            //后面判断了再赋值，因为project一旦赋值了就在UI上select了它
            this.projectIdentity = selectedProject;


            // The loaded data is kept only if projectIdentity still holds this same object. For
            // example, if list A is clicked and then list B before A's load ends, A's result fails
            // the ReferenceEquals check and is dropped, so it cannot overwrite B. A refresh passes
            // the current identity object, so it passes this check.
            var loadedData = await this.taskDataProvider.GetProjectDataWithCompleted(selectedProject);
            if (!ReferenceEquals(this.projectIdentity, selectedProject)) return;
            this.projectData = loadedData;
            this.SetAddTaskDefault(this.projectData);
            // The All group has no sort of its own, so a none or default sort is turned into sort
            // by project. This happens before Sort is called below.
            if ("_special_id_group_all".Equals(selectedProject.Id))
            {
                if (selectedProject.SortType == SortType.none || selectedProject.SortType == SortType.__default)
                {
                    selectedProject.SortType = SortType.project;
                }
            }

            // SetAddTaskDefault has already run at this point. With null data it falls to the
            // non-filter branch and resets priority to 0, then the method stops here.
            if (this.projectData == null) return;

            await this.projectData.Sort(selectedProject.SortType);
            // Sorting is awaited, so the stale-selection check is repeated before the list is
            // bound.
            if (!ReferenceEquals(this.projectIdentity, selectedProject)) return;

            // Earlier selections are copied only when the same list is being reloaded rather than
            // a new project.
            var oldSelectTask = new List<object>();
            if (this.taskListView.SelectedItems != null && !isNewProject)
            {
                foreach (var task in this.taskListView.SelectedItems)
                {
                    oldSelectTask.Add(task);
                }
            }

            //这里开始切换为新的
            this.taskListView.ItemsSource = this.projectData.DisplayListTask;

            this.SetListDisable();

            // Only normal, project-group and All lists are offered a load-more step after
            // selection.
            if (this.projectData is NormalListData || this.projectData is ProjectGroupData || this.projectData is AllListData)
            {
                this.TryLoadMoreWhenSelected();
            }

            this.TryLoadClosedProjectData(this.projectData);

            // The view is updated last, because UpdateView reads the projectData that was just
            // stored.
            UpdateView(selectedProject);
        }

        /// <summary>
        /// Filter lists carry a default priority in TaskDefault, which the add-task priority icon
        /// is set to. Every other kind of list, and null data, resets the icon to priority 0.
        /// </summary>
        private void SetAddTaskDefault(SortProjectData projectData)
        {
            if (projectData is FilterListData)
            {
                FilterListData filterListData = projectData as FilterListData;
                //更新优先级设置
                SetPriorityValue(filterListData.TaskDefault.Priority);
            }
            else
            {
                SetPriorityValue(0);
            }
        }

        /// <summary>
        /// Maps a priority to an icon and colour and stores it in chooseImportancePriority. 5, 3
        /// and 1 get the high, medium and low paths and colours.
        /// </summary>
        private void SetPriorityValue(int priority)
        {
            switch (priority)
            {
                case 5:
                    {
                        chooseImportancePath.Data = (System.Windows.Application.Current.FindResource("ic_svg_path_priority_h") as Path).Data;
                        chooseImportancePath.Fill = Utils.FindColorInResource("priority_high");
                        chooseImportancePriority = 5;
                    }
                    break;
                case 3:
                    {
                        chooseImportancePath.Data = (System.Windows.Application.Current.FindResource("ic_svg_path_priority_m") as Path).Data;
                        chooseImportancePath.Fill = Utils.FindColorInResource("priority_medium");
                        chooseImportancePriority = 3;
                    }
                    break;
                case 1:
                    {
                        chooseImportancePath.Data = (System.Windows.Application.Current.FindResource("ic_svg_path_priority_l") as Path).Data;
                        chooseImportancePath.Fill = Utils.FindColorInResource("priority_low");
                        chooseImportancePriority = 1;
                    }
                    break;
                // Priority 0 reuses the high path shape but fills it with the none colour.
                case 0:
                    {
                        chooseImportancePath.Data = (System.Windows.Application.Current.FindResource("ic_svg_path_priority_h") as Path).Data;
                        chooseImportancePath.Fill = Utils.FindColorInResource("priority_none");
                        chooseImportancePriority = 0;
                    }
                    break;
                // Any value other than 5, 3, 1 or 0, such as 2, is treated as 0.
                default:
                    {
                        chooseImportancePath.Data = (System.Windows.Application.Current.FindResource("ic_svg_path_priority_h") as Path).Data;
                        chooseImportancePath.Fill = Utils.FindColorInResource("priority_none");
                        chooseImportancePriority = 0;
                    }
                    break;
            }
        }

        /// <summary>
        /// 如果closed了，显示时才判断是重新打开的，还是完成了的，才决定是否pull all
        /// </summary>
        /// <param name="projectData"></param>
        private async void TryLoadClosedProjectData(SortProjectData projectData)
        {
            // Acts only on a NormalListData whose project is marked closed, not when closed is
            // null or false. When needPullTask is still false, it is set to true and saved to the
            // database before any sync is posted.
            if (projectData is NormalListData)
            {
                var project = ((NormalListData)projectData).Project;
                if (project != null)
                {
                    if (project.closed != null)
                    {
                        if (project.closed == true && !project.needPullTask)
                        {
                            project.needPullTask = true;
                            await ProjectDao.UpdateOrInsertProjectListDBAsync(project);
                            // The flag is saved every time this branch runs, but the sync is
                            // posted only the first time a given project id is seen by this page.
                            if (!_pulledProjectId.Contains(project.id))
                            {
                                TryToSync();
                                _pulledProjectId.Add(project.id);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reselects the task recorded in selectedTaskSid, and does nothing when that id is null or
        /// empty.
        /// </summary>
        private void TrySelectedTask()
        {
            if (!string.IsNullOrEmpty(selectedTaskSid))
            {
                this.SetSelectedTask(selectedTaskSid, false);
            }
        }

        /// <summary>
        /// The empty-state grid is hidden once the bound list has one or more tasks, and shown when
        /// it has zero.
        /// </summary>
        private void HideEmptyView()
        {
            this.noTaskGrid.Visibility =
                this.projectData.DisplayListTask.Count > 0 ?
                    Visibility.Hidden : Visibility.Visible;
        }
        /// <summary>
        /// Refreshes everything that depends on the current projectData. This covers the title, the
        /// share, sort and more buttons, the empty view, the sort menu, the add-task date, and a
        /// new parse of any text already typed.
        /// </summary>
        private void UpdateView(ProjectIdentity projectId)
        {
            this.addTaskInGroupTempSID = "";
            this.addPath.Fill = Utils.FindColorInResource("add_task_stackpanel_icon_fill");
            this.listNameTextBlock.Text = projectData.GetTitle();

            //右菜单的可用性
            //项目名字右边的分享
            this.shareGrid.Visibility = Visibility.Collapsed;
            this.ResetEmptyView(projectData);
            //添加任务 添加任务弹窗
            this.addTaskGrid.Visibility = string.IsNullOrEmpty(projectData.AddTaskHint) ? Visibility.Collapsed : Visibility.Visible;

            // The share entry in the more menu and the share button beside the title never show
            // together. The more-menu entry needs ShowShare without assign sort, and the button
            // needs ShowShare with assign sort on a project that is not closed.
            this.moreShareItem.Visibility = projectData.ShowShare && !projectData.ShowAssignSort ? Visibility.Visible : Visibility.Collapsed;
            this.shareGrid.Visibility = projectData.ShowShare && projectData.ShowAssignSort && !projectData.IsProjectClosed ? Visibility.Visible : Visibility.Collapsed;

            // Sort and more controls are hidden for completed lists and closed projects.
            this.orderGrid.Visibility = projectData.IsCompleted || projectData.IsProjectClosed ? Visibility.Collapsed : Visibility.Visible;

            this.moreGrid.Visibility = projectData.IsCompleted || projectData.IsProjectClosed ? Visibility.Collapsed : Visibility.Visible;
            this.SetOrderPathData(projectData.SortType);

            this.InitSortData(projectData);
            this.initDateTime();
            //更新parser
            var documentTextRange = new TextRange(addTaskRichTextBox.Document.ContentStart,
                        addTaskRichTextBox.Document.ContentEnd);

            // Text made only of line breaks counts as empty and is not parsed. changeCount is
            // incremented before each parse, so every call gets a new number.
            if (!string.IsNullOrEmpty(documentTextRange.Text.Replace("\r", "").Replace("\n", "")))
            {
                this.ParserTitle(documentTextRange.Text, ++changeCount);
            }
        }

        /// <summary>
        /// The hint text panel shows only when the list has an AddTaskHint. Title, content and
        /// image come straight from projectData.
        /// </summary>
        private void ResetEmptyView(SortProjectData projectData)
        {
            noTaskGrid.Visibility = projectData.DisplayListTask.Count > 0 ? Visibility.Hidden : Visibility.Visible;
            noTaskGridContentTextBox.Visibility = string.IsNullOrEmpty(projectData.AddTaskHint) ? Visibility.Collapsed : Visibility.Visible;
            noTaskGridContentTextBox.Text = projectData.EmptyContent;
            noTaskGridTitleTextBox.Text = projectData.EmptyTitle;
            noTaskImg.Source = projectData.EmptyImage;
        }

        /// <summary>
        /// Async void: the default-duedate sort item is updated after the await, possibly after
        /// UpdateView has returned.
        /// </summary>
        private async void InitSortData(SortProjectData projectData)
        {
            chooseOrderProjectComboBoxItem.Visibility = projectData.ShowProjectSort ? Visibility.Visible : Visibility.Collapsed;
            chooseOrderCustomComboBoxItem.Visibility = projectData.ShowCustomSort ? Visibility.Visible : Visibility.Collapsed;
            chooseOrderAssignComboBoxItem.Visibility = projectData.ShowAssignSort ? Visibility.Visible : Visibility.Collapsed;
            sortByDuedateDefaultComboBoxItem.Visibility = await projectData.GetShowDefaultDuedate() ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Points the date picker at today and preselects the list's default task date, which may
        /// be null.
        /// </summary>
        private void initDateTime()
        {
            //选择器弹出来的时候默认滚动到标记日期选择区域
            chooseDatePopupCalendar.DisplayDate = DateTime.Now;
            //出现选择器时显示之前保存过的日期
            chooseDatePopupCalendar.SelectedDate = projectData.DefaultTaskDate;

            this.addTaskHintTextBlock.Text = this.projectData.AddTaskHint;

            // With no default date the plain clock icon shows. With a default date, a grid shows
            // its day of the month instead, so a date on the 7th shows "7".
            if (!projectData.DefaultTaskDate.HasValue)
            {
                chooseDataGrid.Visibility = Visibility.Collapsed;
                this.chooseTimePath.Visibility = Visibility.Visible;
            }
            else
            {
                chooseDataGrid.Visibility = Visibility.Visible;
                this.chooseTimePath.Visibility = Visibility.Collapsed;
                chooseTimeDateTextBlock.Text = projectData.DefaultTaskDate.Value.Day.ToString();
            }
        }

        [EventBus.EventSubscriber]
        public void HandleEvent(SelectedProjectEvent project)
        {
            if(project.Selected!=null)
            {
                Utils.RunOnUIThread(Dispatcher, () =>
                {
                });
            }
        }

        /// <summary>
        /// Selecting a tag clears the task selection first, then shows a list built from the tag
        /// name.
        /// </summary>
        [EventBus.EventSubscriber]
        public void HandleEvent(TagSelectEvent tagSelectEvent)
        {
            Utils.RunOnUIThread(Dispatcher, () =>
            {
                if (taskListView != null)
                    taskListView.SelectedItem = null;
                this.OnProjectSelected(new ProjectIdentity(tagSelectEvent.tagName), false, true);
            });
        }

        private ProjectIdentity _lastSelectedProject;
        /// <summary>
        /// Handles list refreshes. A forced refresh always reloads the current list. A non-forced
        /// refresh reloads only when the project id differs from the last refreshed one. Neither
        /// kind hides the detail page.
        /// </summary>
        [EventBus.EventSubscriber]
        public void HandleEvent(RefreshListEvent refreshEvent)
        {
            Utils.RunOnUIThread(Dispatcher, async () =>
            {
                if (refreshEvent.ForeceRefresh)
                {
                    _lastSelectedProject = this.projectIdentity;
                    // The selection handler is unhooked while the reload replaces ItemsSource, and
                    // hooked again only after the await finishes, so the reload does not fire
                    // selection changes.
                    taskListView.SelectionChanged -= this.taskListView_SelectionChanged;
                    await this.OnProjectSelected(this.projectIdentity, false, false);
                    taskListView.SelectionChanged += this.taskListView_SelectionChanged;
                }
                else
                {
                    // On the first non-forced refresh, _lastSelectedProject is null, so the list
                    // reloads and is recorded. A second non-forced refresh for the same id does
                    // nothing.
                    if (_lastSelectedProject == null || _lastSelectedProject.Id != this.projectIdentity.Id)
                    {
                        _lastSelectedProject = this.projectIdentity;
                        this.OnProjectSelected(this.projectIdentity, false, false);
                    }
                }
            });
        }

        /// <summary>
        /// Shows the menu button area only when the event asks for Visible; any other value
        /// collapses it.
        /// </summary>
        [EventBus.EventSubscriber]
        public void HandleEvent(ShowMenuEvent showMenuEvent)
        {
            Utils.RunOnUIThread(Dispatcher, () =>
            {
                if (showMenuEvent.menuVisibility == Visibility.Visible)
                    menuPathGrid.Visibility = Visibility.Visible;
                else
                    menuPathGrid.Visibility = Visibility.Collapsed;
            });
        }

        /// <summary>
        /// String events act only on the exact values Logout, QuickAddTask and Setting; any other
        /// string is ignored.
        /// </summary>
        [EventBus.EventSubscriber]
        public void HandleEvent(string str)
        {
            // Logout empties the list, shows the Inbox title and the empty-state grid, and resets
            // the hint.
            if (str == "Logout")
            {
                Utils.RunOnUIThread(Dispatcher, () =>
                {
                    taskListView.ItemsSource = new ObservableCollection<TaskViewModel>();
                    listNameTextBlock.Text = System.Windows.Application.Current.FindResource("Left_Menu_Project_Inbox").ToString();
                    // A hint starting with "#" is left unchanged; any other hint becomes the Inbox
                    // add-task prompt.
                    if (!addTaskHintTextBlock.Text.StartsWith("#"))
                    {
                        addTaskHintTextBlock.Text =
                            string.Format(
                                System.Windows.Application.Current.FindResource("Center_Add_Task_TextBox_Preview_Text").ToString(),
                                System.Windows.Application.Current.FindResource("Left_Menu_Project_Inbox").ToString());
                    }

                    noTaskGrid.Visibility = Visibility.Visible;
                });
            }
            else if (str == "QuickAddTask")
            {
                Utils.RunOnUIThread(Dispatcher, () =>
                {
                    // Quick add reloads the current list only when its default project's _Id
                    // matches the stored InBoxId setting.
                    if (projectData.DefaultProjectModel._Id == (int)gartaVia.Properties.Settings.Default["InBoxId"])
                    {
                        OnProjectSelected(projectIdentity);
                    }

                });
            }
            else if (str == "Setting")
            {
                Utils.RunOnUIThread(Dispatcher, () =>
                {
                    this.UpdateAllListTagHighLight();
                });
            }
        }

        /// <summary>
        /// Any TaskViewModel posted on the bus leads through LoadData and InitData back to
        /// SelectAllOrInbox.
        /// </summary>
        [EventBus.EventSubscriber]
        public void HandleEvent(TaskViewModel taskViewModel)
        {
            LoadData();
        }

        private void LoadData()
        {
            InitData();
        }

    }
}
