/*
 * Hosts a vertically scrolling week grid, with a 62-unit time line in column 0 and seven day cells
 * in columns 1 to 7, each built from one view model. Events raised by the day cells are relayed
 * outward through this control's own events, so a parent only has to subscribe here. While the
 * pointer moves during a drag, TryScrollOnEdge starts or stops repeated short scroll animations
 * when the pointer enters the top or bottom edge band. When each animation step completes, it
 * clears the _scrolling flag and starts the next step while the matching direction flag stays set.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Animation;
using gartaVia.Util;

namespace gartaVia.Views.Calendar
{
    /// <summary>
    /// WeekScrollSection.xaml 的交互逻辑
    /// </summary>
    public partial class WeekScrollSection
    {
        public event DragCellDelegate CellDrag;

        /// <summary>
        /// Raised when a day cell asks whether a drag may begin; with no subscriber, CheckDragCell
        /// allows it.
        /// </summary>
        public event Func<bool> CanDragCell;

        public event EventHandler CellHandleDrag;

        public event EventHandler<Models.TimeDataModel> CellHandleDrop;

        public event EventHandler DetailOpen;

        public event EventHandler DetailClose;

        public double ScrollOffset => TaskScrollViewer.VerticalOffset;

        /// <summary>
        /// Height of the top and bottom bands in which a moving pointer triggers edge scrolling.
        /// </summary>
        private const int EdgeOffset = 24;
        /// <summary>
        /// Distance moved by each 32 ms animation step, which gives about 1125 units per second of
        /// continuous scrolling.
        /// </summary>
        private const int EdgeScrollStep = 36;
        /// <summary>
        /// Reused for every scroll step; Scroll replaces its animation child each time it runs.
        /// </summary>
        private readonly Storyboard _scrollStoryboard = new Storyboard();
        /// <summary>
        /// Delays the start of upward scrolling by 650 ms; its Elapsed event is raised off the UI
        /// thread.
        /// </summary>
        private readonly System.Timers.Timer _startScrollUpTimer = new System.Timers.Timer(650);
        /// <summary>
        /// Set while a step animation runs, so Scroll ignores new requests until a completion
        /// handler clears it.
        /// </summary>
        private bool _scrolling;
        private bool _scrollingUp;
        private bool _scrollingDown;
        /// <summary>
        /// Pointer Y from the previous TryScrollOnEdge call, used to find the direction of movement
        /// and whether the pointer was inside an edge band.
        /// </summary>
        private double _currentOffset;

        public WeekScrollSection()
        {
            InitializeComponent();
        }

        public void Setup(List<WeekDayCellViewModel> data)
        {
            // The grid is rebuilt from scratch, and the time line is added before the day cells so
            // it takes child index 0, which Reload relies on.
            ClearCells();
            SetupTimeLine();

            SetupDayCells(data);
            ScrollToTime();
        }

        public void Reload(List<WeekDayCellViewModel> data)
        {
            // Reload reuses the existing cells, so it needs an earlier Setup with seven entries;
            // any other count is ignored.
            if (data == null || data.Count != 7) return;
            for (int i = 0; i < data.Count; i++)
            {
                // Index i + 1 skips the time line at child index 0.
                var cell = (WeekDayCell)TaskSection.Children[i + 1];
                cell.DataContext = data[i];
                cell.Reload();
            }
        }

        private void ClearCells()
        {
            TaskSection.Children.Clear();
            TaskSection.ColumnDefinitions.Clear();
        }

        private void SetupDayCells(IReadOnlyList<WeekDayCellViewModel> data)
        {
            // Exactly seven view models are needed; otherwise no day columns are created and only
            // the time line remains.
            if (data == null || data.Count != 7) return;
            for (int i = 0; i < data.Count; i++)
            {
                TaskSection.ColumnDefinitions.Add(new ColumnDefinition());
                var cell = new WeekDayCell(data[i]);
                // Removing each handler before adding it keeps it attached only once per cell.
                cell.CellDrag -= OnTaskCellDrag;
                cell.CellDrag += OnTaskCellDrag;
                cell.CanDragCell -= CheckDragCell;
                cell.CanDragCell += CheckDragCell;
                cell.HandleDrag -= OnHandleDrag;
                cell.HandleDrag += OnHandleDrag;
                cell.HandleDrop -= OnHandleDrop;
                cell.HandleDrop += OnHandleDrop;
                TaskSection.Children.Add(cell);
                Grid.SetColumn(cell, i + 1);
            }
        }

        private void OnMouseLeftUp(object sender, MouseButtonEventArgs e)
        {
            NotifyMouseLeftUp(e);
        }

        private void NotifyMouseLeftUp(MouseEventArgs arg)
        {
            // Every day cell receives the mouse-up so it can decide whether to add a spanning
            // task; the cast skips the time line.
            foreach (var child in TaskSection.Children)
            {
                (child as WeekDayCell)?.TryAddSpanTask(arg);
            }
        }

        public void OnTitleChanged(string taskId, string itemId, string title)
        {
            // Sets the title on every matching task view model in every day cell, so a task shown
            // on several days changes everywhere.
            for (int i = 0; i < TaskSection.Children.Count; i++)
            {
                var cell = TaskSection.Children[i] as WeekDayCell;
                if (cell != null)
                {
                    foreach (var taskCellViewModel in ((WeekDayCellViewModel)cell.DataContext).Cells)
                    {
                        if (taskCellViewModel.TaskId == taskId && taskCellViewModel.ItemId == itemId)
                        {
                            taskCellViewModel.Title = title;
                        }
                    }
                }
            }
        }

        private void OnHandleDrop(object sender, Models.TimeDataModel e)
        {
            CellHandleDrop?.Invoke(this, e);
        }

        private void OnHandleDrag(object sender, EventArgs e)
        {
            CellHandleDrag?.Invoke(this, e);
        }

        private bool CheckDragCell()
        {
            return CanDragCell == null || CanDragCell.Invoke();
        }

        private void ScrollToTime()
        {
            // Only auto-scrolls while the view is still at the top, which keeps a position the
            // user already chose.
            if (TaskScrollViewer.VerticalOffset > 0) return;

            // Aims 150 minutes before the current time. For example, at 10:00 this gives 600 − 150
            // = 450 minutes and an offset of 450 / 1440 × 2112 = 660; before 02:30 the result is
            // not positive and nothing scrolls.
            var totalMinutes = (DateTime.Now - DateTime.Today).TotalMinutes - 150;
            if (totalMinutes > 0)
            {
                var offset = totalMinutes / 1440 * 2112;
                TaskScrollViewer.ScrollToVerticalOffset(offset);
            }
        }

        public void Scroll(bool isUp, EventHandler completedHandler)
        {
            // Steps only run while the left button is held, so releasing it ends the chain at the
            // next step; a step that is still running blocks a new one.
            if (_scrolling || Mouse.LeftButton != MouseButtonState.Pressed) return;

            var animation = new DoubleAnimation
            {
                From = TaskScrollViewer.VerticalOffset,
                To = TaskScrollViewer.VerticalOffset + (isUp ? -EdgeScrollStep : EdgeScrollStep),
                Duration = new Duration(TimeSpan.FromMilliseconds(32))
            };

            _scrollStoryboard.Children.Clear();
            _scrollStoryboard.Children.Add(animation);
            Storyboard.SetTarget(animation, TaskScrollViewer);
            // ScrollViewer.VerticalOffset is read-only, so the step animates the attached
            // ScrollAnimationBehavior property on the viewer instead.
            Storyboard.SetTargetProperty(animation, new PropertyPath(ScrollAnimationBehavior.VerticalOffsetProperty));
            // Removing the handler first keeps it from being attached twice across repeated steps.
            _scrollStoryboard.Completed -= completedHandler;
            _scrollStoryboard.Completed += completedHandler;
            _scrollStoryboard.Begin();
            _scrolling = true;
        }

        private void OnTaskCellDrag(TaskCellViewModel model, MouseEventArgs e)
        {
            CellDrag?.Invoke(model, e);
        }

        public double GetHorizontalOffset(FrameworkElement element, MouseEventArgs e)
        {
            // X is measured from this control's left edge, time line included, and mapped by
            // GeoHelper with the width of one of seven day columns; the result is then shifted by
            // 2.
            var x = e.GetPosition(this).X;
            return GeoHelper.CalHorizontalOffset(x, GeoHelper.GetWeekColumnWidth(ActualWidth, 7)) - 2;
        }

        private void SetupTimeLine()
        {
            TaskSection.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(62) });
            var timeLine = new TimeLine();
            TaskSection.Children.Add(timeLine);
            Grid.SetColumn(timeLine, 0);
        }

        public double GetCellWidth()
        {
            return GeoHelper.GetWeekColumnWidth(ActualWidth, 7);
        }

        private void TryStartScrollUp()
        {
            // The flag is set at once so the timer callback can tell the request is still wanted;
            // StopScrollUp clears it.
            _scrollingUp = true;
            _startScrollUpTimer.Start();
            _startScrollUpTimer.Elapsed -= OnStartScrollElapsed;
            _startScrollUpTimer.Elapsed += OnStartScrollElapsed;
        }

        private void OnStartScrollElapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // Fires once: it detaches and stops the timer, then starts scrolling on the UI thread
            // only if no stop came during the 650 ms wait.
            _startScrollUpTimer.Elapsed -= OnStartScrollElapsed;
            _startScrollUpTimer.Stop();
            if (_scrollingUp)
            {
                Util.Utils.RunOnUiThread(Dispatcher, StartScrollUp);
            }
        }

        private void StartScrollUp()
        {
            _scrollingUp = true;
            Scroll(true, ScrollUpCompletedHandler);
        }

        private void StopScrollUp()
        {
            _scrollingUp = false;
            _startScrollUpTimer.Stop();
            _startScrollUpTimer.Elapsed -= OnStartScrollElapsed;
        }

        private void ScrollUpCompletedHandler(object sender, EventArgs e)
        {
            _scrolling = false;
            // Starts the next step while the up flag is set, until the flag clears or the button
            // is released.
            if (_scrollingUp)
            {
                Scroll(true, ScrollUpCompletedHandler);
            }
        }

        public void StartScrollDown()
        {
            // Unlike upward scrolling, downward scrolling starts without a delay.
            _scrollingDown = true;
            Scroll(false, ScrollDownCompletedHandler);
        }

        public void StopScrollDown()
        {
            _scrollingDown = false;
        }

        private void ScrollDownCompletedHandler(object sender, EventArgs e)
        {
            _scrolling = false;
            if (_scrollingDown)
            {
                Scroll(false, ScrollDownCompletedHandler);
            }
        }

        public void TryScrollOnEdge(MouseEventArgs e)
        {
            var y = e.GetPosition(this).Y;
            // Moving down cancels upward scrolling and moving up cancels downward scrolling; a
            // pointer that has not moved changes nothing here.
            if (y > _currentOffset)
            {
                if (_scrollingUp)
                {
                    StopScrollUp();
                }
            }
            else if (y < _currentOffset)
            {
                if (_scrollingDown)
                {
                    StopScrollDown();
                }
            }

            // The band test uses the previous Y. For example, a previous Y of 10 and a new Y of 5
            // means the pointer is moving up inside the top 24 units, so upward scrolling is
            // requested after the timer delay; leaving the band stops it.
            if (_currentOffset >= 0 && _currentOffset <= EdgeOffset)

            {
                if (y < _currentOffset)
                {
                    TryStartScrollUp();
                }
            }
            else
            {
                StopScrollUp();
            }
            // For the bottom band with ActualHeight 500, a previous Y of 490 and a new Y of 495
            // start downward scrolling at once.
            if (_currentOffset >= ActualHeight - EdgeOffset && _currentOffset <= ActualHeight)
            {
                if (y > _currentOffset)
                {
                    StartScrollDown();
                }
            }
            else
            {
                StopScrollDown();
            }
            // Stored last so the next call compares against this position.
            _currentOffset = y;
        }
    }
}
