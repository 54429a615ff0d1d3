/*
 * Embeds a calendar web app in a Windows Forms WebBrowser hosted inside a WPF page. Loading
 * fetches a sign-on token and navigates to a culture-dependent auto sign-on address, or shows an
 * upgrade panel when the browser engine's major version is below 10. The page registers with the
 * default event bus, and its check-network and sync events are moved onto the UI thread. There,
 * network state switches between a no-network panel and the browser, and a sync injects a script
 * that refreshes the calendar view. Key and navigation handlers reload on F5 or sign-on pages and
 * block Backspace back-navigation outside text fields through the shared key field.
 */
using CefSharp;
using EventBus;
using Newtonsoft.Json;
using gartaVia.Event;
using gartaVia.Util;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using KeyEventArgs = System.Windows.Input.KeyEventArgs;
using MouseEventArgs = System.Windows.Input.MouseEventArgs;
using System.Diagnostics;
using mshtml;
using Form = System.Windows.Forms;

namespace gartaVia.Views
{
    /// <summary>
    /// CalendarWebPage.xaml 的交互逻辑
    /// </summary>
    public partial class CalendarWebPage : Page
    {
        private System.Windows.Forms.WebBrowser calendarWebBrowser;
        /// <summary>
        /// Set to Back only when Backspace is pressed outside an INPUT or TEXTAREA. The next
        /// Navigating event consumes it once, cancelling that navigation and resetting it to None.
        /// </summary>
        private Keys key;

        SimpleEventBus eventBus = SimpleEventBus.GetDefaultEventBus();

        public CalendarWebPage()
        {
            InitializeComponent();
            // LoadCalendarWebView resolves the hosted browser itself while the field is still
            // null, so it can run before the assignment below.
            LoadCalendarWebView();
            eventBus.Register(this);
            calendarWebBrowser = calendarWebBrowserWindowsFormsHost.Child as System.Windows.Forms.WebBrowser;

        }

        [EventSubscriber]
        public void HandleEvent(CalendarCheckInternetEvent calendarCheckInternetEvent)
        {
            Utils.RunOnUiThread(Dispatcher, () => CheckNetWork());
        }

        [EventSubscriber]
        public void HandleEvent(CalendarWebBrowserSyncEvent calendarWebBrowserSyncEvent)
        {
            Utils.RunOnUiThread(Dispatcher, () => SyncCalendarWebBrowser());
        }

        private void CheckNetWork()
        {
            if (calendarWebBrowser == null)
            {
                calendarWebBrowser = calendarWebBrowserWindowsFormsHost.Child as System.Windows.Forms.WebBrowser;
            }
            // Below version 10, LoadCalendarWebView has already shown the upgrade panel, so the
            // network check leaves the layout alone.
            if (calendarWebBrowser.Version.Major < 10)
            {
                return;
            }
            if (!Utils.IsNetworkAvailable())
            {
                NoNetGrid.Visibility = Visibility.Visible;
                calendarWebBrowserWindowsFormsHost.Visibility = Visibility.Collapsed;
            }
            else
            {
                NoNetGrid.Visibility = Visibility.Collapsed;
                calendarWebBrowserWindowsFormsHost.Visibility = Visibility.Visible;
                SyncCalendarWebBrowser();
            }
        }

        private void SyncCalendarWebBrowser()
        {
            try
            {
                var head = calendarWebBrowser.Document.GetElementsByTagName("head")[0];
                var script = calendarWebBrowser.Document.CreateElement("script");
                var element = script.DomElement as IHTMLScriptElement;
                // The && means the Backbone event is fired only if a Backbone global exists when
                // syncData runs. Each sync appends one more script element to head.
                element.text = "function syncData() {Backbone && Backbone.trigger('refreshCurrentCalendarView') }";
                head.AppendChild(script);
                calendarWebBrowser.Document.InvokeScript("syncData");
            }
            catch (Exception e)
            {
            }
        }

