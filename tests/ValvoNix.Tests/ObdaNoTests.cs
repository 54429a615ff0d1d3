using System;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ObdaNo;
using Xunit;

namespace ValvoNix.Tests;

/// <summary>The date converters as the models use them: UtcDateTimeConverter on ReminderDelayModel and
/// TimerModel, UtcDateTimeWithMillConverter on FocusOptionModel.time.</summary>
public class ObdaNoTests
{
    static readonly DateTime When = new DateTime(2024, 3, 5, 10, 20, 30, 123);

    static string Offset(DateTime d)
    {
        var o = TimeZoneInfo.Local.GetUtcOffset(d);
        return (o < TimeSpan.Zero ? "-" : "+") + o.ToString("hhmm");
    }

    /// <summary>The written text of one property, not parsed back into a date.</summary>
    static string Field(object model, string name) => (string)JObject.Load(new JsonTextReader(
        new StringReader(JsonConvert.SerializeObject(model))) { DateParseHandling = DateParseHandling.None })[name];
    static ReminderDelayModel ReadDelay(string value) => JsonConvert.DeserializeObject<ReminderDelayModel>("{\"remindTime\":" + value + "}");
    static DateTime ReadFocus(string value) => JsonConvert.DeserializeObject<FocusOptionModel>("{\"time\":" + value + "}").time;

    [Fact]
    public void UtcConverter_WritesSecondsWithOffset_AndReadsBackTheInstant()
    {
        var json = Field(new ReminderDelayModel { RemindTime = When }, "remindTime");
        Assert.Equal("2024-03-05T10:20:30" + Offset(When), json);
        Assert.Equal(When.AddMilliseconds(-123), ReadDelay("\"" + json + "\"").RemindTime);
        var fromElsewhere = ReadDelay("\"2024-03-05T10:20:30+0800\"").RemindTime;
        Assert.Equal(new DateTimeOffset(2024, 3, 5, 10, 20, 30, TimeSpan.FromHours(8)).LocalDateTime, fromElsewhere);
    }

    [Fact]
    public void MillConverter_WritesMillisecondsWithOffset_AndReadsBackTheInstant()
    {
        var json = Field(new FocusOptionModel { time = When }, "time");
        Assert.Equal("2024-03-05T10:20:30.123" + Offset(When), json);
        Assert.Equal(When, ReadFocus("\"" + json + "\""));
    }

    [Fact]
    public void BothConverters_WriteUnsetDateWithoutOffset()
    {
        Assert.Equal("0001-01-01T00:00:00", Field(new TimerModel(), "createdTime"));
        Assert.Equal("0001-01-01T00:00:00", Field(new FocusOptionModel(), "time"));
    }

    [Fact]
    public void NullDate_ReadsAsNullForNullable_RejectedForNonNullable()
    {
        Assert.Null(ReadDelay("null").RemindTime);
        Assert.Throws<JsonSerializationException>(() => JsonConvert.DeserializeObject<TimerModel>("{\"createdTime\":null}"));
    }

    [Fact]
    public void BadDateText_UtcConverterGivesNoDate_MillConverterThrows()
    {
        Assert.Null(ReadDelay("\"not a date\"").RemindTime);
        Assert.Equal(default, JsonConvert.DeserializeObject<TimerModel>("{\"createdTime\":\"not a date\"}").CreatedTime);
        Assert.Throws<FormatException>(() => ReadFocus("\"not a date\""));
        // Only a text that fails to parse is forgiven; a token of the wrong kind is an error for both.
        Assert.Throws<JsonSerializationException>(() => ReadDelay("5"));
        Assert.Throws<JsonSerializationException>(() => ReadFocus("5"));
    }
}
