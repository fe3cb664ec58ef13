using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using CyviMex.Common;
using CyviMex.Share;
using CyviMex.DB.Sqlite;

namespace CyviMex.RecRadio
{
    class RadikoTimeFree
    {
        public delegate void MessageMethodDelegate(TimeSpan ts);

        public event MessageMethodDelegate MessageEvent;    //イベントを定義

        private string PathTimefreeFileName = "";
        private string title;

        /// <summary>
        /// 共通Tempフォルダ
        /// </summary>
        private string tempFolder = Path.GetTempPath() + @"CyviMex";

        private Process ffmpegProcess = new Process();
        private string playlistApiUrl = "https://radiko.jp/v2/api/ts/playlist.m3u8?l=15&station_id={0}&ft={1}&to={2}";
        private CookieContainer cc = new CookieContainer();
        private int cntFetTimefreePlaylist = 0;

        public void Rec(
            string stationId,
            string title,
            string pathDownload,
            string startDateTime,//timefree用
            string endDateTime,//timefree用
            DateTime onAirTime,
            string user,
            string pass,
            string pfm = ""
            )
        {
            this.title = title;
            this.RecFfmpeg(
                stationId,
                title,
                pathDownload,
                startDateTime,//timefree用
                endDateTime,//timefree用
                onAirTime,
                user,
                pass,
                pfm
                );
        }

        public void RecStop()
        {
            this.RecStopFfmpeg();

        }

        public async Task RecFfmpegAsync(string stationId, string title, string pathDownload, string startDateTime, string endDateTime, DateTime onAirTime, string user, string pass, string pfm = "")
        {
            await Task.Run(() =>
            {
                this.RecFfmpeg(stationId, title, pathDownload, startDateTime, endDateTime, onAirTime, user, pass, pfm);
            });
        }

        /// <summary>
        /// ラジコ タイムフリー録音
        /// </summary>
        public void RecFfmpeg(
            string stationId,
            string title,
            string pathDownload,
            string startDateTime,//timefree用
            string endDateTime,//timefree用
            DateTime onAirTime,
            string user,
            string pass,
            string pfm = ""
            )
        {
            try
            {
                //ローカル保存先
                this.PathTimefreeFileName = pathDownload;

                //保存ディレクトリを生成
                string pathDirectory = Path.GetDirectoryName(pathDownload);

                //ディレクトリが存在しなかったら、作る。
                if (!Directory.Exists(pathDirectory))
                    Directory.CreateDirectory(pathDirectory);

                //ダウンロードURLを取得
                Dictionary<string, string> getTimefreePlaylistValues = this.getTimefreePlaylist(
                    string.Format(this.playlistApiUrl, stationId, startDateTime, endDateTime),
                    user,
                    pass
                   );

                if (getTimefreePlaylistValues.ContainsKey("authToken"))
                {

                    string radikoUrl = getTimefreePlaylistValues["playlistApiUrl"];

                    string argOptions = "";

                    argOptions += @" -headers ""Origin: http://radiko.jp" + "\r\n";
                    argOptions += @"Accept-Language: ja,en-US;q=0.8,en;q=0.6" + "\r\n";
                    argOptions += @"Referer: http://radiko.jp/" + "\r\n";
                    argOptions += @"Connection: keep-alive" + "\r\n";
                    argOptions += @"X-Radiko-AuthToken: " + getTimefreePlaylistValues["authToken"] + "\r\n\"";
                    argOptions += @" -i " + radikoUrl + ""; //入力
                    argOptions += @" -vn";    //無映像

                    argOptions += @" -acodec copy";    //音声コピー
                    argOptions += @" -bsf aac_adtstoasc";
                    argOptions += @" -movflags faststart";

                    //radikoのタグ情報
                    string rssTitle = System.IO.Path.GetFileNameWithoutExtension(title);

                    string station = "";
                    Regex regDate = new Regex(@"\[(?<station>.*?)\]", RegexOptions.IgnoreCase | RegexOptions.Singleline);
                    for (Match match = regDate.Match(rssTitle); match.Success; match = match.NextMatch())
                    {
                        if (!string.IsNullOrEmpty(match.Groups["station"].Value))
                            station = match.Groups["station"].Value;
                    }
                    if (!string.IsNullOrEmpty(station))
                        rssTitle = rssTitle.Replace("[" + station + "]", "");

                    string personality = "";
                    if (!string.IsNullOrEmpty(pfm))
                        personality = pfm;

                    argOptions += ID3.GetRadioFfmpegOptions(FileName.GetRadioCopyFileName(rssTitle, onAirTime), station, personality, onAirTime);

                    //上書き許可
                    argOptions += " -y";

                    argOptions += " \"" + pathDownload + "\"";

                    this.timeFreeRecProcessStart(
                          argOptions,
                          pathDownload// 保存ファイル名
                    );
                }

            }
            catch (Exception ex)
            {
                if (ex.Source != null)
                {
                    Console.WriteLine("Exception source: {0}", ex.Source + " > Play : " + ex.Message + "\n" + ex.ToString());
                }
            }
        }

