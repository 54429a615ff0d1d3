using System.Collections.Generic;
using Newtonsoft.Json;

namespace gartaVia.Util
{
    /// <summary>
    /// A task's tags as its tag field keeps them: a JSON array of the names without "#".
    /// </summary>
    public static class TagSerializer
    {
        public static string ToJsonContent(List<string> tags)
        {
            return JsonConvert.SerializeObject(tags ?? new List<string>());
        }

        /// <summary>
        /// A field that holds no JSON array (empty, or left from an older form) gives no tag.
        /// </summary>
        public static List<string> FromJsonContent(string content)
        {
            if (string.IsNullOrEmpty(content) || !content.TrimStart().StartsWith("[")) return new List<string>();
            return JsonConvert.DeserializeObject<List<string>>(content) ?? new List<string>();
        }
    }
}
