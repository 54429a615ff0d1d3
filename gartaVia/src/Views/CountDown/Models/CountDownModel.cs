/*
 * Carries one countdown entry's display data: name, dates, icon, background, color strings, style
 * and an integer Type. OriginalModel holds a CountdownModel reference. Every member is a plain
 * settable property with no checks.
 */
using System;
using gartaVia.Models;

namespace gartaVia.Views.CountDown.Models
{
    public class CountDownModel
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public DateTime Date { get; set; }

        public DateTime ValidDate { get; set; }

        public string IconBackground { get; set; }

        public string CountColor { get; set; }

        public string IconName { get; set; }

        public string BackgroundImage { get; set; }

        public int Type { get; set; }

        public string[] StyleColors { get; set; }

        public CountdownModel OriginalModel { get; set; }

        public string Style { get; set; }

        public string TextColor { get; set; }
    }
}
