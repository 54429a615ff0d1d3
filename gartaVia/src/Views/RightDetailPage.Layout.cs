using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using gartaVia.Util;

namespace gartaVia.Views
{
    /// <summary>
    /// Where the controls that InitializeComponent creates stand: a bar with the completion, the
    /// date, the assignee and the priority; the title, the content (or the description and the
    /// checklist), the attachments and the comments, scrolling; the comment box; and a bar with the
    /// list, the attachment, comment and delete buttons. The popups open from the bars.
    /// </summary>
    public partial class RightDetailPage
    {
        private void PlaceControls(Grid chooseTimeOuterGrid, Grid attachmentDropGrid, Grid contentDropGrid,
            Grid textModeItemGrid, Grid subtaskModeItemGrid)
        {
            var root = new Grid();
            root.Children.Add(hintGrid);
            root.Children.Add(taskDetailGrid);
            root.Children.Add(tagPopup);
            page.Content = root;
            taskDetailGrid.Visibility = Visibility.Collapsed;
            tagPopup.StaysOpen = false;
            tagPopup.Placement = PlacementMode.Bottom;
            tagPopup.Child = PopupBorder(tagPopupScrollViewer);
            tagPopupScrollViewer.MaxHeight = 200;
            tagPopupScrollViewer.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
            tagPopupScrollViewer.Content = tagPopupStackPanel;

            foreach (var height in new[] { GridLength.Auto, new GridLength(1, GridUnitType.Star), GridLength.Auto, new GridLength(44) })
            {
                taskDetailGrid.RowDefinitions.Add(new RowDefinition { Height = height });
            }
            AddTo(taskDetailGrid, taskDetailTopGrid, 0);
            AddTo(taskDetailGrid, attachmentDropGrid, 1);
            AddTo(taskDetailGrid, detailMultipleSelectedGrid, 1);
            AddTo(taskDetailGrid, addCommentGrid, 2);
            AddTo(taskDetailGrid, TaskDetailBottomGrid, 3);

            PlaceTopBar(chooseTimeOuterGrid);
            PlaceTimePopup();
            PlaceTask(attachmentDropGrid, contentDropGrid, textModeItemGrid, subtaskModeItemGrid);
            PlaceBottomBar();
        }

