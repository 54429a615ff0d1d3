/*
 * List item for a project group inside ProjectMenuControl; TagParentItemControl also derives from
 * it. Mouse-down, select and collapse share the _canSelect flag, so each press drives at most one
 * action. Selecting passes the bound group to the parent menu found up the visual tree. Collapsing
 * flips Open, plays an animation and saves the new state. Right-click opens a popup of context
 * actions, and each action is routed back to the parent menu. When the DataContext changes, the
 * item's task count is fetched from TaskCountCache.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using gartaVia.Cache;
using gartaVia.Dal;
using gartaVia.Resource;
using gartaVia.ViewModels;
using gartaVia.Util;
using gartaVia.Util.Provider;

namespace gartaVia.Views.Project
{
    /// <summary>
    /// GroupItemControl.xaml 的交互逻辑
    /// </summary>
    public partial class GroupItemControl
    {
        /// <summary>
        /// Set by the preview mouse-down and cleared by whichever of select or collapse consumes
        /// it. A click that arrives without a fresh preview mouse-down on this control is ignored.
        /// </summary>
        private bool _canSelect;

        public GroupItemControl()
        {
            InitializeComponent();
        }

        protected virtual void OnItemSelect(object sender, MouseButtonEventArgs e)
        {
            var model = GetModel();
            if (model == null)
            {
                return;
            }

            // The closed-projects section toggles open and closed instead of being selected. The
            // flag is still set here, so OnCollapseClick can consume it.
            if (model is ClosedProjectGroupViewModel)
            {
                OnCollapseClick(sender, e);
                return;
            }

            if (!_canSelect)
            {
                return;
            }

            // Cleared before notifying the parent, so a repeated event needs a new press to select
            // again.
            _canSelect = false;

            var projectMenuControl = GetParent();
            projectMenuControl?.OnProjectClick(GetModel());
        }

        private void OnMousePreviewDown(object sender, MouseButtonEventArgs e)
        {
            _canSelect = true;
        }

        protected virtual void OnCollapseClick(object sender, MouseButtonEventArgs e)
        {
            if (!_canSelect) return;
            _canSelect = false;

            var model = GetModel();
            if (model != null)
            {
                // Toggles first, then plays the animation for the new state: going from closed to
                // open plays OpenAnim.
                model.Open = !model.Open;
                ((Storyboard)FindResource(model.Open ? "OpenAnim" : "CloseAnim")).Begin();
                if (model is ClosedProjectGroupViewModel)
                {
                    // The closed section's state is saved as the bool's string, "True" or "False",
                    // in local settings rather than in a group record.
                    LocalSettings.Settings.ClosedSectionStatus = model.Open.ToString();
                }
                else
                {
                    model.Icon = Utils.GetIcon(model.Open ? "IcOpenedFolder" : "IcClosedFolder");
                    // The group record is updated along with the view model, so the saved group
                    // matches the icon shown.
                    model.ProjectGroup.open = model.Open;
                    ProjectGroupDao.TrySaveProjectGroup(model.ProjectGroup, true);
                }

                var projectMenuControl = GetParent();
                projectMenuControl?.OnOpenGroupClick(model);
            }
        }

        protected virtual void OnActionClick(object sender, RoutedEventArgs e)
        {
            ContextPopup.IsOpen = false;

            var button = sender as Button;
            if (button?.Tag is ContextActionKey action)
            {
                switch (action)
                {
                    case ContextActionKey.AddProject:
                        var projectMenuControl = GetParent();
                        // If there is no model, null ids are passed on to the parent.
                        projectMenuControl?.OnAddProjectClick(GetModel()?.ProjectGroup.id, GetModel()?.ProjectGroup.teamId);
                        break;
                    case ContextActionKey.Rename:
                        projectMenuControl = GetParent();
                        projectMenuControl?.OnRenameGroup(GetModel()?.ProjectGroup);
                        break;
                    case ContextActionKey.Ungroup:
                        projectMenuControl = GetParent();
                        projectMenuControl?.OnDeleteProjectGroup(GetModel()?.ProjectGroup);
                        break;
                }
            }
        }

        private ProjectGroupViewModel GetModel()
        {
            // Returns null for any DataContext that is not a ProjectGroupViewModel, and every
            // handler then returns early.
            if (DataContext != null && DataContext is ProjectGroupViewModel model)
            {
                return model;
            }

            return null;
        }

        protected ProjectMenuControl GetParent()
        {
            var control = Utils.FindParent<ProjectMenuControl>(this);
            return control;
        }

        protected virtual void OnRightClick(object sender, MouseButtonEventArgs e)
        {
            // Null when there is no model or the model returns no actions. An empty list still
            // opens an empty popup.
            var actions = GetModel()?.GetContextActions()?.ToList();
            if (actions == null)
            {
                return;
            }

            // For an expired team, a toast is shown instead of the menu.
            if (TeamDao.IsTeamExpired(GetModel().TeamId))
            {
                Utils.Toast(Utils.GetString("TeamExpiredOperate"));
                return;
            }

            ActionContextItems.ItemsSource = actions;
            ContextPopup.IsOpen = true;
        }

        private async void OnDataBinded(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            // Only group and tag view models get a count; other item types leave Count untouched.
            if (DataContext != null && DataContext is ProjectItemViewModel model)
            {
                if (model is ProjectGroupViewModel group)
                {
                    // For a newly created group, the count lookup waits 500 ms.
                    if (group.IsNew)
                    {
                        await System.Threading.Tasks.Task.Delay(500);
                    }

                    model.Count =
                        await
                        TaskCountCache.TryGetCount(new GroupProjectIdentity(group.ProjectGroup));
                }
                else if (model is TagProjectViewModel tag)
                {
                    model.Count =
                        await
                            TaskCountCache.TryGetCount(new TagProjectIdentity(tag.Id));
                }
            }
        }
    }
}
