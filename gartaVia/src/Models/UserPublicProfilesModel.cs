using System;

namespace gartaVia.Models
{
    /// <summary>
    /// The public profile of a user met in a shared list, kept by userCode.
    /// </summary>
    [Serializable]
    public class UserPublicProfilesModel : BaseModel
    {
        public UserPublicProfilesModel()
        {
        }

        public UserPublicProfilesModel(ShareUserMode user)
        {
            userId = user.userId;
            userCode = user.userCode;
            username = user.username;
            displayName = user.displayName;
            avatarUrl = user.avatarUrl;
        }

        public long userId { get; set; }
        public string userCode { get; set; }
        public string username { get; set; }
        public string displayName { get; set; }
        public string avatarUrl { get; set; }
    }
}
