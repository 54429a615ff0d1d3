/*
 * Settings window for the pomodoro feature. Its only logic runs when the window closes: it saves
 * and syncs the settings, then re-registers the pomodoro shortcut and resets the app's pomodoro
 * setting.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using gartaVia.Util;

namespace gartaVia.Views.Pomo
{
    /// <summary>
    /// PomoSettingsWindow.xaml 的交互逻辑
    /// </summary>
    public partial class PomoSettingsWindow : Window
    {
        public PomoSettingsWindow()
        {
            InitializeComponent();
        }

        private void OnWindowClosed(object sender, EventArgs e)
        {
            // These calls run in a fixed order. The shortcut is saved and the settings synced
            // before the main window registers the shortcut and the app resets its setting.
            this.PomoSettings.SaveShortcut();
            PomoSettings.SyncRemoteSettings();
            MainWindow.RegisterPomoShortcut();
            App.ResetPomoSetting();
        }

        public override void OnApplyTemplate()
        {
            Utils.InitBaseEvents(this, GetTemplateChild);
            base.OnApplyTemplate();
        }
    }
}