        private async void LoadCalendarWebView()
        {

            if (calendarWebBrowser == null)
            {
                calendarWebBrowser = calendarWebBrowserWindowsFormsHost.Child as System.Windows.Forms.WebBrowser;
            }
            
            
            if (calendarWebBrowser.Version.Major >= 10)
            {
                calendarWebBrowser.ScriptErrorsSuppressed = true;
                // The {0} slot receives the sign-on token. Only the exact setting "zh-CN" selects
                // the first host.
                string UrlTemple = Properties.Settings.Default["CultureInfoSetting"].ToString() == "zh-CN" ?
                    "https://app-cn.example/sign/autoSignOn?token={0}&dest=/#c/all/calendar/m?env=mac" :
                    "https://app.example/sign/autoSignOn?token={0}&dest=/#c/all/calendar/m?env=mac";
                // Awaiting yields the UI thread, so the browser navigates only after the token
                // arrives. Later loads from F5 or sign-on redirects each fetch a fresh token.
                string token = await Communicator.GetSignOnToken();
               string url = String.Format(UrlTemple, token);
               Util.WebBrowserZoomInvoker.AddZoomInvoker(calendarWebBrowser);
                calendarWebBrowser.Navigate(url);
            }
            else
            {
                calendarWebBrowserWindowsFormsHost.Visibility = Visibility.Collapsed;
                ieUpdateGrid.Visibility = Visibility.Visible;
            }
        }


        private bool ExtendFrameControl_oncontextmenu()
        {
            return false;
        }


        private void noNetworkButton_Click(object sender, RoutedEventArgs e)
        {
            if (!Utils.IsNetworkAvailable())
            {
                NoNetGrid.Visibility = Visibility.Visible;
                calendarWebBrowserWindowsFormsHost.Visibility = Visibility.Collapsed;
            }
            else
            {
                NoNetGrid.Visibility = Visibility.Collapsed;
                calendarWebBrowserWindowsFormsHost.Visibility = Visibility.Visible;
                // Blanks the current page before the full token-and-navigate load runs again.
                calendarWebBrowser.Navigate("");
                LoadCalendarWebView();
            }
        }

        private void calendarWebBrowser_Navigating(object sender, WebBrowserNavigatingEventArgs e)
        {

            // For example, a navigation to a URL containing "/signon" starts a new tokenised load.
            // The navigation itself is not cancelled here.
            if (e.Url.ToString().IndexOf("/signon") != -1)
            {
                LoadCalendarWebView();
            }

            // Example: pressing Backspace on a plain div sets key to Back, so the next navigation
            // is cancelled and key returns to None. In a text field key stays None and navigation
            // proceeds.
            if (key == Keys.Back)
            {
                e.Cancel = true;
                key = Keys.None;
            }
        }



        private void calendarWebBrowser_PreviewKeyDown(object sender, PreviewKeyDownEventArgs e)
        {
            if (e.KeyCode == System.Windows.Forms.Keys.F5)
            {
                LoadCalendarWebView();
            }

            if (e.KeyCode == System.Windows.Forms.Keys.Back)
            {
                var active = calendarWebBrowser.Document?.ActiveElement;
                // Tag names are upper-cased so that "input" and "INPUT" compare the same. With no
                // document or active element, tag is null and the key counts as non-editable.
                string tag = active?.TagName?.ToUpperInvariant();
                bool editable = tag == "INPUT" || tag == "TEXTAREA";
                key = editable ? System.Windows.Forms.Keys.None : System.Windows.Forms.Keys.Back;
            }
        }


        /// <summary>
        /// WPF-side counterpart of the F5 handling, using WPF key codes instead of Windows Forms
        /// ones.
        /// </summary>
        private void calendarChromiumWebBrowser_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.F5)
            {
                LoadCalendarWebView();
            }
        }
        

        private void ieUpdateButton_Click(object sender, RoutedEventArgs e)
        {
            string url;
            // Picks the download page language from App.Ci, not from the CultureInfoSetting used
            // for the calendar address.
            if (App.Ci.ToString() == "zh-CN")
            {
                url =
               $"https://support.microsoft.com/zh-cn/help/17621/internet-explorer-downloads";
            }
            else
            {
                url = $"https://support.microsoft.com/en-us/help/17621/internet-explorer-downloads";
            }
            Utils.TryProcessStartUrl(url);
        }

        private void calendarWebBrowser_LoadingStateChanged(object sender, LoadingStateChangedEventArgs e)
        {
        }

        private void calendarWebBrowser_PreviewMouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Marking the right-button release handled stops it from routing further through WPF.
            e.Handled = true;
        }


        private void ReloadItem_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// Hover colour comes from resources. The handler expects the sender to be a Grid.
        /// </summary>
        private void PopupMenuItem_MouseEnter(object sender, MouseEventArgs e)
        {
            (sender as Grid).Background = Utils.FindColorInResource("popup_item_background_hover");
        }

        private void PopupMenuItem_MouseLeave(object sender, MouseEventArgs e)
        {
            (sender as Grid).Background = Utils.FindColorInResource("popup_item_background");
        }
    }
}
