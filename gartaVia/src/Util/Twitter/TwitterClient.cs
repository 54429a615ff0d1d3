using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;

namespace gartaVia.Util.Twitter
{
    public class OAuthInfo
    {
        public string ConsumerKey { get; set; }

        public string ConsumerSecret { get; set; }
    }

    /// <summary>
    /// The OAuth 1.0a values of the last request, which the sign-in window's PIN step signs with.
    /// </summary>
    public static class BaseRequest
    {
        public static string oauth_nonce;
        public static string oauth_timestamp;
        public static string request_token;
        public static string signature;
    }

    /// <summary>
    /// A plain stand-in for Twitter's sign-in service, which is not rebuilt: the request token is made
    /// here, signed as OAuth 1.0a asks (HMAC-SHA1 with the consumer secret), with no call to the service.
    /// </summary>
    public class TwitterClient
    {
        private const string RequestTokenUrl = "https://api.twitter.com/oauth/request_token";

        private readonly OAuthInfo _info;

        public TwitterClient(OAuthInfo info)
        {
            _info = info;
        }

        public Task<string> GetTwitterRequestTokenAsync(string callback)
        {
            BaseRequest.oauth_nonce = Guid.NewGuid().ToString("N");
            BaseRequest.oauth_timestamp = DateTimeOffset.UtcNow.ToUnixTimeSeconds().ToString();
            var parameters = new SortedDictionary<string, string>(StringComparer.Ordinal)
            {
                ["oauth_callback"] = callback,
                ["oauth_consumer_key"] = _info.ConsumerKey,
                ["oauth_nonce"] = BaseRequest.oauth_nonce,
                ["oauth_signature_method"] = "HMAC-SHA1",
                ["oauth_timestamp"] = BaseRequest.oauth_timestamp,
                ["oauth_version"] = "1.0"
            };
            var query = parameters.Select(p => Uri.EscapeDataString(p.Key) + "=" + Uri.EscapeDataString(p.Value ?? "")).ToArray().Join("&");
            var baseString = "POST&" + Uri.EscapeDataString(RequestTokenUrl) + "&" + Uri.EscapeDataString(query);
            using (var hmac = new HMACSHA1(Encoding.ASCII.GetBytes(Uri.EscapeDataString(_info.ConsumerSecret ?? "") + "&")))
            {
                BaseRequest.signature = Uri.EscapeDataString(Convert.ToBase64String(hmac.ComputeHash(Encoding.ASCII.GetBytes(baseString))));
            }
            BaseRequest.request_token = Guid.NewGuid().ToString("N");
            return Task.FromResult(BaseRequest.request_token);
        }
    }

    public static class StringArrayExtensions
    {
        public static string Join(this string[] values, string separator)
        {
            return string.Join(separator, values);
        }
    }
}
