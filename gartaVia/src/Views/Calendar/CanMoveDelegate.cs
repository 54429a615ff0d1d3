/*
 * Delegate that takes a mouse event and a GeoMargin and returns whether a move is allowed.
 */
using System.Windows.Input;

namespace gartaVia.Views.Calendar
{
    public delegate bool CanMoveDelgate(MouseEventArgs args, GeoMargin margin);
}
