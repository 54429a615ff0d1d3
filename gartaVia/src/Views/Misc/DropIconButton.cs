using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace gartaVia.Views.Misc
{
    /// <summary>
    /// A row of a drop-down choice: an icon (with a short text on it), a title and, at the end, an
    /// indicator (the check of a chosen row). A chosen row takes the primary colour.
    /// </summary>
    public class DropIconButton : UserControl
    {
        public static readonly DependencyProperty IconProperty =
            DependencyProperty.Register(nameof(Icon), typeof(Geometry), typeof(DropIconButton));

        public static readonly DependencyProperty IconDisplayTextProperty =
            DependencyProperty.Register(nameof(IconDisplayText), typeof(string), typeof(DropIconButton));

        public static readonly DependencyProperty TitleProperty =
            DependencyProperty.Register(nameof(Title), typeof(string), typeof(DropIconButton));

        public static readonly DependencyProperty TitleWidthProperty =
            DependencyProperty.Register(nameof(TitleWidth), typeof(double), typeof(DropIconButton), new PropertyMetadata(double.NaN));

        public static readonly DependencyProperty ShowIndentProperty =
            DependencyProperty.Register(nameof(ShowIndent), typeof(bool), typeof(DropIconButton));

        public static readonly DependencyProperty IndicatorProperty =
            DependencyProperty.Register(nameof(Indicator), typeof(Geometry), typeof(DropIconButton));

        public static readonly DependencyProperty ShowIndicatorProperty =
            DependencyProperty.Register(nameof(ShowIndicator), typeof(bool), typeof(DropIconButton));

        public static readonly DependencyProperty ItemSelectedProperty =
            DependencyProperty.Register(nameof(ItemSelected), typeof(bool), typeof(DropIconButton),
                new PropertyMetadata(false, OnItemSelectedChanged));

        public Geometry Icon
        {
            get => (Geometry)GetValue(IconProperty);
            set => SetValue(IconProperty, value);
        }

        public string IconDisplayText
        {
            get => (string)GetValue(IconDisplayTextProperty);
            set => SetValue(IconDisplayTextProperty, value);
        }

        public string Title
        {
            get => (string)GetValue(TitleProperty);
            set => SetValue(TitleProperty, value);
        }

        public double TitleWidth
        {
            get => (double)GetValue(TitleWidthProperty);
            set => SetValue(TitleWidthProperty, value);
        }

        public bool ShowIndent
        {
            get => (bool)GetValue(ShowIndentProperty);
            set => SetValue(ShowIndentProperty, value);
        }

        public Geometry Indicator
        {
            get => (Geometry)GetValue(IndicatorProperty);
            set => SetValue(IndicatorProperty, value);
        }

        public bool ShowIndicator
        {
            get => (bool)GetValue(ShowIndicatorProperty);
            set => SetValue(ShowIndicatorProperty, value);
        }

        public bool ItemSelected
        {
            get => (bool)GetValue(ItemSelectedProperty);
            set => SetValue(ItemSelectedProperty, value);
        }

        private static void OnItemSelectedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var button = (DropIconButton)d;
            if ((bool)e.NewValue)
            {
                button.SetResourceReference(ForegroundProperty, "PrimaryColor");
            }
            else
            {
                button.ClearValue(ForegroundProperty);
            }
        }
    }
}
