/*
 * Runs the bundled ffprobe.exe from the libs folder beside the executing assembly and parses its
 * JSON output with Newtonsoft.Json. GetInfo asks for the stream list and maps it to FfprobeInfo.
 * GetDuration asks only for the container duration and converts it to whole seconds. Execute does
 * the one process launch and returns standard output, or an empty string when the executable is
 * missing or launching fails. The Async variants only move the blocking Execute onto the thread
 * pool.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace CyviMex.Common
{
    class Ffprobe
    {
        /// <summary>
        /// Built from the assembly location, so the tool is found whatever the working directory
        /// is.
        /// </summary>
        public string pathFfprobe = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\" +
                                           @"libs\ffprobe.exe";
        /// <summary>
        /// Replaced with a new Process on each Execute call, so it holds only the most recent run
        /// of this instance.
        /// </summary>
        System.Diagnostics.Process ffprobeProcess = new System.Diagnostics.Process();
        /// <summary>
        /// probeして、情報取得
        /// </summary>
        public async Task<FfprobeInfo> GetInfo(string filepath)
        {
            string option = "";
            option += "-show_streams";
            option += " -print_format json";
            // The path is wrapped in double quotes so a path with spaces reaches ffprobe as one
            // argument.
            option += " \"" + filepath + "\"";
            string result = await ExecuteAsync(option);
            // When Execute returns an empty string, deserialization yields null, so GetInfo
            // returns null.
            FfprobeInfo info = JsonConvert.DeserializeObject<FfprobeInfo>(result);
            return info;

        }
        public async Task<TimeSpan> GetDurationAsync(string filepath)
        {
            return await Task.Run(() => GetDuration(filepath));
        }
        public TimeSpan GetDuration(string filepath)
        {
            string option = "";
            option += "-show_entries format=duration";
            option += " -print_format json";
            option += " \"" + filepath + "\"";
            string result = Execute(option);
            FfprobeInfoDuration info = JsonConvert.DeserializeObject<FfprobeInfoDuration>(result);
            // Parsing with the invariant culture accepts the dot decimal separator in any locale.
            // The int cast truncates: 125.9 becomes 125 seconds, a TimeSpan of 2 minutes 5
            // seconds. A missing format object, as after an empty run, throws here.
            TimeSpan time = new TimeSpan(0,0,(int)double.Parse(info.format.duration, CultureInfo.InvariantCulture));
            return time;

        }


        /// <summary>
        /// ffprobeを実行
        /// 非同期処理
        /// 返り値:標準出力の文字列（実行できない場合は空文字列）
        /// </summary>
        /// <param name="option"></param>
        /// <returns></returns>
        public async Task<string> ExecuteAsync(string option)
        {
            return await Task.Run(() => Execute(option));
            
        }
        /// <summary>
        /// ffprobeを実行
        /// 返り値:標準出力の文字列（実行できない場合は空文字列）
        /// </summary>
        /// <param name="option"></param>
        /// <returns></returns>
        public string Execute(string option)
        {
            string standardOutput = "";

            if (!File.Exists(pathFfprobe))
            {
                Console.WriteLine("Ffprobeが見つかりませんでした。<Ffprobe:Execute>");
                return standardOutput;
            }
            try
            {
                ffprobeProcess = new Process();
                ffprobeProcess.StartInfo.CreateNoWindow = true;
                ffprobeProcess.StartInfo.UseShellExecute = false;
                // Standard output is redirected so ReadToEnd can capture the JSON, and redirection
                // requires UseShellExecute to be false.
                ffprobeProcess.StartInfo.RedirectStandardOutput = true;
                ffprobeProcess.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                ffprobeProcess.StartInfo.FileName = pathFfprobe;
                ffprobeProcess.StartInfo.Arguments = option;
                ffprobeProcess.Start();
                //出力読み取り
                standardOutput = ffprobeProcess.StandardOutput.ReadToEnd();

                // Output is read to the end before waiting, so ffprobe can keep writing; waiting
                // first could block once the output pipe buffer fills.
                ffprobeProcess.WaitForExit();
            }
            catch (Exception ex)
            {
                // Errors go only to the console, and whatever output was captured, possibly empty,
                // is still returned.
                if (ex.Source != null) Console.WriteLine("Exception source: {0}", ex.Source + " > Ffprobe:Execute : " + ex.Message + "\n" + ex.ToString());
            }

            return standardOutput;
        }

    }






    /// <summary>
    /// Mirrors one entry of ffprobe's streams array; the property names match the JSON keys, so
    /// Newtonsoft.Json binds them without attributes.
    /// </summary>
    public class Streams
    {
        public int index { get; set; }
        public string codec_name { get; set; }
        public string codec_long_name { get; set; }
        public string profile { get; set; }
        public string codec_type { get; set; }
        public string codec_time_base { get; set; }
        public string codec_tag_string { get; set; }
        public string codec_tag { get; set; }
        public string sample_fmt { get; set; }
        public string sample_rate { get; set; }
        public int channels { get; set; }
        public string channel_layout { get; set; }
        public int bits_per_sample { get; set; }
        public string r_frame_rate { get; set; }
        public string avg_frame_rate { get; set; }
        public string time_base { get; set; }
        public int start_pts { get; set; }
        public string start_time { get; set; }
    }
    public class Format
    {

        [JsonProperty("duration")]
        public string duration { get; set; }
    }

    /// <summary>
    /// Root object of the -show_streams output.
    /// </summary>
    public class FfprobeInfo
    {

        public List<Streams> streams { get; set; }
    }
    /// <summary>
    /// Root object of the -show_entries format=duration output, where duration arrives as a JSON
    /// string.
    /// </summary>
    public class FfprobeInfoDuration
    {

        [JsonProperty("format")]
        public Format format { get; set; }
    }

    /// <summary>
    /// Maps selected stream keys to PascalCase properties through JsonProperty attributes.
    /// </summary>
    [JsonObject("streams")]
    public class FfprobeInfo2
    {

        [JsonProperty("codec_name")]
        public int CodecName { get; set; }
        [JsonProperty("profile")]
        public string Profile { get; set; }
        [JsonProperty("codec_type")]
        public string CodecType { get; set; }
        [JsonProperty("sample_rate")]
        public string SampleRate { get; set; }
        [JsonProperty("channels")]
        public string Channels { get; set; }
    }
}
