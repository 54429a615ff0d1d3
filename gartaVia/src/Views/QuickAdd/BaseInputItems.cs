using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace gartaVia.Views.QuickAdd
{
    /// <summary>Quick input choices of one kind, read by InitData; choosing one raises ItemSelected.</summary>
    public abstract class BaseInputItems<T> : QuickInputItems
    {
        private readonly ListBox _list = new ListBox { MaxHeight = 240, MinWidth = 160 };
        private ObservableCollection<InputItemViewModel<T>> _items = new ObservableCollection<InputItemViewModel<T>>();
        private string _filter = string.Empty;

        public event EventHandler<InputItemViewModel<T>> ItemSelected;

        protected BaseInputItems()
        {
            _list.DisplayMemberPath = nameof(InputItemViewModel<T>.Title);
            _list.MouseLeftButtonUp += OnItemClick;
            Content = _list;
        }

        protected abstract ObservableCollection<InputItemViewModel<T>> InitData();

        /// <summary>True for the list of tags, whose choices are written after "#".</summary>
        public virtual bool IsTag()
        {
            return false;
        }

        /// <summary>Reads the choices; with markFirst, the first one is marked.</summary>
        protected void LoadData(bool markFirst)
        {
            _items = InitData() ?? new ObservableCollection<InputItemViewModel<T>>();
            _list.ItemsSource = _items;
            if (markFirst)
            {
                Mark(_items.FirstOrDefault());
            }
        }

        private ListCollectionView View => (ListCollectionView)CollectionViewSource.GetDefaultView(_items);

        private InputItemViewModel<T> Marked => _items.FirstOrDefault(item => item.Selected);

        private void Mark(InputItemViewModel<T> item)
        {
            foreach (var other in _items)
            {
                other.Selected = ReferenceEquals(other, item);
            }
            _list.SelectedItem = item;
            if (item != null)
            {
                _list.ScrollIntoView(item);
            }
        }

        public override void Move(bool up)
        {
            var shown = View.Cast<InputItemViewModel<T>>().ToList();
            if (shown.Count == 0)
            {
                return;
            }
            var index = shown.IndexOf(Marked);
            index = index < 0 ? 0 : (index + (up ? shown.Count - 1 : 1)) % shown.Count;
            Mark(shown[index]);
        }

        public override bool TrySelectItem(bool exactMatch = false)
        {
            var item = Marked;
            if (item == null || exactMatch && !string.Equals(item.Title, _filter, StringComparison.CurrentCultureIgnoreCase))
            {
                return false;
            }
            ItemSelected?.Invoke(this, item);
            return true;
        }

        public override bool Filter(string text)
        {
            _filter = (text ?? string.Empty).Trim();
            View.Filter = o => ((InputItemViewModel<T>)o).Title?.IndexOf(_filter, StringComparison.CurrentCultureIgnoreCase) >= 0;
            var shown = View.Cast<InputItemViewModel<T>>().ToList();
            if (!shown.Contains(Marked))
            {
                Mark(shown.FirstOrDefault());
            }
            return shown.Count > 0;
        }

        private void OnItemClick(object sender, MouseButtonEventArgs e)
        {
            if (_list.SelectedItem is InputItemViewModel<T> item)
            {
                Mark(item);
                ItemSelected?.Invoke(this, item);
            }
        }
    }
}
