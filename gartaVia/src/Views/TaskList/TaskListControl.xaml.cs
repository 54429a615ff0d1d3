using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using EventBus;
using gartaVia.Dal;
using gartaVia.Event;
using gartaVia.Models;
using gartaVia.Properties;
using gartaVia.Resource;
using gartaVia.Util;
using gartaVia.Util.Provider;
using gartaVia.Util.Sync;
using gartaVia.ViewModels;
using static gartaVia.Resource.Constants;

namespace gartaVia.Views.TaskList
{
    /// <summary>
    /// The rows of the selected list: its headings (which open and close), its tasks, the dated
    /// checklist items of the day lists, and a "load more" row while completed tasks remain. The
    /// rows tell it what the user does (ITaskList); it saves and tells the page.
    /// </summary>
    public partial class TaskListControl : UserControl, ITaskList, IBatchEditable, CompletedListSyncService.Callback
    {
        /// <summary>
        /// The row that stands for the completed tasks not loaded yet.
        /// </summary>
        private sealed class LoadMoreRow
        {
        }

        private readonly ObservableCollection<object> _rows = new ObservableCollection<object>();
        private readonly ProjectTaskDataProvider _provider = new ProjectTaskDataProvider();
        private readonly CompletedListSyncService _completedLoader = new CompletedListSyncService();
        private readonly Dictionary<string, string> _editedTitles = new Dictionary<string, string>();
        private readonly LoadMoreRow _loadMore = new LoadMoreRow();
        private ProjectIdentity _project;
        private SortProjectData _data;
        private int _loadCount;
        private int _caretIndex;
        private string _anchorId;
        private DisplayItemModel _dragging;
        private Point _dragStart;

        public TaskListControl()
        {
            InitializeComponent();
            TaskListView.ItemsSource = _rows;
            TaskListView.ItemTemplateSelector = new RowTemplateSelector(this);
            _completedLoader.SetCallback(this);
        }

        public event TaskListPage.TaskSelectDelegate ItemSelect;
        public event TaskTitleChangeDelegate TaskTitleChanged;
        public event CheckItemTitleChangeDelegate CheckItemTitleChanged;
        public event EventHandler<string> TaskDelete;
        public event EventHandler<string> TaskChanged;
        public event EventHandler<string> TaskTitleSaved;
        public event EventHandler<int> TasksLoaded;
        public event EventHandler<List<string>> BatchSelect;
        public event EventHandler<List<string>> BatchChanged;
        public event EventHandler<List<string>> BatchDeleted;
        public new event EventHandler<DragMouseEvent> DragOver;
        public event EventHandler<string> DragDropped;

        /// <summary>
        /// The task the next load selects and shows.
        /// </summary>
        public string SelectedId { get; set; }

        public int ItemCount => _rows.OfType<DisplayItemModel>().Count();

        private IEnumerable<DisplayItemModel> Items => _rows.OfType<DisplayItemModel>();

        private DisplayItemModel Find(string id) => Items.FirstOrDefault(m => m.Id == id);

        /// <summary>
        /// Shows the tasks of <paramref name="project"/>. Without <paramref name="foreceRefresh"/> the
        /// rows already shown are kept and brought up to date; with it they are made anew.
        /// <paramref name="selectId"/> (or SelectedId) is selected afterwards; <paramref name="loadMore"/>
        /// loads the first page of completed tasks of a list that has not had it;
        /// <paramref name="scrollToTop"/> scrolls to the top when the list changed;
        /// <paramref name="keepSelection"/> keeps the chosen rows chosen.
        /// </summary>
        public async void Load(ProjectIdentity project, bool foreceRefresh = false, string selectId = "", bool loadMore = true,
            bool scrollToTop = true, bool keepSelection = false)
        {
            await LoadRows(project, foreceRefresh, selectId, loadMore, scrollToTop, keepSelection);
        }

