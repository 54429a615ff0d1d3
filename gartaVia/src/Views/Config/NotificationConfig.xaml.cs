/*
 * Keeps a semicolon-separated notification option string in the local settings in step with three
 * checkboxes. The constructor first sets the checkboxes from the stored string and only then
 * subscribes the change handlers, so the initial state is applied before any handler writes back.
 * Each checkbox stands for one or two option tokens. Each handler splits the string, drops its own
 * tokens, adds them back when checked and joins the list again.
 */
using System.Linq;
using System.Windows.Controls;
using static gartaVia.Resource.LocalSettings;
using gartaVia.Util.Twitter;

namespace gartaVia.Views.Config
{
    /// <summary>
    /// NotificationConfig.xaml 的交互逻辑
    /// </summary>
    public partial class NotificationConfig : UserControl
    {
        public NotificationConfig()
        {
            InitializeComponent();
            InitCheckBox();
            InitCheckEvent();
        }

        private void InitCheckBox()
        {
            // A null setting leaves every checkbox as the markup set it; an empty string splits to
            // one empty token, so all three end up unchecked.
            var options = Settings.NotificationOptions?.Split(';');
            if (options is { Length: > 0 })
            {
                NotificationSetting.DoOrUndo.IsChecked = options.Contains("DONE") || options.Contains("UNDONE");
                NotificationSetting.Create.IsChecked = options.Contains("CREATE");
                // Only one token of a pair needs to be present for its box to show as checked.
                NotificationSetting.Delete.IsChecked = options.Contains("DELETE") || options.Contains("MOVE_OUT");
            }
        }

        private void InitCheckEvent()
        {
            NotificationSetting.DoCheck += OnDoCheck;
            NotificationSetting.CreateCheck += OnCreateCheck;
            NotificationSetting.DelCheck += OnDelCheck;
        }

        private void OnDelCheck(object sender, bool Checked)
        {
            var options = Settings.NotificationOptions.Split(';').ToList();
            // Drops one empty token, as an empty setting produces, so that the joined result does
            // not start with a separator.
            options.Remove("");
            options.Remove("DELETE");
            options.Remove("MOVE_OUT");
            if (Checked)
            {
                // Removing before appending keeps a single copy and moves the tokens to the end:
                // with "DELETE;CREATE" stored and the box checked, the list becomes CREATE, then
                // DELETE, MOVE_OUT, giving "CREATE;DELETE;MOVE_OUT".
                options.Add("DELETE");
                options.Add("MOVE_OUT");
            }
            else
            {
                options.Remove("DELETE");
                options.Remove("MOVE_OUT");
            }

            Settings.NotificationOptions = options.ToArray().Join(";");
        }

        private void OnCreateCheck(object sender, bool Checked)
        {
            var options = Settings.NotificationOptions.Split(';').ToList();
            options.Remove("");
            options.Remove("CREATE");
            if (Checked)
            {
                options.Add("CREATE");
            }
            else
            {
                options.Remove("CREATE");
            }

            Settings.NotificationOptions = options.ToArray().Join(";");
        }

        private void OnDoCheck(object sender, bool Checked)
        {
            var options = Settings.NotificationOptions.Split(';').ToList();
            options.Remove("");
            options.Remove("DONE");
            options.Remove("UNDONE");
            if (Checked)
            {
                options.Add("DONE");
                options.Add("UNDONE");
            }
            else
            {
                options.Remove("DONE");
                options.Remove("UNDONE");
            }

            Settings.NotificationOptions = options.ToArray().Join(";");
        }
    }
}
