using System;

namespace gartaVia.Models
{
    /// <summary>
    /// The signed-in account as the sign-in answer gives it.
    /// </summary>
    [Serializable]
    public class UserModel : BaseModel
    {
        public string userId { get; set; }
        public string username { get; set; }
        public string name { get; set; }
        public string picture { get; set; }
        public string token { get; set; }
        public string inboxId { get; set; }
    }
}