        private async Task LoadRows(ProjectIdentity project, bool foreceRefresh, string selectId, bool loadMore, bool scrollToTop, bool keepSelection)
        {
            if (project == null) return;
            var count = ++_loadCount;
            var listChanged = _project == null || _project.Id != project.Id || _project.FilterId != project.FilterId || _project.GroupId != project.GroupId;
            var chosen = keepSelection ? TaskListView.SelectedItems.OfType<DisplayItemModel>().Select(m => m.Id).ToList() : new List<string>();
            var data = await _provider.GetProjectDataWithCompleted(project);
            if (count != _loadCount) return;
            _project = project;
            _data = data;
            if (data == null)
            {
                _rows.Clear();
                TasksLoaded?.Invoke(this, 0);
                return;
            }
            await data.Sort(project.SortType);
            var rows = await BuildRows(data);
            if (count != _loadCount) return;
            if (foreceRefresh) _rows.Clear();
            TaskListDiffer.Sync(_rows, rows, RowKey);
            if (listChanged && scrollToTop && _rows.Count > 0) TaskListView.ScrollIntoView(_rows[0]);
            foreach (var id in chosen)
            {
                var model = Find(id);
                if (model != null && !TaskListView.SelectedItems.Contains(model)) TaskListView.SelectedItems.Add(model);
            }
            var select = string.IsNullOrEmpty(selectId) ? SelectedId : selectId;
            SelectedId = null;
            if (!string.IsNullOrEmpty(select)) SetItemSelected(select);
            TasksLoaded?.Invoke(this, ItemCount);
            if (loadMore && _completedLoader.NeedPullCompletedTasks(project) && data.CompletedLimit != int.MaxValue)
            {
                _completedLoader.TryLoadCompletedTasks(project);
            }
        }

        /// <summary>
        /// A page of completed tasks is loaded: the list shows it.
        /// </summary>
        public void OnLoaded(ProjectIdentity projectId, bool drainOff)
        {
            if (_project != null && projectId.LoadMoreIdentity == _project.LoadMoreIdentity)
            {
                Load(_project, false, "", false, false, true);
            }
        }

        private static string RowKey(object row)
        {
            switch (row)
            {
                case Section section: return "s|" + section.Name + "|" + section.Count + "|" + section.Ordinal;
                case DisplayItemModel model: return (model.Type == DisplayType.Subtask ? "i|" : "t|") + model.Id;
                default: return "more";
            }
        }

        private async Task<List<object>> BuildRows(SortProjectData data)
        {
            var rows = new List<object>();
            var canEdit = !data.IsProjectClosed;
            var items = await SubtaskRows(data);
            for (var index = 0; index < data.Groups.Count; index++)
            {
                var group = data.Groups[index];
                var section = data.Sections[index];
                if (section.Name != Section.Empty) rows.Add(section);
                if (data.ClosedSections.Contains(section.Name)) continue;
                foreach (var task in group.Tasks)
                {
                    var project = data.Projects.FirstOrDefault(p => p.id == task.projectId);
                    var model = Find(task.id);
                    if (model == null)
                    {
                        model = DisplayItemModel.Build(task, section, project?.name, canEdit);
                    }
                    else
                    {
                        model.SetTask(task);
                        model.Section = section;
                        model.ProjectName = project?.name;
                    }
                    rows.Add(model);
                }
                if (!group.Completed)
                {
                    foreach (var item in items.Where(i => i.Ordinal == group.Ordinal || data.SortType != SortType.dueDate && group == data.Groups[0]))
                    {
                        item.Model.Section = section;
                        rows.Add(item.Model);
                    }
                }
                if (group.Completed && !data.DrainOff) rows.Add(_loadMore);
            }
            return rows;
        }

