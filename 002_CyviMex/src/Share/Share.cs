using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Serialization;

namespace CyviMex.Share
{
    /// <summary>
    /// メディアタイプの種類
    /// </summary>
    public class MediaType
    {
        public const string Video = "VIDEO";
        public const string Music = "MUSIC";
        public const string Radio = "RADIO";
    }

    /// <summary>
    /// メディアタイプの種類
    /// </summary>
    public class MediaTypeLower
    {
        public const string Video = "video";
        public const string Music = "music";
        public const string Radio = "radio";
    }

    /// <summary>
    /// メディアタイプの種類
    /// </summary>
    public class MediaTypeInt
    {
        public const int Video = 1;
        public const int Music = 2;
        public const int Radio = 3;
    }

    /// <summary>
    /// メディアタイプの種類
    /// </summary>
    public class MediaTypeText
    {
        public const string Video = "動画";
        public const string Music = "音楽";
        public const string Radio = "ラジオ";
    }

    /// <summary>
    /// ファイル名(フォルダ除く)のバリデーション用
    /// </summary>
    public class SpecialChars
    {
        /// <summary>
        /// 除外文字
        /// </summary>
        public static char[] specialChars = new char[]
{
  '\\' ,
  '/' ,
  ':' ,
  '*' ,
  '?' ,
  '"' ,
  '<' ,
  '>' ,
  '|' ,
  ',',
  '.' ,
  '_' ,
  '#' ,
 '〜' ,
 '～' ,
 '\n' ,
 '\r' ,
 '\t' ,
 '@'
};

        /// <summary>
        /// 除外文字列消
        /// </summary>
        /// <param name="str">文字列</param>
        /// <returns>ファイル名に使えない文字を除外した文字列</returns>
        public static string Delete(string str)
        {
            if (string.IsNullOrEmpty(str))
                return "";

            string s = str.Trim();

            if (!string.IsNullOrEmpty(str))
                s =
  specialChars.Aggregate(
      s,
      (current, c) => current.Replace(c.ToString(), ""));

            return s;
        }

        /// <summary>
        /// ファイル名に使えない文字を全角の記号に置き換える
        /// </summary>
        /// <param name="title">文字列</param>
        /// <returns>タイトル</returns>
        public static string EscapeTitleString(string title)
        {
            string s = title.Trim();

            s = s.Replace('/', '／').Replace('\\', '￥').Replace('?', '？').Replace('!', '！').Replace('*', '＊').Replace('|', '｜').Replace(':', '：').Replace(';', '；').Replace(',', '、').Replace('"', '”').Replace('=', '＝').Replace('@', '＠').Replace(',', '，').Replace('<', '＜').Replace('>', '＞');

            return s;
        }
    }

    /// <summary>
    /// 変換設定コンフィグクラス
    /// </summary>
    public class ConvertSettings
    {
        private string _videoCrf;
        private string _videoPreset;
        private string _musicAr;
        private string _musicAb;
        private string _musicAc;
        private string _radioAr;
        private string _radioAb;
        private string _radioAc;
        private string _radioCopyFileName;
        private bool _videoAddID3 = true;
        private bool _musicAddID3 = true;
        private bool _radioAddID3 = true;

        public string VideoCrf
        {
            get { return _videoCrf; }
            set { _videoCrf = value; }
        }

        public string VideoPreset
        {
            get { return _videoPreset; }
            set { _videoPreset = value; }
        }

        public string MusicAr
        {
            get { return _musicAr; }
            set { _musicAr = value; }
        }

        public string MusicAb
        {
            get { return _musicAb; }
            set { _musicAb = value; }
        }

        public string MusicAc
        {
            get { return _musicAc; }
            set { _musicAc = value; }
        }

        public string RadioAr
        {
            get { return _radioAr; }
            set { _radioAr = value; }
        }

        public string RadioAb
        {
            get { return _radioAb; }
            set { _radioAb = value; }
        }

        public string RadioAc
        {
            get { return _radioAc; }
            set { _radioAc = value; }
        }

        public string RadioCopyFileName
        {
            get { return _radioCopyFileName; }
            set { _radioCopyFileName = value; }
        }

        public bool VideoAddID3
        {
            get { return _videoAddID3; }
            set { _videoAddID3 = value; }
        }

        public bool MusicAddID3
        {
            get { return _musicAddID3; }
            set { _musicAddID3 = value; }
        }

        public bool RadioAddID3
        {
            get { return _radioAddID3; }
            set { _radioAddID3 = value; }
        }

        private static string settingFileName = "convert.config";

        public ConvertSettings()
        {
            this._videoCrf = "23";
            this._videoPreset = "medium";
            this._musicAr = "44100";
            this._musicAb = "192k";
            this._musicAc = "2";
            this._radioAr = "44100";
            this._radioAb = "192k";
            this._radioAc = "2";
            this._radioCopyFileName = "%TITLE%_%YEARDATETIME%";
            this._videoAddID3 = true;
            this._musicAddID3 = true;
            this._radioAddID3 = true;
        }

