namespace gartaVia.Views
{
    /// <summary>
    /// A checklist item's title changed, in the detail or in the list.
    /// </summary>
    public delegate void CheckItemTitleChangeDelegate(string taskId, string itemId, string title);
}
