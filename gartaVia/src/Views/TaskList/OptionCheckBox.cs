using System.Windows.Controls;

namespace gartaVia.Views.TaskList
{
    /// <summary>
    /// An option of a popup menu, checked while chosen; its Tag is the value it stands for.
    /// </summary>
    public class OptionCheckBox : CheckBox
    {
    }
}
