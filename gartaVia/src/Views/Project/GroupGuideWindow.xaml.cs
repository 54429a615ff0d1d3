/*
 * Guide dialog owned by the application's main window; it closes itself when the user clicks the
 * got-it button.
 */
using System.Windows;

namespace gartaVia.Views.Project
{
    /// <summary>
    /// GroupGuideWindow.xaml 的交互逻辑
    /// </summary>
    public partial class GroupGuideWindow
    {
        public GroupGuideWindow()
        {
            InitializeComponent();
            Owner = (Window) App.Window;
        }

        private void GotItClick(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
