using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ObdaNo
{
    /// <summary>
    /// Error fields and the settings for each MFA method arrive in one reply object. mfaEnabled is
    /// kept as a string, not a bool.
    /// </summary>
    public class MFAModel : ErrorModel
    {
        public string mfaEnabled { get; set; }


        public MFAItemModel mailOption { get; set; }

        public MFAItemModel phoneOption { get; set; }

        public MFAItemModel wechatOption { get; set; }

        public MFAItemModel appOption { get; set; }

        public MFAItemModel backupOption { get; set; }
    }

    public class MFAItemModel
    {

        public bool enabled { get; set; }

        /// <summary>
        /// A null ctime is allowed, so an option that was never set up can have no creation time.
        /// </summary>
        [JsonConverter(typeof(UtcDateTimeConverter))]
        public DateTime? ctime { get; set; }

        public string name { get; set; }

        public string secret { get; set; }
    }
}
