/*
 * Kinds of model: Project, SubProject, Group and GroupAll.
 */
namespace gartaVia.Views.Misc
{
    public enum ModelType
    {
        Project,
        SubProject,
        Group,
        GroupAll
    }
}
