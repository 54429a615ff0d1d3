namespace gartaVia.Resource
{
    /// <summary>
    /// Whether a smart list shows in the lists menu: always, never, or only when it holds tasks.
    /// </summary>
    public enum ShowStatus
    {
        Show,
        Hide,
        Auto
    }
}
