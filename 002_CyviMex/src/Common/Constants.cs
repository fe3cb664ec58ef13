/*
 * Holds shared settings locations: a per-user CyviMex folder under local application data, the
 * library database file inside it, and the web and notification feed addresses.
 */
using System;

namespace CyviMex.Common
{
    static class Constants
    {
		/// <summary>
		/// アプリケーションが設定保存に使うディレクトリパス
		/// </summary>
		public static string PathAppDataFolder = System.IO.Path.Combine(
			System.Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "CyviMex\\");

        /// <summary>
        /// ErrorLogs appends its file name straight onto PathAppDataFolder and relies on its
        /// trailing backslash, while this field adds its own separator.
        /// </summary>
        public static string DbFileLibrary = PathAppDataFolder + "\\library.db";
        public static string UrlCyviMexWeb = "https://www.radio-site.example/";
        public static string UrlNotificationRss = "https://www.radio-site.example/category/cyvimex/cyvimex_important/feed/";
        public static string UrlNotificationWeb = "https://www.radio-site.example/info/";
    }
}
