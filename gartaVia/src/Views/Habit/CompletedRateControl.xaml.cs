/*
 * Fills a habit's completion-rate view for one date range. It gets the planned days from
 * HabitStatisticsUtils, keeps only check-ins inside the planned span, counts those that met their
 * goal, and turns the count into a percentage bound to the view. Each Load call replaces the
 * DataContext.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using gartaVia.Models;
using gartaVia.Util;

namespace gartaVia.Views.Habit
{
    public partial class CompletedRateControl
    {
        public CompletedRateControl()
        {
            InitializeComponent();
        }

        public void Load(HabitModel habit, DateTime startDate, DateTime endDate, List<HabitCheckInModel> checkIns)
        {
            var planInfo = HabitStatisticsUtils.GetPlanDaysInMonth(habit.RepeatRule, startDate, endDate);
            // Dates become yyyyMMdd integers (e.g. 20240315), so numeric order matches date order.
            // Every CheckinStamp must parse as an int, or int.Parse throws.
            var startStamp = int.Parse(planInfo.StartDate.Date.ToString("yyyyMMdd"));
            var endStamp = int.Parse(planInfo.EndDate.Date.ToString("yyyyMMdd"));
            checkIns = checkIns
                .Where(checkIn => int.Parse(checkIn.CheckinStamp) >= startStamp &&
                                  int.Parse(checkIn.CheckinStamp) <= endStamp)
                .OrderBy(checkIn => int.Parse(checkIn.CheckinStamp)).ToList();

            // Only check-ins whose Value reached Goal count as completed.
            var totalCheckInCount = checkIns.Count(item =>
                item.Value >= item.Goal && int.Parse(item.CheckinStamp) >= startStamp &&
                int.Parse(item.CheckinStamp) <= endStamp);
            // A plan of zero days gives 0 rather than dividing by zero. For example, 7 completed
            // out of 20 planned gives 35.
            var realCount = (int)Math.Round(planInfo.Count <= 0
                ? 0
                : (float) totalCheckInCount / planInfo.Count * 1f * 100);
            // The real ratio can pass 100 when completed check-ins outnumber planned days, so the
            // displayed ratio is capped at 100.
            var displayCount = Math.Min(100, realCount);
            var viewModel = new MonthCompletedRatioViewModel
            {
                StartDate = startDate,
                IsBoolHabit = habit.Type.ToLower() == "boolean",
                PlanCount = planInfo.Count,
                BestStreak = HabitStatisticsUtils.GetBestStreakDays(habit.RepeatRule, checkIns),
                TotalCheckInCount = totalCheckInCount,
                RealRatio = realCount,
                DisplayRatio = displayCount,
                Month = startDate.ToString("MMM"),
                Color = habit.Color
            };

            // MonthText is hidden whenever Utils.IsCn returns false.
            if (!Utils.IsCn())
            {
                MonthText.Visibility = System.Windows.Visibility.Collapsed;
            }

            DataContext = viewModel;
        }
    }
}
