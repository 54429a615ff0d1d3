using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using EventBus;
using gartaVia.Resource;
using gartaVia.Views.Calendar;
using gartaVia.Views.Pomo;
using gartaVia.Views.Theme;

namespace gartaVia.Views.Config
{
    /// <summary>
    /// The settings, opened from the main window's system menu: preferences (with the focus timer's
    /// and the calendar subscriptions under them), theme, notifications and shortcuts. Closing it
    /// saves them and tells the pages ("Setting").
    /// </summary>
    public partial class SettingDialog : Window
    {
        private readonly List<AppOptionItem> _items = new List<AppOptionItem>();

        public SettingDialog()
        {
            InitializeComponent();
            AddOption(new AppOptionItem(), "Preferences", "IcSettings", () => new Preferences());
            AddOption(new AppOptionSubItem(), "Focus", null, () => new PomoSettings());
            AddOption(new AppOptionSubItem(), "SubscribeCalendar", null, () =>
            {
                CalendarHead.ShowSubscribe(this);
                return null;
            });
            AddOption(new AppOptionItem(), "Theme", "IcTheme", () => new ThemeConfigControl());
            AddOption(new AppOptionItem(), "Notifications", "IcNotification", () => new NotificationConfig());
            AddOption(new AppOptionItem(), "Shortcuts", "IcShortcut", () => new ItemsControl
            {
                ItemsSource = ShortcutModel.Build(),
                ItemTemplate = (DataTemplate)FindResource("ShortcutTemplate"),
                Margin = new Thickness(0, 14, 0, 0)
            });
            Show(_items[0], new Preferences());
        }

        /// <summary>
        /// An option whose page <paramref name="page"/> builds; one that gives no page opens a window.
        /// </summary>
        private void AddOption(AppOptionItem item, string key, string icon, Func<object> page)
        {
            item.Title = (string)FindResource(key);
            if (icon != null)
            {
                item.Icon = TryFindResource(icon) as System.Windows.Media.Geometry;
            }
            item.MouseLeftButtonUp += (sender, e) =>
            {
                SaveFocusSettings();
                var content = page();
                if (content != null)
                {
                    Show(item, content);
                }
            };
            _items.Add(item);
            OptionPanel.Children.Add(item);
        }

        private void Show(AppOptionItem item, object content)
        {
            _items.ForEach(i => i.Selected = i == item);
            OptionContent.Content = content;
        }

        /// <summary>
        /// The focus timer's page writes its settings when another page is shown or the dialog closes,
        /// as PomoSettingsWindow does.
        /// </summary>
        private void SaveFocusSettings()
        {
            if (OptionContent.Content is PomoSettings pomo)
            {
                pomo.SaveShortcut();
                pomo.SyncRemoteSettings();
                MainWindow.RegisterPomoShortcut();
                App.ResetPomoSetting();
            }
        }

        private void OnDialogClosed(object sender, EventArgs e)
        {
            SaveFocusSettings();
            LocalSettings.Settings.Save();
            Properties.Settings.Default.Save();
            SimpleEventBus.GetDefaultEventBus().Post("Setting");
        }
    }
}
