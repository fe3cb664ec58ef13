/*
 * Drives the bundled ffmpeg executable as a child process to convert media, grab JPEG frames, join
 * audio files and read a file's header details. Conversions, snapshots and joins build an argument
 * string and go through Execute, which starts ffmpeg, reads its standard error line by line and
 * blocks until it exits; the Async variants only move that wait onto a thread-pool thread.
 * GetVideoInfo starts its own process instead and parses the header text ffmpeg prints. When
 * Convert asks for a dialog, the stderr lines feed a WPF progress window on the UI thread, and
 * closing that window kills the running ffmpeg and deletes its partial output. The fields outfile,
 * ffmpegProcess, convertMediaDuration, pd and isCanceled are shared by all calls on one instance
 * and describe the latest run.
 */
using CyviMex.UI.Pages.Others;
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Threading;
using static System.Environment;

namespace CyviMex.Common
{
    public class FfmpegController
    {
        /// <summary>
        /// Raises ExecuteCompleted. In this class only ffmpegProcess_Exited calls it, and that
        /// handler is attached only for runs with a dialog, so runs without a dialog, snapshots and
        /// joins never raise the event.
        /// </summary>
        protected virtual void OnExecuteCompleted(EventArgs e)
        {
            ExecuteCompleted?.Invoke(this, e);
        }
        /// <summary>
        /// Raised from the process's Exited event, which comes on a thread-pool thread rather than
        /// the UI thread, so WPF subscribers must dispatch before touching controls.
        /// </summary>
        public event EventHandler ExecuteCompleted;

        /// <summary>
        /// Defaults to ffmpeg.exe under libs beside the executing assembly; the constructor
        /// switches it to ffmpeg64.exe on a 64-bit OS. Execute checks that the file exists on every
        /// run.
        /// </summary>
        public string pathFfmpeg = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\libs\\ffmpeg.exe";
        /// <summary>
        /// Output path of the latest Convert or ConvertNoSync; setProgressDialog shows its base
        /// name, and ffmpegProcess_Exited deletes it when that run was canceled.
        /// </summary>
        private string outfile;
        /// <summary>
        /// Replaced by Execute on every run, so ProgressDialog_Closed acts on the most recently
        /// started ffmpeg.
        /// </summary>
        private Process ffmpegProcess = new Process();
        /// <summary>
        /// Set by any close of the dialog and read when ffmpeg exits to decide whether to delete
        /// the output.
        /// </summary>
        private bool isCanceled = false;
        /// <summary>
        /// The progress window (a ProgressDialog), held as object so that the class also loads
        /// where WPF does not exist (RadioRecorder.exe under Mono).
        /// </summary>
        private object pd;
        /// <summary>
        /// Null until setProgressDialog first succeeds; the stderr handler and
        /// ProgressDialog_StatusChanged check pd before using it.
        /// </summary>
        private ProgressDialog Dialog { get { return (ProgressDialog)pd; } }
        /// <summary>
        /// Total length of the input, taken from ffmpeg's first Duration line; zero means not yet
        /// known and makes the stderr handler keep looking for one.
        /// </summary>
        private TimeSpan convertMediaDuration = new TimeSpan();
        
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public FfmpegController()
        {
            // Any failure here is logged and the 32-bit path set by the field initializer stays in
            // use.
            try
            {
                if (Environment.Is64BitOperatingSystem) //64bitOS判定
                {
                    pathFfmpeg = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\libs\\ffmpeg64.exe";
                }
            }
            catch (Exception e)
            {
                ErrorLogs.Write(e, "CyviMex.Common.FfmpegController.FfmpegController");
                return;
            }
        }

