using CyviMex.Radio;
using System;

namespace CyviMex.RecRadio
{
    /// <summary>
    /// NHK らじる★らじるのライブ録音。チャンネルは "エリア_チャンネル"（tokyo_r1 など）で、
    /// ストリームは RadiruInfo が NHK の設定ファイルから探す。
    /// </summary>
    class Radiru : HlsRecorder
    {
        public void Rec(string channel, string title, string filename, string pfm = "")
        {
            RecLoop(channel, title, filename, pfm);
        }

        protected override string[] GetStream(string channel)
        {
            string url = new RadiruInfo().GetHlsUrl(channel).Result;
            return string.IsNullOrEmpty(url) ? null : new[] { url, "" };
        }

        /// <summary>
        /// q で止まらない ffmpeg を強制終了する
        /// </summary>
        public void RecKill()
        {
            RecStop();
            try
            {
                if (ffmpegProcess != null && !ffmpegProcess.HasExited)
                {
                    ffmpegProcess.Kill();
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
        }
    }
}
