// Replacement for the Chronic natural-language date parser (namespaces Chronic and Chronic.Tokens),
// which no package registry serves. It reads only what the program hands it: the day words
// "yesterday", "today", "tomorrow" (or "tom"), and an English month name or its abbreviation; and it
// turns English number words from "zero" to "ninety nine" into digits.
using System;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace Chronic
{
    /// <summary>The span a parsed text stands for; Start is its first moment.</summary>
    public class Span
    {
        public Span(DateTime start)
        {
            Start = start;
        }

        public DateTime Start { get; }
    }

    public class Parser
    {
        private static readonly string[] MonthNames = CultureInfo.InvariantCulture.DateTimeFormat.MonthNames;

        /// <summary>
        /// A day word gives that day from midnight; a month name (at least three letters, a trailing
        /// dot allowed) gives the first of that month this year. Anything else gives null.
        /// </summary>
        public Span Parse(string text)
        {
            var word = (text ?? "").Trim().TrimEnd('.').ToLowerInvariant();
            var today = DateTime.Today;
            switch (word)
            {
                case "yesterday":
                    return new Span(today.AddDays(-1));
                case "today":
                    return new Span(today);
                case "tomorrow":
                case "tom":
                    return new Span(today.AddDays(1));
            }
            if (word.Length >= 3)
            {
                for (var i = 0; i < 12; i++)
                {
                    if (MonthNames[i].StartsWith(word, StringComparison.OrdinalIgnoreCase))
                    {
                        return new Span(new DateTime(today.Year, i + 1, 1));
                    }
                }
            }
            return null;
        }
    }

    public static class Numerizer
    {
        private static readonly string[] Units =
        {
            "zero", "one", "two", "three", "four", "five", "six", "seven", "eight", "nine", "ten", "eleven",
            "twelve", "thirteen", "fourteen", "fifteen", "sixteen", "seventeen", "eighteen", "nineteen"
        };

        private static readonly string[] Tens = { "twenty", "thirty", "forty", "fifty", "sixty", "seventy", "eighty", "ninety" };

        // A tens word with an optional unit after a space or hyphen ("twenty five", "forty-two"), or a
        // unit word alone, as whole words.
        private static readonly Regex NumberWords = new Regex(
            @"\b(?:(?<tens>" + string.Join("|", Tens) + @")(?:[\s-]+(?<unit>" + string.Join("|", Units.Skip(1).Take(9)) + @"))?|(?<unit>" + string.Join("|", Units.Reverse()) + @"))\b",
            RegexOptions.IgnoreCase);

        /// <summary>Returns the text with each number word, or tens-and-unit pair, replaced by its digits.</summary>
        public static string numerize(string text)
        {
            return NumberWords.Replace(text, match =>
            {
                var tens = match.Groups["tens"].Success ? 20 + 10 * Array.IndexOf(Tens, match.Groups["tens"].Value.ToLowerInvariant()) : 0;
                var unit = match.Groups["unit"].Success ? Array.IndexOf(Units, match.Groups["unit"].Value.ToLowerInvariant()) : 0;
                return (tens + unit).ToString(CultureInfo.InvariantCulture);
            });
        }
    }
}

namespace Chronic.Tokens
{
    // The program imports this namespace but names nothing in it; this type only makes it exist.
    internal static class NamespaceMarker
    {
    }
}
