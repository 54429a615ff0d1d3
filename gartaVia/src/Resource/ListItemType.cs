namespace gartaVia.Resource
{
    public enum ListItemType
    {
        Project,
        SpecialProject,
        ProjectGroup,
        GroupAll, //所有分组
        Line, //分割线
        AddProject, //添加项目
        SubProject, //子项目
        SwitchButton, //切换
        EmptyTag,
        Tag, //TAG
        Filter, //规则
        AddFilter //添加规则
    }
}
