// Stands for the third-party sign-in services (Google, Facebook, Weibo, QQ, WeChat, ...), which are
// not rebuilt: an authorization address (OAuth 2: client_id, or WeChat's appid, redirect_uri, response_type) is answered
// at once as if the user had agreed, with the redirect that carries a code or an access token. The
// identity is the same for one client and one user of this machine, so signing in again finds the
// same account on the program's server. The browser stand-in (CefSharp.cs) goes on to that redirect.
using System;
using System.Linq;

namespace CefSharp
{
    public static class ThirdPartySignIn
    {
        /// <summary>
        /// The redirect for an authorization address; null for any other address.
        /// </summary>
        public static string Answer(string address)
        {
            var query = (address ?? "").Trim().Split('?').Skip(1).FirstOrDefault();
            if (query == null)
            {
                return null;
            }
            var parameters = query.Split('&').Select(p => p.Split(new[] { '=' }, 2)).Where(p => p.Length == 2)
                .ToDictionary(p => p[0], p => Uri.UnescapeDataString(p[1].Replace('+', ' ')));
            if (!parameters.TryGetValue("redirect_uri", out var redirect) || !parameters.TryGetValue("response_type", out var type)
                || !(parameters.TryGetValue("client_id", out var client) || parameters.TryGetValue("appid", out client)))
            {
                return null;
            }
            parameters.TryGetValue("state", out var state);
            var identity = Uri.EscapeDataString(client + "-" + Environment.UserName);
            var answer = (type == "token" ? "access_token=" : "code=") + identity + "&state=" + Uri.EscapeDataString(state ?? "");
            return redirect + (type == "token" ? "#" : redirect.Contains('?') ? "&" : "?") + answer;
        }
    }
}
