/*
 * Wraps an ApiError as a throwable exception whose message is the error's message, and exposes its
 * id, code and message through null-safe properties. When the error's Data is a JSON object, its
 * top-level entries are copied into Exception.Data.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;

namespace gartaVia.Framework.Lang
{
    public class ApiException : Exception
    {
        public ApiError Error { get; set; }

        public string ErrorId => Error?.ErrorId;

        public string ErrorCode => Error?.ErrorCode;

        public string ErrorMessage => Error?.ErrorMessage;

        /// <summary>
        /// The error must not be null, because the base constructor call reads error.ErrorMessage
        /// first.
        /// </summary>
        public ApiException(ApiError error) : base(error.ErrorMessage)
        {
            Error = error;
            if (error.Data is JObject data)
            {
                var temp = data.ToObject<Dictionary<string, object>>();
                if (temp != null)
                {
                    var tempData = base.Data;
                    foreach (var kv in temp)
                    {
                        tempData.Add(kv.Key, kv.Value);
                    }
                }
            }
        }

        public override string ToString()
        {
            return $"ApiException {Error?.ToString() ?? base.ToString()}";
        }
    }
}
