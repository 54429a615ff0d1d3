using System.Collections.Generic;
using KotlinModels;
using Xunit;

namespace ValvoNix.Tests;

public class KotlinModelsTests
{
    [Fact]
    public void RecurrenceUndoEntity_CopiesEveryField_AndOwnsItsExDateList()
    {
        var undo = new TaskDeleteUndoUpdateEntity
        {
            id = 7, sid = "s", taskStatus = 2, startDate = new TTCalendar(), dueDate = new TTCalendar(),
            snoozeRemindTime = new TTCalendar(), repeatFirstDate = new TTCalendar(), repeatFlag = "RRULE:FREQ=DAILY",
            exDate = new List<string> { "20240305" }
        };
        var copy = new TaskDeleteRecurrenceUndoEntity(undo);

        // Every field of the source must exist on the copy and hold the same value (the calendars by reference).
        foreach (var field in typeof(TaskDeleteUndoUpdateEntity).GetFields())
        {
            var target = typeof(TaskDeleteRecurrenceUndoEntity).GetField(field.Name);
            Assert.NotNull(target);
            if (field.Name != nameof(undo.exDate))
                Assert.Equal(field.GetValue(undo), target.GetValue(copy));
        }
        Assert.Equal(undo.exDate, copy.exDate);
        Assert.NotSame(undo.exDate, copy.exDate);
        undo.exDate.Add("20240306");
        Assert.Equal(new[] { "20240305" }, copy.exDate);
    }
}
