/*
 * Kinds of change to an item; OPENSection and CloseSection alias Expand and Collapse.
 */
namespace gartaVia.Resource
{
    public enum ModifyType
    {
        Add,
        Delete,
        Modify,
        Expand,
        Collapse,
        OPENSection = Expand,
        CloseSection = Collapse
    }
}
