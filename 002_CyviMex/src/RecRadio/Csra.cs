using CyviMex.Common;
using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Net;
using System.Reflection;

namespace CyviMex.RecRadio
{
	class Csra
	{
		#region イベント

		/// <summary>
		/// デリゲート
		/// </summary>
		/// <param name="ts"></param>
		public delegate void MessageMethodDelegate(TimeSpan ts);
		//Ffmpeg
		public event MessageMethodDelegate MessageEvent;

		#endregion


		#region プロパティ

		/// <summary>
		/// Holds the running ffmpeg and is cleared by RecStopFfmpeg after a kill.
		/// </summary>
		private System.Diagnostics.Process ffmpegProcess;

		/// <summary>
		/// Serialises stopping across the Ctrl+C handler, the process-exit handler and the Rec
		/// thread, so only one of them kills and clears the process.
		/// </summary>
		private readonly object stopLock = new object();

		#endregion


		/// <summary>
		/// 録音
		/// </summary>
		/// <param name="url"></param>
		/// <param name="filename"></param>
		public void Rec(string url ,string filename)
		{
			//録音を開始し、監視する。
			RecFfmpeg(url, filename);
		}

		//停止処理
		public void RecStop()
		{
			RecStopFfmpeg();
		}

		#region ffmpegの開始・終了

		private void RecFfmpeg(string id, string filename)
		{
			//ストリーム取得
			string _rtspUrl = getRtspUrl(id);

			if (string.IsNullOrEmpty(_rtspUrl))
			{
				Console.WriteLine("No StreamUrl");
				return;
			}

			string _rtmpUrl = _rtspUrl.Replace("mms", "mmsh");

			//ログファイル
			string logfile = Constants.PathAppDataFolder + "\\logs\\recrtmpdump_" + Path.GetFileNameWithoutExtension(filename) + ".log";

			//オプション指定

			string codec = "mp3";

			// -rtsp_transport tcp makes ffmpeg carry RTSP media over TCP instead of UDP. -vn drops
			// video, -codec mp3 re-encodes the audio, and -y overwrites an existing file.
			string options = string.Format("-y -vn -rtsp_transport tcp -i {0} -codec \"{1}\" \"{2}\"", QuoteArgument(_rtmpUrl), codec, filename);

			// ffmpeg.exe is expected in a libs folder beside the running assembly.
			string exe = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\libs\\ffmpeg.exe";

			Console.CancelKeyPress += new ConsoleCancelEventHandler(closeHandler);
			// Each call subscribes both handlers once more.
			AppDomain.CurrentDomain.ProcessExit += new EventHandler(CurrentDomain_ProcessExit);

			if (!Directory.Exists(Path.GetDirectoryName(logfile)))
			{
				Directory.CreateDirectory(Path.GetDirectoryName(logfile));
			}

			var startInfo = new System.Diagnostics.ProcessStartInfo(exe,options)
			{
				CreateNoWindow = true,
				UseShellExecute = false,
				RedirectStandardError = true,
			};

			ffmpegProcess = new System.Diagnostics.Process();
			ffmpegProcess.EnableRaisingEvents = true;
			ffmpegProcess.StartInfo = startInfo;
			ffmpegProcess.StartInfo.RedirectStandardError = true;

			//初期化
			File.Delete(logfile);

			// Each non-empty stderr line is logged. A " time=00:00:42.10 " field gives 42.1
			// seconds, which is raised through MessageEvent.
			ffmpegProcess.ErrorDataReceived += new System.Diagnostics.DataReceivedEventHandler((sender, e) =>
			{
				if (!string.IsNullOrEmpty(e.Data))
				{
					var msg = e.Data;
					//ログ出力
					Loging(msg, logfile);

					//進捗表示
					Regex regex = new Regex(@" time=(.*?) ", RegexOptions.IgnoreCase);
					var match = regex.Match(msg);

					var time = match.Groups[1].ToString().Trim();

					TimeSpan Total;
					if (time != "" && TimeSpan.TryParse(time, out Total))
					{
						MessageEvent(Total);
					}
				}
			});
			ffmpegProcess.Start();
			ffmpegProcess.BeginErrorReadLine();
			// Blocks the caller. Afterwards the process has exited, so the stop call below leaves
			// it untouched.
			ffmpegProcess.WaitForExit();

			RecStopFfmpeg();
		}

		//停止
		private void RecStopFfmpeg()
		{
			lock (stopLock)
			{
				if (ffmpegProcess != null && !ffmpegProcess.HasExited)
				{
					// Kill stops ffmpeg immediately, without letting it finish the file. Close
					// frees the handle, and setting null turns repeated stop calls into no-ops.
					ffmpegProcess.Kill();
					ffmpegProcess.Close();
					ffmpegProcess = null;
				}
			}
		}

		#endregion

		#region ログ出力

		private void Loging(string log, string filename)
		{
			// Every call opens the log, adds one UTF-8 line and closes it.
			StreamWriter sr = new StreamWriter(filename, true, System.Text.Encoding.GetEncoding("UTF-8"));

			sr.WriteLine(log);
			sr.Close();
		}
		#endregion

		/// <summary>
		/// コマンドライン引数として1つの値になるように引用符で囲む
		/// </summary>
		/// <param name="arg"></param>
		/// <returns></returns>
		private static string QuoteArgument(string arg)
		{
			// Quotes a value by the Windows command-line rules. Backslashes before a quote are
			// doubled plus one to escape that quote, trailing ones are doubled before the closing
			// quote, and all others stay literal. For example, C:\a b\ becomes "C:\a b\\".
			var sb = new StringBuilder("\"");
			int backslashes = 0;
			foreach (char c in arg)
			{
				if (c == '\\')
				{
					backslashes++;
					continue;
				}
				if (c == '"')
				{
					sb.Append('\\', backslashes * 2 + 1);
				}
				else
				{
					sb.Append('\\', backslashes);
				}
				backslashes = 0;
				sb.Append(c);
			}
			sb.Append('\\', backslashes * 2);
			sb.Append('"');
			return sb.ToString();
		}


		/// <summary>
		/// playpathを取得
		/// </summary>
		/// <param name="url"></param>
		/// <returns></returns>
		private string getRtspUrl(string url)
		{
			string html = url;

			if (!string.IsNullOrEmpty(html))
			{
				WebClient wc = new WebClient();

				try
				{
					string source = wc.DownloadString(html);

					Regex regexPattern = new Regex(@"<REF HREF=""mms://(.*?)"".*?/>", RegexOptions.Multiline | RegexOptions.IgnoreCase);
					var matched = regexPattern.Match(source);
					var path = "rtsp://" + matched.Groups[1].ToString().Trim();

					return path;
				}
				catch (WebException e)
				{
					Console.WriteLine(e.Message);
				}

			}

			return "";
		}

		/// <summary>
		/// プロセス強制終了時にはffmegプロセスも終了させる
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="args"></param>
		protected void closeHandler(object sender, ConsoleCancelEventArgs args)
		{
			RecStopFfmpeg();
		}

		//called when the calling program terminates
		protected void CurrentDomain_ProcessExit(object sender, EventArgs e)
		{
			RecStopFfmpeg();
		}

	}
}