        /// <summary>
        /// The open checklist items with a date that the day lists (today, tomorrow, the next seven
        /// days) show among their tasks, while the settings show subtasks; with the date heading
        /// each falls under.
        /// </summary>
        private async Task<List<(int Ordinal, DisplayItemModel Model)>> SubtaskRows(SortProjectData data)
        {
            var result = new List<(int, DisplayItemModel)>();
            var id = data.ProjectIdentity.Id;
            if (!Settings.Default.ShowSubtasks || !(SpecialListUtils.IsTodayProject(id) || SpecialListUtils.IsTomorrowProject(id) || SpecialListUtils.IsWeekProject(id)))
            {
                return result;
            }
            var now = DateTime.Now;
            foreach (var (item, task) in await _provider.GetDatedItems())
            {
                var ordinal = TaskSorter.DueDateOrdinal(item.startDate, now);
                var shown = SpecialListUtils.IsTodayProject(id) ? ordinal == TaskSorter.Today || ordinal == TaskSorter.Outdated
                    : SpecialListUtils.IsTomorrowProject(id) ? ordinal == TaskSorter.Tomorrow
                    : ordinal >= TaskSorter.Week;
                if (!shown) continue;
                var model = Items.FirstOrDefault(m => m.Type == DisplayType.Subtask && m.Id == item.id)
                            ?? DisplayItemModel.Build(item, task, null, true);
                model.Title = item.title;
                model.StartDate = item.startDate;
                result.Add((ordinal, model));
            }
            return result;
        }

        /// <summary>
        /// A click on a heading closes it (its tasks are hidden) or opens it again; the list keeps
        /// it so.
        /// </summary>
        private async void OnSectionClick(object sender, MouseButtonEventArgs e)
        {
            if (!((sender as FrameworkElement)?.DataContext is Section section) || _data == null) return;
            if (_data.ClosedSections.Contains(section.Name)) await SectionStatusDao.OpenProjectSection(_project.GroupOpenStatusId, section.Name);
            else await SectionStatusDao.CloseProjectSection(_project.GroupOpenStatusId, section.Name);
            Load(_project, false, "", false, false, true);
        }

        private void OnLoadMoreClick(object sender, MouseButtonEventArgs e)
        {
            if (_project != null) _completedLoader.TryLoadCompletedTasks(_project);
        }

        #region the page's calls

        public void SetItemSelected(string taskId)
        {
            var model = Find(taskId);
            if (model == null) return;
            TaskListView.SelectedItem = model;
            TaskListView.ScrollIntoView(model);
        }

        public void SyncItemTitle(string taskId, string itemId, string title)
        {
            var model = string.IsNullOrEmpty(itemId) ? Find(taskId) : Items.FirstOrDefault(m => m.Type == DisplayType.Subtask && m.Id == itemId);
            if (model != null) model.Title = title;
        }

        public void SyncItemContent(string taskId, string content)
        {
            var model = Find(taskId);
            if (model != null) model.Content = content;
        }

        /// <summary>
        /// A task changed elsewhere in a way its row shows (not its place).
        /// </summary>
        public void NotifyTaskChanged(TaskModel task)
        {
            Find(task.id)?.SetTask(task);
        }

        /// <summary>
        /// Takes the tasks a sync brought into the list shown.
        /// </summary>
        public void MergeTasks()
        {
            if (_project != null) Load(_project, false, "", false, false, true);
        }

        #endregion

        #region the rows' calls

        /// <summary>
        /// A row's task changed: the list shows it anew and tells the page.
        /// </summary>
        public void ReloadOnTaskChanged(string taskId)
        {
            if (_project != null) Load(_project, false, "", false, false, true);
            TaskChanged?.Invoke(this, taskId);
            NotifyMenu();
        }

        /// <summary>
        /// Tells the lists menu that task counts changed.
        /// </summary>
        private static void NotifyMenu()
        {
            SimpleEventBus.GetDefaultEventBus().Post(new UpdateMenuEvent { SelectProject = false }, TimeSpan.Zero);
        }

        /// <summary>
        /// The chosen tasks were changed (or deleted) together.
        /// </summary>
        public void NotifyBatch(List<string> taskIds, bool deleted)
        {
            if (deleted) BatchDeleted?.Invoke(this, taskIds);
            else BatchChanged?.Invoke(this, taskIds);
            NotifyMenu();
            if (_project != null) Load(_project, false, "", false, false, !deleted);
        }

