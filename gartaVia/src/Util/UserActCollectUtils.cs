using GaldeTo.Lang;

namespace gartaVia.Util
{
    /// <summary>
    /// Records what the user clicks. The usage-statistics service it reported to is not part of the
    /// program; the click goes to the log.
    /// </summary>
    public static class UserActCollectUtils
    {
        public static void AddClickEvent(string category, string label, string action)
        {
            UtilLog.Info("click " + category + "/" + label + "/" + action);
        }
    }
}
