using System.Threading.Tasks;
using gartaVia.Models;

namespace gartaVia.Dal
{
    public class PomoSummaryDao : BaseDao<PomodoroSummaryModel>
    {
        public static async Task<PomodoroSummaryModel> GetPomoByTaskId(string taskId)
        {
            return await App.Connection.Table<PomodoroSummaryModel>().Where(p => p.taskId == taskId).FirstOrDefaultAsync();
        }
    }
}
