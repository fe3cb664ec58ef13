/*
 * Plays a fixed HLS stream and records it with ffmpeg from the libs folder beside the assembly.
 * Rec blocks its caller and loops: each RecFfmpeg call runs one ffmpeg process until it exits and
 * leaves one segment file. After a pause of one second it records the next segment, until RecStop,
 * called from another thread, sets _recStop and sends q to ffmpeg. Two or more segments are then
 * joined, GetOutFileName returns the joined name, and isStoped turns true only after all of this.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;

using CyviMex.Common;

namespace CyviMex.Radio
{
    internal class ShibuyaCrossFM
    {
        public static string imageUrl = "https://pbs.twimg.com/profile_images/870536649616138240/-bQ7QVmv_400x400.jpg";
        public static string homeUrl = "http://shibuyacrossfm.jp/";
        private string outFileName;

        private string streamUrl = "http://p4018-live.videog.jp/live/_definst_/TtS9ARlkP6Y6/playlist.m3u8";

        /// <summary>
        /// False while Rec runs and true once recording and any joining are done, so a caller can
        /// poll it before reading GetOutFileName.
        /// </summary>
        public bool isStoped = false;

        private bool _recStop = false;
        private Process ffmpegProcess;

        public delegate void MessageMethodDelegate(TimeSpan ts);
        public event MessageMethodDelegate MessageEvent;


        public FfplayController Play()
        {
            FfplayController ffplaycont = new FfplayController();
            ffplaycont.PlayRadio(streamUrl, "", "");
            return ffplaycont;
        }

        public string GetStreamUrl()
        {
            return streamUrl;
        }

        public void Rec(string id, string title, string filename, string pfm = "")
        {
            isStoped = false;
            string outFileName = filename;
            this.outFileName = outFileName;

            List<string> list = new List<string>();

            // 録音
            do
            {
                try
                {
                    // Segment naming for C:\rec\show.m4a: the first attempt writes show.m4a, then
                    // show_2.m4a, then show_3.m4a. An attempt that leaves no file adds nothing to
                    // the list, so the next attempt reuses the same name and -y overwrites it.
                    int cnt = list.Count;
                    if (cnt > 0)
                    {
                        if (File.Exists(list.Last())) cnt = list.Count + 1;
                        outFileName = Path.GetDirectoryName(filename) + "\\" + Path.GetFileNameWithoutExtension(filename) + "_" + cnt.ToString() + Path.GetExtension(filename);
                    }

                    // Blocks until this ffmpeg run ends; an exception is written to the console
                    // and the loop tries again.
                    RecFfmpeg(id, title, outFileName, pfm);
                }
                catch
                {
                    Console.WriteLine("通信障害によりデータ取得に失敗。再録音を試みます。");
                }

                // Only files that exist count as segments, so failed attempts leave no entries to
                // join.
                if (File.Exists(outFileName)) list.Add(outFileName);
                if (_recStop == false) System.Threading.Thread.Sleep(1000);
            } while (_recStop == false);

            // 分割ファイルの場合は結合
            if(list.Count > 1)
            {

                try
                {
                    // The joined name adds the segment count to the first segment's name, so three
                    // segments from show.m4a give show(@3).m4a in the same folder.
                    string concatAudioFileName = Path.GetDirectoryName(list[0]) + "\\" + Path.GetFileNameWithoutExtension(list[0]) + "(@" + list.Count.ToString() + ")" + Path.GetExtension(list[0]);

                    FfmpegController ffmpeg = new FfmpegController();
                    ffmpeg.ConcatAudio(concatAudioFileName, list);
                    // Segments are deleted only when the joined file exists; otherwise they stay
                    // on disk and outFileName keeps the first name.
                    if(File.Exists(concatAudioFileName))
                    {
                        this.outFileName = concatAudioFileName;
                        foreach(string item in list)
                        {
                            Common.Delete.File(item);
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

        public string GetOutFileName()
        {
            return outFileName;
        }

        public void RecStop()
        {
            _recStop = true;
            RecStopFfmpeg();
        }

        /// <summary>
        /// Builds an ffmpeg command that reads streamUrl, drops any video, copies the audio without
        /// re-encoding and adds metadata options from ID3. It then runs the command and waits for
        /// ffmpeg to exit.
        /// </summary>
        private void RecFfmpeg(string id, string title, string filename, string pfm = "") {

            // ffmpegコマンド
            var ffmpeg = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + @"\libs\ffmpeg.exe";

            // HLSアドレス取得
            string streamUrl = GetStreamUrl();
            if (string.IsNullOrEmpty(streamUrl))
            {
                Console.WriteLine("No StreamUrl");
                return;
            }


            string args = "";
            args += "-i " + streamUrl;
            args += " -strict -2";              // 以下のエラーが出ることへの対処
                // Automatically inserted bitstream filter 'aac_adtstoasc'; args='';
                // Could not write header (incorrect codec parameters ?): Operation not permitted
                // Error initializing output stream 0:0 --
                // Error opening output files: Operation not permitted
            args += " -vn";
            args += " -acodec copy";
            // faststart rewrites the MP4-family index at the front of the file when ffmpeg
            // finishes, which is one reason to stop ffmpeg with q rather than end it abruptly.
            args += " -movflags faststart";


            string _title = title;
            string _station = "";

            // [ap]や[悠々索麺]などがタイトルに付加されているので抽出する
            Regex rg = new Regex(@"\[(?<station>.*?)\]", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            // Keeps the last bracketed text as the station and removes every occurrence of it from
            // the title: "[a][b]Show" gives station b and title "[a]Show".
            Match match = rg.Match(_title);
            while (match.Success)
            {
                _station = match.Groups["station"].Value;
                match = match.NextMatch();
            }

            if (!string.IsNullOrEmpty(_station)) _title = _title.Replace("[" + _station + "]", "");

            // PFM
            string _pfm = "";
            if (!string.IsNullOrEmpty(pfm)) _pfm = pfm;


            args += ID3.GetRadioFfmpegOptions(_title, _station, _pfm, DateTime.Now);


            args += " -y";  // 上書き保存
            args += " \"" + filename + "\"";



            // Ctrl+Cで録音を終える場合の対処
            Console.CancelKeyPress += new ConsoleCancelEventHandler(RecFfmpeg_closeHandler);
            AppDomain.CurrentDomain.ProcessExit += new EventHandler(RecFfmpeg_CurrentDomain_ProcessExit);

            // Each output name gets its own log, deleted before the run, so each segment's log is
            // separate.
            string logfile = Constants.PathAppDataFolder + @"\logs\recffmpeg_" + Path.GetFileNameWithoutExtension(filename) + ".log";
            if (!Directory.Exists(Path.GetDirectoryName(logfile))) { Directory.CreateDirectory(Path.GetDirectoryName(logfile)); }

            Console.WriteLine(ffmpeg + " " + args);

            var pInfo = new ProcessStartInfo(ffmpeg, args);
            pInfo.CreateNoWindow = true;
            pInfo.UseShellExecute = false;
            pInfo.RedirectStandardError = true;

            ffmpegProcess = new System.Diagnostics.Process();
            ffmpegProcess.EnableRaisingEvents = true;
            ffmpegProcess.StartInfo = pInfo;
            ffmpegProcess.Exited += RecFfmpeg_Exited;
            ffmpegProcess.StartInfo.RedirectStandardError = true;
            ffmpegProcess.StartInfo.RedirectStandardInput = true;   // STDINを使うと確実に終了できる

            File.Delete(logfile);
            // Runs on a thread-pool thread. Every non-empty stderr line is logged; a status line
            // containing " time=00:01:05.12 " yields a TimeSpan of 1 minute 5.12 seconds for
            // MessageEvent.
            ffmpegProcess.ErrorDataReceived += (sender, e) =>
            {
                if (string.IsNullOrEmpty(e.Data) == false)
                {
                    string errData = e.Data;
                    Loging(errData, logfile);

                    // 時間表示
                    Regex regex = new Regex(@" time=(.*?) ", RegexOptions.IgnoreCase);
                    Match match = regex.Match(errData);
                    string str = match.Groups[1].ToString().Trim();
                    if (str != "")
                    {
                        // The progress time is read from ffmpeg's stderr status line; it is passed
                        // on only when it parses and MessageEvent has a subscriber.
                        TimeSpan ts;
                        MessageMethodDelegate handler = MessageEvent;
                        if (TimeSpan.TryParse(str, out ts) && handler != null) handler(ts);
                    }
                }
            };

            // BeginErrorReadLine must follow Start; stderr is drained continuously, so ffmpeg does
            // not stall on a full pipe.
            ffmpegProcess.Start();
            ffmpegProcess.BeginErrorReadLine();
            ffmpegProcess.WaitForExit();
            RecStopFfmpeg();


        }

        /// <summary>
        /// Ctrl+C and process exit both go through RecStopFfmpeg, so a running ffmpeg gets q and
        /// can finish its file.
        /// </summary>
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
        /// Sending q on stdin lets ffmpeg finalise the file before it exits. _recStop is set here only
        /// while ffmpeg is still running; RecStop sets it itself, so a stop between attempts is seen.
        /// </summary>
        private void RecStopFfmpeg()
        {
            try
            {
                if (ffmpegProcess != null && ffmpegProcess.HasExited == false)
                {
                    _recStop = true;

                    StreamWriter writer = ffmpegProcess.StandardInput;
                    writer.WriteLine("q");
                    writer.Close();
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Opens the file, appends one UTF-8 line and closes it on each call, so every logged line
        /// is on disk right away.
        /// </summary>
        private void Loging(string log, string filename)
        {
            StreamWriter writer = new StreamWriter(filename, true, Encoding.GetEncoding("UTF-8"));
            writer.WriteLine(log);
            writer.Close();
        }

    }
}
