/*
 * A WPF page that shows the details of one task and reacts to messages posted on the shared
 * SimpleEventBus. The constructor registers the page with the bus, binds the page's DataContext to
 * reviseTaskModel and sets the reminder and avatar combo box sources. Each event handler moves its
 * work onto the UI thread through Utils.RunOnUIThread before touching controls or task state.
 * Depending on the message, a handler reloads the current task by id and navigates to it again,
 * hides parts of the view, shows the multi-selection view or clears the detail state. New comments
 * are stamped with the current task's ids and the logged-in user's details before they go to
 * CommentManager.
 */
using EventBus;
using gartaVia.Component;
using gartaVia.Models;
using gartaVia.Util;
using gartaVia.ViewModels;
using gartaVia.Views.CustomControl;
using gartaVia.Dal;
using gartaVia.Event;
using gartaVia.Properties;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using gartaVia.Converter;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;

namespace gartaVia.Views
{
  /// <summary>
  /// RightDetailPage.xaml 的交互逻辑
  /// </summary>
  public partial class RightDetailPage : Page, CenterListPage.TaskItemNavigateCallback
    {
        public const string TAG = "RightDetailPage";
        private int addEmptyCheckListNum = 1;
        private int chooseImportancePriority;
        private ObservableCollection<TaskDetailItemViewModel> checkListItems = new ObservableCollection<TaskDetailItemViewModel>();
        private ObservableCollection<AttachmentViewModel> attachmentList = new ObservableCollection<AttachmentViewModel>();
        private int changeNum;
        private TaskModel deltaTaskModel = new TaskModel();
        private int navigateNewNum;
        private int navigateOldNum;
        private SelectTimeDropControl _selectTimeControl;
        private TaskModel originalTask;
        private bool isDeleteData;
        private bool isLoadData;
        private Thread LoadListThread;
        private bool isCheckListTextChanged;
        private bool isEditingTitle;
        private bool isEditingContent;
        private bool isEditingDesc;
        private bool isEditingChecklistItem;

        private String KindShow = "";

        private bool isChanged;

        /// <summary>
        /// True while any of the four editing flags is set; the content-change handler checks this
        /// so it does not reload the task over text the user is still typing.
        /// </summary>
        private bool IsEditing
        {
            get { return isEditingTitle || isEditingContent || isEditingDesc || isEditingChecklistItem; }
        }

        private bool isMouseDownOnDetail;
        SimpleEventBus eventBus = SimpleEventBus.GetDefaultEventBus();
        private ObservableCollection<TaskReminderModel> addTaskReminder = new ObservableCollection<TaskReminderModel>();
        private ObservableCollection<TaskDetailItemModel> taskDetailItemSaveList = new ObservableCollection<TaskDetailItemModel>();
        private ObservableCollection<TaskViewModel> multipleSelectedList;
        private DateTime? multipleDueDate;
        private bool? multipleIsAllDay;
        private bool? multipleIsSameDueDate;
        private bool? multipleIsSameReminder;
        private bool? multipleIsSameRRule;
        private String addTaskRRule = "";
        private string startEditTitle = string.Empty;
        private string startEditContent = string.Empty;
        private CommentDisplayControl _commentDisplayCtrl;
        private AddCommentControl _addCommentCtrl;
        private bool _addControlInitialized;
        private ObservableCollection<AvatarComboxBoxItemViewModel> avatarlist = new ObservableCollection<AvatarComboxBoxItemViewModel>();

        private List<gartaVia.Util.DateParser.HithIndexModel> titleHighIndexList =
            new List<gartaVia.Util.DateParser.HithIndexModel>();
        private List<gartaVia.Util.DateParser.HithIndexModel> contentHighIndexList =
            new List<gartaVia.Util.DateParser.HithIndexModel>();
        private List<gartaVia.Util.DateParser.HithIndexModel> describeHighIndexList =
            new List<gartaVia.Util.DateParser.HithIndexModel>();

