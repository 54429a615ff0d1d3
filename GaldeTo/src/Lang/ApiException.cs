/*
 * Wraps an ApiError in an exception. The error's message becomes the exception message, and the
 * fields of a JSON object held in its Data are copied into the exception's Data dictionary.
 * ErrorId, ErrorCode and ErrorMessage read through to Error.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;

namespace GaldeTo.Lang
{
    public class ApiException : Exception
    {
        public ApiError Error { get; set; }

        public string ErrorId => Error?.ErrorId;
        public string ErrorCode => Error?.ErrorCode;
        public string ErrorMessage => Error?.ErrorMessage;

        public ApiException(ApiError error)
            : base(error?.ErrorMessage)
        {
            // A null error is replaced with an empty ApiError, but the base message stays null.
            Error = error ?? new ApiError();
            // Only a JObject payload is copied; arrays or plain values in Data are left out.
            if (error != null && error.Data is JObject json)
            {
                var dict = json.ToObject<Dictionary<string, object>>();
                if (dict != null)
                {
                    foreach (var p in dict)
                    {
                        Data.Add(p.Key, p.Value);
                    }
                }
            }
        }

        public override string ToString()
        {
            return "ApiException " + (Error?.ToString() ?? base.ToString());
        }
    }
}