        private void timeFreeRecProcessStart(string option, string filename)
        {
            CyviMex.Common.FFmpeg mediaLib = new CyviMex.Common.FFmpeg();

            if (!File.Exists(mediaLib.pathFfmpeg))
            {
                return;
            }

            try
            {
                Console.CancelKeyPress +=
                new ConsoleCancelEventHandler(
                    RecFfmpeg_closeHandler);
                AppDomain.CurrentDomain.ProcessExit +=
                new EventHandler(
                    RecFfmpeg_CurrentDomain_ProcessExit);

                var logfile = Constants.PathAppDataFolder + @"\logs\recffmpeg_" + System.IO.Path.GetFileNameWithoutExtension(filename) + @".log";

                if (!Directory.Exists(Path.GetDirectoryName(logfile)))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(logfile));
                }

                ProcessStartInfo psInfo = new ProcessStartInfo(mediaLib.pathFfmpeg, option)
                {
                    CreateNoWindow = true,
                    UseShellExecute = false,
                    RedirectStandardError = true
                };
                ffmpegProcess = new Process();

                ffmpegProcess.EnableRaisingEvents = true;

                ffmpegProcess.StartInfo = psInfo;
                ffmpegProcess.Exited += new EventHandler(RecFfmpeg_Exited);
                ffmpegProcess.StartInfo.RedirectStandardError = true;
                ffmpegProcess.StartInfo.RedirectStandardInput = true;

                //古いログファイル削除
                System.IO.File.Delete(logfile);

                ffmpegProcess.ErrorDataReceived += new System.Diagnostics.DataReceivedEventHandler(
                (object sender, System.Diagnostics.DataReceivedEventArgs e) =>
                {
                    //DataReceivedは出力先がリダイレクトされている場合でも改行コードが飛んでくる、
                    //非同期よみこみなので注意。
                    //そのため、「."+Environment.NewLine」などが来るかもしれないので
                    //その場合は無視。
                    if (!String.IsNullOrEmpty(e.Data))
                    {
                        string recLog = e.Data;

                        //コンソールログのファイル保存
                        Loging(recLog, logfile);

                        //time=00:15:23.81
                        Regex regTime = new Regex(@" time=(.*?) ", RegexOptions.IgnoreCase);

                        Match matchTime = regTime.Match(recLog);

                        string time = matchTime.Groups[1].ToString().Trim();

                        TimeSpan ts;
                        if (time != "" && TimeSpan.TryParse(time, out ts))
                        {
                            MessageEvent(ts + new TimeSpan(0, 0, 10)); //イベントを起こす
                        }
                    }
                });

                ffmpegProcess.Start();
                ffmpegProcess.BeginErrorReadLine();
                ffmpegProcess.WaitForExit();

                this.RecStopFfmpeg();
            }
            catch (Exception ex)
            {
                if (ex.Source != null)
                {
                }
            }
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

