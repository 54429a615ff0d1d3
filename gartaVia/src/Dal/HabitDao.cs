using System.Threading.Tasks;
using gartaVia.Models;

namespace gartaVia.Dal
{
    public class HabitDao : BaseDao<HabitModel>
    {
        public static async Task<HabitModel> GetHabitById(string id)
        {
            return await App.Connection.Table<HabitModel>().Where(h => h.Id == id).FirstOrDefaultAsync();
        }
    }
}
