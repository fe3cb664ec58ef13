using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;

namespace CyviMex.Common
{
    /// <summary>
    /// libs\streamlink.exe でストリームを .ts ファイルに録る。RecStop までブロックする。
    /// </summary>
    public class streamlink
    {
        public string pathStreamlink = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\libs\\streamlink.exe";

        /// <summary>
        /// 録るページ（AbemaRadio）
        /// </summary>
        public string url = Radio.Abema.playUrlRadio;

        private Process process;
        private bool stop = false;

        public void RecRadio(string outFileTs)
        {
            stop = false;
            if (!File.Exists(pathStreamlink))
            {
                Console.WriteLine("streamlinkが見つかりませんでした。");
                return;
            }
            process = new Process();
            process.StartInfo.FileName = pathStreamlink;
            process.StartInfo.Arguments = "--force -o \"" + outFileTs + "\" \"" + url + "\" best";
            process.StartInfo.CreateNoWindow = true;
            process.StartInfo.UseShellExecute = false;
            process.Start();
            if (stop && !process.HasExited) process.Kill();
            process.WaitForExit();
        }

        public void RecStop()
        {
            stop = true;
            try
            {
                if (process != null && !process.HasExited)
                {
                    process.Kill();
                }
            }
            catch (Exception e)
            {
                ErrorLogs.Write(e, "CyviMex.Common.streamlink.RecStop");
            }
        }
    }
}
