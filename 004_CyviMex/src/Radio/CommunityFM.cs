/*
 * Builds one list of radio stations from a Jcba source and a downloaded JSON list of community
 * stations, resolves a station id to a stream URL, and records that stream to a file by running a
 * bundled ffmpeg.exe. Rec drives a recording. It calls RecFfmpeg in a loop and writes each restart
 * to a new numbered file until recStop is set, then joins the pieces and sets isStoped. RecFfmpeg
 * blocks on the ffmpeg process and turns each of its stderr lines into a MessageEvent call with a
 * TimeSpan. Station lookups rebuild the whole list on every call, so each recording attempt
 * downloads the JSON list again.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Web.Script.Serialization;
using CyviMex.Common;
using Newtonsoft.Json;
using System.Threading.Tasks;

using System.Text.RegularExpressions;

namespace CyviMex.Radio
{
    /// <summary>
    /// The recording state lives in instance fields (ffmpegProcess, outFileName, isStoped,
    /// recStop), and every Rec call on the same instance shares them. The station lookup methods
    /// keep no state between calls.
    /// </summary>
    class CommunityFM
    {

        /// <summary>
        /// Subscribers get one TimeSpan for each non-empty stderr line ffmpeg prints during
        /// RecFfmpeg. The call comes on the thread that reads the process output, not on the thread
        /// that started Rec.
        /// </summary>
        public delegate void MessageMethodDelegate(TimeSpan ts);
        public event MessageMethodDelegate MessageEvent;

        //ステーション一覧を取得（非同期）
        public async Task<List<CommunityFMStasionInfo>> GetStationInfosyncTask()
        {
            // Task.Run moves the blocking fetches in GetStationInfo onto the thread pool. Awaiting
            // it gives the same list the synchronous call builds.
            return await Task.Run(() =>
            {
                //同期処理を実行する
                return GetStationInfo();
            });
        }


        //ステーション一覧を取得
        public List<CommunityFMStasionInfo> GetStationInfo()
        {
            //戻り値用
            var stationList = new List<CommunityFMStasionInfo>();

            //Jcba
            var jcba = new Jcba();
            // jcba.getStationInfo supplies Id, Name, Area, Logo and Link for each Jcba station.
            var jcbastasionInfos = jcba.getStationInfo();
            foreach(var si in jcbastasionInfos)
            {
                // Each Jcba entry is tagged with service "jcba" and canPlay "1", and its StreamUrl
                // slot is filled with an empty string. GetStreamUrl later replaces that empty URL
                // through Jcba.GetStreamUrl. The arguments follow the order service, id, name,
                // area, stream URL, logo, link, canPlay.
                stationList.Add(new CommunityFMStasionInfo("jcba", si.Id, si.Name, si.Area, "", si.Logo,si.Link,"1"));
            }

            //cfm
            stationList.AddRange(getCommunityStations());
            // Jcba stations come before community stations. If an id appears in both, the lookups
            // below keep the last match and so pick the community entry.
            return stationList;
        }

        //ひとつのステーション情報を取得（新規運営局）
        public async Task<CommunityFMStasionInfo> GetStationInfo(string id)
        {

            // Stays null when no station has the id, and the caller then gets null back.
            CommunityFMStasionInfo stasionInfo = null;

            // Awaits the full rebuilt list, so every single-id lookup pays for fetching all
            // stations.
            var stasionInfos = await GetStationInfosyncTask();
            foreach (var s in stasionInfos)
            {
                // The loop does not stop at the first match. With duplicate ids, the one that
                // comes last in list order is returned.
                if (s.Id == id)
                {
                    stasionInfo = s;
                }
            }
            return stasionInfo;

        }


        //ストリームURLを取得（非同期）
        public async Task<string> GetStreamUrlsyncTask(string id)
        {
            // Same pattern as GetStationInfosyncTask: the synchronous lookup, including its web
            // fetches, runs on the thread pool.
            return await Task.Run(() =>
            {
                //同期処理を実行する
                return GetStreamUrl(id);
            });
        }

        //ストリームURLを取得
        public string GetStreamUrl(string id)
        {
            //戻り値用
            string streamUrl = "";
            // Stays null unless some station in the list has this id. The id must be present
            // before StreamUrl is read below.
            CommunityFMStasionInfo stasionInfo = null;

            // Rebuilds the station list synchronously, including the JSON download, on each call.
            // RecFfmpeg calls this once per recording attempt.
            var stasionInfos = GetStationInfo();
            foreach(var s in stasionInfos)
            {
                // As in the async lookup, a later duplicate id overwrites an earlier match.
                if (s.Id == id)
                {
                    stasionInfo = s;
                }
            }

            // For community stations this value is already the final URL. For Jcba stations it is
            // the empty string set in GetStationInfo.
            streamUrl = stasionInfo.StreamUrl;

            // The service compare ignores case, so "jcba" set by GetStationInfo matches here.
            if(String.Equals(stasionInfo.Service, "JCBA", StringComparison.OrdinalIgnoreCase)) { 
                var jcba = new Jcba();
                // Jcba entries carry no stored URL, so their stream URL is asked for from Jcba by
                // id on every call.
                streamUrl =jcba.GetStreamUrl(id);
            }
            // If the result is empty or null, RecFfmpeg prints No StreamUrl and does not start
            // ffmpeg.
            return streamUrl;
        }



        //録音実行
        private Process ffmpegProcess; // FFmpeg プロセスを保持するフィールド


        /// <summary>
        /// Rec first sets this to the requested filename. It is replaced by the joined file's name
        /// only when concatenation produced a file, and it is read through GetOutFileName.
        /// </summary>
        private String outFileName;
        /// <summary>
        /// Cleared when Rec starts and set only after Rec's loop and joining have finished. A
        /// caller polling it can then treat outFileName as final.
        /// </summary>
        public Boolean isStoped=false;

        /// <summary>
        /// Blocks until recording stops. Each pass runs one ffmpeg recording. When ffmpeg ends
        /// without a stop request, the loop waits a second and records again to a new numbered
        /// file. The loop ends only when recStop becomes true. Two or more segments are then joined
        /// into one file.
        /// </summary>
        public void Rec(String id, string title,string filename)
        {
            //録音停止フラグを戻す
            isStoped = false;
            //録音するファイル名
            string newFileName = filename;
            //録音後のファイル名
            outFileName = filename;

            //録音したファイル名格納用
            List<string> filenames = new List<string>();

            //録音中にストリームが終了した場合にファイル名を連番に変更して再録音する
            do
            {
               // Any exception from building the name or from RecFfmpeg is caught, so a failed
               // pass does not end the loop; only recStop does.
               try { 

                    //ストリーム終了の場合にファイル名処理
                    int _fnum = filenames.Count;
                    // The first pass uses filename unchanged. Later passes add a numeric suffix.
                    if (_fnum > 0)
                    {
                        //存在する場合はインクリメント
                        if (File.Exists(filenames.Last()))
                        {
                            // Example: after rec.m4a is recorded, filenames holds one existing
                            // name, so _fnum becomes 2 and the next file is rec_2.m4a. After that,
                            // Count is 2 and the next is rec_3.m4a. If the last file has
                            // disappeared, _fnum stays at Count, giving rec_1.m4a.
                            _fnum = filenames.Count() + 1;
                        }
                        // The name is always built from the original filename, joined with a
                        // backslash, so suffixes never stack into something like rec_2_3.
                        newFileName = Path.GetDirectoryName(filename) + @"\" + Path.GetFileNameWithoutExtension(filename) + @"_" + _fnum.ToString() + Path.GetExtension(filename);
                        
                    } 
                    // Blocks until this ffmpeg run exits, either because the stream ended or
                    // because RecStopFfmpeg sent q to it.
                    RecFfmpeg(id, title, newFileName);
                }
                catch
                {
                   // A failed pass still falls through to the existence check and the one-second
                   // wait before retrying.
                   Console.WriteLine("通信障害によりデータ取得に失敗。再録音を試みます。");
                }
                //ファイル作成確認
                if (File.Exists(newFileName))
                {
                    // Only files that exist on disk are listed. A pass that produced no file
                    // therefore reuses the same numbered name on the next try, and ffmpeg's -y
                    // lets that overwrite work.
                    filenames.Add(newFileName);
                }
                

                //録音停止フラグをチェック
                if (!recStop)
                {
                    // The pause spaces out retries. A stream that keeps failing would otherwise
                    // restart ffmpeg and refetch the station list with no delay.
                    System.Threading.Thread.Sleep(1000);
                }
            } while (recStop == false);


            //録音ファイルが２つ以上ある場合は、結合処理
            if (filenames.Count > 1)
            {
                try
                {
                    // Example: segments rec.m4a, rec_2.m4a and rec_3.m4a give rec(@3).m4a in the
                    // first segment's folder. The count in the name is the number of segments
                    // joined.
                    string concatFileName = Path.GetDirectoryName(filenames[0]) + @"\" + Path.GetFileNameWithoutExtension(filenames[0]) +"(@"+ filenames.Count + ")" + Path.GetExtension(filenames[0]);
                    var ffmpegCon = new CyviMex.Common.FfmpegController();
                    // FfmpegController.ConcatAudio is given the target name and the segment list
                    // in recording order.
                    ffmpegCon.ConcatAudio(concatFileName, filenames);
                    // Segments are deleted and outFileName switched only when the joined file
                    // exists. Otherwise the segments stay on disk and outFileName keeps the
                    // requested name.
                    if (File.Exists(concatFileName))
                    {
                        //作成したファイルが客枚されたら、
                        //戻り値に入れるファイル名を再録音結合後のもの
                        outFileName = concatFileName;
                        //分割されたファイルを全て削除する
                        foreach (var fn in filenames)
                        {
                            Delete.File(fn);
                        }
                    }


                } catch
                {
                    // If the exception comes from Delete.File, outFileName already names the
                    // joined file and some segments may remain. An earlier failure leaves every
                    // segment and the original name.
                    System.Console.WriteLine("分割されたファイルの結合に失敗しました");
                }


            }

            //録音停止フラグを立てる
            isStoped = true;

        }

        /// <summary>
        /// Ends the restart loop in Rec. RecStop sets it, and RecStopFfmpeg only while an ffmpeg
        /// process is still running.
        /// </summary>
        private Boolean recStop = false;

        /// <summary>
        /// Sets recStop before signalling ffmpeg, so when RecFfmpeg returns to Rec the loop sees
        /// the flag and ends instead of restarting. If no ffmpeg is running, the flag alone ends
        /// the loop after its current pass or one-second sleep.
        /// </summary>
        public void RecStop()
        {
            recStop = true;
            RecStopFfmpeg();
        }

        /// <summary>
        /// Meaningful once isStoped is true. Before that it may still hold the requested name
        /// rather than the joined one.
        /// </summary>
        public string GetOutFileName()
        {
            return outFileName;
        }

        /// <summary>
        /// Runs one blocking ffmpeg recording of station id into filename. It returns when ffmpeg
        /// exits, or at once if no stream URL is found, in which case no file is created.
        /// </summary>
        private void RecFfmpeg(String id, string title, String filename)
        {

            //ffmpeg.exeのパスを取得
            var ffmpeg = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location) + @"\libs\ffmpeg.exe";

            // The URL is resolved afresh on every attempt, so a restart picks up a stream URL that
            // changed in the station list.
            var streamUrl = GetStreamUrl(id);
            
            if (string.IsNullOrEmpty(streamUrl))
            {
                System.Console.WriteLine("No StreamUrl");
                // Returning here creates no file, so Rec keeps the same target name and tries
                // again after its one-second wait.
                return;
            }

            if (streamUrl.Contains("mms://"))
            {

                streamUrl = streamUrl.Replace("mms://", "mmsh://");
            }

            string ffmpegOptions = "";
            // Double quotes are removed from the URL and from the output name below because each
            // is wrapped in quotes on the command line. A quote inside would end the argument
            // early.
            ffmpegOptions += "-i \"" + streamUrl.Replace("\"", "") + "\"";
            // -vn drops any video stream, so only audio reaches the output.
            ffmpegOptions += " -vn";
            // -movflags faststart moves the MP4 index to the front of the file when recording
            // ends. It applies to MP4-family outputs.
            ffmpegOptions += " -movflags faststart";

            string ffmpeg_title = title;
            string ffmpeg_station = "";
            var r01 = new Regex(@"\[(?<station>.*?)\]", RegexOptions.IgnoreCase | RegexOptions.Singleline);

            // Every bracketed part is matched, and the loop keeps the last one. Example: title
            // "[A] Show [B]" gives station "B" and, after the replace, title "[A] Show ". With no
            // brackets, station stays empty and the title is unchanged.
            for (Match m = r01.Match(ffmpeg_title); m.Success; m = m.NextMatch())
            {
                ffmpeg_station = m.Groups["station"].Value;
            }
            if (!String.IsNullOrEmpty(ffmpeg_station))
            {
                // Replace removes every occurrence of the bracketed station text, not only its
                // last position.
                ffmpeg_title=ffmpeg_title.Replace("[" + ffmpeg_station + "]", "");
            }


            string ffmpeg_comm = "";
            // Common.ID3.GetRadioFfmpegOptions receives the cleaned title, the station, an empty
            // comment and the current time. Its returned options are appended before the output
            // file.
            ffmpegOptions += Common.ID3.GetRadioFfmpegOptions(ffmpeg_title, ffmpeg_station, ffmpeg_comm, DateTime.Now);

            // -y lets ffmpeg overwrite an existing output file. A retry that reuses the same
            // numbered name relies on this.
            ffmpegOptions += " -y";

            //ファイル名
            ffmpegOptions += " \"" + filename.Replace("\"", "") + "\"";

            Console.WriteLine(ffmpeg + " " + ffmpegOptions);

            //FFmpeg.exe操作中にCtrl+Cを押したとき
            Console.CancelKeyPress += RecFfmpeg_closeHandler;
            //現在アクティブなアプリケーションドメインが終了したとき
            AppDomain.CurrentDomain.ProcessExit += RecFfmpeg_CurrentDomain_ProcessExit;

            ///appdata/cyvimex/logs/ログファイル名
            string ffmpegOutFile = Common.Constants.PathAppDataFolder + @"\logs" + @"\recffmpeg_" + Path.GetFileNameWithoutExtension(filename) + ".log";
            //ログフォルダを作る
            if (!System.IO.Directory.Exists(System.IO.Path.GetDirectoryName(ffmpegOutFile)))
            {
                System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(ffmpegOutFile));
            }

            //ProcessStartInfomationのインスタンス生成
            var processInfomation = new ProcessStartInfo(ffmpeg, ffmpegOptions)
            {
                //dosプロンプト 非表示
                CreateNoWindow = true,
                //シェル機能の使用
                UseShellExecute = false,
                //標準出力をリダイレクト パイプ
                RedirectStandardError = true
            };

            // A new Process is created on each attempt, and the field is replaced. RecStopFfmpeg
            // and the Ctrl+C and process-exit handlers therefore act on the latest ffmpeg process.
            ffmpegProcess = new Process();
            // Needed for the Exited event to be raised; it is wired to RecFfmpeg_Exited.
            ffmpegProcess.EnableRaisingEvents = true;
            ffmpegProcess.StartInfo = processInfomation;
            ffmpegProcess.Exited += RecFfmpeg_Exited;

            // Standard error carries ffmpeg's progress lines, which are read below. Standard input
            // is redirected so RecStopFfmpeg can send q. UseShellExecute set to false above is
            // required for both redirects.
            ffmpegProcess.StartInfo.RedirectStandardError = true;
            ffmpegProcess.StartInfo.RedirectStandardInput = true;

            System.IO.File.Delete(ffmpegOutFile);
            // Runs once per stderr line on a background thread. e.Data is null when the stream
            // closes, and the check skips that case.
            ffmpegProcess.ErrorDataReceived += (sender, e) => {
                if (!String.IsNullOrEmpty(e.Data))
                {
                    var line = e.Data;
                    var time_rgex =
                       new Regex(@" time=(.*?) ", RegexOptions.IgnoreCase);
                    
                    // The lazy group takes the text between " time=" and the next space. Groups[1]
                    // is empty when the line has no match, which sends the line to the fixed-value
                    // branch.
                    string timeText = time_rgex.Match(line).Groups[1].ToString().Trim();
                    TimeSpan nts;
                    if (timeText != "" && TimeSpan.TryParse(timeText, out nts))
                    {
                        // For "time=00:01:05.32 " the reported value is 00:01:15.32, which is the
                        // parsed time plus 10 seconds. A value TimeSpan cannot parse takes the
                        // branch below.
                        nts = nts+new TimeSpan(0,0,10);

                        MessageEvent(nts);
                    } else
                    {
                        // Lines without a readable time, such as the startup output, report a
                        // fixed 30 seconds.
                        MessageEvent(TimeSpan.Parse("00:00:30"));
                    }
                }
            }; 

            // BeginErrorReadLine must come after Start. Reading stderr asynchronously keeps ffmpeg
            // from blocking on a full pipe while this thread waits.
            ffmpegProcess.Start();
            ffmpegProcess.BeginErrorReadLine();
            // Blocks the calling thread, which is the one running Rec, until ffmpeg exits.
            ffmpegProcess.WaitForExit();
            // ffmpeg has already exited here, so HasExited is true and recStop is not touched. A
            // stream that ended by itself therefore lets Rec restart.
            RecStopFfmpeg();
        }

        //Exit（ゴミが残るので流用しない）
        protected void RecFfmpeg_closeHandler(object sender, ConsoleCancelEventArgs args)
        {
            // args.Cancel is left false, so after q is sent the default Ctrl+C termination of the
            // console process still follows.
            RecStopFfmpeg();
        }
        protected void RecFfmpeg_CurrentDomain_ProcessExit(object sender, EventArgs e)
        {
            // Sends q to a still-running ffmpeg while the process is shutting down, so ffmpeg can
            // finish writing the output.
            RecStopFfmpeg();
        }


        //プロセス終了
        private void RecFfmpeg_Exited(object sender, EventArgs e)
        {

        }

        //プロセス終了2
        //FFmpeg.exeを終了
        private void RecStopFfmpeg()
        {
            try
            {
                // Acts only on a process that exists and is still running. After a natural exit,
                // this call changes nothing.
                if (ffmpegProcess != null && !ffmpegProcess.HasExited)
                {
                    // Setting recStop here also ends Rec's loop when the stop came from Ctrl+C or
                    // process exit, not only from RecStop.
                    recStop = true;
                    StreamWriter sw = ffmpegProcess.StandardInput;
                    // ffmpeg reads q on standard input as a request to stop and finish writing its
                    // output. Closing the writer then ends the input stream.
                    sw.WriteLine("q");
                    sw.Close();
                }
            }
            catch (Exception e)
            {
                // Exceptions here are swallowed, for example when the process exits between the
                // HasExited check and the write.
                var hoo = e.Source;
            }
        }


        //コミュニティFMの局一覧を取得
        public List<CommunityFMStasionInfo> getCommunityStations()
        {
            // Returns the downloaded JSON list. getCommunityStationsFromCode is not called
            // anywhere in this class.
            return getCommunityStationsFromJson();

        }


        //コミュニティFMの局一覧を取得(Jsonから取得バージョン)
        public List<CommunityFMStasionInfo> getCommunityStationsFromJson()
        {
            //戻り値用
            var stationList = new List<CommunityFMStasionInfo>();

            // Fixed location of the community station list that is downloaded on every call.
            string jsonUri = "https://stations.example/files/cyvimex/radio/communityfm.json";


            try
            {
                //web取得
                WebResponse wr = WebRequest.Create(jsonUri).GetResponse();
                // Reads the whole response body into one string before parsing it.
                StreamReader sr = new StreamReader(wr.GetResponseStream());
                string csvJson = sr.ReadToEnd();
                sr.Close();
                wr.Close();


                //デシリアライズしてリストに格納
                var stasions = JsonConvert.DeserializeObject<List<CommunityFMStasionInfo>>(csvJson);


                foreach (var s in stasions)
                {
                    // Each item is copied with its service forced to "communityfm". GetStreamUrl
                    // treats these entries as non-Jcba and uses their StreamUrl directly.
                    stationList.Add(new CommunityFMStasionInfo("communityfm", s.Id, s.Name, s.Area, s.StreamUrl, s.Logo, s.Link, s.canPlay));
                }
            }
            catch (Exception)
            {
                //Json取得に失敗したら
                //何もしない
            }

            // After any failure, such as a network error, bad JSON or a body that yields no list,
            // only items added before the failure are returned, usually none. GetStationInfo then
            // still lists the Jcba stations.
            return stationList;
        }

        //コミュニティFMの局一覧を取得(コード内から取得バージョン)
        public List<CommunityFMStasionInfo> getCommunityStationsFromCode()
        {
            //戻り値用
            var stationList = new List<CommunityFMStasionInfo>();

            // Every entry in this list is tagged with service "CommunityFM". GetStreamUrl compares
            // only against JCBA, so this casing and the JSON list's "communityfm" make no
            // difference to stream lookup.
            stationList.Add(new CommunityFMStasionInfo("CommunityFM", "CFM001", "FMくしろ", "北海道", "mmsh://simuledge.shibapon.net/FmKushiro?MSWMExt=.asf", "http://csra.fm/logo/fm946.png", "http://www.fm946.com/", "0"));
            stationList.Add(new CommunityFMStasionInfo("CommunityFM", "CFM002", "FMわっぴ～", "北海道", "mmsh://hdv5.nkansai.tv/wappy?MSWMExt=.asf", "http://csra.fm/logo/wappy761.png", "http://wappy761.jp/", "0"));
            stationList.Add(new CommunityFMStasionInfo("CommunityFM", "CFM003", "FMりべーる", "北海道", "mmsh://simuledge.shibapon.net/fm837?MSWMExt=.asf", "http://csra.fm/logo/fm837.png", "http://www.fm837.com/", "0"));
            stationList.Add(new CommunityFMStasionInfo("CommunityFM", "CFM004", "FMいるか", "北海道", "mms://hdv.nkansai.tv/iruka", "http://csra.fm/logo/fmiruka.png", "http://www.fmiruka.co.jp/", "0"));
            stationList.Add(new CommunityFMStasionInfo("CommunityFM", "CFM005", "ラジオカロスサッポロ", "北海道", "mms://hdv2.nkansai.tv/radiokaros", "http://csra.fm/logo/radiokaros.png", "http://www.radiokaros.com/", "0"));
            stationList.Add(new CommunityFMStasionInfo("CommunityFM", "CFM006", "FMアップル", "北海道", "mms://202.241.170.47:8080/", "http://csra.fm/logo/765fm.png", "http://765fm.com/", "0"));
            stationList.Add(new CommunityFMStasionInfo("CommunityFM", "CFM007", "e-niwaFM", "北海道", "mmsh://hdv4.nkansai.tv/eniwa?MSWMExt=.asf", "http://csra.fm/logo/eniwa.png", "http://www.e-niwa.tv/", "0"));
            stationList.Add(new CommunityFMStasionInfo("CommunityFM", "CFM008", "FMおたる", "北海道", "mmsh://hdv5.nkansai.tv/otaru?MSWMExt=.asf", "http://csra.fm/logo/fmotaru.png", "https://fmotaru.jp/", "0"));
            // Stream URLs come in several forms, including mms, mmsh, HLS playlists, plain HTTP
            // streams and one rtmp address. Apart from the mms rewrite, each is handed to ffmpeg
            // unchanged.
            stationList.Add(new CommunityFMStasionInfo("CommunityFM", "CFM009", "さっぽろ村ラジオ", "北海道", "https://live-free1.videog.jp/live/_definst_/o-6vWWxUH1Ga/playlist.m3u8", "http://csra.fm/logo/sapporomura-radio.png", "https://sapporomura-radio.jp/", "0"));
            stationList.Add(new CommunityFMStasionInfo("CommunityFM", "CFM010", "BeFM", "青森県", "mmsh://hdv3.nkansai.tv/befm", "http://csra.fm/logo/befm765.png", "https://www.befm.co.jp/", "0"));
            stationList.Add(new CommunityFMStasionInfo("CommunityFM", "CFM011", "みやこハーバーラジオ", "岩手県", "mms://hdv2.nkansai.tv/miyako", "http://csra.fm/logo/fmmiyako.png", "http://miyakofm.com/", "0"));
            stationList.Add(new CommunityFMStasionInfo("CommunityFM", "CFM012", "ラジオ石巻", "宮城県", "mms://hdv2.nkansai.tv/ishinomaki", "http://csra.fm/logo/fm764i.png", "http://www.fm764.jp/", "0"));
            stationList.Add(new CommunityFMStasionInfo("CommunityFM", "CFM014", "なとらじ", "宮城県", "mms://hdv2.nkansai.tv/natori", "http://csra.fm/logo/fm_natori801mhz.png", "http://www.natori801.jp/", "0"));
            stationList.Add(new CommunityFMStasionInfo("CommunityFM", "CFM015", "FMたいはく", "宮城県", "mmsh://hdv5.nkansai.tv/taihaku?MSWMExt=.asf", "http://csra.fm/logo/fmtaihaku.png", "http://www.fm-t.net/", "0"));
            stationList.Add(new CommunityFMStasionInfo("CommunityFM", "CFM016", "エフエム モットコム", "福島県", "mms://hdv2.nkansai.tv/fmmotcom", "http://csra.fm/logo/fm-mot.png", "http://www.fm-mot.com/", "0"));
            stationList.Add(new CommunityFMStasionInfo("CommunityFM", "CFM017", "FMいわき", "福島県", "mms://hdv2.nkansai.tv/seawave", "http://csra.fm/logo/fm-iwaki.png", "http://www.fm-iwaki.co.jp/", "0"));
            stationList.Add(new CommunityFMStasionInfo("CommunityFM", "CFM018", "エフエム会津", "福島県", "mmsh://hdv3.nkansai.tv/aizu?MSWMExt=.asf", "http://csra.fm/logo/fmaizu.png", "http://www.fmaizu.com/", "0"));
            stationList.Add(new CommunityFMStasionInfo("CommunityFM", "CFM019", "KOCOラジ", "福島県", "mms://hdv2.nkansai.tv/kocofm", "http://csra.fm/logo/kocofm.png", "https://www.fm791.co.jp/", "0"));
            stationList.Add(new CommunityFMStasionInfo("CommunityFM", "CFM020", "FMゆーとぴあ", "秋田県", "mmsh://hdv3.nkansai.tv/yutopia?MSWMExt=.asf", "http://csra.fm/logo/yutopia.png", "http://www.yutopia.or.jp/~fm763/", "0"));
            stationList.Add(new CommunityFMStasionInfo("CommunityFM", "CFM021", "横手かまくらエフエム", "秋田県", "mmsh://hdv3.nkansai.tv/yokote?MSWMExt=.asf", "http://csra.fm/logo/fmyokote.png", "http://www.fmyokote.com/", "0"));
            stationList.Add(new CommunityFMStasionInfo("CommunityFM", "CFM022", "鹿角きりたんぽFM", "秋田県", "mmsh://hdv3.nkansai.tv/kiritampo?MSWMExt=.asf", "http://csra.fm/logo/fm791.png", "http://fm791.net/", "0"));
            stationList.Add(new CommunityFMStasionInfo("CommunityFM", "CFM023", "FMぱるるん", "茨城県", "mmsh://hdv4.nkansai.tv/palulun?MSWMExt=.asf", "http://csra.fm/logo/fmpalulun.png", "http://www.fmpalulun.co.jp/", "0"));
            stationList.Add(new CommunityFMStasionInfo("CommunityFM", "CFM024", "ラヂオつくば", "茨城県", "mmsh://hdv4.nkansai.tv/tsukuba?MSWMExt=.asf", "http://csra.fm/logo/radio-tsukuba.png", "http://radio-tsukuba.net/", "0"));
            stationList.Add(new CommunityFMStasionInfo("CommunityFM", "CFM025", "たかはぎFM", "茨城県", "mmsh://hdv3.nkansai.tv/takahagi?MSWMExt=.asf", "http://csra.fm/logo/takahagi.png", "http://t768.net/", "0"));
            stationList.Add(new CommunityFMStasionInfo("CommunityFM", "CFM026", "FM-UU", "茨城県", "mmsh://hdv4.nkansai.tv/fmuu?MSWMExt=.asf", "http://csra.fm/logo/fmuu.png", "http://fmuu.jp/", "0"));
            stationList.Add(new CommunityFMStasionInfo("CommunityFM", "CFM028", "まえばしCITYエフエム", "群馬県", "mmsh://radio.maebashi.fm:8080/mwave?MSWMExt=.asf", "http://csra.fm/logo/maebashi.png", "http://www.maebashi.fm/", "0"));
            stationList.Add(new CommunityFMStasionInfo("CommunityFM", "CFM029", "REDS WAVE", "埼玉県", "mms://hdv.nkansai.tv/redswave", "http://csra.fm/logo/redswave.png", "http://redswave.com/", "0"));
            // Ids are matched with ordinary string equality. A caller must pass the exact text,
            // including the CFM prefix and zero padding.
            stationList.Add(new CommunityFMStasionInfo("CommunityFM", "CFM030", "FM Kawaguchi", "埼玉県", "mmsh://hdv4.nkansai.tv/kawaguchi?MSWMExt=.asf", "http://csra.fm/logo/kawaguchi.png", "http://www.fm856.co.jp/", "0"));
            // CFM031 [削除]  エフエム安曇野
            stationList.Add(new CommunityFMStasionInfo("CommunityFM", "CFM032", "エフエムたちかわ", "東京都", "mmsh://hdv3.nkansai.tv/tachikawa?MSWMExt=.asf", "http://csra.fm/logo/fm844.png", "http://www.fm844.co.jp/", "0"));
            stationList.Add(new CommunityFMStasionInfo("CommunityFM", "CFM033", "調布FM", "東京都", "mmsh://hdv3.nkansai.tv/chofu?MSWMExt=.asf", "http://csra.fm/logo/chofu-fm.png", "http://www.chofu-fm.com/", "0"));
            stationList.Add(new CommunityFMStasionInfo("CommunityFM", "CFM034", "かつしかFM", "東京都", "mmsh://hdv3.nkansai.tv/katsushika?MSWMExt=.asf", "http://csra.fm/logo/kfm789.png", "https://kfm789.co.jp/", "0"));
            stationList.Add(new CommunityFMStasionInfo("CommunityFM", "CFM035", "レインボータウンFM", "東京都", "mmsh://hdv3.nkansai.tv/rainbowtown?MSWMExt=.asf", "http://csra.fm/logo/792fm.png", "http://885fm.jp/", "0"));
            stationList.Add(new CommunityFMStasionInfo("CommunityFM", "CFM036", "中央エフエム", "東京都", "mms://hdv.nkansai.tv/radiocity", "http://csra.fm/logo/fm840.png", "http://fm840.jp/", "0"));
            stationList.Add(new CommunityFMStasionInfo("CommunityFM", "CFM037", "FM戸塚", "神奈川県", "mmsh://hdv3.nkansai.tv/totsuka?MSWMExt=.asf", "http://csra.fm/logo/fm-totsuka.png", "http://www.fm-totsuka.com/", "0"));
            // CFM038 [停波]  FMルピナス
            stationList.Add(new CommunityFMStasionInfo("CommunityFM", "CFM039", "FM kaon", "神奈川県", "mmsh://hdv.nkansai.tv/kaon", "http://csra.fm/logo/fmkaon.png", "http://www.fmkaon.com/", "0"));
            stationList.Add(new CommunityFMStasionInfo("CommunityFM", "CFM040", "あづみ野FM", "長野県", "mms://hdv.nkansai.tv/azumino", "http://csra.fm/logo/azuminofm.png", "http://www.azuminofm.co.jp/", "0"));
            stationList.Add(new CommunityFMStasionInfo("CommunityFM", "CFM041", "FMいずのくに", "静岡県", "mmsh://hdv4.nkansai.tv/izunokuni?MSWMExt=.asf", "http://csra.fm/logo/fmizunokuni.png", "http://www.fmizunokuni.jp/", "0"));
            stationList.Add(new CommunityFMStasionInfo("CommunityFM", "CFM042", "MID-FM", "愛知県", "mmsh://simuledge.shibapon.net/mid-fm761?MSWMExt=.asf", "http://csra.fm/logo/761.png", "http://midfm761.com/", "0"));
            stationList.Add(new CommunityFMStasionInfo("CommunityFM", "CFM043", "FMおかざき", "愛知県", "mmsh://simuledge.shibapon.net/FmOkazaki?MSWMExt=.asf", "http://csra.fm/logo/okazaki.png", "http://www.fmokazaki.jp/", "0"));
            stationList.Add(new CommunityFMStasionInfo("CommunityFM", "CFM044", "RADIO LOVEAT", "愛知県", "mmsh://hdv3.nkansai.tv/toyota?MSWMExt=.asf", "http://csra.fm/logo/loveat.png", "http://www.loveat.co.jp/", "0"));
            stationList.Add(new CommunityFMStasionInfo("CommunityFM", "CFM045", "Suzuka Voice FM", "三重県", "mmsh://hdv4.nkansai.tv/suzuka?MSWMExt=.asf", "http://csra.fm/logo/suzukavoice.png", "http://suzuka-voice.fm/", "0"));
            stationList.Add(new CommunityFMStasionInfo("CommunityFM", "CFM046", "ラジオ・ミュー", "富山県", "mmsh://hdv4.nkansai.tv/radiomyu?MSWMExt=.asf", "http://csra.fm/logo/fm761.png", "http://www.fm761.co.jp/", "0"));
            // canPlay is passed as the string "0" or "1", not as a bool. This entry is among those
            // set to "1".
            stationList.Add(new CommunityFMStasionInfo("CommunityFM", "CFM047", "ハーバーステーション", "福井県", "http://211.11.77.51:8000/", "http://csra.fm/logo/harbor779.png", "http://harbor779.com/", "1"));
            stationList.Add(new CommunityFMStasionInfo("CommunityFM", "CFM048", "FM丹波", "京都府", "mms://211.1.40.29/tanba", "http://csra.fm/logo/fukuchiyama.png", "http://fukuchiyama.fm-tanba.jp/", "0"));
            stationList.Add(new CommunityFMStasionInfo("CommunityFM", "CFM049", "京都三条ラジオカフェ", "京都府", "mms://hdv3.nkansai.tv/radiocafe", "http://csra.fm/logo/radiocafe.png", "http://radiocafe.jp/", "0"));
            stationList.Add(new CommunityFMStasionInfo("CommunityFM", "CFM050", "FMたんご", "京都府", "mmsh://hdv4.nkansai.tv/tango?MSWMExt=.asf", "http://csra.fm/logo/fmtango.png", "http://fm-tango.jp/", "0"));
            stationList.Add(new CommunityFMStasionInfo("CommunityFM", "CFM051", "RADIO MIX KYOTO", "京都府", "mmsh://hdv5.nkansai.tv/radiomixkyoto?MSWMExt=.asf", "http://csra.fm/logo/radiomixkyoto.png", "http://radiomix.kyoto/", "0"));
            stationList.Add(new CommunityFMStasionInfo("CommunityFM", "CFM052", "YES-fm", "大阪府", "mmsh://hdv3.nkansai.tv/yesfm?MSWMExt=.asf", "http://csra.fm/logo/yesfm.png", "https://www.yesfm.jp/", "0"));
            stationList.Add(new CommunityFMStasionInfo("CommunityFM", "CFM053", "エフエムわいわい", "兵庫県", "mms://hdv2.nkansai.tv/fmyy", "http://csra.fm/logo/tcc117.png", "https://tcc117.jp/fmyy/", "0"));
            stationList.Add(new CommunityFMStasionInfo("CommunityFM", "CFM054", "FMジャングル", "兵庫県", "mmsh://hdv3.nkansai.tv/jungle?MSWMExt=.asf", "http://csra.fm/logo/764.png", "http://www.764.fm/", "0"));
            stationList.Add(new CommunityFMStasionInfo("CommunityFM", "CFM055", "BAN-BANラジオ", "兵庫県", "mmsh://hdv3.nkansai.tv/banban?MSWMExt=.asf", "http://csra.fm/logo/banban.png", "http://www.banban.jp/radio/", "0"));
            stationList.Add(new CommunityFMStasionInfo("CommunityFM", "CFM056", "エフエムあまがさき", "兵庫県", "mms://hdv.nkansai.tv/aiai", "http://csra.fm/logo/fmaiai.png", "http://fmaiai.com/", "0"));
            stationList.Add(new CommunityFMStasionInfo("CommunityFM", "CFM057", "FM MOOV KOBE", "兵庫県", "mmsh://hdv4.nkansai.tv/fmmoov?MSWMExt=.asf", "http://csra.fm/logo/fmmoov.png", "http://www.fm-moov.com/", "0"));
            // CFM058 [削除]  エフエムいな宮っこ
            // CFM059 [削除]  コープFM
            stationList.Add(new CommunityFMStasionInfo("CommunityFM", "CFM060", "DARAZ FM", "鳥取県", "mmsh://121.1.145.25:8080/streaming.asf", "http://csra.fm/logo/darazfm.png", "http://www.darazfm.com/", "0"));
            stationList.Add(new CommunityFMStasionInfo("CommunityFM", "CFM061", "FMびざん", "徳島県", "mmsh://simuledge.shibapon.net/B-FM791?MSWMExt=.asf", "http://csra.fm/logo/bfm.png", "http://www.bfm.jp/", "0"));
            stationList.Add(new CommunityFMStasionInfo("CommunityFM", "CFM062", "FM SUN", "香川県", "mmsh://hdv4.nkansai.tv/fmsun?MSWMExt=.asf", "http://csra.fm/logo/fmsun.png", "http://www.kbn.ne.jp/fm/index.html", "0"));
            stationList.Add(new CommunityFMStasionInfo("CommunityFM", "CFM063", "FM KITAQ", "福岡県", "mms://st1.shimabara.jp/fmkitaq", "http://csra.fm/logo/fm-kitaq.png", "http://www.fm-kitaq.com/", "0"));
            stationList.Add(new CommunityFMStasionInfo("CommunityFM", "CFM064", "スターコーンFM", "福岡県", "mms://hdv.nkansai.tv/starcorn", "http://csra.fm/logo/starcornfm.png", "http://www.starcornfm.com/", "0"));
            stationList.Add(new CommunityFMStasionInfo("CommunityFM", "CFM065", "コミュニティラジオ天神", "福岡県", "mms://st1.shimabara.jp/comiten", "http://csra.fm/logo/comiten.png", "http://comiten.jp/", "0"));
            stationList.Add(new CommunityFMStasionInfo("CommunityFM", "CFM066", "AIR STATION HIBIKI", "福岡県", "mms://hdv3.nkansai.tv/hibiki", "http://csra.fm/logo/hibiki882.png", "https://www.hibiki882.jp/", "0"));
            stationList.Add(new CommunityFMStasionInfo("CommunityFM", "CFM067", "FMしまばら", "長崎県", "mms://st1.shimabara.jp/fmlive", "http://csra.fm/logo/shimabara.png", "http://www.shimabara.fm/", "0"));
            stationList.Add(new CommunityFMStasionInfo("CommunityFM", "CFM068", "あまみFM", "鹿児島県", "mms://hdv.nkansai.tv/amami", "http://csra.fm/logo/npo-d.png", "http://www.npo-d.org/", "0"));
            stationList.Add(new CommunityFMStasionInfo("CommunityFM", "CFM069", "FMうるま", "沖縄県", "mms://hdv.nkansai.tv/fm-uruma", "http://csra.fm/logo/fm-uruma.png", "https://fmuruma.com/", "0"));
            stationList.Add(new CommunityFMStasionInfo("CommunityFM", "CFM070", "FM21", "沖縄県", "mmsh://hdv4.nkansai.tv/fm21?MSWMExt=.asf", "http://csra.fm/logo/fm21.png", "http://www.fm21.net/", "0"));
            stationList.Add(new CommunityFMStasionInfo("CommunityFM", "CFM071", "FMレキオ", "沖縄県", "mmsh://hdv4.nkansai.tv/lequio?MSWMExt=.asf", "http://csra.fm/logo/fmlequio.png", "http://www.fmlequio.com/", "0"));
            stationList.Add(new CommunityFMStasionInfo("CommunityFM", "CFM072", "FMもとぶ", "沖縄県", "mms://hdv2.nkansai.tv/motob", "http://csra.fm/logo/motob.png", "http://www.motob.net/", "0"));
            stationList.Add(new CommunityFMStasionInfo("CommunityFM", "CFM073", "FMくめじま", "沖縄県", "mmsh://hdv3.nkansai.tv/kumejima?MSWMExt=.asf", "http://csra.fm/logo/fmkumejima.png", "http://fmkumejima.com/", "0"));
            stationList.Add(new CommunityFMStasionInfo("CommunityFM", "CFM074", "FMよなばる", "沖縄県", "mms://hdv.nkansai.tv/yonabaru", "http://csra.fm/logo/fmyonabaru.png", "http://www.fm-yonabaru.site/", "0"));
            stationList.Add(new CommunityFMStasionInfo("CommunityFM", "CFM075", "えふえむ・エヌ・ワン", "石川県", "https://hls-audio.fmn1.jp/live/stream.m3u8", "http://csra.fm/logo/fmn1.png", "https://www.fmn1.jp/", "0"));
            stationList.Add(new CommunityFMStasionInfo("CommunityFM", "CFM076", "FM GENKI", "兵庫県", "mmsh://hdv5.nkansai.tv/genki/?MSWMExt=.asf", "http://csra.fm/logo/fmgenki.png", "https://fmgenki.jp/", "0"));
            //2018/05/05　追加FMMIXは削除
            stationList.Add(new CommunityFMStasionInfo("CommunityFM", "CFM077", "エフエム世田谷", "東京都", "http://hls1.bitmedia.ne.jp/hlsdata/fm834/playlist.m3u8?1250000151104", "https://fmsetagaya.com/wp/wp-content/uploads/2019/01/rogo01.gif", "https://fmsetagaya.com/", "0"));
            stationList.Add(new CommunityFMStasionInfo("CommunityFM", "CFM078", "湘南ビーチFM", "神奈川県", "http://shonanbeachfm.out.airtime.pro:8000/shonanbeachfm_c", "http://csra.fm/logo/beachfm.png", "https://www.beachfm.co.jp/", "1"));
            stationList.Add(new CommunityFMStasionInfo("CommunityFM", "CFM079", "FM815", "香川県", "mmsh://hdv4.nkansai.tv/takamatsu", "http://csra.fm/logo/fm815.png", "https://www.fm815.com/", "0"));
            stationList.Add(new CommunityFMStasionInfo("CommunityFM", "CFM080", "かわさきFM", "神奈川県", "mmsh://hdv3.nkansai.tv/kawasaki", "http://csra.fm/logo/kawasakifm.png", "https://www.kawasakifm.co.jp/", "0"));
            stationList.Add(new CommunityFMStasionInfo("CommunityFM", "CFM081", "RADIOワンダーストレージFMドラマシティ", "北海道", "http://153.126.158.50/live1/radiotxt.m3u8", "http://csra.fm/logo/dramacity.png", "http://776.fm/", "0"));
            //2017/09/02 下記局追加
            // CFM086 [削除] ひだかちゃんFM
            stationList.Add(new CommunityFMStasionInfo("CommunityFM", "CFM082", "fm GIG Aチャンネル", "京都府", "http://219.117.222.167:8020/giglive", "https://cdn.amebaowndme.com/madrid-prd/madrid-web/images/sites/830713/020f1c055808fcf84243c993ffe73ecf_fb65bc70fc51ac3e43837fc5170d052f.jpg", "https://www.fm-gig.net/", "1"));
            stationList.Add(new CommunityFMStasionInfo("CommunityFM", "CFM083", "fm GIG Bチャンネル", "京都府", "http://219.117.222.166:8020/giglive2", "https://cdn.amebaowndme.com/madrid-prd/madrid-web/images/sites/830713/020f1c055808fcf84243c993ffe73ecf_fb65bc70fc51ac3e43837fc5170d052f.jpg", "https://www.fm-gig.net/", "1"));
            stationList.Add(new CommunityFMStasionInfo("CommunityFM", "CFM084", "エフエムしろいし", "北海道", "mms://hdv5.nkansai.tv/shiroishi", "http://csra.fm/logo/shiroishi.png", "https://www.830.fm/", "0"));
            stationList.Add(new CommunityFMStasionInfo("CommunityFM", "CFM085", "Rakuten.FM TOHOKU", "宮城県", "https://rakuteneagles-live.hls.wselive.stream.ne.jp/hls-live/1/rakuteneagles-live/livestream/playlist.m3u8", "https://www.rakuteneagles.jp/radio/images/logo_2018.png", "https://www.rakuteneagles.jp/radio/index.html", "0"));


            stationList.Add(new CommunityFMStasionInfo("CommunityFM", "CFM087", "ＦＭかほく", "石川県", "http://radio.kahoku.net:8000", "http://fm.kahoku.net/wp-content/uploads/2018/05/fmkahoku_logo.jpg", "https://fm.kahoku.net/", "1"));
            stationList.Add(new CommunityFMStasionInfo("CommunityFM", "CFM088", "ラヂオきしわだ", "大阪府", "http://61.89.201.27:8000/radikishi.mp3", "https://www.radiokishiwada.jp/data/html/template/default/img/common/logo.jpg", "https://www.radiokishiwada.jp/", "1"));
            stationList.Add(new CommunityFMStasionInfo("CommunityFM", "CFM089", "エフエムつやま", "岡山県", "http://36.3.114.78:1080/fmtsuyama_live.ogg", "https://www.fm-tsuyama.jp/wphome/wp-content/uploads/2017/09/cff190c4dff2410b2fa95854a4ffb6f0.gif", "https://www.fm-tsuyama.jp/", "1"));
            stationList.Add(new CommunityFMStasionInfo("CommunityFM", "CFM090", "FMニライ", "沖縄県", "mmsh://hdv3.nkansai.tv/nirai?MSWMExt=.asf", "http://csra.fm/logo/fm-nirai.png", "https://www.fmnirai.com/", "0"));
            stationList.Add(new CommunityFMStasionInfo("CommunityFM", "CFM091", "FMたるみず", "鹿児島県", "http://157.7.130.165:8000/fm777", "http://60.43.142.175/mwbhpwp/wp-content/uploads/header.jpg", "http://www.fm777.net/", "1"));
            // This rtmp address goes to ffmpeg as it is. It is not rewritten like the mms entries.
            stationList.Add(new CommunityFMStasionInfo("CommunityFM", "CFM092", "FMひらかた", "大阪府", "rtmp://host02.media-gather.jp/_media__mg00009kj5c_live/_definst_/1359071597_3874", "http://www.kiku-fm779.com/Resource/Title.png", "http://www.kiku-fm779.com/", "0"));
            stationList.Add(new CommunityFMStasionInfo("CommunityFM", "CFM093", "FM HOT 839", "神奈川県", "http://mtist.as.smartstream.ne.jp/30080/livestream/playlist.m3u8", "http://csra.fm/logo/fmsagami.png", "https://fm839.com/", "1"));

            stationList.Add(new CommunityFMStasionInfo("CommunityFM", "CFM094", "RadiCro", "兵庫県", "http://121.1.243.147:8050/broadwavehigh.mp3", "http://radicro.com/images/logo.png", "http://radicro.com/", "1"));

            // ステーション追加  2016.03.02
            stationList.Add(new CommunityFMStasionInfo("CommunityFM", "CFM095", "FMあばしり", "北海道", "http://mtist.as.smartstream.ne.jp/30058/livestream/playlist.m3u8", "http://csra.fm/logo/fmabashiri.png", "https://www.lia-abashiri.com/fm", "1"));
            // The entries in this final block all use an HLS playlist URL and canPlay "1".
            stationList.Add(new CommunityFMStasionInfo("CommunityFM", "CFM096", "FMねむろ", "北海道", "http://mtist.as.smartstream.ne.jp/30045/livestream/playlist.m3u8", "http://csra.fm/logo/763fm.png", "http://www.fmnemuro.com/", "1"));
            stationList.Add(new CommunityFMStasionInfo("CommunityFM", "CFM097", "FM JAGA", "北海道", "http://mtist.as.smartstream.ne.jp/30016/livestream/playlist.m3u8", "http://csra.fm/logo/jaga.png", "https://jaga.fm/", "1"));

            // ステーション追加  2016.03.03
            stationList.Add(new CommunityFMStasionInfo("CommunityFM", "CFM098", "FM WING", "北海道", "http://mtist.as.smartstream.ne.jp/30038/livestream/playlist.m3u8", "http://csra.fm/logo/fmwing.png", "http://www.fmwing.com/", "1"));
            stationList.Add(new CommunityFMStasionInfo("CommunityFM", "CFM099", "三角山放送局", "北海道", "http://mtist.as.smartstream.ne.jp/30005/livestream/playlist.m3u8", "http://csra.fm/logo/sankakuyama.png", "http://www.sankakuyama.co.jp/", "1"));
            stationList.Add(new CommunityFMStasionInfo("CommunityFM", "CFM100", "ラジオニセコ", "北海道", "http://mtist.as.smartstream.ne.jp/30060/livestream/playlist.m3u8", "http://csra.fm/logo/radioniseko.png", "http://radioniseko.jp/", "1"));
            stationList.Add(new CommunityFMStasionInfo("CommunityFM", "CFM101", "カシオペアFM", "岩手県", "http://mtist.as.smartstream.ne.jp/30050/livestream/playlist.m3u8", "http://csra.fm/logo/cassiopeia.png", "http://779.jp/", "1"));
            stationList.Add(new CommunityFMStasionInfo("CommunityFM", "CFM102", "ラヂオもりおか", "岩手県", "http://mtist.as.smartstream.ne.jp/30017/livestream/playlist.m3u8", "http://csra.fm/logo/radiomorioka.png", "http://radiomorioka.co.jp/", "1"));
            stationList.Add(new CommunityFMStasionInfo("CommunityFM", "CFM103", "ラヂオ気仙沼", "宮城県", "http://mtist.as.smartstream.ne.jp/30094/livestream/playlist.m3u8", "http://csra.fm/logo/fmkesennuma.png", "http://kfm775.co.jp/", "1"));
            stationList.Add(new CommunityFMStasionInfo("CommunityFM", "CFM104", "BAY WAVE", "宮城県", "http://mtist.as.smartstream.ne.jp/30056/livestream/playlist.m3u8", "http://csra.fm/logo/bay-wave.png", "http://www.bay-wave.co.jp/", "1"));
            stationList.Add(new CommunityFMStasionInfo("CommunityFM", "CFM105", "RADIO3", "宮城県", "http://mtist.as.smartstream.ne.jp/30007/livestream/playlist.m3u8", "http://csra.fm/logo/radio3.png", "https://www.radio3.jp/", "1"));
            stationList.Add(new CommunityFMStasionInfo("CommunityFM", "CFM106", "fmいずみ", "宮城県", "http://mtist.as.smartstream.ne.jp/30018/livestream/playlist.m3u8", "http://csra.fm/logo/fm797.png", "https://www.fm797.co.jp/", "1"));
            stationList.Add(new CommunityFMStasionInfo("CommunityFM", "CFM107", "エフエム椿台", "秋田県", "http://mtist.as.smartstream.ne.jp/30014/livestream/playlist.m3u8", "http://csra.fm/logo/fmtsubakidai.png", "http://www.fm796.com/", "1"));
            stationList.Add(new CommunityFMStasionInfo("CommunityFM", "CFM108", "FMひたち", "茨城県", "http://mtist.as.smartstream.ne.jp/30023/livestream/playlist.m3u8", "http://csra.fm/logo/hitachi.png", "https://www.hfm.or.jp/", "1"));
            stationList.Add(new CommunityFMStasionInfo("CommunityFM", "CFM109", "フラワーラジオ", "埼玉県", "http://mtist.as.smartstream.ne.jp/30002/livestream/playlist.m3u8", "http://csra.fm/logo/fm767f.png", "https://fm767.com/", "1"));
            stationList.Add(new CommunityFMStasionInfo("CommunityFM", "CFM110", "ハローハッピー・こしがやエフエム", "埼玉県", "http://mtist.as.smartstream.ne.jp/30096/livestream/playlist.m3u8", "http://csra.fm/logo/koshigaya.png", "https://koshigayafm.co.jp/", "1"));
            stationList.Add(new CommunityFMStasionInfo("CommunityFM", "CFM111", "コマラジ", "東京都", "http://mtist.as.smartstream.ne.jp/30051/livestream/playlist.m3u8", "http://csra.fm/logo/komaradi.png", "https://www.komae.fm/", "1"));
            stationList.Add(new CommunityFMStasionInfo("CommunityFM", "CFM112", "ラジオフチューズ", "東京都", "http://mtist.as.smartstream.ne.jp/30059/livestream/playlist.m3u8", "http://csra.fm/logo/radio-fuchues.png", "https://www.radio-fuchues.tokyo/", "1"));
            stationList.Add(new CommunityFMStasionInfo("CommunityFM", "CFM113", "Tokyo Star Radio", "東京都", "http://mtist.as.smartstream.ne.jp/30081/livestream/playlist.m3u8", "http://csra.fm/logo/775fm.png", "https://775fm.com/", "1"));
            stationList.Add(new CommunityFMStasionInfo("CommunityFM", "CFM114", "マリンFM", "神奈川県", "http://mtist.as.smartstream.ne.jp/30065/livestream/playlist.m3u8", "http://csra.fm/logo/marinefm.png", "http://www.marine-fm.com/", "1"));
            stationList.Add(new CommunityFMStasionInfo("CommunityFM", "CFM115", "Ciao！", "静岡県", "http://mtist.as.smartstream.ne.jp/30062/livestream/playlist.m3u8", "http://csra.fm/logo/ciao796.png", "http://www.ciao796.com/", "1"));
            stationList.Add(new CommunityFMStasionInfo("CommunityFM", "CFM116", "FMおとくに", "京都府", "http://mtist.as.smartstream.ne.jp/30063/livestream/playlist.m3u8", "http://csra.fm/logo/fmotokuni.png", "http://fm-otokuni.com/", "1"));
            stationList.Add(new CommunityFMStasionInfo("CommunityFM", "CFM117", "エフエムひらかた", "大阪府", "http://mtist.as.smartstream.ne.jp/30049/livestream/playlist.m3u8", "http://csra.fm/logo/kiku-fm779.png", "http://www.kiku-fm779.com/", "1"));
            stationList.Add(new CommunityFMStasionInfo("CommunityFM", "CFM118", "FMのべおか", "宮崎県", "http://mtist.as.smartstream.ne.jp/30088/livestream/playlist.m3u8", "http://csra.fm/logo/fmnobeoka.png", "https://www.fmnobeoka.jp/", "1"));
            stationList.Add(new CommunityFMStasionInfo("CommunityFM", "CFM119", "エフエムたつごう", "鹿児島県", "http://mtist.as.smartstream.ne.jp/30072/livestream/playlist.m3u8", "http://csra.fm/logo/fmtatsugo.png", "http://tatsugo.fm-s.org/", "1"));
            stationList.Add(new CommunityFMStasionInfo("CommunityFM", "CFM120", "ハートFMなんじょう", "沖縄県", "http://mtist.as.smartstream.ne.jp/30091/livestream/playlist.m3u8", "http://csra.fm/logo/heartfmnanjo.png", "https://www.hfmn.okinawa/", "1"));
            stationList.Add(new CommunityFMStasionInfo("CommunityFM", "CFM121", "FMぎのわん", "沖縄県", "http://mtist.as.smartstream.ne.jp/30093/livestream/playlist.m3u8", "http://csra.fm/logo/ginowan.png", "http://fmginowan.com/", "1"));
            stationList.Add(new CommunityFMStasionInfo("CommunityFM", "CFM122", "ぎのわんシティFM", "沖縄県", "http://mtist.as.smartstream.ne.jp/30098/livestream/playlist.m3u8", "http://csra.fm/logo/ginowancity.png", "http://gcfm818.com/", "1"));
            stationList.Add(new CommunityFMStasionInfo("CommunityFM", "CFM123", "fm那覇", "沖縄県", "http://mtist.as.smartstream.ne.jp/30068/livestream/playlist.m3u8", "http://csra.fm/logo/fmnaha.png", "http://www.fmnaha.jp/", "1"));
            stationList.Add(new CommunityFMStasionInfo("CommunityFM", "CFM124", "FMとよみ", "沖縄県", "http://mtist.as.smartstream.ne.jp/30083/livestream/playlist.m3u8", "http://csra.fm/logo/fm-toyomi.png", "http://www.fm-toyomi.com/", "1"));
            stationList.Add(new CommunityFMStasionInfo("CommunityFM", "CFM125", "FMいしがき", "沖縄県", "http://mtist.as.smartstream.ne.jp/30069/livestream/playlist.m3u8", "http://csra.fm/logo/fmishigaki.png", "https://www.fmishigaki.jp/", "1"));




            // Ids skipped in the numbering have no entry, so looking one up here finds nothing.
            return stationList;
        }



    }
}
