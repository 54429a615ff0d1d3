using System.Collections.Generic;

namespace gartaVia.Util.Sync
{
    /// <summary>
    /// The paging of a list's completed tasks, kept per list (its load-more identity) while the
    /// program runs: a list shows one page of them until it has been loaded, each later load adds
    /// a page, and selecting the list again from the menu starts it over.
    /// </summary>
    public partial class CompletedListSyncService
    {
        public const int PageSize = 50;

        private static readonly Dictionary<string, int> Limits = new Dictionary<string, int>();

        /// <summary>
        /// How many completed tasks the list shows now.
        /// </summary>
        public static int GetLimit(string key)
        {
            lock (Limits)
            {
                return Limits.TryGetValue(key ?? "", out var limit) ? limit : PageSize;
            }
        }

        /// <summary>
        /// Whether the list has not been loaded since it was selected.
        /// </summary>
        public static bool IsFirstLoad(string key)
        {
            lock (Limits)
            {
                return !Limits.ContainsKey(key ?? "");
            }
        }

        /// <summary>
        /// Records a load: the first one keeps the first page, each later one adds a page. Returns
        /// the new limit.
        /// </summary>
        public static int LoadPage(string key)
        {
            lock (Limits)
            {
                var limit = IsFirstLoad(key) ? PageSize : GetLimit(key) + PageSize;
                Limits[key ?? ""] = limit;
                return limit;
            }
        }

        public static void ResetLimit(string key)
        {
            lock (Limits)
            {
                Limits.Remove(key ?? "");
            }
        }
    }
}
