using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using GaldeTo;
using GaldeTo.Lang;
using Newtonsoft.Json.Linq;
using Xunit;

// The program's code under test logs through LogUtils' one static stream (a failing address, a refused
// call), which the log tests read back line for line, and several classes set the one App.Connection:
// the test classes run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ValvoNix.Tests;

public sealed class LogDirs : IDisposable
{
    // Relative (below the test's folder), so its names sort after any log that other tests wrote before,
    // under an absolute DataDir or none: LogUtils rolls only to a later name.
    readonly string _root = "vn-log-" + Guid.NewGuid().ToString("N");
    int _n;
    static string Dir(string path) => path + Path.DirectorySeparatorChar;
    /// <summary>Each call sorts after the last one, so LogUtils rolls to it.</summary>
    public string Next() => Dir(Path.Combine(_root, "b" + Interlocked.Increment(ref _n).ToString("D4")));
    /// <summary>Sorts before every <see cref="Next"/>.</summary>
    public string Earlier => Dir(Path.Combine(_root, "a"));
    public void Dispose() { try { Directory.Delete(_root, true); } catch (IOException) { } }
}

/// <summary>LogUtils keeps one static stream, so every log test lives in this class and runs in turn.</summary>
[Collection("AppPaths")]
public class GaldeToLogTests : IClassFixture<LogDirs>
{
    static readonly string NL = Environment.NewLine;
    readonly LogDirs _dirs;
    public GaldeToLogTests(LogDirs dirs) => _dirs = dirs;

    static string UseDir(string dir) { AppPaths.Init(dir, dir); return dir; }
    static string LogFile(string dir) => dir + DateTime.Now.ToString("yyyy'-'MM'-'dd") + "_log.txt";

    static string Read(string path)
    {
        using var fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete);
        return new StreamReader(fs).ReadToEnd();
    }

    [Fact]
    public async Task WriteLine_AppendsLinesToDatedFileInDataDir()
    {
        var dir = UseDir(_dirs.Next());
        await LogUtils.WriteLineAsync("first", true);
        await LogUtils.WriteLineAsync("second", true);
        Assert.Equal("first" + NL + "second" + NL, Read(LogFile(dir)));
    }

    [Fact]
    public async Task WriteLine_RollsOnlyToALaterFileName()
    {
        var d1 = UseDir(_dirs.Next());
        await LogUtils.WriteLineAsync("one", true);
        var d2 = UseDir(_dirs.Next());
        await LogUtils.WriteLineAsync("two", true);
        UseDir(_dirs.Earlier);
        await LogUtils.WriteLineAsync("three", true);
        Assert.Equal("one" + NL, Read(LogFile(d1)));
        Assert.Equal("two" + NL + "three" + NL, Read(LogFile(d2)));
        Assert.False(Directory.Exists(_dirs.Earlier));
    }

    [Fact]
    public async Task UtilLog_WritesInfoWarnErrorAndAdminForAdmins_DropsDebugTrace()
    {
        var file = LogFile(UseDir(_dirs.Next()));
        GlobalSettings.IsAdmin = false;
        UtilLog.Info("m-info"); UtilLog.Warn("m-warn"); UtilLog.Error("m-error");
        UtilLog.Debug("m-debug"); UtilLog.Trace("m-trace"); UtilLog.Admin("m-admin-off");
        GlobalSettings.IsAdmin = true;
        UtilLog.Admin("m-admin-on");
        GlobalSettings.IsAdmin = false;
        UtilLog.Error(new InvalidOperationException("boom"));
        // UtilLog does not wait for its writes: flush through the same stream until they are in.
        var text = "";
        for (var i = 0; i < 100 && !(text.Contains("m-admin-on") && text.Contains("boom") && text.Contains("m-info")); i++)
        {
            await LogUtils.WriteLineAsync("mark", true);
            text = Read(file);
        }
        var lines = text.Split(NL).Where(l => l.Contains(" [")).ToList();
        const string head = @"^\d{4}-\d\d-\d\dT\d\d:\d\d:\d\d\.\d{3}[+-]\d\d:\d\d ";
        foreach (var (level, msg) in new[] { (" Info", "m-info"), (" Warn", "m-warn"), ("Error", "m-error"), ("Admin", "m-admin-on") })
            Assert.Single(lines, l => Regex.IsMatch(l, head + level + @" \[\d+,\d*\] " + msg + "$"));
        Assert.DoesNotContain("m-debug", text);
        Assert.DoesNotContain("m-trace", text);
        Assert.DoesNotContain("m-admin-off", text);
        Assert.Contains("Exception Type -> System.InvalidOperationException", text);
        Assert.Contains("Exception Message -> boom", text);
    }
}

public class GaldeToLangTests
{
    [Fact]
    public void UtilString_ToUtf8_MapsEachUtf8ByteToAChar()
    {
        Assert.Equal("a\u00C3\u00A9", UtilString.ToUtf8("aé"));
        Assert.Equal("say %22h\u00C3\u00A9%22.txt", UtilString.ToFilenameUtf8("/dir/say \"hé\".txt"));
    }

