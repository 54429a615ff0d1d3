using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using gartaVia.Converter;

namespace gartaVia.Views.Calendar
{
    /// <summary>
    /// The task being dragged, drawn in the view's drag popup. It holds the mouse while shown, so
    /// that the moves reach the view and the release, wherever it happens, ends the drag (CellDrop).
    /// </summary>
    public partial class TaskDragCell : UserControl
    {
        private bool _dropped;

        public event EventHandler<MouseEventArgs> CellDrop;

        public TaskDragCell()
        {
            InitializeComponent();
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.OldValue is INotifyPropertyChanged old) old.PropertyChanged -= OnModelChanged;
            if (e.NewValue is INotifyPropertyChanged model) model.PropertyChanged += OnModelChanged;
            SetBackground();
        }

        private void OnModelChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(TaskCellViewModel.AllDayMode)) SetBackground();
        }

        private void SetBackground()
        {
            if (!(DataContext is TaskCellViewModel model)) return;
            CellBorder.Background = (Brush)TaskColorProvider.CalendarProjectBackgroundColor(true, model.Color, model.Status, true);
            TimeText.Visibility = model.AllDayMode ? Visibility.Collapsed : Visibility.Visible;
        }

        private void OnVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (!IsVisible) return;
            _dropped = false;
            if (Mouse.LeftButton == MouseButtonState.Pressed)
            {
                CaptureMouse();
            }
            else
            {
                // Released before the popup showed: the drag ends once the view has its handler.
                Dispatcher.BeginInvoke(new Action(() => Drop(new MouseEventArgs(Mouse.PrimaryDevice, Environment.TickCount))));
            }
        }

        private void OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
            Drop(e);
        }

        /// <summary>
        /// Losing the mouse (another window took it) ends the drag as a release would.
        /// </summary>
        private void OnLostMouseCapture(object sender, MouseEventArgs e)
        {
            Drop(e);
        }

        private void Drop(MouseEventArgs e)
        {
            if (_dropped) return;
            _dropped = true;
            ReleaseMouseCapture();
            CellDrop?.Invoke(this, e);
        }
    }
}