        private void PlaceTopBar(Grid chooseTimeOuterGrid)
        {
            taskDetailTopGrid.Height = 48;
            var left = new StackPanel { Orientation = Orientation.Horizontal, VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(8, 0, 0, 0) };
            taskBackPathGrid.Visibility = Visibility.Collapsed;
            left.Children.Add(IconGrid(taskBackPathGrid, taskBackPath, "ic_svg_path_back"));
            taskDetailCheckBox.VerticalAlignment = VerticalAlignment.Center;
            left.Children.Add(taskDetailCheckBox);
            left.Children.Add(IconGrid(taskDetailCheckBoxPathGrid, taskDetailCheckBoxPath, "IcCheck"));
            chooseTimeOuterGrid.Background = Brushes.Transparent;
            chooseTimeOuterGrid.Cursor = Cursors.Hand;
            chooseTimeOuterGrid.Margin = new Thickness(8, 0, 0, 0);
            var date = new StackPanel { Orientation = Orientation.Horizontal, VerticalAlignment = VerticalAlignment.Center };
            date.Children.Add(IconPath(chooseTimePath, "ic_svg_path_today"));
            chooseTimeTextBlock.Margin = new Thickness(6, 0, 0, 0);
            chooseTimeTextBlock.VerticalAlignment = VerticalAlignment.Center;
            date.Children.Add(chooseTimeTextBlock);
            repertGrid.Margin = new Thickness(4, 0, 0, 0);
            repertGrid.Children.Add(IconPath(repertPath, "ic_svg_path_repeat"));
            date.Children.Add(repertGrid);
            chooseTimeGrid.Children.Add(date);
            chooseTimeOuterGrid.Children.Add(chooseTimeGrid);
            left.Children.Add(chooseTimeOuterGrid);
            chooseTimePopup.PlacementTarget = chooseTimeOuterGrid;
            left.Children.Add(chooseTimePopup);
            previewSnoozeTextBlock.Margin = new Thickness(8, 0, 0, 0);
            previewSnoozeTextBlock.VerticalAlignment = VerticalAlignment.Center;
            left.Children.Add(previewSnoozeTextBlock);
            taskDetailTopGrid.Children.Add(left);

            var right = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right, VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(0, 0, 8, 0) };
            var assignee = new Grid();
            avatarComboBox.Width = 24;
            avatarComboBox.DisplayMemberPath = "Name";
            avatarComboBox.Visibility = Visibility.Collapsed;
            assignee.Children.Add(avatarComboBox);
            avatarImageRectangle.Width = 22;
            avatarImageRectangle.Height = 22;
            avatarImageRectangle.RadiusX = 11;
            avatarImageRectangle.RadiusY = 11;
            avatarImageRectangle.Cursor = Cursors.Hand;
            avatarImageRectangle.Visibility = Visibility.Collapsed;
            avatarImage.Stretch = Stretch.UniformToFill;
            avatarImageRectangle.Fill = avatarImage;
            assignee.Children.Add(avatarImageRectangle);
            assignOtherGrid.Visibility = Visibility.Collapsed;
            assignee.Children.Add(IconGrid(assignOtherGrid, assignOtherPath, "ic_svg_path_assigned_list"));
            right.Children.Add(assignee);
            right.Children.Add(IconGrid(chooseImportanceGrid, chooseImportancePath, "ic_svg_path_priority_h"));
            chooseImportancePopup.StaysOpen = false;
            chooseImportancePopup.Placement = PlacementMode.Bottom;
            chooseImportancePopup.PlacementTarget = chooseImportanceGrid;
            chooseImportancePopup.Child = PopupBorder(chooseImportancePopupGrid);
            var priorities = new StackPanel();
            AddMenuItem(priorities, chooseOrderAssignComboBoxHighItem, 5, "ic_svg_path_priority_h", "priority_high", "Center_Choose_Importance_High");
            AddMenuItem(priorities, chooseOrderAssignComboBoxMediumItem, 3, "ic_svg_path_priority_m", "priority_medium", "Center_Choose_Importance_Medium");
            AddMenuItem(priorities, chooseOrderAssignComboBoxLowItem, 1, "ic_svg_path_priority_l", "priority_low", "Center_Choose_Importance_Low");
            AddMenuItem(priorities, chooseOrderAssignComboBoxNoneItem, 0, "ic_svg_path_priority_h", "priority_none", "Center_Choose_Importance_Null");
            chooseImportancePopupGrid.Children.Add(priorities);
            right.Children.Add(chooseImportancePopup);
            taskDetailTopGrid.Children.Add(right);
        }

