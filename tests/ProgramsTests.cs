using CommandLine;
using CyviMex.RecRadio;
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Xunit;

namespace CyviMex.Tests
{
    /// <summary>
    /// RadioRecorderLauncher.exe, AddFile2iTunes.exe and what follows a recording.
    /// </summary>
    public class ProgramsTests
    {
        private static string ArgumentLine(params string[] args)
        {
            var opts = ((Parsed<RadioRacorderOptions>)Parser.Default.ParseArguments<RadioRacorderOptions>(args)).Value;
            MethodInfo setArgumentLine = typeof(CyviMex.RadioRecorderLauncher.Program).GetMethod("setArgumentLine", BindingFlags.NonPublic | BindingFlags.Static);
            return (string)setArgumentLine.Invoke(null, new object[] { opts });
        }

        /// <summary>
        /// Every option is passed on, quoted so that quotes and trailing backslashes survive.
        /// </summary>
        [Fact]
        public void LauncherPassesEveryOptionOn()
        {
            string line = ArgumentLine("-s", "radiko", "-c", "TBS", "--timefree", "--sdt", "20240105210000", "--edt", "20240105220000", "--repeat",
                "--gettitle", "--pfm", "a\"b", "-u", "u@example.com", "-p", "pw", "--cp", @"C:\copy\", "--cpf", ".mp3", "--addiTunes",
                "-o", @"C:\rec\x.m4a", "--removeStationNameText", "--removeTimeFreeText", "--suspend", "--smargin", "60");

            Assert.Equal("-s \"radiko\" -c \"TBS\" --timefree --sdt \"20240105210000\" --edt \"20240105220000\" --pfm \"a\\\"b\" --repeat --gettitle "
                + "--smargin \"60\" -u \"u@example.com\" -p \"pw\" --cp \"C:\\copy\\\\\" --cpf \".mp3\" --addiTunes -o \"C:\\rec\\x.m4a\" "
                + "--removeStationNameText --removeTimeFreeText --suspend ", line);
            Assert.Equal("", ArgumentLine());
        }

        /// <summary>
        /// The launcher runs the recorder and waits; when the launcher is killed the recorder
        /// stops and finishes the recording.
        /// </summary>
        [Fact]
        public void KillingTheLauncherFinishesTheRecording()
        {
            string dir = TestHost.NewFolder();
            var launcher = TestHost.Start("RadioRecorderLauncher.exe", new[] { "-s", "ottava", "-c", "x", "-o", Path.Combine(dir, "l.m4a") });
            Thread.Sleep(10000);
            Assert.False(launcher.HasExited);
            launcher.Kill();

            for (int i = 0; i < 60 && TestHost.Query("SELECT * FROM RADIO WHERE filepath LIKE @p0", dir + "%").Count == 0; i++)
            {
                Thread.Sleep(500);
            }
            Assert.True(TestHost.Duration(TestHost.Recording(dir).FullName) > 5);
            Assert.Equal("ottava", TestHost.LibraryRow(dir)["service"]);
        }

        /// <summary>
        /// --addiTunes hands the recording to AddFile2iTunes.exe beside the recorder (replaced
        /// here by a script that notes its arguments, since the real one needs WPF).
        /// </summary>
        [Fact]
        public void AddiTunesStartsAddFile2iTunesWithTheFile()
        {
            string bin = TestHost.NewFolder();
            RecorderTests.Shell("cp -a " + TestHost.Quote(TestHost.Bin) + "/. " + TestHost.Quote(bin));
            string noted = Path.Combine(bin, "added.txt");
            File.WriteAllText(Path.Combine(bin, "AddFile2iTunes.exe"), "#!/bin/sh\nprintf '%s\\n' \"$@\" >> '" + noted + "'\n");
            RecorderTests.Shell("chmod +x " + TestHost.Quote(Path.Combine(bin, "AddFile2iTunes.exe")));
            string dir = TestHost.NewFolder();

            var p = new System.Diagnostics.ProcessStartInfo("mono", TestHost.Quote(Path.Combine(bin, "RadioRecorder.exe")) + " -s ottava -c x --addiTunes -o " + TestHost.Quote(Path.Combine(dir, "i.m4a")))
            {
                UseShellExecute = false
            };
            var process = System.Diagnostics.Process.Start(p);
            Thread.Sleep(8000);
            TestHost.Signal(process.Id, "INT");
            Assert.True(process.WaitForExit(60000));
            for (int i = 0; i < 20 && !File.Exists(noted); i++) Thread.Sleep(250);

            string file = TestHost.Recording(dir).FullName;
            Assert.Equal(file, File.ReadAllText(noted).Trim().Replace('\\', '/'));
        }

        /// <summary>
        /// AddFile2iTunes adds the file to the iTunes library (here the iTunesLib stand-in's list);
        /// a file iTunes cannot add fails, which the program reports in its error box.
        /// </summary>
        [Fact]
        public void AddFile2iTunesAddsTheFileToTheLibrary()
        {
            string file = Path.Combine(TestHost.NewFolder(), "曲.mp3");
            File.WriteAllText(file, "x");
            using (var itunes = new CyviMex.AddFile2iTunes.iTunes())
            {
                itunes.AddFile(file);
                Assert.Throws<FileNotFoundException>(() => itunes.AddFile(file + ".missing"));
            }
            Assert.Contains(file, File.ReadAllLines(iTunesLib.IITLibraryPlaylist.LibraryFile));
        }

        /// <summary>
        /// The streamlink wrapper AmebaRadio records through, run on the stand-in's HLS stream:
        /// it records until RecStop.
        /// </summary>
        [Fact]
        public void StreamlinkRecordsUntilStopped()
        {
            string ts = Path.Combine(TestHost.NewFolder(), "a.ts");
            var sl = new CyviMex.Common.streamlink { url = "https://icraft.hs.llnwd.net/agqr10/aandg1.m3u8" };
            var recording = new Thread(() => sl.RecRadio(ts));
            recording.Start();
            Thread.Sleep(8000);
            sl.RecStop();
            Assert.True(recording.Join(10000));
            Assert.True(TestHost.Duration(ts) > 2);
        }
    }
}
