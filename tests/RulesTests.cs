using CyviMex.Common;
using CyviMex.DB.Sqlite;
using CyviMex.Share;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using Xunit;

namespace CyviMex.Tests
{
    /// <summary>
    /// Rules the recording jobs rest on: the schema upgrade, tag options, file names, joining
    /// pieces.
    /// </summary>
    public class RulesTests
    {
        /// <summary>
        /// A library of an older schema gets the columns InitializeDb's tables have; its rows stay
        /// and the recorder's insert then works. A missing file is left alone.
        /// </summary>
        [Fact]
        public void UpdateDbBringsAnOlderLibraryToTheCurrentSchema()
        {
            string db = Constants.DbFileLibrary;
            string saved = db + ".saved";
            File.Move(db, saved);
            try
            {
                new UpdateDb().UpdateDatabase();
                Assert.False(File.Exists(db));

                using (var cn = new SQLiteConnection("Data Source=" + db + ";Version=3;"))
                {
                    cn.Open();
                    using (var cmd = cn.CreateCommand())
                    {
                        cmd.CommandText = "create table RADIO(id INTEGER PRIMARY KEY AUTOINCREMENT, filepath TEXT, title TEXT, timestamp TIMESTAMP);"
                            + "create table NOTIFICATION(id INTEGER PRIMARY KEY AUTOINCREMENT, title TEXT, msg TEXT, timestamp TIMESTAMP);"
                            + "insert into RADIO(filepath, title) values ('/old.m4a', 'old')";
                        cmd.ExecuteNonQuery();
                    }
                }
                var update = new UpdateDb();
                update.UpdateDatabase();

                Assert.Equal(UpdateDb.CurrentVersion, update.GetDatabaseVersion());
                var init = new InitializeDb();
                foreach (string column in new[] { "service", "station", "duration", "isPlay", "pfm", "extra", "onairtime" })
                {
                    Assert.True(init.IsExsitColumn("RADIO", column), column);
                }
                Assert.True(init.IsExsitColumn("NOTIFICATION", "isImportant"));
                new Library().AddRadio(new Library.RadioLibraryDBItem { title = "new", filepath = "/new.m4a", service = "radiko", pfm = "p", startDt = System.DateTime.Now, onairtime = System.DateTime.Now });
                Assert.Equal(new[] { "old", "new" }, TestHost.Query("SELECT title FROM RADIO ORDER BY id").Select(r => (string)r["title"]));
            }
            finally
            {
                File.Delete(db);
                File.Move(saved, db);
            }
        }

        /// <summary>
        /// Tag options start with a space, leave out empty values, keep quotes and backslashes
        /// inside one argument, and are left out when tag writing is switched off; a broken
        /// convert.config is rewritten with the defaults.
        /// </summary>
        [Fact]
        public void Id3OptionsQuoteValuesAndFollowTheSetting()
        {
            string options = ID3.GetRadioFfmpegOptions("Say \"hi\" C:\\", "局", "", new System.DateTime(2024, 1, 5, 21, 0, 0));
            Assert.Equal(" -metadata \"title=Say \\\"hi\\\" C:\\\\\" -metadata \"album=局\" -metadata \"album_artist=局\" -metadata \"date=2024-01-05\" -metadata \"genre=Radio\"", options);

            var settings = new ConvertSettings();
            Directory.CreateDirectory(Path.GetDirectoryName(settings.GetSettingPath()));
            File.WriteAllText(settings.GetSettingPath(), "broken");
            settings.LoadFromXmlFile();
            Assert.Contains("<RadioAddID3>", File.ReadAllText(settings.GetSettingPath()));
            settings.Instance.RadioAddID3 = false;
            settings.SaveToXmlFile();
            try
            {
                Assert.Equal("", ID3.GetRadioFfmpegOptions("t", "s", "p", System.DateTime.Now));
            }
            finally
            {
                settings.Instance.RadioAddID3 = true;
                settings.SaveToXmlFile();
            }
        }

        [Fact]
        public void RenameKeepsExistingFiles()
        {
            string dir = TestHost.NewFolder();
            string path = Path.Combine(dir, "a.m4a");
            Assert.Equal(path, CyviMex.RecRadio.Common.Rename.RenameIfFileExist(path));
            File.WriteAllText(path, "");
            File.WriteAllText(Path.Combine(dir, "a(2).m4a"), "");
            Assert.Equal(Path.Combine(dir, "a(3).m4a"), CyviMex.RecRadio.Common.Rename.RenameIfFileExist(path));
        }

        /// <summary>
        /// The pieces of a recording that restarted are joined with three seconds of silence
        /// between them.
        /// </summary>
        [Fact]
        public void ConcatAudioJoinsPiecesWithSilence()
        {
            string dir = TestHost.NewFolder();
            var pieces = new List<string>();
            for (int i = 1; i <= 2; i++)
            {
                string piece = Path.Combine(dir, "p_" + i + ".m4a");
                RecorderTests.Shell("ffmpeg -v error -f lavfi -i sine=d=" + (i * 2) + " -ac 2 -ar 44100 -c:a aac -y " + TestHost.Quote(piece));
                pieces.Add(piece);
            }
            string joined = Path.Combine(dir, "p(@2).m4a");
            new FfmpegController().ConcatAudio(joined, pieces);
            Assert.InRange(TestHost.Duration(joined), 8.8, 9.3);
        }

        /// <summary>
        /// The frame size comes from the video stream line, past the codec tag written before it.
        /// </summary>
        [Fact]
        public void VideoInfoReadsTheFrameSize()
        {
            string video = Path.Combine(TestHost.NewFolder(), "v.mp4");
            RecorderTests.Shell("ffmpeg -v error -f lavfi -i testsrc=size=320x240:d=1 -c:v mpeg4 -y " + TestHost.Quote(video));
            var info = new FfmpegController().GetVideoInfo(video);
            Assert.Equal(320, info.width);
            Assert.Equal(240, info.height);
        }
    }
}
