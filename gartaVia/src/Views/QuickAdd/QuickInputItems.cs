using System.Windows.Controls;

namespace gartaVia.Views.QuickAdd
{
    /// <summary>
    /// The list of choices under a quick input box (tags after "#" and the like): the typed text
    /// filters it, Up and Down move the marked item, Enter chooses it.
    /// </summary>
    public abstract class QuickInputItems : UserControl
    {
        /// <summary>Moves the mark one item up or down.</summary>
        public abstract void Move(bool up);

        /// <summary>Chooses the marked item; with exactMatch, only when the typed text is that item.</summary>
        public abstract bool TrySelectItem(bool exactMatch = false);

        /// <summary>Keeps the items that the text names; false when none is left.</summary>
        public abstract bool Filter(string text);
    }
}
