using System.Collections.Generic;
using System.Threading.Tasks;
using gartaVia.Models;

namespace gartaVia.Dal
{
    public class ProjectWidgetDao : BaseDao<WidgetSettingModel>
    {
        public static async Task<List<WidgetSettingModel>> GetWidgets()
        {
            return await App.Connection.Table<WidgetSettingModel>().ToListAsync();
        }
    }
}
