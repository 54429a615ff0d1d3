/*
 * Shows an update notice with a title, content and optional button text, and lets the user open an
 * upgrade page in the browser or dismiss it. Each constructor registers the window on the default
 * event bus and OnClosed unregisters it, so HandleEvent gets the string messages only while the
 * window is open. Both those messages and the window's own activation overrides set Topmost
 * briefly and then clear it, which brings the window forward without keeping it above other
 * windows.
 */
using EventBus;
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

using gartaVia.Util;

namespace gartaVia.Views
{
    /// <summary>
    /// UpdateMessageWindow.xaml 的交互逻辑
    /// </summary>
    public partial class UpdateMessageWindow : Window
    {
        private SimpleEventBus eventBus = SimpleEventBus.GetDefaultEventBus();
        public UpdateMessageWindow()
        {
            InitializeComponent();
            eventBus.Register(this);


        }

        public UpdateMessageWindow(string title, string content)
        {
            InitializeComponent();
            eventBus.Register(this);

            this.updateTitleTextBlock.Text = title;
            this.updateContentTextBlock.Text = content;
        }

        public UpdateMessageWindow(string title, string content, string buttonContent)
        {
            InitializeComponent();
            eventBus.Register(this);
            this.updateTitleTextBlock.Text = title;
            this.updateContentTextBlock.Text = content;
            this.UpdateNowButton.Content = buttonContent;
        }
        /// <summary>
        /// Reacts only to "OnDeactivated" and "OnActivated"; other strings are ignored, and Topmost
        /// is changed through this window's Dispatcher.
        /// </summary>
        [EventSubscriber]
        public void HandleEvent(string str)
        {
            if (str == "OnDeactivated")
            {
                Utils.RunOnUIThread(this.Dispatcher, () =>
                {
                    Topmost = false;
                });

                return;
            }
            if (str == "OnActivated")
            {
                // Topmost goes true for about a millisecond and then false, raising the window
                // once without pinning it.
                Utils.RunOnUIThread(this.Dispatcher, async () =>
                {
                    Topmost = true;
                    await Task.Delay(1);
                    Topmost = false;
                });

                return;
            }
        }
        protected override void OnDeactivated(EventArgs e)
        {
            Topmost = false;
            base.OnDeactivated(e);
        }

        /// <summary>
        /// base.OnActivated runs only after the Topmost toggle has finished, because the method
        /// awaits first.
        /// </summary>
        protected override async void OnActivated(EventArgs e)
        {
            Topmost = true;
            await Task.Delay(1);
            Topmost = false;
            base.OnActivated(e);
        }

        protected override void OnClosed(EventArgs e)
        {
            eventBus.Unregister(this);
            base.OnClosed(e);
        }

        private void Window_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // DragMove lets a press anywhere on the window move it, and only while the left button
            // is held.
            if (e.LeftButton == System.Windows.Input.MouseButtonState.Pressed)
            {
                this.DragMove();
                e.Handled = false;
            }
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult throws InvalidOperationException unless the window was opened
            // with ShowDialog.
            this.DialogResult = false;
            Close();
        }

        private async void UpdateNowButton_Click(object sender, RoutedEventArgs e)
        {
            // If the button text equals the localized "Remind_Now" string, the button only closes
            // with a true result; any other text opens the upgrade page.
            if (UpdateNowButton.Content.ToString() != Utils.GetString("Remind_Now"))
            {
                // The culture setting picks the template: "zh-CN" gets one address and every other
                // culture the other, and the token fills {0}.
                var UrlTemple = Properties.Settings.Default["CultureInfoSetting"].ToString() == "zh-CN"
                    ? "https://cn.service.example/sign/autoSignOn?token={0}&dest=/about/upgrade"
                    : "https://service.example/sign/autoSignOn?token={0}&dest=/about/upgrade";
                var token = await Communicator.GetSignOnToken();


                Utils.TryProcessStartUrl(String.Format(UrlTemple, token));
                // The button is hidden and afterUpdateTextBlock shown after the page is launched.
                UpdateNowButton.Visibility = Visibility.Hidden;
                afterUpdateTextBlock.Visibility = Visibility.Visible;
                try
                {
                    // On a dialog, setting DialogResult also closes the window; the empty catch
                    // absorbs the exception raised when it was not shown with ShowDialog.
                    this.DialogResult = true;
                }
                catch
                {

                }

            }
            else
            {
                try
                {
                    this.DialogResult = true;
                }
                catch
                {

                }
                // The explicit Close covers the case where setting DialogResult threw.
                Close();
            }
        }
    }
}
