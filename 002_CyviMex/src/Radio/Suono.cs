/*
 * Records a fixed live stream to a file through a bundled ffmpeg.exe and reconnects whenever
 * ffmpeg exits. Rec loops: each pass runs RecFfmpeg with a new numbered output name. When the stop
 * flag is set by RecStop, or by RecStopFfmpeg while ffmpeg runs, the saved parts are joined.
 * Stopping sends "q" to ffmpeg's standard input so the file is finished properly. Progress taken
 * from ffmpeg's stderr is raised through MessageEvent with a ten-second offset, and every stderr
 * line goes to a per-recording log.
 */
using CyviMex.Common;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Reflection;

namespace CyviMex.Radio
{
	class Suono
	{
		#region プロパティ

		/// <summary>
		/// False while Rec is running and true once joining is done, so a caller that polls it can
		/// then read the final name from GetOutFileName.
		/// </summary>
		public bool isStoped = false;
		/// <summary>
		/// Returned by GetStreamUrl and used as ffmpeg's input on every pass of Rec's loop.
		/// </summary>
		private string streamUrl = @"http://web-cache.stream.ne.jp/web/live/hls-live/suono-hls-live/suono-live.m3u8";
		/// <summary>
		/// Starts as the name given to Rec and changes to the joined name only when the joined file
		/// exists.
		/// </summary>
		private string outFileName;
		/// <summary>
		/// The process of the current pass; each retry replaces it, so stopping affects only the
		/// newest run.
		/// </summary>
		private System.Diagnostics.Process ffmpegProcess;
		//停止フラグ
		private bool _recStop = false;

		#endregion

		#region イベント

		/// <summary>
		/// デリゲート
		/// </summary>
		/// <param name="ts"></param>
		public delegate void MessageMethodDelegate(TimeSpan ts);
		//Ffmpeg
		public event MessageMethodDelegate MessageEvent;

		#endregion

		/// <summary>
		/// ストリームURLの取得
		/// </summary>
		/// <returns></returns>
		public string GetStreamUrl()
		{
			return streamUrl;
		}

		/// <summary>
		/// 録音
		/// </summary>
		/// <param name="id"></param>
		/// <param name="title"></param>
		/// <param name="filename"></param>
		public void Rec(string id, string title, string filename, string pfm = "")
		{
			isStoped = false;

			string outfilename = filename;
			outFileName = outfilename;

			//録音ファイルリストを準備
			var outfilenameList = new List<string>();

			//通信障害などがあったとき、再接続して、録音開始

			//リトライあり無限…
			do
			{
				// Exceptions from a pass are swallowed, so a broken connection leads to another
				// pass instead of ending Rec.
				try
				{
					#region 録音

					//すでに録音が行われていたら、ファイル名をかえる
					var cnt = outfilenameList.Count();

					// After a saved part, later passes use numbered names so -y cannot overwrite
					// earlier parts. For example, D:\rec\live.m4a is followed by live_2.m4a, then
					// live_3.m4a. While nothing has been saved, the original name is reused.
					if (cnt > 0)
					{
						//1回はファイル名を変えておく
						if (File.Exists(outfilenameList.Last())) cnt = outfilenameList.Count() + 1;

						outfilename = Path.GetDirectoryName(filename) + "\\" + Path.GetFileNameWithoutExtension(filename) + "_" + cnt.ToString() + Path.GetExtension(filename);
					}

					// Returns only after this ffmpeg run has exited.
					RecFfmpeg(id, title, outfilename,pfm);
					
				#endregion

				}
				catch
				{
					Console.WriteLine("通信障害によりデータ取得に失敗。再録音を試みます。");
				}

				// A pass counts as a part only if it left a file.
				if (File.Exists(outfilename)) outfilenameList.Add(outfilename);

				// Waiting a second between passes avoids hammering a stream that fails at once.
				// The loop exits only after the stop flag is set.
				if (!_recStop) System.Threading.Thread.Sleep(1000);
			} while (_recStop == false);

			//録音ファイルを結合
			if (outfilenameList.Count > 1)
			{
				try
				{
					// The count of parts goes into the joined name, so three parts starting with
					// D:\rec\live.m4a give D:\rec\live(@3).m4a. The first part is always the name
					// passed to Rec, because numbering begins only after one file has been kept.
					string joinname = Path.GetDirectoryName(outfilenameList[0]) + "\\" + Path.GetFileNameWithoutExtension(outfilenameList[0]) + "(@" + outfilenameList.Count.ToString() + ")" + Path.GetExtension(outfilenameList[0]);

					var ffMpeg = new FfmpegController();

					ffMpeg.ConcatAudio(joinname, outfilenameList);
					// Parts are removed only when the joined file exists. Otherwise they stay, and
					// GetOutFileName keeps the first part's name.
					if (File.Exists(joinname))
					{
						outFileName = joinname;
						foreach (var n in outfilenameList)
						{
							Delete.File(n);
						}
					}

				}
				catch
				{
					Console.WriteLine("分割されたファイルの結合に失敗しました");
				}
			}

			isStoped = true;
		}

		/// <summary>
		/// 録音ファイル名を返す
		/// </summary>
		/// <returns></returns>
		public string GetOutFileName()
		{
			return outFileName;
		}

		/// <summary>
		/// 停止処理
		/// </summary>
		public void RecStop()
		{
			// The flag is set first, so the loop also stops when no ffmpeg is running, such as
			// during the pause between passes.
			_recStop = true;
			RecStopFfmpeg();
		}

		#region ffmpegの開始・終了

