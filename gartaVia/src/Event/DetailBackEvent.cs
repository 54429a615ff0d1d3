/*
 * Defines the message types that parts of the interface exchange, each a small class that carries
 * only what its receiver needs. Some are empty markers whose type alone is the signal, such as
 * LoginSuccessEvent. Others carry hot-key strings, a tag name, toast text, selected tasks, a
 * project or a dragged task's id.
 */
using gartaVia.Models;
using gartaVia.ViewModels;
using System.Collections.ObjectModel;

namespace gartaVia.Event
{
    public class DetailBackEvent { }

    /// <summary>
    /// Page => MainWindow
    /// </summary>
    public class HotKeyEvent
    {
        public string Open_Or_Close_HotKeystring { get; set; }
        public string Add_Task_HotKeystring { get; set; }
    }

    public class MultipleSelectedEvent
    {
        /// <summary>
        /// taskList starts as an empty collection, so a sender can add tasks at once; its public
        /// setter can still replace it or set it to null.
        /// </summary>
        public MultipleSelectedEvent() { taskList = new ObservableCollection<TaskViewModel>(); }

        /// <summary>
        /// 选择的任务列表
        /// </summary>
        public ObservableCollection<TaskViewModel> taskList { get; set; }
    }

    public class TagSelectEvent
    {
        public string tagName { get; set; }
    }

    /// <summary>
    /// DetailPage在Syncpage下面
    /// </summary>
    public class TaskNavigateEvent { }

    public class CalendarCheckInternetEvent { }

    /// <summary>
    /// 切换到日历页面
    /// CalendarPage  => Calendar Icon
    /// => SettingsPage
    /// => SinglePage,
    /// => ProjectSelectPage
    /// => MainWindow
    /// => BubbleWindow
    /// </summary>
    public class CalendarEvent
    {
        public bool isShowCalendar { get; set; }
    }

    public class RefreshListEvent
    {
        /// <summary>
        /// Defaults to false, so a new RefreshListEvent does not force a refresh unless
        /// ForeceRefresh is set.
        /// </summary>
        private bool forceRefresh = false;

        public bool ForeceRefresh
        {
            get { return forceRefresh; }
            set { forceRefresh = value; }
        }
    }

    /// <summary>
    /// 显示Toast
    /// </summary>
    public class ToastEvent
    {
        public string ToastText { get; set; }
    }

    /// <summary>
    /// 登录成功
    /// LoginWindow => MainWindow
    /// </summary>
    public class LoginSuccessEvent { }

    /// <summary>
    /// 选中的项目
    /// </summary>
    public class SelectedProjectEvent
    {
        private ListItemViewModel selected;

        /// <summary>
        /// Selected has a private setter and is assigned only in the constructor, so receivers read
        /// the project given when the event was built.
        /// </summary>
        public ListItemViewModel Selected { get { return selected; } private set { selected = value; } }

        public SelectedProjectEvent(ListItemViewModel selected)
        {
            this.Selected = selected;
        }
    }

    /// <summary>
    /// 开始同步
    /// </summary>
    public class SyncEvent
    {
        /// <summary>
        /// Both the field initializer and the constructor default make IsQuiet true for a
        /// parameterless SyncEvent; only passing false clears it.
        /// </summary>
        public bool IsQuiet = true;
        public SyncEvent(bool isQuiet = true)
        {
            IsQuiet = isQuiet;
        }
    }

    /// <summary>
    /// 任务内容修改
    /// </summary>
    public class TaskContentChangeEvent { }

    /// <summary>
    /// A new instance starts with SelectProject true and SelectProjectTab false.
    /// </summary>
    public class UpdateMenuEvent
    {
        /// <summary>
        /// 选中项目
        /// </summary>
        public bool SelectProject = true;

        /// <summary>
        /// 选中项目tap
        /// </summary>
        public bool SelectProjectTab;
    }

    /// <summary>
    /// 任务拖拽
    /// </summary>
    public class DropEvent
    {
        public string TaskId { get; set; }
        public DropEvent(string taskId)
        {
            this.TaskId = taskId;
        }
    }
}
