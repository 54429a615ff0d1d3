using System;
using System.Windows;
using System.Windows.Media;
using GaldeTo;
using gartaVia.Resource;
using gartaVia.ViewModels;

namespace gartaVia.Util
{
    /// <summary>
    /// Colours of the current theme, and colours made from a list's colour ("#RRGGBB").
    /// </summary>
    public static class ThemeUtil
    {
        /// <summary>
        /// 1 for a dark theme, 0 for a light one (-1 would follow the system); Dark and Black are the
        /// dark themes (LocalSettings.ThemeId).
        /// </summary>
        public static int CurrentDarkMode => LocalSettings.Settings.ThemeId is "Dark" or "Black" ? 1 : 0;

        /// <summary>
        /// The colour themes that change colours, each a dictionary (Resource/Themes) of the keys it
        /// overrides; White and Blue keep Colors.xaml, and a paid theme has no art here.
        /// </summary>
        private static readonly string[] ColorThemes = { "Pink", "Black", "Green", "Gray", "Yellow", "Dark" };

        private static ResourceDictionary _theme;

        /// <summary>
        /// Merges the theme's dictionary in place of the one merged before (at the start, and when a
        /// theme is chosen in ThemeConfigControl).
        /// </summary>
        public static void ApplyTheme(string themeId)
        {
            var dictionaries = Application.Current.Resources.MergedDictionaries;
            dictionaries.Remove(_theme);
            _theme = Array.IndexOf(ColorThemes, themeId) < 0 ? null
                : new ResourceDictionary { Source = new Uri("pack://application:,,,/src/Resource/Themes/" + themeId + ".xaml") };
            if (_theme != null)
            {
                dictionaries.Add(_theme);
            }
        }

        public static bool IsDark()
        {
            return CurrentDarkMode == 1;
        }

        /// <summary>
        /// The brush of the key in the application's resources; a transparent one when there is none.
        /// </summary>
        public static Brush FindColorInResource(string key)
        {
            return Application.Current.TryFindResource(key) as Brush ?? Brushes.Transparent;
        }

        /// <summary>
        /// The theme's brush of the key; black when the theme has none.
        /// </summary>
        public static SolidColorBrush GetColor(string key)
        {
            return GetColor(key, new SolidColorBrush(Colors.Black));
        }

        public static SolidColorBrush GetColor(string key, SolidColorBrush defaultBrush)
        {
            return Application.Current.TryFindResource(key) as SolidColorBrush ?? defaultBrush;
        }

        /// <summary>
        /// The brush of the key as the element finds it (its own resources first).
        /// </summary>
        public static SolidColorBrush GetColor(string key, FrameworkElement element)
        {
            return element.TryFindResource(key) as SolidColorBrush ?? GetColor(key);
        }

        public static SolidColorBrush GetColor(ResourceDictionary dictionary, string key)
        {
            return dictionary[key] as SolidColorBrush ?? GetColor(key);
        }

        /// <summary>
        /// A list without a colour has none, or one that is not "#RRGGBB" or "#AARRGGBB".
        /// </summary>
        public static bool IsEmptyColor(string color)
        {
            return !ColorUtils.IsAvailableColor(color);
        }

        public static SolidColorBrush GetColorInString(string color)
        {
            return new SolidColorBrush(ToColor(color));
        }

        /// <summary>
        /// The colour at alpha percent opacity.
        /// </summary>
        public static SolidColorBrush GetAlphaColor(string color, int alpha)
        {
            return new SolidColorBrush(WithAlpha(ToColor(color), alpha));
        }

        /// <summary>
        /// The theme's primary colour at the opacity (0 to 1).
        /// </summary>
        public static SolidColorBrush GetPrimaryColor(double opacity)
        {
            var color = GetColor("PrimaryColor").Color;
            return new SolidColorBrush(Color.FromArgb((byte)(color.A * Math.Max(0, Math.Min(1, opacity))), color.R, color.G, color.B));
        }

        /// <summary>
        /// A calendar task's background in its list's colour: a tint of the colour.
        /// </summary>
        public static SolidColorBrush GetCalendarProjectBackgroundColor(string color)
        {
            return GetAlphaColor(color, 30);
        }

        /// <summary>
        /// The title on a tint of the list's colour: the colour made dark in a light theme and light in
        /// a dark one, so that it reads.
        /// </summary>
        public static SolidColorBrush GetProjectTitleColor(string color)
        {
            return new SolidColorBrush(ToTitleColor(color));
        }

        public static SolidColorBrush GetProjectTitleAlphaColor(string color, int alpha)
        {
            return new SolidColorBrush(WithAlpha(ToTitleColor(color), alpha));
        }

        /// <summary>
        /// The check box of a task in the widget: in the colour of its priority (from the widget's
        /// resources first), round for a checklist, smaller for a subtask.
        /// </summary>
        public static ImageSource GetTaskIconImage(DisplayType type, int priority, int assign, string kind, ResourceDictionary resource)
        {
            var key = Utils.PriorityColorKey(priority);
            var brush = resource?[key] as Brush ?? FindColorInResource(key);
            var box = new Rect(0, 0, type == DisplayType.Subtask ? 12 : 14, type == DisplayType.Subtask ? 12 : 14);
            Geometry shape = kind == "CHECKLIST" ? new EllipseGeometry(box) : new RectangleGeometry(box, 2, 2);
            var image = new DrawingImage(new GeometryDrawing(null, new Pen(brush, 1.5), shape));
            image.Freeze();
            return image;
        }

        private static Color ToColor(string color)
        {
            try
            {
                return (Color)ColorConverter.ConvertFromString(color);
            }
            catch (Exception)
            {
                return Colors.Transparent;
            }
        }

        private static Color WithAlpha(Color color, int alpha)
        {
            return Color.FromArgb((byte)(Math.Max(0, Math.Min(100, alpha)) * 255 / 100), color.R, color.G, color.B);
        }

        private static Color ToTitleColor(string color)
        {
            var rgb = ToColor(color);
            var (h, s, l) = ColorUtils.GetHslColorByRgbColor(rgb.R, rgb.G, rgb.B);
            var (r, g, b) = ColorUtils.GetRgbColorByHslColor(h, s, IsDark() ? Math.Max(l, 0.75f) : Math.Min(l, 0.35f));
            return Color.FromRgb((byte)r, (byte)g, (byte)b);
        }
    }
}
