// Replacement for the CefSharp embedded Chromium browser (namespaces CefSharp and CefSharp.Wpf), which no
// package registry serves; a plain stand-in, as a browser engine is not rebuilt. ChromiumWebBrowser shows
// no page: setting Address raises FrameLoadEnd with that address once the caller's current work on the
// UI thread is done, so handlers added just after the set still receive it; the main frame runs no script.
// An authorization address of a sign-in service goes on to the redirect that ThirdPartySignIn answers.
using System;
using System.Windows.Controls;

namespace CefSharp
{
    public class FrameLoadEndEventArgs : EventArgs
    {
        public FrameLoadEndEventArgs(string url)
        {
            Url = url;
        }

        public string Url { get; }
    }

    public class LoadingStateChangedEventArgs : EventArgs
    {
    }

    public interface IFrame
    {
        void ExecuteJavaScriptAsync(string code, string scriptUrl);
    }
}

namespace CefSharp.Wpf
{
    public class ChromiumWebBrowser : Control
    {
        private static readonly IFrame NoPageFrame = new MainFrame();

        private string _address;

        public event EventHandler<FrameLoadEndEventArgs> FrameLoadEnd;

        public string Address
        {
            get { return _address; }
            set
            {
                _address = value;
                Dispatcher.BeginInvoke(new Action(() => FrameLoadEnd?.Invoke(this, new FrameLoadEndEventArgs(value))));
                var signedIn = ThirdPartySignIn.Answer(value);
                if (signedIn != null)
                {
                    Dispatcher.BeginInvoke(new Action(() => Address = signedIn));
                }
            }
        }

        public IFrame GetMainFrame()
        {
            return NoPageFrame;
        }

        // No page is loaded, so there is nothing to run a script in.
        private sealed class MainFrame : IFrame
        {
            public void ExecuteJavaScriptAsync(string code, string scriptUrl)
            {
            }
        }
    }
}
