using System;

namespace SBoxTool
{
    /// <summary>
    /// 字节与字符串的转换
    /// </summary>
    static class StringFormat
    {
        /// <summary>
        /// 从 start 起的 length 个字节转为空格分隔的大写十六进制，如 "A1 B2 C3"
        /// </summary>
        public static string ByteToHexStr(byte[] data, int start, int length)
        {
            return BitConverter.ToString(data, start, length).Replace("-", " ");
        }
    }
}
