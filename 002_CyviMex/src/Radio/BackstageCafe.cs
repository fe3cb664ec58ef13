/*
 * Records a live HLS audio stream with a bundled ffmpeg executable. Whenever ffmpeg ends without a
 * stop request, it starts again into a new numbered piece, and at the end the pieces are joined
 * into one file. Rec runs this loop on the calling thread, while RecFfmpeg blocks for one ffmpeg
 * run, reads progress times from its stderr and raises MessageEvent. RecStop, called from
 * elsewhere, sets _recStop and sends "q" to ffmpeg so the current run ends and the loop exits.
 * isStoped is cleared when Rec starts and set only after merging, when GetOutFileName holds the
 * final name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.IO;
using System.Text;
using System.Diagnostics;
using System.Reflection;
using CyviMex.Common;

namespace CyviMex.Radio
{
    class BackstageCafe
    {
        private string outFileName;
        Process ffmpegProcess;
        public delegate void MessageMethodDelegate(TimeSpan ts);
        public event MessageMethodDelegate MessageEvent;
        public static string imageUrl = "https://backstagecafe.jp/images/shared/logo.jpg";
        public static string homeUrl = "https://backstagecafe.jp/";
        public bool isStoped = false;
        string streamUrl = "https://stream.backstagecafe.jp/live/_definst_/rVFqYTFQ053A/playlist.m3u8";
        bool _recStop = false;

        public string GetStreamUrl() {
            return this.streamUrl;
        }

        public void Rec(string id, string title, string filename, string pfm = "")
        {
            isStoped = false;

            string outfilename = filename;
            this.outFileName = outfilename;

            List<string> filelist = new List<string>();

            do
            {
                try
                {
                    int c = filelist.Count;
                    if (c > 0)
                    {
                        // The +1 allows for the first piece, which has no suffix. For example,
                        // with filelist {D:\r\show.m4a} c becomes 2, so the next piece is
                        // D:\r\show_2.m4a. If the last listed file no longer exists, c stays at
                        // Count.
                        if (File.Exists(filelist.Last())) c = filelist.Count + 1;
                        outfilename = Path.GetDirectoryName(filename) + "\\" + Path.GetFileNameWithoutExtension(filename) + "_" + c.ToString() + Path.GetExtension(filename);
                    }
                    // Any exception from a run is caught below, so the loop retries instead of
                    // ending the recording.
                    RecFfmpeg(id, title, outfilename, pfm);
                }catch
                {
                    Console.WriteLine("通信障害によりデータ取得に失敗。再録音を試みます。");
                }
                // Only runs that actually produced a file add to the list. A failed run adds
                // nothing, and its name can be used again on the next pass.
                if (File.Exists(outfilename)) filelist.Add(outfilename);
                // _recStop is set by RecStop, or by RecStopFfmpeg while ffmpeg is still running.
                // A network drop that ends ffmpeg by itself leaves it false, so recording restarts
                // into a new piece after a one-second pause.
                if (!_recStop) System.Threading.Thread.Sleep(1000);
            } while (!this._recStop);

            if (filelist.Count > 1)
            {
                try
                {
                    // The merged name is the first piece's name with "(@N)" before the extension,
                    // where N is the piece count. Three pieces of show.m4a give show(@3).m4a.
                    string combinFile = Path.GetDirectoryName(filelist[0]) + "\\" + Path.GetFileNameWithoutExtension(filelist[0]) + "(@" + filelist.Count.ToString() + ")" + Path.GetExtension(filelist[0]);

                    Common.FfmpegController ffmpeg = new Common.FfmpegController();
                    ffmpeg.ConcatAudio(combinFile, filelist);

                    // The pieces are deleted only once the merged file exists. Otherwise they stay
                    // on disk and outFileName keeps the original name.
                    if (File.Exists(combinFile))
                    {
                        this.outFileName = combinFile;
                        foreach (string file in filelist)
                        {
                            Common.Delete.File(file);
                        }
                    }
                }catch
                {
                    Console.WriteLine("分割されたファイルの結合に失敗しました");
                }
            }

            isStoped = true;
        }

        public string GetOutFileName() {
            return this.outFileName;
        }
        /// <summary>
        /// Setting the flag first ends Rec's loop even when no ffmpeg process is running at that
        /// moment, for example during the one-second pause between runs.
        /// </summary>
        public void RecStop()
        {
            _recStop = true;
            RecStopFfmpeg();
        }

        void RecFfmpeg(string id, string title, string filename, string pfm="")
        {
            // ffmpeg.exe must be in a libs folder beside the running assembly.
            string ffpath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\libs\\ffmpeg.exe";

            String streamUrl = GetStreamUrl();
            if (String.IsNullOrEmpty(streamUrl))
            {
                Console.WriteLine("No StreamUrl");
                return;
            }

            String ffargs = "";
            // The audio is copied without re-encoding and video is dropped. faststart rewrites the
            // MP4 index to the front of the file once recording ends.
            ffargs += "-i " + streamUrl;
            ffargs += " -strict -2";
            ffargs += " -vn";
            ffargs += " -acodec copy";
            ffargs += " -movflags faststart";

            String title_ = title;
            string radioName = "";
            // The last bracketed group in the title becomes the station name, and every "[name]"
            // with that text is removed. For example, "Talk [X] night" gives radioName "X" and the
            // title "Talk  night".
            Regex r0 = new Regex(@"\[(?<station>.*?)\]", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            Match m0 = r0.Match(title_);
            while (m0.Success)
            {

                radioName = m0.Groups["station"].Value;
                m0 = m0.NextMatch();
            }
            if (!String.IsNullOrEmpty(radioName))
                title_ = title_.Replace("[" + radioName + "]", "");

            String pfm_ = "";
            if (!String.IsNullOrEmpty(pfm))
                pfm_ = pfm;

            // The date is taken when each run starts, so every restarted piece is tagged with its
            // own start time.
            ffargs = ffargs + ID3.GetRadioFfmpegOptions(title_, radioName: radioName, pfm: pfm_, date: DateTime.Now); //ID3 Tag
            ffargs += " -y";
            ffargs += " \"" + filename + "\"";

            String logfile;

            // On Ctrl+C or process exit, the handlers send the quit command so ffmpeg can finish
            // writing the file.
            System.Console.CancelKeyPress += new ConsoleCancelEventHandler(this.RecFfmpeg_closeHandler);
            AppDomain.CurrentDomain.ProcessExit += new EventHandler(this.RecFfmpeg_CurrentDomain_ProcessExit);

            // There is one log per output file name. It is deleted before each run, so a rerun
            // with the same name replaces the log.
            logfile = Constants.PathAppDataFolder + "\\logs\\recffmpeg_" + Path.GetFileNameWithoutExtension(filename) + ".log";

            if (!Directory.Exists(Path.GetDirectoryName(logfile)))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(logfile));
            }

            ProcessStartInfo p = new ProcessStartInfo(ffpath, ffargs);
            p.CreateNoWindow = true;
            p.UseShellExecute = false;
            p.RedirectStandardError = true;

            ffmpegProcess = new Process();
            ffmpegProcess.EnableRaisingEvents = true;
            ffmpegProcess.StartInfo = p;
            ffmpegProcess.Exited += new EventHandler(this.RecFfmpeg_Exited);
            ffmpegProcess.StartInfo.RedirectStandardError = true;
            // Redirecting stdin is what lets RecStopFfmpeg send "q", ffmpeg's interactive quit
            // key.
            ffmpegProcess.StartInfo.RedirectStandardInput = true;

            File.Delete(logfile);

            ffmpegProcess.ErrorDataReceived += new System.Diagnostics.DataReceivedEventHandler((sender, e) =>
            {
                if (!String.IsNullOrEmpty(e.Data))
                {
                    string line = e.Data;
                    Loging(line,logfile);

                    // ffmpeg progress lines contain text such as " time=00:01:23.45 ". That value
                    // parses to 1 minute 23.45 seconds and is passed to MessageEvent subscribers.
                    System.Text.RegularExpressions.Regex r = new System.Text.RegularExpressions.Regex(@" time=(.*?) ", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                    System.Text.RegularExpressions.Match m = r.Match(line);
                    string strTime = m.Groups[1].ToString().Trim();
                    if (strTime != "")
                    {
                        TimeSpan tspan;
                        if (TimeSpan.TryParse(strTime, out tspan)) MessageEvent(tspan);
                    }
                }
            });
            ffmpegProcess.Start();
            ffmpegProcess.BeginErrorReadLine();
            // This blocks until ffmpeg ends, whether by "q", by the stream ending or by an error.
            ffmpegProcess.WaitForExit();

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
        void RecFfmpeg_Exited(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// This acts only while ffmpeg is running. It sets _recStop, so a console cancel also ends
        /// Rec's loop, then writes "q" and closes stdin. Errors, such as the process exiting in
        /// between, are ignored.
        /// </summary>
        void RecStopFfmpeg()
        {
            try
            {
                if ((ffmpegProcess != null && !ffmpegProcess.HasExited))
                {
                    this._recStop = true;
                    StreamWriter streamWriter = this.ffmpegProcess.StandardInput;
                    streamWriter.WriteLine("q");
                    streamWriter.Close();
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Each call appends one line in UTF-8, opening and closing the file every time.
        /// </summary>
        void Loging(string log, String filename)
        {
            StreamWriter streamWriter = new StreamWriter(filename, true, Encoding.GetEncoding("UTF-8"));
            streamWriter.WriteLine(log);
            streamWriter.Close();
        }
    }
}
