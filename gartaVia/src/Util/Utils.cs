using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Media;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using GaldeTo;
using GaldeTo.Lang;
using gartaVia.Resource;

namespace gartaVia.Util
{
    /// <summary>
    /// The program's shared helpers: resources, the UI thread and the visual tree, the language,
    /// dates, reminders and repeats (UtilsDate.cs) and the account's data (UtilsData.cs).
    /// </summary>
    public static partial class Utils
    {
        #region resources

        /// <summary>
        /// The text of the key in the application's string resources; the key itself when there is none.
        /// </summary>
        public static string GetString(string key)
        {
            return Application.Current?.TryFindResource(key) as string ?? key;
        }

        public static Brush FindColorInResource(string key)
        {
            return ThemeUtil.FindColorInResource(key);
        }

        /// <summary>
        /// The geometry of an icon resource: a Geometry, or the Data of a Path (the ic_svg_path_* lists and
        /// folders). The same key gives the same instance, so icons can be compared.
        /// </summary>
        public static Geometry GetIconData(string key)
        {
            var resource = Application.Current.TryFindResource(key);
            return resource as Geometry ?? (resource as System.Windows.Shapes.Path)?.Data;
        }

        /// <summary>
        /// The icon's geometry. Some callers keep it as a Geometry and others as its path text (and
        /// compare icons by that text), so the result converts to either.
        /// </summary>
        public static IconData GetIcon(string key)
        {
            return new IconData(GetIconData(key));
        }

        public sealed class IconData
        {
            private readonly Geometry _geometry;

            public IconData(Geometry geometry)
            {
                _geometry = geometry;
            }

            public static implicit operator Geometry(IconData icon) => icon?._geometry;

            public static implicit operator string(IconData icon) => icon?._geometry?.ToString();
        }

        public static ImageSource GetImageSource(string key)
        {
            return Application.Current.TryFindResource(key) as ImageSource;
        }

