using System;
using System.Globalization;
using System.IO;
using System.Linq;
using Xunit;

namespace CyviMex.Tests
{
    /// <summary>
    /// RadioRecorder.exe recording from the radio-server stand-in, run as its users run it.
    /// </summary>
    public class RecorderTests
    {
        /// <summary>
        /// Each live service records until Ctrl+C; the file, its library row (with the duration)
        /// and the notification follow. Shoutcast and ASX stop by killing ffmpeg, which loses what
        /// it has not yet written, so they record longer.
        /// </summary>
        [Theory]
        [InlineData("listenradio", "30058", ".m4a", 10)]
        [InlineData("ag", "ag", ".m4a", 10)]
        [InlineData("communityfm", "CFM101", ".mp3", 10)]
        [InlineData("communityfm", "fmblueshonan", ".m4a", 10)]
        [InlineData("suono", "suono", ".m4a", 10)]
        [InlineData("ottava", "ottava", ".m4a", 10)]
        [InlineData("backstageCafe", "backstageCafe", ".m4a", 10)]
        [InlineData("FmSetagaya", "FmSetagaya", ".m4a", 10)]
        [InlineData("WREP", "WREP", ".mp3", 10)]
        [InlineData("ShibuyaCrossFM", "ShibuyaCrossFM", ".m4a", 10)]
        [InlineData("nonstopcasiopea", "nonstopcasiopea", ".mp3", 10)]
        [InlineData("shoutcast", "1001", ".mp3", 25)]
        [InlineData("asx", "http://localhost/station.asx", ".mp3", 25)]
        [InlineData("capture", "capture", ".m4a", 6)]
        public void LiveServiceRecordsUntilCtrlC(string service, string channel, string ext, int seconds)
        {
            string dir = TestHost.NewFolder();
            string title = "[局]" + service + "-" + System.Text.RegularExpressions.Regex.Replace(channel, "[^A-Za-z0-9]", "");
            var run = TestHost.Recorder(seconds, "-s", service, "-c", channel, "-o", Path.Combine(dir, title + ext));

            FileInfo file = TestHost.Recording(dir);
            Assert.StartsWith(title + "_", file.Name);
            Assert.True(TestHost.Duration(file.FullName) > 2, run.Output);
            var row = TestHost.LibraryRow(dir);
            Assert.Equal(service, row["service"]);
            Assert.Equal(channel, row["station"]);
            Assert.Equal(title, row["title"]);
            Assert.Matches(@"^00:00:\d\d$", (string)row["duration"]);
            Assert.Equal(1, TestHost.Notifications("「" + title + "」の録音が終了しました。"));
        }

        /// <summary>
        /// --gettitle names the recording after the programme the station's guide lists now.
        /// </summary>
        [Theory]
        [InlineData("listenradio", "30058", "ミュージックバード", 5)]
        [InlineData("ag", "ag", "超A&G+", 0)]
        public void GettitleNamesTheFileAfterTheGuide(string service, string channel, string name, int firstHour)
        {
            string dir = TestHost.NewFolder();
            DateTime start = DateTime.Now;
            TestHost.Recorder(10, "-s", service, "-c", channel, "--gettitle", "-o", Path.Combine(dir, "[局]x.m4a"));

            int hour = start.Hour < firstHour ? start.Hour + 24 : start.Hour;
            string title = string.Format("[局]{0} {1:00}時の番組", name, hour);
            Assert.StartsWith(title + "_", TestHost.Recording(dir).Name);
            Assert.Equal(title, TestHost.LibraryRow(dir)["title"]);
        }

        [Fact]
        public void JcbaRecordsOpusFromTheWebSocket()
        {
            string dir = TestHost.NewFolder();
            var run = TestHost.Recorder(10, "-s", "jcba", "-c", "fmkaruizawa", "-o", Path.Combine(dir, "jcba.opus"));

            FileInfo file = TestHost.Recording(dir);
            Assert.True(TestHost.Duration(file.FullName) > 5, run.Output);
            Assert.Equal("jcba", TestHost.LibraryRow(dir)["service"]);
        }

