/*
 * Records a channel's HLS stream to disk with a bundled ffmpeg.exe, and reads the channel list and
 * a channel's program schedule from JSON web services into ListenRadioChannel and
 * ListenRadioProgramSchedule objects. Rec drives a recording: it calls RecFfmpeg in a loop, which
 * looks up the stream URL through geHlsUrl and blocks until ffmpeg exits, and it restarts ffmpeg
 * after one second until _recStop is set. Each restart writes a new numbered file, and when the
 * loop ends the pieces are joined into one. Progress read from ffmpeg's stderr is raised through
 * MessageEvent. Because Rec blocks, RecStop has to come from another thread or an event handler,
 * and isStoped tells callers when Rec has finished.
 */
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
using System.Threading;
using System.Threading.Tasks;

using CyviMex.Common;

using Newtonsoft.Json.Linq;

namespace CyviMex.Radio
{
    class ListenRadio
    {
        /// <summary>
        /// False while Rec is running and set to true only after the loop and the join step are
        /// done, so callers can poll it to learn when GetOutFileName holds the final path.
        /// </summary>
        public bool isStoped = false;

        /// <summary>
        /// Raised from ffmpeg's stderr handler, which runs on a thread other than the one that
        /// called Rec.
        /// </summary>
        public event MessageMethodDelegate MessageEvent;
        public delegate void MessageMethodDelegate(TimeSpan ts);

        /// <summary>
        /// Loop flag for Rec: once RecStop or RecStopFfmpeg sets it to true, Rec stops starting new
        /// ffmpeg runs.
        /// </summary>
        private bool _recStop = false;

        /// <summary>
        /// Returns the program whose StartDate/EndDate window, parsed as "yyyyMMddHHmm", holds ft,
        /// with the start included and the end excluded: a 12:00–13:00 program matches ft 12:00 but
        /// not 13:00. If several entries match, the last one in the list wins because the loop
        /// keeps going. Any failure, such as a date that does not parse, ends the search silently
        /// and returns what was found so far, or null.
        /// </summary>
        public async Task<ListenRadioProgramSchedule> getProgram(string channelid, DateTime ft)
        {
            ListenRadioProgramSchedule program = null;
            try
            {
                var p = await getScheduleDaysyncTask(channelid);
                foreach (ListenRadioProgramSchedule a in p)
                {
                    DateTime st = DateTime.ParseExact(a.StartDate, "yyyyMMddHHmm", DateTimeFormatInfo.InvariantInfo, DateTimeStyles.None);
                    DateTime et = DateTime.ParseExact(a.EndDate, "yyyyMMddHHmm", DateTimeFormatInfo.InvariantInfo, DateTimeStyles.None);
                    if ((st <= ft) && (ft < et))
                    {
                        program = a;
                    }
                }
            }
            catch { }
            return program;
        }

        /// <summary>
        /// Runs the blocking download in getChanels on the thread pool so the caller can await it.
        /// </summary>
        public async Task<List<ListenRadioChannel>> getChanelssyncTask()
        {
            return await Task.Run(() =>
            {
                return getChanels();
            });
        }

        /// <summary>
        /// Downloads the channel JSON and maps each element of its "Channel" array onto
        /// ListenRadioChannel by property name. On any failure an error message is shown and the
        /// list built so far, possibly empty, is returned instead of an exception.
        /// </summary>
        private List<ListenRadioChannel> getChanels()
        {
            var Channels = new List<ListenRadioChannel>();
            try
            {
                using (var wc = new WebClient())
                {
                    wc.Encoding = Encoding.UTF8;
                    var json = wc.DownloadString(urlChannel);
                    dynamic reson = JObject.Parse(json);
                    foreach (var item in reson.Root["Channel"])
                    {

                        var channel = item.ToObject<ListenRadioChannel>();
                        Channels.Add(channel);
                    }
                }
            }
            catch (System.Exception e)
            {
                ErrorMessage.Show("情報が取得できませんでした。\n当ソフトウェアがインターネット通信が可能な状態かご確認ください。: getChanels");

            }
            return Channels;
        }

        /// <summary>
        /// Runs the blocking getScheduleDay on the thread pool so the caller can await it.
        /// </summary>
        public async Task<List<ListenRadioProgramSchedule>> getScheduleDaysyncTask(string channelid)
        {
            return await Task.Run(() =>
            {
                return getScheduleDay(channelid);
            });
        }