    [Fact]
    public void UtilString_EmptyInputsPassThrough()
    {
        Assert.Null(UtilString.ToUtf8((string)null));
        Assert.Equal("", UtilString.ToUtf8(""));
        Assert.Null(UtilString.ToUtf8((byte[])null));
        Assert.Equal("", UtilString.ToUtf8(new byte[0]));
        Assert.Null(UtilString.ToFilenameUtf8(null));
        Assert.Equal("", UtilString.ToFilenameUtf8(""));
        Assert.Equal("", UtilString.ToFilenameUtf8("/dir/"));
    }

    [Fact]
    public void UtilCollection_InvokeIfAbsent_RunsFuncThenReleasesKey()
    {
        var set = new HashSet<string>();
        var seen = new List<string>();
        Assert.Equal("k!", UtilCollection.InvokeIfAbsent(set, "k", k => { seen.Add("func " + set.Contains(k)); return k + "!"; }));
        UtilCollection.InvokeIfAbsent(set, "k", () => seen.Add("action"));
        UtilCollection.InvokeIfAbsent(set, "k", (string k) => seen.Add("action " + k));
        Assert.Equal(new[] { "func True", "action", "action k" }, seen);
        Assert.Empty(set);
    }

    [Fact]
    public void UtilCollection_InvokeIfAbsent_SkipsKeyThatIsRunning()
    {
        var set = new HashSet<string>();
        string inner = "unset", other = null;
        var outer = UtilCollection.InvokeIfAbsent(set, "k", k =>
        {
            inner = UtilCollection.InvokeIfAbsent(set, "k", _ => "inner");
            other = UtilCollection.InvokeIfAbsent(set, "j", j => j);
            return "outer";
        });
        Assert.Equal(("outer", null, "j"), (outer, inner, other));
    }

    [Fact]
    public void UtilCollection_InvokeIfAbsent_ReleasesKeyOnThrow_NullArgsThrow()
    {
        var set = new HashSet<string>();
        Assert.Throws<InvalidOperationException>(() =>
            UtilCollection.InvokeIfAbsent<string, int>(set, "k", _ => throw new InvalidOperationException()));
        Assert.Empty(set);
        Assert.Throws<NullReferenceException>(() => UtilCollection.InvokeIfAbsent<string, int>(null, "k", _ => 1));
        Assert.Throws<NullReferenceException>(() => UtilCollection.InvokeIfAbsent<string, int>(set, "k", null));
    }

    [Fact]
    public async Task UtilCollection_InvokeIfAbsentAsync_SkipsWhileRunning_ReleasesAfter()
    {
        var set = new HashSet<string>();
        var gate = new TaskCompletionSource<int>();
        var first = UtilCollection.InvokeIfAbsentAsync(set, "k", () => gate.Task);
        Assert.Equal(0, await UtilCollection.InvokeIfAbsentAsync(set, "k", () => Task.FromResult(2)));
        Assert.Contains("k", set);
        gate.SetResult(1);
        Assert.Equal(1, await first);
        Assert.Empty(set);
        var ran = false;
        await UtilCollection.InvokeIfAbsentAsync(set, "k", async () => { await Task.Yield(); ran = true; });
        Assert.True(ran);
        Assert.Empty(set);
    }

    [Fact]
    public void UtilCollection_GetValue_NullDictOrKeyGivesDefault()
    {
        var dict = new Dictionary<string, int> { ["a"] = 1 };
        Assert.Equal((1, 0), (UtilCollection.GetValue(dict, "a"), UtilCollection.GetValue(dict, "b")));
        Assert.False(UtilCollection.TryGetValue(null, "a", out int v1));
        Assert.False(UtilCollection.TryGetValue(dict, null, out int v2));
        Assert.Equal((0, 0), (v1, v2));
    }

    [Fact]
    public void UtilJson_Deserialize_NullGivesDefault()
    {
        Assert.Null(UtilJson.DeserializeObject<List<int>>(null));
        Assert.Equal(0, UtilJson.DeserializeObject<int>(null));
        Assert.Equal(new[] { 1, 2 }, UtilJson.DeserializeObject<List<int>>("[1,2]"));
    }

    [Fact]
    public void ApiError_CodeMsgTraceId_FallBackToErrorFields()
    {
        var e = new ApiError { ErrorCode = "c", ErrorMessage = "m", ErrorId = "i" };
        Assert.Equal(("c", "m", "i"), (e.Code, e.Msg, e.TraceId));
        e.Code = "C"; e.Msg = "M"; e.TraceId = "T";
        Assert.Equal(("C", "M", "T", "c", "m", "i"), (e.Code, e.Msg, e.TraceId, e.ErrorCode, e.ErrorMessage, e.ErrorId));
        Assert.StartsWith("{Code: C, Msg: M, ErrorId: i, StatusCode: 0, TraceId: T", e.ToString());
    }

