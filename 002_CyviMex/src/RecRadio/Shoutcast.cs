using CyviMex.Common;
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Xml;

namespace CyviMex.RecRadio
{
    class Shoutcast
    {
        private Process process;
        private readonly object stopLock = new object();

        public delegate void MessageMethodDelegate(TimeSpan ts);

        public event MessageMethodDelegate MessageEvent;    //イベントを定義

        public void Rec(String id, string filename)
        {
            Uri url = new Uri(this.GetStreamUrl(id));

            this.RecFfmpeg(url.AbsoluteUri, filename);
        }

        public async Task GetStreamUrlAsync(String id)
        {
            await Task.Run(() =>
            {
                this.GetStreamUrl(id);
            });
        }

        public string GetStreamUrl(String id)
        {
            string url = "";

            try
            {
                XmlDocument doc = new XmlDocument();
                doc.Load("http://yp.shoutcast.com/sbin/tunein-station.xspf?id=" + id);
                XmlNodeList xnl = doc.GetElementsByTagName("location");
                url = xnl[0].InnerText;
            }
            catch (Exception)
            {

            }

            return url;
        }

        public void RecStop()
        {
            this.RecStopFfmpeg();
        }

        private void RecFfmpeg(string streamUrl, string filename)
        {
            var logfile = Constants.PathAppDataFolder + @"\logs\recrtmpdump_" + System.IO.Path.GetFileNameWithoutExtension(filename) + @".log";

            string mediaLib = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + @"\libs\ffmpeg.exe";
            string option = string.Format("-i \"{0}\" -vn  -acodec \"mp3\" -y \"{1}\"", streamUrl, filename);
            Console.WriteLine(option);

            Console.CancelKeyPress +=
            new ConsoleCancelEventHandler(
                 closeHandler);
            AppDomain.CurrentDomain.ProcessExit +=
            new EventHandler(
                CurrentDomain_ProcessExit);

            if (!Directory.Exists(Path.GetDirectoryName(logfile)))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(logfile));
            }

            ProcessStartInfo psInfo = new ProcessStartInfo(mediaLib, option)
            {
                CreateNoWindow = true,
                UseShellExecute = false,
                RedirectStandardError = true
            };

            process = new Process();
            process.EnableRaisingEvents = true;

            process.StartInfo = psInfo;
            process.StartInfo.RedirectStandardError = true;

            //古いログファイル削除
            System.IO.File.Delete(logfile);

            process.ErrorDataReceived += new System.Diagnostics.DataReceivedEventHandler(
                (object sender, System.Diagnostics.DataReceivedEventArgs e) =>
                {
                    if (!String.IsNullOrEmpty(e.Data))
                    {
                        string strLog = e.Data;

                        Loging(strLog, logfile);

                        //time=00:15:23.81
                        Regex regTime = new Regex(@" time=(.*?) ", RegexOptions.IgnoreCase);

                        Match matchTime = regTime.Match(strLog);

                        string time = matchTime.Groups[1].ToString().Trim();

                        TimeSpan ts;
                        if (time != "" && TimeSpan.TryParse(time, out ts))
                        {
                            //InvokeはEventの呼び出し
                            MessageEvent(ts);
                        }

                    }


                });

            process.Start();
            process.BeginErrorReadLine();
            process.WaitForExit();

            this.RecStopFfmpeg();
        }

        private void RecStopFfmpeg()
        {
            lock (stopLock)
            {
                if (process != null && !process.HasExited)
                {
                    process.Kill();
                    process.Close();
                    process = null;
                }
            }
        }

        /// <summary>
        /// ファイル保存
        /// </summary>
        /// <param name="log"></param>
        /// <param name="filename"></param>
        private void Loging(string log, string filename)
        {
            StreamWriter sw1 = new StreamWriter(filename, true, Encoding.GetEncoding("UTF-8"));
            sw1.WriteLine(log);
            sw1.Close();
        }

        protected void closeHandler(object sender, ConsoleCancelEventArgs args)
        {
            RecStopFfmpeg();
        }

        protected void CurrentDomain_ProcessExit(object sender, EventArgs e)
        {
            RecStopFfmpeg();
        }
    }
}
