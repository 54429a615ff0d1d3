using System;
using System.Text.RegularExpressions;

namespace gartaVia.Util
{
    /// <summary>
    /// The members of Utils that touch no WPF type (the title parser and the dates of a new task
    /// use them; the tests build this file alone).
    /// </summary>
    public static partial class Utils
    {
        /// <summary>
        /// No date: null, or a date in the year 1 (DateTime.MinValue, a default DateTime).
        /// </summary>
        public static bool IsEmptyDate(DateTime? date)
        {
            return !date.HasValue || date.Value.Year <= 1;
        }

        /// <summary>
        /// A new id for a task, item, reminder, attachment, comment or folder: 32 hex digits.
        /// </summary>
        public static string GetGuid()
        {
            return Guid.NewGuid().ToString("N");
        }

        /// <summary>
        /// Whether the text holds a Chinese character.
        /// </summary>
        public static bool IsChinese(string text)
        {
            return text != null && Regex.IsMatch(text, "[\u4e00-\u9fa5]");
        }
    }
}
