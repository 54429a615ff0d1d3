/*
 * Code-behind for the main kanban card, implementing ITaskOperation by forwarding priority, date,
 * completion, delete and input-selection commands to a KanbanItemController. The controller is
 * created in OnDataBind from the bound DisplayItemModel, so every command and mouse handler needs
 * data binding to have run first. Drag, hover and right-click events go to the same controller.
 */
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using gartaVia.ViewModels;
using gartaVia.Views.QuickAdd;
using gartaVia.Views.TaskList;

namespace gartaVia.Views.Kanban.Item
{
    public partial class KanbanItemPrimary : ITaskOperation
    {
        private KanbanItemController _controller;

        public KanbanItemPrimary()
        {
            InitializeComponent();
        }

        public void SetPriority(int priority)
        {
            // The null-conditional call makes this a no-op before the first data context change.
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
            _controller?.DeleteTask();
        }

        public void OnInputSelected<T>(InputItemViewModel<T> model)
        {
            _controller?.OnInputSelected(model);
        }

        #region Control Event Processing

        private void OnDataBind(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Each context change replaces the controller, and a context that is not a
            // DisplayItemModel passes null as the model.
            _controller = new KanbanItemController(this, DataContext as DisplayItemModel);
        }

        private async void OnRightClick(object sender, MouseButtonEventArgs e)
        {
            if (_controller != null && !await _controller.ShowOperationDialogSafely()) _controller.ShowTaskDetail(e);
        }

        private void OnColumnDrag(object sender, DragDeltaEventArgs e)
        {
            // Drags are forwarded only for an enabled DisplayItemModel, so disabled or unbound
            // cards ignore the drag delta.
            var item = DataContext as DisplayItemModel;
            if (item != null && item.Enable)
                _controller?.OnKanbanItemDrag(e);
        }

        private void OnDragMouseUp(object sender, MouseButtonEventArgs e)
        {
            _controller?.OnDragMouseUp(e);
        }

        private void OnMouseEnter(object sender, MouseEventArgs e)
        {
            _controller.OnMouseEnter();
        }

        private void OnMouseLeave(object sender, MouseEventArgs e)
        {
            _controller.OnMouseLeave();
        }

        #endregion
    }
}
