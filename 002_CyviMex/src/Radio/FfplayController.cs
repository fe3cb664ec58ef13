using CyviMex.Common;
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;

namespace CyviMex.Radio
{
    /// <summary>
    /// libs\ffplay.exe で音声だけを再生する。1つのインスタンスが1つの再生プロセスを持つ。
    /// </summary>
    public class FfplayController
    {
        public string pathFfplay = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\libs\\ffplay.exe";

        private Process ffplayProcess;

        /// <summary>
        /// ストリームを再生する。startOption と ffmpegOptions は入力 (-i) の前に置く（-headers など）。
        /// </summary>
        public void PlayRadio(string url, string startOption, string ffmpegOptions)
        {
            string args = "-vn -nodisp -autoexit";
            if (!string.IsNullOrEmpty(startOption)) args += " " + startOption;
            if (!string.IsNullOrEmpty(ffmpegOptions)) args += " " + ffmpegOptions;
            args += " -i \"" + url + "\"";
            StartFFPLAY(args);
        }

        /// <summary>
        /// 引数をそのまま渡して ffplay を起動する。前の再生は止める。
        /// </summary>
        public void StartFFPLAY(string args)
        {
            Stop();
            if (!File.Exists(pathFfplay))
            {
                Console.WriteLine("ffplayが見つかりませんでした。");
                return;
            }
            try
            {
                ffplayProcess = new Process();
                ffplayProcess.StartInfo.FileName = pathFfplay;
                ffplayProcess.StartInfo.Arguments = args;
                ffplayProcess.StartInfo.CreateNoWindow = true;
                ffplayProcess.StartInfo.UseShellExecute = false;
                ffplayProcess.StartInfo.RedirectStandardInput = true;
                ffplayProcess.Start();
            }
            catch (Exception e)
            {
                ErrorLogs.Write(e, "CyviMex.Radio.FfplayController.StartFFPLAY");
            }
        }

        public void Stop()
        {
            try
            {
                if (ffplayProcess != null && !ffplayProcess.HasExited)
                {
                    ffplayProcess.Kill();
                    ffplayProcess.WaitForExit(3000);
                }
            }
            catch (Exception e)
            {
                ErrorLogs.Write(e, "CyviMex.Radio.FfplayController.Stop");
            }
            ffplayProcess = null;
        }
    }
}
