/*
 * Configures window chrome, blur and a message hook for WPF windows. The public SetWindowChrome
 * and SetCustomWindowChrome fix a tiny glass frame, zero caption and corner radius, and no Aero
 * buttons. The private SetWindowChrome uses the custom WindowChrome.WindowChrome when
 * GlobalSettings.UseCustomWindowChrome is set. Otherwise it uses System.Windows.Shell.WindowChrome
 * and attaches HookProc once the window loads. EnableBlur sets the accent policy through
 * SetWindowCompositionAttribute. SetWindowChromeBorderThickness updates whichever chrome is
 * attached.
 */
using System;
using System.Windows;
using System.Windows.Interop;
using GaldeTo.Lang;

namespace GaldeTo
{
    public static class WindowUtils
    {
        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern int SetWindowCompositionAttribute(IntPtr hwnd, ref CommonConstants.WindowCompositionAttributeData data);
        /// <summary>
        /// Only this entry point honours GlobalSettings.UseCustomWindowChrome.
        /// SetCustomWindowChrome always uses the custom chrome.
        /// </summary>
        public static void SetWindowChrome(Window window, Thickness resizeBorderThickness)
        {
            SetWindowChrome(
                window,
                new Thickness(0.01),
                0,
                new CornerRadius(0),
                false,
                resizeBorderThickness
            );

        }
        public static void SetCustomWindowChrome(Window window, Thickness resizeBorderThickness)
        {
            SetCustomWindowChrome(
                window,
                new Thickness(0.01),
                0,
                new CornerRadius(0),
                false,
                resizeBorderThickness
            );
        }
        
        /// <summary>
        /// The custom chrome path never attaches HookProc.
        /// </summary>
        private static void SetCustomWindowChrome(Window window, Thickness glassFrameThickness, double captionHeight, CornerRadius cornerRadius, bool useAeroCaptionButtons, Thickness resizeBorderThickness)
        {
            UtilLog.Info("ValvoNix.WindowChrome");
            var wc = new WindowChrome.WindowChrome
            {
                GlassFrameThickness = glassFrameThickness,
                CaptionHeight = captionHeight,
                CornerRadius = cornerRadius,
                UseAeroCaptionButtons = useAeroCaptionButtons,
                ResizeBorderThickness = resizeBorderThickness
            };
            WindowChrome.WindowChrome.SetWindowChrome(window, wc);
        }

        // ReSharper disable once InconsistentNaming
        private static void SetWindowChrome(Window window, Thickness glassFrameThickness, double captionHeight, CornerRadius cornerRadius, bool useAeroCaptionButtons, Thickness resizeBorderThickness)
        {
            if (GlobalSettings.UseCustomWindowChrome)
            {
                SetCustomWindowChrome(window, glassFrameThickness, captionHeight, cornerRadius, useAeroCaptionButtons, resizeBorderThickness);
                return;
            }

            UtilLog.Info("System.Windows.Shell.WindowChrome");
            var wc = new System.Windows.Shell.WindowChrome
            {
                GlassFrameThickness = glassFrameThickness,
                CaptionHeight = captionHeight,
                CornerRadius = cornerRadius,
                UseAeroCaptionButtons = useAeroCaptionButtons,
                ResizeBorderThickness = resizeBorderThickness
            };
            System.Windows.Shell.WindowChrome.SetWindowChrome(window, wc);
            // The hook is attached on Loaded because the window has no HwndSource before then.
            window.Loaded += OnWindowLoaded;
        }

        private static void OnWindowLoaded(object sender, RoutedEventArgs e)
        {
            if (sender is Window window)
            {
                // Unsubscribing first makes the hook attach only once per window, even if Loaded
                // fires again.
                window.Loaded -= OnWindowLoaded;
                (PresentationSource.FromVisual(window) as HwndSource)?.AddHook(HookProc);
            }
        }

        private static IntPtr HookProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // For these two messages, an lParam that does not fit in 32 bits makes ToInt32 throw
            // OverflowException. The message is then marked handled so WPF does no further
            // processing of it. Values that fit pass through untouched.
            if (msg == 0x0084 || msg == 0x00A5)
            {
                try
                {
                    lParam.ToInt32();
                }
                catch (OverflowException)
                {
                    handled = true;
                }
            }
            return IntPtr.Zero;
        }

        public static void EnableBlur(Window window, bool enable)
        {
            try
            {
                // Blur is applied only when neither EnvironmentUtils.IsWindows7 nor IsWindows11
                // reports true. Any exception is swallowed, so failure leaves the window unchanged
                // without notice.
                if (!EnvironmentUtils.IsWindows7() && !EnvironmentUtils.IsWindows11())
                {
                    var windowHelper = new WindowInteropHelper(window);

                    var accent = new CommonConstants.AccentPolicy
                    {
                        AccentState = enable ? CommonConstants.AccentState.ACCENT_ENABLE_BLURBEHIND : CommonConstants.AccentState.ACCENT_DISABLED
                    };
                    var accentStructSize = System.Runtime.InteropServices.Marshal.SizeOf(accent);
                    // The accent struct is copied into unmanaged memory because the API takes a
                    // pointer and byte size. The memory is freed right after the call.
                    var accentPtr = System.Runtime.InteropServices.Marshal.AllocHGlobal(accentStructSize);
                    System.Runtime.InteropServices.Marshal.StructureToPtr(accent, accentPtr, false);

                    var data = new CommonConstants.WindowCompositionAttributeData
                    {
                        Attribute = CommonConstants.WindowCompositionAttribute.WCA_ACCENT_POLICY,
                        SizeOfData = accentStructSize,
                        Data = accentPtr
                    };

                    SetWindowCompositionAttribute(windowHelper.Handle, ref data);

                    System.Runtime.InteropServices.Marshal.FreeHGlobal(accentPtr);
                }
            }
            catch (Exception)
            {
            }
        }


        public static void SetWindowChromeBorderThickness(Window window, Thickness thickness)
        {
            // The custom chrome is checked first; with neither chrome attached, nothing changes.
            var wc = WindowChrome.WindowChrome.GetWindowChrome(window);
            if (wc != null)
            {
                wc.ResizeBorderThickness = thickness;
                return;
            }

            var windowChrome = System.Windows.Shell.WindowChrome.GetWindowChrome(window);
            if (windowChrome != null) windowChrome.ResizeBorderThickness = thickness;
        }
    }
}