        private void RecStopFfmpeg()
        {
            try
            {
                //ffmpeg に q を送って終了させます。
                if (ffmpegProcess != null)
                {
                    if (!ffmpegProcess.HasExited)
                    {
                        StreamWriter sw = ffmpegProcess.StandardInput;
                        sw.WriteLine("q");
                        sw.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                if (ex.Source != null)
                {
                }
            }
        }

        /// <summary>
        /// タイムフリーの認証
        /// </summary>
        public Dictionary<string, string> getTimefreePlaylist(string url, string user, string pass)
        {
            Dictionary<string, string> values = new Dictionary<string, string>();

            Radiko rejp = new Radiko();

            try
            {
                //radiko有料会員ログイン
                if (!string.IsNullOrEmpty(user) && !string.IsNullOrEmpty(pass))
                {
                    if (!rejp.Login(user, pass))
                    {
                        Console.WriteLine("radiko.jpプレミアムアカウントのログインに失敗しました。\nラジオ設定にてプレミアムアカウント情報の入力内容に誤りがないかご確認ください。");
                        MessageBox.Show(
                              "radiko.jpプレミアムアカウントのログインに失敗しました。" + "\n" + "ラジオ設定にてプレミアムアカウント情報の入力内容に誤りがないかご確認ください。",
                              "らじれこ 録音エラー",
                              MessageBoxButtons.OK,
                              MessageBoxIcon.Error
                              );
                        return values;
                    }
                }

                var radikoPlayerPath = tempFolder + @"\radikoplayer.swf";
                var authkeyPath = tempFolder + @"\authkey.jpg";

                if (rejp.getRadikoPlayer(radikoPlayerPath))
                {
                    if (rejp.getAuthkey(authkeyPath, @"-b 12 " + radikoPlayerPath + @" -o " + authkeyPath))
                    {
                        // HTTPリクエストのヘッダ部分「X-Radiko-authtoken = 」末尾の文字列の取得
                        string token = rejp.getAuth(authkeyPath);

                        values.Add("playlistApiUrl", url);

                        if (!string.IsNullOrEmpty(token))
                        {
                            values.Add("authToken", token);
                        }
                        else
                        {
                            if (this.cntFetTimefreePlaylist > 6)
                            {
                                var errorMsg = "radiko.jpサーバーへのアクセス(承認)に失敗したため、「" + title + "」の録音が出来ませんでした。";
                                ErrorLogs.Write("radiko.jpサーバーへのアクセス(承認)に失敗しました token:", errorMsg);
                                ErrorMessage.Show(errorMsg);
                                SendErrorNotification(errorMsg);
                                Environment.Exit(0);
                            }
                            else
                            {
                                this.cntFetTimefreePlaylist++;
                                Thread.Sleep(10000);
                                values = this.getTimefreePlaylist(url, user, pass);
                            }
                        }
                    }
                }

                return values;
            }
            catch (Exception ex)
            {
                if (ex.Source != null)
                    Console.WriteLine("Exception source: {0}", ex.Source + " > getTimefreePlaylist : " + ex.Message + "\n" + ex.ToString());
            }
            return values;
        }

        /// <summary>
        /// logfile
        /// </summary>
        /// <param name="log"></param>
        /// <param name="filename"></param>
        private void Loging(string log, string filename)
        {
            StreamWriter sw1 = new StreamWriter(filename, true, Encoding.GetEncoding("UTF-8"));
            sw1.WriteLine(log);
            sw1.Close();
        }

        private static void SendErrorNotification(string msg)
        {
            NotificationItem noti = SetErrorNotification(msg);
            noti.acttype = "error";
            Notification sqlNoti = new Notification();
            sqlNoti.Add(noti);
        }

        /// <summary>
        /// エラーnotification
        /// </summary>
        /// <param name="msg"></param>
        /// <returns></returns>
        private static CyviMex.Common.NotificationItem SetErrorNotification(string msg)
        {
            CyviMex.Common.NotificationItem oldItem = new CyviMex.Common.NotificationItem();
            oldItem.title = "ラジオ";
            oldItem.msg = msg;
            oldItem.imgtype = CyviMex.Share.MediaTypeLower.Radio;
            oldItem.acttype = "error";
            oldItem.actvalue = "Library." + CyviMex.Share.MediaType.Radio;
            oldItem.isRead = true;
            oldItem.isImportant = false;

            return oldItem;
        }
    }
}
