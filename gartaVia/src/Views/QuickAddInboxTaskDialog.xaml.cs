/*
 * Shows a small dialog for adding one task to the inbox project. Once the window has rendered, it
 * builds an AddTaskViewModel for the inbox and hosts a QuickAddView inside TaskTitleGrid. A
 * successful add posts two events on the shared bus and closes the dialog. Losing focus, pressing
 * Escape and clicking the add button also close it, and every one of these paths goes through
 * CloseWindow, which clears MainWindow.IsShowQuickAdd.
 */
using System;
using System.Windows;
using System.Windows.Input;
using gartaVia.Event;
using gartaVia.Util;
using gartaVia.ViewModels;
using EventBus;

namespace gartaVia.Views
{
    /// <summary>
    /// QuickAddInboxTaskDialog.xaml 的交互逻辑
    /// </summary>
    public partial class QuickAddInboxTaskDialog
    {
        private readonly SimpleEventBus _eventBus = SimpleEventBus.GetDefaultEventBus();
        private QuickAddView _quickAddView;
        public QuickAddInboxTaskDialog()
        {
            InitializeComponent();
        }

        protected override async void OnContentRendered(EventArgs e)
        {
            base.OnContentRendered(e);
            Activate();
            var projectId = Utils.GetInboxId();
            var timeData = new TimeData();
            var addTaskViewModel = new AddTaskViewModel()
            {
                ProjectId = projectId,
                TimeData = timeData,
                ProjectName = Utils.GetString("Left_Menu_Project_Inbox")
            };
            _quickAddView = new QuickAddView(addTaskViewModel, true);
            TaskTitleGrid.Children.Add(_quickAddView);
            // Waits 100 ms after adding the view to the grid so FocusText runs after the view has
            // had a moment to load.
            await System.Threading.Tasks.Task.Delay(100);
            _quickAddView.FocusText();
            // A completed add posts the string QuickAddTask and a SyncEvent built with true, then
            // closes the dialog.
            _quickAddView.TaskAdded += (sender, taskModel) =>
            {
                _eventBus.Post("QuickAddTask");
                _eventBus.Post(new SyncEvent(true));
                CloseWindow();
            };
        }



        private void Window_Deactivated(object sender, EventArgs e)
        {
            CloseWindow();
        }

        private void CloseWindow()
        {
            try
            {
                // The flag is reset before Close is called. Any exception from closing is
                // swallowed, since add, Escape and deactivation can each reach this method.
                MainWindow.IsShowQuickAdd = false;
                Close();
            }
            catch (Exception)
            {
                // ignored
            }
        }

        private void AddTaskClick(object sender, MouseButtonEventArgs e)
        {
            // AddTask is skipped if the view has not been created yet, but the window still
            // closes.
            _quickAddView?.AddTask();
            CloseWindow();
        }

        // close the window when the Escape key is pressed
        private void OnKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                CloseWindow();
            }
        }
    }
}
