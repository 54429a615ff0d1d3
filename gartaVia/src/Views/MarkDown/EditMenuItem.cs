using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace gartaVia.Views.MarkDown
{
    /// <summary>
    /// An item of the markdown editor's menus: a title of a fixed column width (at most maxWidth)
    /// and an icon image.
    /// </summary>
    public class EditMenuItem : MenuItem
    {
        private const double TitleWidth = 120d;

        public EditMenuItem(double maxWidth)
        {
            TitleText = new TextBlock { VerticalAlignment = VerticalAlignment.Center, TextTrimming = TextTrimming.CharacterEllipsis };
            IconImage = new Image { Width = 16, Height = 16, Opacity = 0.6 };
            Header = new Border { Width = TitleWidth, MaxWidth = maxWidth, Child = TitleText };
            base.Icon = IconImage;
        }

        public TextBlock TitleText { get; }

        public Image IconImage { get; }

        public string Title
        {
            get { return TitleText.Text; }
            set { TitleText.Text = value; }
        }

        public new ImageSource Icon
        {
            get { return IconImage.Source; }
            set { IconImage.Source = value; }
        }
    }
}
