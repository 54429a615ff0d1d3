using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using gartaVia.Dal;
using gartaVia.Models;
using gartaVia.Util;

namespace gartaVia.Views.Filter
{
    /// <summary>
    /// Adds or edits a filter: its name, and the lists, folders and tags whose open tasks it shows.
    /// </summary>
    public partial class FilterEditDialog : Window
    {
        private readonly FilterModel _filter;
        private readonly List<FilterChoice> _projectChoices;
        private readonly List<FilterChoice> _tagChoices;

        public event EventHandler<FilterViewModel> OnSave;

        public FilterEditDialog(IEnumerable<ProjectModel> projects, IEnumerable<ProjectGroupModel> groups)
            : this(null, projects, groups)
        {
        }

        public FilterEditDialog(FilterModel filter, IEnumerable<ProjectModel> projects, IEnumerable<ProjectGroupModel> groups)
        {
            InitializeComponent();
            _filter = filter;
            var rule = FilterRule.Parse(filter?.rule);
            _projectChoices = groups.OrderBy(g => g.sortOrder)
                .Select(g => new FilterChoice(g.id, g.name, true, rule.groupIds.Contains(g.id)))
                .Concat(projects.OrderBy(p => p.sortOrder)
                    .Select(p => new FilterChoice(p.id, p.Isinbox ? Utils.GetString("Inbox") : p.name, false, rule.projectIds.Contains(p.id))))
                .ToList();
            _tagChoices = (App.TagList ?? new List<string>())
                .Select(t => new FilterChoice(t.Substring(1), t, false, rule.tags.Contains(t.Substring(1))))
                .ToList();
            ProjectChoices.ItemsSource = _projectChoices;
            TagChoices.ItemsSource = _tagChoices;
            NameTextBox.Text = filter?.name ?? string.Empty;
            if (filter != null)
            {
                Title = Utils.GetString("Left_Menu_Project_Edit");
            }
        }

        private async void OnSaveClick(object sender, RoutedEventArgs e)
        {
            var name = NameTextBox.Text.Trim();
            if (string.IsNullOrEmpty(name))
            {
                ErrorTextBlock.Text = Utils.GetString("Add_Or_Edit_Project_Name_Can't_Null");
                ErrorTextBlock.Visibility = Visibility.Visible;
                return;
            }
            var rule = new FilterRule
            {
                projectIds = _projectChoices.Where(c => c.Selected && !c.IsGroup).Select(c => c.Id).ToList(),
                groupIds = _projectChoices.Where(c => c.Selected && c.IsGroup).Select(c => c.Id).ToList(),
                tags = _tagChoices.Where(c => c.Selected).Select(c => c.Id).ToList()
            };
            var filter = _filter ?? new FilterModel
            {
                id = Utils.GetGuid(),
                sortOrder = ((await FilterDao.GetAllFilters()).Select(f => f.sortOrder).DefaultIfEmpty(0).Min()) - 5000L
            };
            filter.name = name;
            filter.rule = rule.ToJson();
            if (_filter == null)
            {
                await FilterDao.UpdateOrInsertModelListDbAsync(filter);
            }
            else
            {
                // A filter not yet on the server stays new (0); any other is marked changed.
                if (filter.syncStatus != 0)
                {
                    filter.syncStatus = 1;
                }
                await FilterDao.UpdateFilter(filter);
            }
            OnSave?.Invoke(this, new FilterViewModel(filter));
            Close();
        }

        public class FilterChoice
        {
            public FilterChoice(string id, string title, bool isGroup, bool selected)
            {
                Id = id;
                Title = title;
                IsGroup = isGroup;
                Selected = selected;
            }

            public string Id { get; }
            public string Title { get; }
            public bool IsGroup { get; }
            public bool Selected { get; set; }
        }
    }
}
