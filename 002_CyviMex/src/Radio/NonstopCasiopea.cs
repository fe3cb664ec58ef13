/*
 * Plays and records one fixed internet radio stream through the bundled ffmpeg tools. Play hands
 * the stream URL to an FfplayController and returns it, so the caller controls playback through
 * that controller. Rec runs the same session loop as the HLS recorder: each RecFfmpeg call blocks
 * on one ffmpeg run, reconnects become numbered segments, and a stop request ends the loop and
 * starts a merge. Here the audio is re-encoded to MP3, and MessageEvent carries ffmpeg's reported
 * time unchanged.
 */
using CyviMex.Common;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace CyviMex.Radio
{
    class NonstopCasiopea
    {


        public delegate void MessageMethodDelegate(TimeSpan ts);
        public event MessageMethodDelegate MessageEvent;
        /// <summary>
        /// GetStreamUrl returns this field, so every recording attempt connects to the same stream,
        /// and the empty-URL branch in RecFfmpeg is not reached while the field is non-empty.
        /// </summary>
        private string streamUrl = "http://hyades.shoutca.st:8551/";
        public bool isStoped = false;
        /// <summary>
        /// Static, so callers can show the station image and home page without creating an
        /// instance.
        /// </summary>
        public static string imageUrl = "https://static.wixstatic.com/media/4c9e72_c1dc15bcafaf402fabc0e85d288f824c.png/v1/fill/w_391,h_391,al_c,usm_0.66_1.00_0.01,enc_auto/4c9e72_c1dc15bcafaf402fabc0e85d288f824c.png";
        public static string homeUrl = "https://nonstopcasiopea.wixsite.com/ncradio";
        /// <summary>
        /// Passes the stream URL and two empty strings to PlayRadio; stopping playback is left to
        /// whoever holds the returned controller.
        /// </summary>
        public FfplayController Play()
        {
            FfplayController _ffPlay = new FfplayController();

            _ffPlay.PlayRadio(streamUrl, "","");

            return _ffPlay;
        }
        public string GetStreamUrl()
        {
            return streamUrl;
        }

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
                    int recc = outfiles.Count;
                    if (recc > 0)
                    {
                        if (File.Exists(outfiles.Last())) recc = outfiles.Count + 1;
                        outFileN = Path.GetDirectoryName(filename) + "\\" + Path.GetFileNameWithoutExtension(filename) + "_" + recc.ToString() + Path.GetExtension(filename);

                    }
                    RecFfmpeg(id, title, outFileN,pfm);
                }
                catch
                {
                    Console.WriteLine("通信障害によりデータ取得に失敗。再録音を試みます。");
                }
                if (File.Exists(outFileN)) outfiles.Add(outFileN);


                // The one second pause spaces out reconnect attempts while the stream keeps
                // failing. It is skipped once a stop is requested, so Rec returns promptly.
                if (!_recStop) Thread.Sleep(1000);
            } while (!_recStop);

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
        public string GetOutFileName()
        {
            return outFileName;

        }


        /// <summary>
        /// Sets the flag itself so a stop between sessions still ends the loop; RecStopFfmpeg sets
        /// it again only while ffmpeg is running.
        /// </summary>
        public void RecStop()
        {
            _recStop = true;
            RecStopFfmpeg();
        }

        private string outFileName;

        /// <summary>
        /// Builds and runs one ffmpeg session and blocks until ffmpeg exits.
        /// </summary>
        private void RecFfmpeg(string id, string title, string filename, string pfm = "")
        {
            string ffmpegPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + @"\libs\ffmpeg.exe";
            string url = GetStreamUrl();

            if (string.IsNullOrEmpty(url))
            {
                Console.WriteLine("No StreamUrl");
                return;
            }


            string ffmpegOption = "";

            // The URL is appended without quotes. The audio is re-encoded with -acodec mp3 rather
            // than copied.
            ffmpegOption += "-i " + url;
            ffmpegOption += " -vn";

            ffmpegOption += " -acodec mp3";
            ffmpegOption += " -movflags faststart";

            string tTitle = title;
            string station = "";
            // The last bracketed part of the title becomes the station and is removed from the
            // title: News [NC] gives station NC and title News followed by a space.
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
            ffmpegOption += Common.ID3.GetRadioFfmpegOptions(tTitle, station, pf, DateTime.Now);
            ffmpegOption += " -y";

            ffmpegOption += " \"" + filename + "\"";


            // Ctrl+C and process exit send q to a running ffmpeg through RecStopFfmpeg.
            Console.CancelKeyPress += new ConsoleCancelEventHandler(RecFfmpeg_closeHandler);
            AppDomain.CurrentDomain.ProcessExit += new EventHandler(RecFfmpeg_CurrentDomain_ProcessExit);

            // Each output name gets its own log, which is deleted before ffmpeg starts.
            var logfile = Common.Constants.PathAppDataFolder + "\\logs\\recffmpeg_" + Path.GetFileNameWithoutExtension(filename) + ".log";
            if (!Directory.Exists(Path.GetDirectoryName(logfile))) { Directory.CreateDirectory(Path.GetDirectoryName(logfile)); };


            var ffmpegInfo = new ProcessStartInfo(ffmpegPath, ffmpegOption) { CreateNoWindow = true, UseShellExecute = false, RedirectStandardError = true };

            ffmpegProcess = new Process();
            ffmpegProcess.EnableRaisingEvents = true;
            ffmpegProcess.StartInfo = ffmpegInfo;
            ffmpegProcess.Exited += new EventHandler(RecFfmpeg_Exited);

            ffmpegProcess.StartInfo.RedirectStandardError = true;
            ffmpegProcess.StartInfo.RedirectStandardInput = true;

            File.Delete(logfile);

            ffmpegProcess.ErrorDataReceived += new DataReceivedEventHandler(
                 (object sender, DataReceivedEventArgs e) =>
                 {
                     // MessageEvent receives ffmpeg's time value as is, so time=00:02:10.50 yields
                     // 00:02:10.50. Lines without a parsable time raise nothing.
                     if (!string.IsNullOrEmpty(e.Data))
                     {
                         var s1 = e.Data;
                         Loging(s1, logfile);
                         var timeRegex = new Regex(@" time=(.*?) ", RegexOptions.IgnoreCase);
                         var timeMatch = timeRegex.Match(s1);
                         var tms = timeMatch.Groups[1].ToString().Trim();
                         if (tms != "")
                         {
                             TimeSpan tss;
                             if (TimeSpan.TryParse(tms, out tss)) MessageEvent.Invoke(tss);
                         }
                     }
                 }
             );
            // After WaitForExit the process has ended, so RecStopFfmpeg leaves _recStop unchanged
            // and Rec starts another session unless a stop was requested.
            ffmpegProcess.Start();
            ffmpegProcess.BeginErrorReadLine();
            ffmpegProcess.WaitForExit();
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
        /// Sends q and closes standard input so ffmpeg stops and closes its output; any exception
        /// is swallowed.
        /// </summary>
        private void RecStopFfmpeg()
        {
            try
            {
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
        /// Appends one line per call, opening and closing the file each time.
        /// </summary>
        private void Loging(string log, string filename)
        {

            var sw = new StreamWriter(@filename, true, Encoding.GetEncoding("UTF-8"));

            sw.WriteLine(log);

            sw.Close();
        }



    }
}
