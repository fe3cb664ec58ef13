/*
 * Finds radio stations and plays or records their streams by several routes. Station lists come
 * from a downloaded JSON file or from scraping a web page, and stream addresses are built from a
 * station id. PlayAsync and Rec ask a select-stream API for a WebSocket address and token, write
 * the received binary frames to an .opus file in the temp folder, and then either feed that file
 * to ffplay or convert it with ffmpeg once the socket closes. PlayPython and RecPython instead
 * hand quoted arguments to bundled batch scripts. Rec2 runs ffmpeg against the HLS stream in a
 * loop, reports elapsed time through MessageEvent and joins the pieces when stopped. One instance
 * shares a single socket, ffmpeg process, temp path and set of stop flags across these calls, so
 * the stop methods act on whatever was started last.
 */
using HtmlAgilityPack;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using CyviMex.Common;
using CyviMex.Data;
using SuperSocket.ClientEngine;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.WebSockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace CyviMex.Radio
{
    /// <summary>
    /// Holds one playback or recording session at a time; each start call replaces the socket, temp
    /// path and process fields instead of keeping them per station.
    /// </summary>
    class Jcba
    {
        /// <summary>
        /// Set to false when Rec, RecPython or Rec2 starts, and to true when Rec's conversion
        /// finishes or Rec2 has joined its pieces, so a caller can poll it to learn the output file
        /// is ready.
        /// </summary>
        public bool isStoped = false;

        /// <summary>
        /// Ends Rec2's reconnect loop once true; set by RecStop2 and by RecStopFfmpeg.
        /// </summary>
        private bool _recStop = false;
        private Process playProcess = new Process();
        private Process recProcess = new Process();

        /// <summary>
        /// Each tool path is the running assembly's folder plus a libs subfolder, e.g. an assembly
        /// in C:\App gives C:\App\libs\ffmpeg.exe; the existence checks and batch launches below
        /// rely on these files being there.
        /// </summary>
        public string pathPython = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\libs\\python\\python.exe";
        public string pathJcbaSc = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\libs\\jcba.py";
        public string pathffmpeg = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\libs\\ffmpeg.exe";
        public string pathffplay = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\libs\\ffplay.exe";
        public string pathJcbaPlay = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\libs\\jcba-play.bat";
        public string pathJcbaRec = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\libs\\jcba-rec.bat";
        /// <summary>
        /// Default temp file; PlayAsync and Rec overwrite it with a name derived from the station
        /// id or output file, and their socket handlers read the field when they run, not when they
        /// were attached.
        /// </summary>
        string tempPath = Path.GetTempPath() + "CyviMex\\jcba.opus";

        #region <定義>
        /// <summary>
        /// The ffmpeg started by the latest RecFfmpeg call; RecStopFfmpeg writes to its standard
        /// input to end it.
        /// </summary>
        private Process ffmpegProcess;
        /// <summary>
        /// Target file of the current recording; Rec2 replaces it with the joined file when joining
        /// succeeds, and GetOutFileName returns it.
        /// </summary>
        private string outFileName;
        #endregion
        /// <summary>
        /// One socket shared by PlayAsync and Rec; PlayStopAsync and RecStop close whichever was
        /// opened last, which runs that socket's Closed handler.
        /// </summary>
        WebSocket4Net.WebSocket websocket;
        /// <summary>
        /// Created on the first PlayAsync socket open and reused afterwards; PlayStopAsync stops
        /// it.
        /// </summary>
        FfplayController ffplay;
        /// <summary>
        /// Runs the blocking JSON download on a thread-pool thread so the calling thread is not
        /// held up.
        /// </summary>
        public async Task<List<JcbaStasionInfo>> getStationInfosyncTask()
        {
            return await Task.Run(() => getStationInfo());
        }

        /// <summary>
        /// The station list comes from the JSON source; the page-scraping readers are separate
        /// methods.
        /// </summary>
        public List<JcbaStasionInfo> getStationInfo()
        {
            return getStationInfoFromJson();
        }

        /// <summary>
        /// Downloads the station list as JSON and deserializes it. Json.NET fills each
        /// JcbaStasionInfo through its only constructor, matching parameter names to JSON keys,
        /// then sets remaining public fields such as Service. Copying each item through the
        /// constructor again leaves Service at its default. Any failure, such as a network error or
        /// a body that parses to null, is swallowed and yields the items copied so far, usually
        /// none.
        /// </summary>
        public List<JcbaStasionInfo> getStationInfoFromJson()
        {
            List<JcbaStasionInfo> rtnValue = new List<JcbaStasionInfo>();
            try
            {
                WebRequest request = WebRequest.Create(@"https://downloads.example/files/cyvimex/radio/jcban.json");
                // The request is synchronous and blocks the calling thread until the whole body
                // has been read.
                WebResponse response = request.GetResponse();
                Stream stream = response.GetResponseStream();
                StreamReader reader = new StreamReader(stream);
                string responseBody = reader.ReadToEnd();
                reader.Close();
                response.Close();
                var stationInfos = JsonConvert.DeserializeObject<List<JcbaStasionInfo>>(responseBody);

                foreach (var stationInfo in stationInfos)
                {
                    rtnValue.Add(new JcbaStasionInfo(
                        stationInfo.Id,
                        stationInfo.Name,
                        stationInfo.Area,
                        stationInfo.Logo,
                        stationInfo.StreamUrl,
                        stationInfo.Link
                        ));
                }
            }
            catch (Exception ex)
            {
            }

            return rtnValue;
        }
        /// <summary>
        /// Scrapes the station list from the site's HTML with HtmlAgilityPack. Each list item's h3
        /// text is split on '/' into name and area, e.g. "Station A / Area B" gives name "Station
        /// A" and area "Area B". The player div's id becomes the station id and also builds the
        /// stream address. Any exception ends the scan and returns the stations already added.
        /// </summary>
        public List<JcbaStasionInfo> getStationInfoFromWebPage()
        {
            List<JcbaStasionInfo> rtnValue = new List<JcbaStasionInfo>();
            string name, area;
            string logo = "";
            string link = "";
            string id = "";

            try
            {
                HtmlWeb web = new HtmlWeb();

                web.BrowserTimeout = new TimeSpan(0, 0, 30);
                HtmlAgilityPack.HtmlDocument doc = web.Load("http://www.jcbasimul.com/");

                HtmlNode stationList = doc.DocumentNode.SelectSingleNode("//div[contains(@class, 'stationList')]");

                // The XPath begins with //, so it searches the whole document rather than only
                // inside stationList; a null stationList or areaList still throws, ending the scan
                // through the catch.
                HtmlNodeCollection areaList = stationList.SelectNodes("//div[contains(@class, 'areaList')]/ul/li");
                foreach (var areaItem in areaList)
                {
                    HtmlNode stationItemTitle = areaItem.SelectSingleNode("h3");
                    // A title without '/' makes the read of index 1 throw, which ends the whole
                    // scan through the catch below.
                    string[] stationItemTitles = stationItemTitle.InnerText.Split('/');
                    name = stationItemTitles[0].Trim();
                    area = stationItemTitles[1].Trim();

                    HtmlNode stationItemImg = areaItem.SelectSingleNode("div/div/img");
                    if (stationItemImg != null) logo = stationItemImg.GetAttributeValue("src", "");
                    HtmlNode stationItemPlayer = areaItem.SelectSingleNode("div/div[contains(@class, 'rplayer')]");
                    if (stationItemPlayer != null) id = stationItemPlayer.GetAttributeValue("id", "");
                    HtmlNode stationItemLink = areaItem.SelectSingleNode("div/div[contains(@class, 'officialLink')]/a");
                    if (stationItemLink != null) link = stationItemLink.GetAttributeValue("href", "");

                    // Both checks run because & does not short-circuit; an item is added only when
                    // both id and name are non-empty.
                    if (!string.IsNullOrEmpty(id) & !string.IsNullOrEmpty(name))
                    {
                        rtnValue.Add(new JcbaStasionInfo(id, name, area, logo, GetStreamUrl(id), link));
                    }
                }
            }
            catch (Exception ex)
            {
            }

            return rtnValue;
        }
        /// <summary>
        /// Regex-based scraper of the same page, run asynchronously. It takes the first
        /// &lt;article&gt; block and splits it into &lt;li&gt; items. From each item it pulls the
        /// link, name and area out of the h3, the logo out of div.img, and the id out of a link
        /// carrying the ?radio= query. Exceptions are swallowed and the items collected so far are
        /// returned.
        /// </summary>
        public async Task<List<JcbaStasionInfo>> getStationInfoOld()
        {
            List<JcbaStasionInfo> rtnValue = new List<JcbaStasionInfo>();

            // HTTP
            WebRequest req = WebRequest.Create("http://www.jcbasimul.com/");

            string name, area, url, img, id;

            try
            {
                using (WebResponse result = await req.GetResponseAsync())
                {
                    Encoding encode = Encoding.GetEncoding("utf-8");
                    using (StreamReader reader = new StreamReader(result.GetResponseStream()))
                    {
                        string res = reader.ReadToEnd();

                        Regex r = new Regex("<article>.*?</article>", RegexOptions.Singleline);
                        Match m1 = r.Match(res);

                        r = new Regex("<li>.*?</li>", RegexOptions.Singleline);
                        foreach (Match m in r.Matches(m1.Value))
                        {
                            r = new Regex("<h3>.*?<a href=\"(?<url>.*?)\".*?>(?<name>.*?)</a>.*?<span>(?<area>.*?)</span></h3>", RegexOptions.Singleline);
                            Match m2 = r.Match(m.Groups[0].Value);
                            // Index > 0 serves as the success test: a failed match reports Index
                            // 0, and a real match cannot start at 0 because each item's text
                            // begins with <li>.
                            if (m2.Index > 0)
                            {
                                name = m2.Groups["name"].Value.Trim();
                                area = m2.Groups["area"].Value.Trim();
                                url = m2.Groups["url"].Value.Trim();

                                r = new Regex("<div class=\"img\"><img src=\"(?<img>.*?)\".*?/></div>", RegexOptions.Singleline);
                                Match m3 = r.Match(m.Groups[0].Value);
                                // A missing image or id link leaves an empty string here, because
                                // a failed match's group value is empty; the item is still added.
                                img = m3.Groups["img"].Value.Trim();

                                r = new Regex("<a href=\"https?://www.jcbasimul.com/" + Regex.Escape("?radio=") + "(?<id>.*?)\".*?>", RegexOptions.Singleline);
                                Match m4 = r.Match(m.Groups[0].Value);
                                id = m4.Groups["id"].Value.Trim();

                                rtnValue.Add(new JcbaStasionInfo(id, name, area, img, GetStreamUrl(id), url));
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
            }

            return rtnValue;
        }

        /// <summary>
        /// Inserts the trimmed id into the HLS playlist address template, e.g. id " abc " appears
        /// as "abc" in the path; no lookup or network call is made, and a null id throws.
        /// </summary>
        public string GetStreamUrl(string id)
        {
            string rtnValue = "";
            string format = "https://musicbird-hls.leanstream.co/musicbird/{0}.stream/playlist.m3u8?args=web_03";
            rtnValue = string.Format(format, id.Trim());
            return rtnValue;
        }
        public async Task<string> GetStreamUrlsyncTask(string id)
        {
            return await Task.Run(() => GetStreamUrl(id));
        }

        /// <summary>
        /// Downloads the full list and checks every entry; with duplicate ids the last match wins,
        /// and null comes back when none matches or the download failed.
        /// </summary>
        public async Task<JcbaStasionInfo> GetStationInfo(string id)
        {
            JcbaStasionInfo rtnValue = null;
            List<JcbaStasionInfo> infos = await getStationInfosyncTask();
            foreach (JcbaStasionInfo info in infos)
            {
                if (info.Id == id) rtnValue = info;
            }
            return rtnValue;
        }
        /// <summary>
        /// Starts from the site's default logo and returns a station's own logo only if it is
        /// non-empty; the first matching id ends the search.
        /// </summary>
        public string GetLogo(string id)
        {
            string rtnValue = "https://www.jcbasimul.com/wp2018/wp-content/themes/jcba2018_ver03/shared/img/logo.png";
            try
            {
                var infos = getStationInfoFromJson();
                foreach (var info in infos)
                {
                    if (info.Id == id)
                    {
                        if (!string.IsNullOrEmpty(info.Logo)) rtnValue = info.Logo;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                Common.ErrorLogs.Write(ex, "CyviMex.Radio.Jcba.GetLogo", null);
            }
            return rtnValue;
        }
        /// <summary>
        /// Starts live playback through the WebSocket route. The select-stream API reply must carry
        /// code "200" as a string, plus a location and a token. The socket sends the token on open,
        /// each binary frame is appended to the temp .opus file, and ffplay reads that growing
        /// file. The method returns once Open has been called; it contains no await, so it
        /// completes synchronously and playback continues in the event handlers.
        /// </summary>
        public async System.Threading.Tasks.Task PlayAsync(string id)
        {
            string urlApi = "https://api.radimo.smen.biz/api/v1/select_stream?station=" + id + "&channel=0&quality=high&burst=5";
            // For id "abc" the file is %TEMP%\CyviMex\abc.opus; the CyviMex folder must already
            // exist, otherwise the FileStream below throws and the exception is only printed.
            tempPath = Path.GetTempPath() + @"CyviMex\" + Path.GetFileNameWithoutExtension(id) + ".opus";
            try
            {
                WebRequest request = WebRequest.Create(urlApi);
                WebResponse response = request.GetResponse();
                Stream stream = response.GetResponseStream();
                StreamReader reader = new StreamReader(stream);
                string responseBody = reader.ReadToEnd();
                reader.Close();
                response.Close();
                // A reply that is not valid JSON throws here and is logged by the outer catch; a
                // code other than "200" returns without any message.
                var jsonObj = JObject.Parse(responseBody);
                string code = (string)jsonObj["code"];
                if (code == "200")
                {
                    string wsUrl = (string)jsonObj["location"];
                    string token = (string)jsonObj["token"];

                    if (!string.IsNullOrEmpty(wsUrl) && !string.IsNullOrEmpty(token))
                    {
                        try
                        {
                            // FileMode.Create truncates a file left from an earlier run; the
                            // stream and writer stay open until the Closed handler closes them.
                            var fs = new FileStream(tempPath, FileMode.Create);
                            var sw = new BinaryWriter(fs);

                            websocket = new WebSocket4Net.WebSocket(wsUrl, "listener.fmplapla.com", null, null, "", "", (WebSocket4Net.WebSocketVersion)(-1), null, System.Security.Authentication.SslProtocols.None, 0);

                            websocket.Opened += async (s, e) =>
                            {
                                // The token from the API reply is the first message sent on the
                                // socket.
                                websocket.Send(token);
                                // The one-second wait lets frames reach the temp file before
                                // ffplay opens it; -nodisp runs ffplay without a window and -vn
                                // ignores any video.
                                await Task.Delay(1000);
                                if (ffplay == null) ffplay = new FfplayController();
                                ffplay.StartFFPLAY("-vn -nodisp -infbuf -i \"" + tempPath + "\"");
                            };
                            // The writer and file are closed before the delete so the handle on
                            // the temp file is released; attributes are reset to Normal because
                            // File.Delete refuses a read-only file.
                            websocket.Closed += (s, e) =>
                            {
                                websocket.Dispose();

                                sw.Close();
                            sw.Dispose();
                            fs.Close();
                            fs.Dispose();

                            if (File.Exists(tempPath))
                            {
                                File.SetAttributes(@tempPath, FileAttributes.Normal);
                                File.Delete(@tempPath);
                            }
                        };
                            // On error the socket is only disposed; file cleanup is done in the
                            // Closed handler.
                            websocket.Error += (s, e) =>
                            {
                                websocket.Dispose();
                            };
                            websocket.MessageReceived += (s, e) =>
                            {
                            };
                            // Frames are written as they arrive, so the temp file grows for as
                            // long as the socket is open.
                            websocket.DataReceived += (s, e) =>
                            {
                                sw.Write(e.Data);
                            };
                            // Open starts the connection and returns; the handlers above run later
                            // as socket events arrive.
                            websocket.Open();
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine("Exception: {0}", ex);
                        }
                        finally
                        {
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Common.ErrorLogs.Write(ex, "CyviMex.Radio.Jcba.Play", null);
            }
        }

        /// <summary>
        /// Checks that the script and batch file exist and that the id can be quoted, then starts
        /// PlayPythonExecute on the thread pool without waiting, so the call returns while the
        /// script is still running.
        /// </summary>
        public void PlayPython(string id)
        {
            if (!File.Exists(pathJcbaSc))
            {
                Console.WriteLine(@"jcbaスクリプトが見つかりませんでした。<Error:Execute>");
                return;
            }
            if (!File.Exists(pathJcbaPlay))
            {
                Console.WriteLine(@"jcbaPlayスクリプトが見つかりませんでした。<Error:Execute>");
                return;
            }
            var option = QuoteBatchArgument(id);
            if (option == null)
            {
                Console.WriteLine(@"jcbaPlayスクリプトに渡せない引数です。<Error:Execute>");
                return;
            }
            Console.WriteLine(option);
            Task.Run(() => PlayPythonExecute(option));
        }

        /// <summary>
        /// Wraps a value in double quotes so it reaches the batch file as one argument, e.g. abc
        /// gives "abc" and null gives "". Values containing a double quote, CR or LF return null
        /// because they could not stay inside one quoted argument.
        /// </summary>
        private static string QuoteBatchArgument(string value)
        {
            value = value ?? "";
            if (value.IndexOf('"') >= 0 || value.IndexOf('\r') >= 0 || value.IndexOf('\n') >= 0) return null;
            return "\"" + value + "\"";
        }

        public async Task PlayPythonExecuteAsync(string option)
        {
            await Task.Run(() => PlayPythonExecute(option));
        }
        /// <summary>
        /// Starts the play batch file with the given arguments, echoes its standard-error lines to
        /// the console and blocks until it exits. The bundled python.exe is checked first, but the
        /// process started is the batch file.
        /// </summary>
        public void PlayPythonExecute(string option)
        {
            if (!File.Exists(pathPython))
            {
                Console.WriteLine(@"Pythonが見つかりませんでした。<Error:Execute>");
                return;
            }

            try
            {
                playProcess = new Process();
                playProcess.StartInfo.CreateNoWindow = true;
                playProcess.StartInfo.UseShellExecute = false;
                playProcess.StartInfo.FileName = pathJcbaPlay;
                playProcess.StartInfo.Arguments = option;

                playProcess.EnableRaisingEvents = true;

                playProcess.StartInfo.RedirectStandardError = true;
                playProcess.ErrorDataReceived += new DataReceivedEventHandler(playPythonOutputDataReceived);

                playProcess.Start();

                // BeginErrorReadLine must follow Start; reading stderr asynchronously keeps the
                // redirected pipe from filling while WaitForExit blocks.
                playProcess.BeginErrorReadLine();
                playProcess.WaitForExit();
            }
            catch (Exception ex)
            {
                Common.ErrorLogs.Write(ex, "CyviMex.Radio.Jcba.PlayExecute", null);
            }
        }

        /// <summary>
        /// Called for each stderr line; the null Data sent when the stream ends is skipped, as are
        /// empty lines.
        /// </summary>
        private void playPythonOutputDataReceived(object sender, DataReceivedEventArgs e)
        {
            if (!string.IsNullOrEmpty(e.Data))
            {
                try
                {
                    Console.WriteLine(e.Data);
                }
                catch (Exception ex)
                {
                    Common.ErrorLogs.Write(ex, "CyviMex.Radio.Jcba.outputDataReceived", null);
                }
            }
        }

        /// <summary>
        /// ffplay is asked to stop before the socket closes, so the player ends before the Closed
        /// handler deletes the file it reads. Nothing is awaited, so the task completes at once.
        /// </summary>
        public async Task PlayStopAsync()
        {
            if (ffplay != null) ffplay.Stop();
            if (websocket != null) websocket.Close();
        }

        /// <summary>
        /// Starts an Rtmpgw gateway for the station's address with the options --rtmp "&lt;url&gt;"
        /// --live and returns the started gateway to the caller.
        /// </summary>
        public async Task<Rtmpgw> Play3(string id)
        {
            string streamUrl = await GetStreamUrlsyncTask(id);
            string rtmpoptions = "";
            rtmpoptions = rtmpoptions + @"--rtmp ""{0}""";
            rtmpoptions = rtmpoptions + @" --live";
            rtmpoptions = string.Format(rtmpoptions, streamUrl);
            var gw = new Rtmpgw(rtmpoptions);
            var process = gw.Start();
            var rtmpgwUri = "http://" + gw.address + ":" + gw.port;
            return gw;
        }
        /// <summary>
        /// Plays the station's address directly with an FfplayController, passing -rtmp_live 1, and
        /// returns the player to the caller.
        /// </summary>
        public async Task<FfplayController> Play2(string id)
        {
            string streamUrl = await GetStreamUrlsyncTask(id);
            var player = new FfplayController();
            player.PlayRadio(streamUrl, "-rtmp_live 1", "");
            return player;
        }

        /// <summary>
        /// Records through the same WebSocket route as PlayAsync, but without a player. When the
        /// socket closes, the temp .opus file is remuxed into the output file with -acodec copy and
        /// then deleted, and only after that does isStoped become true; if the temp file is
        /// missing, isStoped stays false.
        /// </summary>
        public async Task Rec(string id, string filename)
        {
            isStoped = false;
            var path = filename;
            this.outFileName = filename;
            string urlApi = "https://api.radimo.smen.biz/api/v1/select_stream?station=" + id + "&channel=0&quality=high&burst=5";
            // For D:\rec\show.m4a the temp file is %TEMP%\CyviMex\show.m4a.opus, which keeps the
            // full file name including its extension.
            tempPath = Path.GetTempPath() + @"CyviMex\" + Path.GetFileName(filename) + ".opus";
            try
            {
                WebRequest request = WebRequest.Create(urlApi);
                WebResponse response = request.GetResponse();
                Stream stream = response.GetResponseStream();
                StreamReader reader = new StreamReader(stream);
                string responseBody = reader.ReadToEnd();
                reader.Close();
                response.Close();
                var jsonObj = JObject.Parse(responseBody);
                string code = (string)jsonObj["code"];
                if (code == "200")
                {
                    string wsUrl = (string)jsonObj["location"];
                    string token = (string)jsonObj["token"];

                    if (!string.IsNullOrEmpty(wsUrl) && !string.IsNullOrEmpty(token))
                    {
                        try
                        {
                            var fs = new FileStream(tempPath, FileMode.Create);
                            var sw = new BinaryWriter(fs);

                            websocket = new WebSocket4Net.WebSocket(wsUrl, "listener.fmplapla.com", null, null, "", "", (WebSocket4Net.WebSocketVersion)(-1), null, System.Security.Authentication.SslProtocols.None, 0);

                            // Only the token is sent on the socket; everything after that is
                            // received.
                            websocket.Opened += (s, e) =>
                            {
                                Console.WriteLine("open");
                                websocket.Send(token);
                            };
                            websocket.Closed += (s, e) =>
                            {
                                Console.WriteLine("Closed");
                                websocket.Dispose();
                                sw.Close();
                                sw.Dispose();
                                fs.Close();
                                fs.Dispose();

                                if (System.IO.File.Exists(tempPath))
                                {
                                    CyviMex.Common.FfmpegController ff = new CyviMex.Common.FfmpegController();
                                    // ConvertNoSync returns only after ffmpeg has exited, so the
                                    // temp file is no longer read when it is deleted.
                                    ff.ConvertNoSync(tempPath, outFileName, "-acodec copy");
                                    if (System.IO.File.Exists(tempPath)) System.IO.File.Delete(tempPath);
                                    isStoped = true;
                                }
                            };
                            websocket.Error += (s, e) =>
                            {
                                Console.WriteLine("Error");
                                websocket.Dispose();
                            };
                            websocket.MessageReceived += (s, e) =>
                            {
                                Console.WriteLine(".MessageReceived");
                            };
                            websocket.DataReceived += (s, e) =>
                            {
                                sw.Write(e.Data);
                            };
                            websocket.Open();
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine("Exception: {0}", ex);
                        }
                        finally
                        {
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Common.ErrorLogs.Write(ex, "CyviMex.Radio.Jcba.Play", null);
            }
        }

        /// <summary>
        /// Validates the script files and both arguments, then runs RecPythonExecute on the thread
        /// pool with "id" "file" as its argument string, returning without waiting.
        /// </summary>
        public void RecPython(string id, string filename)
        {
            isStoped = false;
            var path = filename;
            this.outFileName = filename;
            if (!File.Exists(pathJcbaSc))
            {
                Console.WriteLine(@"jcbaスクリプトが見つかりませんでした。<Error:Execute>");
                return;
            }
            if (!File.Exists(pathJcbaRec))
            {
                Console.WriteLine(@"jcbaPlayスクリプトが見つかりませんでした。<Error:Execute>");
                return;
            }
            var quotedId = QuoteBatchArgument(id);
            var quotedFileName = QuoteBatchArgument(filename);
            if (quotedId == null || quotedFileName == null)
            {
                Console.WriteLine(@"jcbaRecスクリプトに渡せない引数です。<Error:Execute>");
                return;
            }
            var option = quotedId + " " + quotedFileName;
            Console.WriteLine(option);
            Task.Run(() => RecPythonExecute(option));
        }

        /// <summary>
        /// Same launch sequence as PlayPythonExecute, but with the recording batch file; the
        /// calling thread blocks until the script exits.
        /// </summary>
        public void RecPythonExecute(string option)
        {
            if (!File.Exists(pathPython))
            {
                Console.WriteLine(@"Pythonが見つかりませんでした。<Error:Execute>");
                return;
            }
            try
            {
                recProcess = new Process();
                recProcess.StartInfo.CreateNoWindow = true;
                recProcess.StartInfo.UseShellExecute = false;
                recProcess.StartInfo.FileName = pathJcbaRec;
                recProcess.StartInfo.Arguments = option;

                //イベントハンドラがExitedイベントを処理するように設定することによって、プロセスの終了を通知するように要求できます。
                recProcess.EnableRaisingEvents = true;

                recProcess.StartInfo.RedirectStandardError = true;
                recProcess.ErrorDataReceived += new DataReceivedEventHandler(recPythonOutputDataReceived);

                recProcess.Start();

                recProcess.BeginErrorReadLine();

                recProcess.WaitForExit();
            }
            catch (Exception ex)
            {
                Common.ErrorLogs.Write(ex, "CyviMex.Radio.Jcba.PlayExecute", null);
            }
        }
        /// <summary>
        /// Echoes each non-empty stderr line of the recording script to the console.
        /// </summary>
        private void recPythonOutputDataReceived(object sender, DataReceivedEventArgs e)
        {
            if (!string.IsNullOrEmpty(e.Data))
            {
                try
                {
                    Console.WriteLine(e.Data);
                }
                catch (Exception ex)
                {
                    Common.ErrorLogs.Write(ex, "CyviMex.Radio.Jcba.outputDataReceived", null);
                }
            }
        }

        /// <summary>
        /// Closing the shared socket triggers Rec's Closed handler, which converts the temp file
        /// and sets isStoped.
        /// </summary>
        public void RecStop()
        {
            Console.WriteLine("RecStop!");
            if (websocket != null) websocket.Close();
        }

        /// <summary>
        /// Records the HLS stream with ffmpeg and reconnects after each exit until a stop is
        /// requested. Each pass writes a new file: with filename D:\rec\show.m4a the first pass
        /// uses that name as is. Later passes take the count of kept files and add one when the
        /// last kept file exists, giving show_2.m4a, show_3.m4a and so on. Only files that exist
        /// after a pass are kept, a pass that writes no file reuses the same name, and a one-second
        /// pause separates passes.
        /// </summary>
        public void Rec2(string id, string title, string filename)
        {
            isStoped = false;
            var path = filename;
            this.outFileName = filename;
            List<string> fileNames = new List<string>();
            do
            {
                try
                {
                    int overCount = fileNames.Count;
                    if (overCount > 0)
                    {
                        if (File.Exists(fileNames.Last())) overCount = fileNames.Count + 1;
                        path = System.IO.Path.GetDirectoryName(filename) + "\\" + System.IO.Path.GetFileNameWithoutExtension(filename) + "_" + overCount + Path.GetExtension(filename);
                    }
                    // Blocks until ffmpeg exits, whether because the stream ended, an error
                    // occurred or a stop was requested.
                    RecFfmpeg(id, title, path);
                }
                catch
                {
                    Console.WriteLine("通信障害によりデータ取得に失敗。再録音を試みます。");
                }
                if (File.Exists(path)) fileNames.Add(path);

                // The pause is skipped once a stop is requested, so the loop ends without delay.
                if (!_recStop) System.Threading.Thread.Sleep(1000);
            } while (!_recStop);


            // With three pieces starting at show.m4a the joined file is show(@3).m4a. The pieces
            // are deleted only when that file exists, and outFileName then points to it. With a
            // single piece, outFileName keeps the original name.
            if (fileNames.Count > 1)
            {
                try
                {
                    var newPath = System.IO.Path.GetDirectoryName(fileNames[0]) + "\\" + System.IO.Path.GetFileNameWithoutExtension(fileNames[0]) + "(@" + (fileNames.Count) + ")" + Path.GetExtension(fileNames[0]);
                    CyviMex.Common.FfmpegController ff = new CyviMex.Common.FfmpegController();
                    ff.ConcatAudio(newPath, fileNames);
                    if (System.IO.File.Exists(newPath))
                    {
                        this.outFileName = newPath;
                        foreach (var file in fileNames)
                        {
                            Common.Delete.File(file);
                        }
                    }
                }
                catch
                {
                    Console.WriteLine("分割されたファイルの結合に失敗しました");
                }
            }


            // Set even when joining failed, so here isStoped only says that the loop has ended.
            isStoped = true;
        }


        /// <summary>
        /// Setting the flag first means Rec2's loop stops after its current pass even when no
        /// ffmpeg is running.
        /// </summary>
        public void RecStop2()
        {
            _recStop = true;
            RecStopFfmpeg();
        }

        public string GetOutFileName()
        {
            return this.outFileName;
        }
        #region <コールバック>
        /// <summary>
        /// MessageEvent reports the elapsed recording time, parsed from ffmpeg's progress output.
        /// </summary>
        public delegate void MessageMethodDelegate(TimeSpan ts);
        public event MessageMethodDelegate MessageEvent;
        #endregion

        #region <録音>

        /// <summary>
        /// Builds one ffmpeg command that copies the station's HLS audio into filename with tags,
        /// runs it and blocks until it exits. The arguments are -i &lt;url&gt; -vn -acodec copy
        /// -bsf aac_adtstoasc -movflags faststart, then the tag options, then -y to overwrite and
        /// the quoted file name; the stream address is not quoted.
        /// </summary>
        private void RecFfmpeg(string id, string title, string filename)
        {
            var pathFF = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + @"\libs\ffmpeg.exe";

            string streamUrl = GetStreamUrl(id);
            if (string.IsNullOrEmpty(streamUrl))
            {
                Console.WriteLine("No StreamUrl");
                return;
            }
            string format = "";
            format = format + @"-i " + streamUrl;
            format = format + @" -vn";
            format = format + @" -acodec copy";
            format = format + @" -bsf aac_adtstoasc";
            format = format + @" -movflags faststart";

            string _title = title;
            string _station = "";
            // The last [...] group in the title names the station, e.g. "Morning Show [ABC] [XYZ]"
            // gives XYZ and leaves the title "Morning Show [ABC] "; only that group is removed.
            Regex rStation = new Regex(@"\[(?<station>.*?)\]", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            Match mStation = rStation.Match(_title);
            while (mStation.Success)
            {
                _station = mStation.Groups["station"].Value;
                mStation = mStation.NextMatch();
            }

            if (!string.IsNullOrEmpty(_station))
                _title = _title.Replace("[" + _station + "]", "");
            string desc = "";
            // desc is empty and the current time is passed as the start time for the tags.
            format = format + CyviMex.Common.ID3.GetRadioFfmpegOptions(_title, _station, desc, DateTime.Now);
            format = format + @" -y";
            format = format + @" """ + filename + @"""";
            string options = format;

            // Each call adds another handler for Ctrl+C and for process exit; both only ask the
            // running ffmpeg to quit, which does nothing once it has exited.
            System.Console.CancelKeyPress += RecFfmpeg_closeHandler;
            AppDomain.CurrentDomain.ProcessExit += RecFfmpeg_CurrentDomain_ProcessExit;


            var logFileName = Common.Constants.PathAppDataFolder + @"\logs\recffmpeg_" + System.IO.Path.GetFileNameWithoutExtension(filename) + ".log";
            // Creating the folder first keeps File.Delete below from throwing
            // DirectoryNotFoundException; deleting a missing file in an existing folder does not
            // throw.
            if (!Directory.Exists(System.IO.Path.GetDirectoryName(logFileName)))
            {
                Directory.CreateDirectory(System.IO.Path.GetDirectoryName(logFileName));
            }
            ProcessStartInfo startInfo = new ProcessStartInfo(pathFF, options) {
                CreateNoWindow = true, UseShellExecute = false,
                RedirectStandardError = true
            };
            this.ffmpegProcess = new Process();
            this.ffmpegProcess.EnableRaisingEvents = true;
            this.ffmpegProcess.StartInfo = startInfo;
            this.ffmpegProcess.Exited += RecFfmpeg_Exited;
            this.ffmpegProcess.StartInfo.RedirectStandardError = true;
            // Standard input is redirected so that RecStopFfmpeg can send q to this process.
            this.ffmpegProcess.StartInfo.RedirectStandardInput = true;

            //ffmpeg.exeはなぜか知らないが、vbsより起動してログファイルを指定すると緊急停止ができないので、ログファイルを削除
            System.IO.File.Delete(logFileName);
            this.ffmpegProcess.ErrorDataReceived += (sender, e) =>
            {
                if (!string.IsNullOrEmpty(e.Data))
                {

                    string strLine = e.Data;
                    // The lazy group takes the text from time= up to the next space, e.g. "
                    // time=00:01:05.20 bitrate" gives 00:01:05.20, which parses to 1 min 5.2 s and
                    // is reported as 00:01:15.2 after the fixed 10 s is added.
                    System.Text.RegularExpressions.Regex parser = new System.Text.RegularExpressions.Regex(@" time=(.*?) ", RegexOptions.IgnoreCase);
                    System.Text.RegularExpressions.Match m = parser.Match(strLine);
                    string timeString = m.Groups[1].ToString().Trim();
                    var handler = MessageEvent;
                    if (timeString != "")
                    {
                        // A value that cannot be read, such as "N/A", is skipped without
                        // reporting.
                        TimeSpan parsedTime;
                        if (TimeSpan.TryParse(timeString, out parsedTime))
                        {
                            var timeSpan = parsedTime + new TimeSpan(0, 0, 10);


                            if (handler != null) handler(timeSpan);
                        }

                    }
                    else
                    {
                        // Any stderr line without a time value reports a fixed 30 seconds.
                        // Nothing is reported when no subscriber is attached.
                        if (handler != null) handler(TimeSpan.Parse("00:00:30"));
                    }
                }
            };
            this.ffmpegProcess.Start();
            ffmpegProcess.BeginErrorReadLine();
            // When ffmpeg exits on its own, the RecStopFfmpeg call below finds HasExited true and
            // does nothing.
            this.ffmpegProcess.WaitForExit();

            RecStopFfmpeg();

        }
        /// <summary>
        /// Ctrl+C ends ffmpeg through q, so ffmpeg can finish writing the output file.
        /// </summary>
        protected void RecFfmpeg_closeHandler(object sender, ConsoleCancelEventArgs args)
        {
            RecStopFfmpeg();
        }
        /// <summary>
        /// Process exit ends ffmpeg the same way as Ctrl+C.
        /// </summary>
        protected void RecFfmpeg_CurrentDomain_ProcessExit(object sender, EventArgs e)
        {
            RecStopFfmpeg();
        }

        /// <summary>
        /// Exited is subscribed, but its handler does nothing; RecFfmpeg learns of the exit through
        /// WaitForExit instead.
        /// </summary>
        private void RecFfmpeg_Exited(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Sends q to ffmpeg's standard input, which makes ffmpeg stop and finalize the output
        /// file. Any exception, such as one from a process that ended between the check and the
        /// write, is swallowed.
        /// </summary>
        private void RecStopFfmpeg()
        {
            try
            {
                if (this.ffmpegProcess != null && !this.ffmpegProcess.HasExited)
                {
                    // _recStop is set before ffmpeg is asked to quit. Rec2's loop then ends after
                    // this pass instead of reconnecting. Here the flag is only set while an ffmpeg
                    // process is still running.
                    _recStop = true;

                    StreamWriter sw = this.ffmpegProcess.StandardInput;
                    sw.WriteLine("q");
                    sw.Close();
                }
            }
            catch (Exception ex)
            {
                //tries to kill already finished process !!!


                if (ex.Source != null)
                {
                }
            }
        }
        /// <summary>
        /// Force-kills a process and its children with the system taskkill (/PID id /T /F), waiting
        /// at most one second for taskkill itself.
        /// </summary>
        private void KillProcessTree(Process process)
        {
            var killProcessPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), "taskkill.exe");
            using (var p = new Process())
            {
                p.StartInfo.FileName = killProcessPath;
                p.StartInfo.Arguments = string.Format("/PID {0} /T /F", process.Id);
                p.StartInfo.CreateNoWindow = true;
                p.StartInfo.UseShellExecute = false;
                p.Start();
                p.WaitForExit(1000);
            }
        }

        #endregion
    }
    /// <summary>
    /// Plain holder for one station; the constructor sets every field except Service, which keeps
    /// its default "jcba".
    /// </summary>
    class JcbaStasionInfo
    {
        public string Id;
        public string Name;
        public string Area;
        public string Logo;
        public string StreamUrl;
        public string Link;
        public string Service = "jcba";
        public JcbaStasionInfo(string id, string name, string area, string logo, string streamUrl, string link)
        {
            Id = id;
            Name = name;
            Area = area;
            Logo = logo;
            StreamUrl = streamUrl;
            Link = link;
        }
    }
}
