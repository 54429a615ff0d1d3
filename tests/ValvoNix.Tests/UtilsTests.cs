using System;
using gartaVia.Models;
using gartaVia.Util;
using Xunit;

namespace ValvoNix.Tests
{
    /// <summary>
    /// The WPF-free rules of Utils: repeats, reminder triggers and a moved task's due date.
    /// </summary>
    public class UtilsTests
    {
        private static readonly DateTime Monday = new DateTime(2024, 1, 1, 9, 30, 0);

        [Theory]
        [InlineData("RRULE:FREQ=DAILY;INTERVAL=2", "2024-01-03 09:30")]
        [InlineData("FREQ=WEEKLY;INTERVAL=1;BYDAY=WE,FR", "2024-01-03 09:30")]
        [InlineData("FREQ=WEEKLY;INTERVAL=2", "2024-01-15 09:30")]
        [InlineData("FREQ=MONTHLY;BYDAY=-1FR", "2024-01-26 09:30")]
        [InlineData("FREQ=MONTHLY;BYMONTHDAY=-1", "2024-01-31 09:30")]
        [InlineData("FREQ=YEARLY", "2025-01-01 09:30")]
        public void RRule2NextDateTime_GivesTheFirstDateAfterTheStart(string rule, string expected)
        {
            Assert.Equal(DateTime.Parse(expected), Utils.RRule2NextDateTime(rule, Monday));
        }

        [Theory]
        [InlineData("FREQ=DAILY;COUNT=1")]
        [InlineData("FREQ=DAILY;UNTIL=20240101")]
        [InlineData("FREQ=NONE")]
        [InlineData("FREQ=HOURLY")]
        public void RRule2NextDateTime_NoNextDate_GivesMinValue(string rule)
        {
            Assert.Equal(DateTime.MinValue, Utils.RRule2NextDateTime(rule, Monday));
            Assert.Equal(DateTime.MinValue, Utils.RRule2NextDateTime("FREQ=DAILY", null));
        }

        [Fact]
        public void Trigger_WrittenThenRead_IsTheTimeBeforeTheTask()
        {
            Assert.Equal(TimeSpan.FromMinutes(15), Utils.TRIGGER2TimeSpan(Utils.GetTriggerValue(15, "M")));
            Assert.Equal(TimeSpan.FromDays(14), Utils.TRIGGER2TimeSpan(Utils.GetTriggerValue(2, "W")));
            Assert.Equal(TimeSpan.FromHours(-9), Utils.TRIGGER2TimeSpan("TRIGGER:P0DT9H0M0S"));
            Assert.Equal(TimeSpan.Zero, Utils.TRIGGER2TimeSpan("not a trigger"));
        }

        [Fact]
        public void UpdateDueDate_KeepsTheTasksLengthWhenOnlyTheStartMoved()
        {
            var original = new TaskModel { startDate = Monday, dueDate = Monday.AddHours(2) };
            var moved = new TaskModel { startDate = Monday, dueDate = Monday.AddHours(2) };
            Assert.Equal(Monday.AddDays(1).AddHours(2), Utils.UpdateDueDate(original, moved, Monday.AddDays(1)));
            Assert.Null(Utils.UpdateDueDate(original, new TaskModel(), Monday.AddDays(1)));
        }
    }
}
