namespace gartaVia.Util.Provider
{
    /// <summary>
    /// The list of the tasks that carry a tag. Its Id is the tag with its leading "#", which is how
    /// SpecialListUtils.IsTagProject knows it.
    /// </summary>
    public class TagProjectIdentity : ProjectIdentity
    {
        public TagProjectIdentity(string tag) : base(tag.StartsWith("#") ? tag : "#" + tag)
        {
            Tag = Id;
        }
    }
}