        /// <summary>
        /// 変換処理
        /// </summary>
        /// <param name="originalfile"></param>
        /// <param name="_outfile"></param>
        /// <param name="addOptions"></param>
        /// <param name="isShowDialog"></param>
        public async void Convert(string originalfile, string _outfile, string addOptions, bool isShowDialog)
        {
            // Because Convert is async void, it returns to its caller at the first await;
            // completion is signalled only through ExecuteCompleted, and only when isShowDialog is
            // true. A missing input shows a modal error box and starts nothing.
            if (!File.Exists(originalfile))
            {
                MessageBox.Show("変換元のファイルが見つかりませんでした。", "変換エラー", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            try
            {
                // Slashes become underscores so a name containing "/" does not become extra
                // folders. Backslashes are kept, so full Windows paths still work; where "/" is
                // the path separator itself (Mono), the path is kept as it is.
                outfile = NoSlashInName(_outfile);
                // A close of an earlier run's dialog on this instance does not cancel this run.
                isCanceled = false;
                // Example: input C:\a.mp4, options "-vn -acodec mp3" and output C:\a.mp3 give ' -y
                // -i "C:\a.mp4" -vn -acodec mp3 "C:\a.mp3"'. Only the two paths are quoted, so
                // addOptions must already be valid ffmpeg syntax; an empty string adds nothing.
                string ffmpegOption = "";
                ffmpegOption += " -y"; //上書きモード
                ffmpegOption += " -i \"" + originalfile + "\""; //入力ファイル
                if (addOptions != "")
                {
                    ffmpegOption += " " + addOptions;
                }
                ffmpegOption += " \"" + outfile + "\""; //出力ファイル
                // The dialog has to be built on the UI thread, so it is created directly when
                // Convert already runs there and through a blocking Invoke otherwise.
                if (isShowDialog)
                {
                    // With no WPF application, Application.Current is null, the exception lands in
                    // the catch below, and ffmpeg is not started.
                    Dispatcher dispatcher = Application.Current.Dispatcher;
                    if (dispatcher.CheckAccess())
                    {
                        setProgressDialog();
                    }
                    else
                    {
                        dispatcher.Invoke((Action)(() =>
                        {
                            setProgressDialog();
                        }));
                    }
                }

                // Cleared before the run so the stderr handler reads this input's Duration line
                // instead of keeping the previous file's length.
                convertMediaDuration = new TimeSpan();
                // The wait happens off the UI thread; Execute logs its own errors, so this await
                // completes normally even when ffmpeg fails to start.
                await this.ExecuteAsync(ffmpegOption, isShowDialog);
                // Closing after a finished run also fires ProgressDialog_Closed, which finds the
                // process already exited and kills nothing.
                if (isShowDialog && Application.Current != null)
                {
                    Dispatcher dispatcher = Application.Current.Dispatcher;
                    if (dispatcher.CheckAccess())
                    {
                        Dialog.Close();
                    }
                    else
                    {
                        dispatcher.Invoke((Action)(() =>
                        {
                            Dialog.Close();
                        }));
                    }
                }
            }
            catch (Exception e)
            {
                // Errors, including one from closing the dialog, are only logged; the caller is
                // not told.
                ErrorLogs.Write(e, "CyviMex.Common.FfmpegController.Convert");
                return;
            }
        }

        /// <summary>
        /// 変換処理（非同期処理）
        /// </summary>
        /// <param name="originalfile"></param>
        /// <param name="_outfile"></param>
        /// <param name="addOptions"></param>
        public void ConvertNoSync(string originalfile, string _outfile, string addOptions)
        {
            // Runs on the calling thread and returns only after ffmpeg exits. Unlike Convert it
            // does not check that the input exists, shows no dialog and attaches no Exited
            // handler, so ExecuteCompleted is not raised and isCanceled is not cleared.
            outfile = NoSlashInName(_outfile);
            string ffmpegOption = "";
            ffmpegOption += " -y"; //上書きモード
            ffmpegOption += " -i \"" + originalfile + "\""; //入力ファイル
            if (addOptions != "")
            {
                ffmpegOption += " " + addOptions;
            }
            ffmpegOption += " \"" + outfile + "\""; //出力ファイル
            convertMediaDuration = new TimeSpan();
            this.Execute(ffmpegOption);
        }

        /// <summary>
        /// Example on Windows: "C:\out\a/b.mp3" becomes "C:\out\a_b.mp3".
        /// </summary>
        private static string NoSlashInName(string path)
        {
            return Path.DirectorySeparatorChar == '/' ? path : path.Replace("/", "_");
        }

        /// <summary>
        /// プログレスバーの表示
        /// </summary>
        private void setProgressDialog()
        {
            // Must run on the UI thread, which Convert arranges. Show is modeless, so Convert goes
            // on to start ffmpeg while the window stays open, and the Closed handler turns any
            // close, by the user or by Convert, into a stop of the current process.
            try
            {
                pd = new ProgressDialog
                {
                    Title = "変換中",
                    TitleTextBlock =
                    {
                        Text = "変換中"
                    },
                    ShowInTaskbar = false,
                    PrograssText =
                    {
                        Text = Path.GetFileNameWithoutExtension(outfile) + "を変換中"
                    }
                };
                Dialog.Closed += new EventHandler(this.ProgressDialog_Closed);
                Dialog.Show();
            }
            catch (Exception e)
            {
                // A failure is logged and Convert still runs ffmpeg; pd keeps whatever it held
                // before.
                ErrorLogs.Write(e, "CyviMex.Common.FfmpegController.setProgressDialog");
                return;
            }
        }

        /// <summary>
        /// サムネイル画像生成。１枚
        /// </summary>
        /// <param name="originalfile">入力ファイル</param>
        /// <param name="imagelfile">出力ファイル</param>
        /// <param name="width">横幅</param>
        /// <param name="height">高さ</param>
        /// <param name="ss">ファイルの再生時間</param>
        public async System.Threading.Tasks.Task MakeSnapShotAsync(string originalfile, string imagelfile, string width, string height, string ss)
        {
            // Moves the blocking MakeSnapShot onto a thread-pool thread; the task ends when ffmpeg
            // has written the image or given up.
            await System.Threading.Tasks.Task.Run(() =>
            {
                MakeSnapShot(originalfile, imagelfile, width, height, ss);
            });
        }

        /// <summary>
        /// サムネイル画像生成。１枚
        /// </summary>
        /// <param name="originalfile">入力ファイル</param>
        /// <param name="imagelfile">出力ファイル</param>
        /// <param name="width">横幅</param>
        /// <param name="height">高さ</param>
        /// <param name="ss">ファイルの再生時間</param>
        public void MakeSnapShot(string originalfile, string imagelfile, string width, string height, string ss)
        {
            // A missing input returns silently, without logging.
            if (!File.Exists(originalfile))
            {
                return;
            }
            try
            {
                string path = Path.GetDirectoryName(imagelfile);
                // The output folder is created unless that path already exists, either as a folder
                // or as a file.
                if (!Directory.Exists(path) && !File.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }
                // Example: ss "12" and size 160x90 give ' -y -ss 12 -i "in.mp4" -f image2 -vcodec
                // mjpeg -s 160x90 -vframes 1 "out.jpg"'. With -ss before -i ffmpeg seeks the input
                // before decoding, and -vframes 1 stops after one JPEG frame. ss, width and height
                // go in unquoted, so they must be plain values.
                string ffmpegOption = "";
                ffmpegOption += " -y";
                ffmpegOption += " -ss " + ss;
                ffmpegOption += " -i \"" + originalfile + "\"";
                ffmpegOption += " -f image2";
                ffmpegOption += " -vcodec mjpeg";
                ffmpegOption += " -s " + width + "x" + height;
                ffmpegOption += " -vframes 1";
                ffmpegOption += " \"" + imagelfile + "\"";
                Execute(ffmpegOption);
            }
            catch (Exception e)
            {
                ErrorLogs.Write(e, "CyviMex.Common.FfmpegController.MakeSnapShot");
                return;
            }
        }

        /// <summary>
        /// サムネイル画像生成。１枚
        /// </summary>
        /// <param name="originalfile">入力ファイル</param>
        /// <param name="width">横幅</param>
        /// <param name="height">高さ</param>
        /// <param name="ss">ファイルの再生時間</param>
        public async System.Threading.Tasks.Task MakeTopThumbnailAsync(string originalfile, string width, string height, string ss)
        {
            // Thread-pool wrapper around MakeTopThumbnail; the task ends when the snapshot run has
            // finished.
            await System.Threading.Tasks.Task.Run(() =>
            {
                MakeTopThumbnail(originalfile, width, height, ss);
            });
        }

        /// <summary>
        /// サムネイル画像生成。１枚
        /// </summary>
        /// <param name="originalfile">入力ファイル</param>
        /// <param name="width">横幅</param>
        /// <param name="height">高さ</param>
        /// <param name="ss">ファイルの再生時間</param>
        public void MakeTopThumbnail(string originalfile, string width, string height, string ss)
        {
            if (!File.Exists(originalfile))
            {
                return;
            }
            try
            {
                // The image goes to an images folder beside the input, named after it:
                // C:\v\clip.mp4 gives clip.jpg in C:\v\images.
                string path = Path.GetDirectoryName(originalfile) + @"\images\";
                string basename = Path.GetFileNameWithoutExtension(originalfile);
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }
                MakeSnapShot(originalfile, path + "\\" + basename + ".jpg", width , height, ss);
            }
            catch (Exception e)
            {
                ErrorLogs.Write(e, "CyviMex.Common.FfmpegController.MakeTopThumbnail");
                return;
            }
        }


        /// <summary>
        /// サムネイル画像生成
        /// </summary>
        /// <param name="originalfile">入力ファイル</param>
        /// <param name="width">横幅</param>
        /// <param name="height">高さ</param>
        /// <param name="amount">生成数</param>
        public async System.Threading.Tasks.Task MakeThumbnailAsync(string originalfile, string width, string height, int amount)
        {
            // Thread-pool wrapper around MakeThumbnail, which runs ffmpeg once per frame.
            await System.Threading.Tasks.Task.Run(() =>
            {
                MakeThumbnail(originalfile, width, height, amount);
            });
        }

        /// <summary>
        /// サムネイル画像生成
        /// </summary>
        /// <param name="originalfile">入力ファイル</param>
        /// <param name="width">横幅</param>
        /// <param name="height">高さ</param>
        /// <param name="amount">生成数</param>
        public void MakeThumbnail(string originalfile, string width, string height, int amount)
        {
            try
            {
                // Frames go to images\<base name> beside the input as 01.jpg, 02.jpg and so on;
                // MakeSnapShot creates that folder on the first frame.
                string path = Path.GetDirectoryName(originalfile) + @"\images\" + Path.GetFileNameWithoutExtension(originalfile) + @"\";
                string basename = Path.GetFileNameWithoutExtension(originalfile);

                MovieInfo minfo = GetVideoInfo(originalfile);
                TimeSpan dts = new TimeSpan();
                // An unreadable duration, as for a missing input, leaves dts at zero, so every
                // frame is asked for at 0 seconds.
                _ = TimeSpan.TryParse(minfo.duration, out dts);
                // Even spacing in whole seconds: a duration of 00:03:25 (205 s) with amount 4
                // gives 51, so frames at 51, 102, 153 and 204 s. The first frame is one step in
                // rather than at 0. An amount of 0 divides a double by zero and the loop does not
                // run.
                double ss = Math.Truncate(dts.TotalSeconds / amount);
                double ss_count = 0;
                for (int i = 1; i <= amount; i++)
                {
                    ss_count += ss;
                    // The "00" format pads to two digits, so names sort in frame order up to 99
                    // frames.
                    MakeSnapShot(originalfile, path + "\\" + i.ToString("00") + ".jpg", width, height, ss_count.ToString());
                }
            }
            catch (Exception e)
            {
                ErrorLogs.Write(e, "CyviMex.Common.FfmpegController.MakeThumbnail");
                return;
            }
        }

        /// <summary>
        /// デバッグ用。最初１回目だけ変換ソフトが起動しない。
        /// </summary>
        /// <param name="originalfile">入力ファイル</param>
        /// <param name="width">横幅</param>
        /// <param name="height">高さ</param>
        /// <param name="amount">生成数</param>
        public async void MakeThumbnail2(string originalfile, string width, string height, int amount)
        {
            // async void: callers cannot await it, and it returns to them at the ExecuteAsync
            // await.
            if (!File.Exists(originalfile))
            {
                return;
            }
            try
            {
                // TimeSpan.Parse throws on an empty or unreadable duration; the catch below logs
                // that and no images are made.
                TimeSpan dts = TimeSpan.Parse(GetVideoInfo(originalfile).duration);
                // Rate for ffmpeg's fps filter in frames per second: amount 11 over 100 s gives
                // 0.1, one frame every 10 s.
                string ss = ((amount - 1) / dts.TotalSeconds).ToString();
                string path = Path.GetDirectoryName(originalfile) + @"\images\" + Path.GetFileNameWithoutExtension(originalfile) + @"\";
                string basename = Path.GetFileNameWithoutExtension(originalfile);
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }
                string ffmpegOption = "";
                ffmpegOption += " -y";
                ffmpegOption += " -i \"" + originalfile + "\"";
                ffmpegOption += " -f image2";
                ffmpegOption += " -vcodec mjpeg";
                ffmpegOption += " -s " + width + "x" + height;
                ffmpegOption += " -vf fps=" + ss;
                // %02d is the image2 counter, so frames are written as clip_01.jpg, clip_02.jpg
                // and so on in images\clip beside the input.
                ffmpegOption += " \"" + path + basename + "_%02d.jpg\"";
                await ExecuteAsync(ffmpegOption, false);
            }
            catch (Exception e)
            {
                ErrorLogs.Write(e, "CyviMex.Common.FfmpegController.MakeThumbnail2");
                return;
            }
        }

