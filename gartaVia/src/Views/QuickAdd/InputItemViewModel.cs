using gartaVia.ViewModels;

namespace gartaVia.Views.QuickAdd
{
    /// <summary>One choice in a quick input list: the text shown, the text it puts in the title, and what it stands for.</summary>
    public class InputItemViewModel<T> : BaseViewModel
    {
        private bool _selected;

        public InputItemViewModel(string title, string value, T entity)
        {
            Title = title;
            Value = value;
            Entity = entity;
        }

        public string Title { get; }

        public string Value { get; }

        public T Entity { get; }

        /// <summary>The item that Enter would choose.</summary>
        public bool Selected
        {
            get => _selected;
            set { _selected = value; OnPropertyChanged(); }
        }
    }
}
