/*
 * Popup body for choosing a task sort type and resetting an order. Clicking an option checkbox
 * raises SortTypeSelect with the box's string Tag, and clicking the reset row raises
 * ResetSortOrder with a numeric code. The constructor flags decide both the reset text and that
 * code, and both events are cleared on unload.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using gartaVia.Util;
using gartaVia.Views.Misc;

namespace gartaVia.Views.TaskList
{
    /// <summary>
    /// SortOptionPopupContent.xaml 的交互逻辑
    /// </summary>
    public partial class SortOptionPopupContent : UserControl
    {
        private readonly bool _resetDate;
        private readonly bool _resetProject;
        private readonly bool _resetTag;

        public SortOptionPopupContent(bool showResetSortOrder, bool showResetPriority, bool showResetProject, bool showResetTag)
        {
            InitializeComponent();
            // The reset row appears when any flag is set; with none set, it stays collapsed.
            ResetSortOrderGrid.Visibility = showResetSortOrder | showResetPriority | showResetProject | showResetTag
                ? Visibility.Visible
                : Visibility.Collapsed;
            // When several flags are true, the first in this chain sets the text: sort order, then
            // project, then priority, then tag.
            if (showResetSortOrder)
            {
                ResetText.Text = Utils.GetString("CenterOrderComboBoxByDefaultDuedate");
            }
            else if (showResetProject)
            {
                ResetText.Text = Utils.GetString("ResetProjectOrder");
            }
            else if (showResetPriority)
            {
                ResetText.Text = Utils.GetString("ResetPriorityOrder");
            }
            else if (showResetTag)
            {
                ResetText.Text = Utils.GetString("ResetTagOrder");
            }

            // The priority flag is not stored; OnResetClick treats it as the fall-through case.
            _resetDate = showResetSortOrder;
            _resetProject = showResetProject;
            _resetTag = showResetTag;
            
            //取消事件订阅
            this.Unloaded += OnControlUnloaded;
        }

        /// <summary>
        /// Clears all subscribers, so a caller that reuses this instance after it unloads must
        /// subscribe again.
        /// </summary>
        private void OnControlUnloaded(object sender, RoutedEventArgs e)
        {
            ResetSortOrder = null;
            SortTypeSelect = null;
        }

        public event EventHandler<int> ResetSortOrder;
        public event EventHandler<string> SortTypeSelect;

        private void OnResetClick(object sender, MouseButtonEventArgs e)
        {
            // The codes are 0 for sort order, 1 for project, 3 for tag, and otherwise 2, which
            // covers priority. For example, flags (false, true, true, false) show
            // ResetProjectOrder and send 1.
            if (_resetDate)
            {
                ResetSortOrder?.Invoke(this, 0);
            }
            else if (_resetProject)
            {
                ResetSortOrder?.Invoke(this, 1);
            }
            else if(_resetTag)
            {
                ResetSortOrder?.Invoke(this, 3);
            }
            else
            {
                ResetSortOrder?.Invoke(this, 2);
            }
        }

        private void OnItemClick(object sender, System.EventArgs e)
        {
            if (sender is OptionCheckBox checkBox)
            {
                if (checkBox.Tag is string sortType)
                {
                    SortTypeSelect?.Invoke(this, sortType);
                }
            }
        }
    }
}
