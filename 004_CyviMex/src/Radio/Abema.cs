/*
 * Records an audio stream through the streamlink helper and remuxes the result with ffmpeg, and
 * keeps page and image addresses as public static fields. Rec turns the requested filename into a
 * sibling .ts path, so C:\rec\show.m4a becomes C:\rec\show.ts. RecRadio records into that path,
 * which is then converted to the requested file with stream copy. Rec then sets isStoped and
 * deletes the .ts. RecStop stops the helper instance created by the latest Rec call. Play hands
 * the url to a new FfplayController and returns it, and GetStreamUrl returns an empty string.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Web;
using System.Windows.Shell;

namespace CyviMex.Radio
{
    class Abema
    {
        public static string imageUrl = "https://hayabusa.io/abema/assets/splash.png?format=png&amp;width=800&amp;height=420&amp;version=20200422";
        public static string homeUrl = "https://abema.tv/now-on-air/";

        public static string imageUrlRadio = "https://hayabusa.io/abema/assets/splash.png?format=png&amp;width=800&amp;height=420&amp;version=20200422";
        public static string homeUrlRadio = "https://abema.tv/timetable/channels/abema-radio";
        public static string playUrlRadio = "https://abema.tv/now-on-air/abema-radio";


        public bool isStoped = false;

        private bool _recStop = false;

        private string outFileName = null;


        public delegate void MessageMethodDelegate(TimeSpan ts);
        public event MessageMethodDelegate MessageEvent;

        private Process ffmpegProcess;

        private Common.streamlink sl = new Common.streamlink();

        /// <summary>
        /// 指定URLをfmplayで再生
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        public FfplayController Play(string url)
        {
            FfplayController ctrl = new FfplayController();
            ctrl.PlayRadio(url, "", "");
            return ctrl;
        }

        public string GetStreamUrl()
        {
            return "";
        }

        public void Rec(string id, string title, string filename, string pfm = "")
        {
            isStoped = false;



            string outFilename = filename;
            outFileName = outFilename;

            #region streamlink

            string outFilenameTs = Path.GetDirectoryName(outFileName) + @"\" + Path.GetFileNameWithoutExtension(outFileName) + ".ts";

            // The fresh helper replaces the one made at construction, so RecStop reaches the
            // recording started here.
            sl = new Common.streamlink();
            sl.RecRadio(outFilenameTs);

            CyviMex.Common.FfmpegController ffmpeg = new CyviMex.Common.FfmpegController();
            ffmpeg.ConvertNoSync(outFilenameTs, outFileName, "-vcodec copy -acodec copy");




            #endregion


            isStoped = true;

            File.Delete(outFilenameTs);

        }

        public string GetOutFileName()
        {
            return outFileName;
        }

        public void RecStop()
        {
            sl.RecStop();
        }

    }
}
