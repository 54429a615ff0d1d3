/*
 * Code-behind for a kanban card border that rebuilds a KanbanItemController on each data context
 * change and routes right clicks through it.
 */
using System.Windows;
using System.Windows.Input;
using gartaVia.ViewModels;

namespace gartaVia.Views.Kanban.Item
{
    public partial class KanbanItemBorder
    {
        private KanbanItemController _controller;

        public KanbanItemBorder()
        {
            InitializeComponent();
        }

        #region Control Event Processing

        private void OnDataBind(object sender, DependencyPropertyChangedEventArgs e)
        {
            _controller = new KanbanItemController(this, DataContext as DisplayItemModel);
        }

        private async void OnRightClick(object sender, MouseButtonEventArgs e)
        {
            // Task detail opens only if a controller exists and the awaited dialog call returns
            // false.
            if (_controller != null && !await _controller.ShowOperationDialogSafely()) _controller.ShowTaskDetail(e);
        }

        #endregion
    }
}