        /// <summary>
        /// ファイル情報の取得
        /// </summary>
        /// <param name="file"></param>
        /// <param name="withFileSize"></param>
        /// <returns></returns>
        public MovieInfo GetVideoInfo(string file, bool withFileSize = false, string authtoken = "")
        {
            // error collects ffmpeg's standard error, where it prints the input's header. It stays
            // empty when the process cannot start, and then every text field comes back empty and
            // width and height 0.
            string error = "";
            MovieInfo minfo = new MovieInfo();
            Match match;

            try
            {
                ProcessStartInfo psi = new ProcessStartInfo
                {
                    RedirectStandardInput = false,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    UseShellExecute = false,
                    CreateNoWindow = true,
                    FileName = pathFfmpeg
                };

                string ffmpegOption = "";
                // Allows network and stream inputs as well as local files, and adds the auth token
                // header only when one is given. With only -i and no output, ffmpeg prints the
                // input's details and exits without writing anything.
                ffmpegOption += "-protocol_whitelist \"file,http,https,tls,rtp,tcp,udp,crypto,ALL\"";
                if (!string.IsNullOrEmpty(authtoken)) { ffmpegOption += " -headers \"X-Radiko-AuthToken:" + authtoken + "\""; };
                ffmpegOption += " -i \"" + file + "\"";

                psi.Arguments = ffmpegOption;

                Process proc = Process.Start(psi);
                // Standard error is read to the end before WaitForExit, so ffmpeg cannot stall on
                // a full pipe while this thread waits for it.
                error = proc.StandardError.ReadToEnd(); //標準エラー出力情報を取得する
                proc.WaitForExit();

                // file is set only after the process ran without an exception.
                minfo.file = file;
            }
            catch (Exception e)
            {
                ErrorLogs.Write(e, "CyviMex.Common.FfmpegController.GetVideoInfo");
            }

            // Example: "Duration: 00:03:25.40, start: 0.000000, bitrate: 128 kb/s" gives duration
            // "00:03:25" with the fraction dropped, start "0.000000" and bitrate "128 kb/s" up to
            // the end of that line. A regex that finds nothing yields an empty string, because
            // Groups[1] of a failed match has an empty Value.
            var durationRegex = new Regex(@"Duration: (([0-9]*):([0-9]*):([0-9]*))", RegexOptions.IgnoreCase);
            match = durationRegex.Match(error);
            if (match.Groups[1] != null)
            {
                minfo.duration = match.Groups[1].Value;
            }

            var startRegex = new Regex(@"start: (.*?),.*", RegexOptions.IgnoreCase);
            match = startRegex.Match(error);
            if (match.Groups[1] != null)
            {
                minfo.start = match.Groups[1].Value;
            }

            var bitrateRegex = new Regex(@"bitrate: (.*)", RegexOptions.IgnoreCase | RegexOptions.Multiline);
            match = bitrateRegex.Match(error);
            if (match.Groups[1] != null)
            {
                minfo.bitrate = match.Groups[1].Value;
            }

            // Audio and video take the rest of the first line containing "Audio: " or "Video: ",
            // that is, the description of the first stream of each kind.
            var audioRegex = new Regex(@"Audio: (.*)", RegexOptions.IgnoreCase | RegexOptions.Multiline);
            match = audioRegex.Match(error);
            if (match.Groups[1] != null)
            {
                minfo.audio = match.Groups[1].Value;
            }

            var videoRegex = new Regex(@"Video: (.*)", RegexOptions.IgnoreCase | RegexOptions.Multiline);
            match = videoRegex.Match(error);
            if (match.Groups[1] != null)
            {
                minfo.video = match.Groups[1].Value;
            }

            // Takes the first "x" in the video description with digits on both sides and no
            // leading zero, e.g. "1280x720" gives 1280 and 720, while a codec tag such as
            // "0x31637661" is passed over. With no match, int.Parse throws and the catch leaves 0.
            var widthRegex = new Regex(@"([1-9][0-9]*)x([0-9]+)", RegexOptions.IgnoreCase | RegexOptions.Multiline);
            match = widthRegex.Match(minfo.video);
            try
            {
                if (match.Groups[1] != null)
                {
                    minfo.width = int.Parse(match.Groups[1].Value);
                }
                if (match.Groups[2] != null)
                {
                    minfo.height = int.Parse(match.Groups[2].Value);
                }
            }
            catch { }
            try
            {
                // Size in mebibytes, rounded to two places away from zero at the midpoint:
                // 1,572,864 bytes gives "1.5MB". Any failure leaves size null.
                if (withFileSize)
                {
                    FileInfo fi = new FileInfo(file);
                    minfo.size = Math.Round(((double)fi.Length / 1024 / 1024), 2, MidpointRounding.AwayFromZero).ToString() + "MB";
                }
            }
            catch { }

            return minfo;
        }
        
