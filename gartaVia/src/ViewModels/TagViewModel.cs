namespace gartaVia.ViewModels
{
    /// <summary>
    /// A tag shown on a row; IsMore marks the entry that stands for the tags not shown.
    /// </summary>
    public class TagViewModel
    {
        public string Tag { get; set; }

        public bool IsMore { get; set; }
    }
}
