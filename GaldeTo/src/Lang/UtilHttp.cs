/*
 * Static helpers send GET, POST, PUT and DELETE requests through a caller-supplied HttpClient and
 * turn the responses into typed results, booleans or a line stream. Most typed calls go through
 * ToJsonResult, which reads the body with ToStringResponseAsync. A success status is deserialized
 * with UtilJson, and any other status becomes an ApiException carrying an ApiError built by
 * ToApiError. The *SuccessAsync variants map a 500 with an "errorCode" body to an exception and
 * any other status to a boolean. FixContent and FixFileName rewrite multipart file names on an
 * outgoing request, separately from the send helpers.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace GaldeTo.Lang
{
    public class UtilHttp
    {
        #region Get

        // 服务器错误处理
        public static async Task<T> SendFileAsync<T>(HttpClient http, string uri, params (string path, string filename)[] files)
        {
            // Each file is opened from its path, but the part is named after the given filename.
            // Every part shares the form field "file".
            using (var http_body = new MultipartFormDataContent())
            {
                foreach (var (path, filename) in files)
                {
                    http_body.Add(new StreamContent(File.OpenRead(path)), "file", Path.GetFileName(filename));
                }

                using (HttpResponseMessage response = await http.PostAsync(uri, http_body))
                {
                    // Awaiting inside the using blocks keeps the request content and the response
                    // alive until the body has been read and converted.
                    return await ToJsonResult<T>(response);
                }
            }
        }


        // 服务器错误处理
        public static async Task<T> PostFormAsync<T>(HttpClient http, string uri, params (string name, string value, bool file)[] param)
        {
            using (var http_body = new MultipartFormDataContent())
            {
                foreach (var (name, value, file) in param)
                {
                    // When the flag is set, value is a path: it supplies both the stream and the
                    // sent file name. Otherwise value is sent as a text part labelled
                    // application/json.
                    if (file)
                        http_body.Add(new StreamContent(File.OpenRead(value)), name, Path.GetFileName(value));
                    else
                        http_body.Add(new StringContent(value, Encoding.UTF8, "application/json"), name);
                }

                using (HttpResponseMessage response = await http.PostAsync(uri, http_body))
                {
                    return await ToJsonResult<T>(response);
                }
            }
        }


        // 服务器错误处理(返回body)
        public static async Task<string> GetAsync(HttpClient http, string uri)
        {
            using (HttpResponseMessage response = await http.GetAsync(uri))
            {
                // The status code is not checked here, so an error body is returned the same way
                // as a success body.
                var bodyResponse = await ToStringResponseAsync(response);
                return bodyResponse.Content;
            }
        }

        // 服务器错误处理(返回body)
        public static async Task<T> GetJsonAsync<T>(HttpClient http, string uri)
        {
            using (HttpResponseMessage response = await http.GetAsync(uri))
            {
                return await ToJsonResult<T>(response);
            }
        }

        // 服务器错误情况下, 状态码返回500, 具体错误信息放body, 如果类型不匹配直接抛出异常
        // 目前API都是这样处理
        public static async Task<bool> GetSuccessAsync(HttpClient http, string uri)
        {
            using (HttpResponseMessage response = await http.GetAsync(uri))
            {
                // Example: a 500 whose body contains "errorCode" throws ApiException, a 500 with
                // any other body returns false, 200 returns true, and 204 or 404 returns false.
                if (response.StatusCode == HttpStatusCode.InternalServerError)
                {
                    var resp = await ToStringResponseAsync(response);
                    if (resp?.Content != null && resp.Content.Contains("errorCode"))
                    {
                        // errorCode and errorMessage
                        throw new ApiException(ToApiError(resp));
                    }

                    return false;
                }

                return response.StatusCode == HttpStatusCode.OK;
            }
        }

        #endregion

        #region Post

        // 服务器错误情况下, 状态码返回500, 具体错误信息放body, 如果类型不匹配直接抛出异常
        // 目前API都是这样处理
        public static async Task<bool> PostJsonSuccessAsync(HttpClient http, string uri, string jsonStr)
        {
            // Same status handling as GetSuccessAsync, applied to a JSON POST.
            using (var body = new StringContent(jsonStr, Encoding.UTF8, "application/json"))
            {
                using (HttpResponseMessage response = await http.PostAsync(uri, body))
                {
                    if (response.StatusCode == HttpStatusCode.InternalServerError)
                    {
                        var resp = await ToStringResponseAsync(response);
                        if (resp?.Content != null && resp.Content.Contains("errorCode"))
                        {
                            // errorCode and errorMessage
                            throw new ApiException(ToApiError(resp));
                        }

                        return false;
                    }

                    return response.StatusCode == HttpStatusCode.OK;
                }
            }
        }


        public static async Task<T> PostJsonStrAsync<T>(HttpClient http, string uri, string jsonStr)
        {
            using (var body = new StringContent(jsonStr, Encoding.UTF8, "application/json"))
            {
                using (HttpResponseMessage response = await http.PostAsync(uri, body))
                {
                    return await ToJsonResult<T>(response);
                }
            }
        }

        /// <summary>
        /// The returned task completes once the response headers arrive and the background reader
        /// has started. Lines then reach the collection asynchronously, so the caller should
        /// consume until the collection is marked complete. A non-OK status prints the body,
        /// completes the collection and returns without throwing. A send failure also completes the
        /// collection and rethrows.
        /// </summary>
        public static async Task PostJsonStreamAsync(HttpClient http, string uri, string jsonStr, BlockingCollection<string> collection, CancellationToken? ct)
        {
            using (var body = new StringContent(jsonStr, Encoding.UTF8, "application/json"))
            using (var request = new HttpRequestMessage(HttpMethod.Post, uri))
            {
                request.Content = body;
                HttpResponseMessage response = null;
                try
                {
                    // ResponseHeadersRead lets the body be read as a stream while it is still
                    // arriving, instead of being buffered first.
                    response = await http.SendAsync(request, HttpCompletionOption.ResponseHeadersRead);
                    if (response.StatusCode != HttpStatusCode.OK)
                    {
                        Console.WriteLine(await response.Content.ReadAsStringAsync());
                        collection.CompleteAdding();
                        response.Dispose();
                        return;
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine(e);
                    collection.CompleteAdding();
                    response?.Dispose();
                    throw;
                }

                // This task is not awaited. It owns the response from here on and disposes it when
                // reading ends.
                Task.Run(async () =>
                {
                    try
                    {
                        using (Stream stream = await response.Content.ReadAsStreamAsync())
                        using (StreamReader reader = new StreamReader(stream))
                        {
                            string line;
                            while ((line = await reader.ReadLineAsync()) != null)
                            {
                                // Cancellation is checked only between lines, so a read that is
                                // waiting for the next line is not interrupted.
                                if (ct is { IsCancellationRequested: true})
                                    break;
                                collection.Add(line);
                            }
                        }
                    }
                    finally
                    {
                        response?.Dispose();
                        // Completing in finally means consumers stop waiting even if reading
                        // throws or is cancelled.
                        collection.CompleteAdding();
                    }
                });
            }
        }

        #endregion

        #region Put

        // 服务器错误情况下, 状态码返回500, 具体错误信息放body, 如果类型不匹配直接抛出异常
        // 目前API都是这样处理
        public static async Task<bool> PutJsonSuccessAsync(HttpClient http, string uri, string jsonStr)
        {
            // Same status handling as GetSuccessAsync, applied to a JSON PUT.
            using (var body = new StringContent(jsonStr, Encoding.UTF8, "application/json"))
            {
                using (HttpResponseMessage response = await http.PutAsync(uri, body))
                {
                    if (response.StatusCode == HttpStatusCode.InternalServerError)
                    {
                        var resp = await ToStringResponseAsync(response);
                        if (resp?.Content != null && resp.Content.Contains("errorCode"))
                        {
                            // errorCode and errorMessage
                            throw new ApiException(ToApiError(resp));
                        }

                        return false;
                    }

                    return response.StatusCode == HttpStatusCode.OK;
                }
            }
        }

        public static async Task<T> PutJsonStrAsync<T>(HttpClient http, string uri, string jsonStr)
        {
            using (var body = new StringContent(jsonStr, Encoding.UTF8, "application/json"))
            {
                using (HttpResponseMessage response = await http.PutAsync(uri, body))
                {
                    return await ToJsonResult<T>(response);
                }
            }
        }

        #endregion

        #region Delete

        public static async Task<bool> DeleteAsync(HttpClient http, string uri)
        {
            using (HttpResponseMessage response = await http.DeleteAsync(uri))
            {
                // Any 2xx status counts as success, unlike the *SuccessAsync helpers, which
                // require exactly 200.
                return response.IsSuccessStatusCode;
            }
        }

        public static async Task<bool> DeleteJsonAsync(HttpClient http, string uri, string jsonStr)
        {
            using (var body = new StringContent(jsonStr, Encoding.UTF8, "application/json"))
            using (var request = new HttpRequestMessage(HttpMethod.Delete, uri) { Content = body })
            using (HttpResponseMessage response = await http.SendAsync(request))
            {
                return response.IsSuccessStatusCode;
            }
        }

        #endregion

        private static async Task<T> ToJsonResult<T>(HttpResponseMessage response)
        {
            HttpResponse<string> resp = await ToStringResponseAsync(response);

            // Any non-success status throws, whatever its body holds, so callers of the typed
            // helpers get either a value or an ApiException.
            if (resp.IsSuccessStatusCode)
            {
                return UtilJson.DeserializeObject<T>(resp.Content);
            }

            // errorCode and errorMessage
            throw new ApiException(ToApiError(resp));
        }

        private static ApiError ToApiError(HttpResponse<string> response)
        {
            try
            {
                // StatusCode is set only when deserialization returns an object. A body that fails
                // to parse falls to the catch and is kept whole as ErrorMessage, with StatusCode
                // left at its default.
                ApiError ret = UtilJson.DeserializeObject<ApiError>(response.Content);
                if (ret != null)
                {
                    ret.StatusCode = response.StatusCode;
                }

                return ret;
            }
            catch (Exception)
            {
                return new ApiError { ErrorMessage = response.Content };
            }
        }

        /// <summary>
        /// The status is captured before the content is disposed. After this call the response body
        /// cannot be read again.
        /// </summary>
        public static async Task<HttpResponse<string>> ToStringResponseAsync(HttpResponseMessage response)
        {
            HttpStatusCode statusCode = response.StatusCode;
            using (HttpContent content = response.Content)
            {
                string str = await content.ReadAsStringAsync();
                return new HttpResponse<string>(statusCode, str);
            }
        }

        /// <summary>
        /// Returns an empty string after saving the body to filename, or the response text when the
        /// status is not 200. FileMode.Create overwrites an existing file.
        /// </summary>
        public static async Task<string> GetFile(HttpClient http, string uri, string filename)
        {
            using (HttpResponseMessage response = await http.GetAsync(uri))
            {
                if (response.StatusCode != HttpStatusCode.OK)
                {
                    return await response.Content.ReadAsStringAsync();
                }
                using (Stream contentStream = await response.Content.ReadAsStreamAsync())
                using (Stream stream = new FileStream(filename, FileMode.Create, FileAccess.Write, FileShare.ReadWrite, 10000000, true))
                {
                    await contentStream.CopyToAsync(stream);
                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// Only multipart content is touched. Other request content is left as is.
        /// </summary>
        public static void FixContent(HttpRequestMessage request)
        {
            if (request.Content is MultipartFormDataContent content)
            {
                foreach (var item in content)
                {
                    FixFileName(item);
                }
            }
        }

        private static void FixFileName(HttpContent content)
        {
            HttpContentHeaders header = content.Headers;
            ContentDispositionHeaderValue disposition = header.ContentDisposition;
            if (disposition == null)
            {
                return;
            }

            string filename = disposition.FileName;
            if (string.IsNullOrEmpty(filename))
            {
                return;
            }

            // The header is rebuilt only when UtilString.ToUtf8 changes the name. Unchanged names
            // and parts without a disposition or file name keep their original header.
            string encode = UtilString.ToUtf8(filename);
            if (filename.Equals(encode))
            {
                return;
            }

            UtilLog.Info("FixFileName: " + filename + " = utf8 => " + encode);
            // The typed header is cleared first so that the raw value added next is the only
            // Content-Disposition. The raw value keeps the disposition type and part name and
            // swaps in the converted file name.
            header.ContentDisposition = null;
            header.Add("Content-Disposition", disposition.DispositionType + "; name=\"" + disposition.Name + "\"; filename=\"" + encode + "\"");
        }
    }
}
