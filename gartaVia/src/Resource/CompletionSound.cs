namespace gartaVia.Resource
{
    /// <summary>
    /// The sound played when a task is completed (LocalSettings.CompletionSound, by name): one of
    /// Windows' system sounds, or none.
    /// </summary>
    public enum CompletionSound
    {
        Asterisk,
        Beep,
        Exclamation,
        Hand,
        Question,
        None
    }
}
