/*
 * Error payload read from HTTP error bodies. Each short-named property (TraceId, Code, Msg)
 * returns its own value when set and otherwise falls back to the long-named one, so bodies using
 * either naming read the same. For example, a body carrying only errorCode "E1" reports Code "E1".
 */
using System.Net;

namespace gartaVia.Framework.Lang
{
    /// 返回错误信息
    ///
    /// 错误码
    ///
    /// 错误描述
    ///
    /// 错误ID号
    ///
    /// 返回数据
    public class ApiError
    {
        /// <summary>
        /// Null until the matching short-named setter runs; null means fall back to the long-named
        /// property.
        /// </summary>
        private string _traceId;

        private string _code;

        private string _msg;

        /// <summary>
        /// 错误状态码
        /// </summary>
        public HttpStatusCode StatusCode { get; set; }

        /// <summary>
        /// 错误ID
        /// </summary>
        public string ErrorId { get; set; }

        /// 错误码
        public string ErrorCode { get; set; }

        /// 错误描述
        public string ErrorMessage { get; set; }

        /// <summary>
        /// 返回数据
        /// </summary>
        public object Data { get; set; }

        public string TraceId
        {
            get => _traceId ?? ErrorId;
            set => _traceId = value;
        }

        public string Code
        {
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
            return
                $"{{Code: {Code}, Msg: {Msg}, ErrorId: {ErrorId}, StatusCode: {StatusCode}, TraceId: {TraceId}, Data: {Data} }}";
        }
    }
}
