using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace gartaVia.Util
{
    /// <summary>
    /// Reads the tags written in a task's text: a "#" at the start or after a space, followed by the
    /// tag's name up to the next space or "#".
    /// </summary>
    public static class TagParser
    {
        private const string Tag = @"[#＃]([^\s#＃]+)";

        private static readonly Regex TagPattern = new Regex(@"(?<=^|\s)" + Tag);

        /// <returns>the tags' names without their "#", each once, in the order they stand</returns>
        public static List<string> ParseTags(string content)
        {
            if (string.IsNullOrEmpty(content)) return new List<string>();
            return TagPattern.Matches(content).Select(m => m.Groups[1].Value).Distinct().ToList();
        }

        /// <summary>
        /// The text without its tags and the spaces before them (quick add, when tags are not kept in
        /// the text: LocalSettings.KeepTagsInText).
        /// </summary>
        public static string RemoveTags(string content)
        {
            return Regex.Replace(content ?? "", @"(^|\s+)" + Tag, "").Trim();
        }
    }
}
