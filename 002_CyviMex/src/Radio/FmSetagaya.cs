/*
 * Records and plays one internet radio HLS stream through an external ffmpeg executable. Rec
 * loops, calling RecFfmpeg once per attempt. Each attempt builds a fresh stream URL with
 * GetStreamUrl and blocks until ffmpeg exits. The loop retries into numbered files until the
 * shared _recStop flag is set. RecStop and the console-cancel and process-exit handlers all go
 * through RecStopFfmpeg, which sends q to the running ffmpeg. Collected parts are then joined with
 * FfmpegController, and elapsed times parsed from ffmpeg's stderr are raised through MessageEvent.
 */
using CyviMex.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Diagnostics;
using System.Reflection;
using System.IO;

namespace CyviMex.Radio
{
    class FmSetagaya
    {
        /// <summary>
        /// Initial URL used by Play; GetStreamUrl overwrites it, so Play after a recording attempt
        /// uses the last URL built there.
        /// </summary>
        private string streamUrl = "http://hls1.bitmedia.ne.jp/hlsdata/fm834/playlist.m3u8?1250000151104";
        /// <summary>
        /// False while Rec runs and set true only as Rec returns, after any joining of parts.
        /// </summary>
        public bool isStoped = false;

        /// <summary>
        /// Read by the retry loop in Rec and set by RecStop and RecStopFfmpeg; nothing in the class
        /// resets it to false.
        /// </summary>
        private bool _recStop = false;
        /// <summary>
        /// The path given to Rec, replaced by the joined file when parts are combined; read through
        /// GetOutFileName.
        /// </summary>
        private string outFileName;
        /// <summary>
        /// The ffmpeg of the current attempt, kept in a field so RecStopFfmpeg can reach it while
        /// Rec is blocked in WaitForExit.
        /// </summary>
        private Process ffmpegProcess = null;

        public static string imageUrl = "https://fmsetagaya.com/wp/wp-content/uploads/2019/01/rogo01.gif";
        public static string homeUrl = "https://fmsetagaya.com/";


        public event MessageMethodDelegate MessageEvent;
        public delegate void MessageMethodDelegate(TimeSpan ts);

        public FmSetagaya()
        { }


        public FfplayController Play()
        {
            FfplayController fc = new FfplayController();
            fc.PlayRadio(streamUrl, "", "");
            return fc;
        }

        /// <summary>
        /// ラジオのストリーミングURLを返す
        /// </summary>
        public string GetStreamUrl()
        {
            System.Collections.Generic.List<string> urls = new System.Collections.Generic.List<string>();

            urls.Add("http://radio1.bitmedia.ne.jp/hlsdata/fm834/playlist.m3u8?");
            urls.Add("http://hls1.bitmedia.ne.jp/hlsdata/fm834/playlist.m3u8?");

            //Unix時間取得
            DateTimeOffset dt = new DateTimeOffset(1970, 1, 1, 0, 0, 0, TimeSpan.Zero);
            // Whole seconds since the Unix epoch, e.g. 1700000000, become the query string, so
            // each call yields a different URL.
            long unixtime = (DateTimeOffset.Now - dt).Ticks / TimeSpan.TicksPerSecond;

            System.Random r = new System.Random();
            // Next(2) returns 0 or 1, picking one of the two base URLs at random.
            int index = r.Next(2);

            this.streamUrl = urls[index] + unixtime.ToString();
            return streamUrl;
        }