        /// <summary>
        /// Built in the field initializer from application resources, so every referenced resource
        /// key must already exist when the page is constructed, or FindResource throws.
        /// </summary>
        private ObservableCollection<ComboBoxItem> defaultChooseRemindPopupComboBoxItemList =
            new ObservableCollection<ComboBoxItem>
            {
                new ComboBoxItem
                {
                    Content = Application.Current.FindResource("Public_None").ToString()
                },
                new ComboBoxItem
                {
                    Content = Application.Current.FindResource("Center_Today").ToString() + "(09:00 AM)"
                },
                new ComboBoxItem { Content = Utils.BuildReminderString(1, Application.Current.FindResource("Public_Day").ToString(), "(09:00 AM)") },
                new ComboBoxItem { Content = Utils.BuildReminderString(3, Application.Current.FindResource("Public_Days").ToString(), "(09:00 AM)") },
                new ComboBoxItem { Content = Utils.BuildReminderString(5, Application.Current.FindResource("Public_Days").ToString(), "(09:00 AM)") },
                new ComboBoxItem { Content = Utils.BuildReminderString(1, Application.Current.FindResource("Public_Week").ToString(), "(09:00 AM)") },
                new ComboBoxItem
                {
                    Content = Application.Current.FindResource("Public_Custom").ToString()
                }
            };
        /// <summary>
        /// Reminder options measured against a set time: on time, 5 minutes, 30 minutes, 1 hour, 1
        /// day, then custom.
        /// </summary>
        private ObservableCollection<ComboBoxItem> hasTimeChooseRemindPopupComboBoxItemList =
            new ObservableCollection<ComboBoxItem>
            {
                new ComboBoxItem
                {
                    Content = Application.Current.FindResource("Center_Ontime").ToString()
                },
                new ComboBoxItem { Content = Utils.BuildReminderString(5, Application.Current.FindResource("Public_Minutes").ToString(), "") },
                new ComboBoxItem { Content = Utils.BuildReminderString(30, Application.Current.FindResource("Public_Minutes").ToString(), "") },
                new ComboBoxItem { Content = Utils.BuildReminderString(1, Application.Current.FindResource("Public_Hour").ToString(), "") },
                new ComboBoxItem { Content = Utils.BuildReminderString(1, Application.Current.FindResource("Public_Day").ToString(), "") },
                new ComboBoxItem
                {
                    Content = Application.Current.FindResource("Public_Custom").ToString()
                }
            };
       

        public RightDetailPage()
        {
            InitializeComponent();
           
            // The picker starts with the default reminder options.
            chooseRemindPopupComboBox.ItemsSource = defaultChooseRemindPopupComboBoxItemList;

            // Registration is what lets the [EventSubscriber] methods below receive posts, so no
            // handler runs for messages posted before the page is constructed.
            eventBus.Register(this);
            // The DataContext takes whatever object reviseTaskModel refers to at this moment;
            // giving the field a new object later does not change the DataContext.
            page.DataContext = reviseTaskModel;
            avatarComboBox.ItemsSource = avatarlist;
        }

        /// <summary>
        /// Fills in a comment's identity, ownership and timestamps, then hands it to CommentManager
        /// and returns the same instance with those fields set.
        /// </summary>
        private async Task<CommentModel> SaveNewAddComment(CommentModel comment)
        {
            comment.id = Utils.GetGuid();
            // The comment belongs to whichever task is shown when the method runs, so
            // reviseTaskModel must be set before it is called.
            comment.taskSid = reviseTaskModel.id;
            comment.projectSid = reviseTaskModel.projectId;
            comment.isMySelf = true;
            comment.status = 0;
            // The author is found by the user name stored in application settings, not by anything
            // on the task.
            var user = await UserDao.QueryUserInfoModelListDBBynameAsync(Settings.Default["LoginUserName"].ToString());
            // Falls back to the account user name when no display name is stored; for example, a
            // null name with username "abc" gives userName "abc".
            comment.userName = user.name == null ? user.username : user.name;
            comment.avatarUrl = user.picture;
            comment.createdTime = DateTime.Now;
            comment.status = 0;
            comment.deleted = 0;
            await CommentManager.Instance.AddComment(comment);
            return comment;
        }

   
        private bool isChangeMode;
        /// <summary>
        /// Kept by SetTaskItemChangeCallback; a new call replaces any earlier callback.
        /// </summary>
        private TaskChangeCallback taskChangeCallback;