        /// <summary>
        /// The channel id is appended to urlSchedule as is. A response without a "ProgramSchedule"
        /// key gives an empty list; a download or parse error shows a message and returns whatever
        /// was collected.
        /// </summary>
        public List<ListenRadioProgramSchedule> getScheduleDay(string channelid)
        {
            var ProgramSchedules = new List<ListenRadioProgramSchedule>();
            try
            {
                string url = this.urlSchedule + channelid;

                using (var wc = new WebClient())
                {
                    wc.Encoding = Encoding.UTF8;
                    var json = wc.DownloadString(url);
                    dynamic reson = JObject.Parse(json);
                    var pp = reson.Root["ProgramSchedule"];
                    if (pp != null)
                    {
                        foreach (var item in reson.Root["ProgramSchedule"])
                        {
                            var ps = item.ToObject<ListenRadioProgramSchedule>();
                            ProgramSchedules.Add(ps);
                        }
                    }
                }
            }
            catch (System.Exception e)
            {
                ErrorMessage.Show("情報が取得できませんでした。\n当ソフトウェアがインターネット通信が可能な状態かご確認ください。: getScheduleDay");
            }
            return ProgramSchedules;
        }

        /// <summary>
        /// Awaitable wrapper around geHlsUrl, run on the thread pool.
        /// </summary>
        public async Task<string> getHlsUrlsyncTask(string id)
        {
            return await Task.Run(() =>
            {
                return geHlsUrl(id);
            });
        }

        /// <summary>
        /// Downloads the whole channel list on every call and returns ChannelHls of the last
        /// channel whose ChannelId equals id. An unknown id, or a failed download, gives an empty
        /// string, which RecFfmpeg treats as no stream.
        /// </summary>
        private string geHlsUrl(string id)
        {
            var ch = getChanels();
            string url = "";
            foreach (var c in ch)
            {
                if (id == c.ChannelId)
                {
                    url = c.ChannelHls;
                }
            }
            return url;
        }

        private string urlChannel = "http://listenradio.jp/service/channel.aspx";
        /// <summary>
        /// Prefix only: getScheduleDay completes it by appending the channel id.
        /// </summary>
        private string urlSchedule = "http://listenradio.jp/service/schedule.aspx?channelid=";

        private string outFileName;
        /// <summary>
        /// Output naming, traced for filename "rec\show.m4a": the first run writes show.m4a; once
        /// one file exists, Count is 1 and the last file exists, so num becomes 2 and the next run
        /// writes show_2.m4a, then show_3.m4a. A run that produced no file is not added, so its
        /// name is tried again. Only files that exist after a run are collected for the join.
        /// </summary>
        public void Rec(string id, string title, string filename, string pfm = "")
        {
            isStoped = false;
            string _outfilename = filename;
            outFileName = _outfilename;

            List<string> _recfile = new List<string>();
            do
            {
                try
                {
                    int num = _recfile.Count;
                    if (num > 0)
                    {
                        if (File.Exists(_recfile.Last()))
                        {
                            num = _recfile.Count + 1;
                        }
                        _outfilename = Path.GetDirectoryName(filename) + "\\" + Path.GetFileNameWithoutExtension(filename) + "_" + num.ToString() + Path.GetExtension(filename);
                    }
                    RecFfmpeg(id, title, _outfilename, pfm);
                }
                catch
                {
                    Console.WriteLine("通信障害によりデータ取得に失敗。再録音を試みます。");
                }
                if (File.Exists(_outfilename))
                {
                    _recfile.Add(_outfilename);
                }
                // The one-second pause keeps a failing stream from restarting ffmpeg in a tight
                // loop; it is skipped once a stop has been requested.
                if (_recStop == false) { Thread.Sleep(1000); }
            } while (_recStop == false);

            if (_recfile.Count > 1)
            {
                // The joined file takes the first piece's name plus "(@count)", e.g. show(@3).m4a
                // for three pieces. The pieces are deleted and outFileName is switched only if the
                // joined file exists; otherwise outFileName keeps the original filename and the
                // pieces stay on disk.
                try
                {
                    //分割された録音ファイルを1つのファイルにする
                    string outconcatfilename = Path.GetDirectoryName(_recfile[0]) + "\\" + Path.GetFileNameWithoutExtension(_recfile[0]) + "(@" + _recfile.Count.ToString() + ")" + Path.GetExtension(_recfile[0]);
                    var fm = new FfmpegController();
                    fm.ConcatAudio(outconcatfilename, _recfile);
                    if (File.Exists(outconcatfilename))
                    {
                        outFileName = outconcatfilename;
                        foreach (var f in _recfile) { Delete.File(f); }
                    }
                }
                catch
                {
                    Console.WriteLine("分割されたファイルの結合に失敗しました");
                }
            }

            isStoped = true;
        }

