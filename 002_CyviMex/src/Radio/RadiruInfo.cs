/*
 * Fetches NHK radio data over HTTP and turns it into the model types. The area and station lists
 * are built in code, stream URLs come from a config XML document, schedules and on-demand listings
 * come from JSON, and the current program list comes from XML. Each blocking download method has a
 * SyncTask or Async twin that runs it through Task.Run, so callers can await it off the calling
 * thread. Most fetchers catch their own exceptions, show a message or log it, and return an empty,
 * partial or null result; getOndemandProgramDetail and PlayAsx do not catch. PlayAsx builds
 * options for an Rtmpgw instance and records its address in rtmpgwUri, the only instance state,
 * which GetRtmpGWUri later returns.
 */
using CyviMex.Common;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Serialization;
using Newtonsoft.Json.Linq;

namespace CyviMex.Radio
{
    internal class RadiruInfo
    {
        /// <summary>
        /// Null until PlayAsx has run; each PlayAsx call overwrites it.
        /// </summary>
        string rtmpgwUri;

        #region 番組

        /// <summary>
        /// Downloads the schedule for ft's calendar date and picks the program whose half-open span
        /// [start, end) contains ft. At 10:00, a program ending at 10:00 is skipped and one
        /// starting at 10:00 is taken. The loop has no break, so if spans overlap the last match
        /// wins. No match, or any parse error, returns null.
        /// </summary>
        public RadiruScheduleJson.Program getRadiruProgram(string area, string stationId,DateTime ft)
        {
            RadiruScheduleJson.Program nowProgram= null;
            try
            {
                // stationId is passed as the service segment of the schedule request.
                List<RadiruScheduleJson.Program> programs = getScheduleDay(area ,stationId, ft.ToString("yyyy-MM-dd"));
                foreach (RadiruScheduleJson.Program program in programs)
                {
                    DateTime startTime = DateTime.Parse(program.start_time);
                    DateTime endTime = DateTime.Parse(program.end_time);
                    if (startTime <= ft && ft < endTime)
                    {
                        nowProgram = program;
                    }
                }
            }
            catch
            {

            }
            return nowProgram;
        }

        #endregion

        #region エリア

        /// <summary>
        /// Built in code, not fetched; these ids are the keys RadiruAreaKey recognises, so this
        /// list and that switch must change together.
        /// </summary>
        public List<ListAreaInfo> getRadiruAriaInfo()
        {
            List<ListAreaInfo> radiruAreas = new List<ListAreaInfo>();
            radiruAreas.Add(new ListAreaInfo("tokyo", "東京"));
            radiruAreas.Add(new ListAreaInfo("sapporo", "札幌"));
            radiruAreas.Add(new ListAreaInfo("sendai", "仙台"));
            radiruAreas.Add(new ListAreaInfo("nagoya", "名古屋"));
            radiruAreas.Add(new ListAreaInfo("osaka", "大阪"));
            radiruAreas.Add(new ListAreaInfo("hiroshima", "広島"));
            radiruAreas.Add(new ListAreaInfo("matsuyama", "松山"));
            radiruAreas.Add(new ListAreaInfo("fukuoka", "福岡"));
            return radiruAreas;
        }

        #endregion

        #region 放送局

        /// <summary>
        /// Ids follow the area_channel form so that RadiruChannel and the config lookups can split
        /// them; e.g. area osaka gives "osaka_r1", "osaka_r2" and "osaka_fm". The two on-demand
        /// entries keep a fixed tokyo prefix whatever area is passed.
        /// </summary>
        public List<ListStationItem> getRadiruStationInfo(ListAreaInfo area)
        {
            List<ListStationItem> stations = new List<ListStationItem>();
            stations.Add(new ListStationItem("radiru", area.Id +"_r1", "NHKラジオ第１(" + area.Name+ ")", "n1"));
            stations.Add(new ListStationItem("radiru", area.Id + "_r2", "NHKラジオ第２", "n2"));
            stations.Add(new ListStationItem("radiru", area.Id + "_fm", "NHK-FM(" + area.Name + ")", "n3"));
            stations.Add(new ListStationItem("radiru", "tokyo_ondemand", "らじる★らじる 聴き逃しサービス", "ondemand"));
            stations.Add(new ListStationItem("radiru", "tokyo_gogaku", "NHKゴガク(聴き逃し)", "ondemand"));
            return stations;

        }


