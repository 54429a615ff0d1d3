using System;
using gartaVia.ViewModels;

namespace gartaVia.Component
{
    /// <summary>One time in the drop-down list of times: the picked one, or the one just after the current time.</summary>
    public class TimeViewModel : BaseViewModel
    {
        private bool _selected;
        private bool _suggested;

        public string DisplayText { get; set; }

        public DateTime Value { get; set; }

        public bool Selected
        {
            get => _selected;
            set { _selected = value; OnPropertyChanged(); }
        }

        public bool Suggested
        {
            get => _suggested;
            set { _suggested = value; OnPropertyChanged(); }
        }
    }
}
