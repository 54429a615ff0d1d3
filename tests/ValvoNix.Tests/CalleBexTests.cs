using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using CalleBex;
using GaldeTo;
using ObdaNo;
using SQLite;
using Xunit;

namespace ValvoNix.Tests;

/// <summary>The DAOs share one static connection: every test gets its own file, and the collection keeps them apart.</summary>
[Collection("Db")]
public class CalleBexTests : IAsyncLifetime
{
    const string Me = "me", Other = "other";
    readonly string _path = Path.Combine(Path.GetTempPath(), "vn-" + Guid.NewGuid().ToString("N") + ".db");
    static SQLiteAsyncConnection Db => Connection.DbConnection;

    public async Task InitializeAsync()
    {
        Connection.DbConnection = new SQLiteAsyncConnection(_path);
        await Db.CreateTablesAsync(CreateFlags.None, typeof(TimerModel), typeof(TimerStatisticsModel),
            typeof(FocusOptionModel), typeof(ReminderTimeModel), typeof(ReminderDelayModel),
            typeof(CalendarConnectInfo), typeof(WindowModel), typeof(TaskStickyModel));
        GlobalSettings.UserId = Me;
    }

    public async Task DisposeAsync()
    {
        await Db.CloseAsync();
        File.Delete(_path);
    }

    static TimerModel Timer(string id, string user = Me, long sort = 0, int sync = 2, bool deleted = false,
        int status = 0, string objId = null) => new TimerModel
    {
        Id = id, UserId = user, SortOrder = sort, SyncStatus = sync, Deleted = deleted, Status = status,
        ObjId = objId, Name = "n", ModifiedTime = new DateTime(2020, 1, 1)
    };

    static Task Add(params object[] rows) => Db.InsertAllAsync(rows);
    static Task<TimerModel> Load(string id) => TimerDao.GetTimerById(id);
    static async Task<string[]> Ids<T>(Task<List<T>> query, Func<T, string> id) => (await query).Select(id).OrderBy(s => s).ToArray();

    // ---- TimerDao ----

    [Fact]
    public async Task Timer_LookupsFindByIdObjIdOrEither_EmptyIdGivesNull()
    {
        await Add(Timer("t1", objId: "o1"), Timer("t2", objId: "o2"));
        Assert.Equal("t1", (await TimerDao.GetTimerById("t1")).Id);
        Assert.Equal("t1", (await TimerDao.GetTimerByObjId("o1")).Id);
        Assert.Equal("t2", (await TimerDao.GetTimerByIdOrObjId("o2")).Id);
        Assert.Equal("t2", (await TimerDao.GetTimerByIdOrObjId("t2")).Id);
        Assert.Null(await TimerDao.GetTimerById(""));
        Assert.Null(await TimerDao.GetTimerByObjId(null));
    }

    [Fact]
    public async Task Timer_DisplayList_KeepsUsersUndeletedTimers_BySortOrder()
    {
        await Add(Timer("a", sort: 3), Timer("b", sort: 1), Timer("c", deleted: true), Timer("d", Other, sort: 2));
        Assert.Equal(new[] { "b", "a" }, (await TimerDao.GetDisplayTimersAsync()).Select(t => t.Id));
    }

    [Fact]
    public async Task Timer_ActiveCount_CountsUsersUndeletedUnarchived()
    {
        Assert.Equal(0, await TimerDao.GetActiveTimerCountAsync());
        await Add(Timer("a"), Timer("b", status: 1), Timer("c", deleted: true), Timer("d", Other));
        Assert.Equal(1, await TimerDao.GetActiveTimerCountAsync());
    }

    [Fact]
    public async Task Timer_NeedPost_ExcludesSyncedAndOtherUsers()
    {
        await Add(Timer("a", sync: 0), Timer("b", sync: 1), Timer("c", sync: -1), Timer("d", sync: 2), Timer("e", Other, sync: 0));
        Assert.Equal(new[] { "a", "b", "c" }, await Ids(TimerDao.GetNeedPostTimers(), t => t.Id));
    }

