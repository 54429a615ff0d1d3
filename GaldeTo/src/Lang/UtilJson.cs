using Newtonsoft.Json;
using System;

namespace GaldeTo.Lang
{
    public class UtilJson
    {
        #region T DeserializeObject<T>(string json)

        /// <summary>
        /// 将指定的 JSON 字符串转换为 Object。
        /// </summary>
        /// <typeparam name="T">输出类型</typeparam>
        /// <param name="json">要解析的 JSON 字符串。</param>
        public static T DeserializeObject<T>(string json)
        {
            if (json == null)
            {
                return default;
            }
            return JsonConvert.DeserializeObject<T>(json);
        }
        #endregion
    }
}
