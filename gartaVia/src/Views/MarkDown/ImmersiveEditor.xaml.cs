/*
 * Separate editing window for one task's content. On load it navigates its embedded TaskDetail to
 * the given task id, and editor menu actions restyle that content. Exiting closes the window and
 * reloads the main window's task detail.
 */
using System.Windows;
using System.Windows.Input;
using gartaVia.ViewModels;
using gartaVia.Views.Detail;

namespace gartaVia.Views.MarkDown
{
    public partial class ImmersiveEditor
    {
        private readonly int _caretIndex;
        private readonly string _taskId;
        public ImmersiveEditor(string taskId)
        {
            _taskId = taskId;
            this.InitializeComponent();
            InitEvents();
        }

        /// <summary>
        /// Builds the window with no task id and leaves the editor menu unsubscribed.
        /// </summary>
        public ImmersiveEditor()
        {
            this.InitializeComponent();
        }

        private void InitEvents()
        {
            // Unsubscribing first keeps the handler attached only once, even if this runs again.
            EditorMenu.EditorAction -= OnEditorAction;
            EditorMenu.EditorAction += OnEditorAction;
        }
        
        private void OnEditorAction(object sender, string action)
        {
            TaskDetail.SetContentStyle(action);
        }

        private void OnExitClick(object sender, RoutedEventArgs routedEventArgs)
        {
            Exit();
        }

        private async void Exit()
        {
            Close();
            App.Window.TaskDetail.Reload(true);
        }

        private async void OnEditorLoaded(object sender, RoutedEventArgs e)
        {
            TaskDetail.Navigate(_taskId, "", "", "", true, true);
        }

        public void ExitWindow()
        {
            Exit();
        }
    }
    
    public static class ImmersiveEditorCommands
    {
        /// <summary>
        /// The command parameter must be the ImmersiveEditor itself; any other value fails the
        /// cast.
        /// </summary>
        public static readonly ICommand ExitCommand = new RelayCommand(o => { ((ImmersiveEditor) o).ExitWindow(); });
    }
}
