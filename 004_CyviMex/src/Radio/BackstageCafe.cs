/*
 * Records a fixed HLS stream into an audio file by running the bundled ffmpeg.exe. ffmpeg is
 * restarted until a stop is requested, and the pieces are joined afterwards. Rec loops over
 * RecFfmpeg, which blocks until its ffmpeg process exits. Each attempt gets its own part name, and
 * Rec keeps the names of the parts that were actually written. RecStop, called from another
 * thread, sets _recStop and asks the running ffmpeg to quit, which ends the loop. ffmpeg's stderr
 * is appended to a log file, and each reported time= value is raised through MessageEvent as
 * progress.
 */
using CyviMex.Common;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;

namespace CyviMex.Radio
{
    class BackstageCafe
    {
        private string streamUrl = "https://stream.backstagecafe.jp/live/_definst_/rVFqYTFQ053A/playlist.m3u8";

        public static string imageUrl = "https://backstagecafe.jp/images/shared/logo.jpg";
        public static string homeUrl = "https://backstagecafe.jp/";

        public bool isStoped = false;

        private bool _recStop = false;

        private string outFileName = null;


        public delegate void MessageMethodDelegate(TimeSpan ts);
        public event MessageMethodDelegate MessageEvent;

        private Process ffmpegProcess;



        public string GetStreamUrl()
        {
            return streamUrl;
        }

