using System.Collections;
using System.Windows.Controls;

namespace gartaVia.Views.Project
{
    /// <summary>
    /// The rows kept at the top of ProjectMenuControl, above the lists that scroll.
    /// </summary>
    public partial class ProjectPinnedControl : UserControl
    {
        public ProjectPinnedControl()
        {
            InitializeComponent();
        }

        public IEnumerable ItemsSource
        {
            get => PinnedItems.ItemsSource;
            set => PinnedItems.ItemsSource = value;
        }
    }
}
