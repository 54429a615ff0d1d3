using ICSharpCode.AvalonEdit.Rendering;
using gartaVia.Models;

namespace gartaVia.Views.MarkDown.Colorizer
{
    /// <summary>
    /// The visual-line pieces that show a link: a markdown link written on one line, a bare web
    /// address and a titled link. Each carries the link it shows.
    /// </summary>
    public class LineLinkText : VisualLineText
    {
        public LineLinkText(VisualLine parentVisualLine, int length, LinkLineInfoModel linkInfo, int linkTextLength)
            : base(parentVisualLine, length)
        {
            LinkInfo = linkInfo;
            LinkTextLength = linkTextLength;
        }

        public LinkLineInfoModel LinkInfo { get; }

        /// <summary>
        /// The length of the link's shown text in the document, without its markdown.
        /// </summary>
        public int LinkTextLength { get; }
    }

    public class LinkUrlTextElement : VisualLineText
    {
        public LinkUrlTextElement(VisualLine parentVisualLine, int length, LinkLineInfoModel linkInfo)
            : base(parentVisualLine, length)
        {
            LinkInfo = linkInfo;
        }

        public LinkLineInfoModel LinkInfo { get; }
    }

    public class TitleLinkTextElement : VisualLineText
    {
        public TitleLinkTextElement(VisualLine parentVisualLine, int length, LinkLineInfoModel linkInfo)
            : base(parentVisualLine, length)
        {
            LinkInfo = linkInfo;
        }

        public LinkLineInfoModel LinkInfo { get; }
    }
}
