/*
 * A WPF dialog for creating or editing a list. It offers a fixed colour palette, a checkbox for
 * hiding the list from smart lists, and a folder combo box filled from ProjectGroupDao.
 * SaveProject validates the typed name and copies the form into the ProjectViewModel, turning the
 * colour into a six-digit hex string or "transparent". It then calls getProjectSortOrder to place
 * the list among lists and folders, and passes the model to the SaveAddCallback. Both constructors
 * register the window on the default SimpleEventBus, and OnClosed unregisters it, so HandleEvent
 * only receives events while the dialog is open.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using gartaVia.Dal;
using gartaVia.Models;
using gartaVia.Util;
using gartaVia.ViewModels;
using EventBus;
using System.Windows.Media;

namespace gartaVia.Views
{
    /// <summary>
    /// AddListDialog.xaml 的交互逻辑
    /// </summary>
    public partial class AddListDialog : Window
    {
        /// <summary>
        /// Stays null until setSaveAddCallback is called. While it is null, SaveProject still
        /// updates the model and its sortOrder, but it never closes the window and never reports a
        /// duplicate name.
        /// </summary>
        private SaveAddCallback saveAddCallback;

        public void setSaveAddCallback(SaveAddCallback saveAddCallback)
        {
            this.saveAddCallback = saveAddCallback;
        }

        /// <summary>
        /// The parameterless constructor uses this fresh model for a new list. The other
        /// constructor replaces it with the caller's instance, so saving mutates that instance in
        /// place.
        /// </summary>
        private ProjectViewModel projectViewModel = new ProjectViewModel();
        private EventBus.SimpleEventBus eventBus = EventBus.SimpleEventBus.GetDefaultEventBus();

        /// <summary>
        /// Position in this collection equals index, because SaveProject reads
        /// colorList[SelectedIndex]. Entry 0 is the "none" choice with transparent white and an
        /// icon. Entries 1 to 14 come from the project_color_N resources, and SaveProject treats
        /// them as nine-character #AARRGGBB strings.
        /// </summary>
        ObservableCollection<ItemColor> colorList = new ObservableCollection<ItemColor>
            { new ItemColor() { index = 0,img= "../Assets/ic_addlist_none.png",color = "#00ffffff" },
                new ItemColor() { index = 1,color=Utils.FindColorInResource("project_color_1").ToString()},
                new ItemColor() { index = 2,color=Utils.FindColorInResource("project_color_2").ToString()},
                new ItemColor() { index = 3,color=Utils.FindColorInResource("project_color_3").ToString()},
                new ItemColor() { index = 4,color=Utils.FindColorInResource("project_color_4").ToString()},
                new ItemColor() { index = 5,color=Utils.FindColorInResource("project_color_5").ToString()},
                new ItemColor() { index = 6,color=Utils.FindColorInResource("project_color_6").ToString()},
                new ItemColor() { index = 7,color=Utils.FindColorInResource("project_color_7").ToString()},
                new ItemColor() { index = 8,color=Utils.FindColorInResource("project_color_8").ToString()},
                new ItemColor() { index = 9,color=Utils.FindColorInResource("project_color_9").ToString()},
                new ItemColor() { index = 10,color=Utils.FindColorInResource("project_color_10").ToString()},
                new ItemColor() { index = 11,color=Utils.FindColorInResource("project_color_11").ToString()},
                new ItemColor() { index = 12,color=Utils.FindColorInResource("project_color_12").ToString()},
                new ItemColor() { index = 13,color=Utils.FindColorInResource("project_color_13").ToString()},
                new ItemColor() { index = 14,color=Utils.FindColorInResource("project_color_14").ToString()}};

        public AddListDialog()
        {
            InitializeComponent();
            addListColorListView.ItemsSource = colorList;
            // A new list starts out included in all lists.
            projectViewModel.InAll = true;
            window.DataContext = projectViewModel;
            LoadProjectFolder();
            eventBus.Register(this);
        }

        public AddListDialog(ProjectViewModel projectViewModel)
        {
            InitializeComponent();
            try
            {
                // Maps the stored colour back to a palette index by comparing parsed Color values,
                // so "#FF3A7BD5" and "#3A7BD5" match. A saved "transparent" parses to #00FFFFFF
                // and so maps to index 0. An unparsable colour, or one with no palette match (null
                // from FirstOrDefault), throws here and is swallowed, which leaves Colorindex
                // unchanged.
                projectViewModel.Colorindex = colorList.FirstOrDefault(p => new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(p.color)).Color == new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(projectViewModel.Color)).Color).index;
            }
            catch (Exception)
            {
            }
            if (projectViewModel.userCount >= 2)//拥有人数大于等于2则为分享清单
            {
                HideInSmartTextBlock.Text = Utils.GetString("Add_Or_Edit_Share_Project_Hide_Content");
            }
            else
            {
                HideInSmartTextBlock.Text = Utils.GetString("Add_Or_Edit_Project_Hide_Content");
            }
            addListColorListView.ItemsSource = colorList;
            // Assigned only after the colour lookup above, which works on the parameter. From here
            // on the caller's model is the DataContext.
            this.projectViewModel = projectViewModel;
            window.DataContext = this.projectViewModel;
            LoadProjectFolder();
            eventBus.Register(this);
        }

        protected override void OnContentRendered(EventArgs e)
        {
            base.OnContentRendered(e);
            // Focus goes to the name box after rendering, and the caret goes to the end so an
            // existing name can be appended to directly.
            Keyboard.Focus(addListNameTextBox);
            addListNameTextBox.Select(addListNameTextBox.Text.Length, 0);
        }

        /// <summary>
        /// Receives strings posted on the bus and ignores any value other than these two.
        /// "OnActivated" turns Topmost on and off again around 1 ms delays, which lifts the dialog
        /// above other windows without pinning it there.
        /// </summary>
        [EventSubscriberAttribute]
        public void HandleEvent(string str)
        {
            if (str == "OnDeactivated")
            {
                Utils.RunOnUIThread(Dispatcher, () =>
                {
                    this.Topmost = false;
                });
            }
            else if (str == "OnActivated")
            {
                Utils.RunOnUIThread(Dispatcher, async () =>
                {
                    await Task.Delay(1);
                    Topmost = true;
                    await Task.Delay(1);
                    Topmost = false;
                    
                });
            }
        }

        protected override void OnDeactivated(EventArgs e)
        {
            Topmost = false;
            base.OnDeactivated(e);
        }

        /// <summary>
        /// Same raise-then-release trick as HandleEvent. Because the method is async void,
        /// base.OnActivated runs only after the delay.
        /// </summary>
        protected override async void OnActivated(EventArgs e)
        {
            Topmost = true;
            Keyboard.Focus(addListNameTextBox);
            addListNameTextBox.Select(addListNameTextBox.Text.Length, 0);
            await Task.Delay(1);
            Topmost = false;
            base.OnActivated(e);
        }

        protected override void OnClosed(EventArgs e)
        {
            // Without this, the bus would keep calling HandleEvent on a closed window.
            eventBus.Unregister(this);
            base.OnClosed(e);
        }


        /// <summary>
        /// Called from the constructors as async void, so the combo box fills after construction
        /// returns. Item 0 is always "None" with Tag "NONE"; folders follow in ascending sortOrder
        /// with their id as Tag. ItemsSource is set before the folders are added, and the
        /// ObservableCollection pushes the later items to the combo box.
        /// </summary>
        private async void LoadProjectFolder()
        {

            var projectGroupList = await ProjectGroupDao.GetProjectGroupListDBAsync();
            var folders = new ObservableCollection<ProjectGroupModel>
                (projectGroupList.OrderBy(p => p.sortOrder).ToList());

            var gdatas = new ObservableCollection<ComboBoxItem>();
            gdatas.Add(new ComboBoxItem()
            {
                Content = Application.Current.FindResource("Public_None").ToString(),
                Tag = "NONE"
            });

            folderListComboBox.ItemsSource = gdatas;

            if (folders.Count != 0)
            {
                foreach (var folder in folders)
                {
                    gdatas.Add(new ComboBoxItem()
                    {
                        Content = folder.name,
                        Tag = folder.id
                    });
                }
                // An existing folder id selects its item. If no item matches, SelectedItem becomes
                // null and nothing is selected, and SaveProject then keeps the old groupId.
                if (projectViewModel.groupId != null && projectViewModel.groupId != "" && projectViewModel.groupId != "NONE")
                {
                    folderListComboBox.SelectedItem = gdatas.FirstOrDefault(p => p.Tag.ToString() == projectViewModel.groupId);
                }
                else
                {
                    folderListComboBox.SelectedIndex = 0;
                }
            }
            else
            {
                folderListComboBox.SelectedIndex = 0;
            }
        }

        private void addCancelButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void addSaveButton_Click(object sender, RoutedEventArgs e)
        {
            SaveProject();
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
                DragMove();
        }

        /// <summary>
        /// Enter saves by the same path as the save button.
        /// </summary>
        private void addListNameTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                SaveProject();
            }
        }


        /// <summary>
        /// Validation stops at the first failure and shows its message in the same text block. The
        /// checks are: empty name, a leading '#', then forbidden characters.
        /// </summary>
        private async void SaveProject()
        {

            if (addListNameTextBox.Text == "")
            {
                addListNameRepeatTextBlock.Text = Application.Current.FindResource("Add_Or_Edit_Project_Name_Can't_Null").ToString();
                addListNameRepeatTextBlock.Visibility = Visibility.Visible;
                return;
            }
            else if (addListNameTextBox.Text[0] == '#' || addListNameTextBox.Text[0] == '＃')
            {
                addListNameRepeatTextBlock.Text = Application.Current.FindResource("List_Name_Begin_Error").ToString();
                addListNameRepeatTextBlock.Visibility = Visibility.Visible;
                return;
            }
            else if (CheckProjectTitle(addListNameTextBox.Text))
            {
                addListNameRepeatTextBlock.Text = Application.Current.FindResource("List_Name_Can't_Contain").ToString();
                addListNameRepeatTextBlock.Visibility = Visibility.Visible;
                return;
            }

            projectViewModel.Name = addListNameTextBox.Text;
            // InAll is true when the box is unchecked or indeterminate (IsChecked null).
            projectViewModel.InAll = !addListIsHideCheckBox.IsChecked.HasValue || !addListIsHideCheckBox.IsChecked.Value;
            // Index 0 ("none") and -1 (no selection) both give a null colour.
            projectViewModel.Color = (addListColorListView.SelectedIndex == 0 || addListColorListView.SelectedIndex == -1) ? null : colorList[addListColorListView.SelectedIndex].color;
            // Drops the alpha byte: "#FF3A7BD5".Substring(3) gives "3A7BD5", which is stored as
            // "#3A7BD5".
            if (projectViewModel.Color != null && projectViewModel.Color.Length == 9 && projectViewModel.Color != "#00ffffff" && projectViewModel.Color != "#00FFFFFF")
            {
                projectViewModel.Color = "#" + projectViewModel.Color.Substring(3);
            }
            // Opaque white stripped to "#FFFFFF" also ends up as "transparent" here.
            if(projectViewModel.Color == "#00ffffff" || projectViewModel.Color == "#00FFFFFF" || projectViewModel.Color == "#FFFFFF" || projectViewModel.Color == "#ffffff")//set backcolor to transparent
            {
                projectViewModel.Color = "transparent";
            }
            // The raw SelectedIndex is stored, including -1.
            projectViewModel.Colorindex = addListColorListView.SelectedIndex;

            // A null groupId becomes "NONE", so a list without a folder compares equal to the
            // "NONE" tag of item 0.
            var oldGroupId = (projectViewModel.groupId != null && projectViewModel.groupId != "NONE") ? projectViewModel.groupId : "NONE";
            // With no combo selection, groupId is kept as it was.
            if (folderListComboBox.SelectedIndex != -1)
            {
                if (((ComboBoxItem) folderListComboBox.SelectedItem).Tag.ToString() != "")
                {
                    projectViewModel.groupId = ((ComboBoxItem) folderListComboBox.SelectedItem).Tag.ToString();

                }
                else
                {
                    projectViewModel.groupId = "NONE";
                }
            }
            // Only a change of folder asks for a new position on edit. A new list gets a sortOrder
            // either way, because getProjectSortOrder handles new lists without checking the flag.
            if (oldGroupId != projectViewModel.groupId)
            {
                await getProjectSortOrder(projectViewModel, oldGroupId, true);
            }
            else
            {
                await getProjectSortOrder(projectViewModel, oldGroupId, false);
            }

            if (saveAddCallback != null)
            {
                // A false result is shown as a duplicate-name error, and the dialog stays open.
                var result = await saveAddCallback.onListChange(projectViewModel);
                if (result) {
                    Close(); 
                }
                else
                {
                    addListNameRepeatTextBlock.Text = Application.Current.FindResource("Add_Or_Edit_Project_Name_Repeat").ToString();
                    addListNameRepeatTextBlock.Visibility = Visibility.Visible;
                }
            }

        }

        /// <summary>
        /// 获取项目排序
        /// </summary>
        /// <param name="projectViewModel"></param>
        /// <param name="oldGroupId"></param>
        /// <param name="isEditNeedNewSortOrder">修改存储顺序与改变排序方式不同</param>
        private async Task getProjectSortOrder(ProjectViewModel projectViewModel, string oldGroupId,
            bool isEditNeedNewSortOrder)
        {
            // A list not yet in the database counts as new; otherwise the list is being edited.
            var oldProject = await ProjectDao.QueryProjectListDBByIdAsync(projectViewModel.id);
            if (oldProject == null)
            {
                //新建项目
                if (projectViewModel.groupId == "" || projectViewModel.groupId == "NONE")
                {
                    var minProjectSortOrder = await ProjectDao.GetMinProjectSortOrder();
                    var minProjectGroupSortOrder = await ProjectGroupDao.GetMinProjectGroupSortOrder();
                    // Puts the list 5000 below the smallest sortOrder of all lists and folders.
                    // For example, with minimums of -2000 and -1000 the result is -7000.
                    projectViewModel.sortOrder = Math.Min(minProjectSortOrder, minProjectGroupSortOrder) - 5000L;
                }
                else
                {
                    //if added to project group,sort float between this project group and one of the projects below it
                    var projectGroup = await ProjectGroupDao.GetProjectGroupListDBByidAsync(projectViewModel.groupId);
                    var projects = await ProjectDao.QueryProjectListDBByGroupIDAsync(projectViewModel.groupId);
                    // Places the list halfway between the folder and that folder's first list:
                    // folder 100 and first list 300 give 200. If the folder is empty or missing,
                    // sortOrder is left as it was.
                    if (projectGroup != null && projects != null && projects.Count != 0)
                    {
                        projectViewModel.sortOrder =
                            (projectGroup.sortOrder + projects[0].sortOrder) / 2;
                    }

                }
            }
            else if (oldProject != null && isEditNeedNewSortOrder)
            {
                if (projectViewModel.groupId == "" || projectViewModel.groupId == "NONE")
                {
                    var projectGroupList = await ProjectGroupDao.GetProjectGroupListDBAsync();
                    var projectList =
                        ProjectMoveListViewModel.GetProjectUseToOrderList(
                            await ProjectDao.GetProjectListDBWithoutClosedAsync(), projectGroupList);
                    // Looks up the folder the list just left (oldGroupId) in the combined order of
                    // lists and folders.
                    int oldProjectIndex =
                        projectList.IndexOf(projectList.FirstOrDefault(p => p.id == oldGroupId));
                    if (oldProjectIndex == 0)
                    {
                        // When that folder is first, the list goes 10000 below it.
                        projectViewModel.sortOrder = projectList[0].sortOrder - 10000;
                    }
                    else
                    {
                        // Otherwise the list goes midway between the folder and the entry before
                        // it: 1000 and 3000 give 2000.
                        projectViewModel.sortOrder = (projectList[oldProjectIndex].sortOrder +
                                                 projectList[oldProjectIndex - 1].sortOrder) / 2;
                    }
                }
                else
                {
                    // Moving into another folder uses the same midpoint rule as a new list in a
                    // folder.
                    var projectGroup = await ProjectGroupDao.GetProjectGroupListDBByidAsync(projectViewModel.groupId);
                    var projects = await ProjectDao.QueryProjectListDBByGroupIDAsync(projectViewModel.groupId);
                    if (projectGroup != null && projects != null && projects.Count != 0)
                    {
                        projectViewModel.sortOrder =
                            (projectGroup.sortOrder + projects[0].sortOrder) / 2;
                    }
                }

            }

        }

        //字段不允许含有的非法字符
        private Boolean CheckProjectTitle(string title)
        {
            // Returns true when the title contains any of these characters, and SaveProject treats
            // true as invalid.
            char[] invalidChars = { '\\', '/', '\'', '\"', ':', '*', '?', '<', '>', '|' };
            if (title.IndexOfAny(invalidChars) != -1)
            {
                return true;
            }
            return false;
        }
    }
}