        public List<string> GetSelectedTaskIds()
        {
            return TaskListView.SelectedItems.OfType<DisplayItemModel>().Where(m => m.Type == DisplayType.Task).Select(m => m.TaskId).ToList();
        }

        public void SelectTask(string id, TaskSelectType type)
        {
            var model = Find(id);
            // A click with Ctrl or Shift chooses rows together; the list view has chosen them already.
            if (model == null || (Keyboard.Modifiers & (ModifierKeys.Control | ModifierKeys.Shift)) != 0) return;
            _anchorId = model.Id;
            if (!(TaskListView.SelectedItems.Count == 1 && TaskListView.SelectedItem == model)) TaskListView.SelectedItem = model;
            ItemSelect?.Invoke(model.TaskId, "", type);
        }

        public void SelectSubtask(IdExtra id, TaskSelectType type)
        {
            var model = Items.FirstOrDefault(m => m.Type == DisplayType.Subtask && m.Id == id.Id);
            if (model != null) TaskListView.SelectedItem = model;
            ItemSelect?.Invoke(id.Extra, id.Id, type);
        }

        public void SelectEvent(string id)
        {
            var model = Find(id);
            if (model != null) TaskListView.SelectedItem = model;
        }

        public void SetTaskSelected(string taskId, bool selected)
        {
            var model = Find(taskId);
            if (model == null) return;
            if (selected && !TaskListView.SelectedItems.Contains(model)) TaskListView.SelectedItems.Add(model);
            if (!selected) TaskListView.SelectedItems.Remove(model);
        }

        public void BatchShiftSelected(string taskId)
        {
            var rows = Items.ToList();
            var from = rows.FindIndex(m => m.Id == (_anchorId ?? taskId));
            var to = rows.FindIndex(m => m.Id == taskId);
            if (from < 0 || to < 0) return;
            TaskListView.SelectedItems.Clear();
            for (var i = Math.Min(from, to); i <= Math.Max(from, to); i++) TaskListView.SelectedItems.Add(rows[i]);
        }

        public void BatchCtrlSelected(string taskId)
        {
            var model = Find(taskId);
            if (model == null) return;
            if (TaskListView.SelectedItems.Contains(model)) TaskListView.SelectedItems.Remove(model);
            else TaskListView.SelectedItems.Add(model);
            _anchorId = taskId;
        }

        private void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var ids = GetSelectedTaskIds();
            if (ids.Count > 1) BatchSelect?.Invoke(this, ids);
        }

        public void SetFocused(bool focused)
        {
            if (!focused) SaveEditedTitles();
        }

        public void SetTitleCaretIndex(int caretIndex)
        {
            _caretIndex = caretIndex;
        }

        public void TitleChanged(string id, string text)
        {
            ((ITaskList)this).TaskTitleChanged(id, text);
        }

        void ITaskList.TaskTitleChanged(string id, string text)
        {
            _editedTitles[id] = text;
            TaskTitleChanged?.Invoke(id, text);
        }

        public void SubtaskTitleChanged(string taskId, string itemId, string text)
        {
            _editedTitles["i|" + itemId] = text;
            CheckItemTitleChanged?.Invoke(taskId, itemId, text);
        }

        /// <summary>
        /// Saves the titles edited in the rows, once the editing leaves them.
        /// </summary>
        private async void SaveEditedTitles()
        {
            var edited = _editedTitles.ToList();
            _editedTitles.Clear();
            foreach (var pair in edited)
            {
                if (pair.Key.StartsWith("i|"))
                {
                    var item = await TaskDetailItemDao.GetChecklistItemById(pair.Key.Substring(2));
                    if (item == null) continue;
                    item.title = pair.Value;
                    await TaskDetailItemDao.UpdateOrInsertTaskDetailItemModelListDBByIDAsync(item);
                    await SyncStatusDao.AddSyncStatus(item.TaskServerId, 0);
                    continue;
                }
                var task = await TaskDao.GetThinTaskById(pair.Key);
                if (task == null || task.title == pair.Value) continue;
                task.title = pair.Value;
                task.modifiedTime = DateTime.Now;
                await TaskDao.UpdateOrInsertTaskByIdListDbAsync(task);
                await SyncStatusDao.AddSyncStatus(task.id, 0);
                TaskTitleSaved?.Invoke(this, task.id);
            }
        }

