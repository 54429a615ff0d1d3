/*
 * Drives one row of the project menu. Pressing the row plays a ripple on the BrushOnOver resource
 * brush and arms a one-shot select flag. The following click either toggles and saves a group or
 * tag open state, or, after a short delay, sets the parent ProjectMenuControl's CanUpDownSwitch.
 * Hovering tracks the pointer with the same brush and publishes the row's kind and team id to the
 * shared ProjectMenuItemHoverModel.Model. All animations are static, created lazily on first use
 * and shared by every row.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using gartaVia.Dal;
using gartaVia.Models;
using gartaVia.Resource;
using gartaVia.Util;
using gartaVia.ViewModels;

namespace gartaVia.Views.Project
{
    public partial class ProjectItemControl
    {
        /// <summary>
        /// Set only by OnPreviewMouseDown and cleared once a click is handled. A click therefore
        /// counts only when the press started on a visible row away from RightButton.
        /// </summary>
        private bool _canSelect;

        /// <summary>
        /// Time of the last accepted click; clicks less than one second later are ignored.
        /// </summary>
        private DateTime _clickTime;

        public ProjectItemControl()
        {
            InitializeComponent();
        }


        private async void OnProjectClick(object sender, MouseButtonEventArgs e)
        {
            // For example, a click 0.4 s after the previous accepted one returns here and leaves
            // _canSelect unchanged.
            if (!_canSelect || (DateTime.Now - _clickTime).TotalSeconds < 1)
            {
                return;
            }
            _clickTime = DateTime.Now;
            var model = GetModel();
            if (model != null)
            {
                // Closed-section group rows collapse on a plain click. OnCollapseClick still sees
                // _canSelect as true, because this method clears it only at its end.
                if (model is ClosedProjectGroupViewModel)
                {
                    OnCollapseClick(sender, e);
                }
                else
                {
                    var parent = GetParent();
                    if (parent != null)
                    {
                        // CanUpDownSwitch is set 100 ms after the click, when the awaited delay
                        // resumes on the UI thread.
                        await Task.Delay(100);
                        parent.CanUpDownSwitch = true;
                    }
                }
            }
            // Runs after the delay and after the collapse call. Moving it above that call would
            // make OnCollapseClick return without toggling.
            _canSelect = false;
        }

        /// <summary>
        /// Null when there is no DataContext or it is not a ProjectItemViewModel.
        /// </summary>
        private ProjectItemViewModel GetModel()
        {
            if (DataContext != null)
            {
                if (DataContext is ProjectItemViewModel model)
                {
                    return model;
                }
            }
            return null;
        }

        private ProjectMenuControl GetParent()
        {
            return Utils.FindParent<ProjectMenuControl>(this);
        }

        /// <summary>
        /// These getters dereference the GetModel&lt;T&gt; result without a check, so each may be
        /// called only while the DataContext is the matching view model type.
        /// </summary>
        private SmartProject GetSmartProject()
        {
            return GetModel<SmartProjectViewModel>().Project;
        }

        private BindCalendarAccountModel GetBindCalendar()
        {
            return GetModel<BindCalendarAccountProjectViewModel>().Account;
        }
        
        private CalendarSubscribeProfileModel GetCalendarModel()
        {
            return GetModel<SubscribeCalendarProjectViewModel>().Profile;
        }
        
        private FilterModel GetFilterModel()
        {
            return GetModel<FilterProjectViewModel>().Filter;
        }

        /// <summary>
        /// Returns default(T), which is null for class types, when the DataContext is not a T.
        /// </summary>
        private T GetModel<T>()
        {
            if (DataContext != null)
            {
                if (DataContext is T item)
                {
                    return item;
                }
            }
            return default(T);
        }

        /// <summary>
        /// Only normal and sub project rows carry a ProjectModel; every other row yields null.
        /// </summary>
        private ProjectModel GetProjectModel()
        {
            if (DataContext != null)
            {
                if (DataContext is NormalProjectViewModel model1)
                {
                    return model1.Project;
                }
                if (DataContext is SubProjectViewModel model2)
                {
                    return model2.Project;
                }
            }
            return null;
        }

        private void OnProjectMouseMove(object sender, MouseEventArgs e)
        {
            var grid = (Grid)sender;
            var height = grid.ActualHeight;
            var width = grid.ActualWidth;
            // Skips passes where the grid has no usable size, since dividing by a zero width would
            // put infinity or NaN into the brush.
            if (double.IsNaN(height) || double.IsNaN(width) || width == 0)
            {
                return;
            }
            var p = Mouse.GetPosition(grid);
            var brush = (RadialGradientBrush)Resources["BrushOnOver"];

            // The pointer position becomes 0..1 fractions of the grid, and RadiusX is scaled by
            // height/width so the highlight stays round. For example, on a 200×40 grid with
            // RadiusY 1, RadiusX becomes 0.2, giving 40 px on both axes when the brush maps
            // relative to its bounds.
            var d = new Point((p.X) / grid.ActualWidth, (p.Y) / grid.ActualHeight);
            brush.RadiusX = grid.ActualHeight / grid.ActualWidth * brush.RadiusY;
            brush.GradientOrigin = d;
            brush.Center = d;
        }

        private void OnPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // The ripple and the select flag are skipped while the pointer is over RightButton, so
            // pressing that button never selects the row.
            if (ItemGrid.Visibility == Visibility.Visible && !RightButton.IsMouseOver)
            {
                var height = ItemGrid.ActualHeight;
                var width = ItemGrid.ActualWidth;
                if (double.IsNaN(height) || double.IsNaN(width) || width == 0)
                {
                    return;
                }
                _canSelect = true;
                var brush = (RadialGradientBrush)Resources["BrushOnOver"];

                // The shared X-radius animation is retargeted on every press from this row's size,
                // mirroring RadiusY's 1→3 so the circle keeps its shape. For example, a 200×40 row
                // animates RadiusX from 0.2 to 0.6.
                TryInitAnimation();
                _radiusXAnimation.From = height / width * 1;
                _radiusXAnimation.To = height / width * 3;

                brush.BeginAnimation(RadialGradientBrush.RadiusYProperty, _radiusAnimation);
                brush.BeginAnimation(RadialGradientBrush.RadiusXProperty, _radiusXAnimation);
                // Needs at least two gradient stops. Stop 1 fades from faint white (alpha 20) to
                // transparent while its offset spreads from 0.01 to 0.7, all over 500 ms.
                brush.GradientStops[1].BeginAnimation(GradientStop.ColorProperty, _colorAnimation);
                brush.GradientStops[1].BeginAnimation(GradientStop.OffsetProperty, _colorOffsetAnimation);
            }
        }

        /// <summary>
        /// Static, so one instance per animation is shared by all rows and built once by
        /// TryInitAnimation.
        /// </summary>
        private static System.Windows.Media.Animation.ColorAnimation _colorAnimation;
        
        private static DoubleAnimation _radiusAnimation;
        
        private static DoubleAnimation _radiusXAnimation;

        private static DoubleAnimation _colorOffsetAnimation;

        /// <summary>
        /// Builds only the animations that are still missing. From and To of the X-radius animation
        /// stay unset here because they depend on the row size set at each press.
        /// </summary>
        private void TryInitAnimation()
        {
            if (_colorAnimation == null)
            {
                _colorAnimation = new ColorAnimation
                {
                    From = Color.FromArgb(20, 255, 255, 255),
                    To = Color.FromArgb(0, 255, 255, 255),
                    Duration = TimeSpan.FromMilliseconds(500)
                };
            }

            if (_radiusAnimation == null)
            {
                _radiusAnimation = new DoubleAnimation
                {
                    From = 1,
                    To = 3,
                    Duration = TimeSpan.FromMilliseconds(500)
                };
            }

            if (_radiusXAnimation == null)
            {
                _radiusXAnimation = new DoubleAnimation
                { 
                    Duration = TimeSpan.FromMilliseconds(500)
                };
            }

            if (_colorOffsetAnimation == null)
            {
                _colorOffsetAnimation = new DoubleAnimation
                {
                    From = 0.01,
                    To = 0.7,
                    Duration = TimeSpan.FromMilliseconds(500)
                };
            }
        }

        /// <summary>
        /// Runs when the DataContext changes. Closed-section group rows hide the More button, and
        /// every row view model is asked to load its count.
        /// </summary>
        private async void OnDataBinded(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (DataContext != null)
            {
                if (DataContext is ProjectItemViewModel model)
                {
                    MoreButton.Visibility = model is ClosedProjectGroupViewModel ? Visibility.Collapsed : Visibility.Visible;
                    model.LoadCount();
                }
            }
        }

        private void OnCollapseClick(object sender, MouseButtonEventArgs e)
        {
            // Consumes the armed flag so one press cannot toggle the row twice, for example when
            // both this handler and OnProjectClick run.
            if (!_canSelect)
            {
                return;
            }
            _canSelect = false;
            TryInitOpenCloseAnimation();
            if (DataContext is ProjectGroupViewModel groupViewModel)
            {
                groupViewModel.Open = !groupViewModel.Open;
                // The indicator rotates from -90° to 0° when opening and from 0° to -90° when
                // closing, over 120 ms.
                OpenIndicatorTransform.BeginAnimation(RotateTransform.AngleProperty, groupViewModel.Open ? _openAnimation : _closeAnimation);

                if (groupViewModel is ClosedProjectGroupViewModel)
                {
                    // The closed section keeps its state in settings as the bool's string form,
                    // "True" or "False". Regular groups instead swap the folder icon and save open
                    // through ProjectGroupDao.
                    LocalSettings.Settings.ClosedSectionStatus = groupViewModel.Open.ToString();
                }
                else
                {
                    groupViewModel.Icon = Utils.GetIcon(groupViewModel.Open ? "IcOpenedFolder" : "IcClosedFolder");
                    groupViewModel.ProjectGroup.open = groupViewModel.Open;
                    ProjectGroupDao.TrySaveProjectGroup(groupViewModel.ProjectGroup, true);
                }
            }

            if (DataContext is TagProjectViewModel tagViewModel)
            {
                tagViewModel.Open = !tagViewModel.Open;
                // Tags store the inverse flag, so opening a tag saves collapsed = false.
                tagViewModel.TagModel.collapsed = !tagViewModel.Open;
                OpenIndicatorTransform.BeginAnimation(RotateTransform.AngleProperty, tagViewModel.Open ? _openAnimation : _closeAnimation);
                TagDao.UpdateTag(tagViewModel.TagModel, null, true);
            }
        }

        private void TryInitOpenCloseAnimation()
        {
            if (_openAnimation == null)
            {
                _openAnimation = new DoubleAnimation
                {
                    From = -90,
                    To = 0,
                    Duration = TimeSpan.FromMilliseconds(120)
                };
            }
            if (_closeAnimation == null)
            {
                _closeAnimation = new DoubleAnimation
                {
                    From = 0,
                    To = -90,
                    Duration = TimeSpan.FromMilliseconds(120)
                };
            }
        }

        private static DoubleAnimation _openAnimation;

        private static DoubleAnimation _closeAnimation;

        private void OnMouseEnter(object sender, MouseEventArgs e)
        {
            // Smart project rows and view models matching no case leave the type at Null and the
            // team id empty. Only group and normal project rows supply a team id.
            PtfType type = PtfType.Null;
            string teamId = string.Empty;
            // Cases are tested top to bottom and the first matching type wins, so the order
            // decides the result for a view model that matches more than one case.
            switch (DataContext)
            {
                case SmartProjectViewModel _:
                    {
                        break;
                    }
                case ProjectGroupViewModel _:
                case NormalProjectViewModel _:
                    {
                        type = PtfType.Project;
                        if (DataContext is ProjectItemViewModel projectItemViewModel)
                        {
                            teamId = projectItemViewModel.TeamId;
                        }
                        break;
                    }
                case TagProjectViewModel _:
                case EmptyTagViewModel _:
                    {
                        type = PtfType.Tag;
                        break;
                    }
                case FilterProjectViewModel _:
                case EmptyFilterViewModel _:
                    {
                        type = PtfType.Filter;
                        break;
                    }
                case BindCalendarAccountProjectViewModel _:
                case SubscribeCalendarProjectViewModel _:
                    {
                        type = PtfType.Subscribe;
                        break;
                    }
                case PtfAllViewModel ptfAllViewModel:
                    {
                        type = ptfAllViewModel.Type;
                        break;
                    }
                case EmptyProjectViewModel emptyProjectViewModel:
                    {
                        type = emptyProjectViewModel.Type;
                        break;
                    }
            }

            // The setters raise PropertyChanged on every assignment, so values are written only
            // when they differ, avoiding notifications to bound listeners on every hover.
            if (ProjectMenuItemHoverModel.Model.HoverType != type)
            {
                ProjectMenuItemHoverModel.Model.HoverType = type;
            }

            if (ProjectMenuItemHoverModel.Model.TeamId != teamId)
            {
                ProjectMenuItemHoverModel.Model.TeamId = teamId;
            }
        }

        private void OnMoreClick(object sender, MouseButtonEventArgs e)
        {
            // Releases mouse capture from whichever element holds it.
            Mouse.Capture(null);
        }

        private void OnInfoClick(object sender, MouseButtonEventArgs e)
        {
            // Only normal project rows respond. A true dialog result starts the upgrade;
            // cancelling or closing the dialog does nothing.
            if (DataContext is NormalProjectViewModel)
            {
                if (new CustomerDialog(Utils.GetString("UnsyncedLists"), Utils.GetString("UnsyncedListsMessage"), Utils.GetString("UpdateNow"), Utils.GetString("Cancel"), App.Window, true).ShowDialog().GetValueOrDefault())
                {
                    Utils.StartUpgrade("list_count");
                }
            }
        }
    }

    /// <summary>
    /// Shared hover state for the project menu, reached through the static Model instance that
    /// every ProjectItemControl writes on mouse enter.
    /// </summary>
    public class ProjectMenuItemHoverModel : BaseViewModel
    {
        public string TeamId
        {
            get => _teamId;
            set
            {
                _teamId = value;
                OnPropertyChanged(nameof(TeamId));
            }
        }

        public PtfType HoverType
        {
            get => _hoverType;
            set
            {
                _hoverType = value;
                OnPropertyChanged(nameof(HoverType));
            }
        }

        /// <summary>
        /// These defaults match what OnMouseEnter writes for a row with no type and no team.
        /// </summary>
        private PtfType _hoverType = PtfType.Null;

        private string _teamId = string.Empty;

        public static ProjectMenuItemHoverModel Model = new ProjectMenuItemHoverModel();
    }
}
