namespace gartaVia.Models
{
    /// <summary>
    /// A link as the markdown editor shows it: where its text starts in the document, the shown
    /// text, its target and the markdown it was read from. IsNew marks a link still being typed.
    /// </summary>
    public class LinkLineInfoModel
    {
        /// <summary>
        /// The document offset of the link's text; -1 while it is not known.
        /// </summary>
        public int StartIndex { get; set; } = -1;

        public string Text { get; set; }

        public string Url { get; set; }

        public string Source { get; set; }

        public bool IsNew { get; set; }

        public bool TryResolveStartIndex(out int startIndex)
        {
            startIndex = StartIndex;
            return StartIndex >= 0;
        }
    }
}
