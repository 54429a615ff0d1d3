/*
 * HTTP helpers that upload files, GET, or post a JSON string, then read the whole response as
 * text. A 2xx body is deserialized into the requested type. Any other status turns the body into
 * an ApiError, stamped with the status code and thrown inside ApiException. FixContent separately
 * rewrites multipart file names that contain non-ASCII characters into one char per UTF-8 byte.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace gartaVia.Framework.Lang
{
    public class UtilHttp
    {
        /// <summary>
        /// POST files, from JSON to Class
        /// </summary>
        public static async Task<T> SendFileAsync<T>(HttpClient http, string uri, params string[] files)
        {
            using (var body = new MultipartFormDataContent())
            {
                // Every part shares the form field name "file" and differs only by file name.
                // Disposing the multipart content also disposes the opened streams, including
                // those opened before a later File.OpenRead fails.
                foreach (var file in files)
                    body.Add(new StreamContent(File.OpenRead(file)), "file", Path.GetFileName(file));

                // POST from JSON => Class
                using (var response = await http.PostAsync(uri, body))
                    return await ToJsonResult<T>(response);
            }
        }


        /// <summary>
        /// GET from JSON to Class
        /// </summary>
        public static async Task<T> GetJsonAsync<T>(HttpClient http, string uri)
        {
            // GET from JSON => Class
            using (var response = await http.GetAsync(uri))
                return await ToJsonResult<T>(response);
        }

        /// <summary>
        /// POST from JSON to Class
        /// </summary>
        public static async Task<T> PostJsonStrAsync<T>(HttpClient http, string uri, string jsonStr)
        {
            using (var body = new StringContent(jsonStr, Encoding.UTF8, "application/json"))
            {
                // POST from JSON => Class
                using (var response = await http.PostAsync(uri, body))
                    return await ToJsonResult<T>(response);
            }
        }

        private static async Task<T> ToJsonResult<T>(HttpResponseMessage response)
        {
            var httpResponse = await ToStringResponseAsync(response);
            // A 404 whose body is {"code":"NF","msg":"missing"} throws ApiException with Code "NF"
            // and StatusCode NotFound. A body that is not JSON makes the deserializer throw before
            // any ApiException is built.
            if (httpResponse.IsSuccessStatusCode)
                return UtilJson.DeserializeObject<T>(httpResponse.Content);

            var error = ToApiError(httpResponse);
            throw new ApiException(error);
        }

        private static ApiError ToApiError(HttpResponse<string> response)
        {
            // A null body or a JSON null yields a fresh ApiError, so the status code is still
            // reported.
            var error = UtilJson.DeserializeObject<ApiError>(response.Content) ?? new ApiError();
            error.StatusCode = response.StatusCode;
            return error;
        }

        /// <summary>
        /// Response Content as String
        /// </summary>
        public static async Task<HttpResponse<string>> ToStringResponseAsync(HttpResponseMessage response)
        {
            // The status is read before the content is disposed; the response itself is disposed
            // by the caller's using.
            var statusCode = response.StatusCode;
            using (var content = response.Content)
            {
                var strContent = await content.ReadAsStringAsync();
                return new HttpResponse<string>(statusCode, strContent);
            }
        }

        /// <summary>
        /// 修正 HttpRequestMessage 中 MultipartFormDataContent 的每项 Content
        /// 假如包含非ascii码，可能文件名乱码
        ///
        /// 解决：
        /// filename*#=utf-8''====  不支持的问题
        /// filename*=utf-8''=#$#us  .net 不太支持
        /// </summary>
        /// <param name="request"></param>
        public static void FixContent(HttpRequestMessage request)
        {
            if (request.Content is MultipartFormDataContent multipart)
                foreach (var content in multipart)
                    FixFileName(content);
        }

        private static void FixFileName(HttpContent content)
        {
            var headers = content.Headers;
            var value = headers.ContentDisposition;
            if (value == null) return;

            var fileName = value.FileName;
            if (string.IsNullOrEmpty(fileName)) return;

            var fileName2 = UtilString.ToUtf8(fileName);
            // ToUtf8 turns each UTF-8 byte into one char, so ASCII-only names come back unchanged
            // and need no rewrite, while é becomes the two chars U+00C3 U+00A9.
            if (fileName.Equals(fileName2)) return;

            UtilLog.Info("FixFileName: " + fileName + " = utf8 => " + fileName2);

            // 使用 Name= utf8 替换 fileName= ascii
            headers.ContentDisposition = null;
            // Clearing the typed header first stops Add from creating a second
            // Content-Disposition. Only the type, name and rewritten filename are kept, so any
            // other parameter, such as filename*, is dropped.
            headers.Add("Content-Disposition",
                value.DispositionType + "; name=\"" + value.Name + "\"; filename=\"" + fileName2 + "\"");
        }
    }

    public class HttpResponse<T>
    {
        public HttpStatusCode StatusCode { get; }
        public T Content { get; }

        public HttpResponse(HttpStatusCode statusCode, T content)
        {
            StatusCode = statusCode;
            Content = content;
        }

        /// <summary>
        /// Covers 200 through 299 inclusive: 204 counts as success, 304 does not.
        /// </summary>
        public bool IsSuccessStatusCode => StatusCode >= HttpStatusCode.OK && StatusCode <= (HttpStatusCode) 299;
    }
}
