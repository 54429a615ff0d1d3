/*
 * Holds an error reply from a server call: a code, messages, and optional JSON data.
 */
using Newtonsoft.Json.Linq;
using System;
using SQLite;

namespace ObdaNo
{
    [Serializable]
    public class ErrorModel : BaseModel
    {
        public string errorId;
        public string errorCode;
        public string errorMessage;
        public string i18nMessage;
        public bool i18n;
        public JObject data;
    }
}