        /// <summary>
        /// 録音する
        /// </summary>
        public void Rec(string id, string title, string filename, string pfm="")
        {
            // Blocks until a stop is requested: each pass runs ffmpeg once, a thrown exception is
            // written to the console and the pass retried, and any file that exists afterwards is
            // collected.
            this.isStoped = false;
            //録音予定ファイル　
            string newfile = filename;
            this.outFileName = filename;
            //すでに部分録音を含む時に利用するファイルリスト
            List<string> targetFiles = new List<string>();

            //永久に録音し続ける
            do
            {
                try
                {
                    //すでに重複録音があったら新規ファイル名を作成
                    int idx = targetFiles.Count;
                    // For filename C:\rec\show.m4a the first pass writes show.m4a; once it exists,
                    // Count is 1 and the last file exists, so idx becomes 2 and the pass writes
                    // show_2.m4a, then show_3.m4a.
                    if (idx > 0)
                    {
                        if (File.Exists(targetFiles.Last())) idx = targetFiles.Count + 1;
                        newfile = Path.GetDirectoryName(filename) + "\\" + Path.GetFileNameWithoutExtension(filename) + "_" + idx.ToString() + Path.GetExtension(filename);
                    }

                    //Ffmpeg
                    RecFfmpeg(id, title, newfile, pfm);
                }
                catch
                {
                    //Consoleへ出力
                    Console.WriteLine("通信障害によりデータ取得に失敗。再録音を試みます。");
                }

                // Only files ffmpeg actually created are collected, so a pass that wrote nothing
                // leaves the numbering unchanged and the next pass reuses the same name.
                if (File.Exists(newfile)) targetFiles.Add(newfile);

                //録音中断フラグが一回立ったら再開しない
                if (!this._recStop)
                {
                    //422 Unprocessable Entity が連続する問題が回避できない。暫定処置
                    System.Threading.Thread.Sleep(1000);
                }
                
            } while (!this._recStop);


            //録音が複数に分かれていたら結合する
            if (targetFiles.Count > 1)
            {
                try
                {
                    // The joined file sits beside the first part with (@N) for N parts, e.g.
                    // show(@3).m4a.
                    string _out = Path.GetDirectoryName(targetFiles[0]) + "\\" + Path.GetFileNameWithoutExtension(targetFiles[0]) + "(@" + targetFiles.Count.ToString() + ")" + Path.GetExtension(targetFiles[0]);
                    FfmpegController ffmpeg = new FfmpegController();
                    ffmpeg.ConcatAudio(_out, targetFiles);
                    // Parts are deleted only when the joined file exists; otherwise they remain
                    // and outFileName keeps the original path.
                    if (File.Exists(_out))
                    {
                        this.outFileName = _out;
                        foreach (string f in targetFiles)
                        {
                            Delete.File(f);
                        }
                    }
                }
                catch
                {
                    //Consoleへ出力
                    Console.WriteLine("分割されたファイルの結合に失敗しました");
                }
            }
            this.isStoped = true;
        }

        /// <summary>
        /// 録音ファイル名を返す
        /// </summary>
        public string GetOutFileName()
        {
            return this.outFileName;
        }

        /// <summary>
        /// ラジオの録音を中止する
        /// </summary>
        public void RecStop()
        {
            // Setting the flag first ends the loop in Rec even when no ffmpeg is running, such as
            // during the one-second pause.
            _recStop = true;
            RecStopFfmpeg();
        }



        /// <summary>
        /// ffmpegで録音する
        /// </summary>
        private void RecFfmpeg(string id,string title,string filename,string pfm="")
        {
            //ffmpegの録音後に吐き出すログ 
            string logfile;

            //ffmpegのパス
            string ffmpeg = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location) + @"\libs\ffmpeg.exe";

            // Every attempt asks for a new URL, so retries may switch between the two hosts.
            string liveUrl = GetStreamUrl();
            if (string.IsNullOrEmpty(liveUrl))
            {
                Console.WriteLine("No StreamUrl");
                return;
            }


            //録音コマンド
            string options = "";
            // Audio is copied without re-encoding and video dropped; the later -y lets ffmpeg
            // overwrite an existing output file.
            options += "-i " + liveUrl;
            options += " -strict -2";
            options += " -vn"; //no-video
            options += " -acodec copy";
            options += " -movflags faststart"; //mp4,m4aなどはyoutubeなどと違ってシークできないファイルにするための設定

            //放送局
            string _station = "";

            //番組名
            string _program = title;

