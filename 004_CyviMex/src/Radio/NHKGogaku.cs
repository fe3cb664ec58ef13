/*
 * Scrapes the language-study pages with regular expressions and an XML list to offer each language
 * as a radio station and its broadcasts as HLS URLs. GetLangListAsync reads the index page into
 * name/link pairs, and GetChanels turns those into RadioStation entries with a favorite flag. For
 * a streaming page, GetPlayerSettingsAsync reads the inline player_settings object, and
 * GetBroadcastListAsync uses its lang, program, listdataflv_url and isLimited values to load the
 * XML broadcast list and build one stream URL per active item. Every fetch catches its own errors,
 * shows a message and returns an empty or partly filled result.
 */
using CyviMex.UI.Pages.Radio;

using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Xml;

using System.Web.Script.Serialization;

namespace CyviMex.Radio
{
    class NHKGogaku
    {
        /// <summary>
        /// Index page from which GetLangListAsync reads the language list.
        /// </summary>
        string Url_index = "https://www2.nhk.or.jp/gogaku/";

        /// <summary>
        /// Builds one station per language, with Id and Ch both "nhkgogaku_" plus the language name
        /// and an empty area. Image ends up holding the language's page link from the index, not a
        /// picture URL. The favorite flag comes from CheckFavRadioStation on a newly created Radio
        /// page object.
        /// </summary>
        public async Task<StationCollection> GetChanels()
        {
            StationCollection Chns = new StationCollection();

            CyviMex.UI.Pages.Radio.Radio RadioPage = new CyviMex.UI.Pages.Radio.Radio();
            List<LangInfo> langs = await GetLangListAsync();
            foreach (var l in langs)
            {
                RadioStation station = new RadioStation();
                RadioStationArea area = new RadioStationArea();
                station.Id = "nhkgogaku_" + l.name;
                station.Ch = "nhkgogaku_" + l.name;
                station.Service = "nhkgogaku";
                station.Name = "NHKゴガク " + l.name;
                station.Image = "";
                area.Id = "";
                area.Name = "";
                station.Area = area;

                station.Image = l.url;

                station.fav = RadioPage.CheckFavRadioStation(station.Service, station.Area.Id, station.Id, station.Name, station.Image);

                Chns.Add(station);
            }

            return Chns;
        }

        public class LangInfo
        {
            public string name { get; set; }
            public string url { get; set; }
        }

        /// <summary>
        /// Takes the first indexMainList div only up to its first closing div tag, then reads every
        /// list item in it. For each item the dt text with tags removed becomes the name, and the
        /// href of the first link inside the dt, quoted or bare, becomes the url. An item without a
        /// dt or link still gets added, with empty strings.
        /// </summary>
        public async Task<List<LangInfo>> GetLangListAsync()
        {
            List<LangInfo> Langs = new List<LangInfo>();
            try
            {
                using (WebClient wc = new WebClient())
                {
                    wc.Encoding = Encoding.UTF8;
                    string html = await wc.DownloadStringTaskAsync(Url_index);

                    Regex ulr = new Regex(@"<div id=""indexMainList"">.*?</div>", RegexOptions.IgnoreCase | RegexOptions.Singleline);
                    Match ulm = ulr.Match(html);

                    Regex ilr = new Regex(@"<li>.*?</li>", RegexOptions.IgnoreCase | RegexOptions.Singleline);
                    foreach (Match lim in ilr.Matches(ulm.Value))
                    {
                        Regex dtr = new Regex(@"<dt>.*?</dt>", RegexOptions.IgnoreCase | RegexOptions.Singleline);
                        Match dtm = dtr.Match(lim.Value);
                        var dt = RemoveTags(dtm.Value);

                        Regex anr = new Regex(@"<a\s+[^>]*href\s*=\s*(?:(?<quot>[""'])(?<url>.*?)\k<quot>|(?<url>[^\s>]+))[^>]*>(?<text>.*?)</a>", RegexOptions.IgnoreCase | RegexOptions.Singleline);
                        Match anm = anr.Match(dtm.Value);
                        LangInfo p = new LangInfo();
                        p.name = dt;
                        p.url = anm.Groups["url"].Value;
                        Langs.Add(p);
                    }
                }
            }
            catch (Exception e)
            {
                Common.ErrorMessage.Show("情報が取得できませんでした。\n当ソフトウェアがインターネット通信が可能な状態かご確認ください。: NHKGogaku.GetLangListAsync");
            }

            return Langs;
        }

        /// <summary>
        /// One program entry found on a language page; url points to that program's streaming page.
        /// </summary>
        public class RadioProgram
        {
            public string title { get; set; }
            public string text { get; set; }
            public string url { get; set; }
            public string thumbnail { get; set; }
        }

