/*
 * Builds the page's whole visual tree in code and keeps a reference to each named element in a
 * field. A root grid becomes the page content and holds these parts in order: a tag popup, a top
 * bar with its sort and "more" popups, a quick-add area with date, time, reminder, repeat and
 * priority pickers, the task list with its drop popup, and an empty-list hint. Each interactive
 * element is wired to a handler of this class when it is created. InitializeComponent must run
 * before any handler reads these fields, because they stay null until then.
 */
using EventBus;
using EventBus.Events;
using gartaVia.Util;
using gartaVia.Util.Sync;
using gartaVia.Models;
using CefSharp;
using System.IO;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;
using System.Windows.Media.TextFormatting;
using System.Windows.Shapes;

namespace gartaVia.Views
{
    /// <summary>
    /// CenterListPage.xaml 的交互逻辑
    /// </summary>
    public partial class CenterListPage : Page, LeftMenuPage.ProjectSelectedCallback, RightDetailPage.TaskChangeCallback, CompletedListSyncService.Callback
    {
        /// <summary>
        /// Set to this, so the page-level PreviewMouseLeftButtonUp handler is attached through it.
        /// </summary>
        internal CenterListPage page;
        internal Grid centerListGrid;
        /// <summary>
        /// Its child is a ScrollViewer wrapping tagPopupStackPanel, so a long list of tags scrolls
        /// inside the popup.
        /// </summary>
        internal Popup tagPopup;
        internal ScrollViewer tagPopupScrollViewer;
        internal StackPanel tagPopupStackPanel;
        internal Grid centerTopGrid;
        internal Grid menuPathGrid;
        internal System.Windows.Shapes.Path menuPath;
        internal TextBlock listNameTextBlock;
        internal Grid shareGrid;
        /// <summary>
        /// Holds an unnamed icon grid that opens the sort menu, plus chooseOrderPopup itself.
        /// </summary>
        internal Grid orderGrid;
        internal System.Windows.Shapes.Path orderPath;
        internal Popup chooseOrderPopup;
        internal Grid chooseOrderPopupGrid;
        /// <summary>
        /// All seven sort items share chooseOrderItemGrid_MouseLeftButtonUp, so that handler can
        /// only tell them apart by its sender.
        /// </summary>
        internal Grid chooseOrderCustomComboBoxItem;
        internal Grid chooseOrderProjectComboBoxItem;
        internal Grid chooseOrderDueDateComboBoxItem;
        internal Grid chooseOrderTitleComboBoxItem;
        internal Grid chooseOrderPriorityComboBoxItem;
        internal Grid chooseOrderAssignComboBoxItem;
        internal Grid sortByDuedateDefaultComboBoxItem;
        internal Grid moreGrid;
        /// <summary>
        /// Added to centerTopGrid as a sibling of moreGrid, not as a child of it.
        /// </summary>
        internal Popup morePopup;
        internal Grid morePopupGrid;
        internal Grid moreShareItem;
        internal Grid moreHideCompleteItem;
        internal Grid clearGrid;
        internal Grid addTaskGrid;
        internal Grid addTaskTextBoxGrid;
        internal TextBlock addTaskHintTextBlock;
        /// <summary>
        /// Eight handlers cover focus, text, mouse and key events for typing a quick-add task.
        /// </summary>
        internal RichTextBox addTaskRichTextBox;
        internal StackPanel addTaskButtonStackPanel;
        internal Grid chooseTimeGrid;
        internal System.Windows.Shapes.Path chooseTimePath;
        internal Grid chooseDataGrid;
        internal System.Windows.Shapes.Path chooseTimeDatePath;
        internal TextBlock chooseTimeDateTextBlock;
        /// <summary>
        /// Closing this popup by any route raises Closed, which runs choosePopup_Closed.
        /// </summary>
        internal Popup chooseTimePopup;
        internal Grid chooseTimePopupGrid;
        internal System.Windows.Controls.Calendar chooseDatePopupCalendar;
        internal Grid setTimePopupGrid;
        internal Button chooseTimePopupButton;
        /// <summary>
        /// Shares chooseTimePopupClearGrid_MouseLeftButtonUp with chooseRemindPopupClearGrid.
        /// </summary>
        internal Grid chooseTimePopupClearGrid;
        internal StackPanel chooseTimePopupStackPanel;
        internal TextBox chooseTimePopupHourTextBox;
        internal TextBox chooseTimePopupMinuteTextBox;
        /// <summary>
        /// Unlike the hour and minute boxes, this box gets PreviewMouseDown and no GotFocus
        /// handler.
        /// </summary>
        internal TextBox chooseTimePopupAMOrPMTextBox;
        internal ComboBox chooseRemindPopupComboBox;
        internal Popup customChooseRemindPopup;
        internal TextBox customChooseRemindPopupTextBox;
        internal ComboBox customChooseRemindPopupComboBox;
        internal TextBlock customChooseRemindPopupTextBlock;
        internal Button customChooseRemindPopupCancelButton;
        internal Button customChooseRemindPopupSaveButton;
        internal Grid chooseRemindPopupGrid;
        internal Button chooseRemindPopupButton;
        internal Grid chooseRemindPopupClearGrid;
        internal ComboBox chooseRepeatPopupComboBox;
        internal Popup customChooseRepeatPopup;
        internal ComboBox customChooseRepeatModePopupComboBox;
        internal TextBox customChooseRepeatUnitTimePopupTextBox;
        internal ComboBox customChooseRepeatUnitPopupComboBox;
        internal Grid customChooseRepeatUnitPopupGrid;
        internal ListView customChooseRepeatUnitWeekPopupListView;
        internal Grid customChooseRepeatUnitMonthPopupGrid;
        internal TextBlock customChooseRepeatUnitMonthByDayPopupGridTextBlock;
        internal TextBlock customChooseRepeatUnitMonthByWeekPopupGridTextBlock;
        internal ListView customChooseRepeatUnitMonthByDayPopupGridListView;
        internal Grid customChooseRepeatUnitMonthByWeekPopupGridGrid;
        internal ComboBox customChooseRepeatUnitMonthByWeekNumPopupGridComboBox;
        internal ComboBox customChooseRepeatUnitMonthByWeekDayPopupGridComboBox;
        internal ComboBox customChooseRepeatEndModePopupComboBox;
        internal Grid customChooseRepeatEndDatePopupGrid;
        internal DatePicker customChooseRepeatEndDatePopupDatePicker;
        internal Button customChooseRepeatEndDatePopupCancelButton;
        internal Button customChooseRepeatEndDatePopupSaveButton;
        internal Button chooseRepeatPopupButton;
        internal TextBlock customChooseRepeatPopupTextBlock;
        /// <summary>
        /// A click runs chooseTimeClearButton_Click.
        /// </summary>
        internal Button chooseTimeCancelButton;
        internal Button chooseTimeSaveButton;
        internal Grid chooseImportanceGrid;
        internal System.Windows.Shapes.Path chooseImportancePath;
        internal Popup chooseImportancePopup;
        internal Grid chooseImportancePopupGrid;
        /// <summary>
        /// Despite the chooseOrderAssign prefix, these four grids sit in the priority popup and all
        /// run chooseImportanceItemGrid_MouseLeftButtonUp.
        /// </summary>
        internal Grid chooseOrderAssignComboBoxHighItem;
        internal Grid chooseOrderAssignComboBoxMediumItem;
        internal Grid chooseOrderAssignComboBoxLowItem;
        internal Grid chooseOrderAssignComboBoxNoneItem;
        internal Grid addGrid;
        /// <summary>
        /// Attached as addGrid's ContextMenu, so it opens on a right-click of the add button.
        /// </summary>
        internal ContextMenu TaskDetailMoveContextMenu;
        internal System.Windows.Shapes.Path addPath;
        internal Grid showTaskGrid;
        internal ListView taskListView;
        internal Grid taskListViewDropGrid;
        /// <summary>
        /// Holds TaskListDataTemplateRectangle and itemTaskGrid, so the task row shape with its
        /// icon paths lives in this popup rather than in taskListView.
        /// </summary>
        internal Popup taskListViewDropPopup;
        internal Grid taskListViewDropPopupGrid;
        internal System.Windows.Shapes.Rectangle TaskListDataTemplateRectangle;
        internal Grid itemTaskGrid;
        internal TextBlock TaskListItemTextBlock;
        internal System.Windows.Shapes.Path contentPath;
        internal System.Windows.Shapes.Path attachmentPath;
        internal System.Windows.Shapes.Path repertPath;
        internal System.Windows.Shapes.Path reminderPath;
        /// <summary>
        /// A StackPanel despite its name. It is the last child added to centerListGrid.
        /// </summary>
        internal StackPanel noTaskGrid;
        internal Image noTaskImg;
        internal TextBlock noTaskGridTitleTextBox;
        internal TextBlock noTaskGridContentTextBox;