        /// <summary>
        /// Blocks the calling thread until recording ends. isStoped stays false meanwhile, and
        /// outFileName ends as either the requested file or the joined file.
        /// </summary>
        public void Rec(string id, string title, string filename, string pfm = "")
        {
            isStoped = false;


            string outFilename = filename;
            outFileName = outFilename;
            List<string> outFileNameList = new List<string>();

            do
            {
                try
                {
                    //一時間で切られるので以下の対応。
                    int partNum = outFileNameList.Count;

                    if (partNum > 0 )
                    {
                        if (File.Exists( outFileNameList.Last()))
                        {
                            partNum = outFileNameList.Count + 1;
                        }

                        // temp to save filename_partN.ext
                        outFilename = Path.GetDirectoryName(filename) + @"\" + Path.GetFileNameWithoutExtension(filename) + "_" + partNum + Path.GetExtension(filename);
                    }

                    RecFfmpeg(id, title, outFilename, pfm);
                }
                catch
                {
                    // A failed attempt is only reported to the console, and the loop tries again
                    // after the one-second pause.
                    Console.WriteLine("通信障害によりデータ取得に失敗。再録音を試みます。");
                }
                if (File.Exists(outFilename))
                {
                    outFileNameList.Add(outFilename);
                }


                if (!_recStop)
                {
                    Thread.Sleep(1000);
                }
            }
            while (!_recStop);


            #region 分割ファイルの結合

            // With a single part nothing is joined and outFileName keeps the requested name. Three
            // parts starting at C:\rec\show.m4a join into C:\rec\show(@3).m4a. The parts are
            // deleted only if that file exists; otherwise they stay and outFileName is unchanged.
            if (outFileNameList.Count > 1)
            {
                try
                {
                    string outFilenameConcat = Path.GetDirectoryName(outFileNameList[0]) + @"\" + Path.GetFileNameWithoutExtension(outFileNameList[0])
                        + "(@" + outFileNameList.Count + ")" + Path.GetExtension(outFileNameList[0]);

                    CyviMex.Common.FfmpegController ffmpeg = new CyviMex.Common.FfmpegController();
                    ffmpeg.ConcatAudio(outFilenameConcat, outFileNameList);
                    if (File.Exists(outFilenameConcat))
                    {
                        outFileName = outFilenameConcat;
                        foreach (var fn in outFileNameList)
                        {
                            Common.Delete.File(fn);
                        }
                    }
                }
                catch
                {
                    Console.WriteLine("分割されたファイルの結合に失敗しました");
                }
            }
            #endregion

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
        /// Builds the ffmpeg command line for one attempt, runs it and waits for it to exit. The
        /// title, station and performer go to Common.ID3 to form the tag options.
        /// </summary>
        private void RecFfmpeg(string id, string title, string filename, string pfm = "")
        {
            string cmd = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + @"\libs\ffmpeg.exe";
            var strUrl = GetStreamUrl();
            if (String.IsNullOrEmpty(strUrl))
            {
                Console.WriteLine("No StreamUrl");
                return;
            }

            //以下は調べきれていないので実験中。。。
            string strOption = "";
            strOption += "-i " + strUrl;
            strOption += " -strict -2";
            // -vn drops any video, and -acodec copy keeps the audio as received without
            // re-encoding.
            strOption += " -vn";                                           //映像なし
            strOption += " -acodec copy";
            strOption += " -movflags faststart";

            string strTitle = title;
            string strStation = "";
            // The last bracketed text in the title becomes the station and is removed from the
            // title. For example, "Morning [FM] Show" gives station FM and title "Morning  Show".
            Regex regstation = new Regex(@"\[(?<station>.*?)\]", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            for (Match retum = regstation.Match(strTitle); retum.Success; retum = retum.NextMatch())
            {
                strStation = retum.Groups["station"].Value;
            }
            if (!String.IsNullOrEmpty(strStation))
            {
                strTitle = strTitle.Replace(@"[" + strStation + @"]", "");
            }
            string strPfm = "";
            if (!String.IsNullOrEmpty(pfm))
            {
                strPfm = pfm;
            }
            strOption += Common.ID3.GetRadioFfmpegOptions(strTitle, strStation, strPfm, DateTime.Now);

            // -y lets ffmpeg overwrite an existing output. The name is quoted so a path with
            // spaces stays one argument.
            strOption += " -y";




            strOption += @" """ + filename + @"""";



            Console.CancelKeyPress += new ConsoleCancelEventHandler(RecFfmpeg_closeHandler);
            AppDomain.CurrentDomain.ProcessExit += new EventHandler(RecFfmpeg_CurrentDomain_ProcessExit);


            string logfile = Common.Constants.PathAppDataFolder + @"\logs\recffmpeg_" + Path.GetFileNameWithoutExtension(filename) + ".log";
            if (!Directory.Exists(Path.GetDirectoryName(logfile)))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(logfile));
            }


            ProcessStartInfo processStartInfo = new ProcessStartInfo(cmd, strOption);
            processStartInfo.CreateNoWindow = true;                         // コンソールを開かない
            processStartInfo.UseShellExecute = false;                       // シェル機能を使用しない
            processStartInfo.RedirectStandardError = true;                  //エラー出力をStandardErrorに書き込む


            ffmpegProcess = new Process();
            ffmpegProcess.EnableRaisingEvents = true;
            ffmpegProcess.StartInfo = processStartInfo;
            ffmpegProcess.Exited += new EventHandler(RecFfmpeg_Exited);
            ffmpegProcess.StartInfo.RedirectStandardError = true;
            // Standard input is redirected so RecStopFfmpeg can send q to end the recording.
            ffmpegProcess.StartInfo.RedirectStandardInput = true;
            // Each part has its own log named after its output file. The log is cleared here so it
            // holds only this attempt's stderr.
            File.Delete(logfile);

            ffmpegProcess.ErrorDataReceived += new DataReceivedEventHandler((object sender, DataReceivedEventArgs e) =>
            {
                if (!String.IsNullOrEmpty(e.Data))
                {
                    string strLog = e.Data;
                    Loging(strLog, logfile);
                    Regex reg = new Regex(@" time=(.*?) ", RegexOptions.IgnoreCase);

                    // Progress lines carry a field such as time=00:01:23.45, which TryParse reads
                    // as 1 minute 23.45 seconds. Lines without that field raise nothing.
                    string strTime = reg.Match(strLog).Groups[1].ToString().Trim();
                    TimeSpan ts;
                    if (strTime != "" && TimeSpan.TryParse(strTime, out ts))
                    {
                        MessageEvent(ts);
                    }
                }
            });

            // A stop requested while the command was being built skips starting the process, so
            // the loop ends without another attempt.
            if (_recStop)
            {
                return;
            }
            ffmpegProcess.Start();
            ffmpegProcess.BeginErrorReadLine();

            ffmpegProcess.WaitForExit();

            RecStopFfmpeg();
        }


        #region ffmpg
        /// <summary>
        /// Console cancel and process exit both ask the running ffmpeg to quit, so the file it is
        /// writing gets finished.
        /// </summary>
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
        /// Sending "q" on stdin lets ffmpeg finish the file properly. _recStop is set only while a
        /// process is running, so a natural exit does not end the loop.
        /// </summary>
        private void RecStopFfmpeg()
        {
            try
            {
                if (ffmpegProcess != null && !ffmpegProcess.HasExited)
                {

                    _recStop = true;
                    StreamWriter sw = ffmpegProcess.StandardInput;
                    sw.WriteLine("q");
                    sw.Close();
                }
            }
            catch (Exception ex)
            {
                // Errors while writing q are swallowed, such as the process ending between the
                // check and the write.
                string logmsg = ex.Source;
            }
        }

        private void Loging(string log, string filename)
        {
            StreamWriter sw = new StreamWriter(@filename, true, System.Text.Encoding.GetEncoding("UTF-8"));
            sw.WriteLine(log);
            sw.Close();
        }

        #endregion
    }


}