        public void SetTaskItemChangeCallback(TaskChangeCallback callback)
        {
            taskChangeCallback = callback;
        }

        private void TryToSync()
        {
            // Asks for a sync straight away, with zero delay.
            eventBus.Post(new SyncEvent(true), TimeSpan.Zero);
        }

        /// <summary>
        /// Reloads the project move list with an empty argument, and only when a task is loaded, so
        /// a list event with no task shown does nothing.
        /// </summary>
        [EventSubscriber]
        public void HandleEvent(ProjectMoveListViewModel projectMoveListViewModel)
        {
            if (reviseTaskModel != null)
            { 
                LoadProjectMoveList("");
            }
        }

        [EventSubscriber]
        public void HandleEvent(HideWindowEvent hideEvent)
        {
            // Only the detail grid is collapsed; task state and the edit flags are left as they
            // are.
            Utils.RunOnUIThread(this.Dispatcher, () =>
            {
                taskDetailGrid.Visibility = Visibility.Collapsed;
            }); ;
        }

        [EventSubscriber]
        public void HandleEvent(MultipleSelectedEvent multipleSelectedEvent) {

            Utils.RunOnUIThread(Dispatcher, () => {
                // A selection of zero or one task is ignored here, so only selections of two or
                // more switch to the multi-selection view.
                if (multipleSelectedEvent.taskList.Count > 1) {
                    UpdateMultipleSelectedView(multipleSelectedEvent.taskList);
                }
            });
        }

        [EventSubscriber]
        public void HandleEvent(ShowDetailBackEvent showDetailBackEvent) {
            Utils.RunOnUIThread(Dispatcher, () => {
                taskBackPathGrid.Visibility = showDetailBackEvent.backVisibility;
            });
        }

        /// <summary>
        /// Reloads the shown task from the database so the view reflects changes made elsewhere.
        /// </summary>
        [EventSubscriber]
        public void HandleEvent(TaskContentChangeEvent completedEvent) {
            Utils.RunOnUIThread(Dispatcher, async () => {
                //#5351 如果用户正在编辑 那么不跳转
                if (!IsEditing && detailMultipleSelectedGrid.Visibility != Visibility.Visible && reviseTaskModel != null) {
                    var newTask = await gartaVia.Dal.TaskDao.QueryTaskListDBByIdAsync(reviseTaskModel.id);
                    // The detail grid is checked again after the query, so if it was hidden while
                    // the query ran, it is not refilled; a task that was deleted and comes back
                    // null is also skipped.
                    if (newTask != null && taskDetailGrid.Visibility == Visibility.Visible) {
                        await onNavigate(newTask, true);
                    }
                }
              
            });
        }

        /// <summary>
        /// String messages are compared exactly and are case-sensitive; any string other than the
        /// three handled here is ignored.
        /// </summary>
        [EventSubscriber]
        public void HandleEvent(String str)
        {
            Utils.RunOnUIThread(Dispatcher, () => {
                if (str == "Logout") {
                    // The current task is cleared first, so handlers that check reviseTaskModel
                    // for null skip their work after logout.
                    reviseTaskModel = null;
                    onClearTrash();
                }
                else if (str == "HideDetail" || str == "Setting") {
                    onClearTrash();
                }
            });
        }
    }
}
