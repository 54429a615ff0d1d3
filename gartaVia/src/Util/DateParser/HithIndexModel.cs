using System.Windows.Documents;

namespace gartaVia.Util.DateParser
{
    /// <summary>
    /// A stretch of a title that is shown highlighted (a date or time the parser recognized):
    /// its text, its character offsets [start, end) and, in a rich text box, its text pointers.
    /// </summary>
    public class HithIndexModel
    {
        public string text { get; set; }
        public int start { get; set; }
        public int end { get; set; }
        public int length { get; set; }
        public TextPointer startTP { get; set; }
        public TextPointer endTP { get; set; }
    }
}
