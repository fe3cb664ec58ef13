/*
 * Builds an ffmpeg option string from the target file's extension and a media category, then
 * passes the conversion to FfmpegController and raises its completion again as ConvertCompleted.
 * The extension picks the codec flags. Quality flags (crf and preset, or sample rate, bitrate and
 * channels) come from ConvertSettings, reloaded on each call, and the caller's metadata options go
 * last. For MP3 radio items, ID3 cover options holding the station logo go first.
 */
using CyviMex.Share;
using CyviMex.UI.Pages.Radio;
using System;
using System.IO;
using System.Threading.Tasks;

namespace CyviMex.Common
{
    class VideoConvert
    {
        public event EventHandler ConvertCompleted;

        protected virtual void OnConvertCompleted(EventArgs e)
        {
            ConvertCompleted?.Invoke(this, e);
        }

        public async Task StartAsync(string filePath, string newFilePath, string mediaType, string metaOption, bool isShowDialog)
        {
            // Start is async void, so this task completes when Start returns or reaches its first
            // await; it doesn't track the conversion itself.
            await Task.Run(() => Start(filePath, newFilePath, mediaType, metaOption, isShowDialog));
        }

        /// <summary>
        /// When noSync is set, ConvertNoSync is used and isShowDialog is ignored. item, when given,
        /// supplies the service and station for an MP3 cover image.
        /// </summary>
        public async void Start(string filePath, string newFilePath, string mediaType, string metaOption, bool isShowDialog, bool noSync = false, RadioLibraryItem item = null)
        {
            var option = "";
            // GetExtension keeps the dot and the original case, so "clip.MP4" gives ".MP4", which
            // matches no case and uses the default.
            var extension = Path.GetExtension(newFilePath); //拡張子を取得
            switch (extension)
            {
                case ".mp4":
                    option = "-vcodec libx264 -threads 0";
                    // GetQualityOption output starts with a space, so it can be appended directly,
                    // e.g. "-vcodec libx264 -threads 0 -crf 23 -preset fast".
                    option += GetQualityOption(mediaType);
                    break;

                // WMV uses a fixed 6000k bitrate and never calls GetQualityOption, so quality
                // settings don't affect it.
                case ".wmv":
                    option = "-b 6000k -vcodec wmv2 -acodec wmav2 -ac 2";
                    break;

                case ".m4v":
                    //iPadで再生できるように変換
                    option = "-vcodec libx264 -acodec aac -threads 0 -strict -2 -profile:v main -level 3.1 -x264-params ref=4 -movflags +faststart";
                    option += GetQualityOption(mediaType);
                    break;

                case ".mp3":
                    // For an MP3 that isn't a radio item (item null), only the codec and quality
                    // flags are used.
                    if (item != null)
                    {
                        option += ID3.GetCoverImageOptions(await CoverImage.GetRadioStationLogo(item.service, item.station), filePath);
                    }

                    option += "-acodec libmp3lame";
                    option += GetQualityOption(mediaType);
                    break;

                case ".m4a":
                    // "-strict -2" lets ffmpeg use its built-in AAC encoder.
                    option += "-acodec aac -strict -2";
                    option += GetQualityOption(mediaType);
                    break;

                case ".wma":
                    //wmaで固定
                    option = "-vn -acodec wmav2 -ac 2 -f asf";
                    option += GetQualityOption(mediaType);
                    break;

                default:
                    // Any other extension, including upper-case or missing ones, gets the H.264
                    // video flags.
                    option = "-vcodec libx264 -threads 0";
                    option += GetQualityOption(mediaType);
                    break;
            }
            // metaOption is appended as given after the quality flags, so it needs its own leading
            // space.
            if (!string.IsNullOrEmpty(metaOption)) option += metaOption;
            var ffmpeg = new FfmpegController();
            // Subscribed before the conversion starts, so ffmpeg's completion arguments reach
            // ConvertCompleted subscribers.
            ffmpeg.ExecuteCompleted += (send, arg) => OnConvertCompleted(arg);
            if (noSync) //終わるまで待機出来るようにする
            {
                ffmpeg.ConvertNoSync(filePath, newFilePath, option);
            }
            else
            {
                ffmpeg.Convert(filePath, newFilePath, option, isShowDialog);
            }
        }

        /// <summary>
        /// ビットレートに関する設定を取得
        /// </summary>
        /// <param name="mediaType"></param>
        /// <returns></returns>
        private string GetQualityOption(string mediaType)
        {
            var option = "";
            // Settings are reloaded from XML on every call; if loading throws, the error is logged
            // and shown, and the fresh instance's values are used.
            var convertSettings = new ConvertSettings();
            try {
                convertSettings.LoadFromXmlFile();
            } catch (Exception e) {
                ErrorLogs.Write(e, "CyviMex.Common.VideoConvert.GetQualityOption");
                ErrorMessage.Show("設定が読み込みませんでした。\n" + e.Message);
            }
            // Only exact "VIDEO", "MUSIC" and "RADIO" add flags, and any other value returns "".
            // Each flag is added only if its setting is non-empty: MusicAr "44100" with empty
            // MusicAb and MusicAc gives " -ar 44100".
            switch (mediaType)
            {
                case "VIDEO":
                    if (!string.IsNullOrEmpty(convertSettings.Instance.VideoCrf)) option += " -crf " + convertSettings.Instance.VideoCrf;
                    if (!string.IsNullOrEmpty(convertSettings.Instance.VideoPreset)) option += " -preset " + convertSettings.Instance.VideoPreset;
                    break;

                case "MUSIC":
                    if (!string.IsNullOrEmpty(convertSettings.Instance.MusicAr)) option += " -ar " + convertSettings.Instance.MusicAr;
                    if (!string.IsNullOrEmpty(convertSettings.Instance.MusicAb)) option += " -ab " + convertSettings.Instance.MusicAb;
                    if (!string.IsNullOrEmpty(convertSettings.Instance.MusicAc)) option += " -ac " + convertSettings.Instance.MusicAc;
                    break;

                case "RADIO":
                    if (!string.IsNullOrEmpty(convertSettings.Instance.RadioAr)) option += " -ar " + convertSettings.Instance.RadioAr;
                    if (!string.IsNullOrEmpty(convertSettings.Instance.RadioAb)) option += " -ab " + convertSettings.Instance.RadioAb;
                    if (!string.IsNullOrEmpty(convertSettings.Instance.RadioAc)) option += " -ac " + convertSettings.Instance.RadioAc;
                    break;
            }
            return option;
        }
    }
}
