using System.Threading.Tasks;
using gartaVia.Models;

namespace gartaVia.Dal
{
    /// <summary>
    /// Teams that lists belong to: whether each has expired and whether its section is open.
    /// </summary>
    public class TeamDao : BaseDao<TeamModel>
    {
        /// <summary>
        /// False for no team (a null or empty id) and for a team not stored.
        /// </summary>
        public static bool IsTeamExpired(string teamId)
        {
            if (string.IsNullOrEmpty(teamId)) return false;
            var team = App.Connection.Table<TeamModel>().Where(t => t.id == teamId).FirstOrDefaultAsync().Result;
            return team != null && team.expired;
        }

        public static async Task<int> SaveOpenStatus(string teamId, bool open)
        {
            return await App.Connection.ExecuteAsync("update TeamModel set open = ? where id = ?", open, teamId);
        }
    }
}
