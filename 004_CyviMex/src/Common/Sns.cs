using System;

namespace CyviMex.Common
{
    /// <summary>
    /// SNS の共有ページを既定のブラウザで開く
    /// </summary>
    static class Sns
    {
        private static string ShareText = "らじれこ";

        public static void OpenTwitter()
        {
            WebBrowser.Open("https://twitter.com/intent/tweet?text=" + Uri.EscapeDataString(ShareText) + "&url=" + Uri.EscapeDataString(Constants.UrlCyviMexWeb));
        }

        public static void OpenLineGood()
        {
            WebBrowser.Open("https://social-plugins.line.me/lineit/share?url=" + Uri.EscapeDataString(Constants.UrlCyviMexWeb));
        }

        public static void OpenFaceBookShare()
        {
            WebBrowser.Open("https://www.facebook.com/sharer/sharer.php?u=" + Uri.EscapeDataString(Constants.UrlCyviMexWeb));
        }
    }
}
