using System.Windows.Controls;
using System.Windows.Input;
using gartaVia.Properties;

namespace gartaVia.Views.Pomo
{
    /// <summary>
    /// The focus timer's settings, in PomoSettingsWindow; they are written back when it closes.
    /// </summary>
    public partial class PomoSettings : UserControl
    {
        public PomoSettings()
        {
            InitializeComponent();
            var settings = Settings.Default;
            PomoDurationBox.Text = settings.PomoDuration.ToString();
            ShortBreakBox.Text = settings.ShortBreakDuration.ToString();
            LongBreakBox.Text = settings.LongBreakDuration.ToString();
            LongBreakEveryBox.Text = settings.LongBreakEvery.ToString();
            AutoBreakCheckBox.IsChecked = settings.AutoBreak;
            AutoNextPomoCheckBox.IsChecked = settings.AutoNextPomo;
            PomoTimerCheckBox.IsChecked = settings.PomoTimer;
            ShortcutBox.Text = settings.PomoShortcut;
        }

        /// <summary>
        /// Keeps the key pressed with its modifiers as the shortcut; Backspace clears it.
        /// </summary>
        private void OnShortcutKeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = true;
            var key = e.Key == Key.System ? e.SystemKey : e.Key;
            if (key == Key.Back || key == Key.Delete)
            {
                ShortcutBox.Text = "";
                return;
            }
            if (Keyboard.Modifiers == ModifierKeys.None || key is Key.LeftCtrl or Key.RightCtrl or Key.LeftAlt or Key.RightAlt
                    or Key.LeftShift or Key.RightShift or Key.LWin or Key.RWin)
            {
                return;
            }
            ShortcutBox.Text = (string)new KeyGestureConverter().ConvertToInvariantString(new KeyGesture(key, Keyboard.Modifiers));
        }

        public void SaveShortcut()
        {
            Settings.Default.PomoShortcut = ShortcutBox.Text;
        }

        /// <summary>
        /// Writes the settings; the server keeps no copy of them (see SettingsHelper), so they are saved here.
        /// </summary>
        public void SyncRemoteSettings()
        {
            var settings = Settings.Default;
            settings.PomoDuration = Minutes(PomoDurationBox.Text, settings.PomoDuration, 180);
            settings.ShortBreakDuration = Minutes(ShortBreakBox.Text, settings.ShortBreakDuration, 60);
            settings.LongBreakDuration = Minutes(LongBreakBox.Text, settings.LongBreakDuration, 60);
            settings.LongBreakEvery = Minutes(LongBreakEveryBox.Text, settings.LongBreakEvery, 10);
            settings.AutoBreak = AutoBreakCheckBox.IsChecked == true;
            settings.AutoNextPomo = AutoNextPomoCheckBox.IsChecked == true;
            settings.PomoTimer = PomoTimerCheckBox.IsChecked == true;
            settings.Save();
        }

        /// <summary>
        /// A whole number from 1 to <paramref name="max"/>; anything else keeps <paramref name="current"/>.
        /// </summary>
        private static int Minutes(string text, int current, int max)
        {
            return int.TryParse(text, out var value) && value >= 1 && value <= max ? value : current;
        }
    }
}
