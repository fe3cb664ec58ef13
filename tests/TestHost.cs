using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CyviMex.Tests
{
    /// <summary>
    /// Runs the programs in bin/ the way their users do (tests/run.sh provides the radio-server
    /// stand-in, the X display and fresh %LOCALAPPDATA% and %TEMP% folders), and reads what they
    /// leave behind in library.db.
    /// </summary>
    static class TestHost
    {
        public static readonly string Bin = Path.GetDirectoryName(typeof(TestHost).Assembly.Location);

        static TestHost()
        {
            // The GUI creates its folder and the database when it starts; the tests do it the same way.
            Directory.CreateDirectory(CyviMex.Common.Constants.PathAppDataFolder);
            new CyviMex.DB.Sqlite.InitializeDb().Start();
        }

        public static string NewFolder()
        {
            string dir = Path.Combine(Path.GetTempPath(), "t" + Guid.NewGuid().ToString("N").Substring(0, 8));
            Directory.CreateDirectory(dir);
            return dir;
        }

        public class Run
        {
            public int ExitCode;
            public string Output;
            public Process Process;
        }

        public static Process Start(string exe, IEnumerable<string> args)
        {
            var psi = new ProcessStartInfo("mono", "--debug " + Quote(Path.Combine(Bin, exe)) + " " + string.Join(" ", args.Select(Quote)))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                RedirectStandardInput = true
            };
            var process = Process.Start(psi);
            var output = new StringBuilder();
            process.OutputDataReceived += (s, e) => { lock (output) output.AppendLine(e.Data); };
            process.ErrorDataReceived += (s, e) => { lock (output) output.AppendLine(e.Data); };
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            outputs[process] = output;
            return process;
        }

        private static readonly Dictionary<Process, StringBuilder> outputs = new Dictionary<Process, StringBuilder>();

        /// <summary>
        /// Starts the recorder, sends Ctrl+C (SIGINT) the given seconds (none if negative) after
        /// its first progress line (or 30 s after the start if none comes), and waits for it to end.
        /// </summary>
        public static Run Recorder(int stopAfterSeconds, params string[] args)
        {
            Process p = Start("RadioRecorder.exe", args);
            if (stopAfterSeconds >= 0)
            {
                var started = Stopwatch.StartNew();
                while (started.Elapsed.TotalSeconds < 30 && !p.HasExited)
                {
                    lock (outputs[p]) if (System.Text.RegularExpressions.Regex.IsMatch(outputs[p].ToString(), @"^\d\d:\d\d:\d\d\r?$", System.Text.RegularExpressions.RegexOptions.Multiline)) break;
                    Thread.Sleep(200);
                }
                if (p.WaitForExit(stopAfterSeconds * 1000))
                {
                    return Finish(p, 0);
                }
                Signal(p.Id, "INT");
            }
            return Finish(p, 120);
        }

        public static Run Finish(Process p, int timeoutSeconds)
        {
            bool exited = p.WaitForExit(timeoutSeconds * 1000);
            if (!exited)
            {
                p.Kill();
                p.WaitForExit();
            }
            p.WaitForExit();
            string output;
            lock (outputs[p]) output = outputs[p].ToString();
            Assert.True(exited, "the program did not end:\n" + output);
            return new Run { ExitCode = p.ExitCode, Output = output, Process = p };
        }

        public static void Signal(int pid, string signal)
        {
            Process.Start("kill", "-" + signal + " " + pid).WaitForExit();
        }

        public static string Quote(string arg)
        {
            return "\"" + arg.Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("$", "\\$").Replace("`", "\\`") + "\"";
        }

        /// <summary>
        /// The file the recorder wrote into dir (the recorder names it itself).
        /// </summary>
        public static FileInfo Recording(string dir, string pattern = "*")
        {
            FileInfo[] files = new DirectoryInfo(dir).GetFiles(pattern);
            Assert.True(files.Length == 1, "recordings in " + dir + ": " + string.Join(", ", files.Select(f => f.Name)));
            return files[0];
        }

        public static List<Dictionary<string, object>> Query(string sql, params object[] values)
        {
            var rows = new List<Dictionary<string, object>>();
            using (var cn = new SQLiteConnection("Data Source=" + CyviMex.Common.Constants.DbFileLibrary + ";Version=3;"))
            {
                cn.Open();
                using (var cmd = cn.CreateCommand())
                {
                    cmd.CommandText = sql;
                    for (int i = 0; i < values.Length; i++) cmd.Parameters.AddWithValue("@p" + i, values[i]);
                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            var row = new Dictionary<string, object>();
                            for (int i = 0; i < reader.FieldCount; i++) row[reader.GetName(i)] = reader.GetValue(i);
                            rows.Add(row);
                        }
                    }
                }
            }
            return rows;
        }

        /// <summary>
        /// The library row of a recording made into dir.
        /// </summary>
        public static Dictionary<string, object> LibraryRow(string dir)
        {
            var rows = Query("SELECT * FROM RADIO WHERE filepath LIKE @p0", dir + "%");
            Assert.Single(rows);
            return rows[0];
        }

        public static int Notifications(string msgPart)
        {
            return Query("SELECT * FROM NOTIFICATION WHERE msg LIKE @p0", "%" + msgPart + "%").Count;
        }

        /// <summary>
        /// The recorder's -p: the password encrypted with the key RadioRecorder.exe decrypts with.
        /// </summary>
        public static string RecorderPassword(string password)
        {
            return CyviMex.Common.EncryptDecryptString.EncryptString(password, CyviMex.UI.Pages.Radio.RadioRecorder.RecorderPassKey);
        }

        public static double Duration(string file)
        {
            var p = Process.Start(new ProcessStartInfo("ffprobe", "-v error -show_entries format=duration -of csv=p=0 " + Quote(file))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            });
            string text = p.StandardOutput.ReadToEnd();
            p.WaitForExit();
            return double.Parse(text.Trim(), System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}
