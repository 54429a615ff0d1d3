/*
 * Builds the theme picker's data: twenty-seven theme view models in four groups (solid colors,
 * seasons, cities, photos). Each gets a display name, a color looked up from theme resources and a
 * selected flag that matches the saved theme id. All items are first merged into one list for
 * shared setup and as a common Parent. Then each group is bound to its own items control.
 */
namespace gartaVia.Views.Theme
{
  using System.Collections.Generic;
  using System.Windows.Controls;
  using gartaVia.Resource;
  using gartaVia.Util;

  public partial class ThemeConfigControl : UserControl
  {
    public ThemeConfigControl()
    {
      InitializeComponent();
      // InitData must follow InitializeComponent, because it assigns ItemsSource on the named
      // controls that the XAML load creates.
      this.InitData();
    }

    private void InitData()
    {
      // Flat list of every theme across the groups, used by the shared setup loop and given to
      // each item as its Parent.
      List<ThemeBaseModel> items = new List<ThemeBaseModel>();

      // Solid color themes in display order. Only White and Dark carry an extra flag (IsWhite,
      // IsDark); the rest rely on their Key alone.
      List<ColorThemeViewModel> pureColorItems = new List<ColorThemeViewModel>()
                                                 {
                                                     new ColorThemeViewModel
                                                     {
                                                         Key = "White", IsWhite = true
                                                     },
                                                     new ColorThemeViewModel
                                                     {
                                                         Key = "Blue"
                                                     },
                                                     new ColorThemeViewModel
                                                     {
                                                         Key = "Pink"
                                                     },
                                                     new ColorThemeViewModel
                                                     {
                                                         Key = "Black"
                                                     },
                                                     new ColorThemeViewModel
                                                     {
                                                         Key = "Green"
                                                     },
                                                     new ColorThemeViewModel
                                                     {
                                                         Key = "Gray"
                                                     },
                                                     new ColorThemeViewModel
                                                     {
                                                         Key = "Yellow"
                                                     },
                                                     new ColorThemeViewModel
                                                     {
                                                         Key = "Dark", IsDark = true
                                                     },
                                                 };

      // Season themes. Key is the only property set here; the loop below fills in the rest.
      List<ProThemeViewModel> seasonTheme = new List<ProThemeViewModel>()
                                            {
                                                new ProThemeViewModel
                                                {
                                                    Key = "Spring",
                                                },
                                                new ProThemeViewModel
                                                {
                                                    Key = "Summer",
                                                },
                                                new ProThemeViewModel
                                                {
                                                    Key = "Autumn",
                                                },
                                                new ProThemeViewModel
                                                {
                                                    Key = "Winter",
                                                }
                                            };

      // City themes: eight from the initializer plus two appended below, ten in all, kept in that
      // order.
      List<ProThemeViewModel> cityTheme = new List<ProThemeViewModel>()
                                            {
                                                new ProThemeViewModel
                                                {
                                                    Key = "London", 
                                                },
                                                new ProThemeViewModel
                                                {
                                                    Key = "Moscow", 
                                                },
                                                new ProThemeViewModel
                                                {
                                                    Key = "Sanfrancisco", 
                                                },
                                                new ProThemeViewModel
                                                {
                                                    Key = "Seoul", 
                                                },
                                                new ProThemeViewModel
                                                {
                                                    Key = "Shanghai", 
                                                },
                                                new ProThemeViewModel
                                                {
                                                    Key = "Sydney", 
                                                },
                                                new ProThemeViewModel
                                                {
                                                    Key = "Tokyo", 
                                                },
                                                new ProThemeViewModel
                                                {
                                                    Key = "NewYork", 
                                                },
                                            };
      // Appended after the initializer, so these two come last among the cities.
      cityTheme.Add(new ProThemeViewModel { Key = "LosAngeles", });
      cityTheme.Add(new ProThemeViewModel { Key = "Cairo", });

      // Photo themes, five entries. Like every other group, their Key drives both the name and the
      // color lookup.
      List<ProThemeViewModel> photoTheme = new List<ProThemeViewModel>()
                                           {
                                               new ProThemeViewModel
                                               {
                                                   Key = "Structure",
                                               },
                                               new ProThemeViewModel
                                               {
                                                   Key = "Blacksea",
                                               },
                                               new ProThemeViewModel
                                               {
                                                   Key = "Desert",
                                               },
                                               new ProThemeViewModel
                                               {
                                                   Key = "Leaves",
                                               },
                                               new ProThemeViewModel
                                               {
                                                   Key = "Birds",
                                               }
                                           };

      // The merged list runs colors, seasons, cities, photos: 8 + 4 + 10 + 5 = 27 items. The group
      // lists hold the same objects, so setup done through items also shows up in the bound
      // groups.
      items.AddRange(pureColorItems);
      items.AddRange(seasonTheme);
      items.AddRange(cityTheme);
      items.AddRange(photoTheme);

      items.ForEach(item =>
      {
        // Every item gets the same flat list as Parent, so an item can reach themes in all four
        // groups, not only its own.
        item.Parent = items;
        // All keys are distinct, so at most one item starts selected. If the saved ThemeId matches
        // no key, none does.
        item.Selected = item.Key == LocalSettings.Settings.ThemeId;
        // The color resource name is the Key with a "Theme" prefix, e.g. Key "Blue" looks up
        // "ThemeBlue".
        item.Color = ThemeUtil.GetColor("Theme" + item.Key);
        // The display name is looked up by the bare Key, e.g. "Spring", not the prefixed form.
        item.Name = Utils.GetString(item.Key);
      });

      // Each group is bound to its own control. The merged list itself is never bound; it only
      // serves the setup above and as Parent.
      this.PureColorItems.ItemsSource = pureColorItems;
      this.SeasonItems.ItemsSource = seasonTheme;
      this.CityItems.ItemsSource = cityTheme;
      this.PhotoItems.ItemsSource = photoTheme;
    }
  }
}