        public string GetOutFileName()
        {
            return outFileName;
        }

        /// <summary>
        /// The flag is set before ffmpeg is asked to quit, so when RecFfmpeg returns, Rec sees the
        /// flag and does not start another run.
        /// </summary>
        public void RecStop()
        {
            _recStop = true;
            RecStopFfmpeg();
        }
        private System.Diagnostics.Process ffmpegProcess;
        /// <summary>
        /// Builds the ffmpeg command, starts ffmpeg and blocks until it exits. Returns without
        /// starting anything when geHlsUrl finds no stream URL, leaving Rec to retry after its
        /// pause.
        /// </summary>
        private void RecFfmpeg(string id, string title, string filename, string pfm = "")
        {
            // ffmpeg.exe is expected in a "libs" folder next to the running assembly.
            string _assemblyFile = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
            var ffmpegPath = _assemblyFile + "\\libs\\ffmpeg.exe";

            string _hlsurl = geHlsUrl(id);

            if (string.IsNullOrEmpty(_hlsurl)) { Console.WriteLine("No StreamUrl"); return; }

            //コマンドを作る
            string ddArgs = "";
            // Double quotes are stripped from the URL so it cannot close the quoted argument
            // early. The options that follow drop video, copy the audio stream without
            // re-encoding, convert ADTS AAC to the MP4 form with aac_adtstoasc and move the index
            // to the file start with faststart.
            ddArgs = ddArgs + "-i \"" + _hlsurl.Replace("\"", "") + "\"";
            ddArgs += " -strict -2";
            ddArgs += " -vn"; //映像を無効化
            ddArgs += " -acodec copy";
            ddArgs += " -absf aac_adtstoasc";
            ddArgs += " -movflags faststart";

            var _title = title;
            var _station = "";
            // < "放送局"抽出
            Regex stap = new Regex(@"\[(?<station>.*?)\]", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            // The loop keeps the last bracketed text as the station: "Show [AAA] [BBB]" gives
            // station "BBB" and title "Show [AAA] ", with the space before the removed bracket
            // left in place.
            Match stam = stap.Match(_title);
            while (stam.Success)
            {
                _station = stam.Groups["station"].Value;
                stam = stam.NextMatch();
            }
            //タイトルから"放送局"除外
            if (!string.IsNullOrEmpty(_station))
            {
                _title = _title.Replace("[" + _station + "]", "");
            }

            var _pfm = "";
            if (!string.IsNullOrEmpty(pfm))
            {
                _pfm = pfm;
            }
            // Tag options for title, station, performer and the current time come from
            // ID3.GetRadioFfmpegOptions and are appended to the argument string.
            ddArgs += ID3.GetRadioFfmpegOptions(_title, _station, _pfm, DateTime.Now);

            ddArgs += " -y";//上書きオプション
            // The output path goes last, in quotes, as ffmpeg expects the output file after its
            // options.
            ddArgs = ddArgs + " \"" + filename + "\"";

            /*プロセス強制終了用のハンドラーを登録*/
            //ctrl+c用
            Console.CancelKeyPress += new ConsoleCancelEventHandler(RecFfmpeg_closeHandler);
            // xボタンクリック用(コンソールのみだとxボタンが無効なため)
            AppDomain.CurrentDomain.ProcessExit += new EventHandler(RecFfmpeg_CurrentDomain_ProcessExit);

            //出力先
            string logfile = Constants.PathAppDataFolder + "\\logs\\recffmpeg_" + Path.GetFileNameWithoutExtension(filename) + ".log";
            // Each RecFfmpeg call subscribes the Ctrl+C and process-exit handlers again; all of
            // them call RecStopFfmpeg. The log folder under the app data path is created on
            // demand, and the per-file log is deleted before the run, so each run starts a fresh
            // log.
            if (!Directory.Exists(System.IO.Path.GetDirectoryName(logfile)))
            {
                Directory.CreateDirectory(System.IO.Path.GetDirectoryName(logfile));
            }

            Console.WriteLine(ddArgs);

            //コマンド実行
            System.Diagnostics.ProcessStartInfo pInfo = new System.Diagnostics.ProcessStartInfo(ffmpegPath, ddArgs);
            //ウィンドウを表示しない
            pInfo.CreateNoWindow = true;
            // UseShellExecute must be false for stderr and stdin to be redirected; stdin is needed
            // later to send ffmpeg its quit key.
            pInfo.UseShellExecute = false;
            pInfo.RedirectStandardError = true;
            ffmpegProcess = new System.Diagnostics.Process();
            ffmpegProcess.EnableRaisingEvents = true;
            ffmpegProcess.StartInfo = pInfo;
            ffmpegProcess.Exited += new EventHandler(RecFfmpeg_Exited);

            ffmpegProcess.StartInfo.RedirectStandardError = true;
            ffmpegProcess.StartInfo.RedirectStandardInput = true;
            File.Delete(logfile);
            // ffmpeg writes its progress to stderr. A line containing " time=00:05:12.34 " is
            // parsed and raised as 00:05:22.34, ten seconds added; any non-empty line without a
            // parsable time raises a fixed 30 seconds.
            ffmpegProcess.ErrorDataReceived += new DataReceivedEventHandler((sender, e) => {
                if (!String.IsNullOrEmpty(e.Data))
                {
                    string _s = e.Data;
                    Loging(_s, logfile);
                    //時刻抽出
                    Regex ftp = new Regex(@" time=(.*?) ", RegexOptions.IgnoreCase);
                    string ftt = ftp.Match(_s).Groups[1].ToString().Trim();
                    TimeSpan ts;
                    if (ftt != "" && TimeSpan.TryParse(ftt, out ts))
                    {
                        ts = ts + new TimeSpan(0, 0, 10);
                        MessageEvent(ts); 
                    }
                    else 
                    {
                        MessageEvent(TimeSpan.Parse("00:00:30")); 
                    }
                }
            });

            // BeginErrorReadLine must follow Start; WaitForExit then blocks this thread until
            // ffmpeg ends, either from a stream error or from a quit request.
            ffmpegProcess.Start();
            ffmpegProcess.BeginErrorReadLine();
            ffmpegProcess.WaitForExit();

            // ffmpeg has already exited here, so the HasExited check in RecStopFfmpeg makes this
            // call do nothing.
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
        /// Sends "q" on ffmpeg's stdin, which ffmpeg takes as a request to stop and finish writing
        /// the output file, instead of killing the process. It also sets _recStop, so a stop from
        /// Ctrl+C or process exit ends Rec's loop too. Any exception, for example a stream already
        /// closed, is swallowed.
        /// </summary>
        private void RecStopFfmpeg()
        {
            try
            {
                if (ffmpegProcess != null && !ffmpegProcess.HasExited)
                {
                    _recStop = true;
                    var p = ffmpegProcess.StandardInput;
                    p.WriteLine("q");
                    p.Close();
                }
            }
            catch (Exception ex)
            {
                string tex = ex.Source;
            }

        }


        /// <summary>
        /// Opens the log in append mode for each line and closes it again, so lines from every
        /// stderr event are kept in order of arrival.
        /// </summary>
        private void Loging(string log, string filename)
        {
            var FileStream = new StreamWriter(filename, true, Encoding.GetEncoding("UTF-8"));
            FileStream.WriteLine(log);
            FileStream.Close();
        }
    }

    /// <summary>
    /// Filled by Json.NET ToObject from each element of the channel JSON, so property names must
    /// match the JSON keys. ChannelHls holds the stream URL used for recording.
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

    /// <summary>
    /// Filled by ToObject from the schedule JSON; StartDate and EndDate stay as "yyyyMMddHHmm"
    /// strings until getProgram parses them.
    /// </summary>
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
        public string StartDate { get; set; }
        public string EndDate { get; set; }
        public string MainteFlg { get; set; }
        public string BroadcastChannelName { get; set; }
    }

}
