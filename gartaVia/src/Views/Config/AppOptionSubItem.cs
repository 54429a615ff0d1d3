/*
 * Builds an option entry like its base item, but with its icon area collapsed to zero width.
 */
using System.Windows;

namespace gartaVia.Views.Config
{
    public class AppOptionSubItem : AppOptionItem
    {
        public AppOptionSubItem()
        {
            InitializeComponent();
            IconGrid.Width = 0;

        }
    }
}
