/*
 * Fetches a radio service's channel list and per-channel schedule as JSON, and records a channel's
 * HLS stream to a file by running a bundled ffmpeg.exe. Channel and schedule lookups download and
 * deserialize again on each call; the async wrappers only move the blocking download onto the
 * thread pool. Rec drives recording by calling RecFfmpeg in a loop. Each call blocks until ffmpeg
 * exits, and each reconnect writes a numbered segment until a stop request sets _recStop, after
 * which the segments are joined into one file. RecStop and the console and process-exit handlers
 * stop ffmpeg by writing q to its standard input, and MessageEvent reports progress to callers.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;


using System.Threading;


using Newtonsoft.Json.Linq;
using System.Threading.Tasks;
using System.Runtime.InteropServices;
using System.Diagnostics;


namespace CyviMex.Radio
{
    class ListenRadio
    {

        /// <summary>
        /// Both endpoints return JSON; the schedule URL is completed by appending the channel id as
        /// the query value.
        /// </summary>
        private string urlChannel = "http://listenradio.jp/service/channel.aspx";
        private string urlSchedule = "http://listenradio.jp/service/schedule.aspx?channelid=";


        /// <summary>
        /// Raised from ffmpeg's stderr reader thread, not the caller's thread, with an estimate of
        /// the time recorded so far.
        /// </summary>
        public delegate void MessageMethodDelegate(TimeSpan ts);
        public event MessageMethodDelegate MessageEvent;


        /// <summary>
        /// Returns the schedule entry whose half-open interval [StartDate, EndDate) contains ft, so
        /// a time exactly at one program's end matches the next program. If several entries match,
        /// the last one in the list wins; if none match or the schedule is empty, null is returned.
        /// </summary>
        public async Task<ListenRadioProgramSchedule> getProgram(string channelid, DateTime ft)
        {
            ListenRadioProgramSchedule program = null;
            try
            {
                var programList = await getScheduleDaysyncTask(channelid);

                // A parse failure on any entry ends the whole scan through the empty catch, and
                // whatever entry matched before it, if any, is still returned.
                foreach (ListenRadioProgramSchedule p in programList)
                {
                    var sdt = DateTime.ParseExact(p.StartDate, "yyyyMMddHHmm", DateTimeFormatInfo.InvariantInfo, DateTimeStyles.None);
                    var edt = DateTime.ParseExact(p.EndDate, "yyyyMMddHHmm", DateTimeFormatInfo.InvariantInfo, DateTimeStyles.None);
                    if ((sdt <= ft) && ft < edt)
                    {
                       program = p;
                    }
                }
            }
            catch
            {

            }

            return program;
        }


        /// <summary>
        /// Runs the blocking download on the thread pool so callers can await it without blocking
        /// their own thread.
        /// </summary>
        public async Task<List<ListenRadioChannel>> getChanelssyncTask()
        {
            var channelList = await Task.Run(() => getChanels());
            return channelList;
        }
        /// <summary>
        /// Deserializes each element of the Channel array into ListenRadioChannel by matching
        /// property names. Any failure, including a missing Channel array, shows the error message
        /// and returns the channels collected so far, usually an empty list, but never null.
        /// </summary>
        private  List<ListenRadioChannel> getChanels()
        {
            List<ListenRadioChannel> channels = new List<ListenRadioChannel>();


            try
            {
                // Setting Encoding makes DownloadString decode the response as UTF-8 instead of
                // using the WebClient default encoding.
                using (var wc = new WebClient() { Encoding = Encoding.UTF8 })
                {

                    string sitePage = wc.DownloadString(urlChannel);
                    JObject st = JObject.Parse(sitePage);
                    JToken channelList = st.Root["Channel"];


                    foreach (JToken channel in channelList)
                    {
                        ListenRadioChannel c;
                        c = channel.ToObject<ListenRadioChannel>();
                        channels.Add(c);
                    }
                }

            }
            catch (Exception)
            {
                Common.ErrorMessage.Show("情報が取得できませんでした。\n当ソフトウェアがインターネット通信が可能な状態かご確認ください。: getChanels");

            }
            return channels;
        }



        public async Task<List<ListenRadioProgramSchedule>> getScheduleDaysyncTask(string channelid)
        {
            var programScheduleList = await Task.Run(() => getScheduleDay(channelid));
            return programScheduleList;
        } 
        /// <summary>
        /// Follows the same pattern as getChanels for one channel's schedule. A response without a
        /// ProgramSchedule key yields an empty list with no message, while network or parse errors
        /// show the error message and return what was collected.
        /// </summary>
        public List<ListenRadioProgramSchedule> getScheduleDay(string channelid)
        {
            List<ListenRadioProgramSchedule> programSchedules = new List<ListenRadioProgramSchedule>();
            try
            {
                var urls = urlSchedule + channelid;
                using (var wc = new WebClient() { Encoding = Encoding.UTF8 })
                {

                    string sitePage = wc.DownloadString(urls);
                    JObject st = JObject.Parse(sitePage);
                    JToken programScheduleList = st.Root["ProgramSchedule"];
                    if (programScheduleList != null)
                    {
                        foreach (JToken programSchedule in programScheduleList)
                        {
                            ListenRadioProgramSchedule ps;
                            ps = programSchedule.ToObject<ListenRadioProgramSchedule>();
                            programSchedules.Add(ps);
                        }
                    }
                }

            }
            catch (Exception)
            {
                Common.ErrorMessage.Show("情報が取得できませんでした。\n当ソフトウェアがインターネット通信が可能な状態かご確認ください。: getScheduleDay");

            }
            return programSchedules;
        }

        /// <summary>
        /// Set to false when Rec starts and to true only after segment merging finishes, so a
        /// caller can poll it to know that GetOutFileName returns the final name.
        /// </summary>
        public bool isStoped = false;
        public async Task<string> getHlsUrlsyncTask(string id)
        {
            string sid = await Task.Run(() => geHlsUrl(id));
            return sid;
        }

        /// <summary>
        /// Downloads the whole channel list again on every call, so each recording attempt uses the
        /// current HLS URL. The last channel with a matching ChannelId wins; no match or a failed
        /// download gives an empty string.
        /// </summary>
        private string geHlsUrl(string id)
        {
            string url = "";
            List<ListenRadioChannel>   stations = getChanels();
            foreach (ListenRadioChannel s in stations)
            {
                if (id == s.ChannelId) url = s.ChannelHls;
            }


            return url;
        }

        /// <summary>
        /// Blocks the calling thread until a stop is requested. Each pass runs one ffmpeg session.
        /// When ffmpeg exits on its own, for example after a dropped connection, _recStop is still
        /// false, so after a one second pause a new session writes the next segment.
        /// </summary>
        public void Rec(string id, string title, string filename,string pfm = "")
        {
            isStoped = false;
            string outFileN = filename;

            outFileName = outFileN;
            List<string> outfiles = new List<string>();

            do
            {

                try
                {
                    // For filename C:\rec\show.m4a, the first session writes show.m4a. Once that
                    // file exists, outfiles has one entry, recc becomes 2 and the next session
                    // writes show_2.m4a, then show_3.m4a. A session that produced no file is not
                    // added to outfiles, so the retry reuses its name.
                    int recc = outfiles.Count;
                    if (recc > 0)
                    {
                        if (File.Exists(outfiles.Last())) recc = outfiles.Count + 1;
                        outFileN = Path.GetDirectoryName(filename) + "\\" + Path.GetFileNameWithoutExtension(filename) + "_" + recc.ToString() + Path.GetExtension(filename);

                    }
                    RecFfmpeg(id, title, outFileN, pfm);
                }
                catch
                {
                    Console.WriteLine("通信障害によりデータ取得に失敗。再録音を試みます。");
                }
                if (File.Exists(outFileN)) outfiles.Add(outFileN);

                // _recStop is set by RecStop or by RecStopFfmpeg while an encoder runs, so the
                // loop ends after a stop request.
                if (!_recStop) Thread.Sleep(1000);
            } while (!_recStop);

            // Merging runs only with two or more segments; with one, outFileName stays the
            // original filename. Three segments of show.m4a are joined into show(@3).m4a. The
            // parts are deleted only once the joined file exists, so a failed join leaves every
            // part in place and outFileName on the first name.
            if (outfiles.Count > 1)
            {
                try
                {
                    string outFileN2 = Path.GetDirectoryName(outfiles[0]) + "\\" + Path.GetFileNameWithoutExtension(outfiles[0]) + "(@" + outfiles.Count.ToString() + ")" + Path.GetExtension(outfiles[0]);
                    Common.FfmpegController ffpeg = new Common.FfmpegController();

                    ffpeg.ConcatAudio(outFileN2, outfiles);

                    if (File.Exists(outFileN2))
                    {
                        outFileName = outFileN2;
                        foreach (string outfile in outfiles)
                        {
                            Common.Delete.File(outfile);

                        }

                    }
                }
                catch
                {
                    Console.WriteLine("分割されたファイルの結合に失敗しました");
                }
            }
            isStoped = true;
        }
        /// <summary>
        /// Only final after isStoped is true; before that it holds the first segment's name.
        /// </summary>
        public string GetOutFileName()
        {
            return outFileName;

        }

        #region FFMPEG
        /// <summary>
        /// Because the flag is set before ffmpeg is signalled, the loop in Rec already sees the
        /// stop when WaitForExit returns in RecFfmpeg.
        /// </summary>
        public void RecStop()
        {
            _recStop = true;
            RecStopFfmpeg();
        }

        private string outFileName;

        /// <summary>
        /// Builds the ffmpeg command line and blocks until ffmpeg exits; ffmpeg.exe is expected in
        /// a libs folder beside the running assembly. An empty URL returns without creating a file,
        /// which Rec treats as a failed attempt and retries.
        /// </summary>
        private void RecFfmpeg(string id, string title, string filename, string pfm = "")
        {
            string ffmpegPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + @"\libs\ffmpeg.exe";
            string url = geHlsUrl(id);
            if (string.IsNullOrEmpty(url))
            {
                Console.WriteLine("No StreamUrl"); ;
                return;
            }

            string ffmpegOption = "";
            
            // Quotes are stripped from the URL so a quote inside it cannot end the argument early.
            // -acodec copy keeps the received AAC audio without re-encoding, aac_adtstoasc
            // converts the ADTS framing used by HLS into the form an MP4 container needs, and -vn
            // drops any video.
            ffmpegOption += "-i \"" + url.Replace("\"", "") + "\"";
            ffmpegOption += " -strict -2";
            ffmpegOption += " -vn";
            ffmpegOption += " -acodec copy";
            ffmpegOption += " -absf aac_adtstoasc";
            ffmpegOption += " -movflags faststart";
            string tTitle = title;
            string station = "";
            // With several bracketed parts, the last one becomes the station. For Morning Show
            // [ABC], station is ABC and the title becomes Morning Show with a trailing space, and
            // every occurrence of [ABC] is removed.
            var r = new Regex(@"\[(?<station>.*?)\]", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            var m = r.Match(tTitle);
            while (m.Success)
            {

                station = m.Groups["station"].Value;
                m = m.NextMatch();
            }
            if (!string.IsNullOrEmpty(station)) tTitle = tTitle.Replace("[" + station + "]", "");
            string pf = "";

            if (!string.IsNullOrEmpty(pfm)) pf = pfm;

            // The cleaned title, station, optional pfm value and current time are turned into
            // further options by Common.ID3; -y lets ffmpeg overwrite an existing output file
            // without prompting.
            ffmpegOption += Common.ID3.GetRadioFfmpegOptions(tTitle, station, pf, DateTime.Now);
            ffmpegOption += " -y";

            ffmpegOption += " \"" + filename + "\"";

            // Ctrl+C and process exit both route to RecStopFfmpeg, so a running ffmpeg gets the q
            // command and can close its output.
            Console.CancelKeyPress += new ConsoleCancelEventHandler(RecFfmpeg_closeHandler);
            AppDomain.CurrentDomain.ProcessExit += new EventHandler(RecFfmpeg_CurrentDomain_ProcessExit);

            // Each output name gets its own log under the app data logs folder. The log is deleted
            // just before ffmpeg starts, so it holds only this session's stderr.
            var logfile = Common.Constants.PathAppDataFolder + "\\logs\\recffmpeg_" + Path.GetFileNameWithoutExtension(filename) + ".log";
            if (!Directory.Exists(Path.GetDirectoryName(logfile))){ Directory.CreateDirectory(Path.GetDirectoryName(logfile)); };

            Console.WriteLine(ffmpegOption);


            var ffmpegInfo = new ProcessStartInfo(ffmpegPath, ffmpegOption) { CreateNoWindow = true, UseShellExecute = false ,RedirectStandardError = true};

            ffmpegProcess = new Process();
            ffmpegProcess.EnableRaisingEvents = true;
            ffmpegProcess.StartInfo = ffmpegInfo;
            ffmpegProcess.Exited += new EventHandler(RecFfmpeg_Exited);

            ffmpegProcess.StartInfo.RedirectStandardError = true;
            // Standard input is redirected so that RecStopFfmpeg can send q, which ffmpeg reads as
            // a request to stop and finish writing the file.
            ffmpegProcess.StartInfo.RedirectStandardInput = true;

            File.Delete(logfile);

            ffmpegProcess.ErrorDataReceived += new DataReceivedEventHandler(
                 (object sender, DataReceivedEventArgs e) =>
                 {
                     // Every non-empty stderr line is appended to the log. A progress line
                     // containing time=00:01:05.32 followed by a space yields 00:01:05.32, plus 10
                     // seconds, so MessageEvent receives 00:01:15.32. An unparsable time reports
                     // 30 seconds (20 plus 10), and lines without time= also report 30 seconds.
                     if (!string.IsNullOrEmpty(e.Data))
                     {
                         var s1 = e.Data;
                         Loging(s1, logfile);
                         var timeRegex = new Regex(@" time=(.*?) ", RegexOptions.IgnoreCase);
                         var timeMatch = timeRegex.Match(s1);
                         var tms = timeMatch.Groups[1].ToString().Trim();
                         if ( tms != "")
                         {
                             TimeSpan tsp;
                             if (!TimeSpan.TryParse(tms, out tsp)) tsp = TimeSpan.Parse("00:00:20");
                             var tss = tsp + new TimeSpan(0,0,10);
                             MessageEvent.Invoke(tss);
                         }
                         else
                         {
                             MessageEvent.Invoke(TimeSpan.Parse("00:00:30"));
                         }

                     }
                 }
             );
            // BeginErrorReadLine must follow Start for the stderr handler to receive lines.
            // WaitForExit then blocks until ffmpeg ends, either by itself or after q.
            ffmpegProcess.Start();
            ffmpegProcess.BeginErrorReadLine();
            ffmpegProcess.WaitForExit();
            // The process has already exited here, so this call neither writes q nor sets
            // _recStop, and Rec continues its loop unless a stop was already requested.
            RecStopFfmpeg();
        }
        //終了通知のイベント
        protected void RecFfmpeg_closeHandler(object sender, ConsoleCancelEventArgs args)
        {
            RecStopFfmpeg();
        }

        //アプリケーションの終了のイベント
        protected void RecFfmpeg_CurrentDomain_ProcessExit(object sender, EventArgs e)
        {
            RecStopFfmpeg();
        }

        private void RecFfmpeg_Exited(object sender, EventArgs e)
        {

        }



        private Process ffmpegProcess;
        private Boolean _recStop = false;
        /// <summary>
        /// Writing q and closing standard input asks ffmpeg to end cleanly. Every exception is
        /// swallowed, for example when the process exits between the HasExited check and the write,
        /// so a stop request does not throw.
        /// </summary>
        private void RecStopFfmpeg()
        {
            try
            {
                // Here the stop flag is set only while a process is running. RecStop sets it
                // itself, so a stop requested between attempts also ends the loop.
                if (ffmpegProcess != null && !ffmpegProcess.HasExited)
                {
                    _recStop = true;

                    var wtr = ffmpegProcess.StandardInput;
                    wtr.WriteLine("q");
                    wtr.Close();

                }
            }
            catch (Exception)
            {

            }


        }

        /// <summary>
        /// Opens the file, appends one line and closes it for every stderr line, so the log is not
        /// held open between lines.
        /// </summary>
        private void Loging(string log, string filename)
        {

            var sw = new StreamWriter(@filename, true, Encoding.GetEncoding("UTF-8"));

            sw.WriteLine(log);

            sw.Close();
        }
        #endregion
    }

    /// <summary>
    /// Target for ToObject: properties are filled by matching JSON key names, and every value,
    /// including dates, stays a string.
    /// </summary>
    public class ListenRadioChannel
    {
        public string ChannelId { get; set; }
        public string ChannelName { get; set; }
        public string ChannelDetail { get; set; }
        public string ChannelImage { get; set; }
        public string ChannelType { get; set; }
        public string ChannelRtmp { get; set; }
        public string ChannelHls { get; set; }
        public string ChannelHds { get; set; }
        public string AdFlg { get; set; }
        public string PublisherId { get; set; }
        public string ChannelLogo { get; set; }
    }

    public class ListenRadioProgramSchedule
    {
        public string ProgramScheduleId { get; set; }
        public string StationId { get; set; }
        public string StationName { get; set; }
        public string ApplicationUrl { get; set; }
        public string ApplicationUrlM3u8 { get; set; }
        public string ApplicationUrlHds { get; set; }
        public string ProgramId { get; set; }
        public string ProgramName { get; set; }
        public string ProgramSummary { get; set; }
        /// <summary>
        /// StartDate and EndDate use the yyyyMMddHHmm form that getProgram parses.
        /// </summary>
        public string StartDate { get; set; }
        public string EndDate { get; set; }
        public string MainteFlg { get; set; }
        public string BroadcastChannelName { get; set; }
    }
}
