using CyviMex.Common;
using CyviMex.Share;
using System;
using System.IO;
using System.Threading.Tasks;

namespace CyviMex.RecRadio
{
    /// <summary>
    /// 録音したファイルを別の形式に変換する（コピー・iTunes 取り込み用）。変換は ffmpeg で、
    /// 音質は変換設定（RadioAr/Ab/Ac）、タグは呼び出し側の ID3 のオプション。
    /// </summary>
    class RadioConvert
    {
        /// <summary>
        /// noSync が true なら書き終わるまで待つ
        /// </summary>
        public void Start(string filePath, string newFilePath, string metaOption, bool noSync)
        {
            string option;
            switch (Path.GetExtension(newFilePath).ToLower())
            {
                case ".mp3":
                    option = "-vn -acodec libmp3lame";
                    break;
                case ".m4a":
                case ".aac":
                    option = "-vn -acodec aac -strict -2";
                    break;
                case ".wma":
                    option = "-vn -acodec wmav2 -f asf";
                    break;
                case ".ogg":
                    option = "-vn -acodec libvorbis";
                    break;
                default:
                    option = "-vn";
                    break;
            }
            option += GetQualityOption();
            if (!string.IsNullOrEmpty(metaOption)) option += metaOption;

            FfmpegController ffmpeg = new FfmpegController();
            if (noSync)
            {
                ffmpeg.ConvertNoSync(filePath, newFilePath, option);
            }
            else
            {
                Task.Run(() => ffmpeg.ConvertNoSync(filePath, newFilePath, option));
            }
        }

        private string GetQualityOption()
        {
            string option = "";
            ConvertSettings convertSettings = new ConvertSettings();
            try
            {
                convertSettings.LoadFromXmlFile();
            }
            catch (Exception e)
            {
                ErrorLogs.Write(e, "CyviMex.RecRadio.RadioConvert.GetQualityOption");
            }
            if (!string.IsNullOrEmpty(convertSettings.Instance.RadioAr)) option += " -ar " + convertSettings.Instance.RadioAr;
            if (!string.IsNullOrEmpty(convertSettings.Instance.RadioAb)) option += " -ab " + convertSettings.Instance.RadioAb;
            if (!string.IsNullOrEmpty(convertSettings.Instance.RadioAc)) option += " -ac " + convertSettings.Instance.RadioAc;
            return option;
        }
    }
}