        [Fact]
        public void ParentExitStopsTheRecording()
        {
            var parent = System.Diagnostics.Process.Start("sleep", "8");
            string dir = TestHost.NewFolder();
            var run = TestHost.Recorder(-1, "-s", "ottava", "-c", "ottava", "-o", Path.Combine(dir, "p.m4a"), "-i", parent.Id.ToString());

            Assert.Equal(0, run.ExitCode);
            Assert.True(TestHost.Duration(TestHost.Recording(dir).FullName) > 3);
            Assert.Single(TestHost.Query("SELECT * FROM RADIO WHERE filepath LIKE @p0", dir + "%"));
        }

        [Fact]
        public void RadikoLiveWithTitleFromTheGuide()
        {
            string dir = TestHost.NewFolder();
            DateTime start = DateTime.Now;
            TestHost.Recorder(10, "-s", "radiko", "-c", "TBS", "--gettitle", "-o", Path.Combine(dir, "[TBSラジオ]番組.m4a"));

            int hour = start.Hour < 5 ? start.Hour + 24 : start.Hour;
            string title = string.Format("TBSラジオ {0:00}時の番組", hour);
            Assert.StartsWith(title + "_", TestHost.Recording(dir).Name);
            var row = TestHost.LibraryRow(dir);
            Assert.Equal("[TBSラジオ]" + title, row["title"]);
            Assert.Equal(string.Format("パーソナリティ{0:00}", hour), row["pfm"]);
        }

        /// <summary>
        /// A station of another area plays only for a signed-in premium member.
        /// </summary>
        [Fact]
        public void RadikoOtherAreaNeedsPremiumLogin()
        {
            string member = TestHost.NewFolder();
            string guest = TestHost.NewFolder();
            TestHost.Recorder(10, "-s", "radiko", "-c", "ABC", "-u", "premium@example.com", "-p", TestHost.RecorderPassword("premium-pass"), "-o", Path.Combine(member, "[ABC]p.m4a"));
            TestHost.Recorder(6, "-s", "radiko", "-c", "ABC", "-o", Path.Combine(guest, "[ABC]g.m4a"));

            Assert.True(TestHost.Duration(TestHost.Recording(member).FullName) > 3);
            Assert.Empty(Directory.GetFiles(guest));
            Assert.Equal(1, TestHost.Notifications("「[ABC]g」のライブラリに登録出来ませんでした。"));
        }

        [Fact]
        public void RadikoTimeFreeDownloadsTheWindowAndEnds()
        {
            string dir = TestHost.NewFolder();
            DateTime end = DateTime.Now.AddMinutes(-2);
            string sdt = end.AddMinutes(-1).ToString("yyyyMMddHHmm00"), edt = end.ToString("yyyyMMddHHmm00");
            var run = TestHost.Recorder(-1, "-s", "radiko", "-c", "TBS", "--timefree", "--sdt", sdt, "--edt", edt, "--pfm", "出演者", "-o", Path.Combine(dir, "[TBSラジオ]tf.m4a"));

            Assert.Equal(0, run.ExitCode);
            FileInfo file = TestHost.Recording(dir);
            Assert.Equal("[TBSラジオ]tf(TimeFree)_" + sdt + ".m4a", file.Name);
            Assert.InRange(TestHost.Duration(file.FullName), 58, 64);
            var row = TestHost.LibraryRow(dir);
            Assert.Equal("[TBSラジオ]tf(TimeFree)", row["title"]);
            Assert.Equal(DateTime.ParseExact(sdt, "yyyyMMddHHmmss", CultureInfo.InvariantCulture), Convert.ToDateTime(row["onairtime"]));
        }

