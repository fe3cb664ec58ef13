using CommandLine;
using CyviMex.Common;
using CyviMex.DB.Sqlite;
using CyviMex.Radio;
using CyviMex.RecRadio;
using CyviMex.UI.Pages.Radio;
using Microsoft.Win32.TaskScheduler;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Xunit;

namespace CyviMex.Tests
{
    /// <summary>
    /// The GUI's data paths that run without WPF, against the radio-server stand-in: what the
    /// station page, programme search, on-demand, NHK語学, SHOUTcast, recording, reservation and
    /// library pages read and do.
    /// </summary>
    public class GuiDataTests
    {
        [Fact]
        public async System.Threading.Tasks.Task RadikoAreaStationsAndGuide()
        {
            var radiko = new RadikoInfo();
            ListAreaInfo area = await radiko.getRadikoAriaInfo();
            Assert.Equal("JP13", area.Id);
            Assert.Equal("東京都", area.Name);
            Assert.Equal(47, radiko.getRadikoAllAriaInfo().Count);

            RadikoStationInfo stations = await radiko.getRadikoStationInfo("JP13");
            Assert.Equal("radiko", stations.Service);
            Assert.Equal(new[] { "TBS", "QRR", "LFR", "FMT", "JORF" }, stations.ID);
            Assert.Equal("TBSラジオ", stations.Name[0]);
            Assert.Equal("0", stations.AreaFree[4]);

            DateTime day = DateTime.Today.AddDays(-1);
            RadikoStation guide = Assert.Single(radiko.getStationProgramsV3("JP13", day, "TBS"));
            List<RadikoProgram> programs = guide.scd.programs.Single().program;
            Assert.Equal(24, programs.Count);
            Assert.Equal(day.AddHours(5), programs[0].startDateTime);
            Assert.Equal(day.AddHours(6), programs[0].endDateTime);
            Assert.Equal("TBSラジオ 05時の番組", programs[0].title);
            Assert.Equal("パーソナリティ05", programs[0].pfm);

            RadikoProgram now = await radiko.getRadikoProgramTitle("TBS", day.AddHours(29).AddMinutes(-1));
            Assert.Equal("TBSラジオ 28時の番組", now.title);
        }

        /// <summary>
        /// Programme search reads a week per station; a programme whose time-free use is barred
        /// (ts_in_ng 2) is not time-free, and every text field is set.
        /// </summary>
        [Fact]
        public async System.Threading.Tasks.Task RadikoWeeklyProgrammesForProgrammeSearch()
        {
            var station = new RadioStation { Id = "JORF", Name = "ラジオ日本", Service = "radiko" };
            List<RadioProgram> programs = await new RadikoInfo().getStationProgramsV3TaskAsync(station);

            Assert.Equal(14 * 24, programs.Count);
            Assert.All(programs, p =>
            {
                Assert.Same(station, p.Staion);
                Assert.False(p.IsTimeFree);
                Assert.NotNull(p.Subtitle);
                Assert.NotNull(p.Info);
                Assert.StartsWith("ラジオ日本", p.Title);
            });
            Assert.True(new RadikoInfo().getStationProgramsV3TaskAsync(new RadioStation { Id = "TBS", Name = "TBSラジオ" }).Result.All(p => p.IsTimeFree));
        }

        [Fact]
        public async System.Threading.Tasks.Task RadikoPremiumLoginAndStreams()
        {
            var radiko = new RadikoInfo();
            Assert.False(radiko.Login("premium@example.com", "wrong"));
            Assert.True(radiko.Login("premium@example.com", "premium-pass"));

            List<Dictionary<string, string>> urls = await radiko.getHlsUrlTaskAsync("ABC");
            Assert.Equal(new[] { "0", "1" }, urls.Select(u => u["areafree"]));
            Assert.All(urls, u => Assert.False(string.IsNullOrEmpty(u["token"])));
            radiko.LoginOut();
            Assert.False(radiko.Login("", ""));
        }