        public void TrySetTitleReadonly(string id)
        {
            SetTitleReadonly(id);
        }

        public void TrySetAgendaTitleReadonly(string id)
        {
            SetTitleReadonly(id);
        }

        /// <summary>
        /// The title of a row that cannot be changed is read only.
        /// </summary>
        private void SetTitleReadonly(string id)
        {
            var model = Find(id);
            var box = model == null ? null : FindTitleBox(model);
            if (box != null) box.TextBox.IsReadOnly = !model.CanEdit || !model.Enable;
        }

        private TaskTitleBox FindTitleBox(DisplayItemModel model)
        {
            return TaskListView.ItemContainerGenerator.ContainerFromItem(model) is DependencyObject container
                ? Utils.GetDescendantByType(container as System.Windows.Media.Visual, typeof(TaskTitleBox), "TitleTextBox") as TaskTitleBox
                : null;
        }

        /// <summary>
        /// Moves the editing to the row above (-1) or below (1), at the same place in its title.
        /// </summary>
        public async void FocusNext(string id, int step)
        {
            var rows = Items.ToList();
            var index = rows.FindIndex(m => m.Id == id) + step;
            if (index < 0 || index >= rows.Count) return;
            TaskListView.ScrollIntoView(rows[index]);
            await Task.Delay(1);
            var box = FindTitleBox(rows[index]);
            if (box == null) return;
            box.Focus();
            box.TextBox.CaretIndex = Math.Min(_caretIndex, box.TextBox.Text.Length);
        }

        public void InsertNewTask(string id)
        {
            SplitTask(id, null, "");
        }

        /// <summary>
        /// Adds a task below the row <paramref name="id"/>, titled <paramref name="back"/>, when the
        /// list's task limit allows; the row keeps <paramref name="front"/> when given.
        /// </summary>
        public async void SplitTask(string id, string front, string back)
        {
            var current = await TaskDao.GetThinTaskById(id);
            if (current == null || _data == null || string.IsNullOrEmpty(_data.AddTaskHint)) return;
            if (await QuickAddView.CheckTaskLimit(current.projectId, this)) return;
            if (front != null && current.title != front)
            {
                _editedTitles.Remove(id);
                current.title = front;
                await TaskDao.UpdateOrInsertTaskByIdListDbAsync(current);
                await SyncStatusDao.AddSyncStatus(current.id, 0);
            }
            var next = Items.SkipWhile(m => m.Id != id).Skip(1).FirstOrDefault(m => m.Type == DisplayType.Task);
            var task = NewTask(back, current.projectId, next != null && next.SortOrder > current.sortOrder
                ? current.sortOrder + (next.SortOrder - current.sortOrder) / 2 : current.sortOrder + 65536);
            task.startDate = current.startDate;
            task.isAllDay = current.isAllDay;
            task.priority = current.priority;
            await SaveNewTask(task);
            await LoadRows(_project, false, task.id, false, false, false);
            await Task.Delay(1);
            FocusNext(id, 1);
        }

        /// <summary>
        /// Backspace at the start of a title: its text joins the title of the task above, and the
        /// row goes.
        /// </summary>
        public async void MergeIntoPrevious(string id, string text)
        {
            var rows = Items.Where(m => m.Type == DisplayType.Task).ToList();
            var index = rows.FindIndex(m => m.Id == id);
            if (index <= 0) return;
            var previous = await TaskDao.GetThinTaskById(rows[index - 1].Id);
            if (previous == null) return;
            previous.title = (previous.title ?? "") + text;
            await TaskDao.UpdateOrInsertTaskByIdListDbAsync(previous);
            await SyncStatusDao.AddSyncStatus(previous.id, 0);
            DeleteTask(id, TaskDeleteType.RemoveText);
        }