        /// <summary>
        /// --repeat moves the window to today; --gettitle names it after today's programme and
        /// gives the recorder the guide's performer.
        /// </summary>
        [Fact]
        public void RadikoTimeFreeRepeatTakesTodaysProgramme()
        {
            string dir = TestHost.NewFolder();
            DateTime end = DateTime.Now.AddMinutes(-2);
            string sdt = end.AddDays(-3).AddMinutes(-1).ToString("yyyyMMddHHmm00"), edt = end.AddDays(-3).ToString("yyyyMMddHHmm00");
            TestHost.Recorder(-1, "-s", "radiko", "-c", "QRR", "--timefree", "--repeat", "--gettitle", "--sdt", sdt, "--edt", edt, "-o", Path.Combine(dir, "[文化放送]x.m4a"));

            DateTime start = end.AddMinutes(-1);
            int hour = start.Hour < 5 ? start.Hour + 24 : start.Hour;
            FileInfo file = TestHost.Recording(dir);
            Assert.Equal(string.Format("[文化放送]文化放送 {0:00}時の番組(TimeFree)_{1:yyyyMMddHHmm}00.m4a", hour, start), file.Name);
            string tags = Tags(file.FullName);
            Assert.Contains(string.Format("artist=パーソナリティ{0:00}", hour), tags);
        }

        /// <summary>
        /// A wrong premium password shows the login error; once it is dismissed the run ends
        /// without a recording and with the error notification.
        /// </summary>
        [Fact]
        public void RadikoWrongPasswordEndsInTheLoginError()
        {
            string dir = TestHost.NewFolder();
            DateTime end = DateTime.Now.AddMinutes(-2);
            var p = TestHost.Start("RadioRecorder.exe", new[] { "-s", "radiko", "-c", "TBS", "--timefree", "--sdt", end.AddMinutes(-1).ToString("yyyyMMddHHmm00"), "--edt", end.ToString("yyyyMMddHHmm00"),
                "-u", "premium@example.com", "-p", TestHost.RecorderPassword("wrong"), "-o", Path.Combine(dir, "w.m4a") });

            PressReturn(WaitForWindow("らじれこ 録音エラー"));
            var run = TestHost.Finish(p, 30);

            Assert.Contains("radiko.jpプレミアムアカウントのログインに失敗しました。", run.Output);
            Assert.Empty(Directory.GetFiles(dir));
            Assert.Equal(1, TestHost.Notifications("「w(TimeFree)」のライブラリに登録出来ませんでした。"));
        }

        [Fact]
        public void RadiruRecordsTwoChannelsWithGuideTitles()
        {
            string tokyo = TestHost.NewFolder();
            string osaka = TestHost.NewFolder();
            DateTime start = DateTime.Now;
            TestHost.Recorder(10, "-s", "radiru", "-c", "tokyo_r1", "-o", Path.Combine(tokyo, "[NHKラジオ第1]r1.m4a"));
            TestHost.Recorder(10, "-s", "radiru", "-c", "osaka_fm", "--gettitle", "-o", Path.Combine(osaka, "[NHK-FM]fm.m4a"));

            Assert.StartsWith("[NHKラジオ第1]r1_", TestHost.Recording(tokyo).Name);
            string title = string.Format("[NHK-FM]NHK-FM {0:00}時の番組", start.Hour);
            Assert.StartsWith(title + "_", TestHost.Recording(osaka).Name);
            Assert.Equal(title, TestHost.LibraryRow(osaka)["title"]);
            Assert.Contains(string.Format("artist=パーソナリティ{0:00}", start.Hour), Tags(TestHost.Recording(osaka).FullName));
        }

        [Fact]
        public void RadiruChannelWithoutAreaEndsWithoutRecording()
        {
            string dir = TestHost.NewFolder();
            var run = TestHost.Recorder(4, "-s", "radiru", "-c", "r1", "--gettitle", "-o", Path.Combine(dir, "x.m4a"));

            Assert.Contains("Index was outside the bounds of the array.", run.Output);
            Assert.Empty(Directory.GetFiles(dir));
        }

        /// <summary>
        /// A SHOUTcast id the directory doesn't know ends the run at once, with no file and the
        /// library's failure notification.
        /// </summary>
        [Fact]
        public void ShoutcastUnknownStationEndsWithTheFailureNotice()
        {
            string dir = TestHost.NewFolder();
            var run = TestHost.Recorder(20, "-s", "shoutcast", "-c", "99999", "-o", Path.Combine(dir, "unknown.mp3"));

            Assert.Contains("Invalid URI", run.Output);
            Assert.Empty(Directory.GetFiles(dir));
            Assert.Equal(1, TestHost.Notifications("「unknown」のライブラリに登録出来ませんでした。"));
        }