        #endregion

        #region HLS

        /// <summary>
        /// Returns "" rather than null when the lookup finds nothing or fails.
        /// </summary>
        public async Task<string> GetHlsUrl(string id)
        {
            string radiruHlsUrl = await this.getRadiruHlsUrlsyncTask(id);
            if (!string.IsNullOrEmpty(radiruHlsUrl))
            {
                return radiruHlsUrl;
            }
            return "";
        }

        /// <summary>
        /// Streams the config XML and returns the first CDATA text found once two conditions hold:
        /// a text node has equalled the area id, and after that an element named channel+"hls" has
        /// begun. For "osaka_fm" it waits for the text "osaka", then an "fmhls" element, then
        /// returns the next CDATA. The flags are never cleared, so the order of nodes in the
        /// document decides the match. On any exception it shows a message and returns "".
        /// </summary>
        private string getRadiruHlsUrl(string id)
        {
            try
            {
                string uriXmlFile = "http://www.nhk.or.jp/radio/config/config_web.xml";
                XmlTextReader r = new XmlTextReader(uriXmlFile);
                // With XmlResolver set to null, the reader does not resolve external resources
                // such as a DTD.
                r.XmlResolver = null;
                string[] ids = id.Split('_');

                string areaId = ids[0];
                string channelHslId = ids[1] + "hls";



                bool findAreanode = false;
                bool hlsNode = false;

                while (r.Read())
                {
                    switch (r.NodeType)
                    {

                        // 要素を示す
                        case XmlNodeType.Element:
                            if (findAreanode)
                            {
                                if (r.Name == channelHslId)
                                    hlsNode = true;
                            }

                            break;

                        // テキストを示す
                        case XmlNodeType.Text:
                            if (r.Value == areaId)
                                findAreanode = true;
                            break;

                        case XmlNodeType.CDATA:
                            if ((findAreanode) & (hlsNode))
                            {
                                return r.Value;
                            }
                            break;
                    }
                }

            }
            catch (Exception e)
            {
                ErrorMessage.Show("情報が取得できませんでした。\n当ソフトウェアがインターネット通信が可能な状態かご確認ください。");
            }
            return "";
        }

        public async Task<string> getRadiruHlsUrlsyncTask(string id)
        {
            // Runs the blocking XML scan on the thread pool; errors are already handled inside the
            // scan.
            return await Task.Run(() => this.getRadiruHlsUrl(id));
        }

        #endregion

        #region ASX

        /// <summary>
        /// Like GetHlsUrl, this turns a null or empty lookup result into "".
        /// </summary>
        public async Task<string> GetAsxUrl(string id)
        {
            string radiruAsxUrl = await this.getRadiruAsxUrlsyncTask(id);
            if (!string.IsNullOrEmpty(radiruAsxUrl))
            {
                return radiruAsxUrl;
            }
            return "";
        }

        /// <summary>
        /// Runs the same scan as getRadiruHlsUrl, except that the element sought is the bare
        /// channel name, e.g. "fm" for "osaka_fm", with no hls suffix.
        /// </summary>
        private string getRadiruAsxUrl(string id)
        {
            try
            {
                string uriXmlFile = "http://www.nhk.or.jp/radio/config/config_web.xml";
                XmlTextReader r = new XmlTextReader(uriXmlFile);
                r.XmlResolver = null;
                string[] ids = id.Split('_');

                string areaId = ids[0];
                string channelHslId = ids[1];



                bool findAreanode = false;
                bool hlsNode = false;

                while (r.Read())
                {
                    switch (r.NodeType)
                    {

                        // 要素を示す
                        case XmlNodeType.Element:
                            if (findAreanode)
                            {
                                if (r.Name == channelHslId)
                                    hlsNode = true;
                            }

                            break;

                        // テキストを示す
                        case XmlNodeType.Text:
                            if (r.Value == areaId)
                                findAreanode = true;
                            break;

                        case XmlNodeType.CDATA:
                            if ((findAreanode) & (hlsNode))
                            {
                                return r.Value;
                            }
                            break;
                    }
                }

            }
            catch (Exception e)
            {
                ErrorMessage.Show("情報が取得できませんでした。\n当ソフトウェアがインターネット通信が可能な状態かご確認ください。");
            }
            return "";
        }

