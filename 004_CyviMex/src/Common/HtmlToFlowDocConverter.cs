using System.Net;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Documents;

namespace CyviMex.Common
{
    /// <summary>
    /// 番組説明の HTML を FlowDocument にする。段落・改行・リンク・太字を写し、他のタグは文字だけ残す。
    /// </summary>
    public class HtmlToFlowDocConverter
    {
        public object Convert(string html)
        {
            FlowDocument doc = new FlowDocument();
            if (string.IsNullOrEmpty(html)) return doc;
            string text = Regex.Replace(html, @"</\s*(p|div|li|h\d)\s*>", "\n\n", RegexOptions.IgnoreCase);
            foreach (string block in Regex.Split(text, @"\n\s*\n"))
            {
                if (string.IsNullOrWhiteSpace(block)) continue;
                Paragraph paragraph = new Paragraph();
                // Tokens: <br>, <a href="...">text</a>, <b>text</b> / <strong>text</strong>, other tags, text
                foreach (Match m in Regex.Matches(block, @"<\s*br\s*/?\s*>|<a\s[^>]*href\s*=\s*[""']([^""']*)[""'][^>]*>(.*?)</a\s*>|<(b|strong)\b[^>]*>(.*?)</\3\s*>|<[^>]*>|[^<]+", RegexOptions.IgnoreCase | RegexOptions.Singleline))
                {
                    string token = m.Value;
                    if (Regex.IsMatch(token, @"^<\s*br", RegexOptions.IgnoreCase))
                    {
                        paragraph.Inlines.Add(new LineBreak());
                    }
                    else if (m.Groups[1].Success)
                    {
                        Hyperlink link = new Hyperlink(new Run(Decode(m.Groups[2].Value)));
                        try { link.NavigateUri = new System.Uri(WebUtility.HtmlDecode(m.Groups[1].Value)); } catch (System.UriFormatException) { }
                        paragraph.Inlines.Add(link);
                    }
                    else if (m.Groups[3].Success)
                    {
                        paragraph.Inlines.Add(new Bold(new Run(Decode(m.Groups[4].Value))));
                    }
                    else if (!token.StartsWith("<"))
                    {
                        paragraph.Inlines.Add(new Run(WebUtility.HtmlDecode(token.Replace("\r", "").Replace("\n", ""))));
                    }
                }
                doc.Blocks.Add(paragraph);
            }
            return doc;
        }

        private static string Decode(string html)
        {
            return WebUtility.HtmlDecode(Regex.Replace(html, @"<[^>]*>", ""));
        }
    }
}
