/*
 * Drop-down button that marks selection with a check icon; setting Selected updates its own flag,
 * ItemSelected and ShowIndicator together.
 */
using gartaVia.Util;

namespace gartaVia.Views.Misc
{
    public partial class ProjectDropButton : DropIconButton
    {
        bool _selected;

        public ProjectDropButton()
        {
            InitializeComponent();
            Indicator = Utils.GetIconData("IcCheck");
        }

        public bool Selected
        {
            get => _selected;
            set
            {
                _selected = value;
                ItemSelected = value;
                ShowIndicator = value;
            }
        }
    }
}
