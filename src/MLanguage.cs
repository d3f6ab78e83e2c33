using System.Globalization;

namespace SBoxTool
{
    /// <summary>
    /// 多语言：用户界面语言为中文时显示中文，否则显示英文
    /// </summary>
    static class MLanguage
    {
        /// <summary>
        /// 当前是否为中文（zh-*）
        /// </summary>
        public static bool IsChinese = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName == "zh";

        /// <summary>
        /// 按当前语言返回中文或英文
        /// </summary>
        public static string Switch(string chinese, string english)
        {
            return IsChinese ? chinese : english;
        }
    }
}
