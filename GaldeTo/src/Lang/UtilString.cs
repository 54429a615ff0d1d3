/*
 * Converts a path's file name into a string holding one char per UTF-8 byte, after replacing
 * double quotes with %22. ToFilenameUtf8 strips the directory and the quotes, the string overload
 * of ToUtf8 encodes the text, and the byte overload widens each byte to a char.
 */
namespace GaldeTo.Lang
{
    using System;
    using System.IO;
    using System.Text;

    #region UtilString
    /// <summary>
    /// String转换工具类
    /// </summary>
    public class UtilString
    {
        /// <summary>
        /// 返回文件名，以%22码替换半角双引号，并utf8编码
        /// </summary>
        /// <param name="file">文件路径或文件名</param>
        /// <returns>UTF8格式文件名</returns>
        public static string ToFilenameUtf8(string file)
        {
            #region 空文本
            if (string.IsNullOrEmpty(file))
            {
                return file;
            }
            #endregion

            // A path ending in a separator gives an empty name, which is returned unchanged.
            var fileName = Path.GetFileName(file);
            if (!string.IsNullOrEmpty(fileName))
            {
                // %22 is plain ASCII, so encoding keeps it as three one-byte chars.
                return ToUtf8(fileName.Replace("\"", "%22"));
            }
            return fileName;
        }

        #region ToUtf8
        /// <summary>
        /// 转换utf-8编码
        /// </summary>
        /// <param name="text">文本</param>
        /// <returns>UTF8格式</returns>
        public static string ToUtf8(string text)
        {
            if (!string.IsNullOrEmpty(text))
            {
                return ToUtf8(Encoding.UTF8.GetBytes(text));
            }
            return text;
        }

        /// <summary>
        /// 转换utf-8编码
        /// </summary>
        /// <param name="bytes">数据</param>
        /// <returns>UTF8格式</returns>
        public static string ToUtf8(byte[] bytes)
        {
            #region 空文本
            // Null gives null and an empty array gives "", so the two cases stay distinct.
            if (bytes == null)
            {
                return null;
            }
            if (bytes.Length == 0)
            {
                return "";
            }
            #endregion

            StringBuilder sb = new StringBuilder(bytes.Length);

            //必须byte转char，不能直接转string
            foreach (var b in bytes)
            {
                // Each byte becomes a char of equal value, not decoded text: "é" encodes to 0xC3
                // 0xA9 and yields the two chars U+00C3 U+00A9.
                sb.Append((char)b);
            }
            return sb.ToString();
        }
        #endregion
    }
    #endregion
}
