using System.Windows;

namespace gartaVia.Views
{
    /// <summary>
    /// Tells a free account what upgrading would allow. ShowDialog returns true when Upgrade is
    /// clicked; the dialog itself changes nothing about the account.
    /// </summary>
    public partial class UpgradeProDialog : Window
    {
        public UpgradeProDialog(string title, string content)
        {
            InitializeComponent();
            Title = title;
            TitleTextBlock.Text = title;
            ContentTextBlock.Text = content;
        }

        private void OnUpgradeClick(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
