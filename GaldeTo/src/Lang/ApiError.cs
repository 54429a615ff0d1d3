/*
 * Holds an error reported by the HTTP helpers. ToApiError fills it from a JSON body and then sets
 * StatusCode. TraceId, Code and Msg each fall back to ErrorId, ErrorCode or ErrorMessage while
 * their own field is unset.
 */
using System.Net;

namespace GaldeTo.Lang
{
    public class ApiError
    {
        private string _traceId;
        private string _code;
        private string _msg;

        // set by http response code
        public HttpStatusCode StatusCode { get; set; }

        public string ErrorId { get; set; }
        public string ErrorCode { get; set; }
        public string ErrorMessage { get; set; }
        public object Data { get; set; }

        public string TraceId
        {
            get => _traceId ?? ErrorId;
            set => _traceId = value;
        }

        public string Code
        {
            // With Code unset and ErrorCode "E1", Code returns "E1"; assigning null to Code brings
            // the fallback back.
            get => _code ?? ErrorCode;
            set => _code = value;
        }

        public string Msg
        {
            get => _msg ?? ErrorMessage;
            set => _msg = value;
        }

        public override string ToString()
        {
            return "{Code: " + Code + ", Msg: " + Msg + ", ErrorId: " + ErrorId + ", StatusCode: " + StatusCode +
                   ", TraceId: " + TraceId + ", Data: " + Data + " }";
        }
    }
}
