using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace gartaVia.Util
{
    /// <summary>
    /// Finds the rows of a ListView while a task or a checklist item is dragged or edited.
    /// </summary>
    public static class ListViewDropManage
    {
        /// <summary>
        /// The row at the index, or null while the rows are not generated or the row is not
        /// realized (scrolled out of a virtualized list).
        /// </summary>
        public static ListViewItem GetListViewItem(ListView listView, int index)
        {
            if (listView.ItemContainerGenerator.Status != GeneratorStatus.ContainersGenerated) return null;
            return listView.ItemContainerGenerator.ContainerFromIndex(index) as ListViewItem;
        }

        /// <summary>
        /// The index of the row under the mouse, or -1; getPosition is the mouse event's GetPosition.
        /// </summary>
        public static int GetCurrentIndex(ListView listView, Func<IInputElement, Point> getPosition)
        {
            for (var i = 0; i < listView.Items.Count; i++)
            {
                var item = GetListViewItem(listView, i);
                if (item != null && VisualTreeHelper.GetDescendantBounds(item).Contains(getPosition(item)))
                {
                    return i;
                }
            }
            return -1;
        }
    }
}
