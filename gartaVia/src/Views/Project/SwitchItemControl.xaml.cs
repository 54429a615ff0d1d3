/*
 * Tab strip for the project menu, shown with its tab view model and two layout converters.
 * TabItems lists the SwitchViewModel's tabs, and TabBlock is an indicator under the selected one.
 * A click deselects the other tabs, selects the clicked one, slides the block there and asks
 * ProjectMenuControl to switch. The converters compute the block's width and margin for bindings.
 * MoveTabBlock animates the margin with the same formula, and a size change drops that animation
 * so the bound margin applies again.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using gartaVia.Resource;
using gartaVia.Util;
using gartaVia.ViewModels;

namespace gartaVia.Views.Project
{
    /// <summary>
    /// SwitchItemControl.xaml 的交互逻辑
    /// </summary>
    public partial class SwitchItemControl
    {
        public SwitchItemControl()
        {
            InitializeComponent();
        }

        private void MoveTabBlock()
        {
            if(TabItems.ItemsSource is ObservableCollection<TabViewModel> tabs)
            {
                // The block's left edge is index times the tab width. For example, 3 tabs across
                // 300 px with the second selected gives index 1 and a margin of 100.
                var selectedTab = tabs.FirstOrDefault(item => item.Selected);
                var index = tabs.IndexOf(selectedTab);
                var origin = TabBlock.Margin;
                var location = new ThicknessAnimation
                {
                    From = origin,
                    To = new Thickness(index * TabItems.ActualWidth / tabs.Count, 0, 0, 0),
                    Duration = new Duration(System.TimeSpan.FromMilliseconds(150)),
                    BeginTime = System.TimeSpan.FromMilliseconds(0)
                };
                // The finished animation keeps its end margin and overrides the bound value until
                // OnSizeChanged clears it.
                TabBlock.BeginAnimation(MarginProperty, location);
            }
        }

        private ProjectMenuControl GetParent()
        {
            var control = Utils.FindParent<ProjectMenuControl>(this);
            return control;
        }

        private void OnTabClick(object sender, MouseButtonEventArgs e)
        {
            if((sender as Grid)?.DataContext is TabViewModel vm)
            {
                if (TabItems.ItemsSource is ObservableCollection<TabViewModel> tabs)
                {
                    foreach(var item in tabs)
                    {
                        // Compares by Type, so the clicked tab itself is left alone here and set
                        // afterwards.
                        if(item.Type != vm.Type && item.Selected)
                        {
                            item.Selected = false;
                        }
                    }

                    vm.Selected = true;
                    MoveTabBlock();
                    // The parent menu is told only after selection and block movement are done.
                    GetParent()?.SwitchTab(vm.Type);
                }
            }
        }

        private void OnDataBinded(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (DataContext != null && DataContext is SwitchViewModel model)
            {
                TabItems.ItemsSource = model.Tabs;
                // With a null or empty tab list, the control shrinks to 20 px and shows the
                // divider. With tabs, it is 52 px and the divider is hidden.
                if(model.Tabs == null || model.Tabs.Count == 0)
                {
                    Height = 20;
                    Divider.Visibility = Visibility.Visible;
                }
                else
                {
                    Height = 52;
                    Divider.Visibility = Visibility.Hidden;
                }
            }
        }

        private void OnVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Repositions the block whenever a tab's TextBlock becomes visible.
            if (sender is TextBlock textBlock && textBlock.Visibility == Visibility.Visible)
            {
                MoveTabBlock();
            }
        }

        private void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Passing null removes the held animation, so the margin falls back to its base value,
            // such as the converter binding, for the new width.
            TabBlock.BeginAnimation(MarginProperty, null);
        }
    }

    public class TabViewModel : BaseViewModel
    {
        /// <summary>
        /// Identifies the tab; deselection compares it, and SwitchTab receives it.
        /// </summary>
        public readonly TabType Type;
        private bool _selected;
        private string _title;

        public TabViewModel(TabType type, string title, bool selected)
        {
            Type = type;
            _title = title;
            _selected = selected;
        }

        public string Title
        {
            get => _title;
            set
            {
                _title = value;
                OnPropertyChanged("Title");
            }
        }

        public bool Selected
        {
            get => _selected;
            set
            {
                _selected = value;
                OnPropertyChanged("Selected");
            }
        }
    }

    /// <summary>
    /// Expects values[0] as the strip's width and values[1] as the tab collection; the result is
    /// the width of one tab, for example 300 / 3 = 100. With an empty collection, the double
    /// division yields infinity, or NaN for zero width.
    /// </summary>
    class TabBlockWidthConverter : System.Windows.Data.IMultiValueConverter
    {
        public object Convert(object[] values, System.Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            if (values[0] is double width)
            {
                if (values[1] is ObservableCollection<TabViewModel> tabs)
                {
                    return width / tabs.Count;
                }
            }

            // Returns null when either input has an unexpected type, such as a binding that is not
            // yet resolved.
            return null;
        }

        public object[] ConvertBack(object value, System.Type[] targetTypes, object parameter,
            System.Globalization.CultureInfo culture)
        {
            // One-way only; nothing converts back.
            return null;
        }
    }

    /// <summary>
    /// Same inputs as the width converter; it returns the selected tab's left margin with the
    /// formula MoveTabBlock uses.
    /// </summary>
    class TabBlockMarginConverter : System.Windows.Data.IMultiValueConverter
    {
        public object Convert(object[] values, System.Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            if (values[0] is double width)
            {
                if (values[1] is ObservableCollection<TabViewModel> tabs)
                {
                    var selectedTab = tabs.FirstOrDefault(item => item.Selected);
                    var index = tabs.IndexOf(selectedTab);
                    return new Thickness(index * width / tabs.Count, 0, 0, 0);
                }
            }

            return null;
        }

        public object[] ConvertBack(object value, System.Type[] targetTypes, object parameter,
            System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}
