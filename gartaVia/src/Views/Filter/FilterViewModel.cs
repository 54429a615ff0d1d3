using gartaVia.Models;

namespace gartaVia.Views.Filter
{
    /// <summary>
    /// A filter as FilterEditDialog saved it.
    /// </summary>
    public class FilterViewModel
    {
        public FilterViewModel(FilterModel filterModel)
        {
            FilterModel = filterModel;
        }

        public FilterModel FilterModel { get; }
    }
}