        /// <summary>
        /// Time-free save: the playlist API gives the chunk list and token, and the GUI's
        /// RadioRecorder downloads it with ffmpeg, reporting progress and the finished file. A
        /// failed sign-in gives no playlist, and a download ffmpeg can't open ends "canceled" with
        /// no file, so the queue adds nothing to the library.
        /// </summary>
        [Fact]
        public async System.Threading.Tasks.Task TimeFreeDownloadFromTheRecordingQueue()
        {
            CyviMex.Properties.Settings.Default.SaveDirectory = TestHost.NewFolder();
            DateTime end = DateTime.Now.AddMinutes(-3);
            string url = string.Format(new RadioRecorder().playlistApiUrl, "LFR", end.AddMinutes(-1).ToString("yyyyMMddHHmm00"), end.ToString("yyyyMMddHHmm00"));
            Dictionary<string, string> playlist = await new RadikoInfo().getTimefreePlaylistTaskAsync(url, "", "");
            Assert.Equal(url, playlist["playlistApiUrl"]);
            Assert.Matches(@"^https://radiko\.jp/v2/api/ts/chunklist/60\.m3u8$", playlist["playlistUrl"]);

            var states = new List<string>();
            string path = null;
            async System.Threading.Tasks.Task Download(DownloadRecordItem item)
            {
                states.Clear();
                var recorder = new RadioRecorder();
                recorder.RecordTimefreeprogressChanged += (i, state, size, time, bitrate, speed, file) => { lock (states) states.Add(state); path = file.Replace('\\', '/'); };
                await recorder.RecDownloadAsync(item);
            }
            await Download(new DownloadRecordItem { Service = "radiko", StationId = "LFR", StationName = "ニッポン放送", Title = "番組(TimeFree)", Pfm = "出演者",
                StartTime = end.AddMinutes(-1), EndTime = end, RecordingTime = DateTime.Now, FileUrl = playlist["playlistApiUrl"], authToken = playlist["authToken"], isTimeFree = true });

            Assert.Contains("recording", states);
            Assert.Equal("finished", states.Last());
            Assert.InRange(TestHost.Duration(path), 58, 64);
            Assert.Contains("artist=出演者", RecorderTests.Tags(path));

            Assert.Empty(await new RadikoInfo().getTimefreePlaylistTaskAsync(url, "premium@example.com", "wrong"));
            await Download(new DownloadRecordItem { Service = "radiko", StationId = "LFR", StationName = "ニッポン放送", Title = "失敗", RecordingTime = DateTime.Now, FileUrl = url, isTimeFree = true });

            Assert.Equal("canceled", states.Last());
            Assert.False(File.Exists(path));
        }

