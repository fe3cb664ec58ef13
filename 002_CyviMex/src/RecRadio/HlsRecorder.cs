using CyviMex.Common;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace CyviMex.RecRadio
{
    /// <summary>
    /// ライブの HLS を ffmpeg で録る（radiko・らじる）。ほかの局の録音と同じく、ffmpeg が終われば1秒おいて
    /// 次のファイル（name_2.ext …）に録り直し、止めたら2つ以上のファイルを name(@N).ext に結合する。
    /// 止めるときは ffmpeg に q を送る。
    /// </summary>
    abstract class HlsRecorder
    {
        // Nothing is recording until Rec starts, so a stop before that has nothing to wait for.
        public bool isStoped = true;

        public delegate void MessageMethodDelegate(TimeSpan ts);
        public event MessageMethodDelegate MessageEvent;

        protected Process ffmpegProcess;
        private string outFileName;
        private bool _recStop = false;

        /// <summary>
        /// 録るストリームの URL と、入力の前に置く ffmpeg のオプション（-headers など）。取れなければ null。
        /// </summary>
        protected abstract string[] GetStream(string channel);

        protected void RecLoop(string channel, string title, string filename, string pfm)
        {
            isStoped = false;
            _recStop = false;
            outFileName = filename;
            List<string> pieces = new List<string>();
            do
            {
                string piece = pieces.Count == 0 ? filename
                    : Path.GetDirectoryName(filename) + "\\" + Path.GetFileNameWithoutExtension(filename) + "_" + (pieces.Count + 1) + Path.GetExtension(filename);
                try
                {
                    string[] stream = GetStream(channel);
                    if (stream == null)
                    {
                        Console.WriteLine("No StreamUrl");
                    }
                    else if (!_recStop)
                    {
                        RecFfmpeg(stream[0], stream[1], title, piece, pfm);
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine("通信障害によりデータ取得に失敗。再録音を試みます。" + e.Message);
                }
                if (File.Exists(piece)) pieces.Add(piece);
                if (!_recStop) Thread.Sleep(1000);
            } while (!_recStop);

            if (pieces.Count > 1)
            {
                string joined = Path.GetDirectoryName(pieces[0]) + "\\" + Path.GetFileNameWithoutExtension(pieces[0]) + "(@" + pieces.Count + ")" + Path.GetExtension(pieces[0]);
                new FfmpegController().ConcatAudio(joined, pieces);
                if (File.Exists(joined))
                {
                    outFileName = joined;
                    foreach (string piece in pieces) Delete.File(piece);
                }
            }
            isStoped = true;
        }

        private void RecFfmpeg(string url, string inputOptions, string title, string filename, string pfm)
        {
            string ffmpegPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\libs\\ffmpeg.exe";
            string station = "";
            foreach (Match m in Regex.Matches(title, @"\[(?<station>.*?)\]")) station = m.Groups["station"].Value;
            string tagTitle = string.IsNullOrEmpty(station) ? title : title.Replace("[" + station + "]", "");

            string options = inputOptions + " -i \"" + url + "\" -vn -acodec copy -bsf:a aac_adtstoasc -movflags faststart";
            options += ID3.GetRadioFfmpegOptions(tagTitle, station, pfm, DateTime.Now);
            options += " -y \"" + filename + "\"";

            string logfile = Constants.PathAppDataFolder + "\\logs\\recffmpeg_" + Path.GetFileNameWithoutExtension(filename) + ".log";
            Directory.CreateDirectory(Path.GetDirectoryName(logfile));
            File.Delete(logfile);

            ffmpegProcess = new Process();
            ffmpegProcess.StartInfo = new ProcessStartInfo(ffmpegPath, options)
            {
                CreateNoWindow = true,
                UseShellExecute = false,
                RedirectStandardError = true,
                RedirectStandardInput = true
            };
            Regex regTime = new Regex(" time=(.*?) ", RegexOptions.IgnoreCase);
            ffmpegProcess.ErrorDataReceived += (sender, e) =>
            {
                if (string.IsNullOrEmpty(e.Data)) return;
                File.AppendAllText(logfile, e.Data + Environment.NewLine, Encoding.UTF8);
                TimeSpan time;
                if (TimeSpan.TryParse(regTime.Match(e.Data).Groups[1].Value.Trim(), out time))
                {
                    MessageEvent?.Invoke(time);
                }
            };
            ffmpegProcess.Start();
            ffmpegProcess.BeginErrorReadLine();
            ffmpegProcess.WaitForExit();
        }

        public string GetOutFileName()
        {
            return outFileName;
        }

        /// <summary>
        /// 録音を止める。ffmpeg が動いていなくても、次の録り直しはしない。
        /// </summary>
        public void RecStop()
        {
            _recStop = true;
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
                Console.WriteLine(e.Message);
            }
        }
    }
}
