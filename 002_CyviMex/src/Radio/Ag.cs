/*
 * Finds programs in one internet radio station's schedule and records its stream. Schedule lookups
 * download a daily program page with HtmlAgilityPack and turn each program block into an
 * AgProgramInfo, and getProgram picks the entry whose time range holds a given moment. Rec runs a
 * reconnecting loop: each pass runs ffmpeg through RecFfmpeg until the process exits and keeps
 * each part file that was written. Once RecStop has set the shared _recStop flag, Rec joins two or
 * more parts into one file, whose path GetOutFileName then returns. While ffmpeg runs, its stderr
 * lines are logged and turned into MessageEvent time reports.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Reflection;
using System.Threading;
using Microsoft.Win32;
using HtmlAgilityPack;
using CyviMex.Common;
using CyviMex.Share;
using System.Web;
using System.Text;
using System.Text.RegularExpressions;

namespace CyviMex.Radio
{
    /// <summary>
    /// Rec, RecStop and the event handlers share ffmpegProcess, _recStop, isStoped and outFileName,
    /// so one instance holds the state of one recording at a time.
    /// </summary>
    class Ag
    {
        /// <summary>
        /// Set false when Rec starts and true only after the record loop and any joining have
        /// finished, so a caller polling it knows GetOutFileName is final.
        /// </summary>
        public bool isStoped = false;

        /// <summary>
        /// Both GetStreamUrl overloads return this HLS playlist address, so it is the input for
        /// Play and for every ffmpeg pass.
        /// </summary>
        private string agUrlHls = "https://icraft.hs.llnwd.net/agqr10/aandg1.m3u8";
        private string agProgramUrl = "http://www.agqr.jp/timetable/streaming.html";
        /// <summary>
        /// Ends Rec's reconnect loop. RecStop sets it, and so does RecStopFfmpeg when it asks a
        /// still-running ffmpeg to quit. An ffmpeg exit on its own does not set it, which lets Rec
        /// reconnect after the stream drops.
        /// </summary>
        private bool _recStop = false;

        private CommonSettings commonSettings = new CommonSettings();

        public static String agImageUrl = "https://pbs.twimg.com/profile_images/1097424048584220672/bXGEsWRT_200x200.png";
        public static String agHomeUrl = "https://www.joqr.co.jp/ag/";
        public delegate void MessageMethodDelegate(TimeSpan ts);

        /// <summary>
        /// Raised from the ffmpeg stderr handler, which runs on a thread-pool thread, so
        /// subscribers that touch UI controls must marshal to the UI thread.
        /// </summary>
        public event MessageMethodDelegate MessageEvent;

        /// <summary>
        /// Runs the blocking GetSchedul on the thread pool and returns its list; exceptions from
        /// scraping are handled inside GetSchedul.
        /// </summary>
        public async Task<List<AgProgramInfo>> GetScheduleAsync(DateTime dt)
        {
            List<AgProgramInfo> programSchedul = new List<AgProgramInfo>();
            await Task.Run(()=> { programSchedul = GetSchedul(dt);  });
            return programSchedul;
        }

        /// <summary>
        /// An exception from scrapingProgram is passed with its message to ErrorMessage.Show and
        /// yields an empty list. Errors inside scrapingProgram's own try are absorbed there, and it
        /// returns the entries read before the failure.
        /// </summary>
        public List<AgProgramInfo> GetSchedul(DateTime dt)
        {
            List<AgProgramInfo> programSchedul = new List<AgProgramInfo>();
            try
            {
                programSchedul = scrapingProgram(dt);
            }
            catch (Exception ex)
            {
                ErrorMessage.Show("番組表情報が取得できませんでした。" +
                        "\n当ソフトウェアがインターネット通信が可能な状態かご確認ください。" + ex.Message);
            }
            return programSchedul;
        }

        /// <summary>
        /// Matches on a half-open range, start &lt;= ft &lt; end. Example: with entries 10:00–10:30
        /// and 10:30–11:00, ft = 10:30 matches only the second. The loop does not stop at a match,
        /// so with overlapping ranges the last covering entry wins. With no match, or on any
        /// exception, the result is null.
        /// </summary>
        public AgProgramInfo getProgram(DateTime ft)
        {
            AgProgramInfo program = null;
            try
            {
                // Only the page for ft's own date is searched.
                List<AgProgramInfo> programSchedul = GetSchedul(ft);

                for (int i = 0; programSchedul.Count > i; i++)
                {
                    AgProgramInfo prog = programSchedul[i];

                    if (prog.startDateTime <= ft && ft < prog.endDateTime)
                    {
                        program = prog;
                    }
                }
            }
            catch { }
            return program;
        }

        /// <summary>
        /// Starts playback in a new FfplayController and hands the controller back, so the caller
        /// holds the reference needed to control it.
        /// </summary>
        public FfplayController Play()
        {
            String url = GetStreamUrl();

            FfplayController ffplayController = new FfplayController();
            ffplayController.PlayRadio(url,"","");

            return ffplayController;
        }

        public String GetStreamUrl()
        {
            return agUrlHls;
        }

        public String GetStreamUrl(String id)
        {
            return agUrlHls;
        }

        /// <summary>
        /// 録音終了後、出力ファイル名 分割された場合 ファイル名(@分割数)へと変更
        /// </summary>
        /// <returns>最終出力ファイル名</returns>
        private String outFileName { get; set; }

        /// <summary>
        /// Returns the requested filename, or the joined name when several parts were combined. If
        /// joining failed it still names the first part, and the other parts stay on disk.
        /// </summary>
        public String GetOutFileName()
        {
            return outFileName;
        }

        /// <summary>
        /// The ffmpeg process of the current pass; RecFfmpeg replaces it on each pass, and
        /// RecStopFfmpeg uses it when a stop is requested.
        /// </summary>
        Process ffmpegProcess { get; set; }
        /// <summary>
        /// Records until stopping is requested, blocking the calling thread the whole time; each
        /// pass writes a new part file with the same title, artist and id.
        /// </summary>
        public void Rec(String id, String title, String filename, String pfm="")
        {
            isStoped = false;
            String question_path = filename;
            outFileName = question_path;

            List<String> destName = new List<string>();

            // A pass ends when ffmpeg exits, either after the quit key or when the stream drops.
            // The loop then starts another pass unless stopping was requested.
            do
            {
                try
                {
                    // Part naming example: with filename C:\rec\show.m4a and one saved part that
                    // still exists, the count 1 becomes 2, giving C:\rec\show_2.m4a, and the next
                    // pass gives show_3. A pass that wrote no file adds nothing, so the same name
                    // is tried again and overwritten via ffmpeg's -y.
                    int destCount = destName.Count;
                    if (destCount > 0)
                    {
                        if (File.Exists(destName.Last()))
                            destCount = destName.Count + 1;

                        question_path = Path.GetDirectoryName(filename) + "\\" +
                                Path.GetFileNameWithoutExtension(filename) +
                                "_" + destCount + Path.GetExtension(filename);
                    }

                    // Blocks until this pass's ffmpeg process exits.
                    RecFfmpeg(id, title, question_path, pfm);

                }
                catch {
                    // Any exception from the pass is only written to the console, and the loop
                    // carries on as it does after a dropped connection.
                    Console.WriteLine("通信障害によりデータ取得に失敗。再録音を試みます。");
                }

                // Only parts that exist on disk are kept, so a failed pass leaves nothing to join
                // or delete.
                if (File.Exists(question_path))
                    destName.Add(question_path);

                // The one-second pause spaces out reconnect attempts; it is skipped once stopping
                // was requested, so Rec returns promptly.
                if(!_recStop)
                    Thread.Sleep(1000);
            } while (!_recStop);
            
            // Joining needs two or more parts. The first kept part always has the unsuffixed
            // filename, so a single part already sits at the requested path.
            if(destName.Count > 1)
            {
                //結合処理
                try
                {
                    // Joined name example: three parts starting with C:\rec\show.m4a give
                    // C:\rec\show(@3).m4a.
                    String destPath = Path.GetDirectoryName(destName[0]) + "\\" +
                            Path.GetFileNameWithoutExtension(destName[0]) +
                            "(@" + destName.Count + ")" + Path.GetExtension(destName[0]);

                    FfmpegController ffmpegController = new FfmpegController();
                    
                    ffmpegController.ConcatAudio(destPath, destName);

                    // Success is judged by the joined file existing afterwards; if it does not,
                    // outFileName and all parts are left as they are.
                    if (File.Exists(destPath))
                    {
                        outFileName = destPath;

                        //もとクリップの削除
                        foreach (String clipName in destName)
                        {
                            // Parts are deleted only after the joined file was found, so a join
                            // that produces no file leaves every part on disk.
                            Delete.File(clipName);
                        }
                    }
                }
                catch
                {
                    Console.WriteLine("分割されたファイルの結合に失敗しました");
                }

            }

            // Set last, after outFileName has its final value.
            isStoped = true;
        }

        public void RecStop()
        {
            // The flag is set before ffmpeg is told to quit, so when RecFfmpeg returns the loop
            // already sees it and starts no further pass.
            _recStop = true;
            RecStopFfmpeg();
        }

        /// <summary>
        /// Runs one ffmpeg pass that copies the stream into filename and returns once the process
        /// exits. The ffmpeg binary is expected in a libs folder next to the executing assembly.
        /// </summary>
        private void RecFfmpeg(String id, String title, String filename, String pfm = "")
        {
            //ffmpeg path
            String exePath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            String ffmpegPath = exePath + "\\libs\\ffmpeg.exe";

            //url path
            String url = GetStreamUrl(id);
            if (string.IsNullOrEmpty(url))
            {
                Console.WriteLine("No StreamUrl");
                // A pass without a URL writes no file, and Rec keeps looping until stopped.
                return;
            }

            //ffmpeg options
            String ffmpegOptions = "";
            // Audio is copied without re-encoding. aac_adtstoasc converts the ADTS AAC carried by
            // the HLS stream into the form an MP4-style container needs, and faststart moves the
            // index to the front of the file after recording ends.
            ffmpegOptions += "-i " + url;
            ffmpegOptions += " -strict -2";
            ffmpegOptions += " -acodec copy";
            ffmpegOptions += " -absf aac_adtstoasc";
            ffmpegOptions += " -movflags faststart";

            String strTitle = title;
            String strStation = "";
            // The content of the last bracketed group in title becomes the station, and only that
            // group is removed. Example: "[A] Show [B]" gives station B and title "[A] Show " with
            // its trailing space, since the title is not trimmed.
            String pattern = @"\[(?<station>.*?)\]";
            Regex regex = new Regex(pattern, RegexOptions.IgnoreCase | RegexOptions.Singleline);
            Match match = regex.Match(strTitle);
            while (match.Success)
            {
                strStation = match.Groups["station"].Value;
                match = match.NextMatch();
            }
            if(!string.IsNullOrEmpty(strStation))
                strTitle = strTitle.Replace("[" + strStation + "]", "");

            String strArtist = "";
            if (!string.IsNullOrEmpty(pfm))
                strArtist = pfm;

            // Appends the string returned by ID3.GetRadioFfmpegOptions for title, station, artist
            // and the current time. Then -y makes ffmpeg overwrite an existing file, and the
            // output path is quoted so it may contain spaces.
            ffmpegOptions += ID3.GetRadioFfmpegOptions(strTitle, strStation, strArtist, DateTime.Now);
            ffmpegOptions += " -y";
            ffmpegOptions += " \"" + filename + "\"";

            // On Ctrl+C or process exit these handlers ask the running ffmpeg to quit, so it can
            // finish writing its output.
            Console.CancelKeyPress += RecFfmpeg_closeHandler;
            System.AppDomain.CurrentDomain.ProcessExit += RecFfmpeg_CurrentDomain_ProcessExit;

            // One log per part name under the app data folder; for example, part show_2.m4a logs
            // to logs\recffmpeg_show_2.log.
            String logfile = Constants.PathAppDataFolder +
                                        "\\logs\\recffmpeg_" + Path.GetFileNameWithoutExtension(filename) + ".log";
            if (!Directory.Exists(Path.GetDirectoryName(logfile)))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(logfile));
            }

            Console.WriteLine(ffmpegOptions);

            ProcessStartInfo ffmpegInfo = new ProcessStartInfo(ffmpegPath, ffmpegOptions);
            ffmpegInfo.CreateNoWindow = true;
            ffmpegInfo.UseShellExecute = false;
            // Stderr is redirected because ffmpeg writes its progress lines there. Stdin is
            // redirected below so RecStopFfmpeg can send the quit key.
            ffmpegInfo.RedirectStandardError = true;

            ffmpegProcess = new Process();
            ffmpegProcess.EnableRaisingEvents = true;
            ffmpegProcess.StartInfo = ffmpegInfo;
            ffmpegProcess.Exited += RecFfmpeg_Exited;
            ffmpegProcess.StartInfo.RedirectStandardError = true;
            ffmpegProcess.StartInfo.RedirectStandardInput = true;

            // Deleting first leaves each log holding only the latest pass that used that name;
            // File.Delete does not throw when the file is absent.
            File.Delete(logfile);

            // Each non-empty stderr line is appended to the log and checked for a progress time.
            // Example: " time=00:01:05.12 " parses to 1 min 5.12 s and raises MessageEvent with
            // 00:01:15.12. A line without a time value raises it with 30 seconds, and an
            // unparsable time raises nothing.
            ffmpegProcess.ErrorDataReceived += (sender, e) =>
            {
                if (!string.IsNullOrEmpty(e.Data))
                {
                    String msg = e.Data;

                    Loging(msg, logfile);
                    Regex regex = new Regex(" time=(.*?) ", RegexOptions.IgnoreCase);
                    Match match = regex.Match(msg);
                    String strCurTime = match.Groups[1].ToString().Trim();

                    if (strCurTime != "")
                    {
                        TimeSpan curTime;
                        if (TimeSpan.TryParse(strCurTime, out curTime))
                            MessageEvent(curTime + new TimeSpan(0, 0, 10));
                    }
                    else
                    {
                        MessageEvent(TimeSpan.Parse("00:00:30"));
                    }
                }
            };

            // BeginErrorReadLine must follow Start. WaitForExit then holds this pass until ffmpeg
            // ends, by the quit key or a dropped stream.
            ffmpegProcess.Start();
            ffmpegProcess.BeginErrorReadLine();

            ffmpegProcess.WaitForExit();

            // The process has exited by now, so this call sends nothing and leaves _recStop as it
            // was; the reconnect loop goes on unless a stop was already requested.
            RecStopFfmpeg();
        }

        protected void RecFfmpeg_closeHandler(object sender, ConsoleCancelEventArgs args)
        {
            RecStopFfmpeg();
        }

        protected void RecFfmpeg_CurrentDomain_ProcessExit(object sender, EventArgs e)
        {
            RecStopFfmpeg();
        }

        private void RecFfmpeg_Exited(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Writes q to a running ffmpeg's stdin, which makes ffmpeg finish its output and exit, and
        /// marks the recording as stopping. It does nothing before the first pass or after the
        /// process has ended. Any exception, such as the process ending between the check and the
        /// write, is swallowed.
        /// </summary>
        void RecStopFfmpeg()
        {
            try
            {
                if (ffmpegProcess != null)
                {
                    if (!ffmpegProcess.HasExited)
                    {
                        _recStop = true;
                        StreamWriter sw = ffmpegProcess.StandardInput;
                        sw.WriteLine("q");
                        sw.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                if (ex.Source != null)
                {

                }
            }

        }

        private void Loging(String log, String filename)
        {
            // Opens in append mode for each line and closes at once, so no handle stays open
            // between lines.
            StreamWriter sw = new StreamWriter(filename, true, Encoding.GetEncoding("UTF-8"));
            sw.WriteLine(log);
            sw.Close();
        }

        /// <summary>
        /// Each program block's h3 header holds a range such as "10:00 – 10:30". Hours and minutes
        /// are added to midnight of dt, so an hour above 23 rolls into the next day; for example,
        /// 24:30 becomes 00:30 the next morning.
        /// </summary>
        private List<AgProgramInfo> scrapingProgram(DateTime dt)
        {
            List<AgProgramInfo> programSchedul = new List<AgProgramInfo>();
            // dt is sent as an eight-digit year-month-day value.
            string url = "https://www.joqr.co.jp/qr/agdailyprogram/?date=" + dt.ToString("yyyyMMdd");

            try
            {
                var web = new HtmlWeb();
                web.OverrideEncoding = Encoding.UTF8;
                var doc = web.Load(url);

                //前半部分の取得。
                var dailyProgramNodes = doc.DocumentNode.SelectNodes("//article[contains(@class, 'dailyProgram-itemBox')]");

                //要素数を取得。
                if (dailyProgramNodes.Count > 0)
                {
                    foreach (var dailyProgramNode in dailyProgramNodes)
                    {
                        AgProgramInfo programInfo = new AgProgramInfo();
                        var programDateTimeNode = dailyProgramNode.SelectSingleNode("div[contains(@class, 'dailyProgram-itemHeader')]");
                        var programDateTimeNode1 = programDateTimeNode.SelectSingleNode("h3");

                        var pdts = programDateTimeNode1.InnerText;
                        // The header must use the en dash; with any other separator Split returns
                        // one element and reading index 1 throws, ending the parse.
                        var startEndList = pdts.Split('–');
                        var startstr = startEndList[0].Trim();
                        var endstr = startEndList[1].Trim();

                        var startEndHM = startstr.Split(':');
                        var endEndHM = endstr.Split(':');
                        var sh = int.Parse(startEndHM[0]);
                        var sm = int.Parse(startEndHM[1]);
                        var eh = int.Parse(endEndHM[0]);
                        var em = int.Parse(endEndHM[1]);

                        var startDateTime = new DateTime(dt.Year, dt.Month, dt.Day);
                        startDateTime = startDateTime.AddHours(sh).AddMinutes(sm);
                        var endDateTime = new DateTime(dt.Year, dt.Month, dt.Day);
                        endDateTime = endDateTime.AddHours(eh).AddMinutes(em);

                        programInfo.startDateTime = startDateTime;
                        programInfo.endDateTime = endDateTime;

                        // Title, personality and description are optional. InnerText keeps HTML
                        // entities, so each value is decoded.
                        var dailyProgramInfoTitleNode = dailyProgramNode.SelectSingleNode("*//div[contains(@class, 'dailyProgram-itemDetail')]/p[contains(@class, 'dailyProgram-itemTitle')]");
                        if (dailyProgramInfoTitleNode != null)
                            programInfo.title = HttpUtility.HtmlDecode(dailyProgramInfoTitleNode.InnerText.Trim());

                        var dailyProgramInfoPsnNode = dailyProgramNode.SelectSingleNode("*//div[contains(@class, 'dailyProgram-itemDetail')]/p[contains(@class, 'dailyProgram-itemPersonality')]");
                        if (dailyProgramInfoPsnNode != null)
                            programInfo.personality = HttpUtility.HtmlDecode(dailyProgramInfoPsnNode.InnerText.Trim());

                        var dailyProgramInfoDscNode = dailyProgramNode.SelectSingleNode("*//div[contains(@class, 'dailyProgram-itemDetail')]/div[contains(@class, 'dailyProgram-itemDescription')]");
                        if (dailyProgramInfoDscNode != null)
                            programInfo.description = HttpUtility.HtmlDecode(dailyProgramInfoDscNode.InnerText.Trim());

                        programSchedul.Add(programInfo);

                    }
                }

            }
            catch (Exception ex)
            {

            }
            return programSchedul;
        }


        /// <summary>
        /// Reads a weekly timetable and returns one list per day column, in column order; each
        /// entry has title, rp and start time but no end time.
        /// </summary>
        private List<List<AgProgramInfo>> scrapingProgramOld()
        {
            List<List<AgProgramInfo>> programSchedul = new List<List<AgProgramInfo>>();
            string url = "http://www.agqr.jp/timetable/streaming.html";

            var web = new HtmlWeb();
            web.OverrideEncoding = Encoding.UTF8;
            var doc = web.Load(url);

            //前半部分の取得。
            var nodes = doc.DocumentNode.SelectNodes("//table");

            // Each table is parsed inside its own try, so a failure loses only the days not yet
            // added from that table.
            for (int i = 0; nodes.Count() > i; i++)
            {
                try
                {
                    //ヘッダーから日付を取得
                    List<DateTime> ymdList = new List<DateTime>();
                    foreach (var headNode in nodes[i].SelectNodes("thead"))
                    {
                        var headRows = headNode.SelectNodes("tr");
                        if (headRows != null)
                        {
                            foreach (var headRow in headRows)
                            {
                                var headCells = headRow.SelectNodes("th");
                                if (headCells != null)
                                {
                                    foreach (var headCell in headCells)
                                    {
                                        if (!string.IsNullOrEmpty(headCell.InnerText))
                                        {
                                            String headText = headCell.InnerText;
                                            // A header cell gets a date when it contains a day
                                            // from yesterday to six days ahead in two-digit
                                            // month/day form.
                                            for (int d = -1; d < 7; d++)
                                            {
                                                DateTime day = DateTime.Now.AddDays(d);
                                                if (headText.Contains(day.ToString("MM/dd")))
                                                {
                                                    DateTime matchDay = DateTime.Now.AddDays(d);
                                                    ymdList.Add(new DateTime(matchDay.Year, matchDay.Month, matchDay.Day));
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }

                    foreach (var node in nodes[i].SelectNodes("tbody"))
                    {
                        var innerNodes = node.SelectNodes("tr");

                        // One td collection per body row, with null for rows without td, so row
                        // indexes stay aligned with r below.
                        List<HtmlNodeCollection> programExNode = new List<HtmlNodeCollection>();

                        foreach (var innerNode in innerNodes)
                        {
                            var programNode = innerNode.SelectNodes("td");
                            if (programNode != null)
                            {
                                programExNode.Add(programNode);
                            }
                            else
                            {
                                programExNode.Add(null);
                            }
                        }

                        List<List<String>> programExInfoList = new List<List<String>>();

                        //一週間分ループ
                        for (int w = 0; 7 > w; w++)
                        {
                            // Column w's first program is cell w of the first body row, which
                            // holds one cell per day; later programs come from later rows.
                            if (programExNode[0] != null &&
                                programExNode[0][w] != null)
                            {
                                // Columns without a recognized header date are skipped.
                                if (ymdList.Count > w)
                                {
                                    List<AgProgramInfo> agProgramInfoList = new List<AgProgramInfo>();

                                    int r = 0;

                                    HtmlNode row = programExNode[0][w];
                                    DateTime ymd = ymdList[w];

                                    String rowspan = "1";

                                    // Each program cell must carry rowspan. It is the number of
                                    // rows the program spans, so it is how far r jumps to the row
                                    // where the day's next program starts.
                                    rowspan = row.Attributes["rowspan"].Value;

                                    //開始時刻にする
                                    var detaileTime = row.SelectSingleNode("div[@class='time']").InnerText.Trim();
                                    var detaileTimes = detaileTime.Split(':');
                                    int hour = 0, minute = 0;
                                    if (detaileTimes.Length == 2)
                                    {
                                        int.TryParse(detaileTimes[0], out hour);
                                        int.TryParse(detaileTimes[1], out minute);
                                    }

                                    // Hours above 23 roll into the next day through TimeSpan; for
                                    // example, 25:00 gives 01:00 on the following date.
                                    TimeSpan ts = new TimeSpan(hour, minute, 0);
                                    DateTime termDt = ymd.Add(ts);

                                    var detaileTitle = row.SelectNodes("div[@class='title-p']").First().InnerText.Trim();
                                    var detaileRp = row.SelectNodes("div[@class='rp']").First().InnerText.Trim();
                                    detaileRp = Regex.Replace(detaileRp, "<!--.*?-->", string.Empty);
                                    detaileRp = detaileRp.Replace("\n", string.Empty);

                                    AgProgramInfo agProgramInfo = new AgProgramInfo();
                                    agProgramInfo.title = detaileTitle;
                                    agProgramInfo.rp = detaileRp;
                                    agProgramInfo.startDateTime = termDt;
                                    agProgramInfoList.Add(agProgramInfo);

                                    // Example: a first cell with rowspan 2 moves r to 2, the row
                                    // where this column's next program begins.
                                    int n; int.TryParse(rowspan, out n);
                                    r += n;
                                    while (programExNode.Count > r)
                                    {
                                        // A row holds only the cells that start in it, in column
                                        // order, so once earlier columns have taken their cells,
                                        // the leftmost remaining cell belongs to column w.
                                        if (programExNode[r] != null && programExNode[r][0] != null)
                                        {

                                            row = programExNode[r][0];

                                            rowspan = "1";

                                            rowspan = row.Attributes["rowspan"].Value;

                                            //開始時刻にする
                                            detaileTime = row.SelectSingleNode("div[@class='time']").InnerText.Replace("頃", "").Trim();
                                            detaileTimes = detaileTime.Split(':');
                                            hour = 0; minute = 0;
                                            if (detaileTimes.Length == 2)
                                            {
                                                int.TryParse(detaileTimes[0], out hour);
                                                int.TryParse(detaileTimes[1], out minute);
                                            }

                                            ts = new TimeSpan(hour, minute, 0);
                                            termDt = ymd.Add(ts);

                                            detaileTitle = row.SelectNodes("div[@class='title-p']").First().InnerText.Trim();
                                            detaileRp = row.SelectNodes("div[@class='rp']").First().InnerText.Trim();
                                            detaileRp = Regex.Replace(detaileRp, "<!--.*?-->", string.Empty);
                                            detaileRp = detaileRp.Replace("\n", string.Empty);

                                            agProgramInfo = new AgProgramInfo();
                                            agProgramInfo.title = detaileTitle;
                                            agProgramInfo.rp = detaileRp;
                                            agProgramInfo.startDateTime = termDt;
                                            agProgramInfoList.Add(agProgramInfo);

                                            // The taken cell is removed by shifting the remaining
                                            // cells one place left, so the next column finds its
                                            // own cell at index 0 of this row.
                                            programExNode[r][0] = null;
                                            for (int l = 0; !(programExNode[r].Count < l); l++)
                                            {
                                                if (programExNode[r].Count > l + 1)
                                                {
                                                    if (programExNode[r][l + 1] != null)
                                                    {
                                                        programExNode[r][l] = programExNode[r][l + 1];
                                                    }
                                                }
                                            }

                                            n = 1; int.TryParse(rowspan, out n);
                                            r += n;
                                        }
                                        else
                                        {
                                            r += 1;
                                        }
                                    }
                                    programSchedul.Add(agProgramInfoList);

                                }

                            }
                        }
                    }
                }
                catch (Exception ex)
                {

                }
            }


            return programSchedul;
        }
    }
}