        /// <summary>
        /// 音楽ファイルのグループを結合
        /// </summary>
        /// <param name="outFileName"></param>
        /// <param name="pathList"></param>
        public void ConcatAudio(string outFileName, System.Collections.Generic.List<string> pathList)
        {
            // An empty list does nothing: no silence clip and no list file are made.
            if (pathList.Count > 0)
            {
                try
                {
                    // The silence clip is kept in local application data and reused by later
                    // calls, so it is generated only once.
                    string SilenceTrackPath = Path.Combine(Environment.GetFolderPath(SpecialFolder.LocalApplicationData), @"CyviMex\silence3.flv");
                    if (!File.Exists(SilenceTrackPath))
                    {
                        if (!Directory.Exists(Path.GetDirectoryName(SilenceTrackPath)))
                        {
                            Directory.CreateDirectory(Path.GetDirectoryName(SilenceTrackPath));
                        }
                        // lavfi's aevalsrc with two zero expressions makes two silent channels,
                        // d=3 makes it three seconds long, and it is encoded as AAC.
                        string ffmpegOption_SilenceTrack = "-f lavfi -i \"aevalsrc=0|0:d=3\" -acodec aac -y \"" + SilenceTrackPath + "\"";
                        Execute(ffmpegOption_SilenceTrack);
                    }

                    string ffmpegOption = "";
                    // The list file is named after the first input and placed in %TEMP%\CyviMex.
                    string fileListPath = System.IO.Path.GetTempPath() + @"CyviMex\" + Path.GetFileNameWithoutExtension(pathList[0]) + ".txt"; ;

                    StringBuilder csv_txt = new StringBuilder();
                    // Builds the concat list with the silence clip between neighbours but not
                    // before the first or after the last: [a, b, c] gives a, silence, b, silence,
                    // c. If the silence clip could not be made, the files are joined with no gaps.
                    foreach (string path in pathList)
                    {
                        if (csv_txt.Length > 0)
                        {
                            if (File.Exists(SilenceTrackPath))
                            {
                                // Backslashes become forward slashes because the concat list
                                // format treats a backslash inside an entry as an escape
                                // character.
                                csv_txt.Append("file '" + SilenceTrackPath.Replace('\\', '/') + "'" + Environment.NewLine);
                            }
                        }
                        csv_txt.Append("file '" + path.Replace('\\', '/') + "'" + Environment.NewLine);
                    }

                    if (!Directory.Exists(Path.GetDirectoryName(fileListPath)))
                    {
                        Directory.CreateDirectory(Path.GetDirectoryName(fileListPath));
                    }
                    using (StreamWriter sw = new StreamWriter(fileListPath))
                    {
                        // An empty array makes TrimEnd strip trailing whitespace, so the list ends
                        // with the single newline that WriteLine adds.
                        sw.WriteLine(csv_txt.ToString().TrimEnd(new char[] { }));
                    }

                    ffmpegOption += " -y";
                    ffmpegOption += " -f concat";
                    // -safe 0 lets the list hold absolute paths, and -c copy copies the streams as
                    // they are instead of re-encoding them.
                    ffmpegOption += " -safe 0";
                    ffmpegOption += " -i \"" + fileListPath + "\"";
                    ffmpegOption += " -c copy";
                    ffmpegOption += " \"" + outFileName + "\"";
                    Execute(ffmpegOption);
                    // The list is removed only after ffmpeg has exited, since Execute blocks until
                    // then; an exception earlier in the block skips the removal.
                    Delete.File(fileListPath);
                }
                catch (Exception e)
                {
                    ErrorLogs.Write(e, "CyviMex.Common.FfmpegController.ConcatAudio");
                }
            }
        }