        /// <summary>
        /// The date popup: the calendar, the time, the reminders, the repeat, and Clear and OK.
        /// </summary>
        private void PlaceTimePopup()
        {
            chooseTimePopup.StaysOpen = false;
            chooseTimePopup.Placement = PlacementMode.Bottom;
            chooseTimePopup.Child = PopupBorder(chooseTimePopupGrid);
            chooseTimePopupGrid.Width = 240;
            var rows = new StackPanel();
            chooseTimePopupGrid.Children.Add(rows);
            rows.Children.Add(chooseDatePopupCalendar);

            setTimePopupGrid.Height = 32;
            setTimePopupGrid.Background = Brushes.Transparent;
            chooseTimePopupButton.Content = Utils.GetString("Right_Add_Time");
            setTimePopupGrid.Children.Add(chooseTimePopupButton);
            chooseTimePopupStackPanel.Orientation = Orientation.Horizontal;
            chooseTimePopupStackPanel.VerticalAlignment = VerticalAlignment.Center;
            chooseTimePopupStackPanel.Visibility = Visibility.Collapsed;
            foreach (var box in new[] { chooseTimePopupHourTextBox, chooseTimePopupMinuteTextBox, chooseTimePopupAMOrPMTextBox })
            {
                box.Width = 30;
                box.TextAlignment = TextAlignment.Center;
                chooseTimePopupStackPanel.Children.Add(box);
            }
            chooseTimePopupAMOrPMTextBox.IsReadOnly = true;
            chooseTimePopupStackPanel.Children.Insert(1, new TextBlock { Text = ":", VerticalAlignment = VerticalAlignment.Center });
            setTimePopupGrid.Children.Add(chooseTimePopupStackPanel);
            setTimePopupGrid.Children.Add(ClearMark(chooseTimePopupClearGrid));
            reminderPopup.StaysOpen = false;
            reminderPopup.Placement = PlacementMode.Bottom;
            reminderPopup.PlacementTarget = chooseTimePopupStackPanel;
            reminderPopup.MaxHeight = 240;
            setTimePopupGrid.Children.Add(reminderPopup);
            rows.Children.Add(setTimePopupGrid);

            chooseRemindPopupGrid.Height = 32;
            chooseRemindPopupGrid.Background = Brushes.Transparent;
            chooseRemindPopupGrid.Children.Add(chooseRemindPopupComboBox);
            chooseRemindPopupButton.Content = Utils.GetString("Center_Choose_Remind_Popup_Button_Content");
            chooseRemindPopupGrid.Children.Add(chooseRemindPopupButton);
            chooseRemindPopupGrid.Children.Add(ClearMark(chooseRemindPopupClearGrid));
            foreach (var unit in new[] { "Public_Minutes", "Public_Hours", "Public_Days", "Public_Weeks" })
            {
                customChooseRemindPopupComboBox.Items.Add(new ComboBoxItem { Content = Utils.GetString(unit) });
            }
            customChooseRemindPopupComboBox.SelectedIndex = 0;
            customChooseRemindPopupTextBox.Width = 40;
            customChooseRemindPopupCancelButton.Content = Utils.GetString("Cancel");
            customChooseRemindPopupSaveButton.Content = Utils.GetString("OK");
            var customReminder = new StackPanel { Margin = new Thickness(8) };
            customReminder.Children.Add(Row(customChooseRemindPopupTextBox, customChooseRemindPopupComboBox));
            customChooseRemindPopupTextBlock.Margin = new Thickness(0, 6, 0, 6);
            customReminder.Children.Add(customChooseRemindPopupTextBlock);
            customReminder.Children.Add(Row(customChooseRemindPopupCancelButton, customChooseRemindPopupSaveButton));
            customChooseRemindPopup.StaysOpen = false;
            customChooseRemindPopup.Placement = PlacementMode.Bottom;
            customChooseRemindPopup.PlacementTarget = chooseRemindPopupGrid;
            customChooseRemindPopup.Child = PopupBorder(customReminder);
            chooseRemindPopupGrid.Children.Add(customChooseRemindPopup);
            rows.Children.Add(chooseRemindPopupGrid);

            var every = Utils.GetString("Center_Custom_Choose_Repeat_Unit_Time_Popup_TextBox_Text");
            chooseRepeatPopupComboBox.Items.Add(new ComboBoxItem { Content = Utils.GetString("Public_None") });
            foreach (var unit in new[] { "Public_Day", "Public_Week", "Public_Month", "Public_Year" })
            {
                chooseRepeatPopupComboBox.Items.Add(new ComboBoxItem { Content = every + Utils.GetString(unit) });
            }
            chooseRepeatPopupComboBox.Items.Add(new ComboBoxItem { Content = Utils.GetString("Public_Custom") });
            var repeat = new Grid { Height = 32 };
            repeat.Children.Add(chooseRepeatPopupComboBox);
            chooseRepeatPopupButton.Content = Utils.GetString("Center_Choose_Repeat_Popup_Button_Content");
            repeat.Children.Add(chooseRepeatPopupButton);
            customChooseRepeatPopup.StaysOpen = false;
            customChooseRepeatPopup.Placement = PlacementMode.Right;
            customChooseRepeatPopup.PlacementTarget = repeat;
            repeat.Children.Add(customChooseRepeatPopup);
            repeat.Children.Add(selectReminderPopup);
            rows.Children.Add(repeat);
            customChooseRepeatPopupTextBlock.Visibility = Visibility.Collapsed;
            customChooseRepeatPopupTextBlock.TextWrapping = TextWrapping.Wrap;
            rows.Children.Add(customChooseRepeatPopupTextBlock);

            chooseTimeCancelButton.Content = Utils.GetString("Clear");
            chooseTimeSaveButton.Content = Utils.GetString("OK");
            var buttons = Row(chooseTimeCancelButton, chooseTimeSaveButton);
            buttons.HorizontalAlignment = HorizontalAlignment.Right;
            buttons.Margin = new Thickness(0, 8, 0, 0);
            rows.Children.Add(buttons);
        }

