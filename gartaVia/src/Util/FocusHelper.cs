/*
 * Queues a focus request on the element's dispatcher at Input priority, so the call returns before
 * focus actually moves.
 */
namespace gartaVia.Util
{
    using System.Threading;
    using System.Windows;
    using System.Windows.Threading;

    public static class FocusHelper
    {
        public static void Focus(UIElement element)
        {
            element.Dispatcher.BeginInvoke(DispatcherPriority.Input, new ThreadStart((() => element.Focus())));
        }
    }
}
