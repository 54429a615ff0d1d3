/*
 * Runs a third-party sign-in for one provider (Google, Facebook, Twitter, Weibo, QQ or WeChat)
 * inside an embedded CefSharp browser. The mode string passed to the constructor sets the start
 * URL and attaches one FrameLoadEnd handler. That handler marshals to the WPF thread and checks
 * whether each loaded URL is that provider's redirect page. When it is, the handler extracts a
 * code or token, and Twitter instead reads a PIN the user types in. The extracted value goes to
 * ThirdLoginSuccess, which signs on through Communicator, stores the user and settings, and
 * replaces the main window.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Threading.Tasks;
using gartaVia.Dal;
using gartaVia.Models;
using gartaVia.Properties;
using gartaVia.Util;
using gartaVia.Util.Twitter;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using CefSharp;
using CefSharp.Wpf;
using EventBus;
using NHotkey.Wpf;

namespace gartaVia.Views
{
    /// <summary>
    /// ThirdLoginChromeWebview.xaml 的交互逻辑
    /// </summary>
    public partial class ThirdLoginChromeWebview
    {
        /// <summary>
        /// Used once in the constructor with option 42 to end the WinINet browser session after the
        /// stored cookies are expired.
        /// </summary>
        [DllImport("wininet.dll", SetLastError = true)]
        private static extern bool InternetSetOption(IntPtr hInternet, int dwOption, IntPtr lpBuffer, int lpdwBufferLength);
        private const int InternetOptionEndBrowserSession = 42;

        /// <summary>
        /// In each provider template, {0} takes the client or app id and {1} the redirect URI. The
        /// same redirect URI is later passed to IsRedirectUrl to recognise the return page.
        /// </summary>
        private const string TencentUrl = "https://graph.qq.com/oauth/show?which=Login&display=pc&client_id={0}&response_type=token&redirect_uri={1}&state=Lw";
        private const string TencentClientId = "YOUR_QQ_CLIENT_ID";
        private const string TencentRedirectUri = "https://signin-cn.example/sign/qq";

        private const string WxUrl = "https://open.weixin.qq.com/connect/qrconnect?appid={0}&redirect_uri={1}&response_type=code&scope=snsapi_login";
        private const string WxAppid = "YOUR_WECHAT_APP_ID";
        private const string WxRedirectUri = "https://signin-cn.example/sign/wechat";


        private const string WeiBoUrl = "https://api.weibo.com/oauth2/authorize?client_id={0}&response_type=code&redirect_uri={1}";
        private const string WeiBoClientId = "YOUR_WEIBO_CLIENT_ID";
        private const string WeiBoRedirectUri = "https://www.signin-cn.example/sign/weibo";

        private const string FbUrl = "https://www.facebook.com/dialog/oauth?client_id={0}&redirect_uri={1}&state=THc&response_type=token&scope=email";
        private const string FbClientId = "YOUR_FACEBOOK_CLIENT_ID";
        private const string FbRedirectUri = "https://todo-app.example/sign/facebook";

        private const string TwitterConsumerKey = "YOUR_TWITTER_CONSUMER_KEY";
        private const string TwitterConsumerSecret = "YOUR_TWITTER_CONSUMER_SECRET";
        /// <summary>
        /// The oob callback selects Twitter's out-of-band flow, in which the user is shown a PIN
        /// instead of being redirected.
        /// </summary>
        private const string TwitterCallBackUri = "oob";


        /// <summary>
        /// Unlike the other templates, this one also takes the scope as {2}. The returned code is
        /// exchanged at TokenUrl using ClientSecret, RedirectUri and GrantType.
        /// </summary>
        private const string GoogleUrl = " https://accounts.google.com/o/oauth2/auth?redirect_uri={1}&response_type=code&client_id={0}&scope={2}&prompt=select_account consent";
        private const string ClientId = "YOUR_GOOGLE_CLIENT_ID";
        private const string OauthScope = "https://www.googleapis.com/auth/userinfo.email https://www.googleapis.com/auth/userinfo.profile";
        private const string ClientSecret = "YOUR_GOOGLE_CLIENT_SECRET";
        private const string RedirectUri = "http://localhost";
        private const string GrantType = "authorization_code";
        private const string TokenUrl = "https://accounts.google.com/o/oauth2/token";



        private readonly SimpleEventBus _eventBus = SimpleEventBus.GetDefaultEventBus();

        public ThirdLoginChromeWebview()
        {
            InitializeComponent();
        }

        public ThirdLoginChromeWebview(string mode)
        {
            InitializeComponent();

            // Expires the cookies stored for these sites so an earlier account is not signed in
            // automatically.
            _DeleteEveryCookie(new Uri("https://www.facebook.com"));
            _DeleteEveryCookie(new Uri("https://www.twitter.com"));
            _DeleteEveryCookie(new Uri("https://api.twitter.com"));
            _DeleteEveryCookie(new Uri("https://www.todo-app.example"));
            _DeleteEveryCookie(new Uri("https://accounts.google.com"));
            InternetSetOption(IntPtr.Zero, InternetOptionEndBrowserSession, IntPtr.Zero, 0);

            // A mode that matches no case leaves the browser without an address or a handler.
            switch (mode)
            {
                case "login_Goole":
                    loginWebBrowser.Address = string.Format(GoogleUrl, ClientId, RedirectUri, OauthScope);
                    loginWebBrowser.FrameLoadEnd += Google_LoginWebBrowser_Navigating;
                    break;
                case "login_Facebook":
                    loginWebBrowser.Address = string.Format(FbUrl, FbClientId, FbRedirectUri);
                    loginWebBrowser.FrameLoadEnd += FB_LoginWebBrowser_Navigating;
                    break;
                case "login_Twitter":
                    // For Twitter, the address is set asynchronously inside login_Twitter after a
                    // request token has been fetched.
                    login_Twitter();
                    loginWebBrowser.FrameLoadEnd += TW_LoginWebBrowser_Navigating;
                    break;
                case "login_Weibo":
                    loginWebBrowser.Address = string.Format(WeiBoUrl, WeiBoClientId, WeiBoRedirectUri);
                    loginWebBrowser.FrameLoadEnd += WeiBo_LoginWebBrowser_Navigating;
                    // Only the Weibo flow turns off Topmost for this window.
                    Topmost = false;
                    break;
                case "login_QQ":
                    loginWebBrowser.Address = string.Format(TencentUrl, TencentClientId, TencentRedirectUri);
                    loginWebBrowser.FrameLoadEnd += QQ_LoginWebBrowser_Navigating;
                    break;
                case "login_Wechat":
                    loginWebBrowser.Address = string.Format(WxUrl, WxAppid, WxRedirectUri);
                    loginWebBrowser.FrameLoadEnd += WechatFrameLoadEnd;
                    break;
            }
        }

        /// <summary>
        /// Passes just the loaded URL to WeChatLogin on the UI thread.
        /// </summary>
        private void WechatFrameLoadEnd(object sender, FrameLoadEndEventArgs e)
        {
            Utils.RunOnUiThread(Dispatcher, () =>
            {
                WeChatLogin(e.Url);
            });
        }

        /// <summary>
        /// Fetches a request token with the oob callback and then navigates to the authorize page
        /// for that token. After a failed PIN, this method is called again to start over with a new
        /// token.
        /// </summary>
        private async void login_Twitter()
        {
            var tw = new TwitterClient(new OAuthInfo
            {
                ConsumerKey = TwitterConsumerKey,
                ConsumerSecret = TwitterConsumerSecret
            });
            string myKey = await tw.GetTwitterRequestTokenAsync(TwitterCallBackUri);
            var url = $"https://api.twitter.com/oauth/authorize?oauth_token={myKey}";
            loginWebBrowser.Address = url;
            loginWebBrowser.FrameLoadEnd += TW_LoginWebBrowser_Navigating;
        }



        /// <summary>
        /// CefSharp raises FrameLoadEnd outside the WPF dispatcher thread, so each provider handler
        /// runs its check through Utils.RunOnUiThread before touching any controls.
        /// </summary>
        private async void Google_LoginWebBrowser_Navigating(object sender, FrameLoadEndEventArgs e)
        {
            Utils.RunOnUiThread(Dispatcher, async () =>
            {
                await GoogleLogin(e);
            });
        }

        private static bool IsRedirectUrl(string url, string redirectUri)
        {
            Uri actual;
            Uri expected;
            return Uri.TryCreate(url, UriKind.Absolute, out actual)
                && Uri.TryCreate(redirectUri, UriKind.Absolute, out expected)
                && Uri.Compare(actual, expected, UriComponents.SchemeAndServer | UriComponents.Path,
                    UriFormat.Unescaped, StringComparison.OrdinalIgnoreCase) == 0;
        }

        private async Task GoogleLogin(FrameLoadEndEventArgs e)
        {
            if (IsRedirectUrl(e.Url, RedirectUri) && e.Url.Contains("?code="))
            {
                string code = e.Url.Substring(e.Url.IndexOf("code=", StringComparison.Ordinal) + 5);
                if (code != "")
                {
                    var postParameters = new List<KeyValuePair<string, string>>
                    {
                        new KeyValuePair<string, string>("code",code),
                        new KeyValuePair<string, string>("client_id",ClientId),
                        new KeyValuePair<string, string>("client_secret",ClientSecret),
                        new KeyValuePair<string, string>("redirect_uri",RedirectUri),
                        new KeyValuePair<string, string>("grant_type",GrantType)
                    };
                    // Posts the code with the client credentials to the token endpoint. An empty
                    // response ends the flow without any change to the window.
                    string json = await Util.NetWork.GetHttpWebRequest(TokenUrl, "",
                        postParameters, null, "POST", true, false);
                    if (json != "")
                    {
                        try
                        {
                            // Invalid JSON or a missing access_token field throws. The exception
                            // is swallowed, which leaves the browser showing.
                            string accessToken = JObject.Parse(json)["access_token"].ToString();
                            if (accessToken != "")
                            {
                                webGrid.Visibility = Visibility.Hidden;
                                resultGrid.Visibility = Visibility.Visible;
                                ThirdLoginSuccess("login_Goole", "", "google.com", accessToken, code);
                            }
                        }
                        catch (Exception)
                        {
                        }

                    }
                }
            }
        }

        private async void TW_LoginWebBrowser_Navigating(object sender, FrameLoadEndEventArgs e)
        {
            Utils.RunOnUiThread(Dispatcher, () =>
            {
                TwitterLogin(e);
            });
        }

        /// <summary>
        /// Shows the progress bar on every frame load. The PIN panel appears only when the loaded
        /// URL is exactly the authorize endpoint with no query.
        /// </summary>
        private void TwitterLogin(FrameLoadEndEventArgs e)
        {
            loginProgressBar.Visibility = Visibility.Visible;
            if (e.Url == "https://api.twitter.com/oauth/authorize")
            {
                pinGrid.Visibility = Visibility.Visible;
            }
        }


        /// <summary>
        /// PIN输入验证
        /// </summary>
        private void pinTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Returns early if the event fires before both controls have been assigned.
            if (pinTextBox == null || PinLoginButton == null)
                return;

            PinLoginButton.IsEnabled = pinTextBox.Text.Length != 0;
        }



        private async void PinLoginButton_Click(object sender, RoutedEventArgs e)
        {
            if (pinTextBox.Text.Length != 0)
            {
                loginProgressBar.Visibility = Visibility.Visible;
                // Builds the OAuth 1.0 header from BaseRequest's nonce, timestamp, request token
                // and signature, and sends the typed PIN as oauth_verifier.
                string Authorization = $"Authorization: OAuth realm=\"\",oauth_consumer_key=\"{TwitterConsumerKey}\",oauth_nonce=\"{BaseRequest.oauth_nonce}\",oauth_signature_method=\"HMAC - SHA1\",oauth_timestamp=\"{BaseRequest.oauth_timestamp}\",oauth_token=\"{BaseRequest.request_token}\",oauth_verifier=\"{pinTextBox.Text}\",oauth_version=\"1.0\",oauth_signature=\"{BaseRequest.signature}\"";
                var json = await NetWork.GetHttpWebRequest("https://api.twitter.com/oauth/access_token", "", null, Authorization, "POST", true, true);
                if (json.Contains("oauth_token_secret"))
                {
                    // Reads the form-encoded reply by offset: oauth_token= is 12 characters long
                    // and oauth_token_secret= is 19. For example,
                    // oauth_token=T&oauth_token_secret=S&user_id=1 yields T and S.
                    string accessToken = json.Substring(json.IndexOf("oauth_token", StringComparison.Ordinal) + 12, json.IndexOf("&", json.IndexOf("oauth_token", StringComparison.Ordinal), StringComparison.Ordinal) - (json.IndexOf("oauth_token", StringComparison.Ordinal) + 12));
                    string accessTokenSecret = json.Substring(json.IndexOf("oauth_token_secret", StringComparison.Ordinal) + 19, json.IndexOf("&", json.IndexOf("oauth_token_secret", StringComparison.Ordinal), StringComparison.Ordinal) - (json.IndexOf("oauth_token_secret", StringComparison.Ordinal) + 19));
                    loginProgressBar.Visibility = Visibility.Hidden;
                    webGrid.Visibility = Visibility.Hidden;
                    resultGrid.Visibility = Visibility.Visible;
                    ThirdLoginSuccess("login_Twitter", "", "", accessToken, "", accessTokenSecret);
                }
                else
                {
                    // On a reply without a token secret, the PIN is cleared and a modal failure
                    // dialog is shown. The flow then restarts with a fresh request token.
                    pinTextBox.Text = "";
                    var customerDialog = new CustomerDialog(Utils.GetString("Login_Failed"), Utils.GetString("Verification_Failed_Have_Try"))
                    {
                        Owner = GetWindow(this)
                    };
                    customerDialog?.ShowDialog();
                    login_Twitter();
                }
            }
        }

        private async void FB_LoginWebBrowser_Navigating(object sender, FrameLoadEndEventArgs e)
        {
            Utils.RunOnUiThread(Dispatcher, () =>
            {
                FacebookLogin(e);
            });
        }

        /// <summary>
        /// Facebook returns the token itself rather than a code, so no exchange step follows.
        /// </summary>
        private void FacebookLogin(FrameLoadEndEventArgs e)
        {
            if (IsRedirectUrl(e.Url, FbRedirectUri) && e.Url.Contains("access_token"))
            {
                // Skips the 13 characters of access_token= and reads up to the next &. For
                // example, #access_token=XYZ&expires_in=60 yields XYZ.
                string accessToken = e.Url.Substring(e.Url.IndexOf("access_token", StringComparison.Ordinal) + 13, e.Url.IndexOf("&", e.Url.IndexOf("access_token", StringComparison.Ordinal), StringComparison.Ordinal) - (e.Url.IndexOf("access_token", StringComparison.Ordinal) + 13));
                webGrid.Visibility = Visibility.Hidden;
                resultGrid.Visibility = Visibility.Visible;
                ThirdLoginSuccess("login_Facebook", "", "", accessToken);
            }
        }


        private async void WeiBo_LoginWebBrowser_Navigating(object sender, FrameLoadEndEventArgs e)
        {
            Utils.RunOnUiThread(Dispatcher, () =>
            {
                WeiboLogin(e);
            });
        }

        /// <summary>
        /// The code is taken from after code= to the end of the URL and passed straight to
        /// ThirdSignon without any exchange here.
        /// </summary>
        private void WeiboLogin(FrameLoadEndEventArgs e)
        {
            if (IsRedirectUrl(e.Url, WeiBoRedirectUri) && e.Url.Contains("code="))
            {
                string code = e.Url.Substring(e.Url.IndexOf("code=", StringComparison.Ordinal) + 5);
                if (code != "")
                {
                    webGrid.Visibility = Visibility.Hidden;
                    resultGrid.Visibility = Visibility.Visible;
                    ThirdLoginSuccess("login_Weibo", code);
                }
            }
        }


        private async void QQ_LoginWebBrowser_Navigating(object sender, FrameLoadEndEventArgs e)
        {
            Utils.RunOnUiThread(Dispatcher, async () =>
            {
                await TencentLogin(e);
            });
        }

        /// <summary>
        /// The token is cut out with the same access_token= offsets as Facebook. The QQ open id is
        /// then fetched with it before signing on.
        /// </summary>
        private async Task TencentLogin(FrameLoadEndEventArgs e)
        {
            if (IsRedirectUrl(e.Url, TencentRedirectUri) && e.Url.Contains("access_token"))
            {
                string accessToken = e.Url.Substring(e.Url.IndexOf("access_token", StringComparison.Ordinal) + 13, e.Url.IndexOf("&", e.Url.IndexOf("access_token", StringComparison.Ordinal), StringComparison.Ordinal) - (e.Url.IndexOf("access_token", StringComparison.Ordinal) + 13));
                // Runs a stop script in the main frame before the browser is hidden.
                loginWebBrowser.GetMainFrame().ExecuteJavaScriptAsync("eval document.execCommand('Stop');", "about:blank");
                webGrid.Visibility = Visibility.Hidden;
                resultGrid.Visibility = Visibility.Visible;
                string openId = await Communicator.GetTencentOpenId(accessToken);
                ThirdLoginSuccess("login_QQ", "", "qq.com", accessToken, openId);
            }
        }

        private void WeChatLogin(string url)
        {
            if (IsRedirectUrl(url, WxRedirectUri) && url.Contains("code="))
            {
                // Reads from after code= to the next &. For example, ?code=C&state=S yields C.
                string code = url.Substring(url.IndexOf("code=") + 5, url.IndexOf("&", url.IndexOf("code=")) - (url.IndexOf("code=") + 5));
                if (code != "")
                {
                    loginWebBrowser.GetMainFrame().ExecuteJavaScriptAsync("eval document.execCommand('Stop');", "about:blank");
                    webGrid.Visibility = Visibility.Hidden;
                    resultGrid.Visibility = Visibility.Visible;
                    ThirdLoginSuccess("login_Wechat", code);
                }
            }
        }

        /// <summary>
        /// Calls ThirdSignon with only the arguments each provider supplies; for a mode outside
        /// these cases, no sign-on call is made. Nothing else happens unless the returned user has
        /// a non-empty userId.
        /// </summary>
        private async void ThirdLoginSuccess(string mode, string code = "", string site = "", string accessToken = "", string openId = "", string accessTokenSecret = "")
        {
            UserModel user = new UserModel();
            switch (mode)
            {
                case "login_Goole":
                    user = await Communicator.ThirdSignon(mode, thirdSite: site, accessToken: accessToken, openId: openId);
                    break;
                case "login_Facebook":
                    user = await Communicator.ThirdSignon(mode, accessToken: accessToken);
                    break;
                case "login_Twitter":
                    user = await Communicator.ThirdSignon(mode, accessToken: accessToken, accessTokenSecret: accessTokenSecret);
                    break;
                case "login_Weibo":
                    user = await Communicator.ThirdSignon(mode, code: code);
                    break;
                case "login_QQ":
                    user = await Communicator.ThirdSignon(mode, thirdSite: site, accessToken: accessToken, openId: openId);
                    break;
                case "login_Wechat":
                    user = await Communicator.ThirdSignon(mode, code: code);
                    break;

            }
            if (user?.userId != null && user.userId != "")
            {
                // Stores the user locally, then saves the id, token, name and inbox id to settings
                // and resets CheckPoint to 0. All of this happens before the inbox is created and
                // the main window is rebuilt.
                await UserDao.UpdateOrInsertUserModelListDBAsync(user);
                Settings.Default["LoginUserId"] = user.userId;
                Settings.Default["LoginUserAuth"] = user.token;
                Settings.Default["LoginUserName"] = user.username;
                Settings.Default["InServerBoxId"] = user.inboxId;
                Settings.Default["CheckPoint"] = 0L;
                Settings.Default.Save();
                await Utils.CreateInbox();
                // Any existing main window is closed and replaced, so a new MainWindow is always
                // shown.
                if (App.Window == null)
                {
                    App.Window = new MainWindow();

                }
                else
                {
                    App.Window.Close();
                    App.Window = new MainWindow();
                }
                // Posts the user with a TimeSpan of 10 ticks, then posts the string
                // ThirdLoginSuccess, before showing the new window and closing this one.
                _eventBus.Post(user, new TimeSpan(10));
                _eventBus.Post("ThirdLoginSuccess");
                App.IsRegisterSuccess = true;
                App.Window.Show();
                Close();
            }
        }



        /// <summary>
        /// Splits the cookie string on semicolons and expires each named entry. For example, a=1;
        /// b=2 expires a and b. Entries without a name before = are skipped, and a Win32Exception
        /// from reading the cookies means nothing is deleted.
        /// </summary>
        private static void _DeleteEveryCookie(Uri url)
        {
            string allCookies = string.Empty;
            try
            {
                allCookies = Application.GetCookie(url);
            }
            catch (Win32Exception)
            {
            }

            if (!string.IsNullOrEmpty(allCookies))
            {
                foreach (string cookie in allCookies.Split(';'))
                {
                    if (cookie.IndexOf('=') > 0)
                    {
                        _DeleteSingleCookie(cookie.Substring(0, cookie.IndexOf('=')).Trim(), url);
                    }
                }
            }
        }

        /// <summary>
        /// Writes the cookie with an empty value and an expiry one day in the past in RFC 1123
        /// format, with path / and domain .facebook.com for every URL passed in. Any exception is
        /// swallowed.
        /// </summary>
        private static void _DeleteSingleCookie(string name, Uri url)
        {
            try
            {
                DateTime yesterday = DateTime.UtcNow - TimeSpan.FromDays(1);
                string expires = $"{name}=; expires={yesterday:R}; path=/; domain=.facebook.com";
                Application.SetCookie(url, expires);
            }
            catch (Exception)
            {
            }
        }
    }
}
