/*
 * A serializable SQLite-keyed record holding error id, code, messages and i18n flag.
 */
namespace gartaVia.Models
{
    using System;

    [Serializable]
    public class ErrorModel : BaseModel
    {
        public string errorId;
        public string errorCode;
        public string errorMessage;
        public string i18nMessage;
        public bool i18n;
    }
}
