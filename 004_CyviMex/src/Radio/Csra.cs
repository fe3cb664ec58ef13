/*
 * Reads a station list web page and pulls out broadcast areas and, for one chosen area, its
 * stations, using regular expressions on the raw HTML; it also starts playback of a stream URL in
 * a WPF MediaElement. getAriaInfo and getStationInfo each download the same page on their own, and
 * the Id of an area returned by the first is what the second uses to find that area's block. Play
 * hands the element back to the caller, and nothing is cached between calls.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Net;
using System.IO;
using System.Windows.Controls;

namespace CyviMex.Radio
{
    class Csra
    {
        /// <summary>
        /// Areas come back in page order; if the areanav list is absent, Match.Value is empty, no
        /// item matches and the list is empty.
        /// </summary>
        public async Task<List<ListAreaInfo>> getAriaInfo()
        {
            List<ListAreaInfo> areas = new List<ListAreaInfo>();

            WebRequest http = WebRequest.Create("http://csra.fm/stationlist/");
            // Only the response is awaited; the body is then read synchronously by ReadToEnd.
            using (WebResponse web = await http.GetResponseAsync())
            {
                Encoding enc = Encoding.GetEncoding("utf-8");
                using (StreamReader sr = new StreamReader(web.GetResponseStream()))
                {
                    string content = sr.ReadToEnd();

                    // 抜き出し
                    Regex regAreaSrc = new Regex("<ul id=\"areanav\">.*?</ul>", RegexOptions.Singleline);
                    // The lazy .*? stops at the first closing ul tag, so only the first list after
                    // the areanav opening is searched.
                    string matchAreaSrc = regAreaSrc.Match(content).Value;

                    // Group 1 is the fragment after '#', group 2 the link text: href="#x" with
                    // text "Y" gives id "x" and name "Y".
                    Regex regArea = new Regex("<li><a href=\"#(.*?)\".*?>(.*?)</a></li>", RegexOptions.Singleline);
                    foreach (Match m in regArea.Matches(matchAreaSrc))
                    {
                        // id
                        string areaId = m.Groups[1].Value.Trim();
                        // エリア
                        string areaName = m.Groups[2].Value.Trim();
                        // Items with an empty id or name after trimming are skipped.
                        if (!string.IsNullOrEmpty(areaId) && !string.IsNullOrEmpty(areaName))
                        {
                            areas.Add(new ListAreaInfo(areaId, areaName));
                        }
                    }
                }
            }

            return areas;
        }

        /// <summary>
        /// Finds the div whose id equals area.Id and takes it up to the first footer closing tag;
        /// if no such block exists, the result is an empty list.
        /// </summary>
        public async Task<List<CsraStasionInfo>> getStationInfo(ListAreaInfo area)
        {
            List<CsraStasionInfo> stationlist = new List<CsraStasionInfo>();
            // 取得
            WebRequest http = WebRequest.Create("http://csra.fm/stationlist/");
            using (WebResponse web = await http.GetResponseAsync())
            {
                Encoding enc = Encoding.GetEncoding("utf-8");
                using (StreamReader sr = new StreamReader(web.GetResponseStream()))
                {
                    string content = sr.ReadToEnd();
                    // 取得文字列を放送局情報単位に分解
                    Regex regStation1 = new Regex("<div id=\"" + area.Id + "\" data-role=\"page\">.*?</footer>", RegexOptions.Singleline);
                    // Removing CR, LF and tabs lets the station pattern match tags it expects to
                    // be adjacent, such as a closing h1 directly followed by a p.
                    string opeStation1 = regStation1.Match(content).Value.Replace("\r", "").Replace("\n", "").Replace("\t", "").Trim();

                    // 放送局情報単位に
                    Regex regStation2 = new Regex("<section><a.*?class=\"stationlist\" title=\"(?<title>.*?)\">.*?<div class=\"stationlogo\"><img src=\"(?<logo>.*?)\".*?<h1>(?<name>.*?)</h1><p>(?<loc>.*?)</p>.*?<div class=\"stationlink\"><a href=\"(?<link>.*?)\".*?<a href=\"(?<url>.*?)\".*?</section>", RegexOptions.Singleline);
                    // In each section, link is the first href inside the stationlink div and url
                    // the next href after it.
                    foreach (Match m in regStation2.Matches(opeStation1))
                    {
                        string url = m.Groups["url"].Value.Trim();
                        string name = m.Groups["name"].Value.Trim();
                        string info = m.Groups["title"].Value.Trim();
                        string logo = m.Groups["logo"].Value.Trim();
                        string loc = m.Groups["loc"].Value.Trim();
                        string link = m.Groups["link"].Value.Trim();
                        // Note the constructor order: url, name, info (the title attribute), logo,
                        // loc, link.
                        stationlist.Add(new CsraStasionInfo(url, name, info, logo, loc, link));
                    }
                }
            }

            return stationlist;
        }

        /// <summary>
        /// id must be an absolute URI. Manual means loading does not start playback and unloading
        /// does not stop it, so the caller keeps the returned element to stop or change it.
        /// </summary>
        public MediaElement Play(string id, double volume)
        {
            MediaElement mediaPlayer = new MediaElement();
            mediaPlayer.Source = new Uri(id);
            mediaPlayer.LoadedBehavior = MediaState.Manual;
            mediaPlayer.UnloadedBehavior = MediaState.Manual;
            mediaPlayer.Volume = volume;
            mediaPlayer.Play();
            return mediaPlayer;
        }

    }

    /// <summary>
    /// Holds one scraped station; Service defaults to "csra" for every instance.
    /// </summary>
    class CsraStasionInfo
    {
        public string Name;
        public string Url;
        public string Info;
        public string Logo;
        public string Location;
        public string Link;
        public string Service = "csra";

        public CsraStasionInfo(string url, string name, string info, string logo, string loc, string link)
        {
            Url = url;
            Name = name;
            Info = info;
            Logo = logo;
            Location = loc;
            Link = link;
        }
    }
}
