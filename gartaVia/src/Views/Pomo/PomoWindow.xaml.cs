using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using gartaVia.Dal;
using gartaVia.Models;
using gartaVia.Notifier;
using gartaVia.Properties;
using gartaVia.Util;
using ObdaNo;

namespace gartaVia.Views.Pomo
{
    /// <summary>
    /// The focus timer that App.StartPomo shows: a pomodoro counting down Settings.PomoDuration
    /// minutes with breaks after it, or with Settings.PomoTimer a stopwatch. A finished session is
    /// saved through CalleBex and sent to the server (FocusSync); closing the window stops it.
    /// </summary>
    public partial class PomoWindow : Window
    {
        private readonly DispatcherTimer _timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
        private readonly PomoWindowConfig _config = new PomoWindowConfig { PomoTaskModel = new TaskFocusViewModel() };
        private string _sessionId;
        private bool _timing;
        private DateTime _relaxStart;
        private long _relaxSeconds;

        public PomoWindow()
        {
            InitializeComponent();
            DataContext = _config.PomoTaskModel;
            _config.PomoTaskModel.OnTaskChanged += OnFocusChanged;
            _timer.Tick += (sender, e) => Tick();
            ResetSettings();
        }

        private bool InSession => _config.Status == PomoStatus.Working || _config.Status == PomoStatus.Pause;

        private long PomoSeconds => (long)Settings.Default.PomoDuration * _config.Second;

        /// <summary>
        /// What the session is on; a running session goes on with it from now.
        /// </summary>
        public void SetFocus(string title, string id, bool isHabit)
        {
            _config.PomoTaskModel.SetupTask(id, InSession, isHabit);
            if (!string.IsNullOrEmpty(title))
            {
                _config.PomoTaskModel.Title = title;
            }
        }

        public void SetImmerse(bool immerse)
        {
            _config.IsImmerse = immerse;
            Topmost = immerse;
            WindowState = immerse ? WindowState.Maximized : WindowState.Normal;
        }

        /// <summary>
        /// Starts the focus when it waits for one, else the break when that waits.
        /// </summary>
        public void Start()
        {
            if (_config.Status == PomoStatus.WaitingWork)
            {
                StartWork();
            }
            else if (_config.Status == PomoStatus.WaitingRelax)
            {
                StartRelax();
            }
        }

        /// <summary>
        /// Takes the settings again (PomoSettingsWindow changed them); a running session keeps its own.
        /// </summary>
        public void ResetSettings()
        {
            if (!InSession)
            {
                _timing = Settings.Default.PomoTimer;
            }
            Refresh();
        }

        private async void StartWork()
        {
            var now = DateTime.Now;
            _timing = Settings.Default.PomoTimer;
            _sessionId = Guid.NewGuid().ToString("N");
            _config.StartTime = now;
            _config.Status = PomoStatus.Working;
            _config.PieceHandler.Start(new FocusPieceModel { Id = _config.PomoTaskModel.FocusId, IsHabit = _config.PomoTaskModel.IsHabit }, now);
            StartProgress(_timing ? 0 : PomoSeconds);
            _timer.Start();
            Refresh();
            await Log("start", now);
        }

        private async void Pause()
        {
            var now = DateTime.Now;
            _config.PauseTime = now;
            _config.PieceHandler.Pause(now);
            _config.Status = PomoStatus.Pause;
            Progress.Reset();
            Refresh();
            await Log("pause", now);
        }

        private async void Continue()
        {
            var now = DateTime.Now;
            _config.PieceHandler.Resume(now);
            _config.Status = PomoStatus.Working;
            StartProgress(_timing ? 0 : PomoSeconds - _config.PieceHandler.GetFocusSeconds(now));
            Refresh();
            await Log("continue", now);
        }

        private async void FinishWork()
        {
            var now = DateTime.Now;
            _config.PieceHandler.Stop(now);
            _timer.Stop();
            Progress.Reset();
            if (!_timing)
            {
                _config.PomoCount = _config.LastPomoCompleteTime.Date == now.Date ? _config.PomoCount + 1 : 1;
                _config.LastPomoCompleteTime = now;
            }
            _config.Status = _timing ? PomoStatus.WaitingWork : PomoStatus.WaitingRelax;
            Refresh();
            await Log("finish", now);
            await SaveSession(now);
            if (_config.Status == PomoStatus.WaitingRelax && Settings.Default.AutoBreak)
            {
                StartRelax();
            }
        }

        /// <summary>
        /// A pomodoro given up before its end is not saved as a focus.
        /// </summary>
        private async void Exit()
        {
            var now = DateTime.Now;
            _config.PieceHandler.Stop(now);
            _timer.Stop();
            Progress.Reset();
            _config.Status = PomoStatus.WaitingWork;
            Refresh();
            await Log("exit", now);
            await FocusSync.Push();
        }

        private void StartRelax()
        {
            var every = Math.Max(1, Settings.Default.LongBreakEvery);
            var minutes = _config.PomoCount % every == 0 ? Settings.Default.LongBreakDuration : Settings.Default.ShortBreakDuration;
            _relaxSeconds = (long)minutes * _config.Second;
            _relaxStart = DateTime.Now;
            _config.Status = PomoStatus.Relaxing;
            StartProgress(_relaxSeconds);
            _timer.Start();
            Refresh();
        }

        private void EndRelax()
        {
            _timer.Stop();
            Progress.Reset();
            _config.Status = PomoStatus.WaitingWork;
            Refresh();
            if (Settings.Default.AutoNextPomo)
            {
                StartWork();
            }
        }

