/*
 * Pairs an HTTP status code with a typed body. IsSuccessStatusCode treats 200 through 299 as
 * success, so 204 succeeds and 304 does not.
 */
using Newtonsoft.Json;
using System.Net.Http;

using System.Net;

using HTTP = System.Net.Http;

namespace GaldeTo.Lang
{
    public class HttpResponse<T>
    {
        public HttpStatusCode StatusCode { get; }
        public T Content { get; }

        public HttpResponse(HttpStatusCode statusCode, T content)
        {
            StatusCode = statusCode;
            Content = content;
        }

        public bool IsSuccessStatusCode
        {
            get
            {
                int statusCode = (int)StatusCode;
                return statusCode >= 200 && statusCode <= 299;
            }
        }
    }
}
