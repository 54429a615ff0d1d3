using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using gartaVia.ViewModels;

namespace gartaVia.Views
{
    /// <summary>
    /// The comments of the task in the detail, oldest first: who wrote each, when, and what.
    /// </summary>
    public class CommentDisplayControl : UserControl
    {
        private readonly ItemsControl _list;

        public CommentDisplayControl(CommentListViewModel model)
        {
            Model = model;
            _list = new ItemsControl { ItemsSource = model.Comments, ItemTemplate = BuildTemplate(), Margin = new Thickness(12, 8, 12, 0) };
            Content = _list;
        }

        public CommentListViewModel Model { get; }

        public void ScrollToBottom()
        {
            if (Model.Count == 0)
            {
                return;
            }
            _list.UpdateLayout();
            (_list.ItemContainerGenerator.ContainerFromIndex(Model.Count - 1) as FrameworkElement)?.BringIntoView();
        }

        private static DataTemplate BuildTemplate()
        {
            var panel = new FrameworkElementFactory(typeof(StackPanel));
            panel.SetValue(MarginProperty, new Thickness(0, 4, 0, 4));
            var header = new FrameworkElementFactory(typeof(TextBlock));
            header.SetValue(TextBlock.FontSizeProperty, 11d);
            header.SetBinding(TextBlock.TextProperty, new MultiBinding
            {
                StringFormat = "{0}  {1}",
                Bindings = { new Binding(nameof(CommentViewModel.UserName)), new Binding(nameof(CommentViewModel.CreatedTimeText)) }
            });
            header.SetResourceReference(TextBlock.ForegroundProperty, "BaseColorOpacity40");
            panel.AppendChild(header);
            var body = new FrameworkElementFactory(typeof(TextBlock));
            body.SetValue(TextBlock.TextWrappingProperty, TextWrapping.Wrap);
            body.SetBinding(TextBlock.TextProperty, new Binding(nameof(CommentViewModel.Title)));
            panel.AppendChild(body);
            return new DataTemplate { VisualTree = panel };
        }
    }
}
