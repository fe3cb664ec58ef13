using CyviMex.Radio;
using System;
using System.IO;
using System.Net;
using System.Threading.Tasks;

namespace CyviMex.Common
{
    static class CoverImage
    {
        /// <summary>
        /// 放送局のロゴをジャケット画像として一時フォルダにダウンロードし、そのパスを返す。
        /// ロゴの分からない局や失敗したときは空文字。
        /// </summary>
        public static async Task<string> GetRadioStationLogo(string service, string station)
        {
            string url = "";
            switch (service)
            {
                case RadioStationNames.Radiko:
                case RadioStationNames.RadikoTimeFree:
                    url = string.Format(RadikoInfo.logoUrl, station);
                    break;
                default:
                    foreach (RadioStation s in Others.GetStationCollection())
                    {
                        if (s.Service == service) url = s.Image;
                    }
                    break;
            }
            if (string.IsNullOrEmpty(url)) return "";
            try
            {
                string path = Path.GetTempPath() + @"CyviMex\logo_" + service + "_" + Share.SpecialChars.Delete(station) + Path.GetExtension(new Uri(url).AbsolutePath);
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                using (WebClient client = new WebClient())
                {
                    await client.DownloadFileTaskAsync(url, path);
                }
                return path;
            }
            catch (Exception e)
            {
                ErrorLogs.Write(e, "CyviMex.Common.CoverImage.GetRadioStationLogo");
                return "";
            }
        }
    }
}
