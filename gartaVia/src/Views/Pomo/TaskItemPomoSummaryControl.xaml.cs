using System;
using System.Windows;
using System.Windows.Controls;
using gartaVia.Models;

namespace gartaVia.Views.Pomo
{
    /// <summary>
    /// A task's focus figures on its item: pomodoros done (of those planned) and the time focused.
    /// </summary>
    public partial class TaskItemPomoSummaryControl : UserControl
    {
        public TaskItemPomoSummaryControl()
        {
            InitializeComponent();
        }

        public void SetData(PomodoroSummaryModel summary)
        {
            if (summary == null)
            {
                CountText.Text = DurationText.Text = "";
                return;
            }
            CountText.Text = "🍅 " + summary.count + (summary.estimatedPomo > 0 ? "/" + summary.estimatedPomo : "");
            var time = TimeSpan.FromMinutes(summary.duration);
            DurationText.Text = time.TotalHours >= 1 ? $"{(int)time.TotalHours}h{time.Minutes}m" : $"{time.Minutes}m";
            DurationText.Visibility = summary.duration > 0 ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}