        public async Task<string> getRadiruAsxUrlsyncTask(string id)
        {
            return await Task.Run(() => this.getRadiruAsxUrl(id));
        }

        #endregion


        #region HLS

        public async Task<string> PlayHls(string id)
        {
            return await GetHlsUrl(id);
        }

        #endregion

        #region RTMPE

        /// <summary>
        /// Task.Run unwraps the Task returned by the async PlayAsx, so the caller awaits the Rtmpgw
        /// itself.
        /// </summary>
        public async Task<Rtmpgw> PlayAsxTaskAsunc(string id)
        {
            return await Task.Run(() => this.PlayAsx(id));
        }


        public async Task<Rtmpgw> PlayAsx(string id)
        {
            string url = await GetAsxUrl(id);
            string urlPlayer = "http://www3.nhk.or.jp/netradio/files/swf/rtmpe.swf";
            string rtmpoptions = "";

            Uri streamUrl = new Uri(url);
            string rtmpUri = streamUrl.Scheme + "://" + streamUrl.Host;

            rtmpoptions += "--rtmp \"" + rtmpUri + "\"";
            rtmpoptions += " --playpath \"" + streamUrl.Segments[2] + "\"";
            rtmpoptions += " --app \"" + streamUrl.Segments[1].Replace("/", "") + "\"";
            rtmpoptions += " --swfVfy \"" + urlPlayer + "\"";

            rtmpoptions += " --live";

            Rtmpgw gw = new Rtmpgw(rtmpoptions);
            Process p = gw.Start();

                // Stored for GetRtmpGWUri and built from the gateway's address and port after
                // Start has been called.
                rtmpgwUri = "http://" + gw.address + ":" + gw.port.ToString();

            return gw;
        }

        public string GetRtmpGWUri()
        {
            return rtmpgwUri;
        }

        #endregion

        #region 現在の番組情報

        /// <summary>
        /// On failure it logs, shows a message and returns the freshly created ProgramInfo rather
        /// than null.
        /// </summary>
        public ProgramInfo getProgramInfo()
        {
            string uri = "http://www2.nhk.or.jp/hensei/api/noa.cgi?c=3";
            ProgramInfo info = new ProgramInfo();
            try
            {
                using (WebClient wc = new WebClient())
                {
                    wc.Encoding = System.Text.Encoding.UTF8;
                    string htmlSource = wc.DownloadString(uri);
                    info = CustomXMLSeriallizer.LoadXmlDataString<ProgramInfo>(htmlSource);
                }
            }
            catch (Exception e)
            {
                Common.ErrorLogs.Write(e, "Radio.RadiruInfo.getProgramInfo");
                ErrorMessage.Show("情報が取得できませんでした。\n当ソフトウェアがインターネット通信が可能な状態かご確認ください。");
            }

            return info;
        }

        #endregion

        #region スケジュール

        /// <summary>
        /// area is mapped through RadiruAreaKey, so "sendai" puts "040" in the path, and an unknown
        /// area falls back to the tokyo key. The response's list object must hold an array named
        /// exactly as service. If it does not, the loop throws, the exception is caught, and the
        /// method returns whatever programs were gathered so far.
        /// </summary>
        public List<RadiruScheduleJson.Program> getScheduleDay(string area,string service, string day)
        {
            string areaKey = RadiruAreaKey.GetKeyFromId(area);
            // day goes into the path unchanged; getRadiruProgram passes it in yyyy-MM-dd form.
            string uri = "http://api.nhk.or.jp/r2/pg/list/4/"+ areaKey + "/" + service + "/" + day + ".json?key=YOUR_NHK_API_KEY";

            List<RadiruScheduleJson.Program> programs =
                new List<RadiruScheduleJson.Program>();
            try
            {
                using (WebClient wc = new WebClient())
                {
                    wc.Encoding = System.Text.Encoding.UTF8;
                    string str = wc.DownloadString(uri);
                    JObject jsonObj =  JObject.Parse(str);
                    JToken jtoken = jsonObj.Root["list"];
                    foreach (Newtonsoft.Json.Linq.JToken child in jtoken[service])
                    {
                        RadiruScheduleJson.Program program = child.ToObject<RadiruScheduleJson.Program>();
                        programs.Add(program);
                    }
                }
            }
            catch (Exception e)
            {
                ErrorLogs.Write(e, "Radio.RadiruInfo.getScheduleDay");
                ErrorMessage.Show("情報が取得できませんでした。\n当ソフトウェアがインターネット通信が可能な状態かご確認ください。");
            }

            return programs;
        }

