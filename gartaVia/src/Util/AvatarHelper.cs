using System.Linq;
using System.Threading.Tasks;
using gartaVia.Dal;
using gartaVia.Models;

namespace gartaVia.Util
{
    public static class AvatarHelper
    {
        /// <summary>
        /// The avatar of a member of a shared list: the stored profile's, else the one the server
        /// lists among the list's members (whose profiles are then stored). Null when neither knows
        /// the user.
        /// </summary>
        public static async Task<string> GetAvatarUrl(string userId, string projectId)
        {
            if (!long.TryParse(userId, out var id))
            {
                return null;
            }
            var profile = await UserPublicProfilesDao.GetUserInfoDBByuserIdAsync(id);
            if (!string.IsNullOrEmpty(profile?.avatarUrl))
            {
                return profile.avatarUrl;
            }
            var members = await Utils.GetShareUserList(projectId);
            if (members == null)
            {
                return null;
            }
            foreach (var member in members)
            {
                await UserPublicProfilesDao.UpdateOrInsertUserInfoDBByuserCodeAsync(new UserPublicProfilesModel(member));
            }
            return members.FirstOrDefault(member => member.userId == id)?.avatarUrl;
        }
    }
}
