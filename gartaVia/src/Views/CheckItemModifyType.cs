namespace gartaVia.Views
{
    public enum CheckItemModifyType
    {
        Add,
        Check,
        Uncheck,
        TitleChange,
        SetTime,
        Delete
    }
}