    [Fact]
    public void ApiException_FromError_TakesMessageAndCopiesJsonData()
    {
        var error = new ApiError { ErrorId = "id", ErrorCode = "code", ErrorMessage = "bad", Data = JObject.Parse("{\"limit\":5,\"name\":\"x\"}") };
        var ex = new ApiException(error);
        Assert.Equal(("bad", "id", "code", "bad"), (ex.Message, ex.ErrorId, ex.ErrorCode, ex.ErrorMessage));
        Assert.Equal((5L, "x"), (ex.Data["limit"], ex.Data["name"]));
        Assert.Equal("ApiException " + error, ex.ToString());
    }

    [Fact]
    public void ApiException_NullErrorOrPlainData_StillUsable()
    {
        var none = new ApiException(null);
        Assert.NotNull(none.Error);
        Assert.Null(none.ErrorId);
        Assert.StartsWith("ApiException {Code: , Msg: ", none.ToString());
        Assert.Empty(new ApiException(new ApiError { Data = "{\"a\":1}" }).Data);
    }

    [Fact]
    public void DateUtils_WeekendsAndDateNumber()
    {
        Assert.Equal((true, true, false), (DateUtils.IsWeekends(new DateTime(2024, 3, 9)),
            DateUtils.IsWeekends(new DateTime(2024, 3, 10)), DateUtils.IsWeekends(new DateTime(2024, 3, 8))));
        Assert.Equal(20240305, DateUtils.GetDateNum(new DateTime(2024, 3, 5, 23, 59, 0)));
    }

    [Fact]
    public void ColorUtils_ReadsLastSixHexDigits_InvalidGivesBlackOrFalse()
    {
        Assert.Equal((255, 128, 0), ColorUtils.GetColorRgbByString("#FF8000"));
        Assert.Equal((255, 128, 0), ColorUtils.GetColorRgbByString("#80FF8000"));
        Assert.Equal((0, 0, 0), ColorUtils.GetColorRgbByString("#FFF"));
        Assert.True(ColorUtils.IsAvailableColor("#12ab34"));
        Assert.False(ColorUtils.IsAvailableColor("#12zz34"));
        Assert.False(ColorUtils.IsAvailableColor("#123"));
        Assert.False(ColorUtils.IsAvailableColor(null));
    }

    [Fact]
    public void ColorUtils_GetColorByRgb_PadsAndZeroesOutOfRange()
    {
        Assert.Equal("#ff0a00", ColorUtils.GetColorByRgb(255, 10, 0));
        Assert.Equal("#000005", ColorUtils.GetColorByRgb(256, -1, 5));
    }

    [Theory]
    [InlineData(255, 0, 0, 0f, 1f, .5f)]          // red is largest
    [InlineData(0, 255, 0, 1 / 3f, 1f, .5f)]      // green is largest
    [InlineData(0, 0, 255, 2 / 3f, 1f, .5f)]      // blue is largest
    [InlineData(51, 51, 51, 0f, 0f, .2f)]         // grey: no saturation
    [InlineData(255, 153, 153, 0f, 1f, .8f)]      // light: other saturation formula
    public void ColorUtils_HslFromRgb_AndBack(int r, int g, int b, float h, float s, float l)
    {
        var hsl = ColorUtils.GetHslColorByRgbColor(r, g, b);
        Assert.Equal(h, hsl.h, 3);
        Assert.Equal(s, hsl.s, 3);
        Assert.Equal(l, hsl.l, 3);
        var (r2, g2, b2) = ColorUtils.GetRgbColorByHslColor(hsl.h, hsl.s, hsl.l);
        Assert.InRange(r2, r - 1, r);
        Assert.InRange(g2, g - 1, g);
        Assert.InRange(b2, b - 1, b);
    }

    [Fact]
    public void ColorUtils_Grayscale_BlendsByOpacity_InvalidGivesZero()
    {
        Assert.Equal(1, ColorUtils.GetColorGrayscale("#FFFFFF", 100, 0), 6);
        Assert.Equal(.5, ColorUtils.GetColorGrayscale("#FFFFFF", 50, 0), 6);
        Assert.Equal(1, ColorUtils.GetColorGrayscale("#000000", 0, 1), 6);
        Assert.Equal(0, ColorUtils.GetColorGrayscale("#GGGGGG", 100, 1));
        Assert.Equal(0, ColorUtils.GetColorGrayscale("#FFF", 0, 1));
    }

    [Fact]
    public void ColorUtils_NeedsContrastBorder_NearBackgroundOfTheme()
    {
        Assert.True(ColorUtils.NeedsContrastBorder("#101010", isDark: true));
        Assert.False(ColorUtils.NeedsContrastBorder("#FAFAFA", isDark: true));
        Assert.True(ColorUtils.NeedsContrastBorder("#FAFAFA", isDark: false));
        Assert.False(ColorUtils.NeedsContrastBorder("#101010", isDark: false));
        Assert.False(ColorUtils.NeedsContrastBorder("#zz", isDark: true));
    }
}
