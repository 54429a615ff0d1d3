using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using GaldeTo.Lang;
using gartaVia.Models;
using gartaVia.Properties;
using gartaVia.Util.Sync.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace gartaVia.Util
{
    /// <summary>
    /// The client of the server's API, at BaseUrl, signed with the signed-in user's token
    /// (Settings.LoginUserAuth). A call that fails (no answer, an error answer, a body that is not
    /// the JSON expected) is logged and gives null, or false.
    /// </summary>
    public static class Communicator
    {
        private static readonly Lazy<HttpClient> Http = new Lazy<HttpClient>(() =>
            new HttpClient(new TokenHandler(new HttpClientHandler())) { BaseAddress = new Uri(BaseUrl.GetApiDomain()) });

        public static Task<UserModel> ThirdSignon(string mode, string code = "", string thirdSite = "",
            string accessToken = "", string openId = "", string accessTokenSecret = "")
        {
            var body = JsonConvert.SerializeObject(new { mode, code, thirdSite, accessToken, openId, accessTokenSecret });
            return Call(http => UtilHttp.PostJsonStrAsync<UserModel>(http, "/api/v2/user/signon/third", body));
        }

        public static Task<string> GetTencentOpenId(string accessToken)
        {
            return Call(http => UtilHttp.GetJsonAsync<string>(http, "/api/v2/user/sign/openid?access_token=" + Uri.EscapeDataString(accessToken ?? "")));
        }

        /// <summary>
        /// A one-time token that signs the user on in the web pages (/sign/autoSignOn).
        /// </summary>
        public static Task<string> GetSignOnToken()
        {
            return Call(http => UtilHttp.GetJsonAsync<string>(http, "/api/v2/user/signOnToken"));
        }

        public static Task<bool> UpdatePUTTask(TaskModel task)
        {
            return Call(http => UtilHttp.PutJsonSuccessAsync(http, "/api/v2/task/" + Esc(task.id), JsonConvert.SerializeObject(task)));
        }

        /// <summary>
        /// The task as the server has it; null when the server has no such task, or, unless
        /// <paramref name="throwOnError"/>, when the call fails.
        /// </summary>
        public static async Task<TaskModel> GetTask(string taskId, string projectId, bool throwOnError)
        {
            try
            {
                return await Call(http => UtilHttp.GetJsonAsync<TaskModel>(http, TaskPath(projectId, taskId)), throwOnError);
            }
            catch (ApiException e) when (e.Error?.StatusCode == HttpStatusCode.NotFound)
            {
                return null;
            }
        }

        /// <summary>
        /// Assigns the task to <paramref name="assignee"/> ("-1": to no one); gives the task's id.
        /// </summary>
        public static Task<string> SetAssign(string projectId, string taskId, string assignee)
        {
            var body = JsonConvert.SerializeObject(new { assignee });
            return Call(http => UtilHttp.PostJsonStrAsync<string>(http, TaskPath(projectId, taskId) + "/assign", body));
        }

        public static Task<List<TaskModel>> SearchRemoteTasks(string key)
        {
            return Call(http => UtilHttp.GetJsonAsync<List<TaskModel>>(http, "/api/v2/search/task?keywords=" + Uri.EscapeDataString(key ?? "")));
        }

        /// <summary>
        /// The tasks added and updated on the server since <paramref name="checkPoint"/>.
        /// </summary>
        public static Task<SyncBean> BatchCheck(long checkPoint)
        {
            return Call(http => UtilHttp.GetJsonAsync<SyncBean>(http, "/api/v2/batch/check/" + checkPoint));
        }

        public static Task<BatchUpdateResult> BatchUpdateColumns(SyncColumnBean bean)
        {
            return Call(http => UtilHttp.PostJsonStrAsync<BatchUpdateResult>(http, "/api/v2/column/batch", JsonConvert.SerializeObject(bean)));
        }

        public static Task<List<ColumnModel>> GetRemoteColumnsByProjectId(string projectId)
        {
            return Call(http => UtilHttp.GetJsonAsync<List<ColumnModel>>(http, "/api/v2/column/project/" + Esc(projectId)));
        }

        public static Task<bool> UpdatePutProject(ProjectModel project)
        {
            return Call(http => UtilHttp.PutJsonSuccessAsync(http, "/api/v2/project/" + Esc(project.id), JsonConvert.SerializeObject(project)));
        }

        public static Task<bool> DeleteProjectGroup(string groupId)
        {
            return Call(http => UtilHttp.DeleteAsync(http, "/api/v2/projectGroup/" + Esc(groupId)));
        }

        /// <summary>
        /// Invites to the task's agenda; gives the invitation's id.
        /// </summary>
        public static Task<string> CreateTaskAttend(string projectId, string taskId)
        {
            return Call(http => UtilHttp.PostJsonStrAsync<string>(http, TaskPath(projectId, taskId) + "/attend", "{}"));
        }

        /// <summary>
        /// The invitation, as JSON text.
        /// </summary>
        public static Task<string> OpenInvitation(string invitationId)
        {
            return Call(async http => (await UtilHttp.GetJsonAsync<JObject>(http, "/api/v2/invitation/" + Esc(invitationId)))?.ToString());
        }

        /// <summary>
        /// Answers the invitation ("accepted" or "declined"); gives the invitation, as JSON text.
        /// </summary>
        public static Task<string> EchoInvitation(string invitationId, string status)
        {
            var body = JsonConvert.SerializeObject(new { status });
            return Call(async http => (await UtilHttp.PostJsonStrAsync<JObject>(http, "/api/v2/invitation/" + Esc(invitationId) + "/echo", body))?.ToString());
        }

        /// <summary>
        /// The comments of the task on the server, oldest first.
        /// </summary>
        public static Task<List<CommentModel>> GetComments(string projectId, string taskId)
        {
            return Call(http => UtilHttp.GetJsonAsync<List<CommentModel>>(http, TaskPath(projectId, taskId) + "/comments"));
        }

        public static Task<bool> AddComment(string projectId, string taskId, CommentModel comment)
        {
            return Call(http => UtilHttp.PostJsonSuccessAsync(http, TaskPath(projectId, taskId) + "/comments", JsonConvert.SerializeObject(comment)));
        }

        /// <summary>
        /// Where an attachment's file is sent (POST, as a form file) and fetched (GET).
        /// </summary>
        public static string GetAttachmentUrl(string projectId, string taskId, string attachmentId)
        {
            return BaseUrl.GetApiDomain().TrimEnd('/') + "/api/v1/attachment/" + Esc(projectId) + "/" + Esc(taskId) + "/" + Esc(attachmentId);
        }

        /// <summary>
        /// Signs a file transfer with the signed-in user's token.
        /// </summary>
#pragma warning disable SYSLIB0014
        public static void Authorize(WebClient client)
#pragma warning restore SYSLIB0014
        {
            var token = Settings.Default.LoginUserAuth;
            if (!string.IsNullOrEmpty(token))
            {
                client.Headers.Add("Authorization", "OAuth " + token);
            }
        }

        /// <summary>
        /// Signs a request with the user's token.
        /// </summary>
        internal static void Authorize(HttpRequestMessage request, string token)
        {
            request.Headers.TryAddWithoutValidation("Authorization", "OAuth " + token);
        }

        private static string TaskPath(string projectId, string taskId)
        {
            return "/api/v2/project/" + Esc(projectId) + "/task/" + Esc(taskId);
        }

        private static string Esc(string segment)
        {
            return Uri.EscapeDataString(segment ?? "");
        }

        private static async Task<T> Call<T>(Func<HttpClient, Task<T>> call, bool throwOnError = false, [CallerMemberName] string name = "")
        {
            try
            {
                return await call(Http.Value);
            }
            catch (Exception e) when (!throwOnError && (e is HttpRequestException || e is ApiException || e is TaskCanceledException || e is JsonException))
            {
                UtilLog.Warn("Communicator." + name + ": " + e.Message);
                return default;
            }
        }

        /// <summary>
        /// Adds the token that Settings holds at the time of each request.
        /// </summary>
        private class TokenHandler : DelegatingHandler
        {
            public TokenHandler(HttpMessageHandler inner) : base(inner)
            {
            }

            protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
            {
                var token = Settings.Default.LoginUserAuth;
                if (!string.IsNullOrEmpty(token))
                {
                    Authorize(request, token);
                }
                return base.SendAsync(request, cancellationToken);
            }
        }
    }
}