        /// <summary>
        /// The row's task (or checklist item) goes: it is deleted and the row above takes the
        /// editing.
        /// </summary>
        public async void DeleteTask(string id, TaskDeleteType type)
        {
            var model = Find(id);
            if (model == null) return;
            _editedTitles.Remove(id);
            if (model.Type == DisplayType.Subtask)
            {
                var item = await TaskDetailItemDao.GetChecklistItemById(model.Id);
                if (item != null) await TaskDetailItemDao.DeleteModelListDbAsync(item._Id);
                await SyncStatusDao.AddSyncStatus(model.TaskId, 0);
            }
            else
            {
                await TaskHelper.DeleteTask(model.TaskId);
            }
            FocusNext(id, -1);
            _rows.Remove(model);
            TaskDelete?.Invoke(this, model.TaskId);
            NotifyMenu();
        }

        /// <summary>
        /// Several lines pasted in a title: each line becomes a task below it, while the list's task
        /// limit allows.
        /// </summary>
        public async void MultipleTextPaste(string text)
        {
            if (_data == null || string.IsNullOrEmpty(_data.AddTaskHint) || _data.DefaultProjectModel == null) return;
            var lines = text.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries).Select(l => l.Trim()).Where(l => l.Length > 0).ToList();
            var sortOrder = await TaskDao.GetNewTaskSortOrderInProject(_data.DefaultProjectModel.id);
            string firstId = null;
            for (var i = 0; i < lines.Count; i++)
            {
                if (await QuickAddView.CheckTaskLimit(_data.DefaultProjectModel.id, this)) break;
                var task = NewTask(lines[i], _data.DefaultProjectModel.id, sortOrder - (lines.Count - i) * 65536L);
                task.startDate = _data.DefaultTaskDate;
                task.isAllDay = _data.DefaultTaskDate.HasValue ? true : (bool?)null;
                await SaveNewTask(task);
                firstId ??= task.id;
            }
            Load(_project, false, firstId, false, false);
        }

        private static TaskModel NewTask(string title, string projectId, long sortOrder)
        {
            return new TaskModel
            {
                id = Utils.GetGuid(),
                projectId = projectId,
                title = title ?? "",
                kind = "TEXT",
                sortOrder = sortOrder,
                modifiedTime = DateTime.Now
            };
        }

        private async Task SaveNewTask(TaskModel task)
        {
            await TaskHelper.AddTask(task);
            TaskChanged?.Invoke(this, task.id);
            NotifyMenu();
        }

        #endregion

        #region drag

        public void StartDrag(DisplayItemModel model, MouseButtonEventArgs e)
        {
            if (model == null || model.Type != DisplayType.Task || !model.Enable) return;
            _dragging = model;
            _dragStart = e.GetPosition(TaskListView);
            DragText.Text = model.Title;
            TaskListView.CaptureMouse();
        }

        private void OnDragMouseMove(object sender, MouseEventArgs e)
        {
            if (_dragging == null) return;
            if (e.LeftButton != MouseButtonState.Pressed)
            {
                EndDrag();
                return;
            }
            var position = e.GetPosition(TaskListView);
            if (!DragPopup.IsOpen && (position - _dragStart).Length < 4) return;
            _dragging.Dragging = true;
            DragPopup.IsOpen = true;
            DragPopup.HorizontalOffset = position.X + 8;
            DragPopup.VerticalOffset = position.Y + 8;
            var window = Application.Current.MainWindow;
            if (window != null)
            {
                var onWindow = e.GetPosition(window);
                DragOver?.Invoke(this, new DragMouseEvent(onWindow.X, onWindow.Y));
            }
        }

        private async void OnDragMouseUp(object sender, MouseButtonEventArgs e)
        {
            var model = _dragging;
            if (model == null || !model.Dragging)
            {
                EndDrag();
                return;
            }
            var position = e.GetPosition(TaskListView);
            EndDrag();
            e.Handled = true;
            var inside = position.X >= 0 && position.Y >= 0 && position.X <= TaskListView.ActualWidth && position.Y <= TaskListView.ActualHeight;
            if (!inside)
            {
                DragDropped?.Invoke(this, model.TaskId);
                return;
            }
            var target = (TaskListView.InputHitTest(position) as DependencyObject) is DependencyObject hit
                ? ItemsControl.ContainerFromElement(TaskListView, hit) is ListViewItem item ? item.Content : null
                : null;
            if (target != null && target != model) await DropOn(model, target);
        }

        private void EndDrag()
        {
            if (_dragging != null) _dragging.Dragging = false;
            _dragging = null;
            DragPopup.IsOpen = false;
            if (TaskListView.IsMouseCaptured) TaskListView.ReleaseMouseCapture();
        }

        /// <summary>
        /// A task dropped on a row or heading of the list: in the custom order it takes the place
        /// above that row; under another heading it takes what the heading stands for (its date,
        /// priority, list or assignee), and under the completed heading it is completed.
        /// </summary>
        private async Task DropOn(DisplayItemModel model, object target)
        {
            var section = target is Section s ? s : (target as DisplayItemModel)?.Section;
            var task = await TaskDao.GetThinTaskById(model.TaskId);
            if (task == null || section == null || _data == null) return;
            if (section.Ordinal == -1 && section.Name == Section.Completed.Name)
            {
                if (task.status == 0) await TaskHelper.CompleteTask(task.id);
                ReloadOnTaskChanged(task.id);
                return;
            }
            switch (_data.SortType)
            {
                case SortType.sortOrder:
                    if (!(target is DisplayItemModel row) || row.Type != DisplayType.Task) return;
                    var rows = Items.Where(m => m.Type == DisplayType.Task).ToList();
                    var index = rows.IndexOf(row);
                    var above = index > 0 ? rows[index - 1] : null;
                    task.sortOrder = above == null || above == model ? row.SortOrder - 65536 : above.SortOrder + (row.SortOrder - above.SortOrder) / 2;
                    break;
                case SortType.priority:
                    task.priority = section.Ordinal;
                    break;
                case SortType.project:
                    if (string.IsNullOrEmpty(section.SectionId) || section.SectionId == task.projectId) return;
                    await SyncStatusDao.AddMoveProjectStatus(task.id, task.projectId);
                    task.projectId = section.SectionId;
                    break;
                case SortType.assignee:
                    task.assignee = section.SectionUserId;
                    break;
                case SortType.dueDate:
                    task.startDate = section.Ordinal == TaskSorter.NoDate ? (DateTime?)null : section.SectionDate;
                    task.isAllDay = true;
                    break;
                default:
                    return;
            }
            task.modifiedTime = DateTime.Now;
            await TaskDao.UpdateOrInsertTaskByIdListDbAsync(task);
            await SyncStatusDao.AddSyncStatus(task.id, 0);
            ReloadOnTaskChanged(task.id);
        }

        #endregion

        /// <summary>
        /// Chooses a row's look by what it is: a heading, a task, a checklist item or "load more".
        /// </summary>
        private sealed class RowTemplateSelector : DataTemplateSelector
        {
            private readonly TaskListControl _owner;

            public RowTemplateSelector(TaskListControl owner)
            {
                _owner = owner;
            }

            public override DataTemplate SelectTemplate(object item, DependencyObject container)
            {
                var key = item is Section ? "SectionTemplate"
                    : item is DisplayItemModel model ? model.Type == DisplayType.Subtask ? "SubtaskTemplate" : "TaskTemplate"
                    : "LoadMoreTemplate";
                return (DataTemplate)_owner.Resources[key];
            }
        }
    }
}
