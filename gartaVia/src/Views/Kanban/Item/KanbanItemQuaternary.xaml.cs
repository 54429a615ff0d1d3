/*
 * Kanban card view that passes its task operations and its mouse, tag and drag events on to a
 * KanbanItemController. The controller is built from the current DataContext each time the data
 * context changes. It is therefore null until the first binding and is replaced whenever the card
 * is rebound. Only SetPriority, the right click and the two drag handlers check for a missing
 * controller; the other forwards call it directly.
 */
using System;
using System.Windows.Controls;
using System.Windows.Input;
using gartaVia.ViewModels;
using gartaVia.Views.TaskList;

namespace gartaVia.Views.Kanban.Item
{
    /// <summary>
    /// KanbanItemQuaternary.xaml 的交互逻辑
    /// </summary>
    // ReSharper disable once RedundantExtendsListEntry
    public partial class KanbanItemQuaternary : UserControl, ITaskOperation
    {
        private KanbanItemController _controller;

        public KanbanItemQuaternary()
        {
            InitializeComponent();
        }
        
        public void SetPriority(int priority)
        {
            _controller?.SetPriority( priority);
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

        private void OnDataBind(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            // A DataContext that is not a DisplayItemModel reaches the controller as a null model.
            _controller = new KanbanItemController(this, DataContext as DisplayItemModel);
        }

        private async void OnRightClick(object sender, MouseButtonEventArgs e)
        {
            // 如果弹出菜单失败，打开任务详情界面
            if ((_controller != null && !await _controller?.ShowOperationDialogSafely()))
            {
                _controller.ShowTaskDetail(e);
            }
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
        
        private void OnColumnDrag(object sender, System.Windows.Controls.Primitives.DragDeltaEventArgs e)
        {
            // Drag moves are forwarded only for a bound model whose Enable is true, while mouse up
            // below is forwarded whatever Enable is.
            if (DataContext is DisplayItemModel { Enable: true })
            {
                _controller?.OnKanbanItemDrag(e);
            }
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
    }
}
