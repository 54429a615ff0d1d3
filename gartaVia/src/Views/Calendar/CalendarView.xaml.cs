/*
 * Declares a callback type that takes a task cell's view model and the mouse event arguments.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using gartaVia.Util;
using gartaVia.ViewModels;
using Point = System.Windows.Point;

namespace gartaVia.Views.Calendar
{
    public delegate void DragCellDelegate(TaskCellViewModel model, MouseEventArgs e);
}
