/*
 * A WPF user control that shows or edits the estimated pomodoro count for one task. InitData must
 * be called first: it switches between estimate-editing mode and detail mode, stores the task id,
 * and binds either the stored summary or a new zeroed one as DataContext. Saving by button or
 * Enter parses the text box, writes the estimate through TaskService only when it differs from the
 * loaded value, then raises Save. Cancel, Escape and starting a pomo raise Cancel. Typed input is
 * limited to parseable integers and clamped to 0–30 after a short delay.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using gartaVia.Dal;
using gartaVia.Service;
using gartaVia.Util;

namespace gartaVia.Views.Pomo
{
    /// <summary>
    /// Interaction logic for TaskPomoSettings.xaml
    /// </summary>
    public partial class TaskPomoSettings : UserControl
    {
        /// <summary>
        /// Estimate as loaded by InitData; TrySaveAndClose compares the edited value against it to
        /// skip an unchanged write.
        /// </summary>
        private int _originalEstimatedCount;
        public event EventHandler Cancel;
        public event EventHandler Save;

        /// <summary>
        /// Null until InitData runs; while null, the start button only raises Cancel.
        /// </summary>
        private string _taskId;

        public TaskPomoSettings()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Being async void, callers cannot await it, so visibility changes apply at once while
        /// DataContext is set only after the DAO lookup returns.
        /// </summary>
        public async void InitData(string taskId, bool estimatePomo,bool showStart=true)
        {
            if (estimatePomo)
            {
                PomoDetailPanel.Visibility = Visibility.Collapsed;
                SaveButtonPanel.Visibility = Visibility.Visible;
                StartPomoButton.Visibility = Visibility.Collapsed;
                
                EstimateLabel.Visibility = Visibility.Collapsed;
                EstimatedCount.Visibility = Visibility.Visible;
            }
            else
            {
                PomoDetailPanel.Visibility = Visibility.Visible;
                SaveButtonPanel.Visibility = Visibility.Collapsed;
                
                //显示EstimateLabel，隐藏EstimatedCount
                EstimateLabel.Visibility = Visibility.Visible;
                EstimatedCount.Visibility = Visibility.Collapsed;

                //start按钮显示
                StartPomoButton.Visibility = (showStart ? Visibility.Visible : Visibility.Collapsed);
            }

            _taskId = taskId;
            var pomoSummary = await PomoSummaryDao.GetPomoByTaskId(taskId);
            if (pomoSummary != null)
            {
                _originalEstimatedCount = pomoSummary.estimatedPomo;
                this.DataContext = pomoSummary;
            }
            else
            {
                _originalEstimatedCount = 0;
                // With no stored summary, a zeroed model for this task is bound so the box shows 0
                // and a save can create the estimate.
                this.DataContext = new Models.PomodoroSummaryModel()
                {
                    userId = Utils.GetCurrentUserId().ToString(),
                    taskId = _taskId,
                    count = 0,
                    duration = 0,
                    estimatedPomo = 0
                };
            }

            // Selecting all lets the first keystroke replace the current count.
            EstimatedCount.Focus();
            EstimatedCount.SelectAll();
        }

        private async void OnSaveClick(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            await TrySaveAndClose();
        }

        private async void OnStartPomoClick(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrEmpty(_taskId))
            {
                var taskModel = await TaskDao.GetThinTaskById(_taskId);
                if (taskModel != null)
                {
                    App.StartPomo(taskModel.title, _taskId, false, true, false);
                }
            }
            Cancel?.Invoke(this, null);
        }

        private async Task TrySaveAndClose()
        {
            // A failed parse yields 0, so with an original of 3 and empty text the estimate is
            // saved as 0.
            int.TryParse(EstimatedCount.Text, out int currentEstimatedPomo);
            if (_originalEstimatedCount != currentEstimatedPomo)
            {
                // If DataContext is not a PomodoroSummaryModel, nothing is written but Save still
                // fires below.
                if (this.DataContext != null)
                {
                    var pomoSummaryModel = this.DataContext as Models.PomodoroSummaryModel;
                    if (pomoSummaryModel != null)
                    {
                        pomoSummaryModel.estimatedPomo = currentEstimatedPomo;
                        await TaskService.SetTaskEstimatePomo(pomoSummaryModel.taskId, pomoSummaryModel);
                    }
                }
            }
            Save?.Invoke(this, null);
        }

        private async void OnCancelClick(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            Cancel?.Invoke(this, null);
        }

        private void OnEstimatePreviewInput(object sender, TextCompositionEventArgs e)
        {
            if (sender != null)
            {
                var tb = sender as TextBox;
                if (tb != null)
                {
                    int number;
                    // Tests the text as it would read with the typed characters inserted at the
                    // caret; "1" plus "a" gives "1a", which fails, so the keystroke is swallowed.
                    bool result = int.TryParse(tb.Text.Insert(tb.SelectionStart, e.Text), out number);
                    e.Handled = !result;
                }
            }
        }

        private async void OnPomoTextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            var text = EstimatedCount.Text;
            // The text is captured before the 300 ms wait, so clamping acts on that value. "45"
            // becomes "30" and empty becomes "0"; setting Text re-enters this handler, which then
            // finds the value in range.
            await Task.Delay(300);
            int.TryParse(text, out int pomoCount);
            if (pomoCount > 30)
            {
                EstimatedCount.Text = "30";
                EstimatedCount.SelectAll();
            }

            if (pomoCount <= 0)
            {
                EstimatedCount.Text = "0";
                EstimatedCount.SelectAll();
            }
        }

        private async void OnTextKeyDown(object sender, KeyEventArgs e)
        {
            // Enter saves just like the Save button; Escape closes like Cancel without writing.
            switch (e.Key)
            { 
                case Key.Enter:
                    await this.TrySaveAndClose();
                    break;
                case Key.Escape:
                    this.Cancel?.Invoke(this, null);
                    break;
            }
        }
    }
}
