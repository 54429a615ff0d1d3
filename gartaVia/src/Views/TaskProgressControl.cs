using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;

namespace gartaVia.Views
{
    /// <summary>
    /// The task's progress as a bar across the top of the detail, with a pointer that previews the
    /// progress under the mouse. The pointer's progress is -1 while it is hidden.
    /// </summary>
    public class TaskProgressControl : Grid
    {
        private readonly Rectangle _bar;
        private readonly Rectangle _pointer;
        private int _progress;
        private int _pointerProgress = -1;

        public TaskProgressControl()
        {
            IsHitTestVisible = false;
            _bar = new Rectangle { HorizontalAlignment = HorizontalAlignment.Left, Width = 0 };
            _bar.SetResourceReference(Shape.FillProperty, "PrimaryColor10");
            _pointer = new Rectangle { HorizontalAlignment = HorizontalAlignment.Left, Width = 2, Visibility = Visibility.Collapsed };
            _pointer.SetResourceReference(Shape.FillProperty, "PrimaryColor");
            Children.Add(_bar);
            Children.Add(_pointer);
            SizeChanged += (sender, e) => _bar.Width = BarWidth(_progress);
        }

        public int GetProgress()
        {
            return _progress;
        }

        public Task SetProgress(int progress, bool withAnim = false)
        {
            _progress = Math.Max(0, Math.Min(100, progress));
            var width = BarWidth(_progress);
            var done = new TaskCompletionSource<bool>();
            if (!withAnim)
            {
                _bar.BeginAnimation(WidthProperty, null);
                _bar.Width = width;
                done.SetResult(true);
                return done.Task;
            }
            var animation = new DoubleAnimation(width, TimeSpan.FromMilliseconds(250));
            animation.Completed += (sender, e) => done.TrySetResult(true);
            _bar.BeginAnimation(WidthProperty, animation);
            return done.Task;
        }

        public void SetPointerProgress(int progress)
        {
            _pointerProgress = Math.Max(0, Math.Min(100, progress));
            _pointer.Margin = new Thickness(Math.Max(0, BarWidth(_pointerProgress) - _pointer.Width), 0, 0, 0);
            _pointer.Visibility = Visibility.Visible;
        }

        public int GetPointerProgress()
        {
            return _pointerProgress;
        }

        public void HidePointer()
        {
            _pointerProgress = -1;
            _pointer.Visibility = Visibility.Collapsed;
        }

        private double BarWidth(int progress)
        {
            return ActualWidth * progress / 100d;
        }
    }
}
