using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using GaldeTo.Lang;

namespace gartaVia.Util
{
    /// <summary>
    /// One HTTP request whose answer is read as text.
    /// </summary>
    public static class NetWork
    {
        private static readonly HttpClient Http = new HttpClient();

        /// <summary>
        /// Sends <paramref name="postData"/> as JSON, or else <paramref name="parameters"/> as a form.
        /// A <paramref name="url"/> that is not <paramref name="fullUrl"/> is a path on the server
        /// (BaseUrl). <paramref name="authorization"/> is the user's token, or with
        /// <paramref name="authorizationIsHeader"/> a whole "Name: value" header line. Gives the
        /// answer's body, or "" when the request fails.
        /// </summary>
        public static async Task<string> GetHttpWebRequest(string url, string postData,
            List<KeyValuePair<string, string>> parameters, string authorization, string method, bool fullUrl,
            bool authorizationIsHeader)
        {
            try
            {
                using (var request = new HttpRequestMessage(new HttpMethod(method), fullUrl ? url : BaseUrl.GetApiDomain() + url))
                {
                    if (!string.IsNullOrEmpty(postData))
                    {
                        request.Content = new StringContent(postData, Encoding.UTF8, "application/json");
                    }
                    else if (parameters != null)
                    {
                        request.Content = new FormUrlEncodedContent(parameters);
                    }
                    if (!string.IsNullOrEmpty(authorization))
                    {
                        if (authorizationIsHeader)
                        {
                            var colon = authorization.IndexOf(':');
                            request.Headers.TryAddWithoutValidation(authorization.Substring(0, colon).Trim(), authorization.Substring(colon + 1).Trim());
                        }
                        else
                        {
                            Communicator.Authorize(request, authorization);
                        }
                    }
                    using (var response = await Http.SendAsync(request))
                    {
                        return (await UtilHttp.ToStringResponseAsync(response)).Content ?? "";
                    }
                }
            }
            catch (Exception e) when (e is HttpRequestException || e is TaskCanceledException || e is UriFormatException)
            {
                UtilLog.Warn(method + " " + url + ": " + e.Message);
                return "";
            }
        }

        public static Task<string> getHttpWebRequest(string url, string postData,
            List<KeyValuePair<string, string>> parameters, string authorization, string method, bool fullUrl,
            bool authorizationIsHeader)
        {
            return GetHttpWebRequest(url, postData, parameters, authorization, method, fullUrl, authorizationIsHeader);
        }
    }
}
