using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace LocalServer
{
    /// <summary>
    /// Stands for the program's server, which can't be had: it answers the requests that the
    /// program's Communicator (and NetWork's trash request) makes, on 127.0.0.1 only, and keeps
    /// what it is sent in memory, one store per account. Tasks, lists and kanban columns are kept
    /// as the JSON they came in, with a new etag on each change. Sign-in with third parties is a
    /// plain stand-in: any identity gets an account, and an account is never paid ("pro": false).
    /// Requests other than sign-in carry "Authorization: OAuth TOKEN".
    /// </summary>
    public sealed partial class ApiServer : IDisposable
    {
        private readonly WebApplication _app;
        private readonly object _lock = new object();
        private readonly Dictionary<string, Account> _accounts = new Dictionary<string, Account>();
        private readonly Dictionary<string, string> _thirdIdentities = new Dictionary<string, string>();
        private readonly Dictionary<string, string> _tokens = new Dictionary<string, string>();
        private readonly Dictionary<string, string> _signOnTokens = new Dictionary<string, string>();
        private readonly Dictionary<string, JsonObject> _invitations = new Dictionary<string, JsonObject>();
        private long _checkPoint;
        private long _lastUserId;

        public ApiServer(int port)
        {
            var builder = WebApplication.CreateSlimBuilder();
            builder.WebHost.UseUrls("http://127.0.0.1:" + port);
            builder.Logging.ClearProviders();
            _app = builder.Build();
            _app.Run(Serve);
        }

        public void Start()
        {
            _app.StartAsync().GetAwaiter().GetResult();
        }

        /// <summary>
        /// Blocks until the process is asked to stop (Ctrl+C or SIGTERM).
        /// </summary>
        public void WaitForShutdown()
        {
            _app.WaitForShutdown();
        }

        public void Dispose()
        {
            _app.StopAsync().GetAwaiter().GetResult();
            ((IDisposable)_app).Dispose();
        }

        private async Task Serve(HttpContext context)
        {
            var request = context.Request;
            Reply reply;
            string json;
            if ((request.Path.Value ?? "").StartsWith("/api/v1/attachment/", StringComparison.Ordinal))
            {
                await ServeAttachment(context);
                return;
            }
            if (request.Path.Value == "/sign/autoSignOn")
            {
                await ServeStatistics(context);
                return;
            }
            try
            {
                string text;
                using (var reader = new StreamReader(request.Body, Encoding.UTF8))
                {
                    text = await reader.ReadToEndAsync();
                }
                var body = string.IsNullOrWhiteSpace(text) ? null : JsonNode.Parse(text);
                var path = (request.Path.Value ?? "").Trim('/').Split('/');
                lock (_lock)
                {
                    reply = Route(request.Method, path, key => request.Query[key], request.Headers.Authorization, body);
                    json = reply.Body?.ToJsonString() ?? "";
                }
            }
            catch (Exception e) when (e is JsonException || e is InvalidOperationException || e is FormatException || e is OverflowException)
            {
                reply = Error(HttpStatusCode.BadRequest, "bad_request", e.Message);
                json = reply.Body.ToJsonString();
            }
            context.Response.StatusCode = (int)reply.Status;
            context.Response.ContentType = "application/json; charset=utf-8";
            await context.Response.WriteAsync(json);
        }

        /// <summary>
        /// An attachment's file, kept by attachment id: POST sends it as a form file, GET fetches it.
        /// </summary>
        private async Task ServeAttachment(HttpContext context)
        {
            var request = context.Request;
            var header = (string)request.Headers.Authorization ?? "";
            var token = header.StartsWith("OAuth ", StringComparison.Ordinal) ? header.Substring(6) : null;
            Account account;
            lock (_lock)
            {
                account = token != null && _tokens.TryGetValue(token, out var userId) ? _accounts[userId] : null;
            }
            if (account == null)
            {
                context.Response.StatusCode = (int)HttpStatusCode.Unauthorized;
                return;
            }
            var id = (request.Path.Value ?? "").TrimEnd('/').Split('/').Last();
            if (HttpMethods.IsPost(request.Method) && request.HasFormContentType)
            {
                var file = (await request.ReadFormAsync()).Files.FirstOrDefault();
                if (file == null)
                {
                    context.Response.StatusCode = (int)HttpStatusCode.BadRequest;
                    return;
                }
                using (var stream = new MemoryStream())
                {
                    await file.CopyToAsync(stream);
                    lock (_lock)
                    {
                        account.Files[id] = stream.ToArray();
                    }
                }
                context.Response.StatusCode = (int)HttpStatusCode.OK;
                return;
            }
            byte[] content = null;
            lock (_lock)
            {
                if (HttpMethods.IsGet(request.Method))
                {
                    account.Files.TryGetValue(id, out content);
                }
            }
            if (content == null)
            {
                context.Response.StatusCode = (int)HttpStatusCode.NotFound;
                return;
            }
            context.Response.ContentType = "application/octet-stream";
            await context.Response.Body.WriteAsync(content, 0, content.Length);
        }

        private Reply Route(string method, string[] path, Func<string, string> query, string header, JsonNode body)
        {
            string[] a;
            if (Is(method, path, "POST api/v2/user/signon/third", out _)) return ThirdSignon(body);
            if (Is(method, path, "GET api/v2/user/sign/openid", out _)) return OpenId(query("access_token"));

            header = header ?? "";
            var token = header.StartsWith("OAuth ", StringComparison.Ordinal) ? header.Substring(6) : null;
            if (token == null || !_tokens.TryGetValue(token, out var userId))
            {
                return Error(HttpStatusCode.Unauthorized, "unauthorized", "sign in first");
            }
            var account = _accounts[userId];

            if (Is(method, path, "GET api/v2/user/signOnToken", out _))
            {
                var signOnToken = NewId();
                _signOnTokens[signOnToken] = userId;
                return Ok(JsonValue.Create(signOnToken));
            }
            if (Is(method, path, "POST api/v2/focus/batch/focusOp", out _)) return Ok(FocusBatch(userId, body));
            if (Is(method, path, "PUT api/v2/task/*", out a)) return Ok(Save(account.Tasks, a[0], body).Data);
            if (Is(method, path, "GET api/v2/project/*/task/*", out a)) return WithTask(account, a[1], t => Ok(t.Data));
            if (Is(method, path, "POST api/v2/project/*/task/*/assign", out a))
            {
                return WithTask(account, a[1], t =>
                {
                    var assignee = (string)body?["assignee"];
                    t.Data["assignee"] = assignee == "-1" ? null : assignee;
                    Touch(t);
                    return Ok(JsonValue.Create(a[1]));
                });
            }
            if (Is(method, path, "GET api/v2/project/*/task/*/comments", out a))
            {
                return Ok(account.Comments.TryGetValue(a[1], out var comments) ? comments.DeepClone() : new JsonArray());
            }
            if (Is(method, path, "POST api/v2/project/*/task/*/comments", out a))
            {
                if (!account.Comments.TryGetValue(a[1], out var comments))
                {
                    account.Comments[a[1]] = comments = new JsonArray();
                }
                comments.Add(body?.DeepClone());
                return Ok(null);
            }
            if (Is(method, path, "POST api/v2/project/*/task/*/attend", out a))
            {
                return WithTask(account, a[1], t =>
                {
                    var invitation = new JsonObject
                    {
                        ["id"] = NewId(), ["projectId"] = a[0], ["taskId"] = a[1], ["title"] = (string)t.Data["title"],
                        ["inviterId"] = userId, ["attendees"] = new JsonObject()
                    };
                    _invitations[(string)invitation["id"]] = invitation;
                    return Ok(JsonValue.Create((string)invitation["id"]));
                });
            }
            if (Is(method, path, "GET api/v2/invitation/*", out a))
            {
                return _invitations.TryGetValue(a[0], out var invitation) ? Ok(invitation) : NotFound("invitation");
            }
            if (Is(method, path, "POST api/v2/invitation/*/echo", out a))
            {
                if (!_invitations.TryGetValue(a[0], out var invitation)) return NotFound("invitation");
                var status = (string)body?["status"];
                if (status != "accepted" && status != "declined")
                {
                    return Error(HttpStatusCode.BadRequest, "bad_status", "status is accepted or declined");
                }
                invitation["attendees"][userId] = status;
                return Ok(invitation);
            }
            if (Is(method, path, "GET api/v2/search/task", out _))
            {
                var key = query("keywords") ?? "";
                return Ok(List(account.Tasks.Values.Where(t => key.Length > 0 && Int(t.Data, "deleted") == 0
                    && (Contains(t.Data, "title", key) || Contains(t.Data, "content", key)))));
            }
            if (Is(method, path, "GET api/v2/batch/check/*", out a))
            {
                var checkPoint = long.Parse(a[0]);
                var changed = account.Tasks.Values.Where(t => t.Modified > checkPoint).ToList();
                return Ok(new JsonObject
                {
                    ["checkPoint"] = _checkPoint,
                    ["syncTaskBean"] = new JsonObject
                    {
                        ["Add"] = List(changed.Where(t => t.Created > checkPoint)),
                        ["Update"] = List(changed.Where(t => t.Created <= checkPoint))
                    },
                    ["projects"] = List(account.Projects.Values.Where(p => p.Modified > checkPoint))
                });
            }
            if (Is(method, path, "POST api/v2/column/batch", out _)) return Ok(ColumnBatch(account, body));
            if (Is(method, path, "GET api/v2/column/project/*", out a))
            {
                return Ok(List(account.Columns.Values.Where(c => (string)c.Data["projectId"] == a[0])));
            }
            if (Is(method, path, "PUT api/v2/project/*", out a)) return Ok(Save(account.Projects, a[0], body).Data);
            if (Is(method, path, "DELETE api/v2/projectGroup/*", out a))
            {
                foreach (var project in account.Projects.Values.Where(p => (string)p.Data["groupId"] == a[0]))
                {
                    project.Data["groupId"] = "NONE";
                    Touch(project);
                }
                return Ok(null);
            }
            if (Is(method, path, "DELETE api/v2/trash/empty", out _))
            {
                foreach (var id in account.Tasks.Where(p => Int(p.Value.Data, "deleted") != 0).Select(p => p.Key).ToList())
                {
                    account.Tasks.Remove(id);
                }
                return Ok(null);
            }
            return NotFound("path");
        }

        /// <summary>
        /// One account per third-party identity (the open id, else the access token, else the code),
        /// with a numeric user id, as the program keeps them. Each sign-in gives a new token.
        /// </summary>
        private Reply ThirdSignon(JsonNode body)
        {
            var mode = (string)body?["mode"];
            var identity = new[] { "openId", "accessToken", "code" }.Select(k => (string)body?[k]).FirstOrDefault(v => !string.IsNullOrEmpty(v));
            if (string.IsNullOrEmpty(mode) || identity == null)
            {
                return Error(HttpStatusCode.BadRequest, "bad_sign_on", "mode and an identity are needed");
            }
            if (!_thirdIdentities.TryGetValue(mode + ":" + identity, out var userId))
            {
                userId = (++_lastUserId).ToString();
                _thirdIdentities[mode + ":" + identity] = userId;
                _accounts[userId] = new Account();
            }
            var token = NewId();
            _tokens[token] = userId;
            return Ok(new JsonObject
            {
                ["userId"] = userId, ["username"] = userId, ["name"] = mode.Substring(mode.IndexOf('_') + 1),
                ["token"] = token, ["inboxId"] = "inbox" + userId, ["pro"] = false
            });
        }

        /// <summary>
        /// Stand-in for the sign-in service's open id: one fixed id per access token.
        /// </summary>
        private static Reply OpenId(string accessToken)
        {
            if (string.IsNullOrEmpty(accessToken)) return Error(HttpStatusCode.BadRequest, "bad_token", "access_token is needed");
            var hash = SHA256.HashData(Encoding.UTF8.GetBytes(accessToken));
            return Ok(JsonValue.Create(Convert.ToHexString(hash, 0, 16)));
        }

        /// <summary>
        /// Applies added and updated columns and deletes the ids in "Deleted" (an id it doesn't
        /// have counts as deleted); "Id2etag" gives each applied id its new etag.
        /// </summary>
        private JsonObject ColumnBatch(Account account, JsonNode body)
        {
            var id2etag = new JsonObject();
            foreach (var column in new[] { "Add", "Update" }.SelectMany(k => body?[k]?.AsArray() ?? new JsonArray()))
            {
                var id = (string)column?["id"];
                if (!string.IsNullOrEmpty(id))
                {
                    id2etag[id] = (string)Save(account.Columns, id, column).Data["etag"];
                }
            }
            foreach (var id in (body?["Deleted"]?.AsArray() ?? new JsonArray()).Select(n => (string)n).Where(n => n != null))
            {
                account.Columns.Remove(id);
                id2etag[id] = NewEtag();
            }
            return new JsonObject { ["Id2etag"] = id2etag };
        }

        private Entry Save(Dictionary<string, Entry> store, string id, JsonNode body)
        {
            var data = body?.AsObject().DeepClone().AsObject() ?? throw new FormatException("a JSON object is needed");
            data["id"] = id;
            if (!store.TryGetValue(id, out var entry))
            {
                entry = new Entry { Created = _checkPoint + 1 };
                store[id] = entry;
            }
            entry.Data = data;
            Touch(entry);
            return entry;
        }

        private void Touch(Entry entry)
        {
            entry.Modified = ++_checkPoint;
            entry.Data["etag"] = NewEtag();
        }

        private static Reply WithTask(Account account, string taskId, Func<Entry, Reply> then)
        {
            return account.Tasks.TryGetValue(taskId, out var task) ? then(task) : NotFound("task");
        }

        /// <summary>
        /// Matches "METHOD a/b/*" against the request; each * is given back in <paramref name="args"/>.
        /// </summary>
        private static bool Is(string method, string[] path, string pattern, out string[] args)
        {
            var parts = pattern.Split(' ');
            var segments = parts[1].Split('/');
            args = null;
            if (method != parts[0] || segments.Length != path.Length) return false;
            var found = new List<string>();
            for (var i = 0; i < segments.Length; i++)
            {
                if (segments[i] == "*") found.Add(path[i]);
                else if (segments[i] != path[i]) return false;
            }
            args = found.ToArray();
            return true;
        }

        private static JsonArray List(IEnumerable<Entry> entries)
        {
            return new JsonArray(entries.Select(e => (JsonNode)e.Data.DeepClone()).ToArray());
        }

        private static int Int(JsonObject data, string key)
        {
            return data[key] is JsonValue value && value.TryGetValue(out int number) ? number : 0;
        }

        private static bool Contains(JsonObject data, string key, string text)
        {
            return data[key] is JsonValue value && value.TryGetValue(out string s) && s.Contains(text, StringComparison.OrdinalIgnoreCase);
        }

        private static string NewId() => Guid.NewGuid().ToString("N");

        private static string NewEtag() => Guid.NewGuid().ToString("N").Substring(0, 8);

        private static Reply Ok(JsonNode body) => new Reply(HttpStatusCode.OK, body);

        private static Reply NotFound(string what) => Error(HttpStatusCode.NotFound, "not_found", "no such " + what);

        private static Reply Error(HttpStatusCode status, string code, string message)
        {
            return new Reply(status, new JsonObject { ["errorCode"] = code, ["errorMessage"] = message });
        }

        private sealed class Account
        {
            public readonly Dictionary<string, Entry> Tasks = new Dictionary<string, Entry>();
            public readonly Dictionary<string, Entry> Projects = new Dictionary<string, Entry>();
            public readonly Dictionary<string, Entry> Columns = new Dictionary<string, Entry>();
            public readonly Dictionary<string, JsonArray> Comments = new Dictionary<string, JsonArray>();
            public readonly Dictionary<string, byte[]> Files = new Dictionary<string, byte[]>();
        }

        /// <summary>
        /// A stored object with the check points at which it was added and last changed.
        /// </summary>
        private sealed class Entry
        {
            public JsonObject Data;
            public long Created;
            public long Modified;
        }

        private sealed class Reply
        {
            public readonly HttpStatusCode Status;
            public readonly JsonNode Body;

            public Reply(HttpStatusCode status, JsonNode body)
            {
                Status = status;
                Body = body;
            }
        }
    }
}