            //放送局取得
            System.Text.RegularExpressions.Regex re = new System.Text.RegularExpressions.Regex(@"\[(?<station>.*?)\]",
                               System.Text.RegularExpressions.RegexOptions.Singleline | System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            System.Text.RegularExpressions.Match m;
            // The loop keeps the last bracketed match: for title "News[ABC]" the station is ABC
            // and the program becomes "News".
            for (m = re.Match(_program); m.Success; m = m.NextMatch())
            {
                _station = m.Groups["station"].Value;
            }
            if (!string.IsNullOrEmpty(_station)) _program = _program.Replace("[" + _station + "]", "");

            //出演者
            string _person = "";
            if (!string.IsNullOrEmpty(pfm)) _person = pfm;

            // Appends further ffmpeg arguments built by ID3 from program, station, performer and
            // the current time.
            options += ID3.GetRadioFfmpegOptions(_program, _station, _person, DateTime.Now);

            options += " -y";
            options += " \"" + filename + "\"";

            //ffmpeg終了のハンドラを通したとき
            Console.CancelKeyPress += new ConsoleCancelEventHandler(RecFfmpeg_closeHandler);
            //ffmpeg終了のハンドラを通したとき（バックグラウンドプロセス中止時など）
            AppDomain.CurrentDomain.ProcessExit += new EventHandler(RecFfmpeg_CurrentDomain_ProcessExit);


            //ログファイル
            logfile = Constants.PathAppDataFolder + "\\logs\\recffmpeg_" + Path.GetFileNameWithoutExtension(filename) + ".log";
            // One log per output name under the app data logs folder, e.g. recffmpeg_show_2.log;
            // the folder is created if missing.
            if (!Directory.Exists(Path.GetDirectoryName(logfile))) { Directory.CreateDirectory(Path.GetDirectoryName(logfile)); }



            //プロセス初期化
            ProcessStartInfo ffmpegProcessSI = new ProcessStartInfo(ffmpeg, options);
            ffmpegProcessSI.CreateNoWindow = true;
            ffmpegProcessSI.UseShellExecute = false;
            ffmpegProcessSI.RedirectStandardError = true; //stderrをリダイレクト

            //ffmpeg初期化
            ffmpegProcess = new Process();
            // Needed for the Exited event to be raised.
            ffmpegProcess.EnableRaisingEvents = true;
            ffmpegProcess.StartInfo = ffmpegProcessSI;
            ffmpegProcess.Exited += new EventHandler(RecFfmpeg_Exited);
            ffmpegProcess.StartInfo.RedirectStandardError = true;
            // RecStopFfmpeg writes q into this redirected stdin; without redirection StandardInput
            // throws.
            ffmpegProcess.StartInfo.RedirectStandardInput = true;
            //ログ削除
            File.Delete(logfile);


            //ffmpeg出力イベント
            ffmpegProcess.ErrorDataReceived += new DataReceivedEventHandler((sender3, e3) =>
            {
                if (!String.IsNullOrEmpty(e3.Data))
                {
                    string msg = e3.Data;
                    Loging(msg, logfile);

                    //送られてきたメッセージから経過時間を秒で求める
                    System.Text.RegularExpressions.Regex re2 = new System.Text.RegularExpressions.Regex(@" time=(.*?) ",
                                       System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                    System.Text.RegularExpressions.Match m2;
                    m2 = re2.Match(msg);
                    // For a line such as "size= 512kB time=00:01:05.12 bitrate=..." the group is
                    // 00:01:05.12, which TryParse reads as 1 minute 5.12 seconds.
                    string timestring = m2.Groups[1].ToString().Trim();
                    // Lines without " time=... " produce no event; a matched value that does not
                    // parse as a TimeSpan is skipped.
                    TimeSpan ts;
                    if (timestring != "" && TimeSpan.TryParse(timestring, out ts))
                    {
                        MessageEvent(ts); //イベント発行
                    }
                    else
                    {
                            //時間経過でない情報が送られる場合はイベントを発生させない
                            //（プロセス段階で必要な情報を送っているようだ）
                        }
                }
            });

            //ffmpeg録音開始
            ffmpegProcess.Start();
            // Starts asynchronous stderr reading that drives the handler above; the redirected
            // pipe must be drained or ffmpeg can stall once it fills.
            ffmpegProcess.BeginErrorReadLine();
            // Covers a stop requested while arguments were being prepared, before the process
            // existed.
            if (this._recStop) RecStopFfmpeg();



            // Returns when ffmpeg ends on q or because the stream ended or failed; the stop call
            // after it then does nothing if the process has exited.
            ffmpegProcess.WaitForExit();
            //ffmpeg自動終了した場合もレコーダで止める
            RecStopFfmpeg();
        }


        /// <summary>
        /// ffmpeg起動中にConsoleが閉じられた場合に発生するイベント
        /// </summary>
        protected void RecFfmpeg_closeHandler(object sender, ConsoleCancelEventArgs args)
        {
            //録音中断
            RecStopFfmpeg();
        }

        /// <summary>
        /// ffmpeg起動中にConsoleが閉じられた場合に発生するイベント
        /// </summary>
        protected void RecFfmpeg_CurrentDomain_ProcessExit(object sender, EventArgs e)
        {
            //録音中断
            RecStopFfmpeg();
        }


        private void RecFfmpeg_Exited(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// ffmpegよる録音を終了
        /// </summary>
        private void RecStopFfmpeg()
        {
            // A second call while ffmpeg is still exiting reaches the already closed writer and
            // throws; the catch discards that and any other failure.
            try
            {
                // Here _recStop is set only while ffmpeg is still running; RecStop sets it for a
                // stop request between attempts.
                if (ffmpegProcess != null && !ffmpegProcess.HasExited)
                {
                    //録音中断フラグ
                    _recStop = true;
                    //リクエスト発行
                    StreamWriter s = ffmpegProcess.StandardInput;
                    // ffmpeg treats q on its input as a request to finish, so it closes the output
                    // file rather than being cut off.
                    s.WriteLine("q");
                    s.Close();
                }
            }
            catch (Exception e)
            {
                if (e.Source != null)
                {
                }
            }
        }



        /// <summary>
        /// ファイルにログを記録する
        /// </summary>
        void Loging(string log, string filename)
        {
            //ログファイル生成用
            StreamWriter sw = new StreamWriter(filename, true, System.Text.Encoding.GetEncoding("UTF-8"));
            // The file is opened in append mode and closed after each line, so lines accumulate
            // across stderr events of one run.
            sw.WriteLine(log);
            sw.Close();
        }




    }
}
