using System;
using System.Windows.Controls;
using System.Windows.Input;
using gartaVia.ViewModels;

namespace gartaVia.Views.Tag
{
    /// <inheritdoc cref="UserControl" />
    /// <summary>
    ///     Interaction logic for ListTagItem.xaml
    /// </summary>
    public partial class ListTagItem
    {
        public ListTagItem()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Raised with the bound TagViewModel's Tag string, with this control as sender.
        /// </summary>
        public event EventHandler<string> TagDelete;

        private void OnDeleteClick(object sender, MouseButtonEventArgs e)
        {
            if (DataContext != null)
            {
                // If DataContext is not a TagViewModel, the cast yields null and no event fires.
                var tag = DataContext as TagViewModel;
                if (tag != null)
                    TagDelete?.Invoke(this, tag.Tag);
            }
            // Set even when nothing fired, so this routed mouse event does not bubble up to parent
            // elements.
            e.Handled = true;
        }
    }
}
