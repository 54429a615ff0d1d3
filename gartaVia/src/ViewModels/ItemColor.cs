namespace gartaVia.ViewModels
{
    /// <summary>
    /// A colour a list can take in AddListDialog; the first, with an image, stands for none.
    /// </summary>
    public class ItemColor
    {
        public int index { get; set; }
        public string color { get; set; }
        public string img { get; set; }
    }
}
