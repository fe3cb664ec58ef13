/*
 * Finds the stations of one radio simulcast service and plays or records their streams in several
 * ways. Station lists come from a JSON feed, and HTML scraping and regex parsing are kept as
 * alternatives; each station's HLS playlist URL is built from its id. For playback and recording,
 * the code either asks a stream-selection API for a WebSocket endpoint and token, writes the
 * socket's binary frames to a temp .opus file and hands that file to ffplay or ffmpeg, or it
 * launches batch scripts, rtmpgw or ffmpeg directly. Instance fields carry state between calls:
 * the current socket, the temp path, the output name, isStoped and _recStop. A stop method
 * therefore acts on whatever the last start call set up, and Rec2 drives RecFfmpeg in a retry loop
 * until RecStop2 ends it.
 */
using CyviMex.Common;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using WebSocket4Net;

namespace CyviMex.Radio
{
    /// <summary>
    /// Each start method overwrites the shared socket, process and file fields, so a stop method
    /// only reaches the session that was started last.
    /// </summary>
    class Jcba
    {
        /// <summary>
        /// RecFfmpeg sets this for each recording pass, and RecStopFfmpeg writes "q" to its
        /// standard input to end it.
        /// </summary>
        private Process ffmpegProcess = null;
        /// <summary>
        /// Target path for Rec, RecPython and Rec2, returned by GetOutFileName. Rec's Closed
        /// handler converts into it, and Rec2 replaces it with the merged file's name when parts
        /// are joined.
        /// </summary>
        private string outFileName;
        /// <summary>
        /// Rec, RecPython and Rec2 clear it when they start. It turns true at the end of Rec2, or
        /// in Rec's Closed handler when the temp file was present. RecPython never sets it back.
        /// </summary>
        public bool isStoped =false;
        /// <summary>
        /// Loop guard for Rec2. RecStop2 sets it, and so does RecStopFfmpeg when it finds ffmpeg
        /// still running.
        /// </summary>
        private bool _recStop = false;
        /// <summary>
        /// Only the most recent socket from PlayAsync or Rec is kept here, so RecStop and
        /// PlayStopAsync close that one.
        /// </summary>
        private WebSocket websocket;
        /// <summary>
        /// PlayAsync's Opened handler creates it on first use and reuses it afterwards;
        /// PlayStopAsync stops it.
        /// </summary>
        private FfplayController ffplay;
        public delegate void MessageMethodDelegate(TimeSpan ts);
        /// <summary>
        /// RecFfmpeg raises this with the progress time it parses from ffmpeg's stderr.
        /// </summary>
        public event MessageMethodDelegate MessageEvent;
        /// <summary>
        /// PlayPythonExecute and RecPythonExecute replace these with a new Process at the start of
        /// each run.
        /// </summary>
        Process playProcess = new Process();
        Process recProcess = new Process();
        /// <summary>
        /// Tool paths resolve into a libs folder beside the running assembly; for example, an
        /// assembly in C:\App gives C:\App\libs\ffmpeg.exe. The Python interpreter and the scripts
        /// are checked with File.Exists before they are used.
        /// </summary>
        public string pathPython = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\" + "libs" + "\\python\\python.exe";
        public string pathJcbaSc = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\" + "libs" + "\\jcba.py";
        public string pathffmpeg = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\" + "libs" + "\\ffmpeg.exe";
        public string pathffplay = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\" + "libs" + "\\ffplay.exe";
        public string pathJcbaPlay = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\" + "libs" + "\\jcba-play.bat";
        public string pathJcbaRec = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\" + "libs" + "\\jcba-rec.bat";
        /// <summary>
        /// Default temp file, which PlayAsync and Rec overwrite on each call. The socket handlers
        /// read this field when they fire, not the value it had when they were attached.
        /// </summary>
        private string tempPath = Path.GetTempPath() + "CyviMex\\jcba.opus";
        /// <summary>
        /// Runs the blocking JSON download on the thread pool so callers can await it.
        /// </summary>
        public async Task<List<JcbaStasionInfo>> getStationInfosyncTask()
        {
            var stasionInfo = await Task.Run(() =>
            {
                return getStationInfo();
            });
            return stasionInfo;
        }
        /// <summary>
        /// Delegates to the JSON feed; the page scrapers below are alternative sources.
        /// </summary>
        public List<JcbaStasionInfo> getStationInfo()
        {
            return getStationInfoFromJson();
        }
        /// <summary>
        /// Downloads the station list as JSON and rebuilds each entry through the constructor, so
        /// every item keeps the default Service value even if the feed carried another. Any failure
        /// is swallowed and returns what was added so far, usually an empty list. This includes a
        /// body of JSON null, which deserializes to null and makes the loop throw.
        /// </summary>
        public List<JcbaStasionInfo> getStationInfoFromJson()
        {
            var newRecords = new List<JcbaStasionInfo>();
            try
            {
                var req = HttpWebRequest.Create(@"https://stations.example/radio/jcban.json");
                WebResponse res = req.GetResponse();
                StreamReader reader = new StreamReader(res.GetResponseStream());
                var raw = reader.ReadToEnd();
                reader.Close();
                res.Close();
                List<JcbaStasionInfo> stations = Newtonsoft.Json.JsonConvert.DeserializeObject<List<JcbaStasionInfo>>(raw);
                foreach (var station in stations)
                {
                    newRecords.Add(new JcbaStasionInfo(station.Id, station.Name, station.Area, station.Logo, station.StreamUrl, station.Link));
                }
            }
            catch (Exception)
            {
            }
            return newRecords;
        }
        /// <summary>
        /// Scrapes the service's home page with HtmlAgilityPack. Each list item's h3 text is split
        /// on '/' into name and area, so a heading without '/' makes frags[1] throw, and the catch
        /// returns the stations collected up to that point.
        /// </summary>
        public List<JcbaStasionInfo> getStationInfoFromWebPage()
        {
            var all = new List<JcbaStasionInfo>();
            string area;
            string name;
            string url = "";
            string logo = "";
            string id = "";
            try
            {
                HtmlAgilityPack.HtmlWeb web = new HtmlAgilityPack.HtmlWeb();
                web.BrowserTimeout = new TimeSpan(0, 0, 30);
                var doc = web.Load(@"http://www.jcbasimul.com/");
                // If the stationList div is absent, div is null and the next line throws, which
                // ends in an empty list.
                var div = doc.DocumentNode.SelectSingleNode("//div[contains(@class, 'stationList')]");
                var nodeStations = div.SelectNodes("//div[contains(@class, 'areaList')]/ul/li");

                foreach (var item in nodeStations)
                {
                    var frags = item.SelectSingleNode("h3").InnerText.Split('/');
                    name = frags[0].Trim();
                    area = frags[1].Trim();
                    var node3 = item.SelectSingleNode("div/div/img");
                    if (node3 != null)
                    {
                        logo = node3.GetAttributeValue("src", "");
                    }
                    var node4 = item.SelectSingleNode("div/div[contains(@class, 'rplayer')]");
                    if (node4 != null)
                    {
                        id = node4.GetAttributeValue("id", "");
                    }
                    var node5 = item.SelectSingleNode("div/div[contains(@class, 'officialLink')]/a");
                    if (node5 != null)
                    {
                        url = node5.GetAttributeValue("href", "");
                    }
                    // The rplayer div's id becomes the station id, and the stream URL is derived
                    // from it. Items need both a non-empty id and a non-empty name.
                    if (!string.IsNullOrEmpty(id) & !string.IsNullOrEmpty(name))
                    {
                        all.Add(new JcbaStasionInfo(id, name, area, logo, GetStreamUrl(id), url));
                    }
                }
            }
            catch (Exception)
            {
            }
            return all;
        }
        /// <summary>
        /// Older parser that reads the home page with regular expressions. It takes the first
        /// &lt;article&gt; block and treats each &lt;li&gt; inside it as a station. It pulls name,
        /// area and link from the li's h3, the logo from the img div, and the id from a link's
        /// radio= query value. Network and parse errors are swallowed, and what was gathered so far
        /// is returned.
        /// </summary>
        public async Task<List<JcbaStasionInfo>> getStationInfoOld()
        {
            var stasion = new List<JcbaStasionInfo>();
            var req = HttpWebRequest.Create(@"http://www.jcbasimul.com/");
            try
            {
                using (WebResponse res = await req.GetResponseAsync())
                {
                    Encoding enc = Encoding.GetEncoding("utf-8");
                    using (StreamReader sr = new StreamReader(res.GetResponseStream()))
                    {
                        string html = sr.ReadToEnd();
                        string pattern;
                        //全国カテゴリ以下を取得する条件
                        pattern = @"<article>.*?</article>";
                        Regex regs = new Regex(pattern, RegexOptions.Singleline);
                        // If there is no <article>, cat.Value is empty and the loop below finds
                        // nothing.
                        Match cat = regs.Match(html);
                        //エリアを取得する条件
                        pattern = @"<li>.*?</li>";
                        Regex regl = new Regex(pattern, RegexOptions.Singleline);
                        foreach (Match matchItem in regl.Matches(cat.Value))
                        {
                            //局の一覧を取得する条件
                            pattern = @"<h3>.*?<a href=""(?<url>.*?)"".*?>(?<name>.*?)</a>.*?<span>(?<area>.*?)</span></h3>";
                            Regex regStations = new Regex(pattern, RegexOptions.Singleline);
                            Match stations = regStations.Match(matchItem.Groups[0].Value);
                            // A failed Match has Index 0. The li text always starts with "<li>",
                            // so a real h3 match begins at 4 or later, and Index > 0 therefore
                            // means the pattern matched.
                            if (stations.Index > 0)
                            {
                                var name = stations.Groups["name"].Value.Trim();
                                var area = stations.Groups["area"].Value.Trim();
                                var url = stations.Groups["url"].Value.Trim();
                                pattern = @"<div class=""img""><img src=""(?<img>.*?)"".*?/></div>"; 
                                Regex reg = new Regex(pattern, RegexOptions.Singleline);
                                var img = reg.Match(matchItem.Groups[0].Value).Groups["img"].Value.Trim();
                                // Regex.Escape makes the '?' before radio= literal. The id is
                                // everything up to the closing quote, so ...?radio=abc" gives abc.
                                pattern = @"<a href=""https?://www.jcbasimul.com/" + Regex.Escape(@"?radio=") + @"(?<id>.*?)"".*?>";
                                Regex reg1 = new Regex(pattern, RegexOptions.Singleline);
                                var id = reg1.Match(matchItem.Groups[0].Value).Groups["id"].Value.Trim();
                                // If the img or id pattern misses, its group value is empty, and
                                // the station is still added with an empty logo or id.
                                stasion.Add(new JcbaStasionInfo(id, name, area, img, GetStreamUrl(id), url));
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            return stasion;
        }

        /// <summary>
        /// Trims the id, percent-encodes it and places it in a fixed HLS playlist template; for
        /// example, " my fm " becomes my%20fm. A null id throws NullReferenceException.
        /// </summary>
        public string GetStreamUrl(string id)
        {
            return string.Format("https://musicbird-hls.leanstream.co/musicbird/{0}.stream/playlist.m3u8?args=web_03", Uri.EscapeDataString(id.Trim()));
        }

        /// <summary>
        /// Builds the same URL inside a thread-pool task; no I/O happens here.
        /// </summary>
        public async Task<string> GetStreamUrlsyncTask(string id)
        {
            var stationInfo = await Task.Run(() =>
            {
                return GetStreamUrl(id);
            });
            return stationInfo;
        }

        /// <summary>
        /// Fetches the whole JSON list on every call and scans it. With duplicate ids the last
        /// match wins, and null is returned when nothing matches or the download failed.
        /// </summary>
        public async Task<JcbaStasionInfo> GetStationInfo(string id)
        {
            JcbaStasionInfo stationInfo = null;
            var stasions = await getStationInfosyncTask();
            foreach (var stasion in stasions)
            {
                if (stasion.Id == id)
                {
                    stationInfo = stasion;
                }
            }
            return stationInfo;
        }
        /// <summary>
        /// Starts from the service's default logo and replaces it only when the first station with
        /// this id has a non-empty Logo. Errors are logged and the default is returned.
        /// </summary>
        public string GetLogo(string id)
        {
            string logo;
            logo = "https://www.jcbasimul.com/wp2018/wp-content/themes/jcba2018_ver03/shared/img/logo.png";
            try
            {
                var stasions = getStationInfoFromJson();
                foreach (var stationInfo in stasions)
                {
                    if (stationInfo.Id == id)
                    {
                        if (string.IsNullOrEmpty(stationInfo.Logo))
                        {
                            break;
                        }
                        logo = stationInfo.Logo;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLogs.Write(ex, @"CyviMex.Radio.Jcba.GetLogo", null);
            }
            return logo;
        }

        /// <summary>
        /// Plays a station through the stream-selection API. The method has no await, so the
        /// request, the file creation and the socket setup all run on the caller's thread before
        /// the task completes. Audio then arrives through socket events until PlayStopAsync runs or
        /// the server closes the socket.
        /// </summary>
        public async Task PlayAsync(string id)
        {
            string url = string.Format("https://api.radimo.smen.biz/api/v1/select_stream?station={0}&channel=0&quality=high&burst=5", id);
            // The temp name comes from the id; for example, id "abc" gives
            // <temp>\CyviMex\abc.opus. The CyviMex temp folder must already exist (Rec creates
            // it), or the FileStream below throws into the inner catch.
            tempPath = Path.GetTempPath() + "CyviMex\\" + Path.GetFileNameWithoutExtension(id) + ".opus";
            try
            {
                WebRequest req = HttpWebRequest.Create(url);
                WebResponse res = req.GetResponse();
                StreamReader reader = new StreamReader(res.GetResponseStream());
                string raw = reader.ReadToEnd();
                reader.Close();
                res.Close();
                var jobject = Newtonsoft.Json.Linq.JObject.Parse(raw);
                // The code is read as a string, so a missing code gives null and nothing starts. A
                // connection is made only when the endpoint and the token are both present.
                if ((string)jobject["code"] == "200" )
                {
                    string endpoint = (string)jobject["location"];
                    string token = (string)jobject["token"];
                    if (!string.IsNullOrEmpty(endpoint) && !string.IsNullOrEmpty(token))
                    {
                        try
                        {
                            // Created or truncated. The writer stays open across socket events and
                            // is closed only in the Closed handler.
                            FileStream fs = new FileStream(tempPath, FileMode.Create);
                            BinaryWriter sw = new BinaryWriter(fs);
                            // The second argument is passed as the socket's subprotocol.
                            websocket = new WebSocket(endpoint, "listener.fmplapla.com");
                            // Sends the token as the first message, then waits one second while
                            // frames start landing in the file. After that it starts ffplay on the
                            // growing file: -infbuf keeps ffplay from capping its input buffer,
                            // and -nodisp suppresses the window.
                            websocket.Opened += async (s, e) =>
                            {
                                websocket.Send(token);
                                await Task.Delay(1000);
                                if (ffplay == null)
                                {
                                    ffplay = new FfplayController();
                                }
                                ffplay.StartFFPLAY("-vn -nodisp -infbuf -i \"" + tempPath + "\"");
                            };

                            // Releases the socket and the writers before deleting the file,
                            // because an open FileStream would block the delete. Resetting the
                            // attributes first lets a read-only file be removed.
                            websocket.Closed += (s, e) => {
                                websocket.Dispose();
                                sw.Close();
                                sw.Dispose();
                                fs.Close();
                                fs.Dispose();
                                if (File.Exists(tempPath))
                                {
                                    File.SetAttributes(tempPath, FileAttributes.Normal);
                                    File.Delete(tempPath);
                                }
                            };
                            // Only disposes the socket; the file writer is closed in the Closed
                            // handler.
                            websocket.Error += (s, e) => {
                                websocket.Dispose();
                            };
                            websocket.MessageReceived += (s, e) => {
                            };
                            // BinaryWriter.Write(byte[]) adds no length prefix, so the file holds
                            // the raw frames in arrival order.
                            websocket.DataReceived += (s, e) =>
                            {
                                sw.Write(e.Data);
                            };
                            websocket.Open();


                        }
                        catch (Exception ex) {
                            Console.WriteLine("Exception: {0}", ex);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLogs.Write(ex, @"CyviMex.Radio.Jcba.Play", null);
            }
        }

        /// <summary>
        /// Checks that the script and the play batch file exist, then starts PlayPythonExecute on a
        /// task that is not kept and returns at once. The interpreter itself is checked inside
        /// PlayPythonExecute.
        /// </summary>
        public void PlayPython(string id)
        {
            if (!File.Exists(pathJcbaSc))
            {
                Console.WriteLine("jcbaスクリプトが見つかりませんでした。<Error:Execute>");
                return;
            }
            if (!File.Exists(pathJcbaPlay))
            {
                Console.WriteLine("jcbaPlayスクリプトが見つかりませんでした。<Error:Execute>");
                return;
            }
            string option = id;
            Console.WriteLine(option);
            var t = Task.Run(() =>
            {
                PlayPythonExecute( option);
            });
        }

        /// <summary>
        /// Awaitable form that completes when the batch process exits.
        /// </summary>
        public async Task PlayPythonExecuteAsync(string option)
        {
            await Task.Run(() =>
            {
                PlayPythonExecute(option);
            });
        }

        /// <summary>
        /// Runs the play batch file hidden, with the id as its arguments. UseShellExecute is false
        /// so that stderr can be redirected. The call blocks until the process exits; stderr lines
        /// reach the console through playPythonOutputDataReceived, and stdout is not captured.
        /// </summary>
        public void PlayPythonExecute(string option)
        {
            if (!File.Exists(pathPython))
            {
                Console.WriteLine("Pythonが見つかりませんでした。<Error:Execute>");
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
                // No lines are delivered until BeginErrorReadLine, which must come after Start.
                playProcess.ErrorDataReceived += new DataReceivedEventHandler(playPythonOutputDataReceived);
                playProcess.Start();
                playProcess.BeginErrorReadLine();
                playProcess.WaitForExit();
            }
            catch (Exception ex)
            {
                ErrorLogs.Write(ex, @"CyviMex.Radio.Jcba.PlayExecute", null);
            }
        }

        /// <summary>
        /// Skips null and empty lines; a null line marks the end of the redirected stream.
        /// </summary>
        private void playPythonOutputDataReceived(object sender, System.Diagnostics.DataReceivedEventArgs e)
        {
            if (!string.IsNullOrEmpty(e.Data))
            {
                try
                {
                    Console.WriteLine(e.Data);
                }
                catch (Exception ex)
                {
                    ErrorLogs.Write(ex, @"CyviMex.Radio.Jcba.outputDataReceived", null);
                }
            }
        }

        /// <summary>
        /// Stops ffplay and closes the socket, whose Closed handler then releases and deletes the
        /// temp file. There is no await, so the task completes synchronously. Processes started by
        /// PlayPython, Play2 or Play3 are not stopped here.
        /// </summary>
        public async Task PlayStopAsync()
        {
            if (ffplay != null)
            {
                ffplay.Stop();
            }
            if (websocket != null)
            {
                websocket.Close();
            }
        }

        /// <summary>
        /// Starts rtmpgw with the station's HLS URL as its --rtmp input in live mode. The instance
        /// is not stored, so only the caller can stop it.
        /// </summary>
        public async Task<Rtmpgw> Play3(string id)
        {
            var streamUrl = await GetStreamUrlsyncTask(id);
            string option = ""
                + "--rtmp \"" + streamUrl + "\"" + " --live";
            Rtmpgw rtmpgw = new Rtmpgw(option);
            rtmpgw.Start();
            var exAddr = "http://" + rtmpgw.address + ":" + rtmpgw.port;
            return rtmpgw;
        }

        /// <summary>
        /// Hands the HLS URL and -rtmp_live 1 to PlayRadio. The returned controller is not stored,
        /// so PlayStopAsync does not reach it.
        /// </summary>
        public async Task<FfplayController> Play2(string id)
        {
            var streamUrl = await GetStreamUrlsyncTask(id);
            FfplayController ffp = new FfplayController();
            ffp.PlayRadio(streamUrl, "-rtmp_live 1", "");
            return ffp;
        }

        /// <summary>
        /// Records through the stream-selection API the way PlayAsync plays, but without ffplay.
        /// Frames go to a temp .opus file until the socket closes through RecStop or from the
        /// server side. The Closed handler then has ffmpeg copy the audio into filename, deletes
        /// the temp file and sets isStoped. Setup runs on the caller's thread because there is no
        /// await.
        /// </summary>
        public async Task Rec(string id, string filename)
        {
            isStoped = false;
            outFileName = filename;
            string url = string.Format("https://api.radimo.smen.biz/api/v1/select_stream?station={0}&channel=0&quality=high&burst=5", id);
            // The temp name keeps the whole output file name, so D:\rec\show.m4a gives
            // <temp>\CyviMex\show.m4a.opus. Its folder is created first.
            tempPath = Path.GetTempPath() + "CyviMex\\" + Path.GetFileName(filename) + ".opus";
            Directory.CreateDirectory(Path.GetDirectoryName(tempPath));
            try
            {
                WebRequest req = HttpWebRequest.Create(url);
                WebResponse res = req.GetResponse();
                StreamReader reader = new StreamReader(res.GetResponseStream());
                string raw = reader.ReadToEnd();
                reader.Close();
                res.Close();
                var jobject = Newtonsoft.Json.Linq.JObject.Parse(raw);
                if ((string)jobject["code"] == "200")
                {
                    string endpoint = (string)jobject["location"];
                    string token = (string)jobject["token"];
                    if (!string.IsNullOrEmpty(endpoint) && !string.IsNullOrEmpty(token))
                    {
                        try
                        {
                            FileStream fs = new FileStream(tempPath, FileMode.Create);
                            BinaryWriter sw = new BinaryWriter(fs);
                            websocket = new WebSocket(endpoint, "listener.fmplapla.com");
                            websocket.Opened += (s, e) =>
                            {
                                Console.WriteLine("open");
                                websocket.Send(token);
                            };

                            // Conversion and isStoped = true happen only when the temp file
                            // exists; without it, isStoped stays false.
                            websocket.Closed += (s, e) => {
                                Console.WriteLine("Closed");
                                websocket.Dispose();
                                sw.Close();
                                sw.Dispose();
                                fs.Close();
                                fs.Dispose();
                                if (File.Exists(tempPath))
                                {
                                    FfmpegController fmpeg = new FfmpegController();
                                    // -acodec copy remuxes without re-encoding, so the container
                                    // implied by outFileName's extension must accept Opus audio.
                                    fmpeg.ConvertNoSync(tempPath, outFileName, "-acodec copy");
                                    if (File.Exists(tempPath))
                                    {
                                        File.Delete(tempPath);
                                    }
                                    isStoped = true;
                                }
                            };
                            // Only disposes the socket; isStoped changes only if Closed also runs.
                            websocket.Error += (s, e) => {
                                Console.WriteLine("Error");
                                websocket.Dispose();
                            };
                            websocket.MessageReceived += (s, e) => {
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
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLogs.Write(ex, @"CyviMex.Radio.Jcba.Play", null);
            }
        }

        /// <summary>
        /// Makes the same checks as PlayPython but for the rec batch file, and passes the id and
        /// filename separated by one space. It clears isStoped and stores filename, but nothing on
        /// this path sets isStoped again.
        /// </summary>
        public void RecPython(string id, string filename)
        {
            isStoped = false;
            outFileName = filename;
            if (!File.Exists(pathJcbaSc))
            {
                Console.WriteLine("jcbaスクリプトが見つかりませんでした。<Error:Execute>");
                return;
            }
            if (!File.Exists(pathJcbaRec))
            {
                Console.WriteLine("jcbaPlayスクリプトが見つかりませんでした。<Error:Execute>");
                return;
            }
            string option = id + " " + filename;
            Console.WriteLine(option);
            var t = Task.Run(() =>
            {
                RecPythonExecute(option);
            });
        }

        /// <summary>
        /// Runs the rec batch file hidden and blocks until it exits, forwarding stderr lines to the
        /// console.
        /// </summary>
        public void RecPythonExecute( string option)
        {
            if (!File.Exists(pathPython))
            {
                Console.WriteLine("Pythonが見つかりませんでした。<Error:Execute>");
                return;
            }
            try
            {
                recProcess = new Process();
                recProcess.StartInfo.CreateNoWindow = true;
                recProcess.StartInfo.UseShellExecute = false;
                recProcess.StartInfo.FileName = pathJcbaRec;
                recProcess.StartInfo.Arguments = option;
                recProcess.EnableRaisingEvents = true;
                recProcess.StartInfo.RedirectStandardError = true;
                recProcess.ErrorDataReceived += new DataReceivedEventHandler(recPythonOutputDataReceived);
                recProcess.Start();
                recProcess.BeginErrorReadLine();
                recProcess.WaitForExit();
            }
            catch (Exception ex)
            {
                ErrorLogs.Write(ex, @"CyviMex.Radio.Jcba.PlayExecute", null);
            }
        }
        private void recPythonOutputDataReceived(object sender, System.Diagnostics.DataReceivedEventArgs e)
        {
            if (!string.IsNullOrEmpty(e.Data))
            {
                try
                {
                    Console.WriteLine(e.Data);
                }
                catch (Exception ex)
                {
                    ErrorLogs.Write(ex, @"CyviMex.Radio.Jcba.outputDataReceived", null);
                }
            }
        }
        /// <summary>
        /// Closing the socket fires Rec's Closed handler, which converts the temp file; isStoped
        /// turns true at the end of that handler.
        /// </summary>
        public  void RecStop()
        {
            Console.WriteLine("RecStop!");
            if (websocket != null)
            {
                websocket.Close();
            }
        }


        /// <summary>
        /// Records with ffmpeg in passes until _recStop is set. Each pass blocks in RecFfmpeg. When
        /// a pass ends through a dropped stream or an exception, the loop pauses one second and
        /// starts another pass into a new numbered file. After the loop, two or more parts are
        /// joined into one file and the parts are deleted.
        /// </summary>
        public void Rec2(string id, string title, string filename)
        {
            isStoped = false;
            string outFilename = filename;
            outFileName = filename;
            List<string> splitFiles = new List<string>();
            do
            {
                try
                {
                    var cnt = splitFiles.Count;
                    // The first pass writes to filename, and later passes append _N. For
                    // C:\rec\show.m4a the first part is show.m4a. With one saved part that still
                    // exists, cnt becomes 2 and the name show_2.m4a, then show_3.m4a. If the last
                    // part has vanished, N stays equal to the part count.
                    if (cnt > 0)
                    {
                        if (File.Exists(splitFiles.Last()))//古いファイルと名称が重複する場合
                        {
                            cnt = splitFiles.Count + 1;
                        }
                        outFilename = Path.GetDirectoryName(filename)
                            + "\\"
                            + Path.GetFileNameWithoutExtension(filename)
                            + "_"
                            + cnt.ToString()
                            + Path.GetExtension(filename);
                    }
                    RecFfmpeg(id, title, outFilename);
                }
                catch
                {
                    // Any exception from the pass is swallowed, and the loop tries again after the
                    // pause.
                    Console.WriteLine("通信障害によりデータ取得に失敗。再録音を試みます。");
                }
                // A pass that produced no file is not listed, so only existing parts are merged.
                if (File.Exists(outFilename))
                {
                    //録音できていたら配列に追加
                    splitFiles.Add(outFilename);
                }
                //１秒待つ
                if (!_recStop)
                {
                    Thread.Sleep(1000);
                }
            } while (!_recStop);

            //録音終了したとき分割していたら一つにする
            if (splitFiles.Count>1)
            {
                try
                {
                    // With parts show.m4a, show_2.m4a and show_3.m4a, the merged file is
                    // show(@3).m4a beside the first part. The parts are deleted and outFileName
                    // updated only when that file exists. A failed join keeps the parts and leaves
                    // outFileName as filename.
                    var newfile = Path.GetDirectoryName(splitFiles[0])
                         + "\\"
                         + Path.GetFileNameWithoutExtension(splitFiles[0])
                         + "(@" + splitFiles.Count + ")"
                         + Path.GetExtension(splitFiles[0]);
                    FfmpegController fc = new FfmpegController();
                    fc.ConcatAudio(newfile, splitFiles);
                    if (File.Exists(newfile))
                    {
                        outFileName = newfile;
                        foreach (var file in splitFiles)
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
            // Set even when the join failed, and only after outFileName holds its final value.
            isStoped = true;
        }

        /// <summary>Recを終了させるメソッド</summary>
        public void RecStop2()
        {
            // The flag is set before ffmpeg is stopped, so when RecFfmpeg returns, Rec2 sees it
            // and leaves its loop instead of starting another pass.
            _recStop = true;
            RecStopFfmpeg();
        }

        /// <summary>
        /// For Rec2 the merged name is stored before isStoped turns true, so read this after that
        /// point.
        /// </summary>
        public string GetOutFileName()
        {
            return this.outFileName;
        }

        /// <summary>
        /// Records one pass of the station's HLS stream into filename and blocks until ffmpeg
        /// exits. Audio is copied without re-encoding. aac_adtstoasc rewrites ADTS AAC headers for
        /// the MP4 container, faststart moves the index to the front, tags come from
        /// ID3.GetRadioFfmpegOptions, and -y overwrites an existing file.
        /// </summary>
        private void RecFfmpeg(string id,string title, string filename)
        {
            //ffmpegのパス取得
            string pathToFfmpeg = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\" + "libs" + "\\ffmpeg.exe";
            string paramFfmpeg = "";
            //ストリームのURLを取得
            string streamUrl = GetStreamUrl(id);
            if (string.IsNullOrEmpty(streamUrl))
            {
                Console.WriteLine("No StreamUrl");
                return;
            }
            //入力
            paramFfmpeg += "-i \"" + streamUrl + "\"";
            //動画なし
            paramFfmpeg += " -vn";
            //コーデックフォーマットはオリジナルのまま出力するよ
            paramFfmpeg += " -acodec copy";
            paramFfmpeg += " -bsf aac_adtstoasc";
            paramFfmpeg += " -movflags faststart";
            //タグを取得する
            var programName = title;
            var stationName = "";
            // The last [..] group in the title becomes the station name and is removed from the
            // program name. For example, "Morning Show [Example FM]" gives station "Example FM"
            // and program "Morning Show " with its trailing space. With no brackets the station
            // stays empty and the title is used unchanged.
            var regex = new Regex(@"\[(?<station>.*?)\]", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            for (var matches = regex.Match(programName); matches.Success; matches = matches.NextMatch())
            {
                stationName = matches.Groups["station"].Value;
            }
            if (!string.IsNullOrEmpty(stationName))
            {
                programName = programName.Replace("[" + stationName + "]", "");
            }
            var personality = "";
            paramFfmpeg += ID3.GetRadioFfmpegOptions(programName, stationName, personality, DateTime.Now);
            //上書きをして出力
            paramFfmpeg += " -y";
            //出力ファイル名
            paramFfmpeg += " \"" + filename + "\"";

            //グレースフル終了をしたいのでトラップする
            Console.CancelKeyPress += RecFfmpeg_closeHandler;
            //スクリプト終了をトラップする
            AppDomain.CurrentDomain.ProcessExit += RecFfmpeg_CurrentDomain_ProcessExit;
            // The log path sits under the app data folder and is named after the output file. Its
            // folder is created if needed, and any old log is deleted before the run; File.Delete
            // does not throw for a missing file.
            var logfile = Constants.PathAppDataFolder + @"\logs\" + "recffmpeg_" + Path.GetFileNameWithoutExtension(filename) + ".log";
            if (!Directory.Exists(Path.GetDirectoryName(logfile)))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(logfile));
            }
            ProcessStartInfo psInfo = new ProcessStartInfo(pathToFfmpeg, paramFfmpeg) { CreateNoWindow = true, UseShellExecute = false, RedirectStandardError = true };
            ffmpegProcess = new Process();
            ffmpegProcess.EnableRaisingEvents = true;
            ffmpegProcess.StartInfo = psInfo;
            ffmpegProcess.Exited += RecFfmpeg_Exited;
            ffmpegProcess.StartInfo.RedirectStandardError = true;
            // Standard input is redirected so that RecStopFfmpeg can send "q".
            ffmpegProcess.StartInfo.RedirectStandardInput = true;
            File.Delete(logfile);
            // Every non-empty stderr line raises MessageEvent, not only the progress lines. It is
            // raised on the reader thread, not on the caller's.
            ffmpegProcess.ErrorDataReceived += (sender, e) => {
                if (!string.IsNullOrEmpty(e.Data))
                {
                    var str = e.Data;
                    // Reads the progress time from ffmpeg's stderr status lines and adds 10
                    // seconds before reporting it. For example, "time=00:01:05.20" is reported as
                    // 00:01:15.2. Any other non-empty line, or a time that does not parse, reports
                    // a fixed 30 seconds.
                    // MessageEvent must have a subscriber, or Invoke throws inside the handler.
                    var reg = new Regex(@" time=(.*?) ", RegexOptions.IgnoreCase);
                    var time = reg.Match(str).Groups[1].ToString().Trim();
                    TimeSpan ts;
                    if (time != "" && TimeSpan.TryParse(time, out ts))
                    {
                        MessageEvent.Invoke(ts + new TimeSpan(0, 0, 10));
                    }
                    else
                    {
                        MessageEvent.Invoke(TimeSpan.Parse("00:00:30"));
                    }
                }
            };
            //↓変換処理開始
            ffmpegProcess.Start();
            // stderr is redirected but never read synchronously, so the asynchronous reader keeps
            // the pipe from filling. It must start after Start.
            ffmpegProcess.BeginErrorReadLine();
            ffmpegProcess.WaitForExit();
            // ffmpeg has exited by now, so RecStopFfmpeg finds HasExited true and does not set
            // _recStop. A stream that ends on its own therefore sends Rec2 into another pass.
            RecStopFfmpeg();
        }

        /// <summary>ffmpegの録音を停止させるイベント</summary>
        protected void RecFfmpeg_closeHandler(object sender, ConsoleCancelEventArgs args)
        {
            // args.Cancel stays false, so after "q" is sent the console process still terminates
            // as usual on Ctrl+C.
            RecStopFfmpeg();
        }

        /// <summary>ffmpegの録音を停止させるイベント</summary>
        protected void RecFfmpeg_CurrentDomain_ProcessExit(object sender, EventArgs e)
        {
            // Runs when the process exits and asks a still-running ffmpeg to finish its file.
            RecStopFfmpeg();
        }
        private void RecFfmpeg_Exited(object sender, System.EventArgs e)
        {
        }

        /// <summary>
        /// Asks a running ffmpeg to quit by writing "q" to its standard input, which lets ffmpeg
        /// finalize the output file. It also sets _recStop so that Rec2 stops looping. Nothing
        /// happens if no pass has started or the process has already exited. Any exception is
        /// swallowed, such as one from the process ending between the check and the write.
        /// </summary>
        private void RecStopFfmpeg()
        {
            try
            {
                if (ffmpegProcess != null && !ffmpegProcess.HasExited)
                {
                    _recStop = true;
                    //プロセスのターミナルに進捗が来るが、StandardInputにqを送ることで終了させることができる
                    StreamWriter sw = ffmpegProcess.StandardInput;
                    sw.WriteLine("q");
                    sw.Close();
                }
            }
            catch (Exception e)
            {
                var str = e.Source;
            }
        }

        /// <summary>
        /// Force-kills the process and its child processes with taskkill /T /F, waiting up to one
        /// second for taskkill itself to finish.
        /// </summary>
        private void KillProcessTree(Process process)
        {
            var taskkill = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), "taskkill.exe");
            using (var killP = new Process())
            {
                killP.StartInfo.FileName = taskkill;
                killP.StartInfo.Arguments = string.Format("/PID {0} /T /F", process.Id);
                killP.StartInfo.CreateNoWindow = true;
                killP.StartInfo.UseShellExecute = false;
                killP.Start();
                killP.WaitForExit(1000);
            }
        }
    }

    /// <summary>
    /// Plain station record filled by the list parsers. Service defaults to "jcba" and is not a
    /// constructor parameter.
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
