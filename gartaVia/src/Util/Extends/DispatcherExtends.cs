using System;
using System.Windows.Threading;

namespace gartaVia.Util.Extends
{
    public static class DispatcherExtends
    {
        /// <summary>
        /// Runs the action now when called on the dispatcher's thread, else queues it there.
        /// </summary>
        public static void RunOnUiThread(this Dispatcher dispatcher, Action action)
        {
            if (dispatcher.CheckAccess())
            {
                action();
            }
            else
            {
                dispatcher.BeginInvoke(action);
            }
        }
    }
}
