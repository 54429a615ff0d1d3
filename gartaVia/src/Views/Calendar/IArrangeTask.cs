/*
 * Contract for moving a popup with mouse events and registering TaskBar instances, with a CanDrag
 * event that returns bool.
 */
using System;
using System.Windows.Input;

namespace gartaVia.Views.Calendar
{
    public interface IArrangeTask
    {
        void MovePopup(MouseEventArgs e);
        void RegisterTask(object sender, TaskBar taskBar);

        event Func<bool> CanDrag;
    }
}
