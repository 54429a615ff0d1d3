namespace gartaVia.Resource
{
    /// <summary>
    /// 标签类型
    /// </summary>
    public enum TabType
    {
        Project,
        Tag,
        Filter
    }
}
