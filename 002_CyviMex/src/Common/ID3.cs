using CyviMex.Share;
using System;

namespace CyviMex.Common
{
    /// <summary>
    /// ffmpeg に渡すタグ（メタデータ）のオプション。どれも先頭に空白が付くので、他のオプションの後ろにそのまま足せる。
    /// </summary>
    public static class ID3
    {
        /// <summary>
        /// ラジオ録音のタグ。タイトル・出演者・放送局（アルバム）・放送日。
        /// 変換設定でタグ書き込みが切られているときは空文字。
        /// </summary>
        public static string GetRadioFfmpegOptions(string title, string radioName, string pfm, DateTime date)
        {
            if (!LoadSettings().RadioAddID3)
            {
                return "";
            }
            string options = "";
            options += Metadata("title", title);
            options += Metadata("artist", pfm);
            options += Metadata("album", radioName);
            options += Metadata("album_artist", radioName);
            if (date != DateTime.MinValue)
            {
                options += Metadata("date", date.ToString("yyyy-MM-dd"));
            }
            options += Metadata("genre", "Radio");
            return options;
        }

        /// <summary>
        /// 動画・音楽のコピー時のタグ。変換設定でタグ書き込みが有効なら元のタグを写し、無効なら消す。
        /// </summary>
        public static string GetCopyFfmpegOptions(string mediaTypeText)
        {
            ConvertSettings settings = LoadSettings();
            bool addID3 = mediaTypeText == MediaTypeText.Music ? settings.MusicAddID3 : settings.VideoAddID3;
            return addID3 ? " -map_metadata 0" : " -map_metadata -1";
        }

        /// <summary>
        /// ジャケット画像を付けるオプション（入力の後ろ、コーデック指定の前に置く）。画像が無ければ空文字。
        /// </summary>
        public static string GetCoverImageOptions(string imagePath, string mediaFile)
        {
            if (string.IsNullOrEmpty(imagePath) || !System.IO.File.Exists(imagePath))
            {
                return "";
            }
            return "-i \"" + imagePath + "\" -map 0:a -map 1:v -c:v mjpeg -disposition:v attached_pic -metadata:s:v title=\"Album cover\" -metadata:s:v comment=\"Cover (front)\" ";
        }

        private static ConvertSettings LoadSettings()
        {
            ConvertSettings settings = new ConvertSettings();
            try
            {
                settings.LoadFromXmlFile();
            }
            catch (Exception)
            {
            }
            return settings.Instance;
        }

        /// <summary>
        /// 空の値は書かない。値は1つの引数になるように引用符で囲む。
        /// </summary>
        private static string Metadata(string key, string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return "";
            }
            return " -metadata " + QuoteArgument(key + "=" + value);
        }

        /// <summary>
        /// 引用符の前とおしまいの \ は倍にし、" は \" にする（a\"b は "a\\\"b"）
        /// </summary>
        private static string QuoteArgument(string arg)
        {
            var sb = new System.Text.StringBuilder("\"");
            int backslashes = 0;
            foreach (char c in arg)
            {
                if (c == '\\')
                {
                    backslashes++;
                    continue;
                }
                sb.Append('\\', c == '"' ? backslashes * 2 + 1 : backslashes);
                backslashes = 0;
                sb.Append(c);
            }
            sb.Append('\\', backslashes * 2);
            sb.Append('"');
            return sb.ToString();
        }
    }
}
