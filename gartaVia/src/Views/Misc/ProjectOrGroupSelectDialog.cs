/*
 * Shows a selection dialog that lists open projects and project groups as toggle buttons,
 * preselects entries from the passed-in ProjectSelectData and reports the result through events.
 * Construction stores the starting data, and the Initialized handler then loads projects and
 * groups and builds one ProjectDropButton per display model into ProjectItems. Clicks toggle
 * buttons, with group clicks spreading to their subprojects, and the AllProject button is
 * recomputed after each toggle so it is selected when no item is. Save turns the selected buttons
 * into a new ProjectSelectData, in which a selected group stands for its projects. In widget mode
 * the save/cancel panel is hidden and each project click raises SingleProjectSelect at once
 * instead of toggling.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using gartaVia.Dal;
using gartaVia.Models;

namespace gartaVia.Views.Misc
{
    public partial class ProjectOrGroupSelectDialog
    {
        /// <summary>
        /// The parameterless constructor keeps this freshly created instance, so LoadData always
        /// has data to read.
        /// </summary>
        private readonly ProjectSelectData _originalData = new ProjectSelectData();

        private readonly bool _showGroupAll;
        private readonly bool _widgetSelect;

        public ProjectOrGroupSelectDialog()
        {
            InitializeComponent();
        }

        public ProjectOrGroupSelectDialog(ProjectSelectData data, bool showGroupAll = false,
            bool widgetSelect = false)
        {
            // The data is not null-checked; a null here fails later in LoadData.
            _originalData = data;
            _showGroupAll = showGroupAll;
            _widgetSelect = widgetSelect;
            // Named elements only exist after InitializeComponent, so the widget setup must come
            // after it.
            InitializeComponent();
            if (_widgetSelect)
            {
                InitWidgetSelectSettings();
            }
        }

        /// <summary>
        /// Hides the operation panel and the all-projects entry, since widget mode works by single
        /// clicks rather than a saved selection.
        /// </summary>
        private void InitWidgetSelectSettings()
        {
            OperationPanel.Visibility = Visibility.Collapsed;
            AllProjectItem.Visibility = Visibility.Collapsed;
        }

        public event EventHandler Cancel;

        public event EventHandler<ProjectSelectData> Select;

        public event EventHandler<ProjectDisplayModel> SingleProjectSelect;

        /// <summary>
        /// This is an async void handler, so exceptions from LoadData are not returned to any
        /// caller.
        /// </summary>
        private async void OnInitialized(object sender, EventArgs e)
        {
            await LoadData();
        }

        private async Task LoadData()
        {
            // Empty starting data means "everything", so AllProject is marked before any items
            // exist.
            AllProject.Selected = _originalData.IsEmpty;
            var projects = await ProjectDao.GetProjectListDbWithoutClosedAsync();
            var groups = await ProjectGroupDao.GetProjectGroupListDbAsync();
            // Smart entries are added first so they sit above the normal projects in ProjectItems.
            if (_widgetSelect)
            {
                AddSmartProjects();
            }

            AddNormalProjects(projects, groups);
        }

        private void AddNormalProjects(IReadOnlyCollection<ProjectModel> projects,
            IReadOnlyCollection<ProjectGroupModel> groups)
        {
            var displayModels = ProjectDisplayModel.Build(projects, groups, true, _showGroupAll);
            foreach (var displayModel in displayModels)
            {
                var projectItem = ProjectViewHelper.Build(displayModel);
                switch (displayModel.Type)
                {
                    case ModelType.Project:
                    case ModelType.SubProject:
                        // A project starts selected if its own id or its group's id was saved,
                        // matching how GetSelectedData stores a whole group by its group id.
                        projectItem.Selected = _originalData.ProjectIds.Contains(displayModel.Id)
                                               || _originalData.GroupIds.Contains(displayModel.GroupId);

                        // Removing before adding leaves exactly one ProjectSelect handler on the
                        // button.
                        projectItem.MouseLeftButtonUp -= ProjectSelect;
                        projectItem.MouseLeftButtonUp += ProjectSelect;
                        break;
                    case ModelType.Group:
                        projectItem.Selected = _originalData.GroupIds.Contains(displayModel.Id);

                        projectItem.MouseLeftButtonUp -= GroupSelect;
                        projectItem.MouseLeftButtonUp += GroupSelect;
                        break;
                    case ModelType.GroupAll:
                        projectItem.Selected = _originalData.GroupIds.Contains(displayModel.Id);

                        projectItem.MouseLeftButtonUp -= GroupAllSelect;
                        projectItem.MouseLeftButtonUp += GroupAllSelect;
                        break;
                }

                ProjectItems.Children.Add(projectItem);
            }
        }

        private void AddSmartProjects()
        {
            var allItem = ProjectViewHelper.BuildAllProject();
            var todayItem = ProjectViewHelper.BuildTodayProject();
            var tomorrowItem = ProjectViewHelper.BuildTomorrowProject();
            var weekItem = ProjectViewHelper.BuildWeekProject();

            CheckSmartProjectSelected(allItem, "_special_id_all");
            CheckSmartProjectSelected(todayItem, "_special_id_today");
            CheckSmartProjectSelected(tomorrowItem, "_special_id_tomorrow");
            CheckSmartProjectSelected(weekItem, "_special_id_week");

            // These go through ProjectSelect, so in widget mode a click reports the button's Tag
            // through SingleProjectSelect.
            allItem.MouseLeftButtonUp += ProjectSelect;
            todayItem.MouseLeftButtonUp += ProjectSelect;
            tomorrowItem.MouseLeftButtonUp += ProjectSelect;
            weekItem.MouseLeftButtonUp += ProjectSelect;

            ProjectItems.Children.Add(allItem);
            ProjectItems.Children.Add(todayItem);
            ProjectItems.Children.Add(tomorrowItem);
            ProjectItems.Children.Add(weekItem);
        }

        private void CheckSmartProjectSelected(ProjectDropButton projectItem, string projectId)
        {
            if (_originalData.ProjectIds.Contains(projectId))
            {
                projectItem.Selected = true;
            }
        }

        /// <summary>
        /// Normal group rows do nothing in widget mode, while GroupAll rows are still handled.
        /// </summary>
        private void GroupSelect(object sender, MouseButtonEventArgs e)
        {
            if (_widgetSelect)
            {
                return;
            }

            ToggleProjectGroup(sender);
        }

        private void GroupAllSelect(object sender, MouseButtonEventArgs e)
        {
            ToggleProjectGroup(sender, true);
        }

        /// <summary>
        /// Flips the clicked group button, copies the new state to matching subprojects and to
        /// every Group or GroupAll row with the same id, then recomputes AllProject.
        /// </summary>
        private void ToggleProjectGroup(object sender, bool isGroupAll = false)
        {
            var target = (ProjectDropButton)sender;
            target.Selected = !target.Selected;
            var projectGroupId = ((ProjectDisplayModel)target.Tag).Id;
            var selected = target.Selected;
            foreach (var child in ProjectItems.Children)
            {
                var displayModel = (ProjectDisplayModel)((ProjectDropButton)child).Tag;
                if (displayModel.Type == ModelType.SubProject && displayModel.GroupId == projectGroupId)
                {
                    // Selecting always spreads to subprojects, but deselecting from a GroupAll row
                    // leaves them as they were: clearing GroupAll "g" keeps a checked subproject
                    // of "g" checked, while clearing the plain group "g" unchecks it.
                    if (selected || !isGroupAll)
                    {
                        ((ProjectDropButton)child).Selected = selected;
                    }
                }

                if ((displayModel.Type == ModelType.Group || displayModel.Type == ModelType.GroupAll) &&
                    displayModel.Id == projectGroupId)
                {
                    ((ProjectDropButton)child).Selected = selected;
                }
            }

            // Keeps AllProject in step after the cascade.
            HandleAllSelected();
        }

        private void ProjectSelect(object sender, MouseButtonEventArgs e)
        {
            ToggleProjectItem(sender);
        }

        private void ToggleProjectItem(object sender)
        {
            var target = (ProjectDropButton)sender;
            // In widget mode the button is not toggled; the click is only reported.
            if (_widgetSelect)
            {
                SingleProjectSelect?.Invoke(this, (ProjectDisplayModel)target.Tag);
                return;
            }

            target.Selected = !target.Selected;
            HandleAllSelected();

            // Only a newly selected project raises the event; deselecting raises nothing.
            if (target.Selected)
            {
                SingleProjectSelect?.Invoke(this, (ProjectDisplayModel)target.Tag);
            }
        }

        /// <summary>
        /// AllProject is selected exactly when no item in ProjectItems is; unchecking the last
        /// checked item selects it again.
        /// </summary>
        private void HandleAllSelected()
        {
            AllProject.Selected = !ProjectItems.Children.Cast<object>()
                .Any(child => ((ProjectDropButton)child).Selected);
        }

        private void OnCancelClick(object sender, RoutedEventArgs e)
        {
            Cancel?.Invoke(this, null);
        }

        private void OnSaveClick(object sender, RoutedEventArgs e)
        {
            Select?.Invoke(this, GetSelectedData());
        }

        private ProjectSelectData GetSelectedData()
        {
            var selectedData = new ProjectSelectData();
            // "All" is returned as empty data, the same form LoadData reads through IsEmpty.
            if (AllProject.Selected)
            {
                return selectedData;
            }

            // The typed foreach casts each child and throws if any child is not a
            // ProjectDropButton.
            foreach (ProjectDropButton item in ProjectItems.Children)
            {
                if (!item.Selected)
                {
                    continue;
                }

                var displayModel = (ProjectDisplayModel)item.Tag;
                switch (displayModel.Type)
                {
                    case ModelType.Project:
                    case ModelType.SubProject:
                        AddProjectId(selectedData, displayModel);
                        break;
                    case ModelType.Group:
                    case ModelType.GroupAll:
                        AddGroupId(selectedData, displayModel);
                        break;
                }
            }

            return selectedData;
        }

        /// <summary>
        /// Group and GroupAll rows can share an id, so the check prevents a duplicate group id.
        /// </summary>
        private static void AddGroupId(ProjectSelectData selectedData, ProjectDisplayModel model)
        {
            if (!selectedData.GroupIds.Contains(model.Id))
            {
                selectedData.GroupIds.Add(model.Id);
            }
        }

        private static void AddProjectId(ProjectSelectData selectedData, ProjectDisplayModel model)
        {
            // A project is skipped when its group id is already stored; this only sees group rows
            // that came earlier in ProjectItems than the project.
            if (!selectedData.GroupIds.Contains(model.GroupId))
            {
                selectedData.ProjectIds.Add(model.Id);
            }
        }

        /// <summary>
        /// AllProject cannot be turned off by clicking it; it is cleared only by selecting an item.
        /// </summary>
        private void OnAllClick(object sender, MouseButtonEventArgs e)
        {
            if (AllProject.Selected)
            {
                return;
            }

            AllProject.Selected = true;
            ClearSelected();
        }

        /// <summary>
        /// Unchecks every item so the selection agrees with AllProject being set.
        /// </summary>
        private void ClearSelected()
        {
            foreach (ProjectDropButton item in ProjectItems.Children)
            {
                item.Selected = false;
            }
        }

    }
}