    [Fact]
    public async Task Timer_MinSortOrder_IsSmallest_ZeroWhenEmpty()
    {
        Assert.Equal(0, await TimerDao.GetMinSortOrder());
        await Add(Timer("a", sort: 5), Timer("b", sort: -3));
        Assert.Equal(-3, await TimerDao.GetMinSortOrder());
    }

    [Theory]
    [InlineData(2, 1)] // synced timer becomes dirty
    [InlineData(0, 0)] // never-posted timer stays new
    public async Task Timer_LocalEdits_SaveAndMarkDirty(int syncBefore, int syncAfter)
    {
        await Add(Timer("t", sync: syncBefore));
        await TimerDao.SaveName("t", "Read");
        await TimerDao.SaveSortOrder("t", 42);
        var t = await Load("t");
        Assert.Equal(("Read", 42L, syncAfter), (t.Name, t.SortOrder, t.SyncStatus));
        Assert.True(t.ModifiedTime > new DateTime(2020, 1, 1));
    }

    [Theory]
    [InlineData(true, 2, Me)]
    [InlineData(false, -1, Me)]
    [InlineData(false, 2, Other)]
    public async Task Timer_LocalEdits_SkipDeletedTombstonedOrOtherUsersTimer(bool deleted, int sync, string user)
    {
        await Add(Timer("t", user, sync: sync, deleted: deleted));
        Assert.Null(await TimerDao.SaveLocalTimer("t", t => t.Name = "X"));
        Assert.Equal(("n", sync), ((await Load("t")).Name, (await Load("t")).SyncStatus));
    }

    [Fact]
    public async Task Timer_SetDeleteStatus_TombstonesWithoutDirtyMark()
    {
        await Add(Timer("t", sync: 2));
        await TimerDao.SetDeleteStatus("t");
        var t = await Load("t");
        Assert.Equal((true, -1), (t.Deleted, t.SyncStatus));
    }

    [Fact]
    public async Task Timer_ChangeArchiveStatus_TogglesStatusAndArchivedTime()
    {
        await Add(Timer("t"));
        await TimerDao.ChangeArchiveStatus("t", 7);
        var t = await Load("t");
        Assert.Equal((1, 7L, 1), (t.Status, t.SortOrder, t.SyncStatus));
        Assert.NotNull(t.ArchivedTime);
        await TimerDao.ChangeArchiveStatus("t", 8);
        t = await Load("t");
        Assert.Equal(0, t.Status);
        Assert.Null(t.ArchivedTime);
    }

    [Fact]
    public async Task Timer_SaveEtag_MarksSynced_ExceptTombstonesAndOtherUsers()
    {
        await Add(Timer("a", sync: 1), Timer("b", sync: -1), Timer("c", Other, sync: 1));
        foreach (var id in new[] { "a", "b", "c" }) await TimerDao.SaveEtag(id, "e-" + id);
        Assert.Equal(("e-a", 2), ((await Load("a")).Etag, (await Load("a")).SyncStatus));
        Assert.Equal((null, -1), ((await Load("b")).Etag, (await Load("b")).SyncStatus));
        Assert.Equal((null, 1), ((await Load("c")).Etag, (await Load("c")).SyncStatus));
    }

    [Fact]
    public async Task Timer_DeleteByIds_RemovesOnlyListed()
    {
        await Add(Timer("a"), Timer("b"), Timer("c"));
        await TimerDao.DeleteByIds(new List<string> { "a", "c" });
        Assert.Equal(new[] { "b" }, await Ids(Db.Table<TimerModel>().ToListAsync(), t => t.Id));
    }

    [Fact]
    public async Task Timer_SaveOverviewAndSyncStatus_TouchNamedTimerOnly()
    {
        await Add(Timer("a", sync: 2), Timer("b", sync: 2));
        await TimerDao.SaveOverview("a", "ov");
        await TimerDao.SetTimerSyncStatus("a", 1);
        Assert.Equal(("ov", 1), ((await Load("a")).Overview, (await Load("a")).SyncStatus));
        Assert.Equal((null, 2), ((await Load("b")).Overview, (await Load("b")).SyncStatus));
    }