        /// <summary>
        /// A user's avatar. A remote picture is kept under AppPaths.AvatarDir once it has come, and is
        /// read from there the next time.
        /// </summary>
        public static ImageSource GetImage(string url)
        {
            if (string.IsNullOrEmpty(url))
            {
                return null;
            }

            var path = AppPaths.AvatarDir + Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(url))) + ".png";
            try
            {
                var cached = ImageUtils.GetImageByUrl(path, 0, BitmapCacheOption.OnLoad);
                if (cached != null)
                {
                    return cached;
                }

                var image = new BitmapImage();
                image.BeginInit();
                image.UriSource = new Uri(url);
                image.EndInit();
                image.DownloadCompleted += (sender, e) => SaveAvatar(image, path);
                return image;
            }
            catch (Exception e)
            {
                UtilLog.Warn("Utils.GetImage " + e.Message);
                return null;
            }
        }

        private static void SaveAvatar(BitmapSource image, string path)
        {
            try
            {
                Directory.CreateDirectory(AppPaths.AvatarDir);
                using (var stream = File.Create(path))
                {
                    var encoder = new PngBitmapEncoder();
                    encoder.Frames.Add(BitmapFrame.Create(image));
                    encoder.Save(stream);
                }
            }
            catch (Exception e)
            {
                UtilLog.Warn("Utils.SaveAvatar " + e.Message);
            }
        }

        #endregion

        #region UI

        /// <summary>
        /// Runs the action at once on the dispatcher's thread, or queues it there from another thread.
        /// </summary>
        public static void RunOnUIThread(Dispatcher dispatcher, Action action)
        {
            if (dispatcher.CheckAccess())
            {
                action();
            }
            else
            {
                dispatcher.BeginInvoke(action);
            }
        }

        public static void RunOnUiThread(Dispatcher dispatcher, Action action)
        {
            RunOnUIThread(dispatcher, action);
        }

        /// <summary>
        /// The nearest ancestor of the given type (a class or an interface), or null.
        /// </summary>
        public static T FindParent<T>(DependencyObject child) where T : class
        {
            var parent = GetParent(child);
            while (parent != null && !(parent is T))
            {
                parent = GetParent(parent);
            }
            return parent as T;
        }

        private static DependencyObject GetParent(DependencyObject child)
        {
            return child is Visual || child is System.Windows.Media.Media3D.Visual3D
                ? VisualTreeHelper.GetParent(child) ?? LogicalTreeHelper.GetParent(child)
                : LogicalTreeHelper.GetParent(child);
        }

        /// <summary>
        /// The first descendant of the given type and name, depth first, or null.
        /// </summary>
        public static Visual GetDescendantByType(Visual element, Type type, string name)
        {
            if (element == null)
            {
                return null;
            }
            if (element.GetType() == type && (element as FrameworkElement)?.Name == name)
            {
                return element;
            }
            (element as FrameworkElement)?.ApplyTemplate();
            for (var i = 0; i < VisualTreeHelper.GetChildrenCount(element); i++)
            {
                var found = GetDescendantByType(VisualTreeHelper.GetChild(element, i) as Visual, type, name);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        /// <summary>
        /// The container of the item at the index, or null while it is not generated.
        /// </summary>
        public static ListViewItem GetListViewItem(ListView listView, int index)
        {
            return listView.ItemContainerGenerator.ContainerFromIndex(index) as ListViewItem;
        }

        public static bool IsMouseOver(MouseEventArgs e, FrameworkElement element)
        {
            return IsPointInRect(e.GetPosition(element), element.ActualWidth, element.ActualHeight);
        }

        /// <summary>
        /// Whether the point lies in the rectangle from (0, 0) to (width, height).
        /// </summary>
        public static bool IsPointInRect(Point point, double width, double height)
        {
            return point.X >= 0 && point.Y >= 0 && point.X <= width && point.Y <= height;
        }

        /// <summary>
        /// Where a popup opened from the element goes, on the screen in device-independent units: the
        /// popup stays beside the span from Left to Right and from Top to Bottom. That span is the
        /// pointer (byPointer) or the element, widened by space on the left and the right.
        /// </summary>
        public static Thickness GetPopupMargin(MouseEventArgs e, FrameworkElement element, bool byPointer = true, double space = 8d)
        {
            var topLeft = byPointer ? e.GetPosition(element) : new Point(0, 0);
            var bottomRight = byPointer ? topLeft : new Point(element.ActualWidth, element.ActualHeight);
            topLeft = ToScreen(element, topLeft);
            bottomRight = ToScreen(element, bottomRight);
            return new Thickness(topLeft.X - space, topLeft.Y, bottomRight.X + space, bottomRight.Y);
        }

        private static Point ToScreen(Visual visual, Point point)
        {
            var screen = visual.PointToScreen(point);
            var source = PresentationSource.FromVisual(visual);
            return source?.CompositionTarget == null ? screen : source.CompositionTarget.TransformFromDevice.Transform(screen);
        }

        public static bool IfShiftPressed()
        {
            return Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift);
        }

        public static bool IfCtrlPressed()
        {
            return Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl);
        }

        /// <summary>
        /// Joins the parts of a window's own template: CloseButton closes the window, MinimizeButton
        /// minimizes it, and the window is dragged by TitleBar. A part that the template lacks is skipped.
        /// </summary>
        public static void InitBaseEvents(Window window, Func<string, DependencyObject> getTemplateChild)
        {
            if (getTemplateChild("CloseButton") is ButtonBase closeButton)
            {
                closeButton.Click += (sender, e) => window.Close();
            }
            if (getTemplateChild("MinimizeButton") is ButtonBase minimizeButton)
            {
                minimizeButton.Click += (sender, e) => window.WindowState = WindowState.Minimized;
            }
            if (getTemplateChild("TitleBar") is UIElement titleBar)
            {
                titleBar.MouseLeftButtonDown += (sender, e) => window.DragMove();
            }
        }

        /// <summary>
        /// Shows a short message over the active window for two seconds.
        /// </summary>
        public static void Toast(string message)
        {
            RunOnUIThread(Application.Current.Dispatcher, () =>
            {
                var owner = Application.Current.Windows.OfType<Window>().FirstOrDefault(w => w.IsActive) ?? Application.Current.MainWindow;
                var toast = new Window
                {
                    WindowStyle = WindowStyle.None,
                    AllowsTransparency = true,
                    Background = Brushes.Transparent,
                    ResizeMode = ResizeMode.NoResize,
                    SizeToContent = SizeToContent.WidthAndHeight,
                    ShowInTaskbar = false,
                    ShowActivated = false,
                    Topmost = true,
                    WindowStartupLocation = owner != null && owner.IsVisible ? WindowStartupLocation.CenterOwner : WindowStartupLocation.CenterScreen,
                    Owner = owner != null && owner.IsVisible ? owner : null,
                    Content = new Border
                    {
                        Background = new SolidColorBrush(Color.FromArgb(0xCC, 0x19, 0x19, 0x19)),
                        CornerRadius = new CornerRadius(4),
                        Padding = new Thickness(16, 8, 16, 8),
                        Child = new TextBlock { Text = message, Foreground = Brushes.White, FontSize = 13 }
                    }
                };
                var timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(2) };
                timer.Tick += (sender, e) =>
                {
                    timer.Stop();
                    toast.Close();
                };
                toast.Show();
                timer.Start();
            });
        }

        /// <summary>
        /// Plays the sound chosen for a completed task (LocalSettings.CompletionSound); None, or no
        /// choice, plays nothing. The program ships no sound files, so each sound is the system's.
        /// </summary>
        public static void PlayCompletionSound()
        {
            var sound = LocalSettings.Settings.CompletionSound;
            if (string.IsNullOrEmpty(sound) || sound == "None")
            {
                return;
            }
            SystemSounds.Asterisk.Play();
        }

        /// <summary>
        /// Opens the address in the default browser; a failure is logged.
        /// </summary>
        public static void TryProcessStartUrl(string url)
        {
            try
            {
                Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
            }
            catch (Exception e)
            {
                UtilLog.Warn("Utils.TryProcessStartUrl " + e.Message);
            }
        }

        public static bool IsNetworkAvailable()
        {
            return NetworkInterface.GetIsNetworkAvailable();
        }

        #endregion

        #region language and edition

        /// <summary>
        /// The language the user chose, else the culture the program runs in.
        /// </summary>
        private static string Language => string.IsNullOrEmpty(LocalSettings.Settings.UserChooseLanguage)
            ? App.Ci.Name
            : LocalSettings.Settings.UserChooseLanguage;

        /// <summary>
        /// At the start: the strings of the chosen language (Resource/Strings.zh-CN.xaml or
        /// Strings.zh-TW.xaml) over the English ones, and its culture; with no choice, the language
        /// that Preferences shows: simplified Chinese where the program runs in Chinese, else English
        /// strings in the program's culture.
        /// </summary>
        public static void ApplyLanguage(ResourceDictionary resources)
        {
            var chosen = LocalSettings.Settings.UserChooseLanguage;
            var language = chosen != "zh-TW" && IsVelmerix() ? "zh-CN" : chosen;
            if (language == "zh-CN" || language == "zh-TW")
            {
                resources.MergedDictionaries.Add(new ResourceDictionary { Source = new Uri("pack://application:,,,/src/Resource/Strings." + language + ".xaml") });
            }
            if (language == "zh-CN" || language == "zh-TW" || language == "en-US")
            {
                GlobalSettings.Ci = CultureInfo.CurrentCulture = CultureInfo.CurrentUICulture =
                    CultureInfo.DefaultThreadCurrentCulture = CultureInfo.DefaultThreadCurrentUICulture = new CultureInfo(language);
                Properties.Settings.Default.CultureInfoSetting = language;
            }
        }

        public static bool IsCn()
        {
            return Language.StartsWith("zh", StringComparison.OrdinalIgnoreCase);
        }

        public static bool IsJp()
        {
            return Language.StartsWith("ja", StringComparison.OrdinalIgnoreCase);
        }

        public static bool IsShowHoliday()
        {
            return LocalSettings.Settings.EnableHoliday;
        }

        public static bool IsWindows7()
        {
            return EnvironmentUtils.IsWindows7();
        }

        /// <summary>
        /// The Chinese edition (lunar dates, holidays, Chinese help) runs in Chinese; the international
        /// edition (IsTickPackage) in any other language.
        /// </summary>
        public static bool IsDida()
        {
            return IsCn();
        }

        public static bool IsVelmerix()
        {
            return IsDida();
        }

        public static bool IsTickPackage()
        {
            return !IsDida();
        }

        #endregion
    }
}
