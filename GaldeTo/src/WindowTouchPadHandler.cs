/*
 * Attaches a window-message hook to WPF windows and reports one message as a boolean callback. A
 * static dictionary maps each window to its handler. AddHook creates or reuses the handler and
 * registers Hook on the window's HwndSource. RemoveHook drops the entry and detaches the hook.
 * Hook reads a signed delta from wParam and invokes the action with whether it is positive.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Interop;

namespace GaldeTo
{
    public class WindowTouchPadHandler
    {
        private Action<bool> _action;
        private Window _window;
        private static readonly Dictionary<Window, WindowTouchPadHandler> Handlers = new Dictionary<Window, WindowTouchPadHandler>();

        private WindowTouchPadHandler(Window window, Action<bool> action)
        {
            _action = action;
            _window = window;
        }

        public static void AddHook(Window window, Action<bool> action)
        {
            if (window == null)
                return;
            WindowTouchPadHandler handler = null;
            // A repeat AddHook for the same window keeps the first action and only registers the
            // hook again.
            if (Handlers.ContainsKey(window))
            {
                handler = Handlers[window];
            }
            else
            {
                handler = new WindowTouchPadHandler(window, action);
                Handlers[window] = handler;
            }
            handler.AddHook();
        }

        public static void RemoveHook(Window window)
        {
            if (window == null)
                return;
            if (Handlers.ContainsKey(window))
            {
                var handler = Handlers[window];
                Handlers.Remove(window);
                handler.RemoveHook();
            }
        }

        private void RemoveHook()
        {
            (PresentationSource.FromVisual(_window) as HwndSource)?.RemoveHook(Hook);
            _window = null;
            _action = null;
        }

        private void AddHook()
        {
            var source = PresentationSource.FromVisual(_window) as HwndSource;
            // Removing before adding keeps Hook registered only once on repeat calls. With no
            // HwndSource yet, nothing is attached.
            source?.RemoveHook(Hook);
            source?.AddHook(Hook);
        }

        private IntPtr Hook(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // The message is marked as answered by returning 1, while handled stays false.
            if (msg == 0x020E)
            {
                int delta = 0;
                if (CommonConstants.IsX64)
                {
                    delta = LOWORD(wParam);
                }
                else
                {
                    delta = (short)HIWORD(wParam);
                }
                _action.Invoke(delta > 0);
                return new IntPtr(1);
            }
            return IntPtr.Zero;
        }



        private static int HIWORD(IntPtr ptr)
        {
            // Bits 16–31 masked to 0–65535; the caller's short cast restores the sign. Example:
            // 0xFF880000 gives 0xFF88, then −120, so the action gets false.
            return (ptr.ToInt32() >> 16) & 0xFFFF;
        }

        private static int LOWORD(IntPtr ptr)
        {
            // Keeps the low 32 bits, then an arithmetic shift by 16 yields the signed upper half.
            // Example: 0x00780000 gives 120, so the action gets true.
            return (short)((int)ptr.ToInt64() >> 16);
        }
    }
}
