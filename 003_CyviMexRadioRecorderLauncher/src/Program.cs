/*
 * Launches RadioRecorder.exe from the launcher's own directory, with no console window, and passes
 * it the options this process was given. Main parses the arguments with CommandLineParser.
 * setArgumentLine rebuilds them as a command-line string, with escapeArgument quoting each string
 * value. The launcher's own process id is added last, and then the launcher blocks until the child
 * exits.
 */
namespace CyviMex.RadioRecorderLauncher
{
    using CommandLine;
    using CyviMex.RecRadio;
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Reflection;
    using System.Text;

    internal class Program
    {
        private static void Main(string[] args)
        {
            // When parsing fails, the message is printed and the process exits with code 0, so
            // callers cannot tell a parse failure from success by the exit code.
            CommandLine.Parser.Default.ParseArguments<RadioRacorderOptions>(args)
                .WithNotParsed(o =>
                {
                    Console.WriteLine("コマンドライン引数の解析に失敗");
                    Environment.Exit(0);
                })
                .WithParsed(opts =>
                {
                    // The "-i" pair can be appended directly because every option that
                    // setArgumentLine emits already ends with a space.
                    ExecRadioRacorder(setArgumentLine(opts) + "-i " + Process.GetCurrentProcess().Id.ToString());
                });
        }

        private static void ExecRadioRacorder(string arguments)
        {
            ProcessStartInfo processStartInfo = new ProcessStartInfo()
            {
                FileName = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "RadioRecorder.exe"),
                CreateNoWindow = true,
                UseShellExecute = false,
                Arguments = arguments
            };

            // Waiting for the child keeps this process, and so the id passed with "-i", alive for
            // the whole recording.
            Process process = Process.Start(processStartInfo);
            process.WaitForExit();
        }
        /// <summary>
        /// Appends each option in a fixed order. Null or empty strings and false flags are skipped,
        /// so an empty options object yields "". String values are wrapped in double quotes after
        /// escaping.
        /// </summary>
        private static string setArgumentLine(RadioRacorderOptions opts)
        {
            string arguments = "";

            if (!string.IsNullOrEmpty(opts.Service))
            {
                arguments += "-s \"" + escapeArgument(opts.Service) + "\" ";
            }

            if (!string.IsNullOrEmpty(opts.Channel))
            {
                arguments += "-c \"" + escapeArgument(opts.Channel) + "\" ";
            }

            if (opts.TimeFree)
            {
                arguments += "--timefree ";
            }

            if (!string.IsNullOrEmpty(opts.StartDateTime))
            {
                arguments += "--sdt \"" + escapeArgument(opts.StartDateTime) + "\" ";
            }

            if (!string.IsNullOrEmpty(opts.EndDateTime))
            {
                arguments += "--edt \"" + escapeArgument(opts.EndDateTime) + "\" ";
            }

            if (!string.IsNullOrEmpty(opts.Pfm))
            {
                arguments += "--pfm \"" + escapeArgument(opts.Pfm) + "\" ";
            }

            if (opts.Repeat)
            {
                arguments += "--repeat ";
            }

            if (opts.GetTitle)
            {
                arguments += "--gettitle ";
            }

            if (!string.IsNullOrEmpty(opts.StartMargin))
            {
                arguments += "--smargin \"" + escapeArgument(opts.StartMargin) + "\" ";
            }
            if (!string.IsNullOrEmpty(opts.User))
            {
                arguments += "-u \"" + escapeArgument(opts.User) + "\" ";
            }
            if (!string.IsNullOrEmpty(opts.Pass))
            {
                arguments += "-p \"" + escapeArgument(opts.Pass) + "\" ";
            }
            if (!string.IsNullOrEmpty(opts.CopyPath))
            {
                arguments += "--cp \"" + escapeArgument(opts.CopyPath) + "\" ";
            }
            if (!string.IsNullOrEmpty(opts.CopyFormat))
            {
                arguments += "--cpf \"" + escapeArgument(opts.CopyFormat) + "\" ";
            }
            if (opts.AddiTunes)
            {
                arguments += "--addiTunes ";
            }
            if (!string.IsNullOrEmpty(opts.OutputFile))
            {
                arguments += "-o \"" + escapeArgument(opts.OutputFile) + "\" ";
            }
            if (opts.RemoveStationNameText)
            {
                arguments += "--removeStationNameText ";
            }
            if (opts.RemoveTimeFreeText)
            {
                arguments += "--removeTimeFreeText ";
            }
            if (opts.Suspend)
            {
                arguments += "--suspend ";
            }

            return arguments;
        }

        /// <summary>
        /// Escapes a value for placement inside double quotes under the Windows argument-parsing
        /// rules. Backslashes are counted, not copied at once, because their meaning depends on
        /// what follows them.
        /// </summary>
        private static string escapeArgument(string value)
        {
            StringBuilder result = new StringBuilder();
            int backslashes = 0;

            foreach (char c in value)
            {
                if (c == '\\')
                {
                    backslashes++;
                }
                else if (c == '"')
                {
                    // A run of n backslashes before a quote becomes 2n+1 backslashes plus the
                    // quote. For example, a\"b becomes a\\\"b, which parses back to a\"b.
                    result.Append('\\', backslashes * 2 + 1);
                    result.Append('"');
                    backslashes = 0;
                }
                else
                {
                    // Backslashes that are not followed by a quote are literal, so they are copied
                    // unchanged.
                    result.Append('\\', backslashes);
                    result.Append(c);
                    backslashes = 0;
                }
            }

            // Trailing backslashes are doubled so that they don't escape the closing quote the
            // caller adds. For example, C:\dir\ becomes C:\dir\\, and "C:\dir\\" parses back to
            // C:\dir\.
            result.Append('\\', backslashes * 2);
            return result.ToString();
        }
    }
}
