using gartaVia.Util;

namespace gartaVia.Views.Config
{
    /// <summary>
    /// SubscribeCalendarWindow.xaml 的交互逻辑
    /// </summary>
    public partial class SubscribeCalendarWindow
    {
        public SubscribeCalendarWindow()
        {
            InitializeComponent();
        }

        public override void OnApplyTemplate()
        {
            Utils.InitBaseEvents(this, GetTemplateChild);
            base.OnApplyTemplate();
        }
    }
}
