using System.Windows.Controls;

namespace gartaVia.Views.Completed
{
    /// <summary>
    /// The bar above a list of completed (or abandoned) tasks where they are narrowed down; the
    /// list page holds one for each.
    /// </summary>
    public class CompletedFilterControl : UserControl
    {
    }
}
