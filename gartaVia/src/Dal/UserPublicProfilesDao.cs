using System.Threading.Tasks;
using gartaVia.Models;

namespace gartaVia.Dal
{
    /// <summary>
    /// Public profiles of the members of shared lists, one row per userCode.
    /// </summary>
    public class UserPublicProfilesDao : BaseDao<UserPublicProfilesModel>
    {
        public static async Task<UserPublicProfilesModel> GetUserInfoDBByuserIdAsync(long userId)
        {
            return await App.Connection.Table<UserPublicProfilesModel>().Where(u => u.userId == userId).FirstOrDefaultAsync();
        }

        public static async Task<int> UpdateOrInsertUserInfoDBByuserCodeAsync(UserPublicProfilesModel profile)
        {
            var stored = await App.Connection.Table<UserPublicProfilesModel>()
                .Where(u => u.userCode == profile.userCode).FirstOrDefaultAsync();
            if (stored != null)
            {
                profile._Id = stored._Id;
            }
            return await UpdateOrInsertModelListDbAsync(profile);
        }
    }
}
