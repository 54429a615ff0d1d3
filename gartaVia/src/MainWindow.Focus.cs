using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using gartaVia.Properties;
using gartaVia.Util;
using gartaVia.ViewModels;
using gartaVia.Views;
using gartaVia.Views.Config;
using gartaVia.Views.Project;

namespace gartaVia
{
    public partial class MainWindow
    {
        // Commands of the window's system menu; the low four bits of a system command are the system's.
        private const int SettingsCommand = 0xE100;
        private const int FocusCommand = 0xE110;
        private const int WidgetCommand = 0xE120;
        private const int ListWidgetCommand = 0xE130;

        private KeyBinding _pomoBinding;

        /// <summary>
        /// The focus part of App's start (reminders, widgets), the focus timer's shortcut, the
        /// window's system menu (settings, the focus timer and the desktop widgets), and the
        /// guide to folders when one is made by dragging a list onto another.
        /// </summary>
        partial void InitFocus()
        {
            App.StartFocus();
            RegisterPomoShortcut(this);
            SourceInitialized += AddSystemMenuCommands;
            ProjectMenu.ProjectGroupDragCreated += (sender, groupId) => new GroupGuideWindow().ShowDialog();
        }

        /// <summary>
        /// Binds Settings.PomoShortcut (e.g. "Ctrl+Alt+P") to showing the focus timer and starting it.
        /// </summary>
        public static void RegisterPomoShortcut()
        {
            if (App.Window != null)
            {
                RegisterPomoShortcut(App.Window);
            }
        }

        private static void RegisterPomoShortcut(MainWindow window)
        {
            window.InputBindings.Remove(window._pomoBinding);
            window._pomoBinding = null;
            if (string.IsNullOrWhiteSpace(Settings.Default.PomoShortcut))
            {
                return;
            }
            KeyGesture gesture;
            try
            {
                gesture = new KeyGestureConverter().ConvertFromInvariantString(Settings.Default.PomoShortcut) as KeyGesture;
            }
            catch (Exception e) when (e is NotSupportedException || e is ArgumentException)
            {
                return;
            }
            if (gesture != null)
            {
                window._pomoBinding = new KeyBinding(new RelayCommand(p => App.StartPomo(null, null, false, true, false)), gesture);
                window.InputBindings.Add(window._pomoBinding);
            }
        }

        /// <summary>
        /// Starts the program again (a new language takes effect at the start).
        /// </summary>
        public void Restart()
        {
            Process.Start(Environment.ProcessPath);
            Application.Current.Shutdown();
        }

        private void AddSystemMenuCommands(object sender, EventArgs e)
        {
            var handle = new WindowInteropHelper(this).Handle;
            var menu = NativeUtils.GetSystemMenu(handle, false);
            NativeUtils.AppendMenu(menu, NativeUtils.MF_SEPARATOR, IntPtr.Zero, null);
            NativeUtils.AppendMenu(menu, NativeUtils.MF_STRING, new IntPtr(SettingsCommand), (string)FindResource("Settings"));
            NativeUtils.AppendMenu(menu, NativeUtils.MF_STRING, new IntPtr(FocusCommand), (string)FindResource("Focus"));
            NativeUtils.AppendMenu(menu, NativeUtils.MF_STRING, new IntPtr(WidgetCommand), (string)FindResource("DesktopCalendar"));
            NativeUtils.AppendMenu(menu, NativeUtils.MF_STRING, new IntPtr(ListWidgetCommand), (string)FindResource("DesktopList"));
            HwndSource.FromHwnd(handle)?.AddHook(OnSystemMenuCommand);
        }

        private IntPtr OnSystemMenuCommand(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg != NativeUtils.WM_SYSCOMMAND)
            {
                return IntPtr.Zero;
            }
            var command = (int)(wParam.ToInt64() & 0xFFF0);
            Action open;
            if (command == SettingsCommand)
            {
                open = () => new SettingDialog { Owner = this }.ShowDialog();
            }
            else if (command == FocusCommand)
            {
                open = () => App.StartPomo(null, null, false, false, false);
            }
            else if (command == WidgetCommand)
            {
                open = App.ToggleGridWidget;
            }
            else if (command == ListWidgetCommand)
            {
                open = App.ToggleProjectWidget;
            }
            else
            {
                return IntPtr.Zero;
            }
            handled = true;
            Dispatcher.BeginInvoke(open);
            return IntPtr.Zero;
        }
    }
}
