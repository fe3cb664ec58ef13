/*
 * Records an internet radio stream with a bundled ffmpeg.exe, leaving the audio codec to ffmpeg's
 * default for the output file, and can start playback through FfplayController. Rec calls
 * RecFfmpeg repeatedly on the caller's thread; each call starts ffmpeg on a fixed address, logs
 * its stderr, raises parsed time= positions through MessageEvent and blocks until ffmpeg exits.
 * The loop stops when _recStop is set, through RecStop or through RecStopFfmpeg on console cancel
 * or process exit while ffmpeg runs. Two or more part files are joined into one and then deleted.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using CyviMex.Common;

namespace CyviMex.Radio
{
    class Wrep
    {
        /// <summary>
        /// Static addresses for the logo and home page.
        /// </summary>
        public static string imageUrl = @"http://wrep.jp/ctrl/wp-content/themes/wrep/images/logo_wrep.png";
        public static string homeUrl = @"https://wrep.jp/";
        /// <summary>
        /// MessageEvent carries ffmpeg's reported position and is raised from the stderr reading
        /// thread.
        /// </summary>
        public delegate void MessageMethodDelegate(TimeSpan ts);
        public event MessageMethodDelegate MessageEvent;
        /// <summary>
        /// Fixed stream address used by Play and by each recording attempt.
        /// </summary>
        private string streamUrl = @"http://c13.radioboss.fm:8200/stream";    //WREP

        /// <summary>
        /// isStoped tells callers Rec is done; _recStop ends its loop.
        /// </summary>
        public bool isStoped = false;
        private bool _recStop = false;

        // out filename
        private string outFileName;

        /// <summary>
        /// Latest attempt's ffmpeg process, replaced per attempt and read by RecStopFfmpeg.
        /// </summary>
        private Process ffmpegProcess;

        public Wrep()
        {
        }

        /// <summary>
        /// Plays the fixed address and hands the controller back.
        /// </summary>
        public FfplayController Play()
        {
            FfplayController ffp = new FfplayController();
            ffp.PlayRadio(this.streamUrl, "", "");
            return ffp;
        }

        /// <summary>
        /// Returns the same fixed address on every call.
        /// </summary>
        public string GetStreamUrl()
        {
            return streamUrl;
        }

        // 録音
        // id 媒体ID
        // title 番組タイトル
        // filename 出力ファイル名
        // pfm 出演者
        public void Rec(string id, string title, string filename, string pfm = "")
        {
            // Rec holds the caller's thread until stopped, so RecStop is called from elsewhere.
            this.isStoped = false;
            string outfile = filename;
            //ファイル名を格納
            this.outFileName = outfile;

            var outPartfiles = new List<string>();
            do
            {
                try
                {
                    // Numbering: after the first part exists, i is Count + 1, so parts run file,
                    // file_2, file_3; i stays at Count when the last stored part has vanished.
                    int i = outPartfiles.Count;
                    if (i > 0)
                    {
                        if (File.Exists(outPartfiles.Last()))
                        {
                            i = (outPartfiles.Count) + 1;
                        }
                        outfile = Path.GetDirectoryName(filename) + "\\" + Path.GetFileNameWithoutExtension(filename) + "_" + i.ToString() + Path.GetExtension(filename);
                    }
                    // One ffmpeg session; returns after it exits.
                    RecFfmpeg(id, title, outfile, pfm);
                }
                catch
                {
                    // Swallowed after printing, so the loop retries.
                    Console.WriteLine("通信障害によりデータ取得に失敗。再録音を試みます。");
                }
                // An attempt without output adds no part, and its name is reused.
                if (File.Exists(outfile))
                {
                    outPartfiles.Add(outfile);
                }
                // Only RecStop and RecStopFfmpeg set _recStop, the latter only while ffmpeg is still
                // running, so an exit on its own leads to another attempt after one second.
                if (this._recStop == false)
                {
                    // 1秒待つ
                    Thread.Sleep(1000);
                }
            }
            while (this._recStop == false);

            // ConcatAudio
            if (outPartfiles.Count > 1)
            {
                try
                {
                    // E.g. two parts from live.mp3 become live(@2).mp3, joined in recording order.
                    string concatfile = Path.GetDirectoryName(outPartfiles[0]) + "\\" + Path.GetFileNameWithoutExtension(outPartfiles[0]) + "(@" + outPartfiles.Count.ToString() + ")" + Path.GetExtension(outPartfiles[0]);
                    FfmpegController ffp = new FfmpegController();
                    ffp.ConcatAudio(concatfile, outPartfiles);

                    // 逐次録音部分削除
                    if (File.Exists(concatfile))
                    {
                        // Only when the joined file exists are the parts deleted and outFileName
                        // updated.
                        outFileName = concatfile;
                        foreach (string file in outPartfiles)
                        {
                            Delete.File(file);
                        }
                    }
                }
                catch
                {
                    // On failure the part files stay and outFileName is unchanged.
                    Console.WriteLine("分割されたファイルの結合に失敗しました");
                }
            }
            // Set once Rec has finished everything, including any join.
            this.isStoped = true;
        }

        public string GetOutFileName()
        {
            // The joined name after a join, otherwise Rec's filename; null before Rec.
            return outFileName;
        }

        public void RecStop()
        {
            // Set before stopping ffmpeg so the loop exits right after the current attempt.
            this._recStop = true;
            RecStopFfmpeg();
        }

        // 録音 ffmpeg
        // id 媒体ID
        // title 番組タイトル
        // filename 出力ファイル名
        // pfm 出演者
        private void RecFfmpeg(string id, string title, string filename, string pfm = "")
        {
            // ffmpeg.exeのパス
            string ffmpegPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\libs\\ffmpeg.exe";

            // ストリーム取得
            string streamUrl = GetStreamUrl();
            // An empty address skips ffmpeg for this attempt.
            if (string.IsNullOrEmpty(streamUrl))
            {
                Console.WriteLine("No StreamUrl");
                return;
            }

            // ffmpegのオプション
            string options = "";
            // No -acodec is given, so ffmpeg picks the default encoder for the output file's
            // extension; -vn drops video and -strict -2 allows experimental encoders.
            options += "-i " + streamUrl;
            options += " -strict -2";
            options += " -vn";
            options += " -movflags faststart";

            string progTitle = title;
            // 局名
            string station = "";
            // Keeps the last bracketed text as station, e.g. "[P] Hour [Q]" gives Q and title "[P]
            // Hour ".
            Regex regexstation = new Regex(@"\[(?<station>.*?)\]", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            Match mstation;
            for (mstation = regexstation.Match(progTitle); mstation.Success; mstation = mstation.NextMatch())
            {
                station = mstation.Groups["station"].Value;
            }

            if (!string.IsNullOrEmpty(station))
            {
                progTitle = progTitle.Replace("[" + station + "]", "");
            }
            //出演者(選択情報を元に上書きもあり)
            string progPerformer = "";
            // Empty pfm leaves the performer blank.
            if (!string.IsNullOrEmpty(pfm))
            {
                progPerformer = pfm;
            }

            // ストリーム情報による追記
            options += ID3.GetRadioFfmpegOptions(progTitle, station, progPerformer, DateTime.Now);

            // 上書き
            options += " -y";

            // 出力ファイル指定
            options += " \"" + filename + "\"";
            // Added again on every attempt; each copy calls RecStopFfmpeg on the current process.
            Console.CancelKeyPress += new ConsoleCancelEventHandler(RecFfmpeg_closeHandler);
            AppDomain.CurrentDomain.ProcessExit += new EventHandler(RecFfmpeg_CurrentDomain_ProcessExit);

            // Per-file log under the app data logs folder, created when missing.
            string logfile = Constants.PathAppDataFolder + "\\logs\\recffmpeg_" + Path.GetFileNameWithoutExtension(filename) + ".log";
            if (!Directory.Exists(Path.GetDirectoryName(logfile)))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(logfile));
            }
            ProcessStartInfo processStartInfo = new ProcessStartInfo(ffmpegPath, options);
            processStartInfo.CreateNoWindow = true;
            processStartInfo.UseShellExecute = false;
            processStartInfo.RedirectStandardError = true;
            ffmpegProcess = new Process();
            // EnableRaisingEvents lets Exited fire; stdin redirection lets q be sent.
            ffmpegProcess.EnableRaisingEvents = true;
            ffmpegProcess.StartInfo = processStartInfo;
            ffmpegProcess.Exited += new EventHandler(RecFfmpeg_Exited);
            ffmpegProcess.StartInfo.RedirectStandardError = true;
            ffmpegProcess.StartInfo.RedirectStandardInput = true;

            // Clears any log left by an earlier attempt with the same name.
            File.Delete(logfile);
            ffmpegProcess.ErrorDataReceived += delegate (object sender, DataReceivedEventArgs e)
            {
                if (!string.IsNullOrEmpty(e.Data))
                {
                    string output = e.Data;
                    Loging(output, logfile);

                    // 現在入力時刻取得
                    Regex regexTime = new Regex(@" time=(.*?) ", RegexOptions.IgnoreCase);
                    // E.g. " time=00:00:05.50 " gives 5.5 seconds; no match gives an empty string.
                    string timeTxt = regexTime.Match(output).Groups[1].ToString().Trim();
                    TimeSpan ts;
                    if(timeTxt != "" && TimeSpan.TryParse(timeTxt, out ts))
                    {
                        // Parsed as hh:mm:ss.ff; a value in another form is skipped.
                        // Raised with no null check, so a subscriber must be attached before Rec
                        // is called.
                        this.MessageEvent(ts);
                    }
                }
            };
            // Async stderr reading needs a started process; WaitForExit then blocks until ffmpeg
            // quits.
            ffmpegProcess.Start();
            ffmpegProcess.BeginErrorReadLine();
            ffmpegProcess.WaitForExit();
            RecStopFfmpeg();
        }
        /// <summary>
        /// Console cancel and process exit both stop ffmpeg the same way RecStop does.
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
        /// Writing q lets ffmpeg stop on its own terms and finish the file; only a running process
        /// is touched, and errors are swallowed.
        /// </summary>
        private void RecStopFfmpeg()
        {
            // 録音停止
            try
            {
                if (ffmpegProcess != null && !ffmpegProcess.HasExited)
                {
                    _recStop = true;

                    // 終了コマンド "q" をパイプで送信する。
                    StreamWriter swPipeWriter = ffmpegProcess.StandardInput;
                    swPipeWriter.WriteLine("q");
                    swPipeWriter.Close();   //パイプを閉じる
                }
            }
            catch (Exception e)
            {
                e.ToString();
            }
        }

        /// <summary>
        /// Append-mode open and close per line keeps the log current on disk.
        /// </summary>
        private void Loging(string log, string filename)
        {
            // 追記，UTF-8 で書き込む
            StreamWriter sw = new StreamWriter(filename, true, Encoding.GetEncoding("UTF-8"));
            sw.WriteLine(log);
            sw.Close();
        }
    }
}
