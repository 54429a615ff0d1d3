using System.Windows.Controls;
using System.Windows.Media;

namespace gartaVia.Views.Config
{
    /// <summary>
    /// One option in SettingDialog's list; AppOptionSubItem is the same without the icon, under the
    /// option before it.
    /// </summary>
    public partial class AppOptionItem : UserControl
    {
        public AppOptionItem()
        {
            InitializeComponent();
        }

        public string Title
        {
            get => TitleText.Text;
            set => TitleText.Text = value;
        }

        public Geometry Icon
        {
            get => IconPath.Data;
            set => IconPath.Data = value;
        }

        public bool Selected
        {
            set => ItemGrid.Background = value ? new SolidColorBrush(Color.FromArgb(0x1A, 0, 0, 0)) : Brushes.Transparent;
        }
    }
}
