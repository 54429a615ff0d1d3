using gartaVia.Properties;

namespace gartaVia.Util
{
    /// <summary>
    /// Where the server is: the ServerUrl setting, without a closing slash.
    /// </summary>
    public static class BaseUrl
    {
        public static string GetApiDomain()
        {
            return Settings.Default.ServerUrl.TrimEnd('/');
        }
    }
}