		/// <summary>
		/// ffmpeg
		/// </summary>
		/// <param name="id"></param>
		/// <param name="title"></param>
		/// <param name="filename"></param>
		private void RecFfmpeg(string id, string title, string filename, string pfm = "")
		{
			// Expects ffmpeg.exe in a libs folder beside the running assembly.
			string exe = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\libs\\ffmpeg.exe";

			//ログファイル
			string logfile;

			//ストリーム取得
			string url = GetStreamUrl();

			if (string.IsNullOrEmpty(url))
			{
				Console.WriteLine("No StreamUrl");
				return;
			}

			//ffmpegオプション指定
			string options ="";
			options += "-i " + url;
			// -strict -2 allows codecs that ffmpeg marks as experimental.
			options += " -strict -2";
			options += " -vn";

			// The audio is copied without re-encoding. The aac_adtstoasc bitstream filter turns
			// ADTS-framed AAC into the form an MP4 container stores, which copying AAC into MP4
			// needs.
			options += " -acodec copy";
			options += " -absf aac_adtstoasc";

			// Moves the MP4 index to the start of the file once ffmpeg finishes writing.
			options += " -movflags faststart";

			//ffmpegのオプションにタイトルを付加し、他属性も付加する
			var showTitle = title;
			var showName = "";

			// The last bracketed text in the title becomes the show name and is cut from the
			// title. For example, "[X] Concert [Y]" gives the show name "Y" and the title "[X]
			// Concert ".
			var regexStation = new Regex(@"\[(?<station>.*?)\]", RegexOptions.Singleline | RegexOptions.IgnoreCase);
			var mcStation = regexStation.Match(showTitle);
			while (mcStation.Success)
			{
				showName = mcStation.Groups["station"].Value;
				mcStation = mcStation.NextMatch();
			}

			if (!string.IsNullOrEmpty(showName)) showTitle = showTitle.Replace("[" + showName + "]", "");

			string artist = "";
			// The artist stays empty when pfm is null or empty.
			if (!string.IsNullOrEmpty(pfm)) artist = pfm;

			options += ID3.GetRadioFfmpegOptions(showTitle, showName, artist, DateTime.Now);

			// -y lets ffmpeg overwrite an existing file without asking.
			options += " -y";
			options += (" \"" + filename + "\"");

			//Ctrl+Cで終了したときにffmpegも同時終了させる
			System.Console.CancelKeyPress += new ConsoleCancelEventHandler(RecFfmpeg_closeHandler);
			// Every call subscribes the handlers once more. Each of them calls RecStopFfmpeg,
			// which stops only the run that is current at that moment.
			AppDomain.CurrentDomain.ProcessExit += new EventHandler(RecFfmpeg_CurrentDomain_ProcessExit);

			//ログファイル
			logfile = Constants.PathAppDataFolder + "\\logs\\recffmpeg_" + Path.GetFileNameWithoutExtension(filename) + ".log";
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
			ffmpegProcess.Exited += new EventHandler(RecFfmpeg_Exited);

			ffmpegProcess.StartInfo.RedirectStandardError = true;
			// Redirected standard input is what lets RecStopFfmpeg send "q" so ffmpeg closes the
			// file itself.
			ffmpegProcess.StartInfo.RedirectStandardInput = true;

			//初期化
			File.Delete(logfile);

			// ffmpeg prints its log and progress on stderr. Each non-empty line is appended to the
			// log. A line carrying " time=... " is parsed into a TimeSpan and raised through
			// MessageEvent.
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
						// The reported time is shifted by ten seconds, so time=00:02:00.00 is
						// reported as 00:02:10.
						MessageEvent(Total + new TimeSpan(0, 0, 10));
					}
					else
					{
						// Every log line without a readable time reports thirty seconds, so the shown
						// value can jump back during startup messages.
						Total = TimeSpan.Parse("00:00:30");
						MessageEvent(Total);
					}
				}
			});
			// BeginErrorReadLine may only follow Start. WaitForExit then blocks the thread that
			// called Rec until ffmpeg ends.
			ffmpegProcess.Start();
			ffmpegProcess.BeginErrorReadLine();
			ffmpegProcess.WaitForExit();

			// The process has already exited here, so this call changes nothing and the stop flag
			// stays unset, which lets Rec's loop reconnect.
			RecStopFfmpeg();
		}

		//callback used when the the process is terminated
		protected void RecFfmpeg_closeHandler(object sender, ConsoleCancelEventArgs args)
		{
			RecStopFfmpeg();
		}

		//called when the calling program terminates
		protected void RecFfmpeg_CurrentDomain_ProcessExit(object sender, EventArgs e)
		{
			RecStopFfmpeg();
		}

		private void RecFfmpeg_Exited(object sender, EventArgs e)
		{
		}

		/// <summary>
		/// ストップ
		/// </summary>
		private void RecStopFfmpeg()
		{
			try
			{
				if (ffmpegProcess != null && !ffmpegProcess.HasExited)
				{
					// Here the stop flag is set only while ffmpeg runs, which is what ends the retry
					// loop in Rec; RecStop also sets it directly.
					_recStop = true;

					var writer = ffmpegProcess.StandardInput;
					// The writer is closed right after "q" so the line is flushed to ffmpeg.
					writer.WriteLine("q");
					writer.Close();
				}
			}
			catch (Exception ex)
			{
				// Failures while stopping are only reported and never rethrown to the handler that
				// asked for the stop.
				if (ex.Source != null) Debug.WriteConsole(ToolType.RecRadio, "RecStop()  " + ex.Message);
			}
		}

		#endregion

		#region ログ出力

		private void Loging(string log, string filename)
		{
			// Each call opens the log, appends one UTF-8 line and closes it again.
			StreamWriter sr = new StreamWriter(filename, true, System.Text.Encoding.GetEncoding("UTF-8"));

			sr.WriteLine(log);
			sr.Close();
		}

		#endregion
	}
}
