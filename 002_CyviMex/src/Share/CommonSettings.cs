using System;
using System.IO;
using System.Text;
using System.Xml.Serialization;

namespace CyviMex.Share
{
    /// <summary>
    /// 共通設定コンフィグクラス（%LOCALAPPDATA%\CyviMex\common.config）。ConvertSettings と同じ読み書き。
    /// </summary>
    public class CommonSettings
    {
        private static string settingFileName = "common.config";

        [NonSerialized]
        private CommonSettings _instance;

        [XmlIgnore]
        public CommonSettings Instance
        {
            get
            {
                if (this._instance == null)
                {
                    this._instance = new CommonSettings();
                }
                return this._instance;
            }
            set
            {
                this._instance = value;
            }
        }

        public string GetSettingPath()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), @"CyviMex\" + settingFileName);
        }

        /// <summary>
        /// ファイルが無いか読めなければ、既定値で書き直す
        /// </summary>
        public void LoadFromXmlFile()
        {
            string filePath = GetSettingPath();
            if (!File.Exists(filePath))
            {
                this.SaveToXmlFile();
            }
            try
            {
                using (StreamReader streamReader = new StreamReader(filePath, Encoding.UTF8))
                {
                    XmlSerializer xmlSerializer = new XmlSerializer(typeof(CommonSettings));
                    this.Instance = (CommonSettings)xmlSerializer.Deserialize(streamReader);
                }
            }
            catch (InvalidOperationException)
            {
                this.SaveToXmlFile();
            }
        }

        public void SaveToXmlFile()
        {
            string filePath = GetSettingPath();
            Directory.CreateDirectory(Path.GetDirectoryName(filePath));
            using (StreamWriter wr = new StreamWriter(filePath, false, Encoding.UTF8))
            {
                XmlSerializer serializer = new XmlSerializer(typeof(CommonSettings));
                serializer.Serialize(wr, this.Instance);
            }
        }
    }
}
