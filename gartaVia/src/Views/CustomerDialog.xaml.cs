using System.Windows;

namespace gartaVia.Views
{
    /// <summary>
    /// A message (OK only) or a question (OK and Cancel). ShowDialog returns true when OK is
    /// clicked, false on Cancel, Esc or closing.
    /// </summary>
    public partial class CustomerDialog : Window
    {
        public CustomerDialog(string title, string content) : this(title, content, MessageBoxButton.OK)
        {
        }

        public CustomerDialog(string title, string content, MessageBoxButton button)
        {
            InitializeComponent();
            Title = title;
            TitleTextBlock.Text = title;
            ContentTextBlock.Text = content;
            if (button == MessageBoxButton.OK)
            {
                CancelButton.Visibility = Visibility.Collapsed;
            }
        }

        public CustomerDialog(string title, string content, string okText, string cancelText) : this(title, content, MessageBoxButton.OKCancel)
        {
            OkButton.Content = okText;
            CancelButton.Content = cancelText;
        }

        public CustomerDialog(string title, string content, string okText, string cancelText, Window owner, bool topmost) : this(title, content, okText, cancelText)
        {
            Owner = owner;
            Topmost = topmost;
        }

        private void OnOkClick(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
