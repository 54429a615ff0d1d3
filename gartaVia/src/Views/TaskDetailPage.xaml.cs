/*
 * Drives a WPF task detail pane that loads one task from the local DAOs, shows its title, text or
 * checklist content, date, priority, progress, assignee, attachments and comments, and writes each
 * edit back through TaskDao or TaskHelper before raising TaskChanged for the surrounding list.
 * OnNavigate is the entry point: it builds a fresh TaskDetailViewModel, stores it in the static
 * _task that nearly every handler and static helper reads, and then starts loaders that fill each
 * section. A second mode, entered through OnBatchSelect, swaps in a blank model, shows
 * BatchTaskGrid and routes date, priority, assignee, move, complete and delete actions to the
 * TaskHelper batch methods for _selectedTaskIds. Static WebClient callbacks find an attachment's
 * row in the static _attachmentProvider by the "attachmentId" request header and update its
 * progress and visibility flags. Page-level hiding is driven from outside through the event bus
 * and the public handlers near the end.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Media;
using System.IO;
using System.Text.RegularExpressions;
using CefSharp.Wpf;
using EventBus;
using gartaVia.Dal;
using gartaVia.Event;
using gartaVia.Models;
using gartaVia.Resource;
using gartaVia.Util;
using gartaVia.Util.Provider;
using gartaVia.Properties;
using gartaVia.Util.Extends;
using gartaVia.ViewModels;
using gartaVia.Views.CheckList;
using gartaVia.Views.Search;
using gartaVia.Views.Time;
using Application = System.Windows.Application;
using Cursors = System.Windows.Input.Cursors;
using DataFormats = System.Windows.DataFormats;
using DragDropEffects = System.Windows.DragDropEffects;
using DragEventArgs = System.Windows.DragEventArgs;
using IDataObject = System.Windows.IDataObject;
using Image = System.Windows.Controls.Image;
using ListViewItem = System.Windows.Controls.ListViewItem;
using MessageBox = System.Windows.MessageBox;
using MouseEventArgs = System.Windows.Input.MouseEventArgs;
using Orientation = System.Windows.Controls.Orientation;
using Panel = System.Windows.Controls.Panel;
using Point = System.Windows.Point;
using UserControl = System.Windows.Controls.UserControl;
using Visibility = System.Windows.Visibility;
namespace gartaVia.Views
{
    /// <summary>
    /// TaskDetailPage.xaml 的交互逻辑
    /// </summary>
    public partial class TaskDetailPage : Page
    {
        /// <summary>
        /// Signature shared by TaskTitleChanged and TaskContentChanged: the id of the task being
        /// edited and the full new text, raised on every keystroke rather than on save.
        /// </summary>
        public delegate void TextChangeDelegate(string taskId, string text);

        /// <summary>
        /// Raised with the task id after single-task edits are persisted, so listeners can refresh
        /// that one row.
        /// </summary>
        public event EventHandler<string> TaskChanged;
        public event TextChangeDelegate TaskTitleChanged;
        public event TextChangeDelegate TaskContentChanged;
        public event CheckItemTitleChangeDelegate CheckItemTitleChanged;
        public event EventHandler<string> TaskDeleted;
        /// <summary>
        /// Raised by NotifyBatchChanged with the ids that the batch action covered;
        /// TaskBatchDeleted is not raised here.
        /// </summary>
        public event EventHandler<List<string>> TaskBatchDeleted;
        public event EventHandler<List<string>> TaskBatchChanged;
        /// <summary>
        /// Raised after OnCopyClick creates a copy, carrying the new TaskModel.
        /// </summary>
        public event EventHandler<TaskModel> TaskCopied;

        private readonly SimpleEventBus _eventBus = SimpleEventBus.GetDefaultEventBus();

        /// <summary>
        /// Static, so it outlives any page instance; the static WebClient callbacks and the
        /// attachment click handlers all look up rows in its DisplayAttachmentList, and
        /// LoadAttachment replaces it whenever a task with attachments is opened.
        /// </summary>
        private static AttachmentProvider _attachmentProvider = new AttachmentProvider();
        /// <summary>
        /// Static view model of the task on screen, shared by every instance and by the static
        /// SaveTask, SyncTaskProgress and DownloadAttachment; OnNavigate replaces it and a "Logout"
        /// bus message sets it to null.
        /// </summary>
        private static TaskDetailViewModel _task = new TaskDetailViewModel();
        private bool _isDeleteData = false;
        private bool _isChanged = false;
        /// <summary>
        /// Set when the left button goes down on an attachment and consumed by the hover grid's
        /// button-up, so a release only opens a file if the press also started on the attachment.
        /// </summary>
        private bool _isMouseDownOnDetail = false;


        public TaskDetailPage()
        {
            InitializeComponent();
            // Registering this instance lets the [EventSubscriber] HandleEvent overloads below
            // receive ShowDetailBackEvent and string messages from the default bus.
            _eventBus.Register(this);
        }

        /// <summary>
        /// Display control for the current task's comments; rebuilt by TryInitCommentDisplayCtrl
        /// and read by SyncTaskCommentCount for the comment count.
        /// </summary>
        CommentDisplayControl _commentDisplayCtrl;
        AddCommentControl _addCommentCtrl;
        /// <summary>
        /// Set once TryInitAddCommentCtrl has run; CommentClick checks it with the null test to
        /// decide between building the control and just showing the grid again.
        /// </summary>
        bool _addControlInitialized;

        /// <summary>
        /// Completes a comment typed in the add box with a new id, the current task and project
        /// ids, the author's display name and avatar from the local user record, and the current
        /// time, then hands it to CommentManager. Falls back to username when the user record has
        /// no name. It reads the static _task, so it must run while the commented task is still the
        /// one shown.
        /// </summary>
        private static async Task<CommentModel> SaveNewAddComment(CommentModel comment)
        {
            comment.id = Utils.GetGuid();
            comment.taskSid = _task.TaskId;
            comment.projectSid = _task.ProjectId;
            comment.isMySelf = true;
            comment.status = 0;
            var user = await UserDao.QueryUserInfoModelListDBBynameAsync(Settings.Default.LoginUserName);
            comment.userName = user.name ?? user.username;
            comment.avatarUrl = user.picture;
            comment.createdTime = DateTime.Now;
            comment.status = 0;
            comment.deleted = 0;

            await CommentManager.Instance.AddComment(comment);
            return comment;
        }

        /// <summary>
        /// Called when another list is chosen in the sidebar; the copy menu item is hidden for the
        /// assigned-to-me and completed special lists, and the detail pane is closed because the
        /// task shown may not belong to the new list.
        /// </summary>
        public void ProjectSelected(object sender, ProjectIdentity selectedProject)
        {
            if (SpecialListUtils.IsAssignToMeProject(selectedProject.Id) || SpecialListUtils.IsCompleteProject(selectedProject.Id))
            {
                CopyItem.Visibility = Visibility.Collapsed;
            }
            else
            {
                CopyItem.Visibility = Visibility.Visible;
            }
            HideTaskDetailPage();
        }

        private void HideTaskDetailPage()
        {
            // Only collapses the grid; _task, the data context and the batch selection are left as
            // they are.
            TaskDetailGrid.Visibility = Visibility.Collapsed;
        }

        #region async binding

        [EventBus.EventSubscriber]
        public void HandleEvent(ShowDetailBackEvent showDetailBackEvent)
        {
            // The back arrow's visibility comes from whoever posts the event; the work is
            // marshalled to the UI thread because the bus may deliver on another thread.
            this.Dispatcher.RunOnUiThread(() => { TaskBackPathGrid.Visibility = showDetailBackEvent.backVisibility; });
        }

        /// <summary>
        /// Plain string messages from the bus: "Logout" drops the static task model before hiding
        /// the pane, while "HideDetail" and "Setting" only hide it. Any other string is ignored.
        /// </summary>
        [EventBus.EventSubscriber]
        public void HandleEvent(string str)
        {
            this.Dispatcher.RunOnUiThread(() =>
            {
                if (str == "Logout")
                {
                    _task = null;
                    OnClearTrash();
                }
                else if (str == "HideDetail" || str == "Setting")
                {
                    OnClearTrash();
                }
            });
        }


        /// <summary>
        /// Re-runs OnNavigate only when the id matches the task already shown, so reload requests
        /// for other tasks do nothing; the navigation is started without being awaited.
        /// </summary>
        public async Task Reload(string taskId)
        {
            if (taskId == _task.TaskId)
            {
                OnNavigate(taskId);
            }
        }

        /// <summary>
        /// Loads the task by id and rebuilds the whole pane. A missing task returns before anything
        /// changes, so the previous task stays shown. The optional itemId is passed to the
        /// checklist so it can scroll to that item once the items load.
        /// </summary>
        public async Task OnNavigate(string taskId, string itemId = "")
        {
            var taskModel = await TaskDao.GetThinTaskById(taskId);
            if (taskModel == null)
            {
                return;
            }
            // Shown before the async section loaders start, so sections fill in while the pane is
            // already visible.
            TaskDetailGrid.Visibility = Visibility.Visible;

            // Turns every lone LF into CRLF while leaving existing CRLF alone, e.g. "a\nb\r\nc"
            // becomes "a\r\nb\r\nc"; a null content becomes an empty string first.
            taskModel.content = Regex.Replace(taskModel.content ?? string.Empty, "(?<!\r)\n", "\r\n");

            var vm = new TaskDetailViewModel(taskModel);
            _task = vm;
            // The new model becomes both the static _task and the XAML binding source, so bound
            // controls and code-behind read the same object.
            DataContext = _task;

            // Reminders are loaded after the model is bound, so the date dialog opened later
            // starts with the current reminder list.
            _task.Reminders = (await TaskReminderDao.GetTaskReminderListDbByTaskServerIdAsync(_task.TaskId)).ToArray();
            AddCommentGrid.Visibility = Visibility.Collapsed;
            ShowDate(vm);
            InitInputViews(vm);
            // Any kind other than "TEXT" is treated as a checklist here and gets the checklist
            // icon and items.
            if (_task.Kind != "TEXT")
            {
                ChooseModePath.Data = Utils.GetIconData("ic_svg_path_subtask_mode");
                LoadChecklistView(_task.TaskId, itemId);
            }
            else
            {
                ChooseModePath.Data = Utils.GetIconData("ic_svg_path_text_mode");
            }
            SetProgress(_task.Progress ?? 0);
            // A task marked deleted (Deleted == 1) opens read-only; CheckIfTaskClosed may lock it
            // further once the project is read.
            SetDetailPageEnable(_task.Deleted != 1);
            LoadAttachment();

            // Comments, project name, closed-project check and share check run without being
            // awaited, so their UI changes land after OnNavigate returns.
            TryLoadComments();

            LoadProjectName();
            // Opening a single task always leaves batch mode, which IsInBatchMode tests through
            // this grid's visibility.
            BatchTaskGrid.Visibility = Visibility.Collapsed;
            CheckIfTaskClosed();

            CheckIsShareProject();
        }

        /// <summary>
        /// Shows either the plain text box or the checklist area depending on Kind, and copies
        /// title, content and description into the link text boxes.
        /// </summary>
        private void InitInputViews(TaskDetailViewModel task)
        {
            TaskContentTextGrid.Visibility = task.Kind == "TEXT" ? Visibility.Visible : Visibility.Collapsed;
            TaskContentListGrid.Visibility = task.Kind == "TEXT" ? Visibility.Collapsed : Visibility.Visible;
            // The description box above the checklist is only visible when the isPro setting is
            // on.
            DescriptionLinkTextBox.Visibility = Settings.Default.isPro ? Visibility.Visible : Visibility.Collapsed;
            TitleLinkTextBox.Text = task.Title;
            ContentLinkTextBox.Text = task.Content; 
            DescriptionLinkTextBox.Text = task.Desc;
            // The 2048 limit matches the length at which OnDescriptionChanged shows its toast.
            DescriptionLinkTextBox.SetMaxLength(2048);
        }


        /// <summary>
        /// Progress is only drawn for open tasks (Status 0); any other status shows 0, and a
        /// negative value is drawn as 0. withAnim is only passed for open tasks.
        /// </summary>
        private void SetProgress(int progress, bool withAnim = false)
        {
            if (_task.Status == 0)
            {
                TaskProgressGrid.SetProgress(progress > 0 ? progress : 0, withAnim);
            }
            else
            {
                TaskProgressGrid.SetProgress(0);
            }
        }

        /// <summary>
        /// Shows the assign button when the project has more than one user. If the task already has
        /// an assignee other than "-1" and an avatar URL is found, the avatar replaces the button;
        /// otherwise the avatar image is cleared.
        /// </summary>
        private async void CheckIsShareProject()
        {
            var project = await ProjectDao.QueryProjectListDbByIdAsync(_task.ProjectId);
            if (project != null && project.userCount > 1)
            {
                AssignOtherGrid.Visibility = Visibility.Visible;
            }
            else
            {
                AssignOtherGrid.Visibility = Visibility.Collapsed;
            }

            if (!string.IsNullOrEmpty(_task.Assignee) && _task.Assignee != "-1")
            {
                var avatarUrl = await AvatarHelper.GetAvatarUrl(_task.Assignee, _task.ProjectId);
                if (!string.IsNullOrEmpty(avatarUrl))
                {
                    AvatarImage.ImageSource = Utils.GetImage(avatarUrl);
                    AssignOtherGrid.Visibility = Visibility.Collapsed;
                    AvatarImageRectangle.Visibility = Visibility.Visible;
                }
            }
            else
            {
                AvatarImage.ImageSource = null;
            }
        }

        /// <summary>
        /// Locks the pane when the task's project is marked closed. It only ever disables; a null
        /// project or a closed flag of false or null leaves the current state.
        /// </summary>
        private async void CheckIfTaskClosed()
        {
            var project = await ProjectDao.QueryProjectListDbByIdAsync(_task.ProjectId);
            if (project != null)
            {
                if (project.closed.HasValue)
                {
                    if (project.closed.Value)
                    {
                        SetDetailPageEnable(false);
                    }
                }
            }
        }

        /// <summary>
        /// One switch for every editable area of the pane, used for deleted tasks and closed
        /// projects; the disabled state also shows the "no" cursor over the page.
        /// </summary>
        private void SetDetailPageEnable(bool enabled)
        {
            if (!enabled)
            {
                TaskDetailMoveGrid.Visibility = Visibility.Visible;
                DetailPage.Cursor = Cursors.No;
                TaskDetailTopGrid.IsEnabled = false;
                TitleLinkTextBox.IsEnabled = false;
                ContentLinkTextBox.IsEnabled = false;
                DescriptionLinkTextBox.IsEnabled = false;
                Checklist.IsEnabled = false; 
                ChooseModeGrid.IsEnabled = false;
                TaskDetailBottomGrid.IsEnabled = false;
                ProgressPreviewGrid.IsEnabled = false;
            }
            else
            {
                TaskDetailMoveGrid.Visibility = Visibility.Visible;
                DetailPage.Cursor = null;
                TaskDetailTopGrid.IsEnabled = true;
                TitleLinkTextBox.IsEnabled = true;
                ContentLinkTextBox.IsEnabled = true;
                DescriptionLinkTextBox.IsEnabled = true;
                Checklist.IsEnabled = true; 
                ChooseModeGrid.IsEnabled = true;
                TaskDetailBottomGrid.IsEnabled = true;
                ProgressPreviewGrid.IsEnabled = true;
            }
        }

        /// <summary>
        /// Reads the task's attachments from the local database. With none, the section is hidden
        /// and the current provider's list is cleared. Otherwise a new provider is built for this
        /// task, sorted, and bound to the list view, replacing the static provider that the upload
        /// and download callbacks search.
        /// </summary>
        private async void LoadAttachment()
        {
            var attachments = await AttachmentDao.GetTaskAttachments(_task.TaskId);
            if (attachments == null || attachments.Count == 0)
            {
                TaskAttachmentGrid.Visibility = Visibility.Collapsed;
                _attachmentProvider?.DisplayAttachmentList.Clear();
                return;
            }

            _attachmentProvider = new AttachmentProvider(_task.TaskId, _task.ProjectId, attachments);
            _attachmentProvider.Sort();
            TaskAttachmentGrid.Visibility = Visibility.Visible;
            TaskAttachmentListView.ItemsSource = _attachmentProvider.DisplayAttachmentList;
        }


        /// <summary>
        /// CommentCount is a string; null or non-numeric text parses to 0, which hides both comment
        /// areas without querying anything. With a positive count, local comments are shown first
        /// and a remote merge is then started.
        /// </summary>
        private async Task TryLoadComments(bool showRecent = true)
        {
            int.TryParse(_task.CommentCount, out var commentCount);
            if (commentCount > 0)
            {
                await TryLoadLocalComments(showRecent);
                TryLoadRemoteComments();
            }
            else
            {
                AddCommentGrid.Visibility = System.Windows.Visibility.Collapsed;
                CommentDisplayListPanel.Visibility = System.Windows.Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Removing the handler before adding it keeps only one subscription on the CommentManager
        /// singleton, however many times comments are loaded.
        /// </summary>
        private void TryLoadRemoteComments()
        {
            CommentManager.Instance.OnRemoteCommentMerged -= OnRemoteCommentMerged;
            CommentManager.Instance.OnRemoteCommentMerged += OnRemoteCommentMerged;
            CommentManager.Instance.MergeRemoteComments(_task.ProjectId, _task.TaskId);
        }

        private async Task TryLoadLocalComments(bool showRecent = true)
        {
            // Builds the edit and list view models from the local comments and gives each control
            // its own model; the edit model keeps a link to the list model.
            var commentViewModels = await GetLocalCommentViewModels();

            if (commentViewModels.Count > 0)
            {
                var editModel = new CommentEditViewModel()
                {
                    CommentList = commentViewModels,
                    ShowRecentComment = commentViewModels.Count >= 5 && showRecent,
                    ShowTopLine = commentViewModels.Count == 0
                };

                var listViewModel = new CommentListViewModel(commentViewModels, editModel);

                editModel.ListViewModel = listViewModel;

                TryInitAddCommentCtrl(editModel);
                TryInitCommentDisplayCtrl(listViewModel);
            }
            else
            {
                CommentDisplayListPanel.Visibility = Visibility.Collapsed;
                AddCommentGrid.Visibility = System.Windows.Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Replaces whatever was in the comment panel with a new display control; the 55 bottom
        /// margin leaves room for the add-comment box shown below it.
        /// </summary>
        private void TryInitCommentDisplayCtrl(CommentListViewModel commentListViewModel)
        {
            _commentDisplayCtrl = new CommentDisplayControl(commentListViewModel);
            CommentDisplayListPanel.Margin = new Thickness(0, 0, 0, 55);
            CommentDisplayListPanel.Children.Clear();
            CommentDisplayListPanel.Children.Add(_commentDisplayCtrl);
            CommentDisplayListPanel.Visibility = Visibility.Visible;
        }


        /// <summary>
        /// Builds a fresh add-comment control and hooks its OnCommentAdded. The handler sets
        /// CommentCount to "1" when it was empty or "0" so that TryLoadComments takes the loading
        /// path, saves the comment, reloads the list without the recent hint, shows both areas,
        /// scrolls to the bottom, and finally writes the new count back to the task.
        /// </summary>
        private void TryInitAddCommentCtrl(CommentEditViewModel editCommentModel, bool withFocus = false)
        {
            _addCommentCtrl = new AddCommentControl(editCommentModel);
            _addCommentCtrl.ClearText();
            _addCommentCtrl.SetProjectId(_task.ProjectId);
            _addCommentCtrl.OnCommentAdded += async (sender, content) =>
            {
                if (_task.CommentCount == null || _task.CommentCount == "0")
                {
                    _task.CommentCount = "1";
                }
                await SaveNewAddComment(content);
                await TryLoadComments(false);
                AddCommentGrid.Visibility = System.Windows.Visibility.Visible;
                CommentDisplayListPanel.Visibility = System.Windows.Visibility.Visible;
                _commentDisplayCtrl?.ScrollToBottom();
                if (_addCommentCtrl.EditModel == null)
                {
                    _addCommentCtrl.EditModel = new CommentEditViewModel();
                }
                _addCommentCtrl.EditModel.ShowRecentComment = false;
                await SyncTaskCommentCount();
            };
            AddCommentGrid.Children.Clear();
            AddCommentGrid.Children.Add(_addCommentCtrl);
            AddCommentGrid.Visibility = System.Windows.Visibility.Visible;
            if (withFocus)
            {
                _addCommentCtrl.FocusInput();
            }
            // The visibility handler keeps the panel margin in step with the add box: 55 while it
            // is visible and 0 when it is hidden.
            AddCommentGrid.IsVisibleChanged += AddCommentCtrlVisibleChanged;
            _addControlInitialized = true;
        }

        /// <summary>
        /// Takes the count from the display control's model, or "1" when no display control exists,
        /// stores it on the view model and on the stored task, and marks the task as modified for
        /// sync.
        /// </summary>
        private async Task SyncTaskCommentCount()
        {
            _task.CommentCount = _commentDisplayCtrl?.Model.Count.ToString() ?? "1";
            var taskModel = await TaskDao.GetThinTaskById(_task.TaskId);
            if (taskModel != null)
            {
                taskModel.commentCount = _task.CommentCount;
                await TaskDao.UpdateOrInsertTaskByIdListDbAsync(taskModel);

                await SyncStatusDao.AddModifySyncStatus(taskModel.id);
            }
        }


        private void AddCommentCtrlVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            CommentDisplayListPanel.Margin = (bool)e.NewValue ? new Thickness(0, 0, 0, 55) : new Thickness(0, 0, 0, 0);
        }

        /// <summary>
        /// Reads the task's comments from the local database and prefixes each reply with the
        /// localized "reply" word and the replied-to author. For example, a reply by U2 to a
        /// comment from U1 whose title is "ok" becomes "&lt;reply&gt; U1: ok". A reply whose target
        /// is not in the list is left unchanged.
        /// </summary>
        private static async Task<List<CommentViewModel>> GetLocalCommentViewModels()
        {
            List<CommentViewModel> comments = new List<CommentViewModel>();
            var commentModels = await CommentDao.GetCommentsByTaskSid(_task.TaskId);
            foreach (CommentModel comment in commentModels)
            {
                if (!string.IsNullOrEmpty(comment.replyCommentId))
                {
                    var relatedComment = commentModels.FirstOrDefault(v => v.id == comment.replyCommentId);
                    if (relatedComment != null)
                    {
                        comment.title = Utils.GetString("reply") + " " + relatedComment.userName + ": " + comment.title;
                    }
                }
            }

            if (commentModels.Count > 0)
            {
                if (commentModels.Count > 0)
                {
                    comments.AddRange(commentModels.Select(model => new CommentViewModel(model)));
                }
            }

            return comments;
        }

        /// <summary>
        /// Fired by CommentManager after remote comments have been merged; re-reading the local
        /// store rebuilds both controls with the merged set.
        /// </summary>
        private void OnRemoteCommentMerged(object sender, EventArgs e)
        {
            TryLoadLocalComments();
        }

        #endregion
         
        /// <summary>
        /// The header's date (its text and colour: none, past or to come) and repeat mark, from the
        /// task shown or, in batch mode, from what the selected tasks share.
        /// </summary>
        private void ShowDate(TaskDetailViewModel task)
        {
            // Colour choice: no date gives the neutral icon colour, a start date before today
            // gives the overdue colour, and today or later gives the future colour. A task dated
            // yesterday is therefore drawn in the overdue colour.
            var date = task.StartDate;
            var color = Utils.IsEmptyDate(date) ? "detail_icon_color" : date.Value.Date < DateTime.Now.Date ? "detail_outdate_color" : "detail_future_color";
            ChooseTimePath.Fill = Utils.FindColorInResource(color);
            DateTextBlock.Foreground = Utils.FindColorInResource(color);
            // Without a date, the placeholder text is shown; otherwise the text comes from
            // Utils.GetDueDateString with the all-day flag.
            DateTextBlock.Text = Utils.IsEmptyDate(date) ? Utils.GetString("Right_Set_Date") : Utils.GetDueDateString(date.Value, task.IsAllDay);
            SetRepertGridVisibility(task);
        }

        private void SetRepertGridVisibility(TaskDetailViewModel task)
        {
            // "RRULE:FREQ=NONE" is treated the same as an empty flag, so the repeat marker only
            // appears for a real recurrence rule.
            if (!string.IsNullOrEmpty(task.RepeatFlag) && task.RepeatFlag != "RRULE:FREQ=NONE")
            {
                RepeatIndicator.Visibility = Visibility.Visible;
            }
            else
            {
                RepeatIndicator.Visibility = Visibility.Collapsed;
            }
        }


        private async void LoadProjectName()
        {
            var currentProject = await ProjectDao.QueryProjectListDbByIdAsync(_task.ProjectId);
            SetProjectDisplayName(currentProject);
        }

        private void SetProjectDisplayName(ProjectModel project)
        {
            if (project != null)
            {
                // Icon priority: inbox first, then shared (more than one user), then a normal
                // list; the inbox also shows its localized name instead of project.name.
                TaskDetailMovePath.Data = Utils.GetIconData(project.Isinbox ? "ic_svg_path_inbox_list" : project.userCount > 1 ? "ic_svg_path_share_list" : "ic_svg_path_normal_list");
                TaskDetailMoveTextBlock.Text = project.Isinbox ? Utils.GetString("Left_Menu_Project_Inbox") : project.name;
            }
        }

        /// <summary>
        /// Builds checklist view models from the stored items and binds them; when an itemId was
        /// given, the list scrolls to that item after binding.
        /// </summary>
        private async void LoadChecklistView(string taskId, string itemId)
        {
            var checklistItems = new ObservableCollection<TaskDetailItemViewModel>();
            var itemList = await TaskDetailItemDao.GetTaskDetailItemListDbByTaskServerIdAsync(taskId);
            foreach (var item in itemList)
            {
                checklistItems.Add(new TaskDetailItemViewModel(item));
            }
            InitChecklistView(checklistItems);
            if (!string.IsNullOrEmpty(itemId))
            {
                Checklist.ScrollToItem(itemId);
            }
        }

        /// <summary>
        /// Reloads reminders from the database before opening the dialog so it does not show a
        /// stale list; a null result becomes an empty array.
        /// </summary>
        private async void SelectDateClick(object sender, MouseButtonEventArgs e)
        {
            var reminders = await TaskReminderDao.GetTaskReminderListDbByTaskServerIdAsync(_task.TaskId);
            _task.Reminders = reminders?.ToArray() ?? new TaskReminderModel[0];
            var model = new TimeData()
            {
                StartDate = _task.StartDate,
                DueDate = _task.DueDate,
                IsAllDay = _task.StartDate == null || (_task.IsAllDay ?? true),
                Reminders = _task.Reminders?.ToList(),
                RepeatFrom = _task.RepeatFrom,
                RepeatFlag = _task.RepeatFlag
            };
            var dialog = new SetDateOrDurationDialog(ChooseTimeGrid, model);
            // The choice between single and batch handling is made when Save or Clear fires, not
            // when the dialog opens, so it follows the mode at that moment.
            dialog.Save += (async (obj, data) =>
            {
                if (!IsInBatchMode())
                {
                    await SaveTaskDate(data);
                }
                else
                {
                    await BatchSetDate(data);
                }
            });
            dialog.Clear += (async (obj, args) =>
            {
                if (!IsInBatchMode())
                {
                    await ClearTaskDate();
                }
                else
                {
                    await BatchClearDate();
                }
            });
            dialog.Show();
        }

        /// <summary>
        /// Batch actions finish with NotifyBatchChanged, which ends batch mode and hides the pane.
        /// </summary>
        private async Task BatchClearDate()
        {
            await TaskHelper.BatchClearDate(_selectedTaskIds);
            NotifyBatchChanged();
        }

        private async Task BatchSetDate(TimeData model)
        {
            await TaskHelper.BatchSetDate(_selectedTaskIds, model);
            NotifyBatchChanged();
        }

        private async Task BatchSetAssignee(int assignee)
        {
            await TaskHelper.BatchSetAssignee(_selectedTaskIds, assignee.ToString());
            NotifyBatchChanged();
        }

        /// <summary>
        /// Resets the view model's date fields and the header first so the header updates at once,
        /// then clears the stored dates through TaskHelper and raises TaskChanged.
        /// </summary>
        private async Task ClearTaskDate()
        {
            _task.StartDate = null;
            _task.DueDate = null;
            _task.IsAllDay = true;
            _task.RepeatFlag = string.Empty;
            _task.RepeatFrom = string.Empty;
            _task.RemindTime = null;
            ShowDate(_task);
            await TaskHelper.ClearDate(_task.TaskId);
            NotifyTaskChanged();
        }

        /// <summary>
        /// Copies the dialog's dates and repeat settings onto the view model, clears RemindTime on
        /// the model, refreshes the header, then persists through TaskHelper.SetDate.
        /// </summary>
        private async Task SaveTaskDate(TimeData model)
        {
            _task.StartDate = model.StartDate;
            _task.DueDate = model.DueDate;
            _task.IsAllDay = model.IsAllDay;
            _task.RepeatFlag = model.RepeatFlag;
            _task.RepeatFrom = model.RepeatFrom;
            _task.RemindTime = null;
            ShowDate(_task);
            await TaskHelper.SetDate(_task.TaskId, model, true);
            NotifyTaskChanged();
        }

        /// <summary>
        /// Acts as a toggle: a second click closes the popup, while each opening builds a new
        /// dialog and subscribes PrioritySelect to it.
        /// </summary>
        private async void SetPriorityClick(object sender, MouseButtonEventArgs e)
        {
            if (SetPriorityPopup.IsOpen)
            {
                SetPriorityPopup.IsOpen = false;
            }
            else
            {
                var dialog = new SetPriorityDialog();
                SetPriorityPopup.Child = dialog;
                SetPriorityPopup.IsOpen = true;
                dialog.PrioritySelect += PrioritySelect;
            }
        }
        /// <summary>
        /// The popup is closed first, then the priority goes either to the current task or to every
        /// selected task.
        /// </summary>
        private async void PrioritySelect(object sender, int priority)
        {
            SetPriorityPopup.IsOpen = false;
            if (!IsInBatchMode())
            {
                SetTaskPriority(priority);
            }
            else
            {
                BatchSetPriority(priority);
            }
        }

        private async void SetTaskPriority(int priority)
        {
            _task.Priority = priority;
            await TaskHelper.SetPriority(_task.TaskId, priority);
            NotifyTaskChanged();
        }

        private async void BatchSetPriority(int priority)
        {
            await TaskHelper.BatchSetPriority(_selectedTaskIds, priority);
            NotifyBatchChanged();
        }

        /// <summary>
        /// The list is captured before the field is cleared, so listeners still receive the ids;
        /// hiding BatchTaskGrid here also makes IsInBatchMode return false from now on.
        /// </summary>
        private async Task NotifyBatchChanged()
        {
            var changedTaskIds = _selectedTaskIds;
            _selectedTaskIds = null;
            BatchTaskGrid.Visibility = Visibility.Collapsed;
            TaskDetailGrid.Visibility = Visibility.Collapsed;
            TaskBatchChanged?.Invoke(this, changedTaskIds);
        }

        /// <summary>
        /// Batch mode has no flag of its own; it is inferred from BatchTaskGrid's visibility, which
        /// OnBatchSelect sets and NotifyBatchChanged, OnBatchChanged and OnNavigate clear.
        /// </summary>
        private bool IsInBatchMode()
        {
            return BatchTaskGrid.Visibility == Visibility.Visible;
        }

        private void taskDetailScrollViewer_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (e != null)
            {
                // Scrolls by half the wheel delta: one notch of 120 moves the view 60 units,
                // upward when the delta is positive.
                TaskDetailScrollViewer.ScrollToVerticalOffset(TaskDetailScrollViewer.VerticalOffset - (e.Delta / 2f));
            }
        }

        private void chooseModeGrid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (_isDeleteData)
            {
                return;
            }
            ChangeCheckListMode();
        }

        /// <summary>
        /// The kind is flipped before switching, so SwitchToList sees "CHECKLIST" already;
        /// IsChecklistOverLimit sets it back to "TEXT" when the switch is refused.
        /// </summary>
        private async void ChangeCheckListMode()
        {
            _task.Kind = _task.Kind == "TEXT" ? "CHECKLIST" : "TEXT";
            switch (_task.Kind)
            {
                case "TEXT":
                    SwitchToText();
                    break;
                case "CHECKLIST":
                    SwitchToList();
                    break;
            }
        }

        /// <summary>
        /// Turns the checklist back into plain text: Checklist.ToText merges the description and
        /// items into one string, the description is cleared, the stored checklist items are
        /// deleted, and the task is saved.
        /// </summary>
        private async void SwitchToText()
        {
            ContentHint.Visibility = Visibility.Collapsed;
            _task.Kind = "TEXT";
            ChooseModePath.Data = Utils.GetIconData("ic_svg_path_text_mode");
            ContentLinkTextBox.Text = string.Empty;
            TaskContentTextGrid.Visibility = Visibility.Visible;
            TaskContentListGrid.Visibility = Visibility.Collapsed;
            var textContent = Checklist.ToText(DescriptionLinkTextBox.Text);
            ContentLinkTextBox.Text = textContent;
            _task.Desc = string.Empty;
            _task.Content = textContent;
            await TaskDetailItemDao.DeleteTaskDetailItemListDbByTaskIdAsync(_task.TaskId);
            await SaveAndNotify();
        }

        /// <summary>
        /// Splits the current text into a description and checklist items, stores the items, and
        /// binds them. Empty text instead creates a single blank item so the checklist opens with a
        /// line to type into. The change is refused when the line count reaches the subtask limit.
        /// </summary>
        private async void SwitchToList()
        {
            if (await IsChecklistOverLimit())
            {
                return;
            }
            ChooseModePath.Data = Utils.GetIconData("ic_svg_path_subtask_mode");
            TaskContentTextGrid.Visibility = Visibility.Collapsed;
            TaskContentListGrid.Visibility = Visibility.Visible;
            DescriptionLinkTextBox.Visibility = Settings.Default.isPro ? Visibility.Visible : Visibility.Collapsed;
            if (!string.IsNullOrEmpty(ContentLinkTextBox.Text))
            {
                var checklistExtra = ChecklistUtils.Text2Items(ContentLinkTextBox.Text);
                ContentLinkTextBox.Text = string.Empty;
                DescriptionLinkTextBox.Text = checklistExtra.Description;
                if (checklistExtra.ChecklistItems.Count > 0)
                {
                    var models = ChecklistUtils.BuildChecklist(_task.Id, _task.TaskId, checklistExtra.ChecklistItems);
                    await TaskDetailItemDao.BatchInsertChecklists(models);
                    InitChecklistView(new ObservableCollection<TaskDetailItemViewModel>(TaskDetailItemViewModel.BuildListFromModels(models)));
                }
            }
            else
            {
                var model = new TaskDetailItemModel
                {
                    id = Utils.GetGuid(),
                    TaskId = _task.Id,
                    TaskServerId = _task.TaskId,
                    title = string.Empty,
                    status = 0,
                    sortOrder = 0
                };
                await TaskDetailItemDao.InsertChecklistItem(model);
                var models = new List<TaskDetailItemModel> { model };
                InitChecklistView(new ObservableCollection<TaskDetailItemViewModel>(TaskDetailItemViewModel.BuildListFromModels(models)));
            }
            _task.Kind = "CHECKLIST";
            _task.Desc = DescriptionLinkTextBox.Text;
            _task.Content = string.Empty;
            ContentLinkTextBox.Text = string.Empty;
            await SaveAndNotify();
        }

        /// <summary>
        /// Rebinds the checklist to a new item source; each handler is removed before being added
        /// so repeated rebinds leave exactly one subscription per event.
        /// </summary>
        private void InitChecklistView(IEnumerable<TaskDetailItemViewModel> source)
        {
            Checklist.TaskId = _task.TaskId;
            Checklist.ItemsSource = source;
            Checklist.Changed -= ChecklistModified;
            Checklist.Changed += ChecklistModified;
            Checklist.ItemsClear -= OnItemsEmpty;
            Checklist.ItemsClear += OnItemsEmpty;
            Checklist.CheckItemTitleChanged -= ItemTitleChanged;
            Checklist.CheckItemTitleChanged += ItemTitleChanged;
        }


        /// <summary>
        /// Handles checklist edits. Every kind except SetTime recalculates and saves progress.
        /// Adding or unchecking an item reopens a finished task; checking the item that brings
        /// progress to 100 on an open task completes it. If completion yields a next repeat
        /// instance, the pane reloads and returns without raising TaskChanged. Title-only edits
        /// skip the progress redraw and the TaskChanged event.
        /// </summary>
        private async void ChecklistModified(string id, CheckItemModifyType type)
        {
            if (type != CheckItemModifyType.SetTime)
            {
                await SyncTaskProgress();
            }
            switch (type)
            {
                case CheckItemModifyType.Add:
                case CheckItemModifyType.Uncheck:
                    if (_task.Status != 0)
                    {
                        _task.Status = 0;
                        await TaskHelper.CompleteTask(_task.TaskId);
                    }
                    break;
                case CheckItemModifyType.Check:
                    if (_task.Progress == 100 && _task.Status == 0)
                    {
                        _task.Status = 2;
                        var taskCompleteExtra = await TaskHelper.CompleteTask(_task.TaskId);
                        if (taskCompleteExtra.RepeatTask != null)
                        {
                            Reload(_task.TaskId);
                            return;
                        }
                    }
                    break;
            }
            if (type != CheckItemModifyType.TitleChange)
            {
                SetProgress(_task.Progress ?? 0, true);
                TaskChanged?.Invoke(this, _task.TaskId);
            }
        }

        /// <summary>
        /// Asks TaskHelper for the checklist progress of the current task, stores it on the shared
        /// view model and saves the whole task.
        /// </summary>
        private static async Task SyncTaskProgress()
        {
            var progress = await TaskHelper.CalculateProgress(_task.TaskId);
            _task.Progress = progress;
            await SaveTask();
        }

        /// <summary>
        /// Raised when the checklist loses its last item; reloading re-reads the task so the pane
        /// matches what was stored.
        /// </summary>
        private void OnItemsEmpty(object sender, EventArgs e)
        {
            Reload(_task.TaskId);
        }

        private void ItemTitleChanged(string taskid, string itemid, string title)
        {
            CheckItemTitleChanged?.Invoke(taskid, itemid, title);
        }

        /// <summary>
        /// Counts the lines of the text box after stripping CR: "a\r\nb\r\nc" gives 3, and an empty
        /// box still gives 1. With a limit of 3, three lines already count as over the limit. On
        /// refusal the kind is reset to "TEXT" and isPro decides between a plain limit notice and
        /// an upgrade dialog.
        /// </summary>
        private async Task<bool> IsChecklistOverLimit()
        {
            var listArray = ContentLinkTextBox.Text.Replace("\r", "").Split('\n');
            var subtaskNumber = (int)await Utils.GetUserLimit(Constants.LimitKind.SubtaskNumber);
            if (listArray.Length >= subtaskNumber)
            {
                _task.Kind = "TEXT";
                if (Settings.Default.isPro)
                {
                    new CustomerDialog(Utils.GetString("Limit_Tips"), Utils.GetString("Checklist_Limit"), MessageBoxButton.OK) { Owner = Window.GetWindow(this) }.ShowDialog();
                }
                else
                {
                    new UpgradeProDialog(
                        Utils.GetString("Be_Specific_With_Unlimited_Checklist_Title"),
                        Utils.GetString("Be_Specific_With_Unlimited_Checklist_Content")
                    )
                    { Owner = Window.GetWindow(this) }.ShowDialog();
                }
                return true;
            }
            return false;
        }

        private void NotifyTaskChanged()
        {
            TaskChanged?.Invoke(this, _task.TaskId);
        }

        /// <summary>
        /// Converts the shared view model to a TaskModel, saves it and marks it modified for sync;
        /// when the conversion returns null nothing is written.
        /// </summary>
        private static async Task SaveTask()
        {
            var taskModel = await TaskDetailViewModel.ToTaskModel(_task);
            if (taskModel != null)
            {
                await TaskDao.SaveTaskModel(taskModel);
                await SyncStatusDao.AddModifySyncStatus(_task.TaskId);
            }
        }

        private async Task SaveAndNotify()
        {
            await SaveTask();
            TaskChanged?.Invoke(this, _task.TaskId);
        }
        /// <summary>
        /// Passes the task to TaskHelper.CompleteTask and copies back status and dates from the
        /// returned OriginalTask, then redraws progress. When a next repeat instance was created,
        /// the pane reloads and shows a toast before TaskChanged is raised.
        /// </summary>
        private async Task CompleteTask()
        {
            var taskCompleteExtra = await TaskHelper.CompleteTask(_task.TaskId);
            if (taskCompleteExtra?.OriginalTask != null)
            {
                _task.Status = taskCompleteExtra.OriginalTask.status;
                _task.StartDate = taskCompleteExtra.OriginalTask.startDate;
                _task.DueDate = taskCompleteExtra.OriginalTask.dueDate;
                _task.IsAllDay = taskCompleteExtra.OriginalTask.isAllDay;
                ShowDate(_task);
            }

            SetProgress(_task.Progress ?? 0, true);
            if (taskCompleteExtra?.RepeatTask != null)
            {
                Reload(_task.TaskId);
                _eventBus.Post(new ToastEvent() { ToastText = Utils.GetString("CreatedTheNextCircle") });
            }
            NotifyTaskChanged();
        }

        /// <summary>
        /// Deletes either the selected tasks or the shown task, then hides the pane in both cases.
        /// </summary>
        private async void OnDeleteButtonClick(object sender, MouseButtonEventArgs e)
        {
            if (IsInBatchMode())
            {
                await TaskHelper.BatchDeleteTask(_selectedTaskIds);
                NotifyBatchChanged();
            }
            else
            {
                await TaskHelper.DeleteTask(_task.TaskId);
                NotifyTaskChanged();
            }
            HideTaskDetailPage();
        }

        private async void MoreClick(object sender, MouseButtonEventArgs e)
        {
            MorePopup.IsOpen = !MorePopup.IsOpen;
        }

        /// <summary>
        /// Opens the project picker preselected on the task's current project, with OnProjectSelect
        /// as its handler.
        /// </summary>
        private async void MoveProjectClick(object sender, MouseButtonEventArgs e)
        {
            var dialog = new SelectProjectDialog(_task.ProjectId);
            dialog.ProjectSelect += OnProjectSelect;
            SetProjectPopup.Child = dialog;
            SetProjectPopup.IsOpen = true;
        }

        /// <summary>
        /// Closing the popup comes first; a null project means nothing was chosen and no move
        /// happens.
        /// </summary>
        private async void OnProjectSelect(object sender, ProjectModel project)
        {
            SetProjectPopup.IsOpen = false;
            if (project != null)
            {
                if (IsInBatchMode())
                {
                    await BatchMoveProject(project);
                }
                else
                {
                    await MoveProject(project);
                }
            }
        }

        /// <summary>
        /// The pane is hidden and a DetailBackEvent is posted before the move is stored, since the
        /// task may leave the list being viewed.
        /// </summary>
        private async Task MoveProject(ProjectModel project)
        {
            TaskDetailGrid.Visibility = Visibility.Collapsed;
            _eventBus.Post(new DetailBackEvent());
            await TaskHelper.MoveProject(_task.TaskId, project);
            NotifyTaskChanged();
        }

        private async Task BatchMoveProject(ProjectModel project)
        {
            await TaskHelper.BatchMoveProject(_selectedTaskIds, project);
            HideTaskDetailPage();
            NotifyBatchChanged();
        }

        /// <summary>
        /// Resets the cursor that a locked pane leaves behind, hides the pane and tells listeners
        /// through DetailBackEvent.
        /// </summary>
        public void OnClearTrash()
        {
            DetailPage.Cursor = null;
            TaskDetailGrid.Visibility = Visibility.Collapsed;
            _eventBus.Post(new DetailBackEvent());
        }


        /// <summary>
        /// The checkbox routes to batch completion when several tasks are selected and to
        /// CompleteTask otherwise; TaskHelper decides the resulting status.
        /// </summary>
        private async void OnCheckBoxClick(object sender, MouseButtonEventArgs e)
        {
            ToggleComplete();
            await Task.Delay(50);
            ToggleComplete();

            if (IsInBatchMode())
            {
                await BatchCompleteTasks(_selectedTaskIds);
            }
            else
            {
                await CompleteTask();
            }
        }

        private async Task BatchCompleteTasks(List<string> selectedTaskIds)
        {
            await TaskHelper.BatchCompleteTasks(selectedTaskIds);
            NotifyBatchChanged();
        }

        private static void ToggleComplete()
        {
            switch (_task.Status)
            {
                case 0:
                    _task.Status = 2;
                    break;
                case 2:
                    _task.Status = 2;
                    break;
            }
        }

        /// <summary>
        /// The assignee dialog needs the network; without it only a "No_Network" toast is shown.
        /// </summary>
        private async void OnSetAssigneeClick(object sender, MouseButtonEventArgs e)
        {
            if (Utils.IsNetworkAvailable())
            {
                var dialog = new SetAssigneeDialog(_task.ProjectId);
                dialog.AssigneeSelect += OnAssigneeSelect;
                dialog.Show();
            }
            else
            {
                _eventBus.Post(new ToastEvent(){ToastText = Utils.GetString("No_Network")});
            }
        }

        private async void OnAssigneeSelect(object sender, int userId)
        {
            if (!IsInBatchMode())
            {
                await SetAssignee(userId);
            }
            else
            {
                await BatchSetAssignee(userId);
            }
        }

        /// <summary>
        /// An id of -1 means unassigned and shows the assign button again. Any other id shows the
        /// member's avatar when a URL is found. The id is then stored on the model and through
        /// TaskHelper either way.
        /// </summary>
        private async Task SetAssignee(int userId)
        {
            var assigneeId = userId.ToString();
            if (!string.IsNullOrEmpty(assigneeId) && assigneeId != "-1")
            {
                var avatarUrl = await AvatarHelper.GetAvatarUrl(userId.ToString(), _task.ProjectId);
                if (!string.IsNullOrEmpty(avatarUrl))
                {
                    AvatarImage.ImageSource = Utils.GetImage(avatarUrl);
                    AssignOtherGrid.Visibility = Visibility.Collapsed;
                    AvatarImageRectangle.Visibility = Visibility.Visible;
                }
            }
            else
            {
                AssignOtherGrid.Visibility = Visibility.Visible;
                AvatarImageRectangle.Visibility = Visibility.Collapsed;
            }
            _task.Assignee = userId.ToString();
            await TaskHelper.SetAssignee(_task.TaskId, userId.ToString());
            NotifyTaskChanged();
        }

        /// <summary>
        /// Hover highlight for the popup menu rows; only Grid senders are handled.
        /// </summary>
        private void PopupMenuItem_MouseEnter(object sender, MouseEventArgs e)
        {
            if (sender is Grid g)
            {
                g.Background = Utils.FindColorInResource("popup_item_background_hover") as Brush;
            }
        }

        private void PopupMenuItem_MouseLeave(object sender, MouseEventArgs e)
        {
            if (sender is Grid g)
            {
                g.Background = Utils.FindColorInResource("popup_item_background") as Brush;
            }
        }

        /// <summary>
        /// Called from outside when the title changes elsewhere, keeping the text box, model and
        /// placeholder hint in step.
        /// </summary>
        public void OnTaskTitleChanged(string taskId, string title)
        {
            TitleLinkTextBox.Text = title;
            _task.Title = title;
            SetHintVisible(title, TitleHint);
        }

        public void OnCheckItemTitleChanged(string taskId, string itemId, string title)
        {
            Checklist.ItemTitleChanged(itemId, title);
        }

        /// <summary>
        /// Picks files to attach; multi-select is only allowed when isPro is on. The whole
        /// selection is first checked against the attachment limits, then each existing file of a
        /// supported type is uploaded and the others produce a type toast. Afterwards the list is
        /// reloaded and the model's attachments are refreshed before TaskChanged.
        /// </summary>
        private async void TaskDetailAttachmentGrid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            MorePopup.IsOpen = false;
            if (!Utils.IsNetworkAvailable())
            {
                _eventBus.Post(new ToastEvent() { ToastText = Utils.GetString("No_Network") });
                return;
            }
            OpenFileDialog openFileDialog = new OpenFileDialog
            {
                Filter = Utils.GetString("Attachment_Filter"),
                Multiselect = Settings.Default.isPro
            };
            if (openFileDialog.ShowDialog() == DialogResult.OK)
            { 
                if (!await CheckAttachmentLimit(openFileDialog.FileNames))
                {
                    return;
                }
                foreach (string fileSelected in openFileDialog.FileNames)
                {
                    if (File.Exists(fileSelected))
                    {
                        var filePath = fileSelected;
                        // The file name is the text after the last backslash of the full path.
                        var fileName = fileSelected.Split('\\').Last();
                        if (AttachmentProvider.GetFileType(fileName) != Constants.AttachmentKind.OTHER)
                        {
                            await UploadAttachment(fileName, filePath);
                        }
                        else
                        {
                            _eventBus.Post(new ToastEvent() { ToastText = Utils.GetString("Attachment_type_Limit") });
                        }
                    }
                }
                LoadAttachment();
                _task.Attachments = (await AttachmentDao.GetTaskAttachments(_task.TaskId)).ToArray();
                NotifyTaskChanged();
            }
        }

        /// <summary>
        /// Rejects files over the user's size limit, then records a new attachment whose refId
        /// equals its new id, marked with the NEW sync status and pointing at the local file,
        /// starts the upload and stores the record.
        /// </summary>
        private async Task UploadAttachment(string fileName, string filePath)
        {
            if (!File.Exists(filePath))
            {
                return;
            }
            FileInfo file = new FileInfo(filePath);
            var fileLength = file.Length;
            if (fileLength > (int)await Utils.GetUserLimit(Constants.LimitKind.AttachmentSize))
            {
                _eventBus.Post(new ToastEvent() { ToastText = Utils.GetString("Attachment_Size_Limit") });
                return;
            }
            AttachmentModel newAttachment = new AttachmentModel { id = Utils.GetGuid() };
            newAttachment.refId = newAttachment.id;
            newAttachment.taskId = _task.TaskId;
            newAttachment.fileName = fileName;
            newAttachment.localPath = filePath;
            newAttachment.fileType = AttachmentProvider.GetFileType(fileName).ToString();
            newAttachment.createdTime = DateTime.Now;
            newAttachment.sync_status = Convert.ToInt16(AttachmentModel.syncStatus.NEW).ToString();
            newAttachment.size = (int)file.Length;
            var utils = new AttachmentUploadUtils(_task.ProjectId, _task.TaskId, newAttachment);
            utils.UpFile();
            await AttachmentDao.InsertAttachment(newAttachment);
        }

        /// <summary>
        /// The hover overlay is taken to be the third child (index 2) of the attachment's grid;
        /// other layouts are ignored by the type check.
        /// </summary>
        private void attachmenImageGrid_MouseEnter(object sender, MouseEventArgs e)
        {
            if ((sender as Grid)?.Children[2] is Grid hoverGrid)
            {
                hoverGrid.Visibility = Visibility.Visible;
            }
        }

        private void attachmenImageGrid_MouseLeave(object sender, MouseEventArgs e)
        {
            if ((sender as Grid)?.Children[2] is Grid hoverGrid)
            {
                hoverGrid.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Attachment rows carry their attachment id in Tag; the matching view model in the static
        /// provider is downloaded.
        /// </summary>
        private async void attachmentDownLoadGrid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            var selectAttachment = _attachmentProvider.DisplayAttachmentList.FirstOrDefault(p => sender is Grid a && p.id == a.Tag.ToString());
            if (selectAttachment == null)
            {
                return;
            }
            await DownloadAttachment(selectAttachment);
        }

        /// <summary>
        /// Asks where to save, shows the progress bar, starts the download to that path and records
        /// downloadStatus 1 with the chosen path. The Completed callback later writes status 2.
        /// Cancelling the dialog does nothing.
        /// </summary>
        private static async Task DownloadAttachment(AttachmentViewModel selectAttachment)
        {
            SaveFileDialog saveFileDialog = new SaveFileDialog
            {
                FileName = selectAttachment.FileName
            };
            if (saveFileDialog.ShowDialog() == DialogResult.OK)
            {
                selectAttachment.ProgressBarVisibility = "Visible";
                string foldPath = saveFileDialog.FileName;
                selectAttachment.LocalPath = foldPath;
                var utils = new AttachmentDownloadUtils(_task.ProjectId, _task.TaskId, selectAttachment.id);
                utils.DownloadFile(foldPath);
                var model = await AttachmentDao.GetAttachmentById(selectAttachment.id);
                model.downloadStatus = 1;
                model.localPath = foldPath;
                await AttachmentDao.UpdateAttachment(model);
            }
        }

        private async void attachmentTitle_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            var selectAttachment = _attachmentProvider.DisplayAttachmentList.FirstOrDefault(p =>
                sender is TextBlock textBlock && p.id == textBlock.Tag.ToString());
            if (selectAttachment == null)
            {
                return;
            }
            await TryOpenFile(selectAttachment);
        }

        /// <summary>
        /// Opens the file with the shell when the download button is hidden and the local file
        /// exists; a failure to start is shown as a toast. In every other case the file is
        /// downloaded first.
        /// </summary>
        private static async Task TryOpenFile(AttachmentViewModel selectAttachment)
        {
            if (selectAttachment.DownloadVisibility == "Collapsed" && File.Exists(selectAttachment.LocalPath))
            {
                try
                {
                    System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(selectAttachment.LocalPath) { UseShellExecute = true });
                }
                catch (Exception ex)
                {
                    Utils.Toast(ex.Message);
                }
            }
            else
            {
                await DownloadAttachment(selectAttachment);
            }
        }

        /// <summary>
        /// Marked handled so the click does not also reach the row beneath. The local file is
        /// copied to the chosen place, overwriting an existing file there, and IO errors become a
        /// toast.
        /// </summary>
        private async void attachmentSaveGrid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
            var selectAttachment = _attachmentProvider.DisplayAttachmentList.FirstOrDefault(p => sender is Grid a && p.id == a.Tag.ToString());
            if (selectAttachment == null)
            {
                return;
            }
            if (File.Exists(selectAttachment.LocalPath))
            {
                SaveFileDialog saveFileDialog = new SaveFileDialog
                {
                    FileName = selectAttachment.FileName
                };
                if (saveFileDialog.ShowDialog() == DialogResult.OK)
                {
                    string filePath = saveFileDialog.FileName;
                    try
                    {
                        File.Copy(selectAttachment.LocalPath, filePath, true);
                    }
                    catch (IOException ex)
                    {
                        Utils.Toast(ex.Message);
                    }
                }
            }
        }

        /// <summary>
        /// Download completion callback: the attachment is found through the "attachmentId" request
        /// header. An error or cancel shows the download button again. Success hides the progress
        /// bar and download button, adds a save button for images, and stores downloadStatus 2 with
        /// the record's local path.
        /// </summary>
        public static async void Completed(object sender, AsyncCompletedEventArgs e)
        {
            var webClient = sender as WebClient;
            if (webClient != null)
            {
                string[] headerId = webClient.Headers.GetValues("attachmentId");
                var selectAttachment = _attachmentProvider.DisplayAttachmentList.FirstOrDefault(p => headerId != null && p.id == headerId[0]);
                if (selectAttachment == null)
                {
                    return;
                }
                if (e.Error != null || e.Cancelled)
                {
                    selectAttachment.ProgressBarVisibility = "Collapsed";
                    selectAttachment.DownloadVisibility = "Visible";
                    return;
                }
                if (selectAttachment.FileType == "IMAGE")
                {
                    selectAttachment.SaveVisibility = "Visible";
                }
                selectAttachment.ProgressBarVisibility = "Collapsed";
                selectAttachment.DownloadVisibility = "Collapsed";
                if (headerId != null)
                {
                    var attachmentModel = await AttachmentDao.GetAttachmentById(headerId[0]);
                    selectAttachment.LocalPath = attachmentModel.localPath;
                    attachmentModel.downloadStatus = 2;
                    await AttachmentDao.UpdateAttachment(attachmentModel);
                }
            }
        }

        /// <summary>
        /// Shows download progress for the matching row; rows not in the current provider, such as
        /// those of a task no longer shown, are skipped.
        /// </summary>
        public static void DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            var webClient = sender as WebClient;
            if (webClient != null)
            {
                string[] headerId = webClient.Headers.GetValues("attachmentId");
                var selectAttachment = _attachmentProvider.DisplayAttachmentList.FirstOrDefault(p => headerId != null && p.id == headerId[0]);
                if (selectAttachment != null)
                {
                    selectAttachment.ProgressBarVisibility = "Visible";
                    selectAttachment.DownloadVisibility = "Collapsed";
                    selectAttachment.DownloadProgressPercentage = (e.ProgressPercentage);
                }
            }
        }

        /// <summary>
        /// Upload completion only updates the row's buttons: progress, download and upload controls
        /// are hidden and images gain a save button. Error and cancel are not checked here.
        /// </summary>
        public static async void UploadCompleted(object sender, AsyncCompletedEventArgs e)
        {
            var webClient = sender as WebClient;
            if (webClient == null)
            {
                return;
            }

            string[] headerId = webClient.Headers.GetValues("attachmentId");
            var selectAttachment =
                _attachmentProvider.DisplayAttachmentList.FirstOrDefault(p => headerId != null && p.id == headerId[0]);
            if (selectAttachment == null)
            {
                return;
            }

            if (selectAttachment.FileType == "IMAGE")
            {
                selectAttachment.SaveVisibility = "Visible";
            }

            selectAttachment.ProgressBarVisibility = "Collapsed";
            selectAttachment.DownloadVisibility = "Collapsed";
            selectAttachment.UploadVisibility = "Collapsed";
        }

        public static void UploadProgressChanged(object sender, UploadProgressChangedEventArgs e)
        {
            var webClient = sender as WebClient;
            if (webClient != null)
            {
                string[] headerId = webClient.Headers.GetValues("attachmentId");
                var selectAttachment = _attachmentProvider.DisplayAttachmentList.FirstOrDefault(p => headerId != null && p.id == headerId[0]);
                if (selectAttachment != null)
                {
                    selectAttachment.ProgressBarVisibility = "Visible";
                    selectAttachment.DownloadVisibility = "Collapsed";
                    selectAttachment.UploadVisibility = "Collapsed";
                    // Percentage is bytes sent times 100 divided by the total, using integer
                    // division: 512 of 2048 bytes gives 25.
                    selectAttachment.DownloadProgressPercentage = (Convert.ToInt16(e.BytesSent * 100 / e.TotalBytesToSend));
                }
            }
        }

        private void attachment_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _isMouseDownOnDetail = true;
        }

        /// <summary>
        /// Opens or downloads the attachment only when the press started on the attachment; the
        /// flag is cleared first so one press opens one file.
        /// </summary>
        private async void attachmentImageHoverGrid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (!_isMouseDownOnDetail)
            {
                return;
            }
            _isMouseDownOnDetail = false;
            var selectAttachment = _attachmentProvider.DisplayAttachmentList.FirstOrDefault(p => sender is Grid a && p.id == a.Tag.ToString());
            if (selectAttachment == null)
            {
                return;
            }

            await TryOpenFile(selectAttachment);
        }

        /// <summary>
        /// Removes the row at once, marks the attachment deleted in the local database, refreshes
        /// the model's attachment list and marks the task for sync.
        /// </summary>
        private async void attachmentDeleteGrid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            var selectAttachment = _attachmentProvider.DisplayAttachmentList.FirstOrDefault(p => sender is Grid a && p.id == a.Tag.ToString());
            if (selectAttachment == null)
            {
                return;
            }

            _attachmentProvider.DisplayAttachmentList.Remove(selectAttachment);
            await AttachmentDao.FakeDeleteAttachment(selectAttachment.id);
            _task.Attachments = (await AttachmentDao.GetTaskAttachments(_task.TaskId)).ToArray();
            await SyncStatusDao.AddSyncStatus(_task.TaskId);
            NotifyTaskChanged();
        }

        private void OnBackClick(object sender, MouseButtonEventArgs e)
        {
            TaskBackPathGrid.Visibility = Visibility.Collapsed;
            _eventBus.Post(new DetailBackEvent());
        }

        /// <summary>
        /// Drop handler for files dragged onto the pane. Without isPro only the first dropped file
        /// is kept. The rest follows the same limit check, type filter and upload path as the file
        /// dialog, and any exception is shown as a toast.
        /// </summary>
        private async void Attachment_Drag(object sender, DragEventArgs e)
        {
            e.Handled = true;
            try
            {
                if (!Utils.IsNetworkAvailable())
                {
                    _eventBus.Post(new ToastEvent() { ToastText = Utils.GetString("No_Network") });
                    return;
                }
                Array fileNames = (Array)e.Data.GetData(DataFormats.FileDrop);
                if (fileNames != null && fileNames.Length > 0)
                {
                    if (!(bool)Settings.Default["isPro"])
                    {
                        Array array = new string[1];
                        foreach (var fileName in fileNames)
                        {
                            array.SetValue(fileName, 0);
                            fileNames = array;
                            break;
                        }
                    }
                    if (!await CheckAttachmentLimit(fileNames))
                    {
                        return;
                    }
                    foreach (var fileSelected in fileNames)
                    {
                        if (File.Exists(fileSelected.ToString()))
                        {
                            var filePath = fileSelected.ToString();
                            var fileName = fileSelected.ToString().Split('\\').Last();
                            if (AttachmentProvider.GetFileType(fileName) != Constants.AttachmentKind.OTHER)
                            {
                                await UploadAttachment(fileName, filePath);
                            }
                            else
                            {
                                _eventBus.Post(new ToastEvent() { ToastText = Utils.GetString("Attachment_type_Limit") });
                            }
                        }
                    }
                    LoadAttachment();
                    _task.Attachments = (await AttachmentDao.GetTaskAttachments(_task.TaskId)).ToArray();
                    NotifyTaskChanged();
                }
            }
            catch (Exception ex)
            {
                Utils.Toast(ex.Message);
            }
        }

        /// <summary>
        /// Counts the dropped or chosen files that exist and have a supported type, then applies
        /// two limits: the account's remaining attachment count, with isPro choosing between a
        /// limit notice and an upgrade dialog, and the per-task maximum. For example, 3 shown
        /// attachments plus 2 new ones against a task limit of 4 gives 5 &gt; 4 and the upload is
        /// refused.
        /// </summary>
        private async Task<bool> CheckAttachmentLimit(Array fileNames)
        {
            int fileLength = 0;
            foreach (var fileSelected in fileNames)
            {
                if (File.Exists(fileSelected.ToString()) && AttachmentProvider.GetFileType(fileSelected.ToString()) != Constants.AttachmentKind.OTHER)
                {
                    fileLength++;
                }
            }
            if (await Utils.GetResidueAttachmentCount(fileLength) < fileLength)
            {
                if ((bool)Settings.Default["isPro"])
                {
                    new CustomerDialog(Utils.GetString("Limit_Tips"), Utils.GetString("Attachments_Limit"),
                        MessageBoxButton.OK)
                        { Owner = Window.GetWindow(this) }.ShowDialog();
                }
                else
                {
                    new UpgradeProDialog(
                        Utils.GetString("More_Attachments_Title"),
                        Utils.GetString("More_Attachments_Content")
                    )
                    { Owner = Window.GetWindow(this) }.ShowDialog();
                }
                return false;
            }

            var taskAttachmentNumber = (int)await Utils.GetUserLimit(Constants.LimitKind.TaskAttachmentNumber);
            if (_attachmentProvider.DisplayAttachmentList.Count + fileLength > taskAttachmentNumber)
            {
                new CustomerDialog(
                    Utils.GetString("Limit_Tips"),
                    Utils.GetString("Task_Attachments_Limit_Content"),
                    MessageBoxButton.OK) { Owner = Window.GetWindow(this) }.ShowDialog();
                return false;
            }
            
            return true;
        }

        /// <summary>
        /// Retries an upload for the row's attachment id, read back from the database; an id with
        /// no record does nothing.
        /// </summary>
        private async void attachmentUploadGrid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            MorePopup.IsOpen = false;
            if (sender is Grid grid)
            {
                var newAttachment = await AttachmentDao.GetAttachmentById(grid.Tag.ToString());
                if (newAttachment != null)
                {
                    var utils = new AttachmentUploadUtils(_task.ProjectId, _task.TaskId, newAttachment);
                    utils.UpFile();
                }
            }
        }

        /// <summary>
        /// Any left click on the page hides the left project list and closes an open checklist date
        /// dialog.
        /// </summary>
        private void page_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            _eventBus.Post(new MenuEvent { leftProjectListVisibility = Visibility.Collapsed });
            TryCloseChecklistSetDateDialog();
        }

        private void TryCloseChecklistSetDateDialog()
        {
            Checklist.Dismiss();
        }

        /// <summary>
        /// Toggles the add-comment box. The control is built with focus on first use, or simply
        /// shown again afterwards. The top line is shown only when the edit model reports no
        /// comments.
        /// </summary>
        private void CommentClick(object sender, MouseButtonEventArgs e)
        {
            if (AddCommentGrid.Visibility == Visibility.Collapsed)
            {
                var editModel = new CommentEditViewModel();
                if (_addCommentCtrl == null || !_addControlInitialized)
                {
                    TryInitAddCommentCtrl(editModel, true);
                    _addControlInitialized = true;
                }
                else
                {
                    AddCommentGrid.Visibility = System.Windows.Visibility.Visible;
                }
                _addCommentCtrl.FocusInput();
                if (_addCommentCtrl.EditModel == null)
                {
                    _addCommentCtrl.EditModel = new CommentEditViewModel();
                }
                _addCommentCtrl.EditModel.ShowTopLine = _addCommentCtrl.EditModel.CommentCount == 0;
            }
            else
            {
                AddCommentGrid.Visibility = System.Windows.Visibility.Collapsed;
            }
        }

        /// <summary>
        /// While both comment areas are visible, scrolling to within 10 units of the bottom hides
        /// the "recent comment" hint and scrolling anywhere above that shows it again. An offset of
        /// 0 leaves the hint as it is.
        /// </summary>
        private void taskDetailScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            if (AddCommentGrid.Visibility == Visibility.Visible
                && CommentDisplayListPanel.Visibility == Visibility.Visible
                && _commentDisplayCtrl != null)
            {
                if (_addCommentCtrl?.EditModel != null)
                {
                    if (((ScrollViewer)sender).ScrollableHeight - e.VerticalOffset < 10)
                    {
                        _addCommentCtrl.EditModel.ShowRecentComment = false;
                    }
                    else if (e.VerticalOffset > 0)
                    {
                        _addCommentCtrl.EditModel.ShowRecentComment = true;
                    }
                }
            }
        }

        /// <summary>
        /// Selection from a list, a newly added task, a copy in the list and an edited task all
        /// reopen the pane through OnNavigate.
        /// </summary>
        public async void TaskSelect(string taskId, string itemId, TaskSelectType type)
        {
            await OnNavigate(taskId, itemId);
        }

        public async void TaskAdded(object sender, string taskId)
        {
            await OnNavigate(taskId);
        }

        public void OnSearch(object sender, string searchKey)
        {
            HideTaskDetailPage();
        }

        public void OnSearchFilterChanged(object sender, EventArgs e)
        {
            HideTaskDetailPage();
        }

        /// <summary>
        /// Builds the copy from the stored task with a localized suffix on the title, a new sort
        /// order at the end of the project and no assignee, then opens the copy and raises
        /// TaskCopied.
        /// </summary>
        private async void OnCopyClick(object sender, MouseButtonEventArgs e)
        {
            MorePopup.IsOpen = false;

            var newSortOrder = await TaskDao.GetNewTaskSortOrderInProject(_task.ProjectId);

            var taskModel = await ProjectCopyManager.CopyTask(new TaskModel(await TaskDao.GetThinTaskById(_task.TaskId))
            {
                title = _task.Title + " " + Utils.GetString("ProjectCopy"),
                sortOrder = newSortOrder,
                assignee = string.Empty
            }, _task.ProjectId, true);

            await OnNavigate(taskModel.id);
            TaskCopied?.Invoke(this, taskModel);
        }

        /// <summary>
        /// Maps the mouse x position over a 395-unit bar to a percentage and snaps it to a multiple
        /// of 10. x = 260 gives 65, which rounds down to 60; x = 270 gives 68, which rounds up to
        /// 70. Within 2 of the current progress the pointer stays on the current value. A position
        /// left of the page gives a negative value and a negative remainder, so no branch matches
        /// and the pointer is hidden.
        /// </summary>
        private void ProgressPreviewMouseMove(object sender, MouseEventArgs e)
        {
            var realPos = e.GetPosition(this);

            var currentLengthProgress = (int)((realPos.X / 395) * 100);
            var currentTenProgress = -1;
            if (Math.Abs(TaskProgressGrid.GetProgress() - currentLengthProgress) < 2)
            {
                currentTenProgress = TaskProgressGrid.GetProgress();
            }
            else
            {
                var r = currentLengthProgress % 10;
                if (r >= 0 && r <= 5)
                {
                    currentTenProgress = currentLengthProgress - r;
                }
                else if (r >= 6 && r <= 9)
                {
                    currentTenProgress = currentLengthProgress + 10 - r;
                }
            }

            if (currentTenProgress != -1)
            {
                Cursor = Cursors.Hand;
                TaskProgressGrid.SetPointerProgress(currentTenProgress);
            }
            else
            {
                Cursor = Cursors.Arrow;
                TaskProgressGrid.HidePointer();
            }
        }

        private void ProgressMouseLeave(object sender, MouseEventArgs e)
        {
            Cursor = Cursors.Arrow;
            TaskProgressGrid.HidePointer();
        }

        /// <summary>
        /// Saves the pointer's value only when it is not negative and differs from the drawn
        /// progress, animating the bar before the task is stored.
        /// </summary>
        private async void ProgressClick(object sender, MouseButtonEventArgs e)
        {
            var newProgress = TaskProgressGrid.GetPointerProgress();
            var curProgress = TaskProgressGrid.GetProgress();
            if (newProgress >= 0 && newProgress != curProgress)
            {
                await TaskProgressGrid.SetProgress(newProgress, true);
                _task.Progress = newProgress;
                await SaveAndNotify();
            }
        }

        public async void TaskInListCopied(object sender, TaskModel copiedTask)
        {
            await OnNavigate(copiedTask.id);
        }

        public void OnTaskInListDeleted(object sender, string taskId)
        {
            TaskDetailGrid.Visibility = Visibility.Collapsed;
        }

        public void OnTaskMoveTo(string taskId, string from, string to)
        {
            TaskDetailGrid.Visibility = Visibility.Collapsed;
        }

        public async void TaskInListChanged(object sender, string taskId)
        {
            await OnNavigate(taskId);
        }

        /// <summary>
        /// A new quick date dialog is built on each hover. Its choice sets the start date of the
        /// shown task, or of every selected task in batch mode, and the dialog opens preselected on
        /// the current start date when there is one.
        /// </summary>
        QuickDateDialog _quickDateDialog;
        private void ChooseTimeHoverEnter(object sender, MouseEventArgs e)
        {
            _quickDateDialog = new QuickDateDialog();
            _quickDateDialog.DateSelect += async (o, time) =>
            {
                if (!IsInBatchMode())
                {
                    // TaskHelper returns the stored task so the header shows the dates it actually
                    // saved; TaskChanged is raised even when it returns null.
                    var taskModel = await TaskHelper.SetStartDate(_task.TaskId, time);
                    if (taskModel != null)
                    {
                        _task.StartDate = taskModel.startDate;
                        _task.DueDate = taskModel.dueDate;
                        _task.IsAllDay = taskModel.isAllDay;
                        ShowDate(_task);
                    }
                    TaskChanged?.Invoke(this, _task.TaskId);
                }
                else
                {
                    await TaskHelper.BatchSetStartDate(_selectedTaskIds, time);
                    NotifyBatchChanged();
                }
            };
            _quickDateDialog.SetSelected(_task?.StartDate != null ? _task.StartDate.Value : (DateTime?)null);
            _quickDateDialog.Show();
        }

        /// <summary>
        /// Title edits update the model and notify listeners on every change; the task itself is
        /// stored by SaveWhenLostFocus.
        /// </summary>
        private void OnTitleChanged(object sender, string text)
        {
            SetHintVisible(text, TitleHint);
            _task.Title = text;
            TaskTitleChanged?.Invoke(_task.TaskId, text);
        }

        private async void SaveWhenLostFocus(object sender, EventArgs e)
        {
            await SaveAndNotify();
        }

        private void OnContentChanged(object sender, string text)
        {
            SetHintVisible(text, ContentHint);
            _task.Content = text;
            TaskContentChanged?.Invoke(_task.TaskId, text);
        }

        /// <summary>
        /// The description is only stored on the model here; reaching exactly 2048 characters, the
        /// limit set in InitInputViews, shows a toast.
        /// </summary>
        private void OnDescriptionChanged(object sender, string text)
        {
            SetHintVisible(text, DescHint);
            _task.Desc = text;
            if (text.Length == 2048)
            {
                _eventBus.Post(new ToastEvent() {ToastText = Utils.GetString("DescriptionLengthError")});
            }
        }

        /// <summary>
        /// Placeholder hints are shown only while their text is null or empty.
        /// </summary>
        private static void SetHintVisible(string text, UIElement textBlock)
        {
            textBlock.Visibility = string.IsNullOrEmpty(text) ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Ids of the tasks chosen for batch mode; set by OnBatchSelect and cleared by
        /// NotifyBatchChanged.
        /// </summary>
        private List<string> _selectedTaskIds;

        /// <summary>
        /// Enters batch mode for a non-empty selection: a blank text-kind model with no dates is
        /// bound, and it shows as completed only when every selected task has status 2. The static
        /// _task is left unchanged. An empty selection leaves the pane as it is.
        /// </summary>
        public async void OnBatchSelect(object sender, List<string> selected)
        {
            if (selected.Count > 0)
            {
                var model = new TaskDetailViewModel
                {
                    Status = 0,
                    StartDate = null,
                    DueDate = null,
                    IsAllDay = true,
                    Progress = 0,
                    Kind = "TEXT"
                };
                var tasks = await TaskDao.GetThinTaskInBatch(selected);
                if (tasks.Count(task => task.status == 2) == tasks.Count)
                {
                    model.Status = 2;
                }
                DataContext = model;
                ShowDate(model);
                TaskDetailGrid.Visibility = Visibility.Visible;
                BatchTaskGrid.Visibility = Visibility.Visible;
                BatchTaskText.Text = string.Format(Utils.GetString("You_Have_Chosen_Tasks"), selected.Count);
                _selectedTaskIds = selected;
            }
        }

        public void OnBatchChanged(object sender, List<string> taskIds)
        {
            BatchTaskGrid.Visibility = Visibility.Collapsed;
            HideTaskDetailPage();
        }

        /// <summary>
        /// In batch mode the comment and more buttons are disabled by removing their click handlers
        /// and showing the "no" cursor; leaving batch mode adds the handlers back.
        /// </summary>
        private void OnMultiGridVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (BatchTaskGrid.Visibility == Visibility.Visible)
            {
                CommentGrid.Cursor = Cursors.No;
                MoreGrid.Cursor = Cursors.No;
                CommentGrid.MouseLeftButtonUp -= CommentClick;
                MoreGrid.MouseLeftButtonUp -= MoreClick;
            }
            else
            {
                CommentGrid.Cursor = Cursors.Hand;
                MoreGrid.Cursor = Cursors.Hand;
                CommentGrid.MouseLeftButtonUp += CommentClick;
                MoreGrid.MouseLeftButtonUp += MoreClick;
            }
        }

        private void OnContentHintClick(object sender, MouseButtonEventArgs e)
        {
            ContentLinkTextBox.FocusText();
        }
    }
}
