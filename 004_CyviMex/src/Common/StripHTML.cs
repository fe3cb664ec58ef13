using System.Net;
using System.Text.RegularExpressions;

namespace CyviMex.Common
{
    static class StripHTML
    {
        /// <summary>
        /// HTML のタグを取り除き、改行タグは改行に、文字参照は文字に戻す
        /// </summary>
        public static string FromString(string html)
        {
            if (string.IsNullOrEmpty(html)) return "";
            string text = Regex.Replace(html, @"<\s*br\s*/?\s*>|</\s*p\s*>", "\n", RegexOptions.IgnoreCase);
            text = Regex.Replace(text, @"<[^>]*>", "");
            return WebUtility.HtmlDecode(text).Trim();
        }
    }
}
