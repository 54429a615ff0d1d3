/*
 * Builds six task-list sections, each with a localized name, a rank that runs from 5 (Outdated)
 * down to 0 (Nodate), and, for all but Nodate, a start date taken from the local clock when the
 * object is constructed.
 */
using System;
using System.Text;

namespace gartaVia.Util.Provider
{
    public class DuedateSection
    {
        public Section Outdated;
        public Section Today;
        public Section Tomorrow;
        public Section Week; //Rest week start after tomorrow
        public Section Later;
        public Section Nodate;

        public DuedateSection()
        {
            // Boundaries are computed once here, so an instance kept past midnight keeps the old
            // dates; for example, built on a Monday, Week starts on Wednesday and Later on the
            // next Tuesday.
            Outdated = new Section(Utils.GetString("Public_Outdated"), 5, DateTime.Now.AddDays(-1).Date, "", "");
            Today = new Section(Utils.GetString("Public_Today_b"), 4, DateTime.Now.Date, "", "");
            Tomorrow = new Section(Utils.GetString("Public_Tomorrow_b"), 3, DateTime.Now.AddDays(1).Date, "", "");
            Week = new Section(Utils.GetString("Public_7Day_b"), 2, DateTime.Now.AddDays(2).Date, "", "");
            Later = new Section(Utils.GetString("Public_Later_b"), 1, DateTime.Now.AddDays(8).Date, "", "");
            Nodate = new Section(Utils.GetString("Public_NoDate_b"), 0);
        }
    }
}
