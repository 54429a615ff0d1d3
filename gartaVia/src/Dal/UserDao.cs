using System.Threading.Tasks;
using gartaVia.Models;

namespace gartaVia.Dal
{
    /// <summary>
    /// The accounts that have signed in here, one row per userId.
    /// </summary>
    public class UserDao : BaseDao<UserModel>
    {
        public static async Task<UserModel> QueryUserInfoModelListDBBynameAsync(string username)
        {
            return await App.Connection.Table<UserModel>().Where(u => u.username == username).FirstOrDefaultAsync();
        }

        public static async Task<int> UpdateOrInsertUserModelListDBAsync(UserModel user)
        {
            var stored = await App.Connection.Table<UserModel>().Where(u => u.userId == user.userId).FirstOrDefaultAsync();
            if (stored != null)
            {
                user._Id = stored._Id;
            }
            return await UpdateOrInsertModelListDbAsync(user);
        }
    }
}