    [Fact]
    public async Task Timer_SaveStatistics_InsertsThenOverwritesKey()
    {
        Assert.Null(await TimerDao.GetStatistics("k"));
        await TimerDao.SaveStatistics("k", "v1");
        await TimerDao.SaveStatistics("k", "v2");
        Assert.Equal("v2", (await TimerDao.GetStatistics("k")).Value);
        Assert.Equal(1, await Db.Table<TimerStatisticsModel>().CountAsync());
    }

    [Fact]
    public async Task Timer_GetObjIds_UsersUndeletedNonEmptyOnly()
    {
        await Add(Timer("a", objId: "o1"), Timer("b"), Timer("c", deleted: true, objId: "o3"), Timer("d", Other, objId: "o4"));
        Assert.Equal(new[] { "o1" }, await TimerDao.GetObjIds());
    }

    // ---- FocusOptionModelDao ----

    [Fact]
    public async Task FocusOption_DeleteAll_KeepsOnlyIgnoredId()
    {
        var time = new DateTime(2024, 3, 5, 10, 20, 30, 123);
        await Add(new FocusOptionModel { id = "f1" }, new FocusOptionModel { id = "f2", time = time }, new FocusOptionModel { id = "f3" });
        await FocusOptionModelDao.DeleteAll("f2");
        var kept = Assert.Single(await FocusOptionModelDao.GetAllAsync());
        Assert.Equal(("f2", time), (kept.id, kept.time));
    }

    // ---- ReminderDelayDao ----

    static ReminderDelayModel Delay(string obj, string type, string user = Me, int sync = 0, string op = null)
        => new ReminderDelayModel { ObjId = obj, Type = type, UserId = user, SyncStatus = sync, op = op };

    [Fact]
    public async Task ReminderDelay_Queries_FilterByUserTypeAndSyncStatus()
    {
        await Add(Delay("o1", "task", sync: 0), Delay("o1", "habit", sync: 2), Delay("o2", "task", sync: 1), Delay("o1", "task", Other));
        Assert.Equal(Me, Assert.Single(await ReminderDelayDao.GetDelayModelById("o1", "task")).UserId);
        Assert.Equal(new[] { "o1", "o2" }, await Ids(ReminderDelayDao.GetDelayModelByType("task"), m => m.ObjId));
        Assert.Equal(new[] { "o1habit", "o1task", "o2task" }, await Ids(ReminderDelayDao.GetAllModelsAsync(), m => m.ObjId + m.Type));
        Assert.Equal(new[] { "o1", "o2" }, await Ids(ReminderDelayDao.GetNeedSyncModelsAsync(), m => m.ObjId));
    }

    [Fact]
    public async Task ReminderDelay_AddModel_ReplacesOnlySameObjTypeAndUser()
    {
        await Add(Delay("o1", "task", op: "old"), Delay("o1", "habit", op: "habit"), Delay("o1", "task", Other, op: "theirs"));
        await ReminderDelayDao.AddModelAsync(Delay("o1", "task", op: "new"));
        Assert.Equal("new", Assert.Single(await ReminderDelayDao.GetDelayModelById("o1", "task")).op);
        Assert.Equal(new[] { "habit", "new", "theirs" }, await Ids(Db.Table<ReminderDelayModel>().ToListAsync(), m => m.op));
    }

    [Theory]
    [InlineData(1, true)]  // posted before (any status but 0, here "edited since"): kept as a -1 tombstone for the next sync
    [InlineData(0, false)] // never posted: just removed
    public async Task ReminderDelay_DeleteById_TombstonesSyncedRows_DropsUnsynced(int sync, bool kept)
    {
        await Add(Delay("o1", "task", sync: sync), Delay("o1", "task", Other, sync: sync));
        await ReminderDelayDao.DeleteByIdAsync("o1", "task");
        var mine = await ReminderDelayDao.GetDelayModelById("o1", "task");
        Assert.Equal(kept ? new[] { -1 } : new int[0], mine.Select(m => m.SyncStatus));
        Assert.Equal(sync, (await Db.Table<ReminderDelayModel>().FirstAsync(m => m.UserId == Other)).SyncStatus);
    }

