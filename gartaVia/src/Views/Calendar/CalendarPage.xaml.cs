/*
 * Hosts a calendar page in which a head bar drives either a month view or a week view, plus an
 * optional task-arrangement panel. Head-bar commands (next, last, today, date pick, filter
 * toggles) go through Navigate(), which picks whichever view is visible. The chosen mode and the
 * panel's visibility are saved to application settings and restored when the page loads. Tasks
 * added to the panel are registered with both views, so they can be dragged onto either one.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using gartaVia.Models;

namespace gartaVia.Views.Calendar
{
    /// <summary>
    /// CalendarPage.xaml 的交互逻辑
    /// </summary>
    public partial class CalendarPage : Page
    {
        public event EventHandler TaskChanged;

        public CalendarPage()
        {
            InitializeComponent();
            // Handlers are attached in the constructor, before OnPageLoaded restores the saved
            // mode and panel state.
            InitEvents();
        }

        private void InitArrangePanel()
        {
            ArrangePanel.Visibility = Properties.Settings.Default.ShowArrangePanel
                    ? Visibility.Visible
                    : Visibility.Collapsed;
            // Only ShowArrangePanel subscribes to the panel's events and calls LoadTask, so
            // setting Visibility alone would leave the panel empty.
            if (ArrangePanel.Visibility == Visibility.Visible) ShowArrangePanel();
        }

        private void InitEvents()
        {
            InitHeadEvents();
            InitMonthEvents();
            InitWeekEvents();
        }

        private void InitHeadEvents()
        {
            // Every subscription is removed before it is added, so calling these init methods
            // again never makes a handler run twice per event.
            HeadView.SwitchWeek -= OnSwitchWeek;
            HeadView.SwitchWeek += OnSwitchWeek;
            HeadView.SwitchMonth -= OnSwitchMonth;
            HeadView.SwitchMonth += OnSwitchMonth;
            HeadView.ArrangeTask -= OnArrangeTask;
            HeadView.ArrangeTask += OnArrangeTask;
            HeadView.Next -= MoveNext;
            HeadView.Next += MoveNext;
            HeadView.Last -= MoveLast;
            HeadView.Last += MoveLast;
            HeadView.Today -= GotoToday;
            HeadView.Today += GotoToday;
            HeadView.DateSelect -= GotoDate;
            HeadView.DateSelect += GotoDate;
            // All four display toggles just reload whichever view is currently visible.
            HeadView.ShowCompletedChanged -= Reload;
            HeadView.ShowCompletedChanged += Reload;
            HeadView.ShowSubtasksChanged -= Reload;
            HeadView.ShowSubtasksChanged += Reload;
            HeadView.ShowRepeatCirclesChanged -= Reload;
            HeadView.ShowRepeatCirclesChanged += Reload;
            HeadView.ProjectFilterChanged -= Reload;
            HeadView.ProjectFilterChanged += Reload;
            ArrangePanel.Close -= CloseArrangePanel;
            ArrangePanel.Close += CloseArrangePanel;
        }

        private void InitWeekEvents()
        {
            // Each view may start a drag only while it is the visible one, so the collapsed view
            // ignores drags.
            WeekView.CanDrag -= CheckWeekCanDrag;
            WeekView.CanDrag += CheckWeekCanDrag;
            WeekView.TaskDrop -= OnTaskDrop;
            WeekView.TaskDrop += OnTaskDrop;
            WeekView.GetDraggableWidth -= GetDragAreaWidth;
            WeekView.GetDraggableWidth += GetDragAreaWidth;
        }

        private void InitMonthEvents()
        {
            MonthView.TaskDrop -= OnTaskDrop;
            MonthView.TaskDrop += OnTaskDrop;
            MonthView.CanDrag -= CheckMonthCanDrag;
            MonthView.CanDrag += CheckMonthCanDrag;
            MonthView.PivotDateChanged -= OnMonthPivotDateChanged;
            MonthView.PivotDateChanged += OnMonthPivotDateChanged;
            MonthView.GetDraggableWidth -= GetDragAreaWidth;
            MonthView.GetDraggableWidth += GetDragAreaWidth;
        }

        /// <summary>
        /// Visibility is checked once, before the 100 ms wait. After the wait the panel reloads
        /// whatever its state is then.
        /// </summary>
        public async void DelayReloadArrangePanel()
        {
            if (ArrangePanel.Visibility == Visibility.Visible)
            {
                await System.Threading.Tasks.Task.Delay(100);
                ArrangePanel.Reload();
            }
        }

        private void GotoDate(object sender, DateTime e)
        {
            // Forwards the date picked in the head bar to the visible view.
            Navigate().GoTo(e);
        }

        private bool CheckWeekCanDrag()
        {
            return WeekView.Visibility == Visibility.Visible;
        }

        private bool CheckMonthCanDrag()
        {
            return MonthView.Visibility == Visibility.Visible;
        }

        private void CloseArrangePanel(object sender, EventArgs e)
        {
            // Unlike HideArrangePanel, closing from the panel itself also saves the hidden state.
            ArrangePanel.Visibility = Visibility.Collapsed;
            SaveArrangePanelStatus();
        }

        //拖放任务到其它日期
        private void OnTaskDrop(object sender, EventArgs e)
        {
            // Both views raise TaskDrop. The panel reloads after every drop, so its task list
            // reflects the moved task.
            ArrangePanel.Reload();
        }

        public void Reload(object sender, EventArgs e)
        {
            Navigate().Reload();
        }

        private void OnMonthPivotDateChanged(object sender, DateTime date)
        {
            // Keeps the head bar's pivot in step with the month view, so switching to week mode
            // opens at the same date.
            HeadView.PivotDate = date;
        }

        public DateTime GotoToday()
        {
            // The head pivot is reset first, then the visible view moves to today and reports the
            // date it shows.
            HeadView.PivotDate = DateTime.Today;
            return Navigate().Today();
        }

        private DateTime MoveLast()
        {
            return Navigate().Last();
        }

        private DateTime MoveNext()
        {
            return Navigate().Next();
        }

        /// <summary>
        /// Navigate, ArrangeTask and GetCurrentCalendar share one rule: MonthView if it is visible,
        /// otherwise WeekView, which is also returned when both views are collapsed.
        /// </summary>
        private INavigate Navigate()
        {
            if (MonthView.Visibility == Visibility.Visible) return MonthView;
            return WeekView;
        }

        private IArrangeTask ArrangeTask()
        {
            if (MonthView.Visibility == Visibility.Visible) return MonthView;
            return WeekView;
        }

        private void OnArrangeTask(object sender, EventArgs e)
        {
            ShowOrHideArrangePanel();
        }

        private void ShowOrHideArrangePanel()
        {
            if (ArrangePanel.Visibility== Visibility.Visible)
            {
                HideArrangePanel();
            }
            else
            {
                ShowArrangePanel();
            }
            // Saving after the toggle records the new state, e.g. visible → hidden stores false.
            SaveArrangePanelStatus();
        }

        private void ShowArrangePanel()
        {
            ArrangePanel.Visibility = Visibility.Visible;
            // Both events are subscribed before LoadTask, so any TaskAdded raised while loading
            // reaches SetupDragEvents.
            ArrangePanel.TaskAdded -= SetupDragEvents;
            ArrangePanel.TaskAdded += SetupDragEvents;
            ArrangePanel.DragMove -= PanelDragMove;
            ArrangePanel.DragMove += PanelDragMove;
            ArrangePanel.LoadTask();
        }

        private void HideArrangePanel()
        {
            ArrangePanel.Visibility = Visibility.Collapsed;
        }

        //显示或隐藏安排窗口的状态存到设置中
        private void SaveArrangePanelStatus()
        {
            Properties.Settings.Default.ShowArrangePanel = ArrangePanel.Visibility==Visibility.Visible;
            Properties.Settings.Default.Save();
        }

        //拖放到任务安排窗口中
        private void PanelDragMove(object sender, MouseEventArgs e)
        {
            // Mouse movement while dragging from the panel is handed to the visible view to
            // position its popup.
            ArrangeTask().MovePopup(e);
        }

        //添加任务安排窗口中的拖动事件
        private void SetupDragEvents(object sender, TaskBar taskBar)
        {
            // Each panel task is registered with both views, so it stays draggable after the mode
            // is switched.
            MonthView.RegisterTask(sender, taskBar);
            WeekView.RegisterTask(sender, taskBar);
        }



        //切换月视图
        private void OnSwitchMonth(object sender, EventArgs e)
        {
            SwitchMonth();
        }

        //切换周视图
        private void OnSwitchWeek(object sender, EventArgs e)
        {
            SwitchWeek();
        }

        private void SwitchMonth()
        {
            // CalendarMode 0 means month and 1 means week. LoadDefault treats any value other than
            // 0 as week.
            Properties.Settings.Default.CalendarMode = 0;
            Properties.Settings.Default.Save();
            MonthView.Visibility = Visibility.Visible;
            WeekView.Visibility = Visibility.Collapsed;
            // Opening at the head bar's pivot keeps the same date across mode switches.
            MonthView.GoTo(HeadView.PivotDate);
        }

        private void SwitchWeek()
        {
            Properties.Settings.Default.CalendarMode = 1;
            Properties.Settings.Default.Save();
            WeekView.Visibility = Visibility.Visible;
            MonthView.Visibility = Visibility.Collapsed;
            WeekView.GoTo(HeadView.PivotDate);
        }

        /// <summary>
        /// 获取拖放区域宽度
        /// </summary>
        private double GetDragAreaWidth()
        {
            // Both views receive the page's full width as their drag area, not their own width.
            return ActualWidth;
        }

        private void LoadDefault()
        {
            InitArrangePanel();
            // The panel is restored before the view mode, then the saved mode selects which view
            // is shown and navigated.
            if (Properties.Settings.Default.CalendarMode == 0)
                SwitchMonth();
            else
                SwitchWeek();
        }

        private void OnPageLoaded(object sender, EventArgs e)
        {
            LoadDefault();
        }

        public ICalendarView GetCurrentCalendar()
        {
            if (MonthView.Visibility == Visibility.Visible) return MonthView;
            return WeekView;
        }

        public void NotifyArrangeTitleChanged(string taskId, string title)
        {
            // Title changes are dropped while the panel is hidden. Showing it later calls
            // LoadTask, which loads the current titles.
            if (ArrangePanel.Visibility == Visibility.Visible)
            {
                ArrangePanel.TaskTitleChanged(taskId, title);
            }
        }
    }
}