        /// <summary>
        /// A reservation becomes a RadioRecorder.exe command line: the password goes over
        /// re-encrypted so the recorder's key opens it, a weekly time-free booking repeats.
        /// </summary>
        [Fact]
        public void ReservationBecomesRecorderOptions()
        {
            CyviMex.Properties.Settings.Default.SaveDirectory = @"C:\rec";
            CyviMex.Properties.Settings.Default.radikoEmail = "premium@example.com";
            CyviMex.Properties.Settings.Default.radikoPass = EncryptDecryptString.EncryptString("premium-pass", "CyviMex.radikopass");
            var info = new RadioRecordingInfo
            {
                station = new RadioStation { Service = "radiko", Id = "TBS", Name = "TBSラジオ", isTimeFree = true },
                program = new RadioProgram { Title = "番組/第1回", Pfm = "出演者", Starttime = new DateTime(2024, 1, 5, 21, 0, 0), Endtime = new DateTime(2024, 1, 5, 22, 0, 0) },
                triggerType = TaskTriggerType.Weekly,
                doGetTitle = true,
                doCopy = true,
                copyPath = @"C:\copy",
                copyFormat = ".mp3"
            };
            string options = new RadioRecorder().MakeRecorderOptions(info);
            string[] args = System.Text.RegularExpressions.Regex.Matches(options, @"""((?:\\""|[^""])*)""|(\S+)")
                .Cast<System.Text.RegularExpressions.Match>().Select(m => m.Groups[1].Success ? m.Groups[1].Value.Replace("\\\"", "\"") : m.Groups[2].Value).ToArray();
            var opts = ((Parsed<RadioRacorderOptions>)Parser.Default.ParseArguments<RadioRacorderOptions>(args)).Value;

            Assert.Equal("radiko", opts.Service);
            Assert.Equal("TBS", opts.Channel);
            Assert.Equal(@"C:\rec\RADIO\[TBSラジオ]番組第1回.m4a", opts.OutputFile);
            Assert.True(opts.TimeFree && opts.Repeat && opts.GetTitle);
            Assert.Equal("20240105210000", opts.StartDateTime);
            Assert.Equal("20240105220000", opts.EndDateTime);
            Assert.Equal(@"C:\copy", opts.CopyPath);
            Assert.Equal(".mp3", opts.CopyFormat);
            Assert.Equal("出演者", opts.Pfm);
            Assert.Equal("premium@example.com", opts.User);
            Assert.Equal("premium-pass", EncryptDecryptString.DecryptString(opts.Pass, "RADIKO_PASS_KEY_PLACEHOLDER"));
        }

        /// <summary>
        /// A saved password does not open with the key written in the code alone; one saved with
        /// that key only, as before, still opens.
        /// </summary>
        [Fact]
        public void SavedPasswordNeedsTheUsersKey()
        {
            string saved = EncryptDecryptString.EncryptString("premium-pass", "CyviMex.radikopass");
            string withCodeKey = null;
            try { withCodeKey = System.Text.Encoding.UTF8.GetString(CodeKeyOnly(Convert.FromBase64String(saved), false)); }
            catch (System.Security.Cryptography.CryptographicException) { }
            Assert.NotEqual("premium-pass", withCodeKey);

            string old = Convert.ToBase64String(CodeKeyOnly(System.Text.Encoding.UTF8.GetBytes("premium-pass"), true));
            Assert.Equal("premium-pass", EncryptDecryptString.DecryptString(old, "CyviMex.radikopass"));
        }

        static byte[] CodeKeyOnly(byte[] data, bool encrypt)
        {
            var rijndael = new System.Security.Cryptography.RijndaelManaged();
            object[] keys = { "CyviMex.radikopass", rijndael.KeySize, null, rijndael.BlockSize, null };
            typeof(EncryptDecryptString).GetMethod("GenerateKeyFromPassword", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, keys);
            var transform = encrypt ? rijndael.CreateEncryptor((byte[])keys[2], (byte[])keys[4]) : rijndael.CreateDecryptor((byte[])keys[2], (byte[])keys[4]);
            return transform.TransformFinalBlock(data, 0, data.Length);
        }

        /// <summary>
        /// The reservation list reads back what the task description holds.
        /// </summary>
        [Fact]
        public void ReservationListReadsTheTaskDescription()
        {
            var info = new RadioRecordingInfo
            {
                station = new RadioStation { Service = "radiru", Id = "tokyo_fm", Name = "NHK-FM(東京)", Area = new RadioStationArea { Id = "tokyo", Name = "東京" } },
                program = new RadioProgram { Title = "クラシック", Pfm = "指揮者", Starttime = new DateTime(2024, 1, 5, 21, 0, 0), Endtime = new DateTime(2024, 1, 5, 22, 0, 0) },
                doGetTitle = true,
                doSuspend = true,
                copyPath = @"C:\copy",
                copyFormat = "copy"
            };
            var ts = new CyviMex.Common.TaskScheduler();
            string description = (string)typeof(CyviMex.Common.TaskScheduler).GetMethod("MakeRadioRecorderDescription", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(ts, new object[] { info, "20240105205900", 60 });

            RadioReserveItem item = RadioReserveItem.FromDescription(description);
            Assert.Equal("クラシック", item.Title);
            Assert.Equal("radiru", item.Service);
            Assert.Equal("tokyo", item.AreaId);
            Assert.Equal("tokyo_fm", item.StationId);
            Assert.Equal("NHK-FM(東京)", item.StationName);
            Assert.Equal(new DateTime(2024, 1, 5, 20, 59, 0), item.Starttime);
            Assert.Equal(new DateTime(2024, 1, 5, 22, 0, 0), item.Endtime);
            Assert.Equal("指揮者", item.Pfm);
            Assert.True(item.doGetTitle && item.doSuspend);
            Assert.False(item.doCopy || item.isTimeFree);
            Assert.Equal("copy", item.CopyFormat);
        }

        /// <summary>
        /// Task names and schedule texts of reservations, and the weekday shift when the margin
        /// moves a weekly start across midnight.
        /// </summary>
        [Fact]
        public void ReservationNamesSchedulesAndWeekdayShift()
        {
            var ts = new CyviMex.Common.TaskScheduler();
            var info = new RadioRecordingInfo
            {
                station = new RadioStation { Service = "radiko", Id = "TBS" },
                program = new RadioProgram { Title = "A_B C#" + new string('x', 80), Starttime = new DateTime(2024, 1, 5, 0, 0, 30), Endtime = new DateTime(2024, 1, 5, 1, 0, 0) }
            };
            Assert.Equal("radiko_TBS_ABC" + new string('x', 61) + "_202401050000_202401050100", ts.MakeRadioRecorderTaskName(info));

            Assert.Equal("１回", ts.GetTriggerTypeText(new TimeTrigger(DateTime.Now)));
            Assert.Equal("月金", ts.GetTriggerTypeText(new WeeklyTrigger(DaysOfTheWeek.Monday | DaysOfTheWeek.Friday)));
            Assert.Equal("月～日", ts.GetTriggerTypeText(new WeeklyTrigger(DaysOfTheWeek.AllDays)));

            Assert.Equal(DaysOfTheWeek.Saturday | DaysOfTheWeek.Sunday, ts.DisplaceDayOfWeek(DaysOfTheWeek.Sunday | DaysOfTheWeek.Monday));
            Assert.Equal(DaysOfTheWeek.Sunday, ts.DisplaceDayOfWeek(DaysOfTheWeek.Saturday, true));
            Assert.Equal(DaysOfTheWeek.AllDays, ts.DisplaceDayOfWeek(DaysOfTheWeek.AllDays));
        }

        [Fact]
        public void RadiruOnDemandLists()
        {
            var radiru = new RadiruInfo();
            List<RadiruOndemandProgram> programs = radiru.getOndemandProgramInfo();
            Assert.Equal(new[] { "音楽の泉", "ラジオ深夜便", "まいにちスペイン語", "基礎英語" }, programs.Select(p => p.program_name));
            Assert.Equal(3, radiru.getOndemandOnAirProgramInfo().Count);
            Assert.Equal(new[] { "まいにちスペイン語", "基礎英語" }, radiru.getOndemandGogakuProgramInfo().Select(p => p.program_name));

            RadiruOndemandProgramDetail detail = radiru.getOndemandProgramDetail(programs[0].detail_json);
            var files = detail.detail_list.Single().file_list;
            Assert.Equal(2, files.Count);
            Assert.Equal(1, TestHost.Duration(files[0].file_name) / 60, 0);
        }

        [Fact]
        public async System.Threading.Tasks.Task NhkGogakuLanguagesProgrammesAndBroadcasts()
        {
            var gogaku = new NHKGogaku();
            var langs = await gogaku.GetLangListAsync();
            Assert.Equal(new[] { "英語", "スペイン語" }, langs.Select(l => l.name));

            var programs = await gogaku.GetRadioProgramsAsync(new Uri(langs[0].url));
            Assert.Equal(new[] { "基礎英語", "ラジオ英会話" }, programs.Select(p => p.title));

            var broadcasts = await gogaku.GetBroadcastListAsync(new Uri(programs[0].url));
            Assert.Equal(3, broadcasts.Count);
            Assert.Equal(30, TestHost.Duration(broadcasts[0].hlsurl), 0);
        }

        /// <summary>
        /// SHOUTcast: genre → sub-genre → stations, and recording a station from the list
        /// until it is cancelled.
        /// </summary>
        [Fact]
        public async System.Threading.Tasks.Task ShoutcastDirectoryAndRecording()
        {
            var shoutcast = new CyviMex.Radio.Shoutcast();
            Assert.Equal(new[] { "Jazz", "Classical", "Pop" }, (await shoutcast.GetGenresSync()).Select(g => g.Name));
            Assert.Equal(new[] { "Bebop", "Swing" }, (await shoutcast.GetSubGenresSync("1")).Select(g => g.Name));
            Assert.Empty(await shoutcast.GetSubGenresSync("2"));
            var station = (await shoutcast.GetStationsSync("Bebop")).Single();
            Assert.Equal("Jazz FM Tokyo", station.Name);
            Assert.Equal("http://yp.shoutcast.com/sbin/tunein-station.m3u?id=1001", station.m3u);

            CyviMex.Properties.Settings.Default.SaveDirectory = TestHost.NewFolder();
            var recorder = new RadioRecorder();
            var item = new DownloadRecordItem { Service = "Shoutcast", StationId = "Shoutcast", StationName = "Shoutcast", Title = station.Name, FileUrl = station.Id, RecordingTime = DateTime.Now };
            string last = null, path = null;
            recorder.RecordTimefreeprogressChanged += (i, state, size, time, bitrate, speed, file) => { last = state; path = file.Replace('\\', '/'); };
            var recording = recorder.RecDownloadAsync(item);
            Thread.Sleep(6000);
            recorder.StopRecTimefree();
            await recording;
            Assert.Equal("canceled", last);
            Assert.True(TestHost.Duration(path) > 3);
        }

        /// <summary>
        /// The radio library page lists rows newest first and searches titles word by word.
        /// </summary>
        [Fact]
        public void LibraryPageQueries()
        {
            var library = new Library();
            foreach (string title in new[] { "[TBS]朝焼けの特番", "[QRR]夕焼けの特番" })
            {
                library.AddRadio(new Library.RadioLibraryDBItem { title = title, service = "radiko", filepath = "/x/" + title, startDt = DateTime.Now, onairtime = DateTime.Now, duration = "00:10:00" });
                Thread.Sleep(1100);
            }
            DataView all = library.GetAllMedia("RADIO");
            Assert.Equal("[QRR]夕焼けの特番", all[0]["title"]);
            DataView found = library.SearchMediaByKeyword("RADIO", "朝焼け　特番", 3);
            Assert.Equal(new[] { "[TBS]朝焼けの特番" }, found.Cast<DataRowView>().Select(r => (string)r["title"]));
        }
    }
}