        /// <summary>
        /// A ListenRadio channel with no stream starts no ffmpeg and retries each second; Ctrl+C
        /// still ends the run, with no file.
        /// </summary>
        [Fact]
        public void ListenRadioUnknownChannelStopsOnCtrlC()
        {
            string dir = TestHost.NewFolder();
            var run = TestHost.Recorder(4, "-s", "listenradio", "-c", "99999", "-o", Path.Combine(dir, "none.m4a"));

            Assert.Contains("No StreamUrl", run.Output);
            Assert.Empty(Directory.GetFiles(dir));
        }

        /// <summary>
        /// --cp copies (copy) or converts (an extension) into the folder under the name pattern
        /// of convert.config (%TITLE%_%YEARDATETIME%), with the station name removed on request.
        /// </summary>
        [Fact]
        public void CopyAfterRecordingByFormat()
        {
            string dir = TestHost.NewFolder();
            string copies = Path.Combine(dir, "copies");
            string mp3s = Path.Combine(dir, "mp3");
            TestHost.Recorder(8, "-s", "ottava", "-c", "x", "--cp", copies, "--cpf", "copy", "--removeStationNameText", "-o", Path.Combine(dir, "rec", "[OTTAVA]朝.m4a"));
            TestHost.Recorder(8, "-s", "ottava", "-c", "x", "--cp", mp3s, "--cpf", ".mp3", "--pfm", "指揮者", "-o", Path.Combine(dir, "rec2", "[OTTAVA]夜.m4a"));

            FileInfo copy = TestHost.Recording(copies);
            Assert.Matches(@"^朝_\d{12}\.m4a$", copy.Name);
            Assert.Equal(TestHost.Recording(Path.Combine(dir, "rec")).Length, copy.Length);
            FileInfo mp3 = TestHost.Recording(mp3s);
            Assert.Matches(@"^\[OTTAVA\]夜_\d{12}\.mp3$", mp3.Name);
            string tags = Tags(mp3.FullName);
            Assert.Contains("codec_name=mp3", tags);
            Assert.Contains("album=OTTAVA", tags);
            Assert.Contains("artist=指揮者", tags);
            Assert.Equal(2, TestHost.Notifications("のコピーが終了しました。"));
        }

        [Fact]
        public void SuspendAsksFirstAndYesCancelsTheSleep()
        {
            string dir = TestHost.NewFolder();
            var p = TestHost.Start("RadioRecorder.exe", new[] { "-s", "ottava", "-c", "x", "--suspend", "-o", Path.Combine(dir, "s.m4a") });
            System.Threading.Thread.Sleep(6000);
            TestHost.Signal(p.Id, "INT");

            string window = WaitForWindow("らじれこ");
            Assert.False(p.HasExited);
            PressReturn(window);
            var run = TestHost.Finish(p, 15);
            Assert.Equal(0, run.ExitCode);
            Assert.Single(Directory.GetFiles(dir));
        }

        /// <summary>
        /// The id of the top-level window with this title, waiting up to 20 s for it.
        /// </summary>
        internal static string WaitForWindow(string title)
        {
            for (int i = 0; i < 40; i++)
            {
                string line = Shell("xwininfo -root -tree").Split('\n').FirstOrDefault(l => l.Contains("\"" + title + "\""));
                if (line != null) return line.Trim().Split(' ')[0];
                System.Threading.Thread.Sleep(500);
            }
            throw new Xunit.Sdk.XunitException("no window " + title);
        }

        internal static void PressReturn(string window)
        {
            Shell("xdotool key --window " + window + " Return");
        }

        internal static string Shell(string command)
        {
            var p = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("sh", "-c " + TestHost.Quote(command))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            });
            string text = p.StandardOutput.ReadToEnd();
            p.WaitForExit();
            return text;
        }

        internal static string Tags(string file)
        {
            return Shell("ffprobe -v error -show_entries format_tags:stream=codec_name -of default=nw=1 " + TestHost.Quote(file)).Replace("TAG:", "");
        }
    }
}
