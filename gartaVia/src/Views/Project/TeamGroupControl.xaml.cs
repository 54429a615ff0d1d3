/*
 * Toggles a team group's expanded state on click, tells the enclosing ProjectMenuControl, and
 * saves the new state; it also opens a renewal page using a sign-on token and sets the expired
 * image's tooltip on load. Every handler reads the group from DataContext.
 */
using System.Windows.Controls;
using System.Windows.Input;
using gartaVia.Dal;
using gartaVia.Resource;
using gartaVia.Util;
using gartaVia.ViewModels;

namespace gartaVia.Views.Project
{
    /// <summary>
    /// TeamGroupControl.xaml 的交互逻辑
    /// </summary>
    public partial class TeamGroupControl : UserControl
    {
        public TeamGroupControl()
        {
            InitializeComponent();
        }

        private void OnTeamGroupClick(object sender, MouseButtonEventArgs e)
        {
            if (GetModel() != null)
            {
                GetModel().Open = !GetModel().Open;
                // Open is flipped first, so the parent is handed the model already carrying the
                // new state.
                GetParent()?.OnSectionClick(GetModel());
                // One fixed group id keeps its state in local settings instead of through TeamDao.
                if (GetModel().Id != "c1a7e08345e444dea187e21a692f0d7a")
                {
                    TeamDao.SaveOpenStatus(GetModel().Id, GetModel().Open);
                } else {
                    LocalSettings.Settings.ExpandPersonalSection = GetModel().Open;
                }
            }
        }

        private ProjectMenuControl GetParent()
        {
            return Utils.FindParent<ProjectMenuControl>(this);
        }
        

        private TeamGroupViewModel GetModel()
        {
            return DataContext == null ? null : DataContext as TeamGroupViewModel;
        }

        private async void RenewTeam(object sender, MouseButtonEventArgs e)
        {
            if (GetModel() != null)
            {
                var token = await Communicator.GetSignOnToken();
                // The renewal address, built from the RenewTeamUrl resource and the team id, goes
                // into the dest parameter beside the fresh token.
                Utils.TryProcessStartUrl(string.Format(BaseUrl.GetApiDomain() + "/sign/autoSignOn?token={0}&dest={1}", token, string.Format(Utils.GetString("RenewTeamUrl"), GetModel()?.TeamId)));
            }
        }

        private void TeamGroupControl_OnLoaded(object sender, System.Windows.RoutedEventArgs e)
        {
            var model = GetModel();
            ExpiredImage.ToolTip = string.Format(Utils.GetString("TeamOutDateText"), model?.Team?.name);
        }
    }
}