    // ---- ReminderTimeDao ----

    static async Task<string[]> ReminderRows() =>
        (await Db.Table<ReminderTimeModel>().ToListAsync()).Select(m => $"{m.EntityId}{m.Type}{m.UserId}").OrderBy(s => s).ToArray();

    [Fact]
    public async Task ReminderTime_Add_FillsMissingUserOnly_NullListIgnored()
    {
        await ReminderTimeDao.AddReminderTimes(null);
        await ReminderTimeDao.AddReminderTimes(new List<ReminderTimeModel>
        {
            new ReminderTimeModel { EntityId = "a" }, new ReminderTimeModel { EntityId = "b", UserId = Other }
        });
        Assert.Equal(new[] { "a0me", "b0other" }, await ReminderRows());
    }

    [Fact]
    public async Task ReminderTime_Deletes_ActOnCurrentUsersRowsOnly()
    {
        ReminderTimeModel R(string id, int type, string user = Me) => new ReminderTimeModel { EntityId = id, Type = type, UserId = user };
        await Add(R("a", 0), R("a", 1), R("b", 0), R("c", 1), R("a", 0, Other));
        await ReminderTimeDao.DeleteReminderTimeByIdAndType("a", 0);
        Assert.Equal(new[] { "a0other", "a1me", "b0me", "c1me" }, await ReminderRows());
        await ReminderTimeDao.DeleteReminderTimeByType(1);
        Assert.Equal(new[] { "a0other", "b0me" }, await ReminderRows());
        await ReminderTimeDao.DeleteAllReminderTime();
        Assert.Equal(new[] { "a0other" }, await ReminderRows());
    }

    [Fact]
    public async Task ReminderTime_BetweenTime_IsInclusiveAndPerUser()
    {
        var t0 = new DateTime(2024, 3, 5, 10, 0, 0);
        ReminderTimeModel At(string id, int minutes) => new ReminderTimeModel(id, 0, t0.AddMinutes(minutes).Ticks);
        await Add(At("before", -1), At("start", 0), At("mid", 5), At("end", 10), At("after", 11));
        await Add(new ReminderTimeModel("theirs", 0, t0.AddMinutes(5).Ticks) { UserId = Other });
        var found = await ReminderTimeDao.GetReminderTimeModelBetweenTime(t0, t0.AddMinutes(10));
        Assert.Equal(new[] { "end", "mid", "start" }, found.Select(m => m.EntityId).OrderBy(s => s));
    }

    // ---- CalendarConnectInfoDao ----

    [Fact]
    public async Task CalendarConnect_QueriesFilterByUser_DeleteRemovesGiven()
    {
        await Add(new CalendarConnectInfo { id = "c1", userId = Me, account = "mine" },
            new CalendarConnectInfo { id = "c2", userId = Me },
            new CalendarConnectInfo { id = "c1", userId = Other, account = "theirs" },
            new CalendarConnectInfo { id = "c3", userId = Other });
        Assert.Equal("mine", (await CalendarConnectInfoDao.GetInfoByIdAsync("c1")).account);
        Assert.Null(await CalendarConnectInfoDao.GetInfoByIdAsync("c3"));
        var mine = await CalendarConnectInfoDao.GetAllConnectsAsync();
        Assert.Equal(new[] { "c1", "c2" }, mine.Select(c => c.id).OrderBy(s => s));
        await CalendarConnectInfoDao.DeleteConnectsAsync(mine.Where(c => c.id == "c1").ToList());
        Assert.Equal(new[] { "c2" }, (await CalendarConnectInfoDao.GetAllConnectsAsync()).Select(c => c.id));
        Assert.Equal(3, await Db.Table<CalendarConnectInfo>().CountAsync());
    }

    // ---- WindowModelDao ----

    static Task<WindowModel> Window(string id) => WindowModelDao.GetModelByIdAsync(id);

