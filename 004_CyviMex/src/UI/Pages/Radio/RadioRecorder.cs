using CyviMex.Common;
using CyviMex.Radio;
using CyviMex.Share;
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Xml;

namespace CyviMex.UI.Pages.Radio
{
    /// <summary>
    /// 画面からの録音。予約・今すぐ録音は RadioRecorderLauncher.exe を動かすタスクを登録し、
    /// タイムフリー・聴き逃しなどのダウンロードはこのプロセスの ffmpeg で録る。
    /// </summary>
    public class RadioRecorder
    {
        /// <summary>
        /// RadioRecorder.exe が -p を復号するキー
        /// </summary>
        public const string RecorderPassKey = "RADIKO_PASS_KEY_PLACEHOLDER";

        /// <summary>
        /// タイムフリーのプレイリスト API。{0}=局 ID、{1}/{2}=開始・終了 (yyyyMMddHHmmss)
        /// </summary>
        public string playlistApiUrl = "https://radiko.jp/v2/api/ts/playlist.m3u8?l=15&station_id={0}&ft={1}&to={2}";

        public string pathFfmpeg = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\libs\\ffmpeg.exe";

        public delegate void ProgressChanged(DownloadRecordItem downloadRecordItem, string state, string size, string time, string bitrate, string speed, string filePath);

        /// <summary>
        /// state は "recording"（進み具合）、"finished"（最後まで録れた）、"canceled"（止めた・録れなかった）
        /// </summary>
        public event ProgressChanged RecordTimefreeprogressChanged;

        private Process ffmpegProcess;
        private bool isCanceled = false;

        #region 予約

        /// <summary>
        /// 録音予約のタスクを登録する。RadioRecorder.exe のオプションを作り、TaskScheduler に渡す
        /// （--smargin は TaskScheduler が付ける）。
        /// </summary>
        public Microsoft.Win32.TaskScheduler.Task Record(RadioRecordingInfo info, string options = "")
        {
            string recorderOptions = MakeRecorderOptions(info);
            if (!string.IsNullOrEmpty(options))
            {
                recorderOptions += " " + options;
            }
            CyviMex.Common.TaskScheduler ts = new CyviMex.Common.TaskScheduler();
            return ts.AddRadioRecorderTask(info, recorderOptions);
        }

        /// <summary>
        /// 予約の内容から RadioRecorder.exe のオプション（RadioRacorderOptions の名前）を作る。
        /// 保存先は SaveDirectory\RADIO\[局名]番組名.拡張子。
        /// </summary>
        public string MakeRecorderOptions(RadioRecordingInfo info)
        {
            RadioStation station = info.station;
            RadioProgram program = info.program;
            string options = "";
            options += "-s " + Quote(station.Service);
            // The recorder needs a channel; sound capture has no station id, only its service.
            options += " -c " + Quote(string.IsNullOrEmpty(station.Id) ? station.Service : station.Id);
            string title = "[" + SpecialChars.Delete(station.Name) + "]" + SpecialChars.Delete(program.Title);
            string outFile = Properties.Settings.Default.SaveDirectory + "\\" + MediaType.Radio + "\\" + title + GetExtension(station.Service);
            options += " -o " + Quote(outFile);
            if (station.Service == RadioStationNames.Radiko && !string.IsNullOrEmpty(Properties.Settings.Default.radikoEmail) && !string.IsNullOrEmpty(Properties.Settings.Default.radikoPass))
            {
                // The GUI keeps the password under its own key; the recorder decrypts with its key.
                string pass = EncryptDecryptString.DecryptString(Properties.Settings.Default.radikoPass, "CyviMex.radikopass");
                options += " -u " + Quote(Properties.Settings.Default.radikoEmail);
                options += " -p " + Quote(EncryptDecryptString.EncryptString(pass, RecorderPassKey));
            }
            if (station.isTimeFree)
            {
                options += " --timefree";
                options += " --sdt " + program.Starttime.ToString("yyyyMMddHHmmss");
                options += " --edt " + program.Endtime.ToString("yyyyMMddHHmmss");
                if (info.triggerType == Microsoft.Win32.TaskScheduler.TaskTriggerType.Weekly)
                {
                    options += " --repeat";
                }
            }
            if (info.doGetTitle)
            {
                options += " --gettitle";
            }
            if (!string.IsNullOrEmpty(program.Pfm))
            {
                options += " --pfm " + Quote(program.Pfm);
            }
            if (info.doCopy && !string.IsNullOrEmpty(info.copyPath))
            {
                options += " --cp " + Quote(info.copyPath);
                options += " --cpf " + Quote(string.IsNullOrEmpty(info.copyFormat) ? "copy" : info.copyFormat);
            }
            if (Properties.Settings.Default.doRadioAddItunesAfterRecord)
            {
                options += " --addiTunes";
            }
            if (Properties.Settings.Default.RemoveStationNameFromTitle)
            {
                options += " --removeStationNameText";
            }
            if (Properties.Settings.Default.RemoveTimeFreeFromTitle)
            {
                options += " --removeTimeFreeText";
            }
            if (info.doSuspend)
            {
                options += " --suspend";
            }
            return options;
        }

