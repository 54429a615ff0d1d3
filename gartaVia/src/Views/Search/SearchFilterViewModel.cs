namespace gartaVia.Views.Search
{
    /// <summary>
    /// What a search looks for: its text, and the list it is narrowed to (null for every list).
    /// </summary>
    public class SearchFilterViewModel
    {
        private string _searchKey = string.Empty;

        public string SearchKey
        {
            get => _searchKey;
            set
            {
                _searchKey = value ?? string.Empty;
                SearchHelper.SearchKey = _searchKey;
            }
        }

        public string ProjectId { get; set; }
    }
}
