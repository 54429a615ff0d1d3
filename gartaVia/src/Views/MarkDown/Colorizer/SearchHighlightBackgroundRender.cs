using System;
using System.Collections.Generic;
using ICSharpCode.AvalonEdit;
using ICSharpCode.AvalonEdit.Rendering;
using gartaVia.Views.Search;

namespace gartaVia.Views.MarkDown.Colorizer
{
    /// <summary>
    /// Finds the search key's matches in an editor's text for the background highlight. The
    /// matches are found again only after SetTextChanged(true), or when the key changes.
    /// </summary>
    public class SearchHighlightBackgroundRender : IBackgroundRenderer
    {
        private readonly TextEditor _editor;
        private readonly IDictionary<string, string> _linkUrlDict;
        private readonly bool _matchWholeWord;
        private readonly bool _matchCase;
        private readonly bool _includeLinkUrls;
        private readonly string _searchKey;
        private readonly Func<bool> _isEnabled;
        private bool _textChanged = true;
        private string _matchedKey;
        private List<(int Offset, int Length)> _matches = new List<(int Offset, int Length)>();

        /// <param name="searchKey">The text to find; null follows the current search.</param>
        /// <param name="isEnabled">Read on every call, so the highlight follows it without a new renderer.</param>
        public SearchHighlightBackgroundRender(TextEditor editor, IDictionary<string, string> linkUrlDict,
            bool matchWholeWord, bool matchCase, bool includeLinkUrls, string searchKey, Func<bool> isEnabled)
        {
            _editor = editor;
            _linkUrlDict = linkUrlDict;
            _matchWholeWord = matchWholeWord;
            _matchCase = matchCase;
            _includeLinkUrls = includeLinkUrls;
            _searchKey = searchKey;
            _isEnabled = isEnabled;
        }

        public void SetTextChanged(bool changed)
        {
            _textChanged = changed;
        }

        /// <summary>
        /// The document ranges to highlight; with includeLinkUrls, a link whose address holds the
        /// key is highlighted over its shown text.
        /// </summary>
        public IReadOnlyList<(int Offset, int Length)> GetMatches()
        {
            var key = _searchKey ?? SearchHelper.SearchKey;
            if (_isEnabled?.Invoke() == false || string.IsNullOrEmpty(key))
            {
                return Array.Empty<(int, int)>();
            }
            if (!_textChanged && key == _matchedKey)
            {
                return _matches;
            }
            var text = _editor.Text ?? string.Empty;
            var comparison = _matchCase ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
            _matches = new List<(int Offset, int Length)>();
            for (var index = text.IndexOf(key, comparison); index >= 0; index = text.IndexOf(key, index + key.Length, comparison))
            {
                if (!_matchWholeWord || IsWholeWord(text, index, key.Length))
                {
                    _matches.Add((index, key.Length));
                }
            }
            if (_includeLinkUrls && _linkUrlDict != null)
            {
                foreach (var link in _linkUrlDict)
                {
                    if (link.Value?.IndexOf(key, comparison) >= 0)
                    {
                        for (var index = text.IndexOf(link.Key, StringComparison.Ordinal); index >= 0 && link.Key.Length > 0;
                             index = text.IndexOf(link.Key, index + link.Key.Length, StringComparison.Ordinal))
                        {
                            _matches.Add((index, link.Key.Length));
                        }
                    }
                }
                _matches.Sort();
            }
            _matchedKey = key;
            _textChanged = false;
            return _matches;
        }

        private static bool IsWholeWord(string text, int index, int length)
        {
            bool IsWordChar(int i) => i >= 0 && i < text.Length && char.IsLetterOrDigit(text, i);
            return !IsWordChar(index - 1) && !IsWordChar(index + length);
        }
    }
}
