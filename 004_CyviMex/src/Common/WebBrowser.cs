/*
 * Opens a URL or path with Process.Start; if that fails, it shows an error message with the
 * exception text instead of throwing.
 */
using System;
using System.Diagnostics;

namespace CyviMex.Common
{
    class WebBrowser
    {
        public static void Open(string url)
        {
            try {
                Process.Start(url);
            } catch (Exception e) {
                ErrorMessage.Show("ご利用のパソコンに設定されている標準Webブラウザでホームページを開くことが出来ませんでした。\n" + e.Message);
            }
        }
    }
}
