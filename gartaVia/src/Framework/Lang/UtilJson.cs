/*
 * Wraps Json.NET so that a null string yields default(T) instead of throwing.
 */
using Newtonsoft.Json;

namespace gartaVia.Framework.Lang
{
    public class UtilJson
    {
        public static T DeserializeObject<T>(string json)
        {
            return json == null ? default(T) : JsonConvert.DeserializeObject<T>(json);
        }
    }
}
