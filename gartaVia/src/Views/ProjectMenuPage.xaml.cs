/*
 * Runs a menu page that shows projects, project groups, smart lists, tags and filters as one flat
 * ObservableCollection bound to menuListView, and tracks which entry is selected. LoadData asks
 * ProjectDataProvider for the rows of the current tab and either merges them into the bound
 * collection or replaces it, while _selectedProject holds the selection and the highlight helpers
 * map it back to a row id. Clicks, context-menu actions and sync results write through the DAO
 * classes, reload the list and raise the page's public events so the host can refresh. Mouse
 * handlers reorder rows by dragging, move projects into or out of groups, create a group from two
 * adjacent projects, and accept tasks dropped onto a row.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;
using EventBus;
using gartaVia.Dal;
using gartaVia.Event;
using gartaVia.Models;
using gartaVia.Resource;
using gartaVia.Util;
using gartaVia.Util.Drag;
using gartaVia.Util.Provider;
using gartaVia.Util.Sync;
using gartaVia.Util.Sync.Model;
using gartaVia.ViewModels;
using gartaVia.Views.Filter;
using MessageBox = System.Windows.MessageBox;

namespace gartaVia.Views
{
    public partial class ProjectMenuPage : Page
    {
        /// <summary>
        /// Which set of rows the menu is showing. It is stored in _tabType, passed to
        /// ProjectDataProvider when loading, and picks which switch-button label is emphasised.
        /// </summary>
        public enum TabType
        {
            Project,
            Tag,
            Filter
        }

        /// <summary>
        /// Shared default bus. The page registers itself in OnInitialized, so the [EventSubscriber]
        /// methods below receive posted events, and it posts SyncEvent and CalendarEvent on it.
        /// </summary>
        private readonly SimpleEventBus _eventBus = SimpleEventBus.GetDefaultEventBus();

        /// <summary>
        /// Rows bound to menuListView, including the tab switch button, group headers, sub-projects
        /// and group-all rows. Drag code changes it in place by index, so an index taken before an
        /// insert or removal points to a different row afterwards.
        /// </summary>
        private ObservableCollection<ListItemViewModel> _projectListData = new ObservableCollection<ListItemViewModel>();
        /// <summary>
        /// Identity of the list the user is viewing. Null means nothing is selected, for example
        /// after a close, delete or search; highlight lookups then get an empty id and match no
        /// row.
        /// </summary>
        private ProjectIdentity _selectedProject;
        /// <summary>
        /// Copy of the selection taken when a search starts, so RestoreOnSearchClose can put it
        /// back; it is nulled once restored.
        /// </summary>
        private ProjectIdentity _saveSelectedProject;

        private TabType _tabType;

        #region drag

        /// <summary>
        /// if the drag success,show the changed sortOrder
        /// </summary>
        private int _dragStartIndex = -1;
        /// <summary>
        /// Row index where the dragged item currently sits. TryMoveItem updates it after each swap,
        /// and the drop logic reads it to decide direction and target.
        /// </summary>
        private int _currentIndex = -1;
        /// <summary>
        /// Id of the row being dragged. It stays fixed for the whole drag and is used to look up
        /// the project in the database.
        /// </summary>
        private string _dragId = string.Empty;
        /// <summary>
        /// Id of the row the dragged item was last swapped past. It starts equal to _dragId, so an
        /// unchanged pair on drop means no reorder happened and nothing is saved.
        /// </summary>
        private string _dropId = string.Empty;
        /// <summary>
        /// Row currently marked as the "create or join group" target during a drag. -1 means none
        /// has been marked yet.
        /// </summary>
        private int _currentNewProjectGroupIndex = -1;

        //depend on the direction determine to create group or not
        private DragDirection _direction = DragDirection.Idle;
        /// <summary>
        /// Window Y of the last left-button press, used for the 5-pixel drag threshold. -1 means no
        /// press is pending, and OnDragDropped resets it to that value.
        /// </summary>
        private long _dragStartY = -1;
        /// <summary>
        /// Set when a drag changes group membership, either by crossing a group boundary or by
        /// dragging an open group. It makes the drop raise ProjectGroupDragged instead of
        /// ProjectDragged.
        /// </summary>
        private bool _projectGroupChanged;

        #endregion

        public ProjectMenuPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// True only while the selected identity carries the calendar's special id.
        /// </summary>
        public bool CalendarSelected => _selectedProject != null && _selectedProject.Id == "_special_id_calendar";

        #region eventbus 

        /// <summary>
        /// Registers on the event bus before the first load, so menu updates posted during start-up
        /// are not missed. The method is async void because it overrides a framework hook.
        /// </summary>
        protected override async void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);

            _eventBus.Register(this);
            await LoadData();
        }

        [EventSubscriber]
        public void HandleEvent(TagSelectEvent tagSelectEvent)
        {
            // Bus events may arrive off the UI thread. Selecting a tag touches bound rows, so the
            // work is marshalled onto this page's Dispatcher.
            Utils.RunOnUiThread(Dispatcher, async () => { SelectTagProject(tagSelectEvent.tagName); });
        }

        /// <summary>
        /// Selects a project chosen outside the menu. The old highlight is cleared while
        /// _selectedProject still holds the old identity, because ClearLastSelectedProject finds
        /// the row through it. Unlike SelectTagProject, this does not raise ProjectSelected.
        /// </summary>
        public void SelectNormalProject(ProjectIdentity projectId)
        {
            SwitchTab(TabType.Project);
            ClearLastSelectedProject();
            _selectedProject = projectId;
            HighlightSelectedProject();
        }

        /// <summary>
        /// Switches to the tag tab and selects the tag. It raises ProjectSelected so the host loads
        /// that tag's tasks. The same clear-then-assign order as SelectNormalProject keeps the old
        /// row's highlight from lingering.
        /// </summary>
        public void SelectTagProject(string tag)
        {
            SwitchTab(TabType.Tag);
            ClearLastSelectedProject();
            _selectedProject = ProjectIdentity.CreateTagProject(tag);
            HighlightSelectedProject();
            ProjectSelected?.Invoke(this, _selectedProject);
        }

        [EventSubscriber]
        public void HandleEvent(UpdateMenuEvent menuEvent)
        {
            // Forces a full replace of the rows rather than a merge, so the list is rebuilt even
            // when ProjectDataProvider.NeedReload would say the shape is unchanged.
            Utils.RunOnUiThread(Dispatcher, async () => { await LoadData(true); });
        }

        [EventSubscriber]
        public void HandleEvent(string str)
        {
            // Reacts only to the exact string "QuickAddTask", which every string posted on the bus
            // is compared against. The inbox row's counter goes up by one locally, with no reload.
            if (str == "QuickAddTask")
            {
                // A worker thread is started, but the count change itself runs inside
                // Dispatcher.Invoke on the UI thread, because it edits a bound row.
                var thread = new Thread(() =>
                {
                    Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                    {
                        // The inbox row is found by its integer _Id matching the InBoxId setting.
                        // If no row matches, for example on the tag tab, nothing changes.
                        var inbox = _projectListData.FirstOrDefault(p => p._Id == (int)Properties.Settings.Default["InBoxId"]);
                        if (inbox != null)
                        {
                            inbox.Num += 1;
                        }
                    }));
                });
                thread.Start();
            }
        }

        //update drag position and highlight target
        private void SetTaskDragTarget(DragMouseEvent position)
        {
            // Both corners are converted into main-window coordinates, because DragMouseEvent
            // positions are compared in that space. A pointer outside this rectangle clears any
            // drop highlight.
            var topleft = menuListView.TranslatePoint(new Point(0, 0), System.Windows.Application.Current.MainWindow);
            var rightBottom = menuListView.TranslatePoint(new Point(menuListView.ActualWidth, menuListView.ActualHeight), System.Windows.Application.Current.MainWindow);
            var itemRect = new Rect(topleft, rightBottom);
            if (itemRect.Contains(new Point(position.X, position.Y)))
            {
                var dropIndex = this.GetDropProjectIndex(new Point(position.X, position.Y));
                // Row visuals change only when the pointer moves to a different row. Each row
                // flips its own marker: the previous one is hidden, and the new one is shown only
                // if its entity is an IDroppable that reports CanDrop. _lastDropIndex is still
                // recorded for a row that cannot accept drops, but it stays unmarked, so a drop
                // there does nothing.
                if (dropIndex != this._lastDropIndex)
                {
                    if (this._lastDropIndex != -1)
                    {
                        this._projectListData[this._lastDropIndex].DropSelected = Visibility.Hidden.ToString();
                    }
                    if (this._projectListData[dropIndex].Entity is gartaVia.Models.IDroppable target && target.CanDrop)
                    {
                        this._projectListData[dropIndex].DropSelected = Visibility.Visible.ToString();
                    }
                    this._lastDropIndex = dropIndex;
                }
            }
            else
            {
                if (this._lastDropIndex != -1)
                {
                    this._projectListData[this._lastDropIndex].DropSelected = Visibility.Hidden.ToString();
                    this._lastDropIndex = -1;
                }
            }
        }

        /// <summary>
        /// Index of the row under a task being dragged in from elsewhere. -1 means the pointer is
        /// outside the list. It is written by SetTaskDragTarget and read by OnDragTaskDropped.
        /// </summary>
        private int _lastDropIndex = -1;

        /// <summary>
        /// Applies a task drop to the highlighted row. It only acts when that row's DropSelected is
        /// Visible, which SetTaskDragTarget sets only for droppable targets. The task's project,
        /// date and status are changed according to the target, then saved, and sync records are
        /// added. Whatever happens, the row's marker is collapsed at the end.
        /// </summary>
        private async void OnDragTaskDropped(string taskId)
        {
            if (_lastDropIndex != -1)
            {
                if (this._projectListData[_lastDropIndex].DropSelected == Visibility.Visible.ToString())
                {
                    var item = this._projectListData[this._lastDropIndex].Entity;
                    if (item is gartaVia.Models.IDroppable target && target.CanDrop)
                    {
                        var task = await TaskDao.GetThinTaskById(taskId);
                        if (task != null)
                        {
                            var fromProjectId = task.projectId;
                            var projectChanged = false;
                            // The project is changed only when the target names a project and it
                            // differs from the task's current one. The old id is kept in
                            // fromProjectId because the move record written after saving needs it.
                            if (target.ProjectId != null && fromProjectId != target.ProjectId)
                            {
                                task.projectId = target.ProjectId;
                                projectChanged = true;
                            }

                            // A target with a default date makes the task an all-day task starting
                            // on that date. For example, a row whose DefaultDate is set moves the
                            // task's startDate to that value.
                            if (target.DefaultDate.HasValue)
                            {
                                task.isAllDay = true;
                                task.startDate = target.DefaultDate;
                            }

                            // Targets that report IsCompleted set the task's status to 2. Other
                            // targets leave the status unchanged.
                            if (target.IsCompleted)
                            {
                                task.status = 2;
                            }

                            await TaskDao.UpdateOrInsertTaskByIdListDbAsync(task);

                            // A move record with the previous project is written only when the
                            // project really changed. The general sync record is added for every
                            // drop that reaches this point.
                            if (projectChanged)
                            {
                                await SyncStatusDao.AddMoveProjectStatus(task.id, fromProjectId);
                            }
                            await SyncStatusDao.AddSyncStatus(task.id, 0);
                            TaskDropChanged?.Invoke(this, task.id);
                        }
                    }
                }
                this._projectListData[this._lastDropIndex].DropSelected = Visibility.Collapsed.ToString();
            }
        }

        /// <summary>
        /// Scans rows in order and returns the first whose on-screen rectangle, in main-window
        /// coordinates, contains the point. Rows with no generated container are skipped. If
        /// nothing matches, it returns 0, so callers get the first row rather than -1.
        /// </summary>
        private int GetDropProjectIndex(Point point)
        {
            for (var index = 0; index < this._projectListData.Count; ++index)
            {
                var listViewItem = Utils.GetListViewItem(menuListView, index);
                if (listViewItem != null)
                {
                    var topleft = listViewItem.TranslatePoint(new Point(0, 0), System.Windows.Application.Current.MainWindow);
                    var rightBottom = listViewItem.TranslatePoint(new Point(listViewItem.ActualWidth, listViewItem.ActualHeight), System.Windows.Application.Current.MainWindow);
                    var itemRect = new Rect(topleft, rightBottom);
                    if (itemRect.Contains(point))
                    {
                        return index;
                    }
                }
            }
            return 0;
        }

        /// <summary>
        /// Returns the row's rectangle in main-window coordinates. If the row has no generated
        /// container, it returns an empty Rect whose edges read as 0, which the distance helpers
        /// then treat as a row at the top of the window.
        /// </summary>
        private Rect GetItemRectByIndex(int index)
        {
            var listViewItem = Utils.GetListViewItem(menuListView, index);
            if (listViewItem != null)
            {
                var topleft = listViewItem.TranslatePoint(new Point(0, 0), System.Windows.Application.Current.MainWindow);
                var rightBottom = listViewItem.TranslatePoint(new Point(listViewItem.ActualWidth, listViewItem.ActualHeight), System.Windows.Application.Current.MainWindow);
                return new Rect(topleft, rightBottom);
            }
            return new Rect();
        }

        #endregion

        /// <summary>
        /// Events the host subscribes to. ProjectSelected, ProjectUpdated and ProjectRestored carry
        /// the new identity; the string events carry the affected project id; the drag events only
        /// signal that something happened.
        /// </summary>
        public event EventHandler<ProjectIdentity> ProjectSelected;
        public event EventHandler<ProjectIdentity> ProjectUpdated;
        public event EventHandler<ProjectIdentity> ProjectRestored;
        public event EventHandler<string> ProjectDeleted;
        public event EventHandler<string> ProjectClosed;
        public event EventHandler<string> ProjectCopied;
        public event EventHandler ProjectDragged;
        public event EventHandler ProjectGroupDragged;
        public event EventHandler ProjectMoveIntoGroup;
        public event EventHandler<string> ProjectGroupDragCreated;
        public event EventHandler DragStart;
        public event EventHandler DragDropped;
        public event EventHandler<string> TaskDropChanged;

        /// <summary>
        /// Reloads the rows for the current tab. It does nothing while a project or group drag is
        /// in progress, because the drag code holds indexes into the current collection. When the
        /// provider reports the same structure and no force is asked for, the rows are merged in
        /// place and ItemsSource is left alone. Otherwise the new collection replaces the old one,
        /// the tab button is restyled, the selection is restored or a default is chosen, and the
        /// list is rebound.
        /// </summary>
        public async Task LoadData(bool forceReload = false)
        {
            if (App.IsProjectOrGroupDragging)
            {
                return;
            }
            // Derives _tabType from the current selection before loading, so a selected tag or
            // filter brings up the tab that contains it.
            SetTabSelected();
            var projects = await ProjectDataProvider.GetProjectListData(_tabType);
            if (!ProjectDataProvider.NeedReload(_projectListData, projects) && !forceReload)
            {
                ProjectDataProvider.Merge(_projectListData, projects);
            }
            else
            {
                _projectListData = projects;
                // The new collection has a fresh switch-button row, so its label colours and panel
                // visibility must be reapplied for the current tab.
                SetTabSelected(_tabType);
                if (_selectedProject == null)
                {
                    // With no selection, for example after a close or delete cleared it, a default
                    // list is chosen, highlighted and announced through ProjectSelected.
                    await SetAndSelectDefaultProject();
                }
                else
                {
                    // The previous selection is re-highlighted by id in the new rows. No event is
                    // raised, because the selection itself did not change.
                    var listViewItem = _projectListData.FirstOrDefault(p => p.id == GetProjectIdentityQueryId());
                    if (listViewItem != null)
                    {
                        listViewItem.BackgroundColor = ThemeUtil.FindColorInResource("primary_blue_normal_project_press").ToString();
                    }
                }
                menuListView.ItemsSource = _projectListData;
            }
        }

        /// <summary>
        /// Reacts to a finished sync. With no selection it does nothing. Changed remote data
        /// reloads the rows first. Changed projects or filters then re-announce the selection when
        /// it is a default smart list, or rebuild its identity from the database when the selected
        /// project or filter was among those updated. Task-only changes just re-announce it.
        /// </summary>
        public async void OnSyncFinished(SyncResult syncResult)
        {
            if (_selectedProject == null)
            {
                return;
            }
            if (syncResult.RemoteDataChanged)
            {
                await LoadData();
            }
            if (syncResult.RemoteProjectsChanged || syncResult.RemoteFiltersChanged)
            {
                if (SpecialListUtils.IsDefaultSmartList(_selectedProject.Id))
                {
                    ProjectUpdated?.Invoke(this, _selectedProject);
                }
                else if (IsSelectedProjectChanged(syncResult.UpdatedProjects))
                {
                    var selectedProject = await ProjectDao.QueryProjectListDbByIdAsync(_selectedProject.Id);
                    // The identity is rebuilt so the host sees the synced sort type and
                    // editability. A project whose closed is null or false counts as editable.
                    _selectedProject = new ProjectIdentity(_selectedProject.Id)
                                       {
                                           SortType = Utils.LoadSortType(selectedProject.sortType),
                                           CanEdit = !selectedProject.closed.HasValue || !selectedProject.closed.Value
                                       };
                    ProjectUpdated?.Invoke(this, _selectedProject);
                }
                else if (IsSelectedFilterChanged(syncResult.UpdatedFilters))
                {
                    FilterModel filter = await FilterDao.GetFilterById(_selectedProject.FilterId);
                    // Rebuilt as a fresh filter identity so the sort type comes from the synced
                    // filter record.
                    _selectedProject = ProjectIdentity.CreateFilterProject(_selectedProject.FilterId);
                    _selectedProject.SortType = Utils.LoadSortType(filter.sortType);
                    ProjectUpdated?.Invoke(this, _selectedProject);
                }
            }
            else if (syncResult.RemoteTasksChanged)
            {
                ProjectUpdated?.Invoke(this, _selectedProject);
            }
        }

        /// <summary>
        /// True only when a project is selected and its id appears in the non-empty list of updated
        /// projects.
        /// </summary>
        private bool IsSelectedProjectChanged(IReadOnlyCollection<ProjectModel> updatedProjects)
        {
            return !string.IsNullOrEmpty(_selectedProject?.Id) && updatedProjects != null && updatedProjects.Count > 0 &&
                   updatedProjects.FirstOrDefault(p => p.id == _selectedProject.Id) != null;
        }

        /// <summary>
        /// Same test as IsSelectedProjectChanged, but on the selection's FilterId against the
        /// updated filters.
        /// </summary>
        private bool IsSelectedFilterChanged(IReadOnlyCollection<FilterModel> updatedFilters)
        {
            return !string.IsNullOrEmpty(_selectedProject?.FilterId) && updatedFilters != null && updatedFilters.Count > 0 &&
                   updatedFilters.FirstOrDefault(f => f.id == _selectedProject.FilterId) != null;
        }

        /// <summary>
        /// Maps the selection to the id its row carries in _projectListData. Filter rows use the
        /// filter id, tag rows the tag, and group-all rows the group id with "GroupAll" appended;
        /// for example group "g1" maps to "g1GroupAll". Everything else uses the identity's Id, and
        /// no selection gives an empty string that matches no row.
        /// </summary>
        private string GetProjectIdentityQueryId()
        {
            if (_selectedProject == null)
            {
                return string.Empty;
            }
            if (SpecialListUtils.IsFilterProject(_selectedProject.Id))
            {
                return _selectedProject.FilterId;
            }
            if (SpecialListUtils.IsTagProject(_selectedProject.Id))
            {
                return _selectedProject.Tag;
            }
            if (SpecialListUtils.IsGroupAllProject(_selectedProject.Id))
            {
                return _selectedProject.GroupId + "GroupAll";
            }
            return _selectedProject.Id;
        }

        /// <summary>
        /// Picks the start-up list from the SmartListAll setting. Show always opens All. Auto opens
        /// All only if at least one task exists, for example a count of 0 falls back to the inbox.
        /// Any other value opens the inbox. The result is highlighted and announced.
        /// </summary>
        private async Task SetAndSelectDefaultProject()
        {
            var initListId = (ShowStatus) Properties.Settings.Default["SmartListAll"];
            var result = initListId == ShowStatus.Auto;
            if (result)
            {
                result = (await TaskDao.GetAllTaskCount()) > 0;
            }
            if (result || ShowStatus.Show == initListId)
            {
                _selectedProject = ProjectIdentity.CreateAllProject();
            }
            else
            {
                _selectedProject = ProjectIdentity.CreateInboxProject();
            }
            HighlightSelectedProject();
            ProjectSelected?.Invoke(this, _selectedProject);
        }

        /// <summary>
        /// Gives the row that matches the current selection the pressed colour. If no row matches,
        /// for example because the selection is on another tab, nothing is painted.
        /// </summary>
        private void HighlightSelectedProject()
        {
            var lastSelectedProject = _projectListData.FirstOrDefault(p => p.id == GetProjectIdentityQueryId());
            if (lastSelectedProject != null)
            {
                //高亮
                lastSelectedProject.BackgroundColor = ThemeUtil.FindColorInResource("primary_blue_normal_project_press").ToString();
            }
        }

        /// <summary>
        /// Infers the tab from the selection. No selection means Project, a tag means Tag, and a
        /// filter id means Filter. A plain project or smart-list selection leaves _tabType as it
        /// was.
        /// </summary>
        private void SetTabSelected()
        {
            if (_selectedProject == null)
            {
                _tabType = TabType.Project;
            }
            else if (!string.IsNullOrEmpty(_selectedProject.Tag))
            {
                _tabType = TabType.Tag;
            }
            else if (!string.IsNullOrEmpty(_selectedProject.FilterId))
            {
                _tabType = TabType.Filter;
            }
        }

        /// <summary>
        /// Restyles the switch-button row. All three labels are first dimmed and their panels
        /// collapsed, then only the chosen tab is brightened and shown, so exactly one panel ends
        /// up visible. If the collection has no switch-button row, nothing is touched.
        /// </summary>
        private void SetTabSelected(TabType tab)
        {
            var tabButton = _projectListData.FirstOrDefault(x => x.Type == ListItemType.SwitchButton);
            if (tabButton == null)
            {
                return;
            }
            tabButton.SwitchToProjectButtonForeground = ThemeUtil.FindColorInResource("text_foreground_black_36").ToString();
            tabButton.SwitchToTagButtonForeground = ThemeUtil.FindColorInResource("text_foreground_black_36").ToString();
            tabButton.SwitchToCslButtonForeground = ThemeUtil.FindColorInResource("text_foreground_black_36").ToString();
            tabButton.ShowFilter = "Collapsed";
            tabButton.ShowTag = "Collapsed";
            tabButton.ShowProject = "Collapsed";
            switch (tab)
            {
                case TabType.Project:
                    tabButton.SwitchToProjectButtonForeground = ThemeUtil.FindColorInResource("text_foreground_black_85").ToString();
                    tabButton.ShowProject = "Visible";
                    break;
                case TabType.Tag:
                    tabButton.SwitchToTagButtonForeground = ThemeUtil.FindColorInResource("text_foreground_black_85").ToString();
                    tabButton.ShowTag = "Visible";
                    break;
                case TabType.Filter:
                    tabButton.SwitchToCslButtonForeground = ThemeUtil.FindColorInResource("text_foreground_black_85").ToString();
                    tabButton.ShowFilter = "Visible";
                    break;
            }
        }

        /// <summary>
        /// Used for clicks, where the clicked row is already at hand. The old highlight is cleared
        /// first, using the still-unchanged _selectedProject.
        /// </summary>
        private void HighlightSelectedProject(ListItemViewModel selectedProject)
        {
            ClearLastSelectedProject();
            //高亮
            selectedProject.BackgroundColor = ThemeUtil.FindColorInResource("primary_blue_normal_project_press").ToString();
        }

        /// <summary>
        /// Removes the pressed colour from the row of the current selection and from the calendar
        /// row, which may hold a highlight of its own. A row whose SecVisibility is "Visible" goes
        /// back to the in-folder colour, and any other row to the normal colour. LastOrDefault
        /// picks the last row when several share the id.
        /// </summary>
        private void ClearLastSelectedProject()
        {
            if (this._selectedProject == null)
            {
                return;
            }
            ListItemViewModel lastSelectedProject = this._projectListData.LastOrDefault(p => p.id == GetProjectIdentityQueryId());
            ListItemViewModel calendarProject = this._projectListData.FirstOrDefault(p => p.id == "_special_id_calendar");
            if(calendarProject != null)
            {
                //Recover from highlighted
                calendarProject.BackgroundColor = ThemeUtil.FindColorInResource("primary_blue_normal_project").ToString();
            }
            if (lastSelectedProject != null)
            {
                //Recover from highlighted
                lastSelectedProject.BackgroundColor = lastSelectedProject.SecVisibility == "Visible" ?
                    ThemeUtil.FindColorInResource("primary_blue_infolder").ToString() :
                    ThemeUtil.FindColorInResource("primary_blue_normal_project").ToString();
            }
        }

        /// <summary>
        /// Runs after a project is added or edited. It reloads, moves the highlight to the saved
        /// project, announces it as updated, and posts a SyncEvent with no delay so the change is
        /// uploaded.
        /// </summary>
        public async void OnProjectSaved(object sender, ProjectViewModel project)
        {
            //Reload 
            await LoadData();
            //Highlight the modified one
            ClearLastSelectedProject();
            _selectedProject = new ProjectIdentity(project.id)
                               {
                                   CanEdit = !project.closed.HasValue || !project.closed.Value
                               };
            HighlightSelectedProject();
            ProjectUpdated?.Invoke(this, _selectedProject);

            _eventBus.Post(new SyncEvent(), TimeSpan.Zero);
        }

        #region event handler

        /// <summary>
        /// Left-click dispatcher keyed on the selected row's type. Row types not listed, such as
        /// separators or the switch button, are ignored.
        /// </summary>
        private async void ProjectMenuItemClick(object sender, MouseButtonEventArgs e)
        {
            if (menuListView.SelectedItem == null)
            {
                return;
            }
            var selectedItem = (ListItemViewModel) menuListView.SelectedItem;
            if (selectedItem == null)
            {
                return;
            }
            switch (selectedItem.Type)
            {
                case ListItemType.Project:
                case ListItemType.SpecialProject:
                case ListItemType.GroupAll:
                case ListItemType.SubProject:
                case ListItemType.Tag:
                case ListItemType.Filter:
                    await OnProjectClick(selectedItem);
                    break;
                case ListItemType.AddProject:
                    await OnAddProjectClick();
                    break;
                case ListItemType.AddFilter:
                    await OnAddFilterClick();
                    break;
                case ListItemType.ProjectGroup:
                    await OnGroupClick(selectedItem);
                    break;
            }
        }

        /// <summary>
        /// Highlights the clicked row at once, then builds the identity for that row type, possibly
        /// with a database lookup. If an identity results, the completed-list load state is reset
        /// for it, the host is told, and the calendar is hidden unless the calendar itself was
        /// chosen.
        /// </summary>
        private async Task OnProjectClick(ListItemViewModel selectedItem)
        {
            HighlightSelectedProject(selectedItem);
            switch (selectedItem.Type)
            {
                case ListItemType.SpecialProject:
                    OnSmartProjectClick(selectedItem);
                    break;
                case ListItemType.Project:
                case ListItemType.SubProject:
                    await OnNormalProjectClick(selectedItem);
                    break;
                case ListItemType.GroupAll:
                    await OnGroupAllClick(selectedItem);
                    break;
                case ListItemType.Tag:
                    OnTagClick(selectedItem);
                    break;
                case ListItemType.Filter:
                    await OnFilterClick(selectedItem);
                    break;
            }
            if (_selectedProject != null)
            {
                CompletedListSyncService.ResetProjectLoadStatus(_selectedProject);
                ProjectSelected?.Invoke(this, _selectedProject);
                if(!SpecialListUtils.IsCalendarProject(_selectedProject.Id))
				{
                    HideCalendar();
                }
            }
        }

        /// <summary>
        /// Posts a calendar-visibility event with no delay. ShowCalendar below is its counterpart.
        /// </summary>
        private void HideCalendar()
        {
            _eventBus.Post(new CalendarEvent()
            {
                isShowCalendar = false
            }, TimeSpan.Zero);
        }

        private void ShowCalendar()
        {
            _eventBus.Post(new CalendarEvent()
            {
                isShowCalendar = true
            }, TimeSpan.Zero);
        }

        /// <summary>
        /// Group-all row ids are the group id followed by "GroupAll". The prefix before that marker
        /// is looked up as the project group; for example "g1GroupAll" loads group "g1".
        /// </summary>
        private async Task OnGroupAllClick(ListItemViewModel selectedItem)
        {
            _selectedProject = ProjectIdentity.CreateGroupAllProject(await ProjectGroupDao.GetProjectGroupListDBByidAsync(selectedItem.id.Substring(0, selectedItem.id.IndexOf("GroupAll", StringComparison.Ordinal))));
        }

        /// <summary>
        /// A project that cannot be found or is the inbox becomes the inbox identity. Any other
        /// project gets an identity marked normal, with editability taken from closed and the
        /// stored sort type if there is one.
        /// </summary>
        private async Task OnNormalProjectClick(ListItemViewModel projectItem)
        {
            var projectModel = await ProjectDao.QueryProjectListDbByIdAsync(projectItem.id);
            if (projectModel == null || projectModel.Isinbox)
            {
                _selectedProject = ProjectIdentity.CreateInboxProject();
            }
            else
            {
                _selectedProject = new ProjectIdentity(projectModel.id)
                                   {
                                       IsNormal = true,
                                       CanEdit = !projectModel.closed.HasValue || !projectModel.closed.Value
                                   };
                if (projectModel.sortType != null)
                {
                    _selectedProject.SortType = Utils.LoadSortType(projectModel.sortType);
                }
            }
        }

        /// <summary>
        /// Maps the row's entity type to the matching smart-list identity, and choosing the
        /// calendar also shows it. An entity type not listed leaves _selectedProject unchanged.
        /// </summary>
        private void OnSmartProjectClick(ListItemViewModel selectedItem)
        {
            if (selectedItem.Entity is TodayProject)
            {
                _selectedProject = ProjectIdentity.CreateTodayProject();
            }
            else if (selectedItem.Entity is AllProject)
            {
                _selectedProject = ProjectIdentity.CreateAllProject();
            }
            else if (selectedItem.Entity is TomorrowProject)
            {
                _selectedProject = ProjectIdentity.CreateTomorrowProject();
            }
            else if (selectedItem.Entity is WeekProject)
            {
                _selectedProject = ProjectIdentity.CreateWeekProject();
            }
            else if (selectedItem.Entity is AssignProject)
            {
                _selectedProject = ProjectIdentity.CreateAssignProject();
            }
            else if (selectedItem.Entity is CompletedProject)
            {
                _selectedProject = ProjectIdentity.CreateCompleteProject();
            }
            else if (selectedItem.Entity is TrashProject)
            {
                _selectedProject = ProjectIdentity.CreateTrashProject();
            }
            else if (selectedItem.Entity is CalendarProject)
            {
                _selectedProject = ProjectIdentity.CreateCalendarProject();
                ShowCalendar();
            }
        }

        private void OnTagClick(ListItemViewModel tagItem)
        {
            _selectedProject = ProjectIdentity.CreateTagProject(tagItem.id);
        }

        /// <summary>
        /// Toggles a group's fold state. When Isclose becomes true, the row gets a 0-degree arrow,
        /// the in-folder background and the open-folder icon, and its model's open is set to true;
        /// the reverse sets 90 degrees and open false. The special "_special_id_closed" section
        /// keeps its icon and stores its state in the closedSectionStatus setting instead of the
        /// database. The provider then inserts or hides child rows before the collection is
        /// rebound.
        /// </summary>
        private async Task OnGroupClick(ListItemViewModel groupItem)
        {
            groupItem.Isclose = !groupItem.Isclose;
            if (groupItem.Isclose)
            {
                groupItem.FolderExpandAngle = 0;
                groupItem.BackgroundColor = ThemeUtil.FindColorInResource("primary_blue_infolder").ToString();
                if (groupItem.id != "_special_id_closed")
                {
                    groupItem.Icon = Utils.GetIcon("ic_svg_path_folder_open");
                }
                else
                {
                    Properties.Settings.Default["closedSectionStatus"] = "True";
                    Properties.Settings.Default.Save();
                }
                NotifyProjectGroupFoldStatusChanged(groupItem);
                menuListView.ItemsSource = _projectListData;

                if (groupItem.Entity is ProjectGroupModel projectGroupModel)
                {
                    projectGroupModel.open = true;

                    if (groupItem.id != "_special_id_closed")
                    {
                        await ProjectGroupDao.UpdateOrInsertProjectGroupByIdListDbAsync(projectGroupModel, true);
                    }
                }
            }
            else
            {
                groupItem.FolderExpandAngle = 90;
                groupItem.BackgroundColor = ThemeUtil.FindColorInResource("primary_blue_normal_project").ToString();
                if (groupItem.id != "_special_id_closed")
                {
                    groupItem.Icon = Utils.GetIcon("ic_svg_path_folder_close");
                }
                else
                {
                    Properties.Settings.Default["closedSectionStatus"] = "False";
                    Properties.Settings.Default.Save();
                }
                NotifyProjectGroupFoldStatusChanged(groupItem);
                menuListView.ItemsSource = _projectListData;
                if (groupItem.Entity is ProjectGroupModel projectGroupModel)
                {
                    projectGroupModel.open = false;

                    if (groupItem.id != "_special_id_closed")
                    {
                        await ProjectGroupDao.UpdateOrInsertProjectGroupByIdListDbAsync(projectGroupModel, true);
                    }
                }
            }
        }

        /// <summary>
        /// Thin wrapper so the click dispatcher can await filter creation like the other row
        /// actions.
        /// </summary>
        private async Task OnAddFilterClick()
        {
            await AddFilter();
        }

        /// <summary>
        /// The selection becomes the filter's identity. A filter with no stored sort type sorts by
        /// project.
        /// </summary>
        private async Task OnFilterClick(ListItemViewModel filterItem)
        {
            var filterModel = await FilterDao.GetFilterById(filterItem.id);
            _selectedProject = ProjectIdentity.CreateFilterProject(filterItem.id);
            _selectedProject.SortType = string.IsNullOrEmpty(filterModel.sortType) ? Constants.SortType.project : Utils.LoadSortType(filterModel.sortType);
        }

        /// <summary>
        /// Prepares the filter editor. The tag list is loaded if it has not been yet, and open
        /// projects including the inbox are gathered along with groups. The inbox gets the smallest
        /// possible sortOrder, so any ascending sort by sortOrder places it first. The dialog is
        /// modal, and OnFilterSaved runs when it saves.
        /// </summary>
        private async Task AddFilter()
        {
            if (App.TagList == null)
            {
                await TaskDao.GetTagListAsync();
            }
            var projects = await ProjectDao.GetProjectListDbWithoutClosedAsyncWithInbox();
            var groups = await ProjectGroupDao.GetProjectGroupListDbAsync();
            var inboxId = "inbox" + Properties.Settings.Default["LoginUserId"];
            //get inbox project 
            var inboxProject = projects.FirstOrDefault(p => p.id == inboxId);
            if (inboxProject != null)
            {
                inboxProject.sortOrder = Int64.MinValue;
            }
            var addFilterDialog = new FilterEditDialog(projects, groups);
            addFilterDialog.OnSave += OnFilterSaved;
            addFilterDialog.Owner = Window.GetWindow(this);
            addFilterDialog.ShowDialog();
        }

        /// <summary>
        /// Opens the add-list dialog only when the project limit has not been reached. Otherwise
        /// CheckProjectOverLimit has already shown the limit dialog.
        /// </summary>
        private async Task OnAddProjectClick()
        {
            if (!await CheckProjectOverLimit())
            {
                var addProjectDialog = new AddListDialog
                                       {
                                           Owner = Window.GetWindow(this),
                                           Title = Utils.GetString("Add_List")
                                       };
                addProjectDialog.setSaveAddCallback(this);
                addProjectDialog.ShowDialog();
            }
        }

        /// <summary>
        /// Returns true and shows a dialog when the stored project count is at or above the user's
        /// limit; for example a limit of 9 with 9 projects gives 9 &lt; 9 false, so it is over. Pro
        /// users get a plain limit notice and others an upgrade prompt. Returns false, with no
        /// dialog, when below the limit.
        /// </summary>
        private async Task<bool> CheckProjectOverLimit()
        {
            var ret = await Utils.GetUserLimit(Constants.LimitKind.ProjectNumber);
            int projectLimitNumber = (int)ret;
            if ((await ProjectDao.GetProjectListDbAsync()).Count < projectLimitNumber)
            {
                return false;
            }

            if ((bool)Properties.Settings.Default["isPro"])
            {
                var customerDialog = new CustomerDialog(Utils.GetString("Limit_Tips"), Utils.GetString("Lists_Limit"), MessageBoxButton.OK)
                                     {
                                         Owner = Window.GetWindow(this)
                                     };
                customerDialog.ShowDialog();
            }
            else
            {
                var upgradeProDialog = new UpgradeProDialog(Utils.GetString("Manage_Everything_Without_Limit_Title"), Utils.GetString("Manage_Everything_Without_Limit_Content_Project"))
                                       {
                                           Owner = Window.GetWindow(this)
                                       };
                upgradeProDialog.ShowDialog();
            }
            return true;
        }

        #endregion

        #region project group

        /// <summary>
        /// Lets the provider insert or remove the group's child rows. The selected id, or an empty
        /// string, is passed so a selected child can keep its highlight.
        /// </summary>
        private void NotifyProjectGroupFoldStatusChanged(ListItemViewModel projectGroup)
        {
            ProjectDataProvider.NotifyProjectGroupFoldStatusChanged(_projectListData, projectGroup, _selectedProject != null ? _selectedProject.Id : string.Empty);
        }

        #endregion

        #region ContextMenu

        /// <summary>
        /// Builds a context menu for the right-clicked row, chosen by its icon or type. Owned
        /// normal or shared lists get edit, copy, close/open and delete; shared lists owned by
        /// others get exit instead of delete; folders get edit and disband; filters get edit and
        /// delete. Each menu is attached only long enough to open it and is then detached, so
        /// menuListView carries no menu between right-clicks.
        /// </summary>
        private async void listItemGrid_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            await Task.Delay(100);
            var projectListItemViewModel = (ListItemViewModel) menuListView.SelectedItem;
            menuListView.ContextMenu = null;
            if (projectListItemViewModel == null)
            {
                return;
            }
            // Normal lists, and shared lists the user owns, get the full menu including delete.
            if (projectListItemViewModel.Icon == Utils.GetIcon("ic_svg_path_normal_list") || (projectListItemViewModel.Icon == Utils.GetIcon("ic_svg_path_share_list") && projectListItemViewModel.isOwner))
            {
                var contextMenu = new ContextMenu
                                  {
                                      StaysOpen = false
                                  };
                var editMenuItem = new MenuItem {Header = Utils.GetString("Left_Menu_Project_Edit")};
                editMenuItem.Click += editMenuItem_Click;
                var copyMenuItem = new MenuItem {Header = Utils.GetString("Copy")};
                copyMenuItem.Click += CopyProjectClick;
                var deletemenuItem = new MenuItem {Header = Utils.GetString("Left_Menu_Project_Delete")};
                deletemenuItem.Click += DeleteProjectClick;
                // The label follows the row's Isclose flag: "open" for a closed list and "close"
                // otherwise.
                var closeMenuItem = new MenuItem {Header = projectListItemViewModel.Isclose ? Utils.GetString("Left_Menu_Project_Open") : Utils.GetString("Left_Menu_Project_Close")};
                closeMenuItem.Click += CloseProjectClick;
                contextMenu.Items.Add(editMenuItem);
                contextMenu.Items.Add(copyMenuItem);
                contextMenu.Items.Add(closeMenuItem);
                contextMenu.Items.Add(deletemenuItem);
                menuListView.ContextMenu = contextMenu;
                menuListView.ContextMenu.Closed += ContextMenu_Closed;
                menuListView.ContextMenu.IsOpen = true;
                menuListView.ContextMenu = null;
                FocusManager.SetIsFocusScope(menuListView, true);
            }
            else if (projectListItemViewModel.Icon == Utils.GetIcon("ic_svg_path_share_list") && !projectListItemViewModel.isOwner)
            {
                var contextMenu = new ContextMenu
                                  {
                                      StaysOpen = false
                                  };
                var editMenuItem = new MenuItem {Header = Utils.GetString("Left_Menu_Project_Edit")};
                editMenuItem.Click += editMenuItem_Click;
                var deletemenuItem = new MenuItem {Header = Utils.GetString("Left_Menu_Project_Exit")};
                deletemenuItem.Click += ExitProjectClick;
                var closeMenuItem = new MenuItem {Header = projectListItemViewModel.Isclose ? Utils.GetString("Left_Menu_Project_Open") : Utils.GetString("Left_Menu_Project_Close")};
                closeMenuItem.Click += CloseProjectClick;
                var copyMenuItem = new MenuItem {Header = Utils.GetString("Copy")};
                copyMenuItem.Click += CopyProjectClick;
                contextMenu.Items.Add(editMenuItem);
                contextMenu.Items.Add(copyMenuItem);
                contextMenu.Items.Add(closeMenuItem);
                contextMenu.Items.Add(deletemenuItem);

                menuListView.ContextMenu = contextMenu;
                menuListView.ContextMenu.IsOpen = true;
                menuListView.ContextMenu.Closed += ContextMenu_Closed;
                menuListView.ContextMenu = null;
            }
            else if (projectListItemViewModel.Icon == Utils.GetIcon("ic_svg_path_folder_open") || projectListItemViewModel.Icon == Utils.GetIcon("ic_svg_path_folder_close"))
            {
                var contextMenu = new ContextMenu
                                  {
                                      StaysOpen = false
                                  };
                var editMenuItem = new MenuItem {Header = Utils.GetString("Left_Menu_Project_Edit")};
                editMenuItem.Click += editFolderMenuItem_Click;
                var deletemenuItem = new MenuItem {Header = Utils.GetString("Left_Menu_Project_Disband")};
                deletemenuItem.Click += deleteFoldermenuItem_Click;
                contextMenu.Items.Add(editMenuItem);
                contextMenu.Items.Add(deletemenuItem);
                menuListView.ContextMenu = contextMenu;
                menuListView.ContextMenu.Closed += ContextMenu_Closed;
                menuListView.ContextMenu.IsOpen = true;
                menuListView.ContextMenu = null;
            }
            else if (projectListItemViewModel.Type == ListItemType.Filter)
            {
                var contextMenu = new ContextMenu
                                  {
                                      StaysOpen = false
                                  };
                var editMenuItem = new MenuItem {Header = Utils.GetString("Left_Menu_Project_Edit")};
                editMenuItem.Click += async (obj, arg) => { await EditFilter(projectListItemViewModel); };
                var deletemenuItem = new MenuItem {Header = Utils.GetString("Left_Menu_Project_Delete")};
                // Deletes a filter after confirmation. It is marked deleted with sync status 1
                // rather than removed, so the deletion can sync. OnFilterSaved with null then
                // moves the selection to All.
                deletemenuItem.Click += async (obj, arg) =>
                {
                    var filterModel = await FilterDao.GetFilterById(projectListItemViewModel.id);
                    var result = new CustomerDialog(Utils.GetString("Left_Menu_Project_Delete_Tasks_Title"), string.Format(Utils.GetString("delete_filter_hint"), filterModel.name), MessageBoxButton.OKCancel)
                                 {
                                     Owner = Window.GetWindow(this)
                                 }.ShowDialog();
                    if (result == null || result == false)
                    {
                        return;
                    }
                    filterModel.syncStatus = 1;
                    filterModel.deleted = 1;
                    await FilterDao.UpdateFilter(filterModel);
                    OnFilterSaved(this, null);
                };
                contextMenu.Items.Add(editMenuItem);
                contextMenu.Items.Add(deletemenuItem);
                menuListView.ContextMenu = contextMenu;
                menuListView.ContextMenu.Closed += ContextMenu_Closed;
                menuListView.ContextMenu.IsOpen = true;
                menuListView.ContextMenu = null;
            }
        }

        /// <summary>
        /// Same preparation as AddFilter, but the dialog edits the stored filter. Nothing opens
        /// when the filter id no longer exists.
        /// </summary>
        private async Task EditFilter(ListItemViewModel filterItem)
        {
            var filter = await FilterDao.GetFilterById(filterItem.id);
            if (filter != null)
            {
                if (App.TagList == null)
                {
                    await TaskDao.GetTagListAsync();
                }
                var projects = await ProjectDao.GetProjectListDbWithoutClosedAsyncWithInbox();
                var groups = await ProjectGroupDao.GetProjectGroupListDbAsync();
                var inboxId = "inbox" + Properties.Settings.Default["LoginUserId"];
                var inboxProject = projects.FirstOrDefault(p => p.id == inboxId);
                if (inboxProject != null)
                {
                    inboxProject.sortOrder = Int64.MinValue;
                }
                var editFilterDialog = new FilterEditDialog(filter, projects, groups);
                editFilterDialog.OnSave += OnFilterSaved;
                editFilterDialog.Owner = Window.GetWindow(this);
                editFilterDialog.ShowDialog();
            }
        }

        /// <summary>
        /// Runs after a filter is saved or deleted. A null filter, the delete path, selects All;
        /// otherwise the saved filter is selected. The rows are then reloaded, the filter tab
        /// styling is applied, the host is told, and a sync is posted.
        /// </summary>
        private async void OnFilterSaved(object sender, FilterViewModel filter)
        {
            _selectedProject = filter == null ? ProjectIdentity.CreateAllProject() :ProjectIdentity.CreateFilterProject(filter.FilterModel.id);
            await LoadData();
            SetTabSelected(TabType.Filter);
            ProjectUpdated?.Invoke(this, _selectedProject);
            _eventBus.Post(new SyncEvent(), TimeSpan.Zero);
        }

        /// <summary>
        /// Clears the list selection when a context menu closes, so the right-clicked row does not
        /// stay selected.
        /// </summary>
        private void ContextMenu_Closed(object sender, RoutedEventArgs e)
        {
            menuListView.SelectedIndex = -1;
        }

        /// <summary>
        /// Asks before disbanding the selected folder. Cancel or closing the dialog does nothing;
        /// OK disbands it.
        /// </summary>
        private void deleteFoldermenuItem_Click(object sender, RoutedEventArgs e)
        {
            var projectListItemViewModel = (ListItemViewModel) menuListView.SelectedItem;
            if (projectListItemViewModel == null)
            {
                return;
            }
            var result = new CustomerDialog(Utils.GetString("Left_Menu_Project_Delete_Group_Title"), string.Format(Utils.GetString("Left_Menu_Project_Delete_Group_Message"), projectListItemViewModel.DisplayName), MessageBoxButton.OKCancel)
                         {
                             Owner = Window.GetWindow(this)
                         }.ShowDialog();

            if (result == null || result == false)
            {
            }
            else
            {
                DisbandProjectGroup(projectListItemViewModel.id);
            }
        }

        /// <summary>
        /// Moves every project in the group to groupId "NONE" and deletes the group, both locally
        /// first. The list is then reloaded, so the menu updates before the server calls, which
        /// repeat the same changes remotely one by one.
        /// </summary>
        private async void DisbandProjectGroup(string groupId)
        {
            var projectInGroupList = await ProjectDao.QueryProjectListDbByGroupIdAsync(groupId);
            foreach (var projectModel in projectInGroupList)
            {
                projectModel.groupId = "NONE";
                await ProjectDao.UpdateOrInsertProjectListDbAsync(projectModel);
            }
            await ProjectGroupDao.DeleteProjectGroupListDBByidAsync(groupId);
            await LoadData();
            foreach (var projectModel in projectInGroupList)
            {
                projectModel.groupId = "NONE";
                await Communicator.UpdatePutProject(projectModel);
            }
            await Communicator.DeleteProjectGroup(groupId);
        }

        /// <summary>
        /// Opens the folder dialog for the selected group id in edit mode, the false argument.
        /// </summary>
        private async void editFolderMenuItem_Click(object sender, RoutedEventArgs e)
        {
            if (menuListView.SelectedItem == null)
            {
                return;
            }
            var projectGroup = menuListView.SelectedItem as ListItemViewModel;
            new AddFolderDialog(projectGroup.id, false)
            {
                Owner = Window.GetWindow(this),
            }.ShowDialog();
        }

        /// <summary>
        /// Opens the list editor for a normal or shared list, loaded by the row's integer _Id. The
        /// page is registered as the save callback, so OnProjectSaved runs on save.
        /// </summary>
        private async void editMenuItem_Click(object sender, RoutedEventArgs e)
        {
            var projectListItemViewModel = (ListItemViewModel) menuListView.SelectedItem;
            if (projectListItemViewModel == null)
            {
                return;
            }
            if (projectListItemViewModel.Icon == Utils.GetIcon("ic_svg_path_normal_list") || projectListItemViewModel.Icon == Utils.GetIcon("ic_svg_path_share_list"))
            {
                var editProjectDialog = new AddListDialog(new ProjectViewModel(await ProjectDao.QueryModelListDbByIdAsync(projectListItemViewModel._Id)))
                                        {
                                            Owner = Window.GetWindow(this),
                                            Title = Utils.GetString("Edit_List")
                                        };
                editProjectDialog.setSaveAddCallback(this);
                editProjectDialog.ShowDialog();
            }
            menuListView.SelectedIndex = -1;
        }

        /// <summary>
        /// Closing a list asks for confirmation, reopening does not. closed is flipped, with null
        /// treated as false. Only a record already marked SYNC_DONE is moved to SYNC_UPDATE, so
        /// other sync states such as a new record keep theirs. The selection is cleared before
        /// reloading, and ProjectClosed carries the list id.
        /// </summary>
        private async void CloseProjectClick(object sender, RoutedEventArgs e)
        {
            var project = (ListItemViewModel) menuListView.SelectedItem;
            if (project != null)
            {
                if (!project.Isclose)
                {
                    var result = new CustomerDialog(Utils.GetString("Left_Menu_Project_Is_Close_List"), string.Format(Utils.GetString("Left_Menu_Project_Close_Tasks_Message"), project.DisplayName), MessageBoxButton.OKCancel)
                                 {
                                     Owner = Window.GetWindow(this)
                                 }.ShowDialog();
                    if (result == null || result == false)
                    {
                        return;
                    }
                }
                var projectModel = await ProjectDao.QueryProjectListDbByIdAsync(project.id);
                if (projectModel != null)
                {
                    if (projectModel.closed == null)
                    {
                        projectModel.closed = false;
                    }
                    projectModel.closed = !projectModel.closed; 
                    if (projectModel.sync_status == Constants.SyncStatus.SYNC_DONE.ToString())
                        projectModel.sync_status = Constants.SyncStatus.SYNC_UPDATE.ToString();
                    await ProjectDao.UpdateOrInsertProjectListDbAsync(projectModel);
                    _selectedProject = null;
                    await LoadData();
                    ProjectClosed?.Invoke(this, project.id);
                }
            }
        }

        /// <summary>
        /// Checks the project limit first, because a copy adds a list. Then ProjectCopyManager
        /// copies the selected list, the rows reload, and ProjectCopied reports the new project's
        /// id.
        /// </summary>
        private async void CopyProjectClick(object sender, RoutedEventArgs e)
        {
            if (await CheckProjectOverLimit())
            {
                return;
            }
            var project = (ListItemViewModel)menuListView.SelectedItem;
            if (project == null)
            {
                return;
            }
            var projectModel = await ProjectCopyManager.Copy(project.id);
            await LoadData();
            ProjectCopied?.Invoke(this,projectModel.id);
        }

        private async void DeleteProjectClick(object sender, RoutedEventArgs e)
        {
            await DeleteOrExitProject();
        }

        private async void ExitProjectClick(object sender, RoutedEventArgs e)
        {
            await DeleteOrExitProject(false);
        }

        /// <summary>
        /// Shared by delete and exit, which differ only in the dialog texts. After confirmation the
        /// project is marked delete_status with SYNC_UPDATE, each of its non-deleted tasks is
        /// marked deleted with sync status 5, and the selection is cleared before the reload, which
        /// picks a default list.
        /// </summary>
        private async Task DeleteOrExitProject(bool isDelete = true)
        {
            var projectViewModel = (ListItemViewModel)menuListView.SelectedItem;
            if (projectViewModel != null)
            {
                var result = new CustomerDialog(Utils.GetString(isDelete ? "Left_Menu_Project_Delete_Tasks_Title" : "ExitProjectTitle"), string.Format(Utils.GetString(isDelete ? "Left_Menu_Project_Delete_Tasks_Message" : "ExitProjectSummary"), projectViewModel.DisplayName), MessageBoxButton.OKCancel)
                             {
                                 Owner = Window.GetWindow(this)
                             }.ShowDialog();
                if (result == null || result == false)
                {
                    return;
                }

                var projectModel = await ProjectDao.QueryProjectListDbByIdAsync(projectViewModel.id);
                if (projectModel != null)
                {
                    projectModel.sync_status = Constants.SyncStatus.SYNC_UPDATE.ToString();
                    projectModel.delete_status = true;
                    await ProjectDao.UpdateOrInsertProjectListDbAsync(projectModel);
                }
                var taskModels = await TaskDao.GetTaskListDbByProjectsIdNoDeletedAsync(projectViewModel.id);
                foreach (var taskModel in taskModels)
                {
                    taskModel.deleted = 1;
                    await SyncStatusDao.AddSyncStatus(taskModel.id, 5);
                    await TaskDao.UpdateOrInsertTaskByIdListDbAsync(taskModel);
                }

                _selectedProject = null;
                await LoadData();
                ProjectDeleted?.Invoke(this, projectViewModel.id);
            }
        }

        #endregion

        #region projectmenu item

        /// <summary>
        /// Hover feedback. A row in the normal or in-folder colour switches to the matching hover
        /// colour. A row in any other colour, such as the pressed colour of the selection, is left
        /// as it is, so the highlight survives hover.
        /// </summary>
        private void LeftListItemGrid_MouseEnter(object sender, MouseEventArgs e)
        {
            var listItem = _projectListData.FirstOrDefault(p => p.id == (string)((Grid)sender).Tag);
            if (listItem == null)
            {
                return;
            }
            if (listItem.Type != ListItemType.Line)
            {
                //mousemove hover color
                if (listItem.BackgroundColor == ThemeUtil.FindColorInResource("primary_blue_normal_project")
                                                         .ToString())
                {
                    listItem.BackgroundColor = ThemeUtil.FindColorInResource("primary_blue_normal_project_hover").ToString();
                }
                else if (listItem.BackgroundColor == ThemeUtil.FindColorInResource("primary_blue_infolder")
                                                              .ToString())
                {
                    listItem.BackgroundColor = ThemeUtil.FindColorInResource("primary_blue_infolder_hover").ToString();
                }
            }
            else if (listItem.Type == ListItemType.AddProject)
            {
                if (sender is Grid sp)
                {
                    if (sp.Background.ToString() == ThemeUtil.FindColorInResource("primary_blue_normal_project").ToString())
                    {
                        sp.Background = ThemeUtil.FindColorInResource("primary_blue_normal_project_hover");
                        if (sp.Children[0] is Grid grid11)
                        {
                            grid11.Background = ThemeUtil.FindColorInResource("primary_blue_normal_project_hover");
                        }
                        if (sp.Children[1] is Grid grid12)
                        {
                            grid12.Background = ThemeUtil.FindColorInResource("primary_blue_normal_project_hover");
                        }
                    }
                    else if (sp.Background.ToString() == ThemeUtil.FindColorInResource("primary_blue_infolder").ToString())
                    {
                        sp.Background = ThemeUtil.FindColorInResource("primary_blue_infolder_hover");
                        if (sp.Children[0] is Grid grid21)
                        {
                            grid21.Background = ThemeUtil.FindColorInResource("primary_blue_infolder_hover");
                        }
                        if (sp.Children[1] is Grid grid22)
                        {
                            grid22.Background = ThemeUtil.FindColorInResource("primary_blue_infolder_hover");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reverses MouseEnter: hover colours go back to their base colour, and other colours are
        /// left alone.
        /// </summary>
        private void LeftListItemGrid_MouseLeave(object sender, MouseEventArgs e)
        {
            var listItem = _projectListData.FirstOrDefault(p => p.id == (string) ((Grid) sender).Tag);
            if (listItem != null && listItem.Type != ListItemType.Line)
            {
                if (listItem.BackgroundColor == ThemeUtil.FindColorInResource("primary_blue_normal_project_hover")
                                                         .ToString())
                {
                    listItem.BackgroundColor = ThemeUtil.FindColorInResource("primary_blue_normal_project").ToString();
                }
                else if (listItem.BackgroundColor == ThemeUtil.FindColorInResource("primary_blue_infolder_hover")
                                                              .ToString())
                {
                    listItem.BackgroundColor = ThemeUtil.FindColorInResource("primary_blue_infolder").ToString();
                }
            }
            else if (listItem != null && listItem.Type == ListItemType.AddProject)
            {
                var grid = sender as Grid;
                var editGrid = grid?.Children[2] as Grid;
                if (editGrid != null)
                {
                    if (editGrid.Visibility != Visibility.Visible)
                    {
                        if (grid.Background.ToString() == ThemeUtil.FindColorInResource("primary_blue_normal_project_hover").ToString())
                        {
                            grid.Background = ThemeUtil.FindColorInResource("primary_blue_normal_project");
                            ((Grid)grid.Children[0]).Background = ThemeUtil.FindColorInResource("primary_blue_normal_project");
                            ((Grid)grid.Children[1]).Background = ThemeUtil.FindColorInResource("primary_blue_normal_project");
                        }
                        else if (grid.Background.ToString() == ThemeUtil.FindColorInResource("primary_blue_infolder_hover").ToString())
                        {
                            grid.Background = ThemeUtil.FindColorInResource("primary_blue_infolder");
                            ((Grid)grid.Children[0]).Background = ThemeUtil.FindColorInResource("primary_blue_infolder");
                            ((Grid)grid.Children[1]).Background = ThemeUtil.FindColorInResource("primary_blue_infolder");
                        }
                    }
                }
            }
        }

        private async void SwitchToProjectClick(object sender, RoutedEventArgs e)
        {
            await SwitchTab(TabType.Project);
        }

        private async void SwitchToTagClick(object sender, RoutedEventArgs e)
        {
            await SwitchTab(TabType.Tag);
        }

        private async void SwitchToFilterClick(object sender, RoutedEventArgs e)
        {
            await SwitchTab(TabType.Filter);
        }

        /// <summary>
        /// Does nothing when the tab is already showing. Otherwise it records the tab, restyles the
        /// switch button, lets the provider swap the rows for that tab, and re-highlights the
        /// selection if its row is now present.
        /// </summary>
        private async Task SwitchTab(TabType type)
        {
            if (_tabType != type)
            {
                _tabType = type;
                SetTabSelected(type);
                await ProjectDataProvider.NotifyTabChanged(_projectListData, type);
                HighlightSelectedProject();
            }
        }

        #endregion

        #region Search

        /// <summary>
        /// Starting a search saves the current selection, removes its highlight and clears it, so
        /// no menu row appears selected while results are shown.
        /// </summary>
        public void OnSearch(object sender, string e)
        {
            LogLastSelectedProject();
            ClearLastSelectedProject();
            this._selectedProject = null;
        }

        /// <summary>
        /// Keeps a copy rather than the reference, so later changes to the live selection cannot
        /// alter what is restored.
        /// </summary>
        private void LogLastSelectedProject()
        {
            if (this._selectedProject != null)
            {
                this._saveSelectedProject = _selectedProject.Copy(_selectedProject);
            }
        }

        /// <summary>
        /// Restores the selection saved when the search began, highlights it and raises
        /// ProjectRestored. The saved copy is dropped, so a second call does nothing.
        /// </summary>
        public void RestoreOnSearchClose()
        {
            if (this._saveSelectedProject != null)
            {
                this._selectedProject = _saveSelectedProject.Copy(_saveSelectedProject);
                HighlightSelectedProject();
                ProjectRestored?.Invoke(this, this._selectedProject);
                _saveSelectedProject = null;
            }
        }

        /// <summary>
        /// Task edits change counts, so the rows are reloaded, but only in normal list mode.
        /// </summary>
        public async void OnTaskChanged(string taskId, string itemId, TaskModifyType type)
        {
            if (App.Mode == ListMode.Normal)
            {
                await LoadData();
            }
        }

        public async void OnTaskCopied(object sender, TaskModel e)
        {
            if (App.Mode == ListMode.Normal)
            {
                await LoadData();
            }
        }

        #endregion

        /// <summary>
        /// Records where the press happened, in main-window Y, so a move of more than 5 pixels from
        /// here can be treated as a drag.
        /// </summary>
        private void ProjectMenuMouseDown(object sender, MouseButtonEventArgs e)
        {
            _dragStartY = (int)e.GetPosition(System.Windows.Application.Current.MainWindow).Y;
        }

        /// <summary>
        /// Runs only while the left button is held. Each move may start a drag, and once one is
        /// running, may shift the dragged row.
        /// </summary>
        private async void ProjectMenuMouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                TryStartDrag(e);
                TryMoveItem(e);
            }
        }

        /// <summary>
        /// Starts the drag once the pointer has moved more than 5 pixels vertically from the press;
        /// for example a press at 200 and a move to 206 gives offset 6. OnDragStart is called on
        /// every later move as well, and its Tag check keeps the state from being set up again.
        /// </summary>
        private void TryStartDrag(MouseEventArgs e)
        {
            if (_dragStartY == -1)
            {
                return;
            }
            var offset = Math.Abs((int)e.GetPosition(System.Windows.Application.Current.MainWindow).Y - _dragStartY);
            if (offset > 5)
            {
                OnDragStart(e);
            }
        }

        /// <summary>
        /// Compares the pointer with the row above and below. Being 20 pixels or more past the edge
        /// of a neighbour swaps the dragged row with it, if that neighbour is Droppable. Being
        /// within 20 pixels of a neighbour that can form or take a group marks it as a group
        /// target. Anywhere else clears the target. Example: the row above ends at Y 300; a pointer
        /// at 285 gives -15, which marks a group target, while 275 gives -25, which swaps.
        /// </summary>
        private void TryMoveItem(MouseEventArgs e)
        {
            if (ProjectDragPopup.Tag != null)
            {
                var currentLocation = new Point(e.GetPosition(System.Windows.Application.Current.MainWindow).X, e.GetPosition(System.Windows.Application.Current.MainWindow).Y);
                var lastDistance = GetLastDistance(_currentIndex, currentLocation);
                var nextDistance = GetNextDistance(_currentIndex, currentLocation);

                //move a project to the last or last's last position
                if (lastDistance <= -20)
                {
                    // A swap resets any group marker, and the direction goes back to Idle, so a
                    // drop right after a swap is handled as a reorder.
                    ClearProjectGroupTarget();
                    var lastItemIndex = _currentIndex - 1;
                    if (_projectListData[lastItemIndex].Droppable)
                    {
                        _dropId = _projectListData[lastItemIndex].id;
                        // The membership check runs against the neighbour before the swap, while
                        // the neighbour is still at lastItemIndex.
                        CheckIfGroupChanged(lastItemIndex, false);
                        SwapItem(_currentIndex, lastItemIndex);
                        _currentIndex = lastItemIndex;
                    }
                    _direction = DragDirection.Idle;
                }
                else if (nextDistance <= -20)
                {
                    ClearProjectGroupTarget();
                    var nextItemIndex = _currentIndex + 1;
                    if (_projectListData[nextItemIndex].Droppable)
                    {
                        _dropId = _projectListData[nextItemIndex].id;
                        CheckIfGroupChanged(nextItemIndex, true);
                        SwapItem(_currentIndex, nextItemIndex);
                        _currentIndex = nextItemIndex;
                    }
                    _direction = DragDirection.Idle;
                }
                else if (0 >= lastDistance && lastDistance > -20)
                {
                    //down to up
                    var dragItem = _projectListData.First(p => p.id == _dragId);
                    // A project dragged to the lower part of the row above can form a group with
                    // it. DownUp records which side was used, for the drop.
                    if (CanDropCreateGroup(dragItem, _currentIndex - 1))
                    {
                        SetProjectGroupTarget(_currentIndex - 1);
                        _direction = DragDirection.DownUp;
                    }
                    else
                    {
                        _direction = DragDirection.Idle;
                    }
                }
                else if (0 >= nextDistance && nextDistance > -20)
                {
                    //up to down
                    var dragItem = _projectListData.First(p => p.id == _dragId);
                    if (CanDropCreateGroup(dragItem, _currentIndex + 1))
                    {
                        SetProjectGroupTarget(_currentIndex + 1);
                        _direction = DragDirection.UpDown;
                    }
                    else
                    {
                        _direction = DragDirection.Idle;
                    }
                }
                else
                {
                    ClearProjectGroupTarget();
                    _direction = DragDirection.Idle;
                }
            }
        }

        /// <summary>
        /// Only plain projects, not sub-projects or groups, can start a group, and only next to
        /// another plain project or a group header.
        /// </summary>
        private bool CanDropCreateGroup(ListItemViewModel item, int nextIndex)
        {
            if (item != null && item.Type == ListItemType.Project)
            {
                var nextItem = _projectListData[nextIndex];
                if (nextItem.Type == ListItemType.Project || nextItem.Type == ListItemType.ProjectGroup)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Updates the dragged project's group when a swap crosses a group boundary, and does
        /// nothing when the neighbour is a collapsed group. Moving down past a group-all row leaves
        /// the group ("NONE"); moving down past a group header joins that group. Moving up past a
        /// group-all row joins its group, past a sub-project joins that sub-project's group, and
        /// past a header leaves ("NONE"). A new sortOrder is stored and _projectGroupChanged is
        /// set.
        /// </summary>
        private async void CheckIfGroupChanged(int nextIndex, bool updown)
        {
            var nextItem = this._projectListData[nextIndex];
            if (nextItem.Type == ListItemType.ProjectGroup && !((ProjectGroupModel)nextItem.Entity).open)
            {
                return;
            }
            if (updown)
            {
                if (nextItem.Type == ListItemType.GroupAll || nextItem.Type == ListItemType.ProjectGroup)
                {
                    var project = await ProjectDao.QueryProjectListDbByIdAsync(this._dragId);
                    if (project != null)
                    {
                        project.groupId = nextItem.Type == ListItemType.GroupAll ? "NONE" : nextItem.id;
                        project.sync_status = Constants.SyncStatus.SYNC_UPDATE.ToString();
                        project.sortOrder = await DragManager.CalculateInsertProjectOrGroupSortOrder(true, this._dragId);
                        this._projectGroupChanged = true;
                        await ProjectDao.UpdateOrInsertProjectListDbAsync(project);
                    }
                }
            }
            else
            {
                if (nextItem.Type == ListItemType.GroupAll || nextItem.Type == ListItemType.ProjectGroup || nextItem.Type == ListItemType.SubProject)
                {
                    var project = await ProjectDao.QueryProjectListDbByIdAsync(this._dragId);
                    if (project != null)
                    {
                        var moveTargetId = "NONE";
                        if (nextItem.Type == ListItemType.GroupAll)
                        {
                            moveTargetId = ((ProjectGroupModel)nextItem.Entity).id;
                        }
                        else if (nextItem.Type == ListItemType.SubProject)
                        {
                            moveTargetId = ((ProjectModel)nextItem.Entity).groupId;
                        }
                        project.groupId = moveTargetId;
                        project.sync_status = Constants.SyncStatus.SYNC_UPDATE.ToString();
                        project.sortOrder = await DragManager.CalculateInsertProjectOrGroupSortOrder(false, this._dragId);
                        this._projectGroupChanged = true;
                        await ProjectDao.UpdateOrInsertProjectListDbAsync(project);
                    }
                }
            }
            //change project groupid                            
        }

        /// <summary>
        /// Hides the current group marker but keeps the index, so SetProjectGroupTarget can compare
        /// against it later.
        /// </summary>
        private void ClearProjectGroupTarget()
        {
            if (this._currentNewProjectGroupIndex != -1)
            {
                this._projectListData[this._currentNewProjectGroupIndex].DropSelected = Visibility.Collapsed.ToString();
            }
        }

        /// <summary>
        /// Moves the group marker to groupIndex. The first call only records the index; later calls
        /// with a different index hide the old row's marker and show the new one.
        /// </summary>
        private void SetProjectGroupTarget(int groupIndex)
        {
            if (this._currentNewProjectGroupIndex == -1)
            {
                this._currentNewProjectGroupIndex = groupIndex;
            }
            if (groupIndex != this._currentNewProjectGroupIndex)
            {
                this._projectListData[this._currentNewProjectGroupIndex].DropSelected = Visibility.Collapsed.ToString();
                this._projectListData[groupIndex].DropSelected = Visibility.Visible.ToString();
                this._currentNewProjectGroupIndex = groupIndex;
            }
        }

        /// <summary>
        /// Signed distance from the bottom of the row above to the pointer. Negative means the
        /// pointer is above that edge.
        /// </summary>
        private double GetLastDistance(int currentIndex, Point currentLocation)
        {
            var itemRect = GetItemRectByIndex(currentIndex - 1);
            var lastY = itemRect.BottomLeft.Y;
            return currentLocation.Y - lastY;
        }

        /// <summary>
        /// Signed distance from the pointer to the top of the row below. Negative means the pointer
        /// is past that edge.
        /// </summary>
        private double GetNextDistance(int currentIndex, Point currentLocation)
        {
            var itemRect = GetItemRectByIndex(currentIndex + 1);
            var nextY = itemRect.TopLeft.Y;
            return nextY - currentLocation.Y;
        }

        /// <summary>
        /// Stores the dragged item's new position. The id is tried as a project, then as a group,
        /// then as a filter, and the first match gets a sortOrder computed relative to toId. The
        /// flag passed is true when the drag ended lower than it started; for example from index 3
        /// to 6 gives true. A filter's syncStatus is set to 1 only if it was not 0.
        /// </summary>
        private async Task SaveSortOrderAfterDrop(string fromId, string toId)
        {
            var project = await ProjectDao.QueryProjectListDbByIdAsync(fromId);
            if (project != null)
            {
                project.sortOrder = await DragManager.CalculateInsertProjectOrGroupSortOrder((this._dragStartIndex < this._currentIndex), toId);
                project.sync_status = Constants.SyncStatus.SYNC_UPDATE.ToString();
                await ProjectDao.UpdateOrInsertProjectListDbAsync(project);
            }
            else
            {
                var projectGroup = await ProjectGroupDao.GetProjectGroupListDBByidAsync(fromId);
                if (projectGroup != null)
                {
                    projectGroup.sortOrder = await DragManager.CalculateInsertProjectOrGroupSortOrder((this._dragStartIndex < this._currentIndex), toId);
                    projectGroup.sync_status = Constants.SyncStatus.SYNC_UPDATE.ToString();
                    await ProjectGroupDao.UpdateOrInsertProjectGroupByIdListDbAsync(projectGroup, false);
                }
                else
                {
                    var filter = await FilterDao.GetFilterById(fromId);
                    if (filter != null)
                    {
                        filter.sortOrder = await DragManager.CalculateInsertFilterSortOrder((this._dragStartIndex < this._currentIndex), toId);
                        if (filter.syncStatus != 0)
                        {
                            filter.syncStatus = 1;
                        }
                        await FilterDao.UpdateFilter(filter);
                    }
                }
            }
        }

        /// <summary>
        /// Starts a drag on the row under the pointer, unless that row is not Draggable. The popup
        /// opens about 24 pixels above the pointer and DragStart fires. The first time through,
        /// while Tag is still null, the start index and ids are recorded, the row is marked as
        /// dragged, and an open group has its children removed so they don't get in the way of the
        /// group's own swaps.
        /// </summary>
        private void OnDragStart(MouseEventArgs e)
        {
            var index = GetDropProjectIndex(new Point(e.GetPosition(System.Windows.Application.Current.MainWindow).X, e.GetPosition(System.Windows.Application.Current.MainWindow).Y));
            var project = this._projectListData[index];
            if (project != null && !project.Draggable)
            {
                return;
            }
            this.ProjectDragPopup.IsOpen = true;
            this.ProjectDragPopup.VerticalOffset = e.GetPosition(this.menuListView).Y - 24;
            this.ProjectDragPopup.HorizontalOffset = 10;
            DragStart?.Invoke(this, null);
            if (this.ProjectDragPopup.Tag == null)
            {
                this._currentIndex = index;
                this._dragStartIndex = this._currentIndex;
                var model = this._projectListData[this._currentIndex];
                if (model != null)
                {
                    // A row whose add-project edit box is showing is not captured as the drag
                    // item.
                    if (model.ShowAddProjectEditBox == Visibility.Visible.ToString())
                    {
                        return;
                    }
                    model.DragSelected = Visibility.Visible.ToString();
                    this.ProjectDragPopup.DataContext = model;
                    this.ProjectDragPopup.Tag = model;
                    _dragId = model.id;
                    _dropId = model.id;
                    if (model.Type == ListItemType.ProjectGroup && ((ProjectGroupModel)model.Entity).open)
                    {
                        _projectGroupChanged = true;
                        RemoveSubprojectsWhenDrag(model.id);
                    }
                }
            }
        }

        /// <summary>
        /// Removes an open group's child rows from the list while the group is dragged. From the
        /// row after the header, it counts the next rows that are sub-projects of the group or its
        /// group-all row, then removes that many at the same index, since each removal shifts the
        /// next one up. Example: header at 4 with children at 5, 6 and 7 gives index 5 and count 3,
        /// so RemoveAt(5) runs three times.
        /// </summary>
        private void RemoveSubprojectsWhenDrag(string groupId)
        {
            //if the index == -1, means the group is not exist,no need to remove subprojects
            var index = -1;
            for (var i = 0; i < _projectListData.Count; i++)
            {
                var model = _projectListData[i];
                if (model.Type == ListItemType.ProjectGroup && model.id == groupId)
                {
                    index = i + 1;
                    break;
                }
            }
            if (index > 0)
            {
                var count = 0;
                for (var i = index; i < _projectListData.Count; i++)
                {
                    if (IsSiblingOrGroupAll(_projectListData[i], groupId))
                    {
                        count++;
                    }
                    else
                    {
                        break;
                    }
                }
                if (count > 0)
                {
                    for (var i = 0; i < count; i++)
                    {
                        //sublist move up,so position is not changed
                        _projectListData.RemoveAt(index);
                    }
                }
            }
        }

        /// <summary>
        /// True for a sub-project whose model belongs to groupId, or for the group-all row of that
        /// group. Any other row ends the run of children.
        /// </summary>
        private static bool IsSiblingOrGroupAll(ListItemViewModel item, string groupId)
        {
            if (item.Type == ListItemType.SubProject && ((ProjectModel)item.Entity).groupId == groupId)
            {
                return true;
            }
            if (item.Type == ListItemType.GroupAll && ((ProjectGroupModel)item.Entity).id == groupId)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Swaps two rows by index assignment, which moves them in the bound list without
        /// rebuilding it.
        /// </summary>
        private void SwapItem(int @from, int to)
        {
            var temp = _projectListData[@from];
            _projectListData[@from] = _projectListData[to];
            _projectListData[to] = temp;
        }

        private void ProjectMenuMouseUp(object sender, MouseButtonEventArgs e)
        {
            OnDragDropped();
        }

        /// <summary>
        /// Ends a drag on mouse-up. The press marker is reset and DragDropped always fires. If a
        /// drag was active, the popup and markers are cleared. A non-Idle direction means the drop
        /// forms or joins a group. Otherwise, if the row was swapped past another, the new
        /// sortOrder is saved and the event matching whether group membership changed is raised.
        /// </summary>
        private async void OnDragDropped()
        {
            _dragStartY = -1;
            DragDropped?.Invoke(this, null);
            if (this.ProjectDragPopup.Tag != null)
            {
                ((ListItemViewModel)this.ProjectDragPopup.Tag).DragSelected = Visibility.Collapsed.ToString();
                ProjectDragPopup.IsOpen = false;
                ProjectDragPopup.Tag = null;
                ClearProjectGroupTarget();
                if (_direction != DragDirection.Idle)
                {
                    // UpDown targets the row below the dragged one, and DownUp checks the row at
                    // the dragged position itself. Example with UpDown and _currentIndex 5: row 6
                    // is checked, and if it is a project a new group is built around rows 5 and 6.
                    var targetIndex = _direction == DragDirection.DownUp ? _currentIndex : _currentIndex + 1;
                    var targetItem = _projectListData[targetIndex];
                    if (targetItem.Type == ListItemType.Project)
                    {
                        await CreateNewProjectGroupWhenDrop(targetIndex);
                    }
                    else if (targetItem.Type == ListItemType.ProjectGroup)
                    {
                        await MoveProjectToGroupWhenDrop(targetItem.id);
                        ProjectMoveIntoGroup?.Invoke(this, null);
                    }
                }
                else
                {
                    if (_dragId != _dropId)
                    {
                        await SaveSortOrderAfterDrop(_dragId, _dropId);
                        this._currentIndex = -1;
                        if (_projectGroupChanged)
                        {
                            _projectGroupChanged = false;
                            ProjectGroupDragged?.Invoke(this, null);
                        }
                        else
                        {
                            ProjectDragged?.Invoke(this, null);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only the group id and the sync flag change; the project keeps its sortOrder.
        /// </summary>
        private async Task MoveProjectToGroupWhenDrop(string groupId)
        {
            var project = await ProjectDao.QueryProjectListDbByIdAsync(this._dragId);
            if (project != null)
            {
                project.groupId = groupId;
                project.sync_status = Constants.SyncStatus.SYNC_UPDATE.ToString();
                await ProjectDao.UpdateOrInsertProjectListDbAsync(project);
            }
        }

        /// <summary>
        /// Creates the group record, then adds rows in this order because each step depends on the
        /// shift caused by the one before. The header goes in at targetIndex - 1, which moves the
        /// two projects to targetIndex and targetIndex + 1, where they are turned into
        /// sub-projects; the group-all row then goes in after them at targetIndex + 2. Example:
        /// target 6 puts the header at 5, the sub-projects at 6 and 7, and group-all at 8.
        /// </summary>
        private async Task CreateNewProjectGroupWhenDrop(int targetIndex)
        {
            var projectGroup = await CreateNewProjectGroup(targetIndex);
            if (projectGroup != null)
            {
                InsertProjectGroup(targetIndex, projectGroup);
                DowngradeProject(targetIndex, projectGroup);
                InsertGroupAll(targetIndex, projectGroup);
            }
        }

        /// <summary>
        /// Turns the two rows after the new header into sub-projects, then saves their new group id
        /// with an update sync flag. A row with no project record in the database keeps only the
        /// visual change.
        /// </summary>
        private async void DowngradeProject(int index, ProjectGroupModel projectGroup)
        {
            var adjacentProject = _projectListData[index];
            var next = _projectListData[index + 1];
            ListItemViewModel.ProjectToSubProject(adjacentProject);
            ListItemViewModel.ProjectToSubProject(next);

            var adjacentProjectModel = await ProjectDao.QueryProjectListDbByIdAsync(adjacentProject.id);
            var nextModel = await ProjectDao.QueryProjectListDbByIdAsync(next.id);
            if (adjacentProjectModel != null)
            {
                adjacentProjectModel.groupId = projectGroup.id;
                adjacentProjectModel.sync_status = Constants.SyncStatus.SYNC_UPDATE.ToString();
                await ProjectDao.UpdateOrInsertProjectListDbAsync(adjacentProjectModel);
            }
            if (nextModel != null)
            {
                nextModel.groupId = projectGroup.id;
                nextModel.sync_status = Constants.SyncStatus.SYNC_UPDATE.ToString();
                await ProjectDao.UpdateOrInsertProjectListDbAsync(nextModel);
            }
        }

        /// <summary>
        /// The group-all row's count is the sum of the two projects' counts; for example 3 and 4
        /// give 7.
        /// </summary>
        private void InsertGroupAll(int index, ProjectGroupModel projectGroup)
        {
            var first = _projectListData[index];
            var second = _projectListData[index + 1];
            var num = first.Num + second.Num;
            var groupAll = ListItemViewModel.BuildGroupAllProject(projectGroup);
            groupAll.Num = num;
            _projectListData.Insert(index + 2, groupAll);
        }

        /// <summary>
        /// Inserts the header one row above index, marks it as dragged, and remembers it in
        /// NewFolderTextBox.Tag for renaming. The name popup is positioned 48 pixels above the row
        /// now at index, with its text selected and focused.
        /// </summary>
        private void InsertProjectGroup(int index, ProjectGroupModel projectGroup)
        {
            var groupItem = ListItemViewModel.BuildProjectGroup(projectGroup);
            groupItem.DragSelected = Visibility.Visible.ToString();
            _projectListData.Insert(index - 1, groupItem);
            NewFolderTextBox.Tag = groupItem;
            var temp = Utils.GetListViewItem(this.menuListView, index);
            var point = temp.TranslatePoint(new Point(0, 0), System.Windows.Application.Current.MainWindow);

            NewProjectGroupDropPopup.VerticalOffset = point.Y - 48;
            NewProjectGroupDropPopup.IsOpen = true;
            NewFolderTextBox.SelectAll();
            NewFolderTextBox.Focus();
        }

        /// <summary>
        /// Builds and saves a new, open group placed by sortOrder relative to the row at index,
        /// named with the default folder text and owned by the logged-in user id. An index of -1
        /// gives null and nothing is created.
        /// </summary>
        private async Task<ProjectGroupModel> CreateNewProjectGroup(int index)
        {
            if (index == -1)
            {
                return null;
            }
            var sortOrder = await DragManager.CalculateInsertProjectOrGroupSortOrder(false, _projectListData[index].id);
            var projectGroup = new ProjectGroupModel
                               {
                                   id = Utils.GetGuid(),
                                   name = Utils.GetString("NewFolder"),
                                   open = true,
                                   sync_status = Constants.SyncStatus.SYNC_NEW.ToString(),
                                   userId = int.Parse(Properties.Settings.Default.LoginUserId),
                                   sortOrder = sortOrder,
                                   sortType = Constants.SortType.project.ToString()
                               };
            await ProjectGroupDao.UpdateOrInsertProjectGroupByIdListDbAsync(projectGroup, false);
            return projectGroup;
        }

        private void NewFolderTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            NewFolderNameEdited();
        }

        /// <summary>
        /// Commits the name typed for a new folder. An empty box falls back to the default name.
        /// The stored record is renamed only when the name differs. A group still marked SYNC_NEW
        /// keeps that state, and any other is set to SYNC_UPDATE. The box is then reset, and
        /// ProjectGroupDragCreated reports the group id.
        /// </summary>
        private async void NewFolderNameEdited()
        {
            NewProjectGroupDropPopup.IsOpen = false;
            if (NewFolderTextBox.Tag != null)
            {
                var temp = (ListItemViewModel)NewFolderTextBox.Tag;
                var newProjectName = !string.IsNullOrEmpty(NewFolderTextBox.Text) ? NewFolderTextBox.Text : Utils.GetString("NewFolder");
                temp.DragSelected = Visibility.Collapsed.ToString();
                temp.DisplayName = newProjectName;
                var temModel = await ProjectGroupDao.GetProjectGroupListDBByidAsync(temp.id);
                if (temModel != null)
                {
                    if (temModel.name != NewFolderTextBox.Text)
                    {
                        temModel.name = newProjectName;
                        if (temModel.sync_status != Constants.SyncStatus.SYNC_NEW.ToString())
                        {
                            temModel.sync_status = Constants.SyncStatus.SYNC_UPDATE.ToString();
                        }
                        await ProjectGroupDao.UpdateProjectGroup(temModel);
                    }
                    NewFolderTextBox.Tag = null;
                    NewFolderTextBox.Text = Utils.GetString("NewFolder");
                    ProjectGroupDragCreated?.Invoke(this, temModel.id);
                }
            }
        }

        private void NewFolderTextBox_KeyUp(object sender, KeyEventArgs e)
        {
            // Tab or Return ends editing. Focus is cleared and the name committed.
            if (e.Key == Key.Tab || e.Key == Key.Return)
            {
                Keyboard.ClearFocus();
                NewFolderNameEdited();
            }
        }

        #region task drag

        /// <summary>
        /// Called by the host while a task is dragged over the window, so the row under the pointer
        /// can be marked as a drop target.
        /// </summary>
        public void OnTaskDragging(object sender, DragMouseEvent position)
        {
            SetTaskDragTarget(position);
        }

        /// <summary>
        /// Called by the host when the task is released. The marked row, if any, then takes the
        /// task.
        /// </summary>
        public void OnTaskDropped(object sender, string taskId)
        {
            OnDragTaskDropped(taskId);
        }

        #endregion

        public async void OnUpdateClick(object sender, RoutedEventArgs e)
        {
            await Utils.DownloadNewVersion(); 
        }

        #region Enum and Model

        /// <summary>
        /// Direction of a pending group drop. UpDown means the pointer is near the row below,
        /// DownUp near the row above, and Idle means a drop just reorders.
        /// </summary>
        private enum DragDirection
        {
            UpDown,
            DownUp,
            Idle
        }

        #endregion
    }
}
