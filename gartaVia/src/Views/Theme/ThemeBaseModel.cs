using System.Collections.Generic;
using System.Windows.Input;
using System.Windows.Media;
using gartaVia.Properties;
using gartaVia.Resource;
using gartaVia.ViewModels;

namespace gartaVia.Views.Theme
{
    /// <summary>
    /// A theme in ThemeConfigControl; choosing it (Select) keeps its Key as LocalSettings.ThemeId.
    /// </summary>
    public class ThemeBaseModel : BaseViewModel
    {
        private bool _selected;

        public string Key { get; set; }

        public string Name { get; set; }

        public Brush Color { get; set; }

        /// <summary>
        /// All the themes shown with this one; choosing one unselects the others.
        /// </summary>
        public List<ThemeBaseModel> Parent { get; set; }

        public bool Selected
        {
            get => _selected;
            set
            {
                _selected = value;
                OnPropertyChanged();
            }
        }

        public ICommand Select => new RelayCommand(p => TrySelect());

        protected virtual bool CanUse()
        {
            return true;
        }

        private void TrySelect()
        {
            if (!CanUse())
            {
                return;
            }
            Parent?.ForEach(item => item.Selected = false);
            Selected = true;
            LocalSettings.Settings.ThemeId = Key;
            LocalSettings.Settings.Save();
            Util.ThemeUtil.ApplyTheme(Key);
        }
    }

    public class ColorThemeViewModel : ThemeBaseModel
    {
        public bool IsWhite { get; set; }

        public bool IsDark { get; set; }
    }

    /// <summary>
    /// A picture theme, for paid accounts only: a free one is offered the upgrade instead.
    /// </summary>
    public class ProThemeViewModel : ThemeBaseModel
    {
        protected override bool CanUse()
        {
            if (Settings.Default.isPro)
            {
                return true;
            }
            new UpgradeProDialog((string)System.Windows.Application.Current.FindResource("Upgrade"),
                (string)System.Windows.Application.Current.FindResource("ProThemeContent")).ShowDialog();
            return false;
        }
    }
}
