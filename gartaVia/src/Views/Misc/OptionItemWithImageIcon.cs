using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace gartaVia.Views.Misc
{
    /// <summary>
    /// A row of a popup menu: an image and a title.
    /// </summary>
    public class OptionItemWithImageIcon : ContentControl
    {
        public static readonly DependencyProperty TitleProperty =
            DependencyProperty.Register(nameof(Title), typeof(string), typeof(OptionItemWithImageIcon));

        public static readonly DependencyProperty ImageIconProperty =
            DependencyProperty.Register(nameof(ImageIcon), typeof(ImageSource), typeof(OptionItemWithImageIcon));

        public OptionItemWithImageIcon()
        {
            Height = 32;
            Background = Brushes.Transparent;
            var image = new Image { Width = 16, Height = 16, Margin = new Thickness(12, 0, 8, 0) };
            image.SetBinding(Image.SourceProperty, new Binding(nameof(ImageIcon)) { Source = this });
            var title = new TextBlock { VerticalAlignment = VerticalAlignment.Center };
            title.SetBinding(TextBlock.TextProperty, new Binding(nameof(Title)) { Source = this });
            var panel = new StackPanel { Orientation = Orientation.Horizontal };
            panel.Children.Add(image);
            panel.Children.Add(title);
            Content = panel;
        }

        public string Title
        {
            get => (string)GetValue(TitleProperty);
            set => SetValue(TitleProperty, value);
        }

        public ImageSource ImageIcon
        {
            get => (ImageSource)GetValue(ImageIconProperty);
            set => SetValue(ImageIconProperty, value);
        }
    }
}
