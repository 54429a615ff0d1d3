using System;

namespace gartaVia.Views.Time
{
    /// <summary>The date a picker opens on and the span it shows marked.</summary>
    public class DurationModel
    {
        public DateTime? SelectedDate { get; set; }
        public DateTime? SelectionStart { get; set; }
        public DateTime? SelectionEnd { get; set; }
    }
}
