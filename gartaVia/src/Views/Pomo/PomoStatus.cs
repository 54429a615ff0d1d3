namespace gartaVia.Views.Pomo
{
    /// <summary>
    /// Where a focus session stands: waiting to start, focusing, paused, waiting for the break,
    /// on the break.
    /// </summary>
    public enum PomoStatus
    {
        WaitingWork,
        Working,
        Pause,
        WaitingRelax,
        Relaxing
    }
}
