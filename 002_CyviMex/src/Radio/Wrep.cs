/*
 * Plays and records a fixed live stream with ffmpeg from the libs folder, using the same blocking
 * segment loop as ShibuyaCrossFM. Each RecFfmpeg call runs ffmpeg until it exits. Rec keeps
 * starting new numbered segments one second apart until RecStop, called from another thread, sets
 * _recStop and sends q. Two or more segments are joined into one file afterwards, and isStoped
 * turns true once that has finished.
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
    internal class Wrep
    {

        public static string imageUrl = "http://wrep.jp/ctrl/wp-content/themes/wrep/images/logo_wrep.png";

        public static string homeUrl = "https://wrep.jp/";

        private string outFileName;

        private string streamUrl = "http://c13.radioboss.fm:8200/stream";

        /// <summary>
        /// Becomes true only after Rec has finished recording and joining, and is the signal to
        /// read GetOutFileName.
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
                    // For D:\out\wrep.mp3 the segments are wrep.mp3, wrep_2.mp3, wrep_3.mp3. A
                    // failed attempt adds nothing, so the next one rewrites the same name.
                    int cnt = list.Count;
                    if (cnt > 0)
                    {
                        if (File.Exists(list.Last())) cnt = list.Count + 1;
                        outFileName = Path.GetDirectoryName(filename) + "\\" + Path.GetFileNameWithoutExtension(filename) + "_" + cnt.ToString() + Path.GetExtension(filename);
                    }

                    RecFfmpeg(id, title, outFileName, pfm);
                }
                catch
                {
                    Console.WriteLine("通信障害によりデータ取得に失敗。再録音を試みます。");
                }

                // Only files that exist are kept for joining.
                if (File.Exists(outFileName)) list.Add(outFileName);
                if (_recStop == false) System.Threading.Thread.Sleep(1000);
            } while (_recStop == false);

            // 分割ファイルの場合は結合
            if(list.Count > 1)
            {

                try
                {
                    // Four segments from wrep.mp3 join into wrep(@4).mp3 beside them; the parts
                    // are removed only if that file was written.
                    string concatAudioFileName = Path.GetDirectoryName(list[0]) + "\\" + Path.GetFileNameWithoutExtension(list[0]) + "(@" + list.Count.ToString() + ")" + Path.GetExtension(list[0]);

                    FfmpegController ffmpeg = new FfmpegController();
                    ffmpeg.ConcatAudio(concatAudioFileName, list);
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
        /// Has no -acodec copy, so ffmpeg re-encodes the audio with its default encoder for the
        /// output file's extension.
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
            // faststart rewrites the index of MP4-family outputs when ffmpeg finishes, so ffmpeg
            // is stopped with q rather than ended abruptly.
            args += " -movflags faststart";


            string _title = title;
            string _station = "";

            // [ap]や[悠々索麺]などがタイトルに付加されているので抽出する
            Regex rg = new Regex(@"\[(?<station>.*?)\]", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            // The last bracketed text wins: "[x]News[y]" gives station y and title "[x]News".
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

            // The log name follows the output name, so each segment keeps its own log; it is
            // deleted before ffmpeg starts.
            string logfile = Constants.PathAppDataFolder + @"\logs\recffmpeg_" + Path.GetFileNameWithoutExtension(filename) + ".log";
            if (!Directory.Exists(Path.GetDirectoryName(logfile))) { Directory.CreateDirectory(Path.GetDirectoryName(logfile)); }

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
            // Handles each stderr line on a thread-pool thread: non-empty lines are logged, and "
            // time=00:02:10.50 " becomes a TimeSpan of 2 minutes 10.5 seconds.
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
                        TimeSpan ts;
                        // The null-conditional call reads the event once, so removing the last
                        // subscriber at the same moment cannot cause a null reference.
                        if (TimeSpan.TryParse(str, out ts)) MessageEvent?.Invoke(ts);
                    }
                }
            };

            // Starting the stderr read right after Start keeps the pipe drained while WaitForExit
            // blocks.
            ffmpegProcess.Start();
            ffmpegProcess.BeginErrorReadLine();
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
        /// Writing q to ffmpeg's standard input makes it stop and write the end of the file.
        /// Setting _recStop here also ends Rec's loop when the stop comes from Ctrl+C or process
        /// exit. Exceptions, for example when ffmpeg exits between the check and the write, are
        /// ignored.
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
        /// Appends one UTF-8 line and closes the file on each call, so the log is current after
        /// every line.
        /// </summary>
        private void Loging(string log, string filename)
        {
            StreamWriter writer = new StreamWriter(filename, true, Encoding.GetEncoding("UTF-8"));
            writer.WriteLine(log);
            writer.Close();
        }

    }
}
