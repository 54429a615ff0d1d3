/*
 * Draws focus-session progress by widening a bar. A 100 ms timer fires off the UI thread, hops
 * onto the Dispatcher, and sets the bar width to the elapsed share of the configured duration.
 * Call Config with seconds, then StartPomo. The timer stops itself when the bar is full or when no
 * positive duration is set, and Reset stops it and empties the bar.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using gartaVia.Util;

namespace gartaVia.Views.Pomo
{
    /// <summary>
    /// PomoProgress.xaml 的交互逻辑
    /// </summary>
    public partial class PomoProgress : UserControl
    {
        private const int Interval = 100;

        private readonly System.Timers.Timer _pomoTimer = new System.Timers.Timer(Interval);

        public PomoProgress()
        {
            InitializeComponent();
            _pomoTimer.Elapsed += SyncProgress;
        }

        private long _pomoDurationInMills;

        private DateTime _pomoStartTime = DateTime.Now;

        private void SyncProgress(object sender, System.Timers.ElapsedEventArgs e)
        {
            Utils.RunOnUiThread(Dispatcher, () =>
            {
                if (_pomoDurationInMills <= 0)
                {
                    _pomoTimer.Stop();
                    return;
                }
                // For example, a duration of 1500 s gives 1,500,000 ms; after 750,000 ms the
                // progress is 0.5, so the bar is half of ActualWidth.
                var progress = 1d * (DateTime.Now - _pomoStartTime).TotalMilliseconds / (1d * _pomoDurationInMills);
                if (progress < 1d)
                {
                    ProgressBar.Width = ActualWidth * progress;
                }
                else
                {
                    ProgressBar.Width = ActualWidth;
                    _pomoTimer.Stop();
                }
            });
        }

        public void Config(long duration)
        {
            _pomoDurationInMills = duration * 1000;
        }

        public void Reset()
        {
            _pomoTimer.Stop();
            ProgressBar.Width = 0;
        }

        public void StartPomo()
        {
            _pomoStartTime = DateTime.Now;
            // StartPomo does not clear the width, so call Reset first to restart from an empty
            // bar.
            _pomoTimer.Start();
        }

        public void SetProgressColor(Brush color)
        {
            ProgressBar.Fill = color;
        }
    }
}
