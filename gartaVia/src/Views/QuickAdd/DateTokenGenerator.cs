using System;
using System.Collections.Generic;
using gartaVia.Util.DateParser;

namespace gartaVia.Views.QuickAdd
{
    /// <summary>
    /// Finds the date words of a title, for DateTokenTextElement to colour; a token the user clicks
    /// is read as plain text from then on.
    /// </summary>
    public class DateTokenGenerator
    {
        private readonly List<string> _ignoreTokens = new List<string>();

        /// <summary>Raised when a token is to be read as text, so that the title is read again.</summary>
        public event EventHandler IgnoreTokensChanged;

        public ParseDueDate Parse(string text)
        {
            return TitleParser.parse(text, _ignoreTokens);
        }

        public void AddIgnoreToken(string token)
        {
            if (!string.IsNullOrEmpty(token) && !_ignoreTokens.Contains(token))
            {
                _ignoreTokens.Add(token);
                IgnoreTokensChanged?.Invoke(this, EventArgs.Empty);
            }
        }
    }
}