        private void PlaceTask(Grid attachmentDropGrid, Grid contentDropGrid, Grid textModeItemGrid, Grid subtaskModeItemGrid)
        {
            attachmentDropGrid.AllowDrop = true;
            attachmentDropGrid.Background = Brushes.Transparent;
            taskDetailScrollViewer.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
            attachmentDropGrid.Children.Add(taskDetailScrollViewer);
            contentDropGrid.Background = Brushes.Transparent;
            taskDetailScrollViewer.Content = contentDropGrid;
            var task = new StackPanel { Margin = new Thickness(12, 8, 12, 0) };
            contentDropGrid.Children.Add(task);

            var title = new Grid();
            title.ColumnDefinitions.Add(new ColumnDefinition());
            title.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            TextWithBlock(title, taskTitleTextBox, taskTitleTextBlock, "title", false);
            taskTitleTextBox.FontSize = 16;
            taskTitleTextBlock.FontSize = 16;
            AddTo(title, IconGrid(chooseModeGrid, chooseModePath, "ic_svg_path_text_mode"), 0, 1);
            chooseModePopup.StaysOpen = false;
            chooseModePopup.Placement = PlacementMode.Bottom;
            chooseModePopup.PlacementTarget = chooseModeGrid;
            chooseModePopup.Child = PopupBorder(chooseModePopupGrid);
            var modes = new StackPanel();
            AddMenuItem(modes, textModeItemGrid, "TEXT", chooseModePopupGridTextModePath, "ic_svg_path_text_mode", "Right_Text_Mode");
            AddMenuItem(modes, subtaskModeItemGrid, "CHECKLIST", chooseModePopupGridSubtaskModePath, "ic_svg_path_subtask_mode", "Right_Checklist_Mode");
            chooseModePopupGrid.Children.Add(modes);
            title.Children.Add(chooseModePopup);
            task.Children.Add(title);

            taskContentTextGrid.Background = Brushes.Transparent;
            taskContentTextGrid.Margin = new Thickness(0, 8, 0, 0);
            TextWithBlock(taskContentTextGrid, taskContentTextBox, taskContentTextBlock, "content", true);
            task.Children.Add(taskContentTextGrid);

            taskContentListGrid.Margin = new Thickness(0, 8, 0, 0);
            taskContentListGrid.Visibility = Visibility.Collapsed;
            var list = new StackPanel();
            var description = new Grid();
            TextWithBlock(description, taskDescribeTextBox, taskDescribeTextBlock, "desc", true);
            taskDescribeTextBox.SetBinding(TextBox.TextProperty, new Binding("desc") { Mode = BindingMode.TwoWay });
            list.Children.Add(description);
            taskContentListView.BorderThickness = new Thickness(0);
            taskContentListView.ItemTemplate = CheckItemTemplate();
            list.Children.Add(taskContentListView);
            taskContentListGrid.Children.Add(list);
            task.Children.Add(taskContentListGrid);

            taskAttachmentGrid.Margin = new Thickness(0, 8, 0, 0);
            taskAttachmentGrid.Visibility = Visibility.Collapsed;
            taskAttachmentListView.BorderThickness = new Thickness(0);
            taskAttachmentListView.ItemTemplate = AttachmentTemplate();
            taskAttachmentGrid.Children.Add(taskAttachmentListView);
            task.Children.Add(taskAttachmentGrid);

            commentDisplayListPanel.Visibility = Visibility.Collapsed;
            task.Children.Add(commentDisplayListPanel);
            addCommentGrid.Visibility = Visibility.Collapsed;

            detailMultipleSelectedGrid.Visibility = Visibility.Collapsed;
            detailMultipleSelectedGrid.SetResourceReference(Panel.BackgroundProperty, "PopupBackground");
            detailMultipleSelectedTextBlock.HorizontalAlignment = HorizontalAlignment.Center;
            detailMultipleSelectedTextBlock.VerticalAlignment = VerticalAlignment.Center;
            detailMultipleSelectedGrid.Children.Add(detailMultipleSelectedTextBlock);
        }

