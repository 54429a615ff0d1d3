/*
 * Manages the user's calendar subscriptions by URL. On load, ConnectList is filled with every
 * stored CalendarConnectInfo. Adding checks the typed text, stores it as a new record for the
 * current user, clears the box and reloads the list. Removing deletes the selected record and
 * reloads the same way.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using CalleBex;
using GaldeTo;
using gartaVia.Util;
using ObdaNo;

namespace gartaVia.Views.Config
{
    /// <summary>
    /// SubscribeCalendarWindow.xaml 的交互逻辑
    /// </summary>
    public partial class SubscribeCalendarWindow
    {
        public SubscribeCalendarWindow()
        {
            InitializeComponent();
        }

        public override void OnApplyTemplate()
        {
            Utils.InitBaseEvents(this, GetTemplateChild);
            base.OnApplyTemplate();
        }

        /// <summary>
        /// The user's subscriptions, kept by CalleBex as CalendarConnectInfo (account: the calendar's address).
        /// </summary>
        private async void OnWindowLoaded(object sender, RoutedEventArgs e)
        {
            ConnectList.ItemsSource = await CalendarConnectInfoDao.GetAllConnectsAsync();
        }

        private async void OnAddClick(object sender, RoutedEventArgs e)
        {
            var url = UrlBox.Text.Trim();
            if (!Uri.TryCreate(url, UriKind.Absolute, out var uri) || !(uri.Scheme is "http" or "https" or "webcal"))
            {
                return;
            }
            // The id is a fresh Guid in "N" format, which is 32 hex digits with no hyphens. The
            // trimmed URL goes into account, and site is fixed to "url".
            await CalendarConnectInfoDao.InsertAsync(new CalendarConnectInfo
            {
                id = Guid.NewGuid().ToString("N"),
                account = url,
                site = "url",
                userId = GlobalSettings.UserId,
                createdTime = DateTime.Now
            });
            UrlBox.Text = "";
            // Calls the load handler again so the list is re-queried and shows the new record.
            OnWindowLoaded(sender, e);
        }

        private async void OnRemoveClick(object sender, RoutedEventArgs e)
        {
            // Does nothing when no row is selected.
            if (ConnectList.SelectedItem is CalendarConnectInfo connect)
            {
                await CalendarConnectInfoDao.DeleteConnectsAsync(new List<CalendarConnectInfo> { connect });
                OnWindowLoaded(sender, e);
            }
        }
    }
}