        /// <summary>
        /// Splits the page into program blocks of either of two CSS class forms, each ending at the
        /// programListBox closing comment. A block without a streaming-page link is skipped; for
        /// the rest, title and text have tags removed and a missing title, text or thumbnail
        /// becomes an empty string.
        /// </summary>
        public async Task<List<RadioProgram>> GetRadioProgramsAsync(Uri uri)
        {
            List<RadioProgram> programs = new List<RadioProgram>();
            try
            {
                using (WebClient wc = new WebClient())
                {
                    wc.Encoding = Encoding.UTF8;
                    string html = await wc.DownloadStringTaskAsync(uri);

                    Regex oltr = new Regex(@"<div class=""(programRow radio|programListBox clearfix radio)"">.*?</div><!-- /programListBox -->", RegexOptions.IgnoreCase | RegexOptions.Singleline);
                    foreach (Match oltm in oltr.Matches(html))
                    {
                        
                        Regex sur = new Regex(@"href=""(?<url>https://www2.nhk.or.jp/gogaku/mygogaku/streaming/.*?)""", RegexOptions.IgnoreCase | RegexOptions.Singleline);
                        Match sum = sur.Match(oltm.Value);
                        if (sum.Success)
                        {
                            var surl = sum.Groups[1].Value;

                            Regex ttr = new Regex(@"<p class=""title"">(?<title>.*?)</p>", RegexOptions.IgnoreCase | RegexOptions.Singleline);
                            Match ttm = ttr.Match(oltm.Value);
                            var title = RemoveTags(ttm.Groups[1].Value);

                            Regex txr = new Regex(@"<p class=""text"">(?<text>.*?)</p>", RegexOptions.IgnoreCase | RegexOptions.Singleline);
                            Match txm = txr.Match(oltm.Value);
                            var text = RemoveTags(txm.Groups[1].Value);

                            Regex tnr = new Regex(@"<p class=""thumbnail"">.*?<img.*?src=""(?<thumbnail>.*?)"".*?/>.*?</p>", RegexOptions.IgnoreCase | RegexOptions.Singleline);
                            var tmb = tnr.Match(oltm.Value).Groups[1].Value;

                            RadioProgram program = new RadioProgram();
                            program.title = title;
                            program.text = text;
                            program.url = surl;
                            program.thumbnail = tmb;
                            programs.Add(program);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Common.ErrorMessage.Show("情報が取得できませんでした。\n当ソフトウェアがインターネット通信が可能な状態かご確認ください。: NHKGogaku.GetStreamingPageUrlAsync");
            }

            return programs;
        }

        /// <summary>
        /// Values read from the inline JavaScript player_settings object on a streaming page;
        /// GetBroadcastListAsync uses all four.
        /// </summary>
        public class PlayerSetting
        {
            public string listdataflv_url { get; set; }
            public string lang { get; set; }
            public string program { get; set; }
            public bool isLimited { get; set; }
        }

        /// <summary>
        /// If the page has no player_settings object, every field stays null or false. A piece with
        /// no colon makes s[1] throw; the catch shows a message and returns the fields read so far.
        /// </summary>
        public async Task<PlayerSetting> GetPlayerSettingsAsync(Uri uri)
        {
            PlayerSetting setting = new PlayerSetting();
            try
            {
                using (WebClient wc = new WebClient())
                {
                    wc.Encoding = Encoding.UTF8;
                    string html = await wc.DownloadStringTaskAsync(uri);

                    Regex sr = new Regex(@"var player_settings = {(?<settings>.*?)};", RegexOptions.IgnoreCase | RegexOptions.Singleline);
                    Match sm = sr.Match(html);
                    // Splits naively on ',' and then ':'. Only the text between the first and
                    // second colon is kept as the value, and quotes are stripped. Example: "lang:
                    // 'en'" gives "en".
                    string[] player_settings = sm.Groups[1].Value.Split(',');
                    foreach (string ss in player_settings)
                    {
                        string[] s = ss.Split(':');
                        if (s[0].Trim() == "listdataflv_url")
                        {
                            setting.listdataflv_url = s[1].Replace("'", "").Trim();
                        }
                        else if (s[0].Trim() == "lang")
                        {
                            setting.lang = s[1].Replace("'", "").Trim();
                        }
                        else if (s[0].Trim() == "program")
                        {
                            // Unlike lang and listdataflv_url, program is not trimmed, so
                            // surrounding spaces stay part of it.
                            setting.program = s[1].Replace("'", "");
                        }
                        else if (s[0].Trim() == "isLimited")
                        {
                            // Only the text "true", ignoring surrounding spaces, counts. Any other
                            // value gives false.
                            if (s[1].Replace("'", "").Trim() == "true")
                            {
                                setting.isLimited = true;
                            }
                            else
                            {
                                setting.isLimited = false;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Common.ErrorMessage.Show("情報が取得できませんでした。\n当ソフトウェアがインターネット通信が可能な状態かご確認ください。: NHKGogaku.GetStreamingPageUrlAsync");
            }

            return setting;
        }


        /// <summary>
        /// Attributes of one "music" element in the broadcast XML. active defaults to "1", so an
        /// element without an active attribute still counts as active.
        /// </summary>
        public class BroadcastItem
        {
            public string title { get; set; }
            public string hdate { get; set; }
            public string kouza { get; set; }
            public string nendo { get; set; }
            public string active { get; set; } = "1";
            public string file { get; set; }
            public string hlsurl { get; set; }
        }

        /// <summary>
        /// The XML list URL is built from lang and program unless listdataflv_url is set, in which
        /// case that path, with "streaming" replaced by "st", is appended to the host root.
        /// XmlDocument.Load downloads the list synchronously on the calling thread.
        /// </summary>
        public async Task<List<BroadcastItem>> GetBroadcastListAsync(Uri uri)
        {
            PlayerSetting setting = await GetPlayerSettingsAsync(uri);

            List<BroadcastItem> Broadcasts = new List<BroadcastItem>();
            try
            {
                string listdataflv_url = "https://www2.nhk.or.jp/gogaku/st/xml/" + setting.lang + "/" + setting.program + "/listdataflv.xml";
                if (!string.IsNullOrEmpty(setting.listdataflv_url))
                {
                    listdataflv_url = "https://www2.nhk.or.jp/" + setting.listdataflv_url.Replace("streaming","st");
                }
                XmlDocument xdoc = new XmlDocument();
                xdoc.Load(listdataflv_url);
                XmlElement root = xdoc.DocumentElement;
                // Only direct children of the root named "music" are read; nested or differently
                // named elements are ignored.
                for (int i = 0; i < root.ChildNodes.Count; i++)
                {
                    if (root.ChildNodes[i].Name == "music")
                    {
                        BroadcastItem item = new BroadcastItem();
                        if (root.ChildNodes[i].Attributes["title"] != null)
                        {
                            item.title = root.ChildNodes[i].Attributes["title"].Value;
                        }
                        if (root.ChildNodes[i].Attributes["hdate"] != null)
                        {
                            item.hdate = root.ChildNodes[i].Attributes["hdate"].Value;
                        }
                        if (root.ChildNodes[i].Attributes["kouza"] != null)
                        {
                            item.kouza = root.ChildNodes[i].Attributes["kouza"].Value;
                        }
                        if (root.ChildNodes[i].Attributes["nendo"] != null)
                        {
                            item.nendo = root.ChildNodes[i].Attributes["nendo"].Value;
                        }
                        if (root.ChildNodes[i].Attributes["active"] != null)
                        {
                            item.active = root.ChildNodes[i].Attributes["active"].Value;
                        }
                        if (root.ChildNodes[i].Attributes["file"] != null)
                        {
                            item.file = root.ChildNodes[i].Attributes["file"].Value;
                            // isLimited picks one of two path prefixes for the stream; both end in
                            // "/master.m3u8". Items without a file attribute keep hlsurl null.
                            if (setting.isLimited)
                            {
                                item.hlsurl = "https://nhks-vh.akamaihd.net/i/gogaku-stream/r/" + item.file + "/master.m3u8";
                            }
                            else
                            {
                                item.hlsurl = "https://nhks-vh.akamaihd.net/i/gogaku-stream/mp4/" + item.file + "/master.m3u8";
                            }
                        }
                        // Items whose active is anything but exactly "1", such as "0", are left
                        // out of the result.
                        if (item.active == "1")
                        {
                            Broadcasts.Add(item);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Common.ErrorMessage.Show("情報が取得できませんでした。\n当ソフトウェアがインターネット通信が可能な状態かご確認ください。: NHKGogaku.GetBroadcastListAsync");
            }

            return Broadcasts;
        }

        /// <summary>
        /// Deletes each shortest text from "&lt;" to the next "&gt;"; entities such as "&amp;amp;"
        /// are left as they are.
        /// </summary>
        private string RemoveTags(string str)
        {
            var replacement = "<.*?>";
            var harfen = System.Text.RegularExpressions.Regex.Replace(str, replacement, string.Empty);

            return harfen;
        }
    }
}
