using System;
using System.Windows;
using System.Windows.Input;
using gartaVia.Views;

namespace gartaVia
{
    public partial class MainWindow
    {
        /// <summary>
        /// The key gesture that the settings name for quick add (ShortcutAddTask, such as
        /// "Ctrl+Alt+A") opens the quick add window from any window of the program.
        /// </summary>
        static MainWindow()
        {
            EventManager.RegisterClassHandler(typeof(Window), PreviewKeyDownEvent, new KeyEventHandler(OnQuickAddKey));
        }

        /// <summary>Whether the quick add window is open; the window clears it when it closes.</summary>
        public static bool IsShowQuickAdd { get; set; }

        /// <summary>Opens the quick add window, which adds to the inbox, unless it is open already.</summary>
        public static void ShowQuickAdd()
        {
            if (IsShowQuickAdd)
            {
                return;
            }
            IsShowQuickAdd = true;
            new QuickAddInboxTaskDialog().Show();
        }

        private static void OnQuickAddKey(object sender, KeyEventArgs e)
        {
            var shortcut = Properties.Settings.Default.ShortcutAddTask;
            if (string.IsNullOrWhiteSpace(shortcut))
            {
                return;
            }
            KeyGesture gesture;
            try
            {
                gesture = (KeyGesture)new KeyGestureConverter().ConvertFromInvariantString(shortcut.Replace(" ", ""));
            }
            catch (Exception)
            {
                return;
            }
            if (gesture != null && gesture.Matches(null, e))
            {
                e.Handled = true;
                ShowQuickAdd();
            }
        }
    }
}
