using System.Collections.Generic;

namespace gartaVia.Framework.Markdown
{
    /// <summary>
    /// A task's markdown content as blocks: runs of plain lines, kept as they were written, and
    /// tables, whose cells hold formatted inline text.
    /// </summary>
    public class MarkdownSemanticDocument
    {
        public List<MarkdownBlockNode> Blocks { get; } = new List<MarkdownBlockNode>();
    }

    public enum MarkdownBlockKind
    {
        Paragraph,
        Table
    }

    public class MarkdownBlockNode
    {
        public MarkdownBlockKind Kind { get; set; }

        /// <summary>
        /// The lines of a paragraph block, joined with "\n"; empty for a table.
        /// </summary>
        public string Text { get; set; } = string.Empty;

        /// <summary>
        /// A table's rows, the header row first; every row has as many cells as the header.
        /// </summary>
        public List<MarkdownTableRow> TableRows { get; } = new List<MarkdownTableRow>();
    }

    public class MarkdownTableRow
    {
        public List<MarkdownTableCell> Cells { get; } = new List<MarkdownTableCell>();
    }

    public enum MarkdownTableAlignment
    {
        Left,
        Center,
        Right
    }

    public class MarkdownTableCell
    {
        public MarkdownTableAlignment Alignment { get; set; }

        public List<MarkdownInlineNode> Inlines { get; } = new List<MarkdownInlineNode>();
    }

    /// <summary>
    /// A piece of text with the marks that apply to all of it.
    /// </summary>
    public class MarkdownInlineNode
    {
        public string Text { get; set; } = string.Empty;

        public List<MarkdownMark> Marks { get; } = new List<MarkdownMark>();
    }

    public enum MarkdownMarkKind
    {
        Strong,
        Emphasis,
        Underline,
        Strikethrough,
        Code,
        Highlight,
        Link
    }

    public class MarkdownMark
    {
        public MarkdownMarkKind Kind { get; set; }

        /// <summary>
        /// A highlight's colour name; null for the default colour.
        /// </summary>
        public string Color { get; set; }

        /// <summary>
        /// A link's target.
        /// </summary>
        public string Url { get; set; }
    }

    public enum MarkdownSerializeMode
    {
        Standard
    }
}
