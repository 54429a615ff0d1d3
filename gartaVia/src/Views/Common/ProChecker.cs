using System.Linq;
using System.Windows;
using gartaVia.Properties;

namespace gartaVia.Views.Common
{
    /// <summary>
    /// The features that need a paid account.
    /// </summary>
    public enum ProType
    {
        Duration
    }

    public static class ProChecker
    {
        /// <summary>
        /// True for a paid account (Settings.isPro). A free account is shown the upgrade dialog
        /// for the feature and gets false.
        /// </summary>
        public static bool CheckPro(ProType type)
        {
            if (Settings.Default.isPro) return true;
            var app = Application.Current;
            new UpgradeProDialog((string)app.FindResource("Pro_" + type + "_Title"), (string)app.FindResource("Pro_" + type + "_Content"))
            {
                Owner = app.Windows.OfType<Window>().FirstOrDefault(w => w.IsActive) ?? app.MainWindow
            }.ShowDialog();
            return false;
        }
    }
}