        /// <summary>
        /// Set on the first call of InitializeComponent, so later calls return before they create a
        /// second tree or attach every handler twice.
        /// </summary>
        private bool _contentLoaded;

        /// <summary>
        /// Each element is created, gets its handlers and is then added to its parent, with parents
        /// attached before or after their children. The popups' Child properties take panels built
        /// with local variables, and those panels are reachable only through the popups.
        /// </summary>
        public void InitializeComponent()
        {
            if (_contentLoaded)
            {
                return;
            }
            _contentLoaded = true;

            page = this;
            page.PreviewMouseLeftButtonUp += page_PreviewMouseLeftButtonUp;

            centerListGrid = new Grid();
            page.Content = centerListGrid;

            // tag popup
            tagPopup = new Popup();
            tagPopupScrollViewer = new ScrollViewer();
            tagPopupStackPanel = new StackPanel();
            tagPopupScrollViewer.Content = tagPopupStackPanel;
            tagPopup.Child = tagPopupScrollViewer;
            centerListGrid.Children.Add(tagPopup);

            // top bar
            centerTopGrid = new Grid();
            centerListGrid.Children.Add(centerTopGrid);

            menuPathGrid = new Grid();
            menuPathGrid.MouseLeftButtonUp += MenuGrid_MouseLeftButtonUp;
            menuPathGrid.MouseEnter += iconGrid_MouseEnter;
            menuPathGrid.MouseLeave += iconGrid_MouseLeave;
            menuPath = new System.Windows.Shapes.Path();
            menuPathGrid.Children.Add(menuPath);
            centerTopGrid.Children.Add(menuPathGrid);

            listNameTextBlock = new TextBlock();
            centerTopGrid.Children.Add(listNameTextBlock);

            shareGrid = new Grid();
            shareGrid.MouseLeftButtonUp += shareGrid_MouseLeftButtonUp;
            shareGrid.MouseEnter += iconGrid_MouseEnter;
            shareGrid.MouseLeave += iconGrid_MouseLeave;
            centerTopGrid.Children.Add(shareGrid);

            orderGrid = new Grid();
            Grid orderIconGrid = new Grid();
            orderIconGrid.MouseLeftButtonUp += orderGrid_MouseLeftButtonUp;
            orderIconGrid.MouseEnter += iconGrid_MouseEnter;
            orderIconGrid.MouseLeave += iconGrid_MouseLeave;
            orderPath = new System.Windows.Shapes.Path();
            orderIconGrid.Children.Add(orderPath);
            orderGrid.Children.Add(orderIconGrid);

            chooseOrderPopup = new Popup();
            chooseOrderPopupGrid = new Grid();
            chooseOrderPopup.Child = chooseOrderPopupGrid;
            orderGrid.Children.Add(chooseOrderPopup);

            chooseOrderCustomComboBoxItem = new Grid();
            chooseOrderCustomComboBoxItem.MouseLeftButtonUp += chooseOrderItemGrid_MouseLeftButtonUp;
            chooseOrderCustomComboBoxItem.MouseEnter += PopupMenuItem_MouseEnter;
            chooseOrderCustomComboBoxItem.MouseLeave += PopupMenuItem_MouseLeave;
            chooseOrderPopupGrid.Children.Add(chooseOrderCustomComboBoxItem);

            chooseOrderProjectComboBoxItem = new Grid();
            chooseOrderProjectComboBoxItem.MouseLeftButtonUp += chooseOrderItemGrid_MouseLeftButtonUp;
            chooseOrderProjectComboBoxItem.MouseEnter += PopupMenuItem_MouseEnter;
            chooseOrderProjectComboBoxItem.MouseLeave += PopupMenuItem_MouseLeave;
            chooseOrderPopupGrid.Children.Add(chooseOrderProjectComboBoxItem);

            chooseOrderDueDateComboBoxItem = new Grid();
            chooseOrderDueDateComboBoxItem.MouseLeftButtonUp += chooseOrderItemGrid_MouseLeftButtonUp;
            chooseOrderDueDateComboBoxItem.MouseEnter += PopupMenuItem_MouseEnter;
            chooseOrderDueDateComboBoxItem.MouseLeave += PopupMenuItem_MouseLeave;
            chooseOrderPopupGrid.Children.Add(chooseOrderDueDateComboBoxItem);

            chooseOrderTitleComboBoxItem = new Grid();
            chooseOrderTitleComboBoxItem.MouseLeftButtonUp += chooseOrderItemGrid_MouseLeftButtonUp;
            chooseOrderTitleComboBoxItem.MouseEnter += PopupMenuItem_MouseEnter;
            chooseOrderTitleComboBoxItem.MouseLeave += PopupMenuItem_MouseLeave;
            chooseOrderPopupGrid.Children.Add(chooseOrderTitleComboBoxItem);

            chooseOrderPriorityComboBoxItem = new Grid();
            chooseOrderPriorityComboBoxItem.MouseLeftButtonUp += chooseOrderItemGrid_MouseLeftButtonUp;
            chooseOrderPriorityComboBoxItem.MouseEnter += PopupMenuItem_MouseEnter;
            chooseOrderPriorityComboBoxItem.MouseLeave += PopupMenuItem_MouseLeave;
            chooseOrderPopupGrid.Children.Add(chooseOrderPriorityComboBoxItem);

            chooseOrderAssignComboBoxItem = new Grid();
            chooseOrderAssignComboBoxItem.MouseLeftButtonUp += chooseOrderItemGrid_MouseLeftButtonUp;
            chooseOrderAssignComboBoxItem.MouseEnter += PopupMenuItem_MouseEnter;
            chooseOrderAssignComboBoxItem.MouseLeave += PopupMenuItem_MouseLeave;
            chooseOrderPopupGrid.Children.Add(chooseOrderAssignComboBoxItem);

            sortByDuedateDefaultComboBoxItem = new Grid();
            sortByDuedateDefaultComboBoxItem.MouseLeftButtonUp += chooseOrderItemGrid_MouseLeftButtonUp;
            sortByDuedateDefaultComboBoxItem.MouseEnter += PopupMenuItem_MouseEnter;
            sortByDuedateDefaultComboBoxItem.MouseLeave += PopupMenuItem_MouseLeave;
            chooseOrderPopupGrid.Children.Add(sortByDuedateDefaultComboBoxItem);

            centerTopGrid.Children.Add(orderGrid);

            moreGrid = new Grid();
            moreGrid.MouseLeftButtonUp += moreGrid_MouseLeftButtonUp;
            moreGrid.MouseEnter += iconGrid_MouseEnter;
            moreGrid.MouseLeave += iconGrid_MouseLeave;
            centerTopGrid.Children.Add(moreGrid);

            morePopup = new Popup();
            morePopupGrid = new Grid();
            morePopup.Child = morePopupGrid;

            moreShareItem = new Grid();
            moreShareItem.MouseLeftButtonUp += chooseMoreItemGrid_MouseLeftButtonUp;
            moreShareItem.MouseEnter += PopupMenuItem_MouseEnter;
            moreShareItem.MouseLeave += PopupMenuItem_MouseLeave;
            morePopupGrid.Children.Add(moreShareItem);

            moreHideCompleteItem = new Grid();
            moreHideCompleteItem.MouseLeftButtonUp += chooseMoreItemGrid_MouseLeftButtonUp;
            moreHideCompleteItem.MouseEnter += PopupMenuItem_MouseEnter;
            moreHideCompleteItem.MouseLeave += PopupMenuItem_MouseLeave;
            morePopupGrid.Children.Add(moreHideCompleteItem);

            centerTopGrid.Children.Add(morePopup);

            clearGrid = new Grid();
            clearGrid.MouseLeftButtonUp += clearGrid_MouseLeftButtonUp;
            clearGrid.MouseEnter += iconGrid_MouseEnter;
            clearGrid.MouseLeave += iconGrid_MouseLeave;
            centerTopGrid.Children.Add(clearGrid);

            // quick add
            addTaskGrid = new Grid();
            centerListGrid.Children.Add(addTaskGrid);

            addTaskTextBoxGrid = new Grid();
            addTaskHintTextBlock = new TextBlock();
            addTaskTextBoxGrid.Children.Add(addTaskHintTextBlock);
            addTaskRichTextBox = new RichTextBox();
            addTaskRichTextBox.GotFocus += addTaskRichTextBox_GotFocus;
            addTaskRichTextBox.LostFocus += addTaskRichTextBox_LostFocus;
            addTaskRichTextBox.TextChanged += addTaskRichTextBox_TextChanged;
            addTaskRichTextBox.MouseMove += addTaskRichTextBox_MouseMove;
            addTaskRichTextBox.PreviewMouseLeftButtonUp += addTaskRichTextBox_PreviewMouseLeftButtonUp;
            addTaskRichTextBox.KeyUp += addTaskRichTextBox_KeyUp;
            addTaskRichTextBox.KeyDown += addTaskRichTextBox_KeyDown;
            addTaskRichTextBox.PreviewMouseRightButtonDown += addTaskRichTextBox_PreviewMouseRightButtonDown;
            addTaskTextBoxGrid.Children.Add(addTaskRichTextBox);
            addTaskGrid.Children.Add(addTaskTextBoxGrid);

            addTaskButtonStackPanel = new StackPanel();
            addTaskGrid.Children.Add(addTaskButtonStackPanel);

            // date and time
            chooseTimeGrid = new Grid();
            chooseTimeGrid.MouseLeftButtonUp += chooseTimeGrid_MouseLeftButtonUp;
            chooseTimeGrid.MouseEnter += add_Task_Icon_Grid_MouseEnter;
            chooseTimeGrid.MouseLeave += add_Task_Icon_Grid_MouseLeave;
            chooseTimePath = new System.Windows.Shapes.Path();
            chooseTimeGrid.Children.Add(chooseTimePath);
            chooseDataGrid = new Grid();
            chooseTimeDatePath = new System.Windows.Shapes.Path();
            chooseDataGrid.Children.Add(chooseTimeDatePath);
            chooseTimeDateTextBlock = new TextBlock();
            chooseDataGrid.Children.Add(chooseTimeDateTextBlock);
            chooseTimeGrid.Children.Add(chooseDataGrid);
            addTaskButtonStackPanel.Children.Add(chooseTimeGrid);

            chooseTimePopup = new Popup();
            chooseTimePopup.Closed += choosePopup_Closed;
            chooseTimePopupGrid = new Grid();
            chooseTimePopup.Child = chooseTimePopupGrid;
            addTaskButtonStackPanel.Children.Add(chooseTimePopup);

            chooseDatePopupCalendar = new System.Windows.Controls.Calendar();
            chooseDatePopupCalendar.SelectedDatesChanged += chooseDatePopupCalendar_SelectedDatesChanged;
            chooseTimePopupGrid.Children.Add(chooseDatePopupCalendar);

            setTimePopupGrid = new Grid();
            setTimePopupGrid.MouseEnter += setTimePopupGrid_MouseEnter;
            setTimePopupGrid.MouseLeave += setTimePopupGrid_MouseLeave;
            chooseTimePopupButton = new Button();
            chooseTimePopupButton.Click += chooseTimePopupButton_Click;
            setTimePopupGrid.Children.Add(chooseTimePopupButton);
            chooseTimePopupClearGrid = new Grid();
            chooseTimePopupClearGrid.MouseLeftButtonUp += chooseTimePopupClearGrid_MouseLeftButtonUp;
            setTimePopupGrid.Children.Add(chooseTimePopupClearGrid);
            chooseTimePopupGrid.Children.Add(setTimePopupGrid);

            chooseTimePopupStackPanel = new StackPanel();
            chooseTimePopupHourTextBox = new TextBox();
            chooseTimePopupHourTextBox.PreviewMouseWheel += chooseTimePopupHourTextBox_PreviewMouseWheel;
            chooseTimePopupHourTextBox.KeyUp += chooseTimePopupHourTextBox_KeyUp;
            chooseTimePopupHourTextBox.GotFocus += chooseTimePopupTextBox_GotFocus;
            chooseTimePopupHourTextBox.LostFocus += chooseTimePopupTextBox_LostFocus;
            chooseTimePopupStackPanel.Children.Add(chooseTimePopupHourTextBox);
            chooseTimePopupMinuteTextBox = new TextBox();
            chooseTimePopupMinuteTextBox.PreviewMouseWheel += chooseTimePopupMinuteTextBox_PreviewMouseWheel;
            chooseTimePopupMinuteTextBox.KeyUp += chooseTimePopupMinuteTextBox_KeyUp;
            chooseTimePopupMinuteTextBox.GotFocus += chooseTimePopupTextBox_GotFocus;
            chooseTimePopupMinuteTextBox.LostFocus += chooseTimePopupTextBox_LostFocus;
            chooseTimePopupStackPanel.Children.Add(chooseTimePopupMinuteTextBox);
            chooseTimePopupAMOrPMTextBox = new TextBox();
            chooseTimePopupAMOrPMTextBox.PreviewMouseWheel += chooseTimePopupAMOrPMTextBox_PreviewMouseWheel;
            chooseTimePopupAMOrPMTextBox.LostFocus += chooseTimePopupTextBox_LostFocus;
            chooseTimePopupAMOrPMTextBox.KeyUp += chooseTimePopupAMOrPMTextBox_KeyUp;
            chooseTimePopupAMOrPMTextBox.PreviewMouseDown += chooseTimePopupAMOrPMTextBox_PreviewMouseDown;
            chooseTimePopupStackPanel.Children.Add(chooseTimePopupAMOrPMTextBox);
            chooseTimePopupGrid.Children.Add(chooseTimePopupStackPanel);

            // reminder
            chooseRemindPopupComboBox = new ComboBox();
            chooseRemindPopupComboBox.SelectionChanged += chooseRemindPopupComboBox_SelectionChanged;
            chooseTimePopupGrid.Children.Add(chooseRemindPopupComboBox);

            customChooseRemindPopup = new Popup();
            StackPanel customChooseRemindPanel = new StackPanel();
            customChooseRemindPopupTextBox = new TextBox();
            customChooseRemindPopupTextBox.TextChanged += customChooseRemindPopupTextBox_TextChanged;
            customChooseRemindPanel.Children.Add(customChooseRemindPopupTextBox);
            customChooseRemindPopupComboBox = new ComboBox();
            customChooseRemindPopupComboBox.SelectionChanged += customChooseRemindPopupComboBox_SelectionChanged;
            customChooseRemindPanel.Children.Add(customChooseRemindPopupComboBox);
            customChooseRemindPopupTextBlock = new TextBlock();
            customChooseRemindPanel.Children.Add(customChooseRemindPopupTextBlock);
            customChooseRemindPopupCancelButton = new Button();
            customChooseRemindPopupCancelButton.Click += customChooseRemindPopupCancelButton_Click;
            customChooseRemindPanel.Children.Add(customChooseRemindPopupCancelButton);
            customChooseRemindPopupSaveButton = new Button();
            customChooseRemindPopupSaveButton.Click += customChooseRemindPopupSaveButton_Click;
            customChooseRemindPanel.Children.Add(customChooseRemindPopupSaveButton);
            customChooseRemindPopup.Child = customChooseRemindPanel;
            chooseTimePopupGrid.Children.Add(customChooseRemindPopup);

            chooseRemindPopupGrid = new Grid();
            chooseRemindPopupGrid.MouseEnter += chooseRemindPopupGrid_MouseEnter;
            chooseRemindPopupGrid.MouseLeave += chooseRemindPopupGrid_MouseLeave;
            chooseRemindPopupButton = new Button();
            chooseRemindPopupButton.Click += chooseRemindPopupButton_Click;
            chooseRemindPopupGrid.Children.Add(chooseRemindPopupButton);
            chooseRemindPopupClearGrid = new Grid();
            chooseRemindPopupClearGrid.MouseLeftButtonUp += chooseTimePopupClearGrid_MouseLeftButtonUp;
            chooseRemindPopupGrid.Children.Add(chooseRemindPopupClearGrid);
            chooseTimePopupGrid.Children.Add(chooseRemindPopupGrid);

            // repeat
            chooseRepeatPopupComboBox = new ComboBox();
            chooseRepeatPopupComboBox.SelectionChanged += chooseRepeatPopupComboBox_SelectionChanged;
            chooseTimePopupGrid.Children.Add(chooseRepeatPopupComboBox);

            customChooseRepeatPopup = new Popup();
            StackPanel customChooseRepeatPanel = new StackPanel();
            customChooseRepeatModePopupComboBox = new ComboBox();
            customChooseRepeatModePopupComboBox.SelectionChanged += customChooseRepeatModePopupComboBox_SelectionChanged;
            customChooseRepeatPanel.Children.Add(customChooseRepeatModePopupComboBox);
            customChooseRepeatUnitTimePopupTextBox = new TextBox();
            customChooseRepeatUnitTimePopupTextBox.LostFocus += customChooseRepeatUnitTimePopupTextBox_LostFocus;
            customChooseRepeatPanel.Children.Add(customChooseRepeatUnitTimePopupTextBox);
            customChooseRepeatUnitPopupComboBox = new ComboBox();
            customChooseRepeatUnitPopupComboBox.SelectionChanged += customChooseRepeatUnitPopupComboBox_SelectionChanged;
            customChooseRepeatPanel.Children.Add(customChooseRepeatUnitPopupComboBox);

            customChooseRepeatUnitPopupGrid = new Grid();
            customChooseRepeatUnitWeekPopupListView = new ListView();
            customChooseRepeatUnitPopupGrid.Children.Add(customChooseRepeatUnitWeekPopupListView);
            customChooseRepeatUnitMonthPopupGrid = new Grid();
            customChooseRepeatUnitMonthByDayPopupGridTextBlock = new TextBlock();
            customChooseRepeatUnitMonthByDayPopupGridTextBlock.MouseLeftButtonUp += customChooseRepeatUnitMonthByDayPopupGridTextBlock_MouseLeftButtonUp;
            customChooseRepeatUnitMonthPopupGrid.Children.Add(customChooseRepeatUnitMonthByDayPopupGridTextBlock);
            customChooseRepeatUnitMonthByWeekPopupGridTextBlock = new TextBlock();
            customChooseRepeatUnitMonthByWeekPopupGridTextBlock.MouseLeftButtonUp += customChooseRepeatUnitMonthByWeekPopupGridTextBlock_MouseLeftButtonUp;
            customChooseRepeatUnitMonthPopupGrid.Children.Add(customChooseRepeatUnitMonthByWeekPopupGridTextBlock);
            customChooseRepeatUnitMonthByDayPopupGridListView = new ListView();
            customChooseRepeatUnitMonthPopupGrid.Children.Add(customChooseRepeatUnitMonthByDayPopupGridListView);
            customChooseRepeatUnitMonthByWeekPopupGridGrid = new Grid();
            customChooseRepeatUnitMonthByWeekNumPopupGridComboBox = new ComboBox();
            customChooseRepeatUnitMonthByWeekPopupGridGrid.Children.Add(customChooseRepeatUnitMonthByWeekNumPopupGridComboBox);
            customChooseRepeatUnitMonthByWeekDayPopupGridComboBox = new ComboBox();
            customChooseRepeatUnitMonthByWeekPopupGridGrid.Children.Add(customChooseRepeatUnitMonthByWeekDayPopupGridComboBox);
            customChooseRepeatUnitMonthPopupGrid.Children.Add(customChooseRepeatUnitMonthByWeekPopupGridGrid);
            customChooseRepeatUnitPopupGrid.Children.Add(customChooseRepeatUnitMonthPopupGrid);
            customChooseRepeatPanel.Children.Add(customChooseRepeatUnitPopupGrid);

            customChooseRepeatEndModePopupComboBox = new ComboBox();
            customChooseRepeatEndModePopupComboBox.SelectionChanged += customChooseRepeatEndModePopupComboBox_SelectionChanged;
            customChooseRepeatPanel.Children.Add(customChooseRepeatEndModePopupComboBox);
            customChooseRepeatEndDatePopupGrid = new Grid();
            customChooseRepeatEndDatePopupDatePicker = new DatePicker();
            customChooseRepeatEndDatePopupGrid.Children.Add(customChooseRepeatEndDatePopupDatePicker);
            customChooseRepeatPanel.Children.Add(customChooseRepeatEndDatePopupGrid);
            customChooseRepeatEndDatePopupCancelButton = new Button();
            customChooseRepeatEndDatePopupCancelButton.Click += customChooseRepeatEndDatePopupCancelButton_Click;
            customChooseRepeatPanel.Children.Add(customChooseRepeatEndDatePopupCancelButton);
            customChooseRepeatEndDatePopupSaveButton = new Button();
            customChooseRepeatEndDatePopupSaveButton.Click += customChooseRepeatEndDatePopupSaveButton_Click;
            customChooseRepeatPanel.Children.Add(customChooseRepeatEndDatePopupSaveButton);
            customChooseRepeatPopup.Child = customChooseRepeatPanel;
            chooseTimePopupGrid.Children.Add(customChooseRepeatPopup);

            chooseRepeatPopupButton = new Button();
            chooseRepeatPopupButton.Click += chooseRepeatPopupButton_Click;
            chooseTimePopupGrid.Children.Add(chooseRepeatPopupButton);
            customChooseRepeatPopupTextBlock = new TextBlock();
            chooseTimePopupGrid.Children.Add(customChooseRepeatPopupTextBlock);

            chooseTimeCancelButton = new Button();
            chooseTimeCancelButton.Click += chooseTimeClearButton_Click;
            chooseTimePopupGrid.Children.Add(chooseTimeCancelButton);
            chooseTimeSaveButton = new Button();
            chooseTimeSaveButton.Click += chooseTimeSaveButton_Click;
            chooseTimePopupGrid.Children.Add(chooseTimeSaveButton);

            // priority
            chooseImportanceGrid = new Grid();
            chooseImportanceGrid.MouseLeftButtonUp += chooseImportanceGrid_MouseLeftButtonUp;
            chooseImportanceGrid.MouseEnter += add_Task_Icon_Grid_MouseEnter;
            chooseImportanceGrid.MouseLeave += add_Task_Icon_Grid_MouseLeave;
            chooseImportancePath = new System.Windows.Shapes.Path();
            chooseImportanceGrid.Children.Add(chooseImportancePath);
            addTaskButtonStackPanel.Children.Add(chooseImportanceGrid);

            chooseImportancePopup = new Popup();
            chooseImportancePopupGrid = new Grid();
            chooseImportancePopup.Child = chooseImportancePopupGrid;

            chooseOrderAssignComboBoxHighItem = new Grid();
            chooseOrderAssignComboBoxHighItem.MouseLeftButtonUp += chooseImportanceItemGrid_MouseLeftButtonUp;
            chooseOrderAssignComboBoxHighItem.MouseEnter += PopupMenuItem_MouseEnter;
            chooseOrderAssignComboBoxHighItem.MouseLeave += PopupMenuItem_MouseLeave;
            chooseImportancePopupGrid.Children.Add(chooseOrderAssignComboBoxHighItem);

            chooseOrderAssignComboBoxMediumItem = new Grid();
            chooseOrderAssignComboBoxMediumItem.MouseLeftButtonUp += chooseImportanceItemGrid_MouseLeftButtonUp;
            chooseOrderAssignComboBoxMediumItem.MouseEnter += PopupMenuItem_MouseEnter;
            chooseOrderAssignComboBoxMediumItem.MouseLeave += PopupMenuItem_MouseLeave;
            chooseImportancePopupGrid.Children.Add(chooseOrderAssignComboBoxMediumItem);

            chooseOrderAssignComboBoxLowItem = new Grid();
            chooseOrderAssignComboBoxLowItem.MouseLeftButtonUp += chooseImportanceItemGrid_MouseLeftButtonUp;
            chooseOrderAssignComboBoxLowItem.MouseEnter += PopupMenuItem_MouseEnter;
            chooseOrderAssignComboBoxLowItem.MouseLeave += PopupMenuItem_MouseLeave;
            chooseImportancePopupGrid.Children.Add(chooseOrderAssignComboBoxLowItem);

            chooseOrderAssignComboBoxNoneItem = new Grid();
            chooseOrderAssignComboBoxNoneItem.MouseLeftButtonUp += chooseImportanceItemGrid_MouseLeftButtonUp;
            chooseOrderAssignComboBoxNoneItem.MouseEnter += PopupMenuItem_MouseEnter;
            chooseOrderAssignComboBoxNoneItem.MouseLeave += PopupMenuItem_MouseLeave;
            chooseImportancePopupGrid.Children.Add(chooseOrderAssignComboBoxNoneItem);

            addTaskButtonStackPanel.Children.Add(chooseImportancePopup);

            // add
            addGrid = new Grid();
            addGrid.MouseLeftButtonUp += addGrid_MouseLeftButtonUp;
            addGrid.MouseEnter += add_Task_Icon_Grid_MouseEnter;
            addGrid.MouseLeave += add_Task_Icon_Grid_MouseLeave;
            TaskDetailMoveContextMenu = new ContextMenu();
            addGrid.ContextMenu = TaskDetailMoveContextMenu;
            addPath = new System.Windows.Shapes.Path();
            addGrid.Children.Add(addPath);
            addTaskButtonStackPanel.Children.Add(addGrid);

            // task list
            showTaskGrid = new Grid();
            centerListGrid.Children.Add(showTaskGrid);

            taskListView = new ListView();
            taskListView.SelectionChanged += taskListView_SelectionChanged;
            taskListView.MouseMove += taskListView_MouseMove;
            taskListView.PreviewMouseLeftButtonUp += taskListView_PreviewMouseLeftButtonUp;
            showTaskGrid.Children.Add(taskListView);

            taskListViewDropGrid = new Grid();
            taskListViewDropPopup = new Popup();
            taskListViewDropPopupGrid = new Grid();
            taskListViewDropPopup.Child = taskListViewDropPopupGrid;
            taskListViewDropGrid.Children.Add(taskListViewDropPopup);
            showTaskGrid.Children.Add(taskListViewDropGrid);

            TaskListDataTemplateRectangle = new System.Windows.Shapes.Rectangle();
            taskListViewDropPopupGrid.Children.Add(TaskListDataTemplateRectangle);

            itemTaskGrid = new Grid();
            Grid taskListItemModePathGrid = new Grid();
            taskListItemModePathGrid.MouseLeftButtonUp += TaskListItemModePathGrid_MouseLeftButtonUp;
            itemTaskGrid.Children.Add(taskListItemModePathGrid);
            TaskListItemTextBlock = new TextBlock();
            TaskListItemTextBlock.Loaded += TaskListItemTextBlock_Loaded;
            itemTaskGrid.Children.Add(TaskListItemTextBlock);
            contentPath = new System.Windows.Shapes.Path();
            itemTaskGrid.Children.Add(contentPath);
            attachmentPath = new System.Windows.Shapes.Path();
            itemTaskGrid.Children.Add(attachmentPath);
            repertPath = new System.Windows.Shapes.Path();
            itemTaskGrid.Children.Add(repertPath);
            reminderPath = new System.Windows.Shapes.Path();
            itemTaskGrid.Children.Add(reminderPath);
            taskListViewDropPopupGrid.Children.Add(itemTaskGrid);

            // empty list hint
            noTaskGrid = new StackPanel();
            noTaskImg = new Image();
            noTaskGrid.Children.Add(noTaskImg);
            noTaskGridTitleTextBox = new TextBlock();
            noTaskGrid.Children.Add(noTaskGridTitleTextBox);
            noTaskGridContentTextBox = new TextBlock();
            noTaskGrid.Children.Add(noTaskGridContentTextBox);
            centerListGrid.Children.Add(noTaskGrid);
        }
    }
}
