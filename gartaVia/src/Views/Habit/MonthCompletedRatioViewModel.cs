/*
 * Carries one month's habit statistics for a view as plain properties: counts, best streak, two
 * ratios, a colour and a bool-habit flag. None of the setters raises change notification.
 */
using System;
using gartaVia.ViewModels;

namespace gartaVia.Views.Habit
{
    public class MonthCompletedRatioViewModel : BaseViewModel
    {
        public DateTime StartDate { get; set; }

        public string Month { get; set; }

        public int PlanCount { get; set; }

        public int BestStreak { get; set; }

        public int TotalCheckInCount { get; set; }

        public int DisplayRatio { get; set; }

        public int RealRatio { get; set; } //真实完成率

        public bool IsBoolHabit { get; set; }

        public string Color { get; set; }
    }
}