        public string GetSettingPath()
        {
            string fullPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), @"CyviMex\" + settingFileName);

            return fullPath;
        }

        [XmlIgnore]
        public ConvertSettings Instance
        {
            get
            {
                if (this._instance == null)
                {
                    this._instance = new ConvertSettings();
                }

                return this._instance;
            }
            set
            {
                this._instance = value;
            }
        }
        [NonSerialized]
        private ConvertSettings _instance;

        public void LoadFromXmlFile()
        {
            string filePath = GetSettingPath();

            if (!File.Exists(filePath))
            {
                this.SaveToXmlFile();
            }

            object obj = null;
            StreamReader streamReader = null;
            try
            {
                streamReader = new StreamReader(filePath, Encoding.UTF8);
                XmlSerializer xmlSerializer = new XmlSerializer(typeof(ConvertSettings));
                obj = xmlSerializer.Deserialize(streamReader);
            }
            catch (Exception)
            {
                // シリアル化失敗したら、保存の設定を保存して、起動続きます。
                if (streamReader != null)
                    streamReader.Close();
                this.SaveToXmlFile();
            }
            finally
            {
                streamReader.Close();
            }

            this.Instance = (ConvertSettings)obj;
        }

        public void SaveToXmlFile()
        {
            string filePath = GetSettingPath();
            StreamWriter wr = new StreamWriter(filePath, false, Encoding.UTF8);
            XmlSerializer serializer = new XmlSerializer(typeof(ConvertSettings));
            serializer.Serialize(wr, this.Instance);
            wr.Close();
        }
    }

    public class FileName
    {
        public static string GetRadioCopyFileName(string title, DateTime dt)
        {
            string filename = "";
            string datetime1 = "";
            string datetime2 = "";
            string datetime3 = "";
            string datetime4 = "";
            string date1 = "";
            string date2 = "";
            string date3 = "";
            string date4 = "";
            string dayofweek = "";

            title = SpecialChars.Delete(title);

            string tmpdate = "";
            var regDate = new Regex(@"\((?<date>.*?)放送分\)", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            for (var match = regDate.Match(title); match.Success; match = match.NextMatch())
            {
                tmpdate = match.Groups["date"].Value.Trim();
            }

            if (!string.IsNullOrEmpty(tmpdate))
            {
                DateTime dtp;
                if (DateTime.TryParseExact(tmpdate, "yyyy年MM月dd日HH時mm分", CultureInfo.CurrentCulture, DateTimeStyles.None, out dtp))
                {
                    dt = dtp;
                    title = regDate.Replace(title, "");
                }
            }

            var settings = new ConvertSettings();

            try
            {
                settings.LoadFromXmlFile();
            }
            catch (Exception)
            {
            }

            if (string.IsNullOrEmpty(title))
                title = "NoTitle";

            if (dt != DateTime.MinValue)
            {
                filename = settings.Instance.RadioCopyFileName;

                filename = Regex.Replace(filename, @"%TITLE%", title, RegexOptions.IgnoreCase);

                datetime1 = dt.ToString("yyyyMMddHHmm");
                datetime2 = dt.ToString("yyyy年MM月dd日HH時mm分");
                datetime3 = dt.ToString("MMddHHmm");
                datetime4 = dt.ToString("MM月dd日HH時mm分");

                date1 = dt.ToString("yyyyMMdd");
                date2 = dt.ToString("yyyy年MM月dd日");
                date3 = dt.ToString("MMdd");
                date4 = dt.ToString("MM月dd日");
                dayofweek = dt.ToString("ddd");

                filename = filename.Replace("%YEARDATETIME%", datetime1);
                filename = filename.Replace("%DATETIME%", datetime3);
                filename = filename.Replace("%YEARDATE%", date1);
                filename = filename.Replace("%DATE%", date3);

                filename = filename.Replace("%yeardatetime%", datetime2);
                filename = filename.Replace("%datetime%", datetime4);
                filename = filename.Replace("%yeardate%", date2);
                filename = filename.Replace("%date%", date4);

                filename = filename.Replace("%dayofweek%", dayofweek);
            }
            else
                filename = title;

            return filename;
        }

        public static string RemoveTimefee(string title)
        {
            title = title.Replace("(TimeFree)", "");

            return title;
        }

        public static string RemoveStationName(string title)
        {
            string tmpdate = "";
            var regDate = new Regex(@"^\[(?<station>.*?)\]", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            for (var match = regDate.Match(title); match.Success; match = match.NextMatch())
            {
                tmpdate = match.Groups["station"].Value;
            }

            if (!string.IsNullOrEmpty(tmpdate))
                title = title.Replace("[" + tmpdate + "]", "");

            return title;
        }
    }
}
