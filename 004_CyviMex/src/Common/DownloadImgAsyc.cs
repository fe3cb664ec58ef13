using System;
using System.IO;
using System.Net;

namespace CyviMex.Common
{
    static class DownloadImgAsyc
    {
        /// <summary>
        /// 画像を保存先へ非同期でダウンロードする（保存先フォルダは作る）
        /// </summary>
        public static async void Async(string url, string path)
        {
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                using (WebClient client = new WebClient())
                {
                    await client.DownloadFileTaskAsync(url, path);
                }
            }
            catch (Exception e)
            {
                ErrorLogs.Write(e, "CyviMex.Common.DownloadImgAsyc.Async");
            }
        }
    }
}
