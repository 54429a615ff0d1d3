using System;
using System.IO;
using System.Text;

namespace gartaVia.Framework.Lang
{
    public class UtilString
    {
        /// <summary>
        /// 转成ascii可解决Content-Disposition文件名乱码的问题
        ///
        /// 由于 Content-Disposition filename= 不支持纯 utf-8 编码，
        /// 所以简单作法是将非ascii码的中文文件名转为 byte(n) => char(n) 的方式编码
        /// </summary>
        /// <param name="file"></param>
        /// <returns></returns>
        public static string ToFilenameUtf8(string file)
        {
            if (string.IsNullOrEmpty(file)) return (file);

            var fileName = Path.GetFileName(file);
            // Quotes become %22 so the name cannot end the quoted filename= value early. Any
            // directory part is dropped before encoding.
            if (!string.IsNullOrEmpty(fileName)) return ToUtf8(fileName.Replace("\"", "%22"));
            return fileName;
        }

        /// <summary>
        /// byte(n) => char(n) 方式编码
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public static string ToUtf8(string text)
        {
            // Each UTF-8 byte becomes one char of the same value. ASCII comes back unchanged,
            // while "é" (bytes 0xC3 0xA9) becomes two chars.
            return string.IsNullOrEmpty(text) ? text : ToUtf8(Encoding.UTF8.GetBytes(text));
        }

        /// <summary>
        /// utf-8 bytes to char(n)
        /// </summary>
        public static string ToUtf8(byte[] bytes)
        {
            if (bytes == null) return null;
            if (bytes.Length == 0) return "";

            // Capacity equals the byte count, which is exactly the output length.
            var result = new StringBuilder(bytes.Length);
            foreach (var b in bytes)
                result.Append((char) b);
            return result.ToString();
        }
    }
}
