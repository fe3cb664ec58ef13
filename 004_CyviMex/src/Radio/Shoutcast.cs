using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace CyviMex.Radio
{
    /// <summary>
    /// SHOUTcast のディレクトリ（ジャンル → サブジャンル → 局）
    /// </summary>
    public class Shoutcast
    {
        public static string imageUrl = "https://www.shoutcast.com/favicon.ico";

        /// <summary>
        /// 局 ID を付けると、その局のストリームを載せた xspf プレイリスト
        /// </summary>
        public static string tuneinUrl = "http://yp.shoutcast.com/sbin/tunein-station.xspf?id=";

        /// <summary>
        /// SHOUTcast ディレクトリ API の開発者キー
        /// </summary>
        private const string devKey = "YOUR_SHOUTCAST_DEV_KEY";
        private const string urlPrimaryGenre = "http://api.shoutcast.com/genre/primary?k={0}&f=xml";
        private const string urlSecondaryGenre = "http://api.shoutcast.com/genre/secondary?parentid={1}&k={0}&f=xml";
        private const string urlStations = "http://api.shoutcast.com/legacy/genresearch?k={0}&genre={1}";
        private const string urlYellowPages = "http://yp.shoutcast.com";

        public class Genre
        {
            public string Id { get; set; }
            public string Name { get; set; }
        }

        public class Station
        {
            public string Id { get; set; }
            public string Name { get; set; }
            /// <summary>
            /// 再生用の m3u プレイリストの URL
            /// </summary>
            public string m3u { get; set; }
        }

        public async Task<IEnumerable<Genre>> GetGenresSync()
        {
            XDocument doc = await Load(string.Format(urlPrimaryGenre, devKey));
            return ReadGenres(doc);
        }

        public async Task<IList<Genre>> GetSubGenresSync(string parentId)
        {
            XDocument doc = await Load(string.Format(urlSecondaryGenre, devKey, Uri.EscapeDataString(parentId)));
            return ReadGenres(doc).ToList();
        }

        /// <summary>
        /// ジャンル名で局を探す。m3u は応答の tunein の base-m3u に局 ID を付けたもの。
        /// </summary>
        public async Task<IEnumerable<Station>> GetStationsSync(string genre)
        {
            XDocument doc = await Load(string.Format(urlStations, devKey, Uri.EscapeDataString(genre)));
            XElement tunein = doc.Descendants("tunein").FirstOrDefault();
            string baseM3u = tunein == null ? "/sbin/tunein-station.m3u" : (string)tunein.Attribute("base-m3u");
            return doc.Descendants("station").Select(s => new Station
            {
                Id = (string)s.Attribute("id"),
                Name = (string)s.Attribute("name"),
                m3u = urlYellowPages + baseM3u + "?id=" + (string)s.Attribute("id")
            }).ToList();
        }

        private static IEnumerable<Genre> ReadGenres(XDocument doc)
        {
            return doc.Descendants("genre").Select(g => new Genre { Id = (string)g.Attribute("id"), Name = (string)g.Attribute("name") }).ToList();
        }

        private static async Task<XDocument> Load(string url)
        {
            using (WebClient client = new WebClient())
            {
                client.Encoding = System.Text.Encoding.UTF8;
                return XDocument.Parse(await client.DownloadStringTaskAsync(url));
            }
        }
    }
}
