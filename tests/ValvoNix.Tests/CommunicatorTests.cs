using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using gartaVia.Dal;
using gartaVia.Models;
using gartaVia.Properties;
using gartaVia.Resource;
using gartaVia.Util;
using gartaVia.Util.Sync;
using gartaVia.Util.Sync.Model;
using LocalServer;
using Newtonsoft.Json.Linq;
using SQLite;
using Xunit;

namespace ValvoNix.Tests
{
    /// <summary>
    /// The local server of stubs/server on a free port of 127.0.0.1, which the ServerUrl setting
    /// points Communicator at (its client is made once, so one server serves every test).
    /// </summary>
    public sealed class LocalServerFixture : IDisposable
    {
        private readonly ApiServer _server;

        public LocalServerFixture()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            _server = new ApiServer(port);
            _server.Start();
            Settings.Default.ServerUrl = "http://127.0.0.1:" + port;
        }

        public void Dispose()
        {
            _server.Dispose();
        }
    }

    /// <summary>
    /// The test classes that talk to the local server share one, since the ServerUrl setting and
    /// Communicator's client are one for the whole process.
    /// </summary>
    [CollectionDefinition(Name)]
    public class LocalServerCollection : ICollectionFixture<LocalServerFixture>
    {
        public const string Name = "LocalServer";
    }

    /// <summary>
    /// Communicator against the local server; each test signs in as a user of its own.
    /// </summary>
    [Collection(LocalServerCollection.Name)]
    public class CommunicatorTests
    {
        public CommunicatorTests(LocalServerFixture server)
        {
        }

        private static async Task<UserModel> SignIn(string code)
        {
            var user = await Communicator.ThirdSignon("login_Weibo", code: code);
            Settings.Default.LoginUserAuth = user.token;
            return user;
        }

        private static TaskModel NewTask(string title, int deleted = 0)
        {
            return new TaskModel { id = Guid.NewGuid().ToString("N"), projectId = "p1", title = title, deleted = deleted };
        }

        [Fact]
        public async Task ASignInFindsTheSameAccountAgainWithANewTokenAndANumericId()
        {
            var first = await SignIn("same-code");
            var second = await SignIn("same-code");
            Assert.Equal(first.userId, second.userId);
            // The program parses the id (a new folder's userId).
            Assert.NotEqual(int.Parse(first.userId), int.Parse((await SignIn("other-code")).userId));
            Assert.NotEqual(first.token, second.token);
            Assert.False(string.IsNullOrEmpty(await Communicator.GetSignOnToken()));
        }

        [Fact]
        public async Task WeChatsAuthorizationAddressIsAnsweredWithACodeThatSignsIn()
        {
            // The address ThirdLoginChromeWebview opens for login_Wechat names its client appid.
            var answer = CefSharp.ThirdPartySignIn.Answer("https://open.weixin.qq.com/connect/qrconnect?appid=wx-app"
                + "&redirect_uri=https%3A%2F%2Fsignin-cn.example%2Fsign%2Fwechat&response_type=code&scope=snsapi_login");
            Assert.StartsWith("https://signin-cn.example/sign/wechat?code=", answer);
            // WeChatLogin reads the code up to the next '&'.
            var code = answer.Substring(answer.IndexOf("code=") + 5, answer.IndexOf("&") - (answer.IndexOf("code=") + 5));
            var user = await Communicator.ThirdSignon("login_Wechat", code: code);
            Assert.True(int.Parse(user.userId) > 0);
        }

        [Fact]
        public async Task WithoutAValidTokenCallsGiveNothing()
        {
            Settings.Default.LoginUserAuth = "not-a-token";
            Assert.Null(await Communicator.GetSignOnToken());
            Assert.False(await Communicator.UpdatePUTTask(NewTask("x")));
            Assert.Null(await Communicator.BatchCheck(0));
        }

        [Fact]
        public async Task ATaskSentIsFoundAgainAndAssigned()
        {
            await SignIn("tasks");
            var task = NewTask("Call the bank");
            Assert.True(await Communicator.UpdatePUTTask(task));

            var stored = await Communicator.GetTask(task.id, "elsewhere", false);
            Assert.Equal("Call the bank", stored.title);
            Assert.False(string.IsNullOrEmpty(stored.etag));
            Assert.Null(await Communicator.GetTask("missing", "p1", true));

            Assert.Equal(task.id, await Communicator.SetAssign("p1", task.id, "u2"));
            Assert.Equal("u2", (await Communicator.GetTask(task.id, "p1", false)).assignee);
            await Communicator.SetAssign("p1", task.id, "-1");
            Assert.Null((await Communicator.GetTask(task.id, "p1", false)).assignee);

            var check = await Communicator.BatchCheck(0);
            Assert.Contains(check.syncTaskBean.Add, t => t.id == task.id);
            Assert.Empty(check.syncTaskBean.Update);
            Assert.Empty((await Communicator.BatchCheck(check.checkPoint)).syncTaskBean.Add);
        }

        [Fact]
        public async Task SearchSkipsTheTrashAndEmptyingTheTrashDeletesIt()
        {
            await SignIn("search");
            var kept = NewTask("Water the PLANTS");
            var trashed = NewTask("Buy plants", 1);
            await Communicator.UpdatePUTTask(kept);
            await Communicator.UpdatePUTTask(trashed);

            var found = await Communicator.SearchRemoteTasks("plants");
            Assert.Equal(new[] { kept.id }, found.Select(t => t.id));

            await NetWork.getHttpWebRequest("/api/v2/trash/empty", "", null, Settings.Default.LoginUserAuth, "DELETE", false, false);
            Assert.Null(await Communicator.GetTask(trashed.id, "p1", false));
            Assert.NotNull(await Communicator.GetTask(kept.id, "p1", false));
        }

        [Fact]
        public async Task AColumnBatchGivesEachIdItsEtag()
        {
            await SignIn("columns");
            var bean = new SyncColumnBean
            {
                Add = new List<ColumnModel> { new ColumnModel { id = "c1", projectId = "p1" }, new ColumnModel { id = "c2", projectId = "p1" } }
            };
            var result = await Communicator.BatchUpdateColumns(bean);
            Assert.Equal(new[] { "c1", "c2" }, result.Id2etag.Keys.OrderBy(k => k));

            var remote = await Communicator.GetRemoteColumnsByProjectId("p1");
            Assert.Equal(result.Id2etag["c1"], remote.Single(c => c.id == "c1").etag);

            result = await Communicator.BatchUpdateColumns(new SyncColumnBean { Deleted = new List<string> { "c1" } });
            Assert.Contains("c1", result.Id2etag.Keys);
            Assert.Equal(new[] { "c2" }, (await Communicator.GetRemoteColumnsByProjectId("p1")).Select(c => c.id));
        }

        [Fact]
        public async Task AnInvitationIsAnsweredByEachInvitee()
        {
            var inviter = await SignIn("inviter");
            var task = NewTask("Planning");
            await Communicator.UpdatePUTTask(task);
            var invitationId = await Communicator.CreateTaskAttend("p1", task.id);
            Assert.Null(await Communicator.CreateTaskAttend("p1", "missing"));

            var invitee = await SignIn("invitee");
            Assert.Equal("Planning", (string)JObject.Parse(await Communicator.OpenInvitation(invitationId))["title"]);
            var answer = JObject.Parse(await Communicator.EchoInvitation(invitationId, "accepted"));
            Assert.Equal("accepted", (string)answer["attendees"][invitee.userId]);
            Assert.Equal(inviter.userId, (string)answer["inviterId"]);
            Assert.Null(await Communicator.EchoInvitation(invitationId, "maybe"));
            Assert.Null(await Communicator.OpenInvitation("missing"));
        }

        [Fact]
        public async Task AListMarkedOnOneComputerIsSentAndStoredOnTheOther()
        {
            await SignIn("lists");
            var files = new[] { Path.GetTempFileName(), Path.GetTempFileName() };
            var computers = files.Select(f => new SQLiteAsyncConnection(f)).ToArray();
            foreach (var db in computers) await db.CreateTableAsync<ProjectModel>();
            gartaVia.App.Connection = computers[0];
            await ProjectDao.UpdateOrInsertProjectListDbAsync(new ProjectModel { id = "l1", name = "Garden", sync_status = Constants.SyncStatus.SYNC_NEW.ToString() });
            await ProjectSync.Push();
            Assert.Empty(await ProjectDao.GetNeedPostProjects());

            gartaVia.App.Connection = computers[1];
            var projects = (await Communicator.BatchCheck(0)).projects;
            Assert.Equal(new[] { "l1" }, (await ProjectSync.Pull(projects)).Select(p => p.id));
            var stored = await ProjectDao.GetProjectById("l1");
            Assert.Equal(("Garden", Constants.SyncStatus.SYNC_DONE.ToString()), (stored.name, stored.sync_status));
            Assert.Empty(await ProjectSync.Pull(projects));
            foreach (var db in computers) await db.CloseAsync();
            foreach (var file in files) File.Delete(file);
        }
    }
}