        private void Tick()
        {
            var now = DateTime.Now;
            if (_config.Status == PomoStatus.Working && !_timing && _config.PieceHandler.GetFocusSeconds(now) >= PomoSeconds)
            {
                FinishWork();
            }
            else if (_config.Status == PomoStatus.Relaxing && (now - _relaxStart).TotalSeconds >= _relaxSeconds)
            {
                EndRelax();
            }
            else
            {
                Refresh();
            }
        }

        private void StartProgress(long seconds)
        {
            Progress.Reset();
            if (seconds > 0)
            {
                Progress.Config(seconds);
                Progress.StartPomo();
            }
        }

        private void Refresh()
        {
            var now = DateTime.Now;
            var status = _config.Status;
            _config.CurrentSeconds = status == PomoStatus.Relaxing
                ? Math.Max(0, _relaxSeconds - (now - _relaxStart).TotalSeconds)
                : InSession
                    ? _timing ? _config.PieceHandler.GetFocusSeconds(now) : Math.Max(0, PomoSeconds - _config.PieceHandler.GetFocusSeconds(now))
                    : _timing ? 0 : PomoSeconds;
            var time = TimeSpan.FromSeconds(Math.Round(_config.CurrentSeconds));
            TimeText.Text = time.TotalHours >= 1 ? time.ToString(@"h\:mm\:ss") : time.ToString(@"mm\:ss");
            CountText.Text = string.Format((string)FindResource("PomoCountToday"), _config.LastPomoCompleteTime.Date == now.Date ? _config.PomoCount : 0);
            StartButton.Visibility = status == PomoStatus.WaitingWork || status == PomoStatus.WaitingRelax ? Visibility.Visible : Visibility.Collapsed;
            PauseButton.Visibility = status == PomoStatus.Working ? Visibility.Visible : Visibility.Collapsed;
            ContinueButton.Visibility = status == PomoStatus.Pause ? Visibility.Visible : Visibility.Collapsed;
            StopButton.Visibility = status == PomoStatus.WaitingWork ? Visibility.Collapsed : Visibility.Visible;
        }

        private void OnFocusChanged(object sender, FocusPieceModel focus)
        {
            var now = DateTime.Now;
            _config.PieceHandler.Switch(focus, now);
            _ = Log("focus", now);
        }

        private async Task Log(string op, DateTime time)
        {
            await FocusSync.AddOption(new FocusOptionModel
            {
                id = Guid.NewGuid().ToString("N"),
                oId = _sessionId,
                oType = _timing ? 1 : 0,
                op = op,
                duration = _timing ? 0 : Settings.Default.PomoDuration,
                firstFocusId = _config.PieceHandler.Pieces.FirstOrDefault()?.Id,
                focusOnId = _config.PomoTaskModel.FocusId,
                focusOnTitle = _config.PomoTaskModel.Title,
                focusOnType = _config.PomoTaskModel.IsHabit ? 1 : 0,
                pomoCount = _config.PomoCount,
                time = time
            });
        }

        /// <summary>
        /// Keeps the session through CalleBex, adds its time to each task's pomodoro summary and
        /// sends the logged operations to the server.
        /// </summary>
        private async Task SaveSession(DateTime end)
        {
            var save = new FocusDataSaveModel
            {
                Id = _sessionId,
                StartDate = _config.StartTime,
                EndDate = end,
                type = _timing ? 1 : 0,
                UserId = Settings.Default.LoginUserId,
                PieceList = _config.PieceHandler.ToJson()
            };
            var spans = await save.GetPomoTaskModels();
            await CalleBex.BaseDao<FocusDataSaveModel>.InsertAsync(save);
            var taskIds = new List<string>();
            foreach (var task in spans.Where(s => !string.IsNullOrEmpty(s.TaskId) && s.TaskId != PomoHelper.StartPause).GroupBy(s => s.TaskId))
            {
                var summary = await PomoSummaryDao.GetPomoByTaskId(task.Key)
                              ?? new PomodoroSummaryModel { userId = Settings.Default.LoginUserId, taskId = task.Key };
                summary.duration += (long)task.Sum(s => (s.EndTime - s.StartTime).TotalMinutes);
                summary.count += save.type == 0 ? 1 : 0;
                await PomoSummaryDao.UpdateOrInsertModelListDbAsync(summary);
                taskIds.Add(task.Key);
                DataChangedNotifier.NotifyPomoChanged(task.Key);
            }
            TaskChangeNotifier.NotifyPomoAdded(taskIds);
            await FocusSync.Push();
        }

        private void OnStartClick(object sender, RoutedEventArgs e)
        {
            Start();
        }

        private void OnPauseClick(object sender, RoutedEventArgs e)
        {
            Pause();
        }

        private void OnContinueClick(object sender, RoutedEventArgs e)
        {
            Continue();
        }

        /// <summary>
        /// A stopwatch stops with its time saved; a pomodoro is given up; a break is skipped.
        /// </summary>
        private void OnStopClick(object sender, RoutedEventArgs e)
        {
            if (InSession)
            {
                if (_timing)
                {
                    FinishWork();
                }
                else
                {
                    Exit();
                }
            }
            else
            {
                EndRelax();
            }
        }

        private void OnSettingsClick(object sender, RoutedEventArgs e)
        {
            new PomoSettingsWindow { Owner = this }.ShowDialog();
        }

        private void OnStatisticsClick(object sender, RoutedEventArgs e)
        {
            new StatisticWindow { Owner = this }.Show();
        }

        private void OnWindowClosing(object sender, CancelEventArgs e)
        {
            if (InSession)
            {
                OnStopClick(sender, null);
            }
            _timer.Stop();
            Progress.Reset();
        }
    }
}
