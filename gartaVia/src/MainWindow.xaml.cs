using System.Windows;

namespace gartaVia
{
    /// <summary>
    /// The main window: the lists menu on the left, the selected list's tasks in the middle, the
    /// selected task on the right, and the calendar in place of the last two. Each part is set up
    /// by its own partial file.
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
            InitMenu();
            InitList();
            InitDetail();
            InitCalendar();
            InitFocus();
        }

        partial void InitMenu();

        partial void InitList();

        partial void InitDetail();

        partial void InitCalendar();

        partial void InitFocus();
    }
}
