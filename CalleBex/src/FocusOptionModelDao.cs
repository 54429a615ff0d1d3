/*
 * Deletes every stored focus option except those whose id equals ignoreId, across all users since
 * GetAllAsync applies no user filter, with one awaited delete per row.
 */
using System.Threading.Tasks;
using ObdaNo;

namespace CalleBex
{
    public class FocusOptionModelDao : BaseDao<FocusOptionModel>
    {
        public static async Task DeleteAll(string ignoreId)
        {
            var modelList = await GetAllAsync();
            if (modelList?.Count > 0)
            {
                foreach (var model in modelList)
                {
                    if (ignoreId != model.id)
                    {
                        await DeleteAsync(model);
                    }
                }
            }
        }
    }
}
