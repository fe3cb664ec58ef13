using CyviMex.Common;
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;

namespace CyviMex.Radio
{
    /// <summary>
    /// radiko のライブを rtmpdump でファイルに録りながら再生するための録音（旧方式）。
    /// </summary>
    public class RadikoPlayer
    {
        public string pathRtmpdump = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\libs\\rtmpdump.exe";
        private const string rtmpUrl = "rtmpe://f-radiko.smartstream.ne.jp";
        private const string playerUrl = "http://radiko.jp/apps/js/flash/myplayer-release.swf";

        private Process rtmpdumpProcess;

        /// <summary>
        /// 認証して rtmpdump で局のライブを outFile に録り始め、再生できるだけ溜まったら（最大10秒待って）返る。
        /// </summary>
        public async Task PlayRtmpdumpTaskAsunc(string stationId, string outFile, string email, string password)
        {
            await Task.Run(() =>
            {
                RadikoInfo radiko = new RadikoInfo();
                if (!string.IsNullOrEmpty(email) && !string.IsNullOrEmpty(password))
                {
                    radiko.Login(email, password);
                }
                string token = radiko.getAuthTaskAsync(radiko.tempFolder + "\\authkey.jpg").Result;
                if (string.IsNullOrEmpty(token))
                {
                    throw new InvalidOperationException("radiko.jpの認証に失敗しました。");
                }
                Directory.CreateDirectory(Path.GetDirectoryName(outFile));
                string options = "-r \"" + rtmpUrl + "\" --playpath simul-stream.stream --app \"" + stationId + "/_definst_\""
                    + " -W " + playerUrl + " -C S:\"\" -C S:\"\" -C S:\"\" -C S:" + token + " --live -o \"" + outFile + "\"";
                rtmpdumpProcess = new Process();
                rtmpdumpProcess.StartInfo = new ProcessStartInfo(pathRtmpdump, options)
                {
                    CreateNoWindow = true,
                    UseShellExecute = false
                };
                rtmpdumpProcess.Start();
                for (int i = 0; i < 100 && !rtmpdumpProcess.HasExited; i++)
                {
                    FileInfo fi = new FileInfo(outFile);
                    if (fi.Exists && fi.Length > 64 * 1024) break;
                    System.Threading.Thread.Sleep(100);
                }
            });
        }

        public void StopPlayRtmpdump()
        {
            try
            {
                if (rtmpdumpProcess != null && !rtmpdumpProcess.HasExited)
                {
                    rtmpdumpProcess.Kill();
                }
            }
            catch (Exception e)
            {
                ErrorLogs.Write(e, "CyviMex.Radio.RadikoPlayer.StopPlayRtmpdump");
            }
        }
    }
}
