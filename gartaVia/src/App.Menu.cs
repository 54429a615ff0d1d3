namespace gartaVia
{
    public partial class App
    {
        /// <summary>
        /// Shows the tasks of a tag, selected in the lists menu.
        /// </summary>
        public static void SelectTagProject(string tag)
        {
            Window.ProjectMenu.SelectTagProject(tag);
        }
    }
}