        private void PlaceBottomBar()
        {
            TaskDetailMoveGrid.HorizontalAlignment = HorizontalAlignment.Left;
            TaskDetailMoveGrid.VerticalAlignment = VerticalAlignment.Center;
            TaskDetailMoveGrid.Margin = new Thickness(12, 0, 0, 0);
            TaskDetailMoveGrid.Background = Brushes.Transparent;
            TaskDetailMoveGrid.Cursor = Cursors.Hand;
            TaskDetailMoveGrid.Children.Add(IconPath(TaskDetailMovePath, "ic_svg_path_normal_list"));
            TaskDetailMovePath.HorizontalAlignment = HorizontalAlignment.Left;
            TaskDetailMoveTextBlock.Margin = new Thickness(20, 0, 0, 0);
            TaskDetailMoveTextBlock.VerticalAlignment = VerticalAlignment.Center;
            TaskDetailMoveGrid.Children.Add(TaskDetailMoveTextBlock);
            TaskDetailMoveContextMenu.Style = Application.Current.TryFindResource("ContextMenuStyle") as Style;
            TaskDetailMoveGrid.ContextMenu = TaskDetailMoveContextMenu;
            TaskDetailBottomGrid.Children.Add(TaskDetailMoveGrid);
            TaskDetailMovePopup.StaysOpen = false;
            TaskDetailMovePopup.PlacementTarget = TaskDetailMoveGrid;
            TaskDetailMovePopup.Child = PopupBorder(TaskDetailMovePopupListView);
            TaskDetailBottomGrid.Children.Add(TaskDetailMovePopup);

            var buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right, VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(0, 0, 12, 0) };
            buttons.Children.Add(IconGrid(TaskDetailAttachmentGrid, new System.Windows.Shapes.Path(), "ic_svg_path_attachment"));
            buttons.Children.Add(IconGrid(TaskDetailCommentGrid, new System.Windows.Shapes.Path(), "ic_svg_path_comment"));
            buttons.Children.Add(IconGrid(TaskDetailDeleteGrid, new System.Windows.Shapes.Path(), "ic_svg_path_trash_list"));
            TaskDetailBottomGrid.Children.Add(buttons);
        }

        /// <summary>
        /// A checklist item: its check box, its title as a text box while edited and as a text block
        /// otherwise, and its delete mark, shown while the mouse is over the item.
        /// </summary>
        private DataTemplate CheckItemTemplate()
        {
            var item = Element(typeof(Grid), (Panel.BackgroundProperty, Brushes.Transparent));
            item.AddHandler(PreviewMouseMoveEvent, new MouseEventHandler(TaskCheckListItemGrid_PreviewMouseMove));
            item.AddHandler(MouseLeaveEvent, new MouseEventHandler(TaskCheckListItemGrid_MouseLeave));
            var row = Element(typeof(Grid));
            var check = Element(typeof(SingleClickCheckBox), (TagProperty, new Binding("id")), (VerticalAlignmentProperty, VerticalAlignment.Center),
                (HorizontalAlignmentProperty, HorizontalAlignment.Left),
                (ToggleButton.IsCheckedProperty, new Binding("IsChecked") { Mode = BindingMode.TwoWay }));
            check.AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler(CheckItem_CheckBox_Click));
            row.AppendChild(check);
            var textBox = Element(typeof(TextBox), (MarginProperty, new Thickness(22, 0, 20, 0)), (TagProperty, new Binding("id")), (Control.BorderThicknessProperty, new Thickness(0)),
                (TextBox.TextWrappingProperty, TextWrapping.Wrap), (VisibilityProperty, new Binding("TextBoxVisibility")),
                (TextBox.TextProperty, new Binding("Title") { Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged }));
            textBox.AddHandler(GotFocusEvent, new RoutedEventHandler(CheckItem_TextBox_GotFocus));
            textBox.AddHandler(LostFocusEvent, new RoutedEventHandler(CheckItem_TextBox_LostFocus));
            textBox.AddHandler(TextBoxBase.TextChangedEvent, new TextChangedEventHandler(CheckItem_TextBox_TextChanged));
            textBox.AddHandler(KeyDownEvent, new KeyEventHandler(CheckItem_TextBox_KeyDown));
            row.AppendChild(textBox);
            var textBlock = Element(typeof(TextBlock), (MarginProperty, new Thickness(22, 0, 20, 0)), (TagProperty, new Binding("id")), (TextBlock.TextWrappingProperty, TextWrapping.Wrap),
                (TextBlock.BackgroundProperty, Brushes.Transparent), (VisibilityProperty, new Binding("TextBlockVisibility")), (TextBlock.TextProperty, new Binding("Title")));
            textBlock.AddHandler(MouseMoveEvent, new MouseEventHandler(checkListItemTextBlock_MouseMove));
            textBlock.AddHandler(MouseLeftButtonDownEvent, new MouseButtonEventHandler(checkListItemTextBlock_MouseLeftButtonDown));
            textBlock.AddHandler(LoadedEvent, new RoutedEventHandler(checkListItemTextBlock_Loaded));
            row.AppendChild(textBlock);
            var delete = Element(typeof(TextBlock), (HorizontalAlignmentProperty, HorizontalAlignment.Right), (TagProperty, new Binding("id")), (TextBlock.TextProperty, "×"),
                (CursorProperty, Cursors.Hand), (VerticalAlignmentProperty, VerticalAlignment.Center), (VisibilityProperty, Visibility.Collapsed));
            delete.AddHandler(MouseLeftButtonUpEvent, new MouseButtonEventHandler(TaskCheckListItemDeleteTextBlock_MouseLeftButtonUp));
            row.AppendChild(delete);
            item.AppendChild(row);
            return new DataTemplate { VisualTree = item };
        }

        /// <summary>
        /// An attachment: an image shows as a picture with its actions over it while hovered, any
        /// other file as its name with its actions beside it.
        /// </summary>
        private DataTemplate AttachmentTemplate()
        {
            var root = Element(typeof(Grid));
            var image = Element(typeof(Grid), (HeightProperty, 90d), (MarginProperty, new Thickness(0, 4, 0, 4)), (VisibilityProperty, Visibility.Collapsed));
            image.Name = "ImageAttachmentPanel";
            image.AddHandler(MouseEnterEvent, new MouseEventHandler(attachmenImageGrid_MouseEnter));
            image.AddHandler(MouseLeaveEvent, new MouseEventHandler(attachmenImageGrid_MouseLeave));
            image.AppendChild(Element(typeof(Image), (Image.SourceProperty, new Binding("LocalPath")), (Image.StretchProperty, Stretch.UniformToFill)));
            image.AppendChild(AttachmentProgress());
            var shade = new SolidColorBrush(Color.FromArgb(0x33, 0, 0, 0));
            shade.Freeze();
            var hover = Element(typeof(Grid), (Panel.BackgroundProperty, shade), (VisibilityProperty, Visibility.Collapsed),
                (CursorProperty, Cursors.Hand), (TagProperty, new Binding("id")));
            hover.AddHandler(MouseLeftButtonUpEvent, new MouseButtonEventHandler(attachmentImageHoverGrid_MouseLeftButtonUp));
            hover.AddHandler(MouseLeftButtonDownEvent, new MouseButtonEventHandler(attachment_MouseLeftButtonDown));
            hover.AppendChild(AttachmentActions(true));
            image.AppendChild(hover);
            root.AppendChild(image);

            var file = Element(typeof(Grid), (HeightProperty, 36d), (MarginProperty, new Thickness(0, 4, 0, 4)));
            file.Name = "FileAttachmentPanel";
            var name = Element(typeof(TextBlock), (TextBlock.TextProperty, new Binding("FileName")), (TagProperty, new Binding("id")), (CursorProperty, Cursors.Hand),
                (VerticalAlignmentProperty, VerticalAlignment.Center), (TextBlock.TextTrimmingProperty, TextTrimming.CharacterEllipsis), (MarginProperty, new Thickness(0, 0, 70, 0)));
            name.AddHandler(MouseLeftButtonUpEvent, new MouseButtonEventHandler(attachmentTitle_MouseLeftButtonUp));
            file.AppendChild(name);
            file.AppendChild(AttachmentProgress());
            file.AppendChild(AttachmentActions(false));
            root.AppendChild(file);

            var template = new DataTemplate { VisualTree = root };
            var isImage = new DataTrigger { Binding = new Binding("FileType"), Value = "IMAGE" };
            isImage.Setters.Add(new Setter(VisibilityProperty, Visibility.Visible, "ImageAttachmentPanel"));
            isImage.Setters.Add(new Setter(VisibilityProperty, Visibility.Collapsed, "FileAttachmentPanel"));
            template.Triggers.Add(isImage);
            return template;
        }

        private static FrameworkElementFactory AttachmentProgress()
        {
            return Element(typeof(ProgressBar), (HeightProperty, 3d), (VerticalAlignmentProperty, VerticalAlignment.Bottom), (RangeBase.MaximumProperty, 100d),
                (RangeBase.ValueProperty, new Binding("DownloadProgressPercentage")), (VisibilityProperty, new Binding("ProgressBarVisibility")));
        }

        /// <summary>
        /// Download, upload, save as (images) and delete, each shown as its model allows.
        /// </summary>
        private FrameworkElementFactory AttachmentActions(bool withSave)
        {
            var actions = Element(typeof(StackPanel), (StackPanel.OrientationProperty, Orientation.Horizontal), (HorizontalAlignmentProperty, HorizontalAlignment.Right),
                (VerticalAlignmentProperty, withSave ? VerticalAlignment.Top : VerticalAlignment.Center), (MarginProperty, new Thickness(4)));
            actions.AppendChild(AttachmentAction("↓", "DownloadVisibility", attachmentDownLoadGrid_MouseLeftButtonUp));
            actions.AppendChild(AttachmentAction("↑", "UploadVisibility", attachmentUploadGrid_MouseLeftButtonUp));
            if (withSave)
            {
                actions.AppendChild(AttachmentAction("…", "SaveVisibility", attachmentSaveGrid_MouseLeftButtonUp));
            }
            actions.AppendChild(AttachmentAction("×", null, attachmentDeleteGrid_MouseLeftButtonUp));
            return actions;
        }

        private static FrameworkElementFactory AttachmentAction(string mark, string visibility, MouseButtonEventHandler handler)
        {
            var action = Element(typeof(Grid), (WidthProperty, 20d), (HeightProperty, 20d), (Panel.BackgroundProperty, Brushes.Transparent),
                (CursorProperty, Cursors.Hand), (TagProperty, new Binding("id")));
            if (visibility != null)
            {
                action.SetBinding(VisibilityProperty, new Binding(visibility));
            }
            action.AddHandler(MouseLeftButtonUpEvent, handler);
            action.AppendChild(Element(typeof(TextBlock), (TextBlock.TextProperty, mark), (HorizontalAlignmentProperty, HorizontalAlignment.Center),
                (VerticalAlignmentProperty, VerticalAlignment.Center)));
            return action;
        }

        private static FrameworkElementFactory Element(System.Type type, params (DependencyProperty property, object value)[] values)
        {
            var factory = new FrameworkElementFactory(type);
            foreach (var (property, value) in values)
            {
                if (value is BindingBase binding)
                {
                    factory.SetBinding(property, binding);
                }
                else
                {
                    factory.SetValue(property, value);
                }
            }
            return factory;
        }

        /// <summary>
        /// A text box and, in its place while it is not edited, its text as a text block bound to
        /// the task's property.
        /// </summary>
        private static void TextWithBlock(Grid grid, TextBox textBox, TextBlock textBlock, string property, bool multiLine)
        {
            textBox.BorderThickness = new Thickness(0);
            textBox.TextWrapping = TextWrapping.Wrap;
            textBox.AcceptsReturn = multiLine;
            textBlock.TextWrapping = TextWrapping.Wrap;
            textBlock.Background = Brushes.Transparent;
            textBlock.Visibility = Visibility.Collapsed;
            textBlock.SetBinding(TextBlock.TextProperty, new Binding(property));
            grid.Children.Add(textBox);
            grid.Children.Add(textBlock);
        }

        private static void AddTo(Grid grid, UIElement element, int row, int column = 0)
        {
            Grid.SetRow(element, row);
            Grid.SetColumn(element, column);
            grid.Children.Add(element);
        }

        private static StackPanel Row(params UIElement[] elements)
        {
            var row = new StackPanel { Orientation = Orientation.Horizontal };
            foreach (var element in elements)
            {
                (element as FrameworkElement).Margin = new Thickness(0, 0, 6, 0);
                row.Children.Add(element);
            }
            return row;
        }

        private static Border PopupBorder(UIElement child)
        {
            var border = new Border { BorderThickness = new Thickness(1), BorderBrush = Brushes.LightGray, Padding = new Thickness(4), Child = child };
            border.SetResourceReference(Border.BackgroundProperty, "PopupBackground");
            return border;
        }

        private static System.Windows.Shapes.Path IconPath(System.Windows.Shapes.Path path, string icon)
        {
            path.Width = 14;
            path.Height = 14;
            path.Stretch = Stretch.Uniform;
            path.Data = Utils.GetIconData(icon);
            path.VerticalAlignment = VerticalAlignment.Center;
            path.SetResourceReference(System.Windows.Shapes.Shape.FillProperty, "icon_fill");
            return path;
        }

        /// <summary>
        /// A 24 by 24 button of an icon, its path as its first child (the hover handlers colour it).
        /// </summary>
        private Grid IconGrid(Grid grid, System.Windows.Shapes.Path path, string icon)
        {
            grid.Width = 24;
            grid.Height = 24;
            grid.Background = Brushes.Transparent;
            grid.Cursor = Cursors.Hand;
            grid.Children.Insert(0, IconPath(path, icon));
            return grid;
        }

        private static Grid ClearMark(Grid grid)
        {
            grid.Width = 24;
            grid.HorizontalAlignment = HorizontalAlignment.Right;
            grid.Background = Brushes.Transparent;
            grid.Cursor = Cursors.Hand;
            grid.Visibility = Visibility.Collapsed;
            grid.Children.Add(new TextBlock { Text = "×", HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center });
            return grid;
        }

        private void AddMenuItem(StackPanel menu, Grid item, int priority, string icon, string color, string text)
        {
            var path = new System.Windows.Shapes.Path();
            AddMenuItem(menu, item, priority, path, icon, text);
            path.SetResourceReference(System.Windows.Shapes.Shape.FillProperty, color);
        }

        /// <summary>
        /// An item of a popup menu: its icon and its text; its Tag is what choosing it sets.
        /// </summary>
        private void AddMenuItem(StackPanel menu, Grid item, object tag, System.Windows.Shapes.Path path, string icon, string text)
        {
            item.Tag = tag;
            item.Height = 32;
            item.MinWidth = 140;
            item.Cursor = Cursors.Hand;
            item.SetResourceReference(Panel.BackgroundProperty, "popup_item_background");
            var content = new StackPanel { Orientation = Orientation.Horizontal, VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(8, 0, 8, 0) };
            content.Children.Add(IconPath(path, icon));
            content.Children.Add(new TextBlock { Text = Utils.GetString(text), Margin = new Thickness(8, 0, 0, 0), VerticalAlignment = VerticalAlignment.Center });
            item.Children.Add(content);
            menu.Children.Add(item);
        }
    }
}