        /// <summary>
        /// FFmpegを非同期処理で実行
        /// </summary>
        /// <param name="option">変換オプション</param>
        /// <param name="isShowDialog">変換状況を表示する（デフォルト：表示しない）</param>
        public async System.Threading.Tasks.Task ExecuteAsync(string option, bool isShowDialog = false)
        {
            // The task ends when ffmpeg exits; Execute logs its own errors, so the task does not
            // fault for them.
            await System.Threading.Tasks.Task.Run(() =>
            {
                Execute(option, isShowDialog);
            });
        }

        /// <summary>
        /// FFmpegを実行する
        /// </summary>
        /// <param name="option"></param>
        public void Execute(string option, bool isShowDialog = false)
        {
            // A missing executable only writes a console message and returns at once, so callers
            // cannot tell it apart from a finished run.
            if (!File.Exists(pathFfmpeg))
            {
                System.Console.WriteLine("Ffmpegが見つかりませんでした。<Error:Convert>");
                return;
            }
            try
            {
                // A new Process each run; the field now points at it, and that is the process
                // ProgressDialog_Closed will kill.
                ffmpegProcess = new Process();
                ffmpegProcess.StartInfo.CreateNoWindow = true;
                ffmpegProcess.StartInfo.UseShellExecute = false;
                ffmpegProcess.StartInfo.FileName = pathFfmpeg;
                ffmpegProcess.StartInfo.Arguments = option;
                ffmpegProcess.EnableRaisingEvents = true;
                // Only standard error is redirected because ffmpeg writes its header and progress
                // lines there. It is read asynchronously through ErrorDataReceived, which keeps
                // the pipe drained while WaitForExit blocks this thread.
                ffmpegProcess.StartInfo.RedirectStandardError = true;
                if (isShowDialog)
                {
                    // Exited is hooked only for dialog runs, so only those can delete a canceled
                    // output and raise ExecuteCompleted.
                    ffmpegProcess.Exited += new EventHandler(ffmpegProcess_Exited);
                }
                // The stderr handler is attached on every run but does nothing while pd is null.
                ffmpegProcess.ErrorDataReceived += new DataReceivedEventHandler(ffmpegProcessOutputDataReceived);
                ffmpegProcess.Start();
                ffmpegProcess.BeginErrorReadLine();
                // Blocks the calling thread until ffmpeg ends, including when it is killed from
                // the dialog.
                ffmpegProcess.WaitForExit();
            }
            catch (Exception e)
            {
                ErrorLogs.Write(e, "CyviMex.Common.FfmpegController.Execute");
                return;
            }
        }

