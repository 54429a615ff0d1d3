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
                modelList.ForEach(async model =>
                {
                    if (ignoreId != model.id)
                    {
                        await DeleteAsync(model);
                    }
                });
            }
        }
    }
}