    [Fact]
    public async Task Window_Queries_FilterByUser()
    {
        await Add(new WindowModel { Id = "w", UserId = Me, Width = 1 }, new WindowModel { Id = "w", UserId = Other, Width = 2 },
            new WindowModel { Id = "x", UserId = Other });
        Assert.Equal(1, (await Window("w")).Width);
        Assert.Null(await Window("x"));
        Assert.Equal(new[] { "w" }, (await WindowModelDao.GetAllAsync()).Select(w => w.Id));
    }

    [Fact]
    public async Task Window_SaveLocationAndMaxSize_UpdateExisting_MissingIsNoOp()
    {
        await Add(new WindowModel { Id = "w", UserId = Me });
        var saved = await WindowModelDao.SaveWindowLocation("w", 1, 2, 3, 4);
        await WindowModelDao.SaveWindowMaxSize("w", true);
        var w = await Window("w");
        Assert.Equal((1d, 2d, 3d, 4d, true), (w.Left, w.Top, w.Width, w.Height, w.MaxSize));
        Assert.Equal(3, saved.Width);
        Assert.Null(await WindowModelDao.SaveWindowLocation("missing", 1, 2, 3, 4));
        await WindowModelDao.SaveWindowMaxSize("missing", true);
        Assert.Equal(1, await Db.Table<WindowModel>().CountAsync());
    }

    [Fact]
    public async Task Window_SaveWindow_CopiesStateOntoExistingRowOnly()
    {
        await Add(new WindowModel { Id = "w", UserId = Me, Type = "sticky" });
        var state = new WindowModel { Left = 1, Top = 2, Width = 3, Height = 4, TopMost = true, MaxSize = true, Data = "d", Closed = true, Type = "other" };
        state.Id = "w";
        await WindowModelDao.SaveWindow(state);
        state.Id = "missing";
        await WindowModelDao.SaveWindow(state);
        var w = await Window("w");
        Assert.Equal((1d, 2d, 3d, 4d, true, true, "d", true, "sticky"),
            (w.Left, w.Top, w.Width, w.Height, w.TopMost, w.MaxSize, w.Data, w.Closed, w.Type));
        Assert.Equal(1, await Db.Table<WindowModel>().CountAsync());
    }

    [Fact]
    public async Task Window_CloseAndOpen_ToggleClosed()
    {
        await Add(new WindowModel { Id = "w", UserId = Me });
        await WindowModelDao.CloseAsync("w");
        Assert.True((await Window("w")).Closed);
        await WindowModelDao.OpenWindow(new WindowModel { Id = "w" });
        Assert.False((await Window("w")).Closed);
        await WindowModelDao.CloseAsync("missing");
        await WindowModelDao.OpenWindow(new WindowModel { Id = "missing" });
    }

    // ---- BaseDao ----

    [Fact]
    public async Task BaseDao_UpdateOrInsert_InsertsNewThenUpdatesExisting()
    {
        var m = new WindowModel { Id = "w", UserId = Me };
        var inserted = await WindowModelDao.UpdateOrInsertModelListDbAsync(m);
        Assert.True(inserted > 0);
        Assert.Equal(m._Id, inserted);
        m.Width = 9;
        Assert.Equal(1, await WindowModelDao.UpdateOrInsertModelListDbAsync(m)); // rows changed, not the id
        Assert.Equal(9, Assert.Single(await Db.Table<WindowModel>().ToListAsync()).Width);
    }

    [Fact]
    public async Task BaseDao_DeleteById_TrueWhenFound_ErrorsGiveFalseOrMinusOne()
    {
        var m = new WindowModel { Id = "w" };
        await WindowModelDao.InsertAsync(m);
        Assert.False(await WindowModelDao.DeleteModelListDbAsync(m._Id + 1));
        Assert.True(await WindowModelDao.DeleteModelListDbAsync(m._Id));
        Assert.Equal(0, await Db.Table<WindowModel>().CountAsync());
        await Db.DropTableAsync<TaskStickyModel>();
        Assert.Equal(-1, await BaseDao<TaskStickyModel>.UpdateOrInsertModelListDbAsync(new TaskStickyModel("t", Me)));
    }
}
