using System.Windows;
using gartaVia.Views.Detail;

namespace gartaVia
{
    public partial class App
    {
        private static FrameworkElement _operationOwner;

        /// <summary>
        /// Whether a row or card of the task list has a menu, popup or detail window open (an
        /// operation); a click on another row then only ends it.
        /// </summary>
        public static bool IsInOperation()
        {
            return _operationOwner != null;
        }

        /// <summary>
        /// Ends the operation: the task's detail window that it opened closes.
        /// </summary>
        public static void CancelOperation()
        {
            _operationOwner = null;
            TaskDetailWindow.GetWindow()?.TryClose(true);
        }

        public static void SetInOperation(FrameworkElement owner)
        {
            _operationOwner = owner;
        }

        public static void EndOperation(FrameworkElement owner)
        {
            if (_operationOwner == owner) _operationOwner = null;
        }
    }
}
