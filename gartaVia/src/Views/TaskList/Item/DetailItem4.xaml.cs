/*
 * Code-behind for a task-list row that implements ITaskOperation by handing each command to a
 * DisplayItemController built from the bound DisplayItemModel on every data context change. Clicks
 * select the item, while right clicks and the operation button open the operation dialog. Tag,
 * project-name and avatar events are forwarded with their sender. Clicking the countdown area
 * flips a shared display setting rather than anything on the item.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using static gartaVia.Resource.LocalSettings;
using gartaVia.ViewModels;
using gartaVia.Views.QuickAdd;

namespace gartaVia.Views.TaskList.Item
{
    public partial class DetailItem4 : ITaskOperation
    {
        private DisplayItemController _controller;

        public DetailItem4()
        {
            InitializeComponent();
        }

        public void SetPriority(int priority)
        {
            _controller?.SetPriority(priority);
        }

        public void SetDate(string key)
        {
            _controller.SetDate(key);
        }

        public void ClearDate()
        {
            _controller.ClearDate();
        }

        public void SelectDate(bool relative)
        {
            _controller.SelectDate(relative);
        }

        public void ToggleTaskCompleted()
        {
            _controller.ToggleItemCompleted();
        }

        public void Delete()
        {
            // Deletion here calls DeleteSelectedTasks, not the kanban cards' DeleteTask.
            _controller?.DeleteSelectedTasks();
        }

        public void OnInputSelected<T>(InputItemViewModel<T> model)
        {
            _controller?.OnInputSelected(model);
        }

        #region Control Event Processing

        private void OnDataBind(object sender, DependencyPropertyChangedEventArgs e)
        {
            _controller = new DisplayItemController(this, DataContext as DisplayItemModel);
        }

        private void OnItemClick(object sender, MouseButtonEventArgs e)
        {
            _controller?.SelectItem();
        }

        protected virtual void OnRightClick(object sender, MouseButtonEventArgs e)
        {
            // Virtual, so derived rows can override right-click handling. The dialog call is not
            // awaited, so its result is unused and no detail view follows.
            _controller?.ShowOperationDialogSafely();
        }

        private void TagMouseEnter(object sender, MouseEventArgs e)
        {
            _controller.OnTagMouseEnter(sender, e);
        }

        private void OnTagDelete(object sender, string tag)
        {
            _controller.OnTagDelete(tag);
        }

        private void OnTagClick(object sender, MouseButtonEventArgs e)
        {
            _controller.OnTagClick(sender, e);
        }

        private void OnProjectNameClick(object sender, MouseButtonEventArgs e)
        {
            _controller.NavigateProject();
        }

        private void OperationClick(object sender, RoutedEventArgs routedEventArgs)
        {
            _controller?.ShowOperationDialogSafely();
        }

        private void OnAvatarMouseEnter(object sender, MouseEventArgs e)
        {
            _controller?.OnAvatarMouseEnter(sender);
        }

        private void SwitchCountDownDate(object sender, MouseButtonEventArgs e)
        {
            var item = DataContext as DisplayItemModel;
            // Toggling applies only to an enabled, non-habit item with Status 0 while countdown
            // display is enabled. Any other case returns without change.
            if (item == null || item.IsHabit || item.Status != 0 || !item.Enable || !Settings.EnableCountDown) return;
            // ShowCountDown lives on LocalSettings.Settings, not on the item, so one click changes
            // it for every view reading that setting.
            Settings.ShowCountDown = !Settings.ShowCountDown;
        }

        #endregion
    }
}
