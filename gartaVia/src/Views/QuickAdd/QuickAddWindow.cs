namespace gartaVia.Views.QuickAdd
{
    /// <summary>
    /// The quick add window that QuickAddCommands act on: Esc hides it, a switch changes its view,
    /// and a command saves the task in its detail mode. This version's quick add window,
    /// QuickAddInboxTaskDialog, has no second view or detail mode, so none implements it.
    /// </summary>
    public interface QuickAddWindow
    {
        void HideWindow(bool clear);

        void SwitchViewCommand();

        void SaveTaskInDetailMode();
    }
}
