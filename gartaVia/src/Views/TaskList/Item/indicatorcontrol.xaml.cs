/*
 * Code-behind for an indicator strip. It builds a DisplayItemController for the bound
 * DisplayItemModel and forwards avatar hover and project-name clicks to it. This control does not
 * take the task operation methods that the item views provide.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using gartaVia.ViewModels;

namespace gartaVia.Views.TaskList.Item
{
    /// <summary>
    /// IndicatorControl.xaml 的交互逻辑
    /// </summary>
    public partial class IndicatorControl
    {
        private DisplayItemController _controller;

        public IndicatorControl()
        {
            InitializeComponent();
        }

        private void OnDataBind(object sender, DependencyPropertyChangedEventArgs e)
        {
            _controller = new DisplayItemController(this, DataContext as DisplayItemModel);
        }

        private void OnAvatarMouseEnter(object sender, MouseEventArgs e)
        {
            // Guarded, so hovering before any bind does nothing, whereas the project-name click
            // below throws in that case.
            _controller?.OnAvatarMouseEnter(sender);
        }

        private void OnProjectNameClick(object sender, MouseButtonEventArgs e)
        {
            _controller.NavigateProject();
        }
    }
}
