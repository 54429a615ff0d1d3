// Stand-in for the WindowChrome library (namespace WindowChrome), which no package registry serves.
// It hands on to WPF's own System.Windows.Shell.WindowChrome, which does the work.
using System.Windows;

namespace WindowChrome
{
    public class WindowChrome : System.Windows.Shell.WindowChrome
    {
        public static void SetWindowChrome(Window window, WindowChrome chrome)
        {
            System.Windows.Shell.WindowChrome.SetWindowChrome(window, chrome);
        }

        public static new WindowChrome GetWindowChrome(Window window)
        {
            return System.Windows.Shell.WindowChrome.GetWindowChrome(window) as WindowChrome;
        }

        protected override Freezable CreateInstanceCore()
        {
            return new WindowChrome();
        }
    }
}