        /// <summary>
        /// Unlike getScheduleDay, this returns null when the download or deserialization fails; it
        /// logs under the getScheduleDay tag.
        /// </summary>
        public ScheduleInfo getScheduleDay_old(string ch, string day)
        {
            ScheduleInfo info = null;
            try
            {
                string uri = "http://cgi4.nhk.or.jp/hensei/api/sche-nr.cgi?tz=all&ch=" + ch + "&date=" + day;
                using (WebClient wc = new WebClient())
                {
                    wc.Encoding = System.Text.Encoding.UTF8;
                    string htmlSource = wc.DownloadString(uri);
                    info = CustomXMLSeriallizer.LoadXmlDataString<ScheduleInfo>(htmlSource);
                }
            }
            catch (Exception e)
            {
                ErrorLogs.Write(e, "Radio.RadiruInfo.getScheduleDay");
                ErrorMessage.Show("情報が取得できませんでした。\n当ソフトウェアがインターネット通信が可能な状態かご確認ください。");
            }

            return info;
        }


        #endregion

        #region らじる聞き逃し

        /// <summary>
        /// Keeps only entries whose close_time lies in the future. A close_time that fails to parse
        /// leaves closeTime at DateTime.MinValue, so that entry is dropped. A missing close_time
        /// makes the ToString call throw, which ends the loop in the catch with the entries
        /// gathered so far.
        /// </summary>
        public List<RadiruOndemandProgram> getOndemandProgramInfo()
        {
            string uri = "http://www.nhk.or.jp/radioondemand/json/index_v3/index.json";
            List<RadiruOndemandProgram> programs = new List<RadiruOndemandProgram>();
            try
            {
                using (WebClient wc = new WebClient())
                {
                    wc.Encoding = System.Text.Encoding.UTF8;
                    string htmlSource = wc.DownloadString(uri);
                    Newtonsoft.Json.Linq.JObject jsonObj = Newtonsoft.Json.Linq.JObject.Parse(htmlSource);

                    foreach (Newtonsoft.Json.Linq.JToken child in jsonObj["data_list"])
                    {
                        DateTime closeTime = DateTime.MinValue;
                        DateTime.TryParse(child["close_time"].ToString(), out closeTime);
                        if (DateTime.Now<closeTime)
                        {
                            RadiruOndemandProgram program = child.ToObject<RadiruOndemandProgram>();
                            programs.Add(program);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                ErrorLogs.Write(e, "Radio.RadiruInfo.getOndemandProgramInfo");
                ErrorMessage.Show("情報が取得できませんでした。\n当ソフトウェアがインターネット通信が可能な状態かご確認ください。");
            }
            return programs;
        }

        public async Task<List<RadiruOndemandProgram>> getOndemandProgramInfoSyncTask()
        {
            return await Task.Run(() => this.getOndemandProgramInfo());
        }


        /// <summary>
        /// Groups programs by broadcast date: each onair_date_list entry becomes one
        /// RadiruOndemandOnAirProgram holding that entry's onair_date and its data_list. No
        /// close_time filter is applied here.
        /// </summary>
        public List<RadiruOndemandOnAirProgram> getOndemandOnAirProgramInfo()
        {
            string uri = "https://www.nhk.or.jp/radioondemand/json/index_v3/index_housoubi.json";
            List<RadiruOndemandOnAirProgram> onairPrograms = new List<RadiruOndemandOnAirProgram>();
            try
            {
                using (WebClient wc = new WebClient())
                {
                    wc.Encoding = System.Text.Encoding.UTF8;
                    string htmlSource = wc.DownloadString(uri);
                    Newtonsoft.Json.Linq.JObject jsonObj = Newtonsoft.Json.Linq.JObject.Parse(htmlSource);
                    JToken jtoken = jsonObj.Root["onair_date_list"];
                    foreach (JToken childDate in jtoken)
                    {
                        RadiruOndemandOnAirProgram onairPrgram = new RadiruOndemandOnAirProgram();
                        onairPrgram.onair_date = childDate["onair_date"].ToString();

                        List<RadiruOndemandProgram> radiruOndemandPrograms = new List<RadiruOndemandProgram>();
                        foreach (JToken child in childDate["data_list"])
                        {
                            RadiruOndemandProgram program = child.ToObject<RadiruOndemandProgram>();
                            radiruOndemandPrograms.Add(program);
                        }
                        onairPrgram.RadiruOndemandPrograms = radiruOndemandPrograms;
                        onairPrograms.Add(onairPrgram);
                    }
                }
            }
            catch (Exception e)
            {
                ErrorLogs.Write(e, "Radio.RadiruInfo.getOndemandOnAirProgramInfo");
                ErrorMessage.Show("情報が取得できませんでした。\n当ソフトウェアがインターネット通信が可能な状態かご確認ください。");
            }
            return onairPrograms;
        }

        public async Task<List<RadiruOndemandOnAirProgram>> getOndemandOnAirProgramInfoSyncTask()
        {
            return await Task.Run(() => this.getOndemandOnAirProgramInfo());
        }

        #endregion

        #region らじる聞き逃し詳細

        /// <summary>
        /// Has no try/catch, so network errors, parse errors and a missing main node reach the
        /// caller, including through getOndemandProgramDetailSyncTask's await.
        /// </summary>
        public RadiruOndemandProgramDetail getOndemandProgramDetail(string uri)
        {
            RadiruOndemandProgramDetail detail = new RadiruOndemandProgramDetail();
            using (WebClient wc = new WebClient())
            {
                wc.Encoding = System.Text.Encoding.UTF8;
                string htmlSource = wc.DownloadString(uri);
                Newtonsoft.Json.Linq.JObject jsonObj = Newtonsoft.Json.Linq.JObject.Parse(htmlSource);
                detail = jsonObj["main"].ToObject<RadiruOndemandProgramDetail>();
            }
            return detail;
        }

        public async Task<RadiruOndemandProgramDetail> getOndemandProgramDetailSyncTask(string uri)
        {
            return await Task.Run(() => this.getOndemandProgramDetail(uri));
        }

        #endregion

        #region NHKゴガク聞き逃し

        /// <summary>
        /// Returns the data_list programs of the genre entry chosen below.
        /// </summary>
        public List<RadiruOndemandProgram> getOndemandGogakuProgramInfo()
        {
            string uri = "http://www.nhk.or.jp/radioondemand/json/index_v3/index_genre.json";
            List<RadiruOndemandProgram> programs = new List<RadiruOndemandProgram>();
            try
            {
                using (WebClient wc = new WebClient())
                {
                    wc.Encoding = System.Text.Encoding.UTF8;
                    string htmlSource = wc.DownloadString(uri);
                    Newtonsoft.Json.Linq.JObject jsonObj = Newtonsoft.Json.Linq.JObject.Parse(htmlSource);
                    
                    // The ninth genre_list entry is the starting choice; any entry whose genre
                    // equals "語学" replaces it, and the last such entry wins. If genre_list has
                    // fewer than nine entries, this indexer throws before the search runs, and the
                    // catch returns an empty list.
                    JToken gogakuToken = jsonObj["genre_list"][8];
                    foreach (Newtonsoft.Json.Linq.JToken token in jsonObj["genre_list"])
                    {
                        if(token["genre"].ToString()== "語学" )
                            gogakuToken = token;
                    }




                    foreach (Newtonsoft.Json.Linq.JToken child in gogakuToken["data_list"])
                    {
                        RadiruOndemandProgram program = child.ToObject<RadiruOndemandProgram>();
                        programs.Add(program);
                    }
                }
            }
            catch (Exception e)
            {
                ErrorLogs.Write(e, "Radio.RadiruInfo.getOndemandProgramInfo");
                ErrorMessage.Show("情報が取得できませんでした。\n当ソフトウェアがインターネット通信が可能な状態かご確認ください。");
            }
            return programs;
        }

        public async Task<List<RadiruOndemandProgram>> getOndemandGogakuProgramInfoSyncTask()
        {
            return await Task.Run(() => this.getOndemandGogakuProgramInfo());
        }

        #endregion
    }
}
