/*
 * Item for a parent tag in the project menu, reusing GroupItemControl's layout with a color
 * swatch. It overrides select, collapse, right-click and action handling and works only when the
 * DataContext is a parent TagProjectViewModel. Selection is not gated by the base class's press
 * flag. Collapse state is saved on the tag through TagDao. The context popup is placed above or
 * below the item depending on screen space. Delete and merge are blocked when the tag cannot be
 * edited.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Media.Animation;
using gartaVia.Dal;
using gartaVia.Models;
using gartaVia.Util;
using gartaVia.ViewModels;
using Button = System.Windows.Controls.Button;
using MessageBox = System.Windows.MessageBox;
using Point = System.Windows.Point;
using TextBox = System.Windows.Controls.TextBox;

namespace gartaVia.Views.Project
{
    public class TagParentItemControl : GroupItemControl
    {
        public TagParentItemControl()
        {
            InitializeComponent();
            ShowColor.Visibility = Visibility.Visible;
            IconGrid.Width = 15;
        }

        protected override void OnItemSelect(object sender, MouseButtonEventArgs e)
        {
            var model = GetModel();
            if (model == null)
            {
                return;
            }

            var projectMenuControl = GetParent();
            projectMenuControl?.OnProjectClick(model);
        }
        
        /// <summary>
        /// Hides the base GetModel and returns null for non-parent tags, so each handler here does
        /// nothing for them.
        /// </summary>
        private TagProjectViewModel GetModel()
        {
            if (DataContext != null && DataContext is TagProjectViewModel model && model.IsParent)
            {
                return model;
            }

            return null;
        }

        protected override void OnCollapseClick(object sender, MouseButtonEventArgs e)
        {
            // The `is var` pattern always matches, so the null check is what decides.
            if (GetModel() is var model && model != null)
            {
                model.Open = !model.Open;
                // The tag stores collapsed, which is the inverse of Open.
                model.TagModel.collapsed = !model.Open;
                ((Storyboard) FindResource(model.Open ? "OpenAnim" : "CloseAnim")).Begin();
                TagDao.UpdateTag(model.TagModel, null);
                GetParent()?.OnOpenGroupClick(model);
            }
        }
        
        protected override void OnRightClick(object sender, MouseButtonEventArgs e)
        {
            var point = new Point(0,0);
            try
            {
                // PointToScreen throws when the control is not attached to a presentation source.
                // The point then stays at (0,0), which takes the -35 branch.
                point = PointToScreen(Mouse.GetPosition(this));
            }
            catch (System.Exception)
            {
            }

            var actions = GetModel()?.GetContextActions()?.ToList();
            if (actions == null)
            {
                return;
            }

            ActionContextItems.ItemsSource = actions;
            // Estimates the popup height as 32 px per action plus 40. For example, with a 1040 px
            // working area and 3 actions the limit is 904, so a click at Y 950 uses offset 40 and
            // one at Y 500 uses -35.
            if (point.Y > SystemInformation.WorkingArea.Height - actions.Count * 32 - 40)
            {
                ContextPopup.VerticalOffset = 40;
            }
            else
            {
                ContextPopup.VerticalOffset = -35;
            }

            ContextPopup.IsOpen = true;
        }

        protected override void OnActionClick(object sender, RoutedEventArgs e)
        {
            ContextPopup.IsOpen = false;

            var model = GetModel();
            if (model == null)
            {
                return;
            }

            var button = sender as Button;
            // Edit passes this flag on to the parent, while delete and merge stop with a
            // no-network toast when it is false.
            var canEdit = CheckCanEditTag(model.TagModel);
            if (button?.Tag is ContextActionKey action)
            {
                switch (action)
                {
                    case ContextActionKey.Edit:
                        GetParent()?.EditTag(model.TagModel, canEdit);
                        break;
                    case ContextActionKey.Delete:
                        if(!canEdit)
                        {
                            Utils.Toast(Utils.GetString("NoNetwork"));
                            return;
                        }
                        GetParent()?.DeleteTag(model.TagModel);
                        break;
                    case ContextActionKey.MergeTags:
                        if (!canEdit)
                        {
                            Utils.Toast(Utils.GetString("NoNetwork"));
                            return;
                        }
                        GetParent()?.MergeTag(model.TagModel);
                        break;
                    default:
                        break;
                }
            }
        }

        private static bool CheckCanEditTag(TagModel tag)
        {
            // A tag is editable when the network is available or its status is not 2.
            return Utils.IsNetworkAvailable() || tag.status != 2;
        }
    }
}
