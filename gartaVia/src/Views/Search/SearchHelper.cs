namespace gartaVia.Views.Search
{
    /// <summary>
    /// The text of the search under way, for the views that highlight it; empty when none is.
    /// </summary>
    public static class SearchHelper
    {
        public static string SearchKey { get; set; } = string.Empty;
    }
}