        /// <summary>
        /// ffmpeg出力受け取り用プロシージャ
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ffmpegProcessOutputDataReceived(object sender, DataReceivedEventArgs e)
        {
            TimeSpan timeTS;
            string progressInfo;
            // Called on a thread-pool thread once per stderr line; nothing is parsed until a
            // dialog exists, and empty lines are skipped.
            if (pd != null && !String.IsNullOrEmpty(e.Data)) //Write出力なしは弾く
            {
                try
                {
                    // Only the first Duration line is used: " Duration: 00:03:25.40, start: ..."
                    // yields 00:03:25.40. If that text does not parse, durationTS is zero and the
                    // next Duration line is tried.
                    if (convertMediaDuration == TimeSpan.Zero)
                    {
                        Regex duration_regex = new Regex(@"Duration:(?<duration>.*?),", RegexOptions.IgnoreCase | RegexOptions.Singleline);
                        if (duration_regex.IsMatch(e.Data))
                        {
                            TimeSpan.TryParse(duration_regex.Match(e.Data).Groups["duration"].Value.Trim(), out TimeSpan durationTS);
                            convertMediaDuration = durationTS;
                        }
                    }

                    string size = "";
                    string time = "";
                    string bitrate = "";
                    string speed = "";
                    // Matches ffmpeg's progress line, e.g. "frame=  100 fps=25 size=    1024kB
                    // time=00:00:04.00 bitrate=2097.2kbits/s speed=1.0x", taking size "1024kB",
                    // time "00:00:04.00", bitrate "2097.2kbits/s" and speed "1.0x" from the text
                    // between the labels.
                    Regex progress_regex = new Regex(@"size=(?<size>.*?)time=(?<time>.*?)bitrate=(?<bitrate>.*?)speed=(?<speed>.*?)$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
                    if (progress_regex.IsMatch(e.Data))
                    {
                        Match match = progress_regex.Match(e.Data);
                        size = match.Groups["size"].Value.Trim();
                        time = match.Groups["time"].Value.Trim();
                        bitrate = match.Groups["bitrate"].Value.Trim();
                        speed = match.Groups["speed"].Value.Trim();
                        timeTS = new TimeSpan();
                        // Lines whose time text does not parse as a TimeSpan are ignored, so the
                        // dialog keeps its last values.
                        if (TimeSpan.TryParse(time, out timeTS))
                        {
                            progressInfo = "Speed:" + speed + " | BitRate:" + bitrate + " | Size:" + size;

                            ShowProgress(timeTS, progressInfo);
                        }
                    }
                }
                catch (Exception err)
                {
                    ErrorLogs.Write(err, "CyviMex.Common.FfmpegController.ffmpegProcessOutputDataReceived");
                    return;
                }
            }
        }

        /// <summary>
        /// Updates the dialog on the UI thread. Kept apart from the stderr handler, which every run
        /// attaches, so that only a run with a dialog touches WPF.
        /// </summary>
        private void ShowProgress(TimeSpan timeTS, string progressInfo)
        {
            // With no WPF application nothing is shown. Invoke waits for the UI thread, so the
            // stderr reader is held until the dialog has been updated.
            if (Application.Current != null)
            {
                Dispatcher dispatcher = Application.Current.Dispatcher;
                if (dispatcher.CheckAccess())
                {
                    ProgressDialog_StatusChanged(convertMediaDuration, timeTS, progressInfo);
                }
                else
                {
                    dispatcher.Invoke((Action)(() =>
                    {
                        ProgressDialog_StatusChanged(convertMediaDuration, timeTS, progressInfo);
                    }));
                }
            }
        }

        /// <summary>
        /// Example: time 00:00:04 of a duration of 00:03:25.40 gives 4 / 205.4 × 100 = 1.94, shown
        /// as "1%". Maximum and Value are both in ticks, so the bar's fill matches the percentage.
        /// </summary>
        void ProgressDialog_StatusChanged(TimeSpan duration, TimeSpan time, string progressInfo)
        {
            if (pd != null)
            {
                try
                {
                    Dialog.ProgressBar.IsIndeterminate = false;
                    Dialog.ProgressBar.Maximum = (double)duration.Ticks;
                    Dialog.ProgressBar.Value = (double)time.Ticks;
                    Dialog.PercentageTextBlock.Text = Math.Floor(((double)time.Ticks / (double)convertMediaDuration.Ticks * 100)).ToString() + "%";
                    Dialog.ProgressInfosTextBlock.Text = progressInfo;
                }
                catch (Exception e)
                {
                    ErrorLogs.Write(e, "CyviMex.Common.FfmpegController.ProgressDialog_StatusChanged");
                    return;
                }
            }
        }

        void ProgressDialog_Closed(object sender, EventArgs e)
        {
            // Kills ffmpeg only if it is still running; the kill ends Execute's WaitForExit, and
            // the Exited handler then deletes the partial output because isCanceled is set.
            isCanceled = true;
            if (ffmpegProcess != null)
            {
                try
                {
                    if (!ffmpegProcess.HasExited)
                    {
                        ffmpegProcess.Kill();
                        ffmpegProcess.Dispose();
                    }
                }
                catch (Exception err)
                {
                    ErrorLogs.Write(err, "CyviMex.Common.FfmpegController. ProgressDialog_Closed");
                    return;
                }
            }
        }

        // Ffmpeg 終了時イベントメソッド
        void ffmpegProcess_Exited(object sender, EventArgs e)
        {
            try
            {
                // Deletes the output only for a canceled run; a failed delete is ignored, and
                // ExecuteCompleted is raised either way.
                if (isCanceled && !String.IsNullOrEmpty(outfile))
                {
                    File.Delete(outfile);
                }
            }
            catch
            {
            }
            OnExecuteCompleted(new EventArgs());
        }

        /// <summary>
        /// 動画情報格納用構造体  
        /// </summary>
        public struct MovieInfo
        {
            /// <summary>
            /// Value type filled by GetVideoInfo; the strings are the raw text ffmpeg printed, and
            /// they stay null only where GetVideoInfo never assigned them (file after a failed run,
            /// size without withFileSize).
            /// </summary>
            public string file;
            public string duration;
            public string start;
            public string bitrate;
            public string audio;
            public string video;
            public string size;
            /// <summary>
            /// Width and height stay 0 when no size was found in the video description.
            /// </summary>
            public int width;
            public int height;
        }
    }
}
