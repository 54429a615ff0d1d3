/*
 * Binds a preferences page to LocalSettings.Settings: the constructor's InitData reads each stored
 * value into its combo box or check box, and handlers write user changes back. Some handlers are
 * attached right after their initial index is set, and the rest only in InitEvents on Loaded, so
 * the initial assignments do not write settings or raise notifications. Several check boxes are
 * driven by PreviewMouseLeftButtonUp handlers that release mouse capture, flip IsChecked
 * themselves and mark the event handled, so the box does not also toggle itself.
 * Start-with-Windows state comes from a shortcut managed by ShortcutUtils, and a language change
 * needs a restart confirmed in a dialog.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using gartaVia.Resource;
using gartaVia.Util;

namespace gartaVia.Views.Config
{
    /// <summary>
    /// Preferences.xaml 的交互逻辑
    /// </summary>
    public partial class Preferences : UserControl
    {
        public Preferences()
        {
            InitializeComponent();
            InitData();
            // Handlers for these controls are attached only after Loaded, because InitData has
            // already set their selections and those assignments must not be written back to
            // settings.
            Loaded += InitEvents;
        }

        private void InitEvents(object sender, RoutedEventArgs e)
        {
            // The two toggle events share one handler per control, so each handler reads IsChecked
            // rather than assuming which event fired.
            TimeFormatComboBox.SelectionChanged += TimeFormatSelectionChanged;
            LunarToggle.Checked += OnEnableLunarChanged;
            LunarToggle.Unchecked += OnEnableLunarChanged;
            EnableHolidayToggle.Checked += OnEnableHolidayChanged;
            EnableHolidayToggle.Unchecked += OnEnableHolidayChanged;
            ShowWeekNumToggle.Checked += OnShowWeekChanged;
            ShowWeekNumToggle.Unchecked += OnShowWeekChanged;
            ShowReminderComboBox.SelectionChanged += ShowReminderSelectionChanged;
            DateTextComboBox.SelectionChanged += DateTextSelectionChanged;
        }


        #region  Data

        /// <summary>
        /// Runs before the page is loaded, so the selections set here do not yet reach TimeFormat,
        /// reminder, date text, lunar, holiday or week-number handlers.
        /// </summary>
        private void InitData()
        {
            InitTimeFormat();
            InitDateParsingSettings();
            InitWeekStartFrom();
            InitShowReminder();
            InitKeepTags();
            InitOverduePosition();
            InitCompletionSound();
            // The start-with-Windows box reflects whether the startup shortcut exists, not a
            // stored setting.
            StartOnWindowsCheckBox.IsChecked = ShortcutUtils.IsShortcutExit();
            // IsChecked was just set from a bool, so the cast cannot meet null; the start-to-tray
            // option is only shown while start-with-Windows is on.
            if (!(bool)StartOnWindowsCheckBox.IsChecked) StartToTrayGrid.Visibility = Visibility.Collapsed;
            // Start minimized counts as on when the shortcut carries any non-blank arguments, such
            // as the "-hide" argument that the mini check box handler passes.
            StartOnWindowsMiniCheckBox.IsChecked = !string.IsNullOrWhiteSpace(ShortcutUtils.GetShortcutArgs(""));
            GetLanguageUse();
            InitLunarHolidayPanel();
        }
        
        private void InitLunarHolidayPanel()
        {
            // When Utils.IsTickPackage() is true, the lunar and holiday heading and both options
            // are hidden.
            if (Utils.IsTickPackage())
            {
                LunarAndHolidayText.Visibility = Visibility.Collapsed;
                Lunar.Visibility = Visibility.Collapsed;
                Holiday.Visibility = Visibility.Collapsed;
            }
        }

        private void InitOverduePosition()
        {
            // The stored integer is used directly as the combo box index, so the item order must
            // match the stored values.
            PosOfOverdueComboBox.SelectedIndex = LocalSettings.Settings.PosOfOverdue;
            PosOfOverdueComboBox.SelectionChanged += OnPosOfOverdueChanged;
        }

        private void OnPosOfOverdueChanged(object sender, SelectionChangedEventArgs e)
        {
            LocalSettings.Settings.PosOfOverdue = PosOfOverdueComboBox.SelectedIndex;
        }
        
        private void InitKeepTags()
        {
            // Index 1 means keep tags in the text and index 0 means remove them; OnTagTextChanged
            // uses the same mapping.
            TagTextComboBox.SelectedIndex = LocalSettings.Settings.KeepTagsInText ? 1 : 0;
            TagTextComboBox.SelectionChanged += OnTagTextChanged;
        }

        private void OnTagTextChanged(object sender, SelectionChangedEventArgs e)
        {
            var keepTag = TagTextComboBox.SelectedIndex == 1;
            LocalSettings.Settings.KeepTagsInText = keepTag;
        }

        private void InitShowReminder()
        {
            // Off Windows 7 the items are indexed 0 system notification, 1 in-app, 2 off. On
            // Windows 7 the system item is removed, leaving 0 in-app and 1 off.
            if (!Utils.IsWindows7())
            {
                var systemToastEnabled = true;
                // If system toasts are unavailable, the system item stays visible but is disabled,
                // dimmed and given a tooltip saying why.
                if (!SystemToastUtils.CheckSystemToastEnable())
                {
                    systemToastEnabled = false;
                    ReminderOnSystemItem.IsEnabled = false;
                    ReminderOnSystemItem.Opacity = 0.54;
                    ReminderOnSystemItem.ToolTip = Utils.GetString("SystemNotificationUnable");
                }

                // A stored choice of system notification cannot work without toasts, so it is
                // turned into in-app reminders before the index is chosen.
                if (LocalSettings.Settings.ShowReminder && !LocalSettings.Settings.ShowReminderInClient && !systemToastEnabled)
                {
                    LocalSettings.Settings.ShowReminderInClient = true;
                }
                // Example: ShowReminder true and ShowReminderInClient false gives 0, both true
                // gives 1, and ShowReminder false gives 2 whatever the other flag holds.
                ShowReminderComboBox.SelectedIndex = LocalSettings.Settings.ShowReminder ? !LocalSettings.Settings.ShowReminderInClient ? 0 : 1 : 2;
            }
            else
            {
                // After removing the first item, index 0 is in-app and 1 is off;
                // ShowReminderInClient is forced true because system notification is not offered
                // here.
                ShowReminderComboBox.Items.RemoveAt(0);
                ShowReminderComboBox.SelectedIndex = LocalSettings.Settings.ShowReminder ? 0 : 1;
                LocalSettings.Settings.ShowReminderInClient = true;
            }
        }

        private void InitWeekStartFrom()
        {
            // Any stored value other than the three names falls back to Sunday (index 0).
            // WeekStartFromSelectionChanged uses the same index order.
            switch (LocalSettings.Settings.WeekStartFrom)
            {
                case nameof(DayOfWeek.Sunday):
                    WeekStartFromComboBox.SelectedIndex = 0;
                    break;
                case nameof(DayOfWeek.Monday):
                    WeekStartFromComboBox.SelectedIndex = 1;
                    break;
                case nameof(DayOfWeek.Saturday):
                    WeekStartFromComboBox.SelectedIndex = 2;
                    break;
                default:
                    WeekStartFromComboBox.SelectedIndex = 0;
                    break;
            }
            // Removing the handler before adding it keeps a single subscription if this method
            // runs more than once.
            WeekStartFromComboBox.SelectionChanged -= WeekStartFromSelectionChanged;
            WeekStartFromComboBox.SelectionChanged += WeekStartFromSelectionChanged;
        }

        private void InitCompletionSound()
        {
            // If parsing fails, sound keeps the enum's default value, whose integer is 0, so the
            // first item is selected. The enum's integer values must match the item order.
            Enum.TryParse(LocalSettings.Settings.CompletionSound, out CompletionSound sound);
            CompletionSoundComboBox.SelectedIndex = (int) sound;
            CompletionSoundComboBox.SelectionChanged -= OnCompletionSoundChanged;
            CompletionSoundComboBox.SelectionChanged += OnCompletionSoundChanged;
        }

        private void OnCompletionSoundChanged(object sender, SelectionChangedEventArgs e)
        {
            // Index and enum value are cast both ways, so the item order and the enum order must
            // stay in step; the chosen sound is played at once as a preview.
            LocalSettings.Settings.CompletionSound = ((CompletionSound) CompletionSoundComboBox.SelectedIndex).ToString();
            Utils.PlayCompletionSound();
        }

        /// <summary>
        /// 依照用户设置的选项包含来展示
        /// </summary>
        private void InitDateParsingSettings()
        {
            // Index 1 means remove the date text after parsing; the remove option grid is shown
            // only while date parsing is on.
            DateTextComboBox.SelectedIndex = LocalSettings.Settings.RemoveTimeText ? 1 : 0;
            DateToggleCheckbox.IsChecked = LocalSettings.Settings.DateParsing;
            RemoveDateTextGrid.Visibility = LocalSettings.Settings.DateParsing ? Visibility.Visible : Visibility.Collapsed;
        }


        /// <summary>
        /// 依照用户设置的选项包含来展示
        /// </summary>
        private void InitTimeFormat()
        {
            // Any value other than "24Hour", including an unset one, selects the 12-hour item at
            // index 0.
            TimeFormatComboBox.SelectedIndex = LocalSettings.Settings.TimeFormat == "24Hour" ? 1 : 0;
        }

        private void GetLanguageUse()
        {
            // Detached while the index is set so that loading the page does not raise the restart
            // dialog.
            LanguageComboBox.SelectionChanged -= LanguageComboBoxSelectionChanged;
            switch (LocalSettings.Settings.UserChooseLanguage)
            {
                case "zh-CN":
                    LanguageComboBox.SelectedIndex = 0;
                    break;
                case "en-US":
                    LanguageComboBox.SelectedIndex = 1;
                    break;
                case "zh-TW":
                    LanguageComboBox.SelectedIndex = 2;
                    break;
                default:
                    // If no language has been chosen, index 0 is used when IsVelmerix is true,
                    // otherwise English.
                    LanguageComboBox.SelectedIndex = Utils.IsVelmerix() ? 0 : 1;
                    break;
            }

            LanguageComboBox.SelectionChanged += LanguageComboBoxSelectionChanged;
        }
        #endregion


        /// <summary>
        /// The check box state is flipped here, and e.Handled stops the box from toggling itself,
        /// so each click changes it exactly once.
        /// </summary>
        private void StartOnWindowsCheckBoxPreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Mouse.Capture(null);
            (sender as CheckBox).IsChecked = !((sender as CheckBox)?.IsChecked);
            e.Handled = true;
            if (sender is CheckBox { IsChecked: true })
            {
                // A false result from CreateShortcut leaves auto-start off: the box is unchecked
                // and a help panel is shown, which a storyboard fades in and then out.
                if (ShortcutUtils.CreateShortcut("") == false)
                {
                    // 用户关掉了提示框的话，要将开机自启关闭
                    ((CheckBox) sender).IsChecked = false;

                    // 跳过去看一下怎么开启
                    this.JumpToHelp.Visibility = Visibility.Visible;
                    if (Utils.IsVelmerix())
                    {
                        JumpButton.Visibility = Visibility.Visible;
                    }
                    var story = (Storyboard) FindResource("ShowHelpText");
                    var hideStory = (Storyboard) FindResource("HideHelpText");
                    // Each Completed handler removes itself, so repeated failures do not stack
                    // handlers on the shared storyboards. When the show animation ends, the hide
                    // animation starts, and when that ends the panel is collapsed.
                    EventHandler onShown = null;
                    EventHandler onHidden = null;
                    onShown = (obj, args) => { story.Completed -= onShown; JumpToHelp.BeginStoryboard(hideStory); };
                    onHidden = (obj, args) => { hideStory.Completed -= onHidden; JumpToHelp.Visibility = Visibility.Collapsed; };
                    story.Completed += onShown;
                    hideStory.Completed += onHidden;
                    JumpToHelp.BeginStoryboard(story);

                    // Returning here keeps the start-to-tray option hidden while auto-start is
                    // off.
                    return;
                }

                this.StartToTrayGrid.Visibility = Visibility.Visible;
            }
            else
            {
                this.StartToTrayGrid.Visibility = Visibility.Collapsed;
                // Shortcuts under two names are removed so that auto-start stops under either
                // name.
                ShortcutUtils.DeleteShortcut("", "滴答清单");
                ShortcutUtils.DeleteShortcut("", "ValvoNix");
            }
        }

        private void StartOnWindowsMiniCheckBoxPreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Mouse.Capture(null);
            // On: the shortcut is rebuilt with "-hide". Off: it is rebuilt with no arguments,
            // which InitData then reads as start minimized off.
            StartOnWindowsMiniCheckBox.IsChecked = !((sender as CheckBox)?.IsChecked);
            e.Handled = true;
            if (sender is CheckBox { IsChecked: true })
            {
                if (ShortcutUtils.CreateShortcut("", "-hide") == false)
                {
                    // 用户关掉了提示框的话，要将开机自启关闭
                    ((CheckBox) sender).IsChecked = false;
                }
            }
            else
            {
                if (ShortcutUtils.CreateShortcut("") == false)
                {
                    // 用户关掉了提示框的话，要将开机自启关闭
                    if (sender != null) ((CheckBox) sender).IsChecked = false;
                }
            }
        }

        /// <summary>
        /// 实时预览时间格式样式
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TimeFormatSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Index 1 stores "24Hour"; index 0 or any other index stores "12Hour". Listeners are
            // told so they can show the new format at once.
            switch (TimeFormatComboBox.SelectedIndex)
            {
                case 0:
                    LocalSettings.Settings.TimeFormat = "12Hour";
                    break;
                case 1:
                    LocalSettings.Settings.TimeFormat = "24Hour";
                    break;
                default:
                    LocalSettings.Settings.TimeFormat = "12Hour";
                    break;
            }
            Notifier.DataChangedNotifier.NotifyTimeFormatChanged();
        }

        private async void LanguageComboBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // An index of -1 means nothing is selected, so no language is stored and no dialog is
            // shown.
            if (LanguageComboBox.SelectedIndex == -1)
            {
                return;
            }
            // The previous language is kept so that cancelling the dialog can restore both the
            // setting and the selection.
            var tempLanguage = LocalSettings.Settings.UserChooseLanguage;
            // The new language is stored before the dialog, so it is already saved when the
            // restart happens.
            switch (LanguageComboBox.SelectedIndex)
            {
                case 0:
                    LocalSettings.Settings.UserChooseLanguage = "zh-CN";
                    break;
                case 1:
                    LocalSettings.Settings.UserChooseLanguage = "en-US";
                    break;
                case 2:
                    LocalSettings.Settings.UserChooseLanguage = "zh-TW";
                    break;
                default:
                    LocalSettings.Settings.UserChooseLanguage = "en-US";
                    break;
            }

            var res = new CustomerDialog(Utils.GetString("Language"),
                    Utils.GetString("ChangeLanguageContent"), Utils.GetString("Restart"),
                    Utils.GetString("Cancel")
                ).ShowDialog();

            if (res is true)
            {
                // The settings dialog holding this page is closed before the application restarts.
                GetParent()?.Close();
                App.Window.Restart();
            }
            else
            {
                // The handler is detached while the old index is restored so that the restore does
                // not reopen the dialog. An unknown previous value becomes en-US at index 1, while
                // GetLanguageUse chooses by Utils.IsVelmerix().
                LocalSettings.Settings.UserChooseLanguage = tempLanguage;
                LanguageComboBox.SelectionChanged -= LanguageComboBoxSelectionChanged;
                switch (tempLanguage)
                {
                    case "zh-CN":
                        LanguageComboBox.SelectedIndex = 0;
                        break;
                    case "en-US":
                        LanguageComboBox.SelectedIndex = 1;
                        break;
                    case "zh-TW":
                        LanguageComboBox.SelectedIndex = 2;
                        break;
                    default:
                        LocalSettings.Settings.UserChooseLanguage = "en-US";
                        LanguageComboBox.SelectedIndex = 1;
                        break;
                }
                LanguageComboBox.SelectionChanged += LanguageComboBoxSelectionChanged;
            }
        }

        private SettingDialog GetParent()
        {
            return Utils.FindParent<SettingDialog>(this);
        }

        /// <summary>
        /// Flips the stored flag first and then sets the box from it, so the box always shows the
        /// saved value; e.Handled stops the box from toggling itself.
        /// </summary>
        private void RingtoneClick(object sender, MouseButtonEventArgs e)
        {
            Mouse.Capture(null);
            e.Handled = true;
            LocalSettings.Settings.EnableRingtone = !LocalSettings.Settings.EnableRingtone;
            if (sender is CheckBox box)
            {
                box.IsChecked = LocalSettings.Settings.EnableRingtone;
            }
        }
        
        private void DateParsingClick(object sender, MouseButtonEventArgs e)
        {
            Mouse.Capture(null);
            e.Handled = true;
            if (sender is CheckBox cbx)
            {
                cbx.IsChecked = !cbx.IsChecked;
                // A null IsChecked counts as parsing on. The remove-date-text option is shown only
                // while parsing is on.
                LocalSettings.Settings.DateParsing = cbx.IsChecked ?? true;
            }

            RemoveDateTextGrid.Visibility = LocalSettings.Settings.DateParsing ? Visibility.Visible : Visibility.Collapsed;
        }

        private void DateTextSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Index 1 stores true; index 0 or any other index stores false.
            switch (DateTextComboBox.SelectedIndex)
            {
                case 0:
                    LocalSettings.Settings.RemoveTimeText = false;
                    break;
                case 1:
                    LocalSettings.Settings.RemoveTimeText = true;
                    break;
                default:
                    LocalSettings.Settings.RemoveTimeText = false;
                    break;
            }
        }
        
        private void WeekStartFromSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Index order Sunday, Monday, Saturday matches InitWeekStartFrom. Any other index
            // stores Sunday, and listeners are then notified.
            switch (WeekStartFromComboBox.SelectedIndex)
            {
                case 0:
                    LocalSettings.Settings.WeekStartFrom = nameof(DayOfWeek.Sunday);
                    break;
                case 1:
                    LocalSettings.Settings.WeekStartFrom = nameof(DayOfWeek.Monday);
                    break;
                case 2:
                    LocalSettings.Settings.WeekStartFrom = nameof(DayOfWeek.Saturday);
                    break;
                default:
                    LocalSettings.Settings.WeekStartFrom = nameof(DayOfWeek.Sunday);
                    break;
            }
            Notifier.DataChangedNotifier.NotifyWeekStartFromChanged();
        }

        private void ShowReminderSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!Utils.IsWindows7())
            {
                // Choosing system notification while toasts are off moves the selection to in-app
                // and returns. Setting the index raises this handler again, which then stores the
                // in-app choice.
                if (ShowReminderComboBox.SelectedIndex == 0 && !SystemToastUtils.CheckSystemToastEnable())
                {
                    ShowReminderComboBox.SelectedIndex = 1;
                    return;
                }

                // Example: index 1 gives in-client true and ShowReminder true; index 2 gives
                // in-client false and ShowReminder false.
                LocalSettings.Settings.ShowReminderInClient = ShowReminderComboBox.SelectedIndex == 1;
                LocalSettings.Settings.ShowReminder = ShowReminderComboBox.SelectedIndex != 2;
            }
            else
            {
                LocalSettings.Settings.ShowReminder = ShowReminderComboBox.SelectedIndex is 0;
            }
        }

        private void OnEnableLunarClick(object sender, MouseButtonEventArgs e)
        {
            // Setting IsChecked raises Checked or Unchecked, whose handler has already passed the
            // value to SettingsHelper before PushLocalSettings runs.
            LunarToggle.IsChecked = !LunarToggle.IsChecked;
            SettingsHelper.PushLocalSettings();
        }

        private void OnEnableHolidayClick(object sender, MouseButtonEventArgs e)
        {
            EnableHolidayToggle.IsChecked = !EnableHolidayToggle.IsChecked;
            SettingsHelper.PushLocalSettings();
        }

        private void OnEnableLunarChanged(object sender, RoutedEventArgs e)
        {
            if (LunarToggle.IsChecked.HasValue)
                SettingsHelper.SetShowLunar(LunarToggle.IsChecked.Value);
        }

        private void OnEnableHolidayChanged(object sender, RoutedEventArgs e)
        {
            if (EnableHolidayToggle.IsChecked.HasValue)
                SettingsHelper.SetShowHoliday(EnableHolidayToggle.IsChecked.Value);
        }

        private async void JumpToAutoStartHelp(object sender, RoutedEventArgs e)
        {
            string url = "https://help.example/forum/topic/19021";
            try
            {
                Utils.TryProcessStartUrl(url);
            }
            catch (Exception)
            {
            }
        }
        
        
        private void OnShowWeekNumClick(object sender, MouseButtonEventArgs e)
        {
            ShowWeekNumToggle.IsChecked = !ShowWeekNumToggle.IsChecked;
        }
        
        private async void OnShowWeekChanged(object sender, RoutedEventArgs e)
        {
            Mouse.Capture(null);
            e.Handled = true;
            // Awaiting lets this handler return to the dispatcher before it reads the box. Mouse
            // capture and e.Handled are set before the await, while the event is still being
            // routed.
            await Task.Delay(1);
            if (sender is CheckBox cbx)
            {
                LocalSettings.Settings.ShowWeek = cbx.IsChecked.GetValueOrDefault();
                SettingsHelper.PushLocalSettings();
            }
        }
        
        private void EnableTimeZoneClick(object sender, MouseButtonEventArgs e)
        {
            Mouse.Capture(null);
            e.Handled = true;
            // Only the stored flag is flipped here; e.Handled stops the box from toggling itself,
            // and the box's IsChecked is not changed in this handler.
            LocalSettings.Settings.EnableTimeZone = !LocalSettings.Settings.EnableTimeZone;
        }
    }
}
