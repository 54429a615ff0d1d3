namespace gartaVia.Resource
{
    public enum ListMode
    {
        Normal
    }
}
