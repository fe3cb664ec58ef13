using CyviMex.Common;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace CyviMex.Radio
{
    /// <summary>
    /// radiko.jp の情報取得と認証。エリア・放送局・番組表・プレミアム会員ログイン・再生用の認証トークンと URL。
    /// 1つのインスタンスがログインのクッキーを持つ。
    /// </summary>
    public class RadikoInfo
    {
        public const string Service = "radiko";

        public static string logoUrl = "https://radiko.jp/v2/static/station/logo/{0}/224x100.png";
        private const string urlArea = "https://radiko.jp/area";
        private const string urlStationList = "https://radiko.jp/v3/station/list/{0}.xml";
        private const string urlStationAll = "https://radiko.jp/v3/station/region/full.xml";
        private const string urlProgramWeeklyV2 = "https://radiko.jp/v2/api/program/station/weekly?station_id={0}";
        private const string urlProgramStationDateV3 = "https://radiko.jp/v3/program/station/date/{0}/{1}.xml";
        private const string urlProgramAreaDateV3 = "https://radiko.jp/v3/program/date/{0}/{1}.xml";
        private const string urlProgramWeeklyV3 = "https://radiko.jp/v3/program/station/weekly/{0}.xml";
        private const string urlStream = "https://radiko.jp/v2/station/stream_smh_multi/{0}.xml";
        private const string urlPlayer = "https://radiko.jp/apps/js/flash/myplayer-release.swf";
        private const string urlAuth1 = "https://radiko.jp/v2/api/auth1_fms";
        private const string urlAuth2 = "https://radiko.jp/v2/api/auth2_fms";
        private const string urlLogin = "https://radiko.jp/ap/member/login/login";
        private const string urlLoginCheck = "https://radiko.jp/ap/member/webapi/member/login/check";
        private const string urlLogout = "https://radiko.jp/ap/member/webapi/member/logout";

        /// <summary>
        /// 共通Tempフォルダ
        /// </summary>
        public string tempFolder = Path.GetTempPath() + "CyviMex";

        public string pathSwfextract = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\libs\\swfextract.exe";

        private CookieContainer cookies = new CookieContainer();

        #region エリア

        /// <summary>
        /// 接続元のエリア（radiko.jp/area の span の class が JP13 など）
        /// </summary>
        public async Task<ListAreaInfo> getRadikoAriaInfo()
        {
            string text = await Task.Run(() => GetString(urlArea));
            Match m = Regex.Match(text, @"<span class=""(?<id>[^""]+)"">(?<name>[^<]*)</span>");
            if (!m.Success)
            {
                throw new WebException("radiko.jpのエリアが取得できませんでした。");
            }
            string id = m.Groups["id"].Value;
            return new ListAreaInfo(id, GetAreaName(id, m.Groups["name"].Value));
        }

        /// <summary>
        /// 全エリア JP1～JP47（都道府県の順）
        /// </summary>
        public List<ListAreaInfo> getRadikoAllAriaInfo()
        {
            List<ListAreaInfo> areas = new List<ListAreaInfo>();
            List<string> prefectures = Prefectures.Get();
            for (int i = 0; i < prefectures.Count; i++)
            {
                areas.Add(new ListAreaInfo("JP" + (i + 1), prefectures[i]));
            }
            return areas;
        }

        private static string GetAreaName(string areaId, string defaultName)
        {
            int n;
            if (areaId.StartsWith("JP") && int.TryParse(areaId.Substring(2), out n) && 1 <= n && n <= 47)
            {
                return Prefectures.Get()[n - 1];
            }
            return defaultName;
        }

        #endregion

        #region 放送局

        /// <summary>
        /// エリアの放送局（v3 station/list）
        /// </summary>
        internal async Task<RadikoStationInfo> getRadikoStationInfo(string areaId)
        {
            XDocument doc = await Task.Run(() => GetXml(string.Format(urlStationList, areaId)));
            List<XElement> stations = doc.Descendants("station").ToList();
            RadikoStationInfo info = new RadikoStationInfo();
            info.Service = Service;
            info.AriaCode = areaId;
            info.ID = stations.Select(s => Value(s, "id")).ToArray();
            info.Name = stations.Select(s => Value(s, "name")).ToArray();
            info.Image = stations.Select(s => string.IsNullOrEmpty(Value(s, "logo")) ? string.Format(logoUrl, Value(s, "id")) : Value(s, "logo")).ToArray();
            info.AreaFree = stations.Select(s => Value(s, "areafree")).ToArray();
            info.TimeFree = stations.Select(s => Value(s, "timefree")).ToArray();
            return info;
        }

        /// <summary>
        /// 全国の放送局（プレミアム会員用、v3 station/region/full）。エリアは局の area_id。
        /// </summary>
        public async Task<StationCollection> getRadikoAllStationInfo()
        {
            XDocument doc = await Task.Run(() => GetXml(urlStationAll));
            StationCollection stations = new StationCollection();
            foreach (XElement s in doc.Descendants("station"))
            {
                RadioStation station = new RadioStation();
                station.Service = Service;
                station.Id = Value(s, "id");
                station.Name = Value(s, "name");
                station.Image = string.IsNullOrEmpty(Value(s, "logo")) ? string.Format(logoUrl, station.Id) : Value(s, "logo");
                station.AreaFree = Value(s, "areafree");
                string areaId = Value(s, "area_id");
                station.Area = new RadioStationArea { Id = areaId, Name = GetAreaName(areaId, areaId) };
                stations.Add(station);
            }
            return stations;
        }

        #endregion

        #region 番組表

        /// <summary>
        /// 1週間の番組表（v2）
        /// </summary>
        public List<RadikoStation> getStationProgramsV2(string stationId)
        {
            return ParsePrograms(GetXml(string.Format(urlProgramWeeklyV2, stationId)));
        }

        /// <summary>
        /// 1日の番組表（v3）。局を指定すればその局だけ、空ならエリアの全局。
        /// </summary>
        public List<RadikoStation> getStationProgramsV3(string areaId, DateTime day, string stationId)
        {
            string url = string.IsNullOrEmpty(stationId)
                ? string.Format(urlProgramAreaDateV3, day.ToString("yyyyMMdd"), areaId)
                : string.Format(urlProgramStationDateV3, day.ToString("yyyyMMdd"), stationId);
            return ParsePrograms(GetXml(url));
        }

        /// <summary>
        /// 局の1週間の番組（番組検索用）。文字列の項目は空でも null にしない。
        /// </summary>
        public async Task<List<RadioProgram>> getStationProgramsV3TaskAsync(RadioStation station)
        {
            XDocument doc = await Task.Run(() => GetXml(string.Format(urlProgramWeeklyV3, station.Id)));
            List<RadioProgram> programs = new List<RadioProgram>();
            foreach (RadikoStation s in ParsePrograms(doc))
            {
                foreach (RadikoPrograms progs in s.scd.programs)
                {
                    foreach (RadikoProgram p in progs.program)
                    {
                        RadioProgram program = new RadioProgram();
                        program.Title = p.title ?? "";
                        program.Subtitle = p.sub_title ?? "";
                        program.Description = p.desc ?? "";
                        program.Info = p.info ?? "";
                        program.Pfm = p.pfm ?? "";
                        program.Url = p.url ?? "";
                        program.Image = p.img ?? "";
                        program.Pid = p.pid;
                        program.Ft = p.starttime;
                        program.Starttime = p.startDateTime;
                        program.Endtime = p.endDateTime;
                        program.IsTimeFree = p.ts_in_ng != "2" && p.ts_out_ng != "2";
                        program.Staion = station;
                        program.StationName = station.Name;
                        programs.Add(program);
                    }
                }
            }
            return programs;
        }

        /// <summary>
        /// その時刻に放送している（した）番組。番組表の日付は朝5時で変わるので、5時前は前の日の番組表も見る。
        /// </summary>
        public async Task<RadikoProgram> getRadikoProgramTitle(string stationId, DateTime dt)
        {
            return await Task.Run(() =>
            {
                foreach (DateTime day in new[] { dt.Date, dt.Date.AddDays(-1) })
                {
                    foreach (RadikoStation s in getStationProgramsV3("", day, stationId))
                    {
                        foreach (RadikoPrograms progs in s.scd.programs)
                        {
                            RadikoProgram p = progs.program.FirstOrDefault(x => x.startDateTime <= dt && dt < x.endDateTime);
                            if (p != null) return p;
                        }
                    }
                }
                return null;
            });
        }

        /// <summary>
        /// radiko の番組表 XML（stations/station[@id]/progs/prog[@ft,@to]）を Radiko.cs のクラスに入れる
        /// </summary>
        internal static List<RadikoStation> ParsePrograms(XDocument doc)
        {
            List<RadikoStation> stations = new List<RadikoStation>();
            foreach (XElement s in doc.Descendants("station"))
            {
                RadikoStation station = new RadikoStation();
                station.id = (string)s.Attribute("id") ?? Value(s, "id");
                station.name = Value(s, "name");
                station.scd = new Scd { programs = new List<RadikoPrograms>() };
                foreach (XElement progs in s.Descendants("progs"))
                {
                    RadikoPrograms programs = new RadikoPrograms { date = Value(progs, "date"), program = new List<RadikoProgram>() };
                    foreach (XElement prog in progs.Elements("prog"))
                    {
                        RadikoProgram p = new RadikoProgram();
                        p.pid = (string)prog.Attribute("id");
                        p.title = Value(prog, "title");
                        p.sub_title = Value(prog, "sub_title");
                        p.pfm = Value(prog, "pfm");
                        p.desc = Value(prog, "desc");
                        p.info = Value(prog, "info");
                        p.url = Value(prog, "url");
                        p.img = Value(prog, "img");
                        p.ts_in_ng = Value(prog, "ts_in_ng");
                        p.ts_out_ng = Value(prog, "ts_out_ng");
                        p.starttime = (string)prog.Attribute("ft");
                        p.endtime = (string)prog.Attribute("to");
                        p.startDateTime = ParseTime(p.starttime);
                        p.endDateTime = ParseTime(p.endtime);
                        programs.program.Add(p);
                    }
                    station.scd.programs.Add(programs);
                }
                stations.Add(station);
            }
            return stations;
        }

        private static DateTime ParseTime(string value)
        {
            DateTime dt;
            DateTime.TryParseExact(value, "yyyyMMddHHmmss", CultureInfo.InvariantCulture, DateTimeStyles.None, out dt);
            return dt;
        }

        #endregion

        #region プレミアム会員

        /// <summary>
        /// プレミアム会員ログイン。ログインできたかは会員情報の確認で分かる。
        /// </summary>
        public bool Login(string email, string password)
        {
            try
            {
                string body = "mail=" + Uri.EscapeDataString(email) + "&pass=" + Uri.EscapeDataString(password);
                HttpWebRequest request = CreateRequest(urlLogin);
                request.Method = "POST";
                request.ContentType = "application/x-www-form-urlencoded";
                byte[] data = Encoding.UTF8.GetBytes(body);
                using (Stream stream = request.GetRequestStream())
                {
                    stream.Write(data, 0, data.Length);
                }
                using (request.GetResponse())
                {
                }
                return IsLoggedIn();
            }
            catch (WebException)
            {
                return false;
            }
        }

        public void LoginOut()
        {
            try
            {
                GetString(urlLogout);
            }
            catch (WebException e)
            {
                ErrorLogs.Write(e, "CyviMex.Radio.RadikoInfo.LoginOut");
            }
        }

        /// <summary>
        /// ログインのクッキーを会員情報の確認で取り直す
        /// </summary>
        public void getCookies()
        {
            IsLoggedIn();
        }

        private bool IsLoggedIn()
        {
            try
            {
                return GetString(urlLoginCheck).Contains("areafree");
            }
            catch (WebException)
            {
                return false;
            }
        }

        #endregion

        #region 認証

        /// <summary>
        /// プレーヤー（swf）をダウンロードする。既にあればそれを使う。
        /// </summary>
        public bool getRadikoPlayer(string radikoPlayerPath)
        {
            try
            {
                if (!File.Exists(radikoPlayerPath))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(radikoPlayerPath));
                    using (WebClient client = new WebClient())
                    {
                        client.DownloadFile(urlPlayer, radikoPlayerPath);
                    }
                }
                return File.Exists(radikoPlayerPath);
            }
            catch (Exception e)
            {
                ErrorLogs.Write(e, "CyviMex.Radio.RadikoInfo.getRadikoPlayer");
                return false;
            }
        }

        /// <summary>
        /// swfextract でプレーヤーから認証キー（画像のバイナリ）を取り出す。options は swfextract の引数。
        /// </summary>
        public bool getAuthkey(string authkeyPath, string options)
        {
            try
            {
                if (File.Exists(authkeyPath))
                {
                    return true;
                }
                // Each argument is quoted, so a path keeps its backslashes however the runtime splits
                // the command line.
                string arguments = string.Join(" ", options.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(a => "\"" + a + "\""));
                ProcessStartInfo info = new ProcessStartInfo(pathSwfextract, arguments)
                {
                    CreateNoWindow = true,
                    UseShellExecute = false
                };
                using (Process p = Process.Start(info))
                {
                    p.WaitForExit();
                }
                return File.Exists(authkeyPath);
            }
            catch (Exception e)
            {
                ErrorLogs.Write(e, "CyviMex.Radio.RadikoInfo.getAuthkey");
                return false;
            }
        }

        /// <summary>
        /// auth1 で受け取ったトークンを、認証キーの指定の部分（partial key）を auth2 に送って有効にする。
        /// 失敗したら空文字。
        /// </summary>
        public string getAuth(string authkeyPath)
        {
            try
            {
                string token;
                int offset, length;
                HttpWebRequest auth1 = CreateAuthRequest(urlAuth1);
                using (HttpWebResponse response = (HttpWebResponse)auth1.GetResponse())
                {
                    token = response.Headers["X-Radiko-AuthToken"];
                    offset = int.Parse(response.Headers["X-Radiko-KeyOffset"]);
                    length = int.Parse(response.Headers["X-Radiko-KeyLength"]);
                }
                byte[] key = new byte[length];
                using (FileStream fs = new FileStream(authkeyPath, FileMode.Open, FileAccess.Read))
                {
                    fs.Seek(offset, SeekOrigin.Begin);
                    if (fs.Read(key, 0, length) != length)
                    {
                        return "";
                    }
                }
                HttpWebRequest auth2 = CreateAuthRequest(urlAuth2);
                auth2.Headers["X-Radiko-AuthToken"] = token;
                auth2.Headers["X-Radiko-Partialkey"] = Convert.ToBase64String(key);
                using (HttpWebResponse response = (HttpWebResponse)auth2.GetResponse())
                using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                {
                    // The reply names the area the token is good for, e.g. "JP13,東京都,tokyo Japan".
                    if (!reader.ReadToEnd().Trim().StartsWith("JP"))
                    {
                        return "";
                    }
                }
                return token;
            }
            catch (Exception e)
            {
                ErrorLogs.Write(e, "CyviMex.Radio.RadikoInfo.getAuth");
                return "";
            }
        }

        /// <summary>
        /// プレーヤーの取得・認証キーの取り出し・認証をまとめて行い、トークンを返す
        /// </summary>
        public async Task<string> getAuthTaskAsync(string authkeyPath)
        {
            return await Task.Run(() =>
            {
                string radikoPlayerPath = Path.GetDirectoryName(authkeyPath) + "\\radikoplayer.swf";
                if (getRadikoPlayer(radikoPlayerPath) && getAuthkey(authkeyPath, "-b 12 " + radikoPlayerPath + " -o " + authkeyPath))
                {
                    return getAuth(authkeyPath);
                }
                return "";
            });
        }

        private HttpWebRequest CreateAuthRequest(string url)
        {
            HttpWebRequest request = CreateRequest(url);
            request.Method = "POST";
            request.ContentLength = 0;
            request.Headers["pragma"] = "no-cache";
            request.Headers["X-Radiko-App"] = "pc_ts";
            request.Headers["X-Radiko-App-Version"] = "4.0.0";
            request.Headers["X-Radiko-User"] = "test-stream";
            request.Headers["X-Radiko-Device"] = "pc";
            return request;
        }

        #endregion

        #region ストリーム

        /// <summary>
        /// ライブの HLS の URL。認証して、局のストリーム一覧から areafree / url / token を返す。
        /// </summary>
        public async Task<List<Dictionary<string, string>>> getHlsUrlTaskAsync(string stationId)
        {
            string token = await getAuthTaskAsync(tempFolder + "\\authkey.jpg");
            XDocument doc = await Task.Run(() => GetXml(string.Format(urlStream, stationId)));
            List<Dictionary<string, string>> urls = new List<Dictionary<string, string>>();
            foreach (XElement url in doc.Descendants("url"))
            {
                if ((string)url.Attribute("timefree") == "1") continue;
                urls.Add(new Dictionary<string, string>
                {
                    { "areafree", (string)url.Attribute("areafree") ?? "0" },
                    { "url", Value(url, "playlist_create_url") },
                    { "token", token }
                });
            }
            return urls;
        }

        /// <summary>
        /// タイムフリーのプレイリスト。playlistApiUrl（url そのもの）、authToken、
        /// playlistUrl（url が返す m3u8 の中の最初のプレイリスト）を返す。ログインか認証に失敗したら空。
        /// </summary>
        public async Task<Dictionary<string, string>> getTimefreePlaylistTaskAsync(string url, string email, string password)
        {
            return await Task.Run(() =>
            {
                Dictionary<string, string> values = new Dictionary<string, string>();
                if (!string.IsNullOrEmpty(email) && !string.IsNullOrEmpty(password) && !Login(email, password))
                {
                    return values;
                }
                string authkeyPath = tempFolder + "\\authkey.jpg";
                string token = getAuthTaskAsync(authkeyPath).Result;
                if (string.IsNullOrEmpty(token))
                {
                    return values;
                }
                values.Add("playlistApiUrl", url);
                values.Add("authToken", token);
                try
                {
                    HttpWebRequest request = CreateRequest(url);
                    request.Headers["X-Radiko-AuthToken"] = token;
                    using (WebResponse response = request.GetResponse())
                    using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                    {
                        string line;
                        while ((line = reader.ReadLine()) != null)
                        {
                            if (line.StartsWith("http"))
                            {
                                values.Add("playlistUrl", line.Trim());
                                break;
                            }
                        }
                    }
                }
                catch (WebException e)
                {
                    ErrorLogs.Write(e, "CyviMex.Radio.RadikoInfo.getTimefreePlaylistTaskAsync");
                }
                return values;
            });
        }

        #endregion

        #region 通信

        private HttpWebRequest CreateRequest(string url)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.CookieContainer = cookies;
            request.Timeout = 30000;
            return request;
        }

        private string GetString(string url)
        {
            using (WebResponse response = CreateRequest(url).GetResponse())
            using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }

        private XDocument GetXml(string url)
        {
            return XDocument.Parse(GetString(url));
        }

        private static string Value(XElement element, string name)
        {
            XElement child = element.Element(name);
            return child == null ? "" : child.Value;
        }

        #endregion
    }
}
