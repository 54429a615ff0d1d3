using System.Collections.Generic;
using System.Threading.Tasks;
using gartaVia.Models;

namespace gartaVia.Dal
{
    public class FilterDao : BaseDao<FilterModel>
    {
        /// <summary>
        /// The filters not deleted, in sort order.
        /// </summary>
        public static async Task<List<FilterModel>> GetAllFilters()
        {
            return await App.Connection.Table<FilterModel>().Where(f => f.deleted == 0).OrderBy(f => f.sortOrder).ToListAsync();
        }

        public static async Task<FilterModel> GetFilterById(string id)
        {
            return await App.Connection.Table<FilterModel>().Where(f => f.id == id).FirstOrDefaultAsync();
        }

        public static async Task<int> UpdateFilter(FilterModel filter)
        {
            return await App.Connection.UpdateAsync(filter);
        }
    }
}
