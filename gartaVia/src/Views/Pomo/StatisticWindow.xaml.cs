/*
 * Window that shows statistics in an embedded browser. On init, it builds a localized auto-sign-on
 * URL, fetches a sign-on token asynchronously and navigates to the URL with that token filled in.
 */
using System;
using System.Globalization;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using gartaVia.Util;

namespace gartaVia.Views.Pomo
{
    /// <summary>
    /// StatisticWindow.xaml 的交互逻辑
    /// </summary>
    public partial class StatisticWindow : Window
    {
        public StatisticWindow()
        {
            InitializeComponent();
        }

        private async void OnWindowInit(object sender, EventArgs e)
        {
            // The doubled braces leave a literal {0} placeholder in the interpolated template. The
            // language segment is zh_CN when Utils.IsCn() is true and en_US otherwise.
            var urlTemple = $@"{BaseUrl.GetApiDomain()}/sign/autoSignOn?token={{0}}&dest=/webapp/{(Utils.IsCn()
                            ? "zh_CN"
                            : "en_US")}/#statistics?env=windows";
            // ConfigureAwait(true) resumes on the captured UI context, so StatWebBrowser is
            // navigated from the window's thread.
            var signOnToken = await Communicator.GetSignOnToken().ConfigureAwait(true);
            var url = string.Format(CultureInfo.InvariantCulture, urlTemple, signOnToken);
            StatWebBrowser.Navigate(url);
        }
    }
}
