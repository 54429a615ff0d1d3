using System;
using System.Windows;
using System.Windows.Controls;

namespace gartaVia.Views.Team
{
    /// <summary>
    /// Which changes of a shared list's tasks the user is told of: completed or not, created,
    /// deleted or moved out. Each box tells its new state.
    /// </summary>
    public partial class TeamNotification : UserControl
    {
        public TeamNotification()
        {
            InitializeComponent();
        }

        public event EventHandler<bool> DoCheck;

        public event EventHandler<bool> CreateCheck;

        public event EventHandler<bool> DelCheck;

        private void OnDoClick(object sender, RoutedEventArgs e)
        {
            DoCheck?.Invoke(this, DoOrUndo.IsChecked == true);
        }

        private void OnCreateClick(object sender, RoutedEventArgs e)
        {
            CreateCheck?.Invoke(this, Create.IsChecked == true);
        }

        private void OnDeleteClick(object sender, RoutedEventArgs e)
        {
            DelCheck?.Invoke(this, Delete.IsChecked == true);
        }
    }
}
