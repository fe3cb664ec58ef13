/*
 * Runs the bundled ffprobe executable and turns its JSON output into objects with Newtonsoft.Json.
 * GetInfo asks for every stream and returns FfprobeInfo, while GetDuration asks only for the
 * container duration and returns it as whole seconds. Both build an argument string for Execute,
 * which reads standard output to the end and returns it as text. The classes after the runner are
 * plain shapes whose property names or JsonProperty keys match ffprobe's JSON fields.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace CyviMex.Common
{
    class Ffprobe
    {
        /// <summary>
        /// ffprobe.exe under libs beside the executing assembly; Execute checks that it exists on
        /// every call.
        /// </summary>
        public string pathFfprobe = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\libs\\ffprobe.exe";
        /// <summary>
        /// Replaced on each Execute call.
        /// </summary>
        private Process ffprobeProcess = new Process();

        /// <summary>
        /// Json形式でファイル情報を取得する
        /// </summary>
        /// <param name="filepath"></param>
        /// <returns></returns>
        public async Task<FfprobeInfo> GetInfo(string filepath)
        {
            string ffprobeOption = "";
            ffprobeOption += "-show_streams"; //すべてのストリームを表示
            ffprobeOption += " -print_format json"; //Jsonで結果を表示
            ffprobeOption += " \"" + filepath + "\"";
            // ffprobe prints {"streams":[{"index":0,"codec_type":"audio",...}]}, which maps onto
            // FfprobeInfo.streams. When Execute returns an empty string, DeserializeObject gives
            // null.
            return Newtonsoft.Json.JsonConvert.DeserializeObject<FfprobeInfo>(await this.ExecuteAsync(ffprobeOption));
        }

        /// <summary>
        /// ファイルの再生時間情報をTimeSpanで取得する
        /// </summary>
        /// <param name="filepath"></param>
        /// <returns></returns>
        public async Task<TimeSpan> GetDurationAsync(string filepath)
        {
            // Runs GetDuration on a thread-pool thread; its exceptions surface when the task is
            // awaited.
            return await Task.Run<TimeSpan>(() =>
            {
                return GetDuration(filepath);
            });
        }

        /// <summary>
        /// ファイルの再生時間情報をTimeSpanで取得する
        /// </summary>
        /// <param name="filepath"></param>
        /// <returns></returns>
        public TimeSpan GetDuration(string filepath)
        {
            string ffprobeOption = "";
            ffprobeOption += "-show_entries format=duration"; //再生時間を表示
            ffprobeOption += " -print_format json"; //Jsonで結果を表示
            ffprobeOption += " \"" + filepath + "\"";
            FfprobeInfoDuration ffprobeInfo = Newtonsoft.Json.JsonConvert.DeserializeObject<FfprobeInfoDuration>(this.Execute(ffprobeOption));
            // ffprobe prints {"format":{"duration":"205.400000"}}; the invariant culture keeps the
            // dot a decimal point in any locale, and the cast drops the fraction, giving 205
            // seconds. Nothing is caught here: empty output or a missing duration throws to the
            // caller.
            return new TimeSpan(0, 0, (int)double.Parse(ffprobeInfo.format.duration, System.Globalization.CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Ffprobeを非同期処理で実行
        /// </summary>
        /// <param name="option">オプション</param>
        /// <returns></returns>
        public async Task<string> ExecuteAsync(string option)
        {
            return await Task.Run(() =>
            {
                return Execute(option);
            });
        }

        /// <summary>
        /// Ffprobeを実行する
        /// </summary>
        /// <param name="option"></param>
        public string Execute(string option)
        {
            string output = "";
            // A missing executable writes a console message and returns the empty string.
            if (!File.Exists(pathFfprobe))
            {
                System.Console.WriteLine("Ffprobeが見つかりませんでした。<Ffprobe:Execute>");
                return output;
            }
            try
            {
                ffprobeProcess = new Process();
                ffprobeProcess.StartInfo.CreateNoWindow = true;
                ffprobeProcess.StartInfo.UseShellExecute = false;
                // Only standard output is redirected because ffprobe writes the JSON there;
                // reading it to the end before WaitForExit keeps the pipe from filling while this
                // thread waits.
                ffprobeProcess.StartInfo.RedirectStandardOutput = true;
                ffprobeProcess.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                ffprobeProcess.StartInfo.FileName = pathFfprobe;
                ffprobeProcess.StartInfo.Arguments = option;

                ffprobeProcess.Start();
                output = ffprobeProcess.StandardOutput.ReadToEnd();
                ffprobeProcess.WaitForExit();
            }
            catch (Exception e)
            {
                // Errors go to the console only, and the output read so far, possibly empty, is
                // still returned.
                if (e.Source != null)
                {
                    System.Console.WriteLine("Exception source: {0}", e.Source + " > Ffprobe:Execute : " + e.Message + "\n" + e.ToString());
                }
            }
            return output;
        }
    }

    /// <summary>
    /// Binds a few stream keys to PascalCase properties through JsonProperty.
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

    /// <summary>
    /// Property names equal ffprobe's JSON keys, so no attributes are needed; keys not listed here
    /// are ignored when deserializing.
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
        /// <summary>
        /// Kept as text because ffprobe writes the number as a quoted string; GetDuration parses
        /// it.
        /// </summary>
        [JsonProperty("duration")]
        public string duration { get; set; }
    }

    public class FfprobeInfo
    {
        public List<Streams> streams { get; set; }
    }

    public class FfprobeInfoDuration
    {
        [JsonProperty("format")]
        public Format format { get; set; }
    }

}