        /// <summary>
        /// 録音ファイルの拡張子。mp3 で録る局（RadioRecorder.exe が -acodec mp3 にする局）は mp3、
        /// Opus をそのまま書く JCBA は opus、ほかは m4a。
        /// </summary>
        private static string GetExtension(string service)
        {
            switch (service)
            {
                case RadioStationNames.Jcba:
                    return ".opus";
                case RadioStationNames.NonstopCasiopea:
                case RadioStationNames.Shoutcast:
                case "shoutcast":
                case "asx":
                    return ".mp3";
                default:
                    return ".m4a";
            }
        }

        private static string Quote(string value)
        {
            return "\"" + (value ?? "").Replace("\"", "\\\"") + "\"";
        }

        #endregion

        #region ダウンロード（タイムフリー・聴き逃し・SHOUTcast）

        /// <summary>
        /// ダウンロード録音。FileUrl（タイムフリーはプレイリスト API と authToken、SHOUTcast は局 ID）を
        /// ffmpeg で SaveDirectory\RADIO に録り、進み具合と終わりを RecordTimefreeprogressChanged で知らせる。
        /// </summary>
        public async Task RecDownloadAsync(DownloadRecordItem item)
        {
            await Task.Run(() => RecDownload(item));
        }

        private void RecDownload(DownloadRecordItem item)
        {
            string url = item.FileUrl;
            bool isShoutcast = item.Service == RadioStationNames.Shoutcast;
            if (isShoutcast && !string.IsNullOrEmpty(url))
            {
                url = GetShoutcastStreamUrl(url);
            }
            string outFile = Properties.Settings.Default.SaveDirectory + "\\" + MediaType.Radio + "\\"
                + SpecialChars.Delete("[" + item.StationName + "]" + item.Title) + "_" + item.RecordingTime.ToString("yyyyMMddHHmmss")
                + (isShoutcast ? ".mp3" : ".m4a");
            if (isCanceled || string.IsNullOrEmpty(url) || !File.Exists(pathFfmpeg))
            {
                RecordTimefreeprogressChanged?.Invoke(item, "canceled", "", "", "", "", outFile);
                return;
            }
            Directory.CreateDirectory(Path.GetDirectoryName(outFile));

            string options = "";
            if (!string.IsNullOrEmpty(item.authToken))
            {
                options += " -headers \"X-Radiko-AuthToken: " + item.authToken + "\"";
            }
            options += " -i \"" + url + "\" -vn";
            options += isShoutcast ? " -acodec mp3" : " -acodec copy";
            DateTime onAir = item.StartTime != DateTime.MinValue ? item.StartTime : item.RecordingTime;
            options += ID3.GetRadioFfmpegOptions(item.Title, item.StationName, item.Pfm, onAir);
            options += " -y \"" + outFile + "\"";

            ffmpegProcess = new Process();
            ffmpegProcess.StartInfo = new ProcessStartInfo(pathFfmpeg, options)
            {
                CreateNoWindow = true,
                UseShellExecute = false,
                RedirectStandardError = true,
                RedirectStandardInput = true
            };
            Regex progress = new Regex(@"size=\s*(?<size>\S+)\s+time=\s*(?<time>\S+)\s+bitrate=\s*(?<bitrate>\S+)\s+speed=\s*(?<speed>\S+)");
            ffmpegProcess.ErrorDataReceived += (sender, e) =>
            {
                if (string.IsNullOrEmpty(e.Data)) return;
                Match m = progress.Match(e.Data);
                if (m.Success)
                {
                    RecordTimefreeprogressChanged?.Invoke(item, "recording", m.Groups["size"].Value, m.Groups["time"].Value, m.Groups["bitrate"].Value, m.Groups["speed"].Value, outFile);
                }
            };
            ffmpegProcess.Start();
            ffmpegProcess.BeginErrorReadLine();
            if (isCanceled)
            {
                StopRecTimefree();
            }
            ffmpegProcess.WaitForExit();
            bool isFinished = !isCanceled && ffmpegProcess.ExitCode == 0 && File.Exists(outFile);
            RecordTimefreeprogressChanged?.Invoke(item, isFinished ? "finished" : "canceled", "", "", "", "", outFile);
        }

        /// <summary>
        /// ダウンロードを止める。ffmpeg には q を送り、そこまでをファイルに残す。始まる前なら始めない。
        /// </summary>
        public void StopRecTimefree()
        {
            isCanceled = true;
            try
            {
                if (ffmpegProcess != null && !ffmpegProcess.HasExited)
                {
                    ffmpegProcess.StandardInput.WriteLine("q");
                    ffmpegProcess.StandardInput.Close();
                }
            }
            catch (Exception e)
            {
                ErrorLogs.Write(e, "CyviMex.UI.Pages.Radio.RadioRecorder.StopRecTimefree");
            }
        }

        /// <summary>
        /// SHOUTcast の局 ID からストリームの URL（tunein の xspf の最初の location）
        /// </summary>
        private static string GetShoutcastStreamUrl(string id)
        {
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(CyviMex.Radio.Shoutcast.tuneinUrl + Uri.EscapeDataString(id));
                XmlNodeList locations = doc.GetElementsByTagName("location");
                return locations.Count > 0 ? locations[0].InnerText.Trim() : "";
            }
            catch (Exception e)
            {
                ErrorLogs.Write(e, "CyviMex.UI.Pages.Radio.RadioRecorder.GetShoutcastStreamUrl");
                return "";
            }
        }

        #endregion
    }
}
