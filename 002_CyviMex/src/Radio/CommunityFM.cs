/*
 * Builds a list of community radio stations, resolves a station's stream address, and records that
 * stream to a file by running a bundled ffmpeg.exe. GetStationInfo merges the entries from Jcba
 * with stations deserialized from a downloaded JSON list. GetStreamUrl scans that merged list and,
 * for entries tagged as jcba, asks Jcba for the address instead of using the stored one. Rec
 * repeatedly calls RecFfmpeg, which blocks until ffmpeg exits, and starts a new numbered part file
 * after each exit until the stop flag is set. When there are several parts, Rec concatenates them
 * with FfmpegController and deletes them. ffmpegProcess, _recStop and outFileName are shared
 * between the thread running Rec and whichever caller invokes RecStop.
 */
using System;
using System.Net;
using System.IO;
using System.Threading;
using System.Text.RegularExpressions;
using System.Reflection;
using CyviMex.Common;
using CyviMex.Radio.Radiko;
using System.Xml.XPath;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Security.Cryptography;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace CyviMex.Radio
{
	/// <summary>
	/// Holds the state of one recording at a time: the process, the stop flag and the output name
	/// are single instance fields, so calling Rec again on the same instance resets and overwrites
	/// them.
	/// </summary>
	class CommunityFM {
		/// <summary>
		/// Receives an estimate of how far the recording has progressed, computed from ffmpeg's
		/// progress output.
		/// </summary>
		public delegate void MessageMethodDelegate(TimeSpan ts);
		/// <summary>
		/// Raised from the ErrorDataReceived handler set up in RecFfmpeg, which runs on the
		/// process's output-reading callback rather than on the thread blocked in Rec.
		/// </summary>
		public event MessageMethodDelegate MessageEvent;
		/// <summary>
		/// Starts as the filename passed to Rec and is replaced by the combined file's path only
		/// when concatenation actually produced that file.
		/// </summary>
		String outFileName;

		/// <summary>
		/// Runs the synchronous GetStationInfo on the thread pool, so both station sources are read
		/// off the caller's thread.
		/// </summary>
		public async Task<List<CommunityFMStasionInfo>> GetStationInfosyncTask()
		{
			return await Task.Run(() => GetStationInfo());
		}

		/// <summary>
		/// The result lists the Jcba stations first, then the stations from the JSON list. Because
		/// the lookup loops below keep the last match, a JSON entry wins over a Jcba entry that has
		/// the same Id.
		/// </summary>
		public List<CommunityFMStasionInfo> GetStationInfo()
		{
			System.Collections.Generic.List<CommunityFMStasionInfo> CommunityFMStasionInfos = new System.Collections.Generic.List<CommunityFMStasionInfo>();

			Jcba jcba = new Jcba();//JCBA全国コミュニティ放送協議会
			System.Collections.Generic.List<JcbaStasionInfo> JcbaStasionInfos = jcba.getStationInfo();
			foreach (JcbaStasionInfo JcbaStasionInfo in JcbaStasionInfos)
			{
				// The first argument tags the entry as jcba, which is what GetStreamUrl's
				// case-insensitive Service check relies on. Following the argument order used in
				// getCommunityStationsFromJson, the stream address slot is left empty here, and
				// canPlay is always "1".
				CommunityFMStasionInfos.Add(new CommunityFMStasionInfo("jcba", JcbaStasionInfo.Id, JcbaStasionInfo.Name, JcbaStasionInfo.Area, "", JcbaStasionInfo.Logo, JcbaStasionInfo.Link,"1"));
			} 

			//他
			CommunityFMStasionInfos.AddRange(getCommunityStations());

			// If the JSON download fails, this holds only the Jcba entries, because
			// getCommunityStationsFromJson swallows its exceptions and returns an empty list.
			return CommunityFMStasionInfos;
		}

		/// <summary>
		/// Rebuilds the whole station list on every call, including both fetches, and scans all of
		/// it. It returns null when no entry has the given id.
		/// </summary>
		public async Task<CommunityFMStasionInfo> GetStationInfo(String id) {
			CommunityFMStasionInfo info = null;
			List<CommunityFMStasionInfo> infos = await GetStationInfosyncTask();

			foreach (CommunityFMStasionInfo info_ in infos) {
				// There is no break, so when several entries share an id the last one in list
				// order is returned.
				if (info_.Id == id) info = info_;
			}
			return info;
		}

		/// <summary>
		/// Thread-pool wrapper around GetStreamUrl, so the station-list fetches and any Jcba
		/// request do not block the caller.
		/// </summary>
		public async Task<string> GetStreamUrlsyncTask(String id)
		{
			return await Task.Run(() => GetStreamUrl(id));
		}

		// ストリーミングURL取得
		public string GetStreamUrl(String id)
		{
			string streamUrl = "";

			CommunityFMStasionInfo info = null;

			// This fetches both sources again on every call. RecFfmpeg calls this method once per
			// recorded part, so each reconnect re-reads the station lists.
			List<CommunityFMStasionInfo> infos = GetStationInfo();

			foreach (CommunityFMStasionInfo info_ in infos)
			{
				// Last match wins, the same as in the async lookup.
				if (info_.Id == id) info = info_;
			}


			// When no entry has the id, info is still null here and this line throws
			// NullReferenceException. Inside Rec, that exception is caught, a message is logged,
			// and the loop tries again a second later.
			streamUrl = info.StreamUrl;

			// The comparison ignores case, so the "jcba" tag set in GetStationInfo matches. For
			// those entries, the stored address (empty for them) is replaced by whatever
			// Jcba.GetStreamUrl returns for the same id.
			if (String.Equals(info.Service, "JCBA", StringComparison.OrdinalIgnoreCase)) {
				Jcba jcba = new Jcba();
				streamUrl = jcba.GetStreamUrl(id);
			}
			return streamUrl;
		}

		/// <summary>
		/// Cleared when Rec starts and set only after any merging and deleting are done, so a
		/// caller can poll it to know when GetOutFileName returns the final path.
		/// </summary>
		public bool isStoped = false;
		/// <summary>
		/// Blocks the calling thread for the whole recording. Each RecFfmpeg call produces one part
		/// file; a dropout or a failed start leads to another attempt until _recStop is set.
		/// </summary>
		public void Rec(String id, String title, String filename)
		{
			// Both flags are reset so the same instance can record again after a previous Rec has
			// finished.
			isStoped = false;
			_recStop = false;
			// fn is the path of the part currently being recorded; the first part uses the
			// requested filename unchanged.
			String fn = filename;
			outFileName = filename;
			// Only parts that existed on disk after their attempt are added, in recording order,
			// which is the order later handed to ConcatAudio.
			List<string> filenames = new List<string>();

			do {
				try {
					// Naming example with filename C:\rec\show.m4a: the first part is show.m4a.
					// With one part stored and present, filecnt becomes 2, giving show_2.m4a. With
					// two parts stored, it gives show_3.m4a.
					int filecnt = filenames.Count;
					if (filecnt > 0)//複数ファイルになる場合
					{
						// If an attempt left no file, filenames does not grow, so the next attempt
						// reuses the same numbered name; -y then lets ffmpeg overwrite any
						// leftover file. If the last stored part is missing when checked, filecnt
						// stays at Count, for example show_1.m4a after one part.
						if (System.IO.File.Exists(filenames.Last())) filecnt = filenames.Count + 1;
						// The path is joined with a backslash, so it assumes Windows-style paths,
						// like the ffmpeg.exe location in RecFfmpeg.
						fn = System.IO.Path.GetDirectoryName(@filename) + @"\" + System.IO.Path.GetFileNameWithoutExtension(@filename) + "_" + filecnt + System.IO.Path.GetExtension(@filename);
					}

					// Returns only after ffmpeg exits, whether it was stopped, the stream dropped,
					// or no stream address was found.
					RecFfmpeg(id, title, fn);
				} catch {
					Console.WriteLine("通信障害によりデータ取得に失敗。再録音を試みます。");
				}
				// A part counts only if ffmpeg created the file; attempts that produced nothing
				// are not passed to the concatenation step.
				if (System.IO.File.Exists(fn)) filenames.Add(fn);          
				// Waits one second before reconnecting so a failing stream is not retried in a
				// tight loop. The wait is skipped once a stop has been requested.
				if (_recStop == false) Thread.Sleep(1000);
			} while (_recStop == false);

			//ファイルが複数の場合は結合して一つにする。
			if (filenames.Count > 1)
			{
				try
				{
					// The combined file goes next to the first part and is named after it with the
					// part count, for example show(@3).m4a for three parts recorded from show.m4a.
					string fn_ = System.IO.Path.GetDirectoryName(@filenames[0]) + @"\" + System.IO.Path.GetFileNameWithoutExtension(@filenames[0]) + "(@" + filenames.Count + ")" + System.IO.Path.GetExtension(@filenames[0]);
					CyviMex.Common.FfmpegController ffmpegController = new CyviMex.Common.FfmpegController();
					// The parts are passed in recording order, which is the order in which they
					// are joined.
					ffmpegController.ConcatAudio(fn_, filenames);
					// Only when the combined file exists are the parts deleted and outFileName
					// switched to it. Otherwise the parts stay on disk and outFileName keeps the
					// original filename.
					if (System.IO.File.Exists(fn_))
					{
						outFileName = fn_;
						//ファイルを削除する
						foreach (string tmpfn in filenames)
						{
							CyviMex.Common.Delete.File(tmpfn);
						}
					}
				}
				catch
				{
					// The separate part files are kept when merging throws, and outFileName still
					// names the first part.
					Console.WriteLine("分割されたファイルの結合に失敗しました");
				}
			}

			// Set only after merging and deleting have finished, so callers that wait on this flag
			// see the final output name.
			isStoped = true;
		}

		/// <summary>
		/// Sets the flag first, so that when the running ffmpeg exits, Rec's loop ends instead of
		/// starting another part, and then asks ffmpeg to quit.
		/// </summary>
		public void RecStop()
		{
			_recStop = true;
			RecStopFfmpeg();
		}

		/// <summary>
		/// Before Rec has finished, this is still the requested filename. It changes only if
		/// several parts were merged successfully.
		/// </summary>
		public string GetOutFileName()
		{
			return outFileName;
		}

		//プロセスを格納する
		private System.Diagnostics.Process ffmpegProcess = null;
		/// <summary>
		/// Builds ffmpeg's argument string from the station's stream address and the title, starts
		/// the process with stdin and stderr redirected, and blocks until it exits.
		/// </summary>
		private void RecFfmpeg(String id, String title, String filename)
		{
			// ffmpeg.exe is expected in a libs folder beside the executing assembly.
			String Execfilename = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + @"\libs\ffmpeg.exe";

			// The address is resolved again for every part, so a changed address, such as a new
			// one from Jcba, is picked up on reconnect.
			String streamUrl = GetStreamUrl(id);
			// With no address, no process is started and no file is created, so Rec records
			// nothing for this attempt and retries after its one-second wait.
			if (String.IsNullOrEmpty(streamUrl))
			{
				Console.WriteLine("No StreamUrl");
				return;
			}

			if (streamUrl.Contains("mms://")) streamUrl = streamUrl.Replace("mms://", "mmsh://");

			// Double quotes are stripped from the address so it cannot end the quoted -i argument
			// early.
			String cmd = "";
			//入力ファイル指定
			cmd = cmd + "-i \"" + streamUrl.Replace("\"", "") + "\"";

			//出力ファイル指定
			cmd += " -vn"; //映像を出力から除外
			// faststart tells ffmpeg to move the MP4 index to the front of the file when it
			// finishes writing.
			cmd += " -movflags faststart";

			string title_ = title;
			
			String Station = "";

			// Captures the text inside square brackets. The loop keeps the last bracketed text, so
			// for "[a] Show [b]" the station is "b".
			Regex regex = new Regex(@"\[(?<station>.*?)\]", RegexOptions.IgnoreCase | RegexOptions.Singleline);
			Match match = regex.Match(title_);
			while (match.Success)
			{
				Station = match.Groups["station"].Value;
				match = match.NextMatch();
			}
			//放送局を見つけたら
			if (!String.IsNullOrEmpty(Station))
			{
				// Removes every occurrence of the bracketed station text. "Morning Show [X]"
				// becomes "Morning Show " with its trailing space kept.
				title_ = title_.Replace("[" + Station + "]", "");
			}

			// The description passed to the tagging options is always empty here.
			String Description = "";
			// ID3.GetRadioFfmpegOptions returns text that is appended to the command line, built
			// from the cleaned title, the station and the current time.
			cmd += CyviMex.Common.ID3.GetRadioFfmpegOptions(title_, Station, Description, DateTime.Now);

			// Without -y, ffmpeg would stop and ask before overwriting an existing part file,
			// which could not be answered here.
			cmd += " -y"; //処理前の確認を無視する
			cmd = cmd + " \"" + filename + "\"";

			// Writes the full command line to the console.
			Console.WriteLine(Execfilename + " " + cmd);

			// A new subscription is added on every call, so after several parts each handler runs
			// once per part. RecStopFfmpeg tolerates repeated calls because it acts only while
			// ffmpegProcess is still running.
			Console.CancelKeyPress += new ConsoleCancelEventHandler(RecFfmpeg_closeHandler);
			AppDomain.CurrentDomain.ProcessExit += new EventHandler(RecFfmpeg_CurrentDomain_ProcessExit);

			System.Diagnostics.ProcessStartInfo ffmpegPsi = new System.Diagnostics.ProcessStartInfo(Execfilename, cmd);
			ffmpegPsi.CreateNoWindow = true;
			// Shell execution has to be off for the standard streams to be redirected.
			ffmpegPsi.UseShellExecute = false;
			ffmpegPsi.RedirectStandardError = true;


			ffmpegProcess = new System.Diagnostics.Process();
			// EnableRaisingEvents is needed for the Exited event to fire; the end of recording
			// itself is detected by WaitForExit.
			ffmpegProcess.EnableRaisingEvents = true;
			ffmpegProcess.StartInfo = ffmpegPsi;
			ffmpegProcess.Exited += new EventHandler(RecFfmpeg_Exited);

			ffmpegProcess.StartInfo.RedirectStandardError = true;
			// stdin is redirected so RecStopFfmpeg can send ffmpeg the "q" keystroke, which makes
			// it finish the file and exit.
			ffmpegProcess.StartInfo.RedirectStandardInput = true; ;
			// The log name is derived from the part's file name. Its folder is created if needed,
			// and any log with that name left from a previous run is removed.
			string logPath = Constants.PathAppDataFolder + "\\logs\\recffmpeg_" + System.IO.Path.GetFileNameWithoutExtension(@filename) + ".log";
			if (!System.IO.Directory.Exists(System.IO.Path.GetDirectoryName(logPath))){
				System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(logPath));
			}
			System.IO.File.Delete(logPath);
			// ffmpeg writes its progress lines to stderr, and this handler turns each non-empty
			// line into a MessageEvent.
			ffmpegProcess.ErrorDataReceived += (sender, e) => {
				if (!String.IsNullOrEmpty(e.Data))
				{
					string s = e.Data;
					// Takes the first value between " time=" and the next space. For "size= 512kB
					// time=00:01:05.32 bitrate=64.0kbits/s" it captures "00:01:05.32".
					Regex r = new Regex(@" time=(.*?) ", RegexOptions.IgnoreCase);
					Match m = r.Match(s);

					// When the line has no time= field, the group is empty and strTime is "".
					string strTime = m.Groups[1].ToString().Trim();
					// Worked example: "00:01:05.32" parses to 1 minute 5.32 seconds, plus 10
					// seconds gives 00:01:15.32. Lines without a time value report a fixed 30
					// seconds instead.
					if (strTime != "")
					{
						TimeSpan ts = TimeSpan.Parse(strTime) + new TimeSpan(0, 0, 10);
						MessageEvent(ts);
					}
					else
					{
						//コメントからの取得に失敗した場合、取得待機状態
						MessageEvent(TimeSpan.Parse("00:00:30"));
					}

				}
			};

			// BeginErrorReadLine may only be called after Start, and it must be called for
			// ErrorDataReceived to fire.
			ffmpegProcess.Start();
			ffmpegProcess.BeginErrorReadLine();
			// Blocks this thread, and therefore Rec, until ffmpeg exits, whether it was asked to
			// quit or the stream ended.
			ffmpegProcess.WaitForExit();

			RecStopFfmpeg();
		}

		/// <summary>
		/// Ctrl+C handler. It does not set args.Cancel, so the console still terminates after
		/// ffmpeg has been sent its quit request.
		/// </summary>
		protected void RecFfmpeg_closeHandler(object sender, ConsoleCancelEventArgs args)
		{
			//コマンドプロンプトを閉じる。
			RecStopFfmpeg();
		}

		/// <summary>
		/// Asks a running ffmpeg to quit when the application domain exits.
		/// </summary>
		protected void RecFfmpeg_CurrentDomain_ProcessExit(object sender, EventArgs e)
		{
			RecStopFfmpeg();
		}

		/// <summary>
		/// Does nothing; the code that follows the process's end runs after WaitForExit in
		/// RecFfmpeg.
		/// </summary>
		private void RecFfmpeg_Exited(object sender, EventArgs e)
		{
		}

		/// <summary>
		/// Loop condition for Rec. It is set by RecStop, and by RecStopFfmpeg while ffmpeg is
		/// running, and cleared only at the start of Rec.
		/// </summary>
		bool _recStop = false;
		/// <summary>
		/// _recStop is set by RecStop, and here only while ffmpeg is still running, which means
		/// only for a stop asked from outside. The call made after WaitForExit in RecFfmpeg finds the process already
		/// exited, so a dropout leaves _recStop false and Rec records another part.
		/// </summary>
		private void RecStopFfmpeg()
		{
			// If Start threw, ffmpegProcess is set but never started, so HasExited throws
			// InvalidOperationException; that exception is swallowed here.
			try
			{
				if (ffmpegProcess != null)
				{
					if (!ffmpegProcess.HasExited)
					{
						_recStop = true;
						System.IO.StreamWriter sw = ffmpegProcess.StandardInput;
						// ffmpeg treats "q" on stdin as a request to finish writing the output and
						// exit. Closing the writer afterwards ends its input.
						sw.WriteLine("q");
						sw.Close();
					}
				}
			}
			catch (System.Exception ex)
			{
				// Any exception is swallowed, so a stop request on a process that is already gone
				// or unusable has no effect.
				if (ex.Source != null) { }
			}
		}

		/// <summary>
		/// The station list other than Jcba comes only from the downloaded JSON here.
		/// </summary>
		public List<CommunityFMStasionInfo> getCommunityStations()
		{
			return getCommunityStationsFromJson();
		}

		/// <summary>
		/// Downloads the JSON list synchronously and rebuilds each entry with the communityfm tag.
		/// Any exception, such as a network failure, an HTTP error status, invalid JSON or a JSON
		/// null, leaves the result empty.
		/// </summary>
		public List<CommunityFMStasionInfo> getCommunityStationsFromJson()
		{
			List<CommunityFMStasionInfo> ret = new List<CommunityFMStasionInfo>();

			try
			{
				// 設定ファイルのダウンロード
				System.Net.WebRequest req = System.Net.WebRequest.Create("https://station-lists.example/files/cyvimex/radio/communityfm.json");
				// GetResponse throws WebException for HTTP error statuses, which the catch below
				// turns into an empty list.
				System.Net.WebResponse res = req.GetResponse();
				Stream resStream = res.GetResponseStream();
				StreamReader sr = new StreamReader(resStream);
				// Despite its name, this holds the whole JSON text of the station list.
				String streamurl = sr.ReadToEnd();
				sr.Close();
				res.Close();

				// Json.NET matches JSON property names to the members of CommunityFMStasionInfo,
				// ignoring case by default.
				List<CommunityFMStasionInfo> list = Newtonsoft.Json.JsonConvert.DeserializeObject<List<CommunityFMStasionInfo>>(streamurl);
				//チェック
				foreach (CommunityFMStasionInfo item in list)
				{
					// Any service value in the JSON is replaced by "communityfm", which never
					// equals "JCBA", so GetStreamUrl uses each entry's StreamUrl directly.
					ret.Add(new CommunityFMStasionInfo("communityfm", item.Id, item.Name, item.Area, item.StreamUrl, item.Logo, item.Link, item.canPlay));
				}
			}catch (Exception e)
			{

			}

			return ret;
		}

		/// <summary>
		/// Builds a fixed station list in code, using the same constructor argument order as the
		/// other sources. The ids follow the CFM pattern with gaps in the numbering.
		/// </summary>
		public List<CommunityFMStasionInfo> getCommunityStationsFromCode()
		{
			List<CommunityFMStasionInfo> ret = new List<CommunityFMStasionInfo>();

			ret.Add(new CommunityFMStasionInfo("CommunityFM", "CFM001", "FMくしろ", "北海道", @"mmsh://simuledge.shibapon.net/FmKushiro?MSWMExt=.asf", @"http://csra.fm/logo/fm946.png", @"http://www.fm946.com/", "0"));
			ret.Add(new CommunityFMStasionInfo("CommunityFM", "CFM002", "FMわっぴ～", "北海道", @"mmsh://hdv5.nkansai.tv/wappy?MSWMExt=.asf", @"http://csra.fm/logo/wappy761.png", @"http://wappy761.jp/", "0"));
			ret.Add(new CommunityFMStasionInfo("CommunityFM", "CFM003", "FMりべーる", "北海道", @"mmsh://simuledge.shibapon.net/fm837?MSWMExt=.asf", @"http://csra.fm/logo/fm837.png", @"http://www.fm837.com/", "0"));
			ret.Add(new CommunityFMStasionInfo("CommunityFM", "CFM004", "FMいるか", "北海道", @"mms://hdv.nkansai.tv/iruka", @"http://csra.fm/logo/fmiruka.png", @"http://www.fmiruka.co.jp/", "0"));
			ret.Add(new CommunityFMStasionInfo("CommunityFM", "CFM005", "ラジオカロスサッポロ", "北海道", @"mms://hdv2.nkansai.tv/radiokaros", @"http://csra.fm/logo/radiokaros.png", @"http://www.radiokaros.com/", "0"));
			ret.Add(new CommunityFMStasionInfo("CommunityFM", "CFM006", "FMアップル", "北海道", @"mms://202.241.170.47:8080/", @"http://csra.fm/logo/765fm.png", @"http://765fm.com/", "0"));
			ret.Add(new CommunityFMStasionInfo("CommunityFM", "CFM007", "e-niwaFM", "北海道", @"mmsh://hdv4.nkansai.tv/eniwa?MSWMExt=.asf", @"http://csra.fm/logo/eniwa.png", @"http://www.e-niwa.tv/", "0"));
			ret.Add(new CommunityFMStasionInfo("CommunityFM", "CFM008", "FMおたる", "北海道", @"mmsh://hdv5.nkansai.tv/otaru?MSWMExt=.asf", @"http://csra.fm/logo/fmotaru.png", @"https://fmotaru.jp/", "0"));
			ret.Add(new CommunityFMStasionInfo("CommunityFM", "CFM009", "さっぽろ村ラジオ", "北海道", @"https://live-free1.videog.jp/live/_definst_/o-6vWWxUH1Ga/playlist.m3u8", @"http://csra.fm/logo/sapporomura-radio.png", @"https://sapporomura-radio.jp/", "0"));
			ret.Add(new CommunityFMStasionInfo("CommunityFM", "CFM010", "BeFM", "青森県", @"mmsh://hdv3.nkansai.tv/befm", @"http://csra.fm/logo/befm765.png", @"https://www.befm.co.jp/", "0"));
			ret.Add(new CommunityFMStasionInfo("CommunityFM", "CFM011", "みやこハーバーラジオ", "岩手県", @"mms://hdv2.nkansai.tv/miyako", @"http://csra.fm/logo/fmmiyako.png", @"http://miyakofm.com/", "0"));
			ret.Add(new CommunityFMStasionInfo("CommunityFM", "CFM012", "ラジオ石巻", "宮城県", @"mms://hdv2.nkansai.tv/ishinomaki", @"http://csra.fm/logo/fm764i.png", @"http://www.fm764.jp/", "0"));
			ret.Add(new CommunityFMStasionInfo("CommunityFM", "CFM014", "なとらじ", "宮城県", @"mms://hdv2.nkansai.tv/natori", @"http://csra.fm/logo/fm_natori801mhz.png", @"http://www.natori801.jp/", "0"));
			ret.Add(new CommunityFMStasionInfo("CommunityFM", "CFM015", "FMたいはく", "宮城県", @"mmsh://hdv5.nkansai.tv/taihaku?MSWMExt=.asf", @"http://csra.fm/logo/fmtaihaku.png", @"http://www.fm-t.net/", "0"));
			ret.Add(new CommunityFMStasionInfo("CommunityFM", "CFM016", "エフエム モットコム", "福島県", @"mms://hdv2.nkansai.tv/fmmotcom", @"http://csra.fm/logo/fm-mot.png", @"http://www.fm-mot.com/", "0"));
			ret.Add(new CommunityFMStasionInfo("CommunityFM", "CFM017", "FMいわき", "福島県", @"mms://hdv2.nkansai.tv/seawave", @"http://csra.fm/logo/fm-iwaki.png", @"http://www.fm-iwaki.co.jp/", "0"));
			ret.Add(new CommunityFMStasionInfo("CommunityFM", "CFM018", "エフエム会津", "福島県", @"mmsh://hdv3.nkansai.tv/aizu?MSWMExt=.asf", @"http://csra.fm/logo/fmaizu.png", @"http://www.fmaizu.com/", "0"));
			ret.Add(new CommunityFMStasionInfo("CommunityFM", "CFM019", "KOCOラジ", "福島県", @"mms://hdv2.nkansai.tv/kocofm", @"http://csra.fm/logo/kocofm.png", @"https://www.fm791.co.jp/", "0"));
			ret.Add(new CommunityFMStasionInfo("CommunityFM", "CFM020", "FMゆーとぴあ", "秋田県", @"mmsh://hdv3.nkansai.tv/yutopia?MSWMExt=.asf", @"http://csra.fm/logo/yutopia.png", @"http://www.yutopia.or.jp/~fm763/", "0"));
			ret.Add(new CommunityFMStasionInfo("CommunityFM", "CFM021", "横手かまくらエフエム", "秋田県", @"mmsh://hdv3.nkansai.tv/yokote?MSWMExt=.asf", @"http://csra.fm/logo/fmyokote.png", @"http://www.fmyokote.com/", "0"));
			ret.Add(new CommunityFMStasionInfo("CommunityFM", "CFM022", "鹿角きりたんぽFM", "秋田県", @"mmsh://hdv3.nkansai.tv/kiritampo?MSWMExt=.asf", @"http://csra.fm/logo/fm791.png", @"http://fm791.net/", "0"));
			ret.Add(new CommunityFMStasionInfo("CommunityFM", "CFM023", "FMぱるるん", "茨城県", @"mmsh://hdv4.nkansai.tv/palulun?MSWMExt=.asf", @"http://csra.fm/logo/fmpalulun.png", @"http://www.fmpalulun.co.jp/", "0"));
			ret.Add(new CommunityFMStasionInfo("CommunityFM", "CFM024", "ラヂオつくば", "茨城県", @"mmsh://hdv4.nkansai.tv/tsukuba?MSWMExt=.asf", @"http://csra.fm/logo/radio-tsukuba.png", @"http://radio-tsukuba.net/", "0"));
			ret.Add(new CommunityFMStasionInfo("CommunityFM", "CFM025", "たかはぎFM", "茨城県", @"mmsh://hdv3.nkansai.tv/takahagi?MSWMExt=.asf", @"http://csra.fm/logo/takahagi.png", @"http://t768.net/", "0"));
			ret.Add(new CommunityFMStasionInfo("CommunityFM", "CFM026", "FM-UU", "茨城県", @"mmsh://hdv4.nkansai.tv/fmuu?MSWMExt=.asf", @"http://csra.fm/logo/fmuu.png", @"http://fmuu.jp/", "0"));
			ret.Add(new CommunityFMStasionInfo("CommunityFM", "CFM028", "まえばしCITYエフエム", "群馬県", @"mmsh://radio.maebashi.fm:8080/mwave?MSWMExt=.asf", @"http://csra.fm/logo/maebashi.png", @"http://www.maebashi.fm/", "0"));
			ret.Add(new CommunityFMStasionInfo("CommunityFM", "CFM029", "REDS WAVE", "埼玉県", @"mms://hdv.nkansai.tv/redswave", @"http://csra.fm/logo/redswave.png", @"http://redswave.com/", "0"));
			ret.Add(new CommunityFMStasionInfo("CommunityFM", "CFM030", "FM Kawaguchi", "埼玉県", @"mmsh://hdv4.nkansai.tv/kawaguchi?MSWMExt=.asf", @"http://csra.fm/logo/kawaguchi.png", @"http://www.fm856.co.jp/", "0"));
			ret.Add(new CommunityFMStasionInfo("CommunityFM", "CFM032", "エフエムたちかわ", "東京都", @"mmsh://hdv3.nkansai.tv/tachikawa?MSWMExt=.asf", @"http://csra.fm/logo/fm844.png", @"http://www.fm844.co.jp/", "0"));
			ret.Add(new CommunityFMStasionInfo("CommunityFM", "CFM033", "調布FM", "東京都", @"mmsh://hdv3.nkansai.tv/chofu?MSWMExt=.asf", @"http://csra.fm/logo/chofu-fm.png", @"http://www.chofu-fm.com/", "0"));
			ret.Add(new CommunityFMStasionInfo("CommunityFM", "CFM034", "かつしかFM", "東京都", @"mmsh://hdv3.nkansai.tv/katsushika?MSWMExt=.asf", @"http://csra.fm/logo/kfm789.png", @"https://kfm789.co.jp/", "0"));
			ret.Add(new CommunityFMStasionInfo("CommunityFM", "CFM035", "レインボータウンFM", "東京都", @"mmsh://hdv3.nkansai.tv/rainbowtown?MSWMExt=.asf", @"http://csra.fm/logo/792fm.png", @"http://885fm.jp/", "0"));
			ret.Add(new CommunityFMStasionInfo("CommunityFM", "CFM036", "中央エフエム", "東京都", @"mms://hdv.nkansai.tv/radiocity", @"http://csra.fm/logo/fm840.png", @"http://fm840.jp/", "0"));
			ret.Add(new CommunityFMStasionInfo("CommunityFM", "CFM037", "FM戸塚", "神奈川県", @"mmsh://hdv3.nkansai.tv/totsuka?MSWMExt=.asf", @"http://csra.fm/logo/fm-totsuka.png", @"http://www.fm-totsuka.com/", "0"));
			ret.Add(new CommunityFMStasionInfo("CommunityFM", "CFM039", "FM kaon", "神奈川県", @"mmsh://hdv.nkansai.tv/kaon", @"http://csra.fm/logo/fmkaon.png", @"http://www.fmkaon.com/", "0"));
			ret.Add(new CommunityFMStasionInfo("CommunityFM", "CFM040", "あづみ野FM", "長野県", @"mms://hdv.nkansai.tv/azumino", @"http://csra.fm/logo/azuminofm.png", @"http://www.azuminofm.co.jp/", "0"));
			ret.Add(new CommunityFMStasionInfo("CommunityFM", "CFM041", "FMいずのくに", "静岡県", @"mmsh://hdv4.nkansai.tv/izunokuni?MSWMExt=.asf", @"http://csra.fm/logo/fmizunokuni.png", @"http://www.fmizunokuni.jp/", "0"));
			ret.Add(new CommunityFMStasionInfo("CommunityFM", "CFM042", "MID-FM", "愛知県", @"mmsh://simuledge.shibapon.net/mid-fm761?MSWMExt=.asf", @"http://csra.fm/logo/761.png", @"http://midfm761.com/", "0"));
			ret.Add(new CommunityFMStasionInfo("CommunityFM", "CFM043", "FMおかざき", "愛知県", @"mmsh://simuledge.shibapon.net/FmOkazaki?MSWMExt=.asf", @"http://csra.fm/logo/okazaki.png", @"http://www.fmokazaki.jp/", "0"));
			ret.Add(new CommunityFMStasionInfo("CommunityFM", "CFM044", "RADIO LOVEAT", "愛知県", @"mmsh://hdv3.nkansai.tv/toyota?MSWMExt=.asf", @"http://csra.fm/logo/loveat.png", @"http://www.loveat.co.jp/", "0"));
			ret.Add(new CommunityFMStasionInfo("CommunityFM", "CFM045", "Suzuka Voice FM", "三重県", @"mmsh://hdv4.nkansai.tv/suzuka?MSWMExt=.asf", @"http://csra.fm/logo/suzukavoice.png", @"http://suzuka-voice.fm/", "0"));
			ret.Add(new CommunityFMStasionInfo("CommunityFM", "CFM046", "ラジオ・ミュー", "富山県", @"mmsh://hdv4.nkansai.tv/radiomyu?MSWMExt=.asf", @"http://csra.fm/logo/fm761.png", @"http://www.fm761.co.jp/", "0"));
			// The last argument is "1" here, while most of the earlier entries use "0". Nothing in
			// this file reads that value when recording.
			ret.Add(new CommunityFMStasionInfo("CommunityFM", "CFM047", "ハーバーステーション", "福井県", @"http://211.11.77.51:8000/", @"http://csra.fm/logo/harbor779.png", @"http://harbor779.com/", "1"));
			ret.Add(new CommunityFMStasionInfo("CommunityFM", "CFM048", "FM丹波", "京都府", @"mms://211.1.40.29/tanba", @"http://csra.fm/logo/fukuchiyama.png", @"http://fukuchiyama.fm-tanba.jp/", "0"));
			ret.Add(new CommunityFMStasionInfo("CommunityFM", "CFM049", "京都三条ラジオカフェ", "京都府", @"mms://hdv3.nkansai.tv/radiocafe", @"http://csra.fm/logo/radiocafe.png", @"http://radiocafe.jp/", "0"));
			ret.Add(new CommunityFMStasionInfo("CommunityFM", "CFM050", "FMたんご", "京都府", @"mmsh://hdv4.nkansai.tv/tango?MSWMExt=.asf", @"http://csra.fm/logo/fmtango.png", @"http://fm-tango.jp/", "0"));
			ret.Add(new CommunityFMStasionInfo("CommunityFM", "CFM051", "RADIO MIX KYOTO", "京都府", @"mmsh://hdv5.nkansai.tv/radiomixkyoto?MSWMExt=.asf", @"http://csra.fm/logo/radiomixkyoto.png", @"http://radiomix.kyoto/", "0"));
			ret.Add(new CommunityFMStasionInfo("CommunityFM", "CFM052", "YES-fm", "大阪府", @"mmsh://hdv3.nkansai.tv/yesfm?MSWMExt=.asf", @"http://csra.fm/logo/yesfm.png", @"https://www.yesfm.jp/", "0"));
			ret.Add(new CommunityFMStasionInfo("CommunityFM", "CFM053", "エフエムわいわい", "兵庫県", @"mms://hdv2.nkansai.tv/fmyy", @"http://csra.fm/logo/tcc117.png", @"https://tcc117.jp/fmyy/", "0"));
			ret.Add(new CommunityFMStasionInfo("CommunityFM", "CFM054", "FMジャングル", "兵庫県", @"mmsh://hdv3.nkansai.tv/jungle?MSWMExt=.asf", @"http://csra.fm/logo/764.png", @"http://www.764.fm/", "0"));
			ret.Add(new CommunityFMStasionInfo("CommunityFM", "CFM055", "BAN-BANラジオ", "兵庫県", @"mmsh://hdv3.nkansai.tv/banban?MSWMExt=.asf", @"http://csra.fm/logo/banban.png", @"http://www.banban.jp/radio/", "0"));
			ret.Add(new CommunityFMStasionInfo("CommunityFM", "CFM056", "エフエムあまがさき", "兵庫県", @"mms://hdv.nkansai.tv/aiai", @"http://csra.fm/logo/fmaiai.png", @"http://fmaiai.com/", "0"));
			ret.Add(new CommunityFMStasionInfo("CommunityFM", "CFM057", "FM MOOV KOBE", "兵庫県", @"mmsh://hdv4.nkansai.tv/fmmoov?MSWMExt=.asf", @"http://csra.fm/logo/fmmoov.png", @"http://www.fm-moov.com/", "0"));
			ret.Add(new CommunityFMStasionInfo("CommunityFM", "CFM060", "DARAZ FM", "鳥取県", @"mmsh://121.1.145.25:8080/streaming.asf", @"http://csra.fm/logo/darazfm.png", @"http://www.darazfm.com/", "0"));
			ret.Add(new CommunityFMStasionInfo("CommunityFM", "CFM061", "FMびざん", "徳島県", @"mmsh://simuledge.shibapon.net/B-FM791?MSWMExt=.asf", @"http://csra.fm/logo/bfm.png", @"http://www.bfm.jp/", "0"));
			ret.Add(new CommunityFMStasionInfo("CommunityFM", "CFM062", "FM SUN", "香川県", @"mmsh://hdv4.nkansai.tv/fmsun?MSWMExt=.asf", @"http://csra.fm/logo/fmsun.png", @"http://www.kbn.ne.jp/fm/index.html", "0"));
			ret.Add(new CommunityFMStasionInfo("CommunityFM", "CFM063", "FM KITAQ", "福岡県", @"mms://st1.shimabara.jp/fmkitaq", @"http://csra.fm/logo/fm-kitaq.png", @"http://www.fm-kitaq.com/", "0"));
			ret.Add(new CommunityFMStasionInfo("CommunityFM", "CFM064", "スターコーンFM", "福岡県", @"mms://hdv.nkansai.tv/starcorn", @"http://csra.fm/logo/starcornfm.png", @"http://www.starcornfm.com/", "0"));
			ret.Add(new CommunityFMStasionInfo("CommunityFM", "CFM065", "コミュニティラジオ天神", "福岡県", @"mms://st1.shimabara.jp/comiten", @"http://csra.fm/logo/comiten.png", @"http://comiten.jp/", "0"));
			ret.Add(new CommunityFMStasionInfo("CommunityFM", "CFM066", "AIR STATION HIBIKI", "福岡県", @"mms://hdv3.nkansai.tv/hibiki", @"http://csra.fm/logo/hibiki882.png", @"https://www.hibiki882.jp/", "0"));
			ret.Add(new CommunityFMStasionInfo("CommunityFM", "CFM067", "FMしまばら", "長崎県", @"mms://st1.shimabara.jp/fmlive", @"http://csra.fm/logo/shimabara.png", @"http://www.shimabara.fm/", "0"));
			ret.Add(new CommunityFMStasionInfo("CommunityFM", "CFM068", "あまみFM", "鹿児島県", @"mms://hdv.nkansai.tv/amami", @"http://csra.fm/logo/npo-d.png", @"http://www.npo-d.org/", "0"));
			ret.Add(new CommunityFMStasionInfo("CommunityFM", "CFM069", "FMうるま", "沖縄県", @"mms://hdv.nkansai.tv/fm-uruma", @"http://csra.fm/logo/fm-uruma.png", @"https://fmuruma.com/", "0"));
			ret.Add(new CommunityFMStasionInfo("CommunityFM", "CFM070", "FM21", "沖縄県", @"mmsh://hdv4.nkansai.tv/fm21?MSWMExt=.asf", @"http://csra.fm/logo/fm21.png", @"http://www.fm21.net/", "0"));
			ret.Add(new CommunityFMStasionInfo("CommunityFM", "CFM071", "FMレキオ", "沖縄県", @"mmsh://hdv4.nkansai.tv/lequio?MSWMExt=.asf", @"http://csra.fm/logo/fmlequio.png", @"http://www.fmlequio.com/", "0"));
			ret.Add(new CommunityFMStasionInfo("CommunityFM", "CFM072", "FMもとぶ", "沖縄県", @"mms://hdv2.nkansai.tv/motob", @"http://csra.fm/logo/motob.png", @"http://www.motob.net/", "0"));
			ret.Add(new CommunityFMStasionInfo("CommunityFM", "CFM073", "FMくめじま", "沖縄県", @"mmsh://hdv3.nkansai.tv/kumejima?MSWMExt=.asf", @"http://csra.fm/logo/fmkumejima.png", @"http://fmkumejima.com/", "0"));
			ret.Add(new CommunityFMStasionInfo("CommunityFM", "CFM074", "FMよなばる", "沖縄県", @"mms://hdv.nkansai.tv/yonabaru", @"http://csra.fm/logo/fmyonabaru.png", @"http://www.fm-yonabaru.site/", "0"));
			ret.Add(new CommunityFMStasionInfo("CommunityFM", "CFM075", "えふえむ・エヌ・ワン", "石川県", @"https://hls-audio.fmn1.jp/live/stream.m3u8", @"http://csra.fm/logo/fmn1.png", @"https://www.fmn1.jp/", "0"));
			ret.Add(new CommunityFMStasionInfo("CommunityFM", "CFM076", "FM GENKI", "兵庫県", @"mmsh://hdv5.nkansai.tv/genki/?MSWMExt=.asf", @"http://csra.fm/logo/fmgenki.png", @"https://fmgenki.jp/", "0"));
			// The address carries a query string. RecFfmpeg passes it to ffmpeg inside double
			// quotes, so ? and & need no escaping on the command line.
			ret.Add(new CommunityFMStasionInfo("CommunityFM", "CFM077", "エフエム世田谷", "東京都", @"http://hls1.bitmedia.ne.jp/hlsdata/fm834/playlist.m3u8?1250000151104", @"https://fmsetagaya.com/wp/wp-content/uploads/2019/01/rogo01.gif", @"https://fmsetagaya.com/", "0"));
			ret.Add(new CommunityFMStasionInfo("CommunityFM", "CFM078", "湘南ビーチFM", "神奈川県", @"http://shonanbeachfm.out.airtime.pro:8000/shonanbeachfm_c", @"http://csra.fm/logo/beachfm.png", @"https://www.beachfm.co.jp/", "1"));
			ret.Add(new CommunityFMStasionInfo("CommunityFM", "CFM079", "FM815", "香川県", @"mmsh://hdv4.nkansai.tv/takamatsu", @"http://csra.fm/logo/fm815.png", @"https://www.fm815.com/", "0"));
			ret.Add(new CommunityFMStasionInfo("CommunityFM", "CFM080", "かわさきFM", "神奈川県", @"mmsh://hdv3.nkansai.tv/kawasaki", @"http://csra.fm/logo/kawasakifm.png", @"https://www.kawasakifm.co.jp/", "0"));
			ret.Add(new CommunityFMStasionInfo("CommunityFM", "CFM081", "RADIOワンダーストレージFMドラマシティ", "北海道", @"http://153.126.158.50/live1/radiotxt.m3u8", @"http://csra.fm/logo/dramacity.png", @"http://776.fm/", "0"));
			ret.Add(new CommunityFMStasionInfo("CommunityFM", "CFM082", "fm GIG Aチャンネル", "京都府", @"http://219.117.222.167:8020/giglive", @"https://cdn.amebaowndme.com/madrid-prd/madrid-web/images/sites/830713/020f1c055808fcf84243c993ffe73ecf_fb65bc70fc51ac3e43837fc5170d052f.jpg", @"https://www.fm-gig.net/", "1"));
			ret.Add(new CommunityFMStasionInfo("CommunityFM", "CFM083", "fm GIG Bチャンネル", "京都府", @"http://219.117.222.166:8020/giglive2", @"https://cdn.amebaowndme.com/madrid-prd/madrid-web/images/sites/830713/020f1c055808fcf84243c993ffe73ecf_fb65bc70fc51ac3e43837fc5170d052f.jpg", @"https://www.fm-gig.net/", "1"));
			ret.Add(new CommunityFMStasionInfo("CommunityFM", "CFM084", "エフエムしろいし", "北海道", @"mms://hdv5.nkansai.tv/shiroishi", @"http://csra.fm/logo/shiroishi.png", @"https://www.830.fm/", "0"));
			ret.Add(new CommunityFMStasionInfo("CommunityFM", "CFM085", "Rakuten.FM TOHOKU", "宮城県", @"https://rakuteneagles-live.hls.wselive.stream.ne.jp/hls-live/1/rakuteneagles-live/livestream/playlist.m3u8", @"https://www.rakuteneagles.jp/radio/images/logo_2018.png", @"https://www.rakuteneagles.jp/radio/index.html", "0"));
			ret.Add(new CommunityFMStasionInfo("CommunityFM", "CFM087", "ＦＭかほく", "石川県", @"http://radio.kahoku.net:8000", @"http://fm.kahoku.net/wp-content/uploads/2018/05/fmkahoku_logo.jpg", @"https://fm.kahoku.net/", "1"));
			ret.Add(new CommunityFMStasionInfo("CommunityFM", "CFM088", "ラヂオきしわだ", "大阪府", @"http://61.89.201.27:8000/radikishi.mp3", @"https://www.radiokishiwada.jp/data/html/template/default/img/common/logo.jpg", @"https://www.radiokishiwada.jp/", "1"));
			ret.Add(new CommunityFMStasionInfo("CommunityFM", "CFM089", "エフエムつやま", "岡山県", @"http://36.3.114.78:1080/fmtsuyama_live.ogg", @"https://www.fm-tsuyama.jp/wphome/wp-content/uploads/2017/09/cff190c4dff2410b2fa95854a4ffb6f0.gif", @"https://www.fm-tsuyama.jp/", "1"));
			ret.Add(new CommunityFMStasionInfo("CommunityFM", "CFM090", "FMニライ", "沖縄県", @"mmsh://hdv3.nkansai.tv/nirai?MSWMExt=.asf", @"http://csra.fm/logo/fm-nirai.png", @"https://www.fmnirai.com/", "0"));
			ret.Add(new CommunityFMStasionInfo("CommunityFM", "CFM091", "FMたるみず", "鹿児島県", @"http://157.7.130.165:8000/fm777", @"http://60.43.142.175/mwbhpwp/wp-content/uploads/header.jpg", @"http://www.fm777.net/", "1"));
			ret.Add(new CommunityFMStasionInfo("CommunityFM", "CFM092", "FMひらかた", "大阪府", @"rtmp://host02.media-gather.jp/_media__mg00009kj5c_live/_definst_/1359071597_3874", @"http://www.kiku-fm779.com/Resource/Title.png", @"http://www.kiku-fm779.com/", "0"));
			ret.Add(new CommunityFMStasionInfo("CommunityFM", "CFM093", "FM HOT 839", "神奈川県", @"http://mtist.as.smartstream.ne.jp/30080/livestream/playlist.m3u8", @"http://csra.fm/logo/fmsagami.png", @"https://fm839.com/", "1"));
			ret.Add(new CommunityFMStasionInfo("CommunityFM", "CFM094", "RadiCro", "兵庫県", @"http://121.1.243.147:8050/broadwavehigh.mp3", @"http://radicro.com/images/logo.png", @"http://radicro.com/", "1"));

			// From here to the end, every entry has canPlay "1" and an HLS playlist (.m3u8)
			// address, which ffmpeg reads as an HLS input.
			ret.Add(new CommunityFMStasionInfo("CommunityFM", "CFM095", "FMあばしり", "北海道", @"http://mtist.as.smartstream.ne.jp/30058/livestream/playlist.m3u8", @"http://csra.fm/logo/fmabashiri.png", @"https://www.lia-abashiri.com/fm", "1"));
			ret.Add(new CommunityFMStasionInfo("CommunityFM", "CFM096", "FMねむろ", "北海道", @"http://mtist.as.smartstream.ne.jp/30045/livestream/playlist.m3u8", @"http://csra.fm/logo/763fm.png", @"http://www.fmnemuro.com/", "1"));
			ret.Add(new CommunityFMStasionInfo("CommunityFM", "CFM097", "FM JAGA", "北海道", @"http://mtist.as.smartstream.ne.jp/30016/livestream/playlist.m3u8", @"http://csra.fm/logo/jaga.png", @"https://jaga.fm/", "1"));
			ret.Add(new CommunityFMStasionInfo("CommunityFM", "CFM098", "FM WING", "北海道", @"http://mtist.as.smartstream.ne.jp/30038/livestream/playlist.m3u8", @"http://csra.fm/logo/fmwing.png", @"http://www.fmwing.com/", "1"));
			ret.Add(new CommunityFMStasionInfo("CommunityFM", "CFM099", "三角山放送局", "北海道", @"http://mtist.as.smartstream.ne.jp/30005/livestream/playlist.m3u8", @"http://csra.fm/logo/sankakuyama.png", @"http://www.sankakuyama.co.jp/", "1"));
			ret.Add(new CommunityFMStasionInfo("CommunityFM", "CFM100", "ラジオニセコ", "北海道", @"http://mtist.as.smartstream.ne.jp/30060/livestream/playlist.m3u8", @"http://csra.fm/logo/radioniseko.png", @"http://radioniseko.jp/", "1"));
			ret.Add(new CommunityFMStasionInfo("CommunityFM", "CFM101", "カシオペアFM", "岩手県", @"http://mtist.as.smartstream.ne.jp/30050/livestream/playlist.m3u8", @"http://csra.fm/logo/cassiopeia.png", @"http://779.jp/", "1"));
			ret.Add(new CommunityFMStasionInfo("CommunityFM", "CFM102", "ラヂオもりおか", "岩手県", @"http://mtist.as.smartstream.ne.jp/30017/livestream/playlist.m3u8", @"http://csra.fm/logo/radiomorioka.png", @"http://radiomorioka.co.jp/", "1"));
			ret.Add(new CommunityFMStasionInfo("CommunityFM", "CFM103", "ラヂオ気仙沼", "宮城県", @"http://mtist.as.smartstream.ne.jp/30094/livestream/playlist.m3u8", @"http://csra.fm/logo/fmkesennuma.png", @"http://kfm775.co.jp/", "1"));
			ret.Add(new CommunityFMStasionInfo("CommunityFM", "CFM104", "BAY WAVE", "宮城県", @"http://mtist.as.smartstream.ne.jp/30056/livestream/playlist.m3u8", @"http://csra.fm/logo/bay-wave.png", @"http://www.bay-wave.co.jp/", "1"));
			ret.Add(new CommunityFMStasionInfo("CommunityFM", "CFM105", "RADIO3", "宮城県", @"http://mtist.as.smartstream.ne.jp/30007/livestream/playlist.m3u8", @"http://csra.fm/logo/radio3.png", @"https://www.radio3.jp/", "1"));
			ret.Add(new CommunityFMStasionInfo("CommunityFM", "CFM106", "fmいずみ", "宮城県", @"http://mtist.as.smartstream.ne.jp/30018/livestream/playlist.m3u8", @"http://csra.fm/logo/fm797.png", @"https://www.fm797.co.jp/", "1"));
			ret.Add(new CommunityFMStasionInfo("CommunityFM", "CFM107", "エフエム椿台", "秋田県", @"http://mtist.as.smartstream.ne.jp/30014/livestream/playlist.m3u8", @"http://csra.fm/logo/fmtsubakidai.png", @"http://www.fm796.com/", "1"));
			ret.Add(new CommunityFMStasionInfo("CommunityFM", "CFM108", "FMひたち", "茨城県", @"http://mtist.as.smartstream.ne.jp/30023/livestream/playlist.m3u8", @"http://csra.fm/logo/hitachi.png", @"https://www.hfm.or.jp/", "1"));
			ret.Add(new CommunityFMStasionInfo("CommunityFM", "CFM109", "フラワーラジオ", "埼玉県", @"http://mtist.as.smartstream.ne.jp/30002/livestream/playlist.m3u8", @"http://csra.fm/logo/fm767f.png", @"https://fm767.com/", "1"));
			ret.Add(new CommunityFMStasionInfo("CommunityFM", "CFM110", "ハローハッピー・こしがやエフエム", "埼玉県", @"http://mtist.as.smartstream.ne.jp/30096/livestream/playlist.m3u8", @"http://csra.fm/logo/koshigaya.png", @"https://koshigayafm.co.jp/", "1"));
			ret.Add(new CommunityFMStasionInfo("CommunityFM", "CFM111", "コマラジ", "東京都", @"http://mtist.as.smartstream.ne.jp/30051/livestream/playlist.m3u8", @"http://csra.fm/logo/komaradi.png", @"https://www.komae.fm/", "1"));
			ret.Add(new CommunityFMStasionInfo("CommunityFM", "CFM112", "ラジオフチューズ", "東京都", @"http://mtist.as.smartstream.ne.jp/30059/livestream/playlist.m3u8", @"http://csra.fm/logo/radio-fuchues.png", @"https://www.radio-fuchues.tokyo/", "1"));
			ret.Add(new CommunityFMStasionInfo("CommunityFM", "CFM113", "Tokyo Star Radio", "東京都", @"http://mtist.as.smartstream.ne.jp/30081/livestream/playlist.m3u8", @"http://csra.fm/logo/775fm.png", @"https://775fm.com/", "1"));
			ret.Add(new CommunityFMStasionInfo("CommunityFM", "CFM114", "マリンFM", "神奈川県", @"http://mtist.as.smartstream.ne.jp/30065/livestream/playlist.m3u8", @"http://csra.fm/logo/marinefm.png", @"http://www.marine-fm.com/", "1"));
			ret.Add(new CommunityFMStasionInfo("CommunityFM", "CFM115", "Ciao！", "静岡県", @"http://mtist.as.smartstream.ne.jp/30062/livestream/playlist.m3u8", @"http://csra.fm/logo/ciao796.png", @"http://www.ciao796.com/", "1"));
			ret.Add(new CommunityFMStasionInfo("CommunityFM", "CFM116", "FMおとくに", "京都府", @"http://mtist.as.smartstream.ne.jp/30063/livestream/playlist.m3u8", @"http://csra.fm/logo/fmotokuni.png", @"http://fm-otokuni.com/", "1"));
			ret.Add(new CommunityFMStasionInfo("CommunityFM", "CFM117", "エフエムひらかた", "大阪府", @"http://mtist.as.smartstream.ne.jp/30049/livestream/playlist.m3u8", @"http://csra.fm/logo/kiku-fm779.png", @"http://www.kiku-fm779.com/", "1"));
			ret.Add(new CommunityFMStasionInfo("CommunityFM", "CFM118", "FMのべおか", "宮崎県", @"http://mtist.as.smartstream.ne.jp/30088/livestream/playlist.m3u8", @"http://csra.fm/logo/fmnobeoka.png", @"https://www.fmnobeoka.jp/", "1"));
			ret.Add(new CommunityFMStasionInfo("CommunityFM", "CFM119", "エフエムたつごう", "鹿児島県", @"http://mtist.as.smartstream.ne.jp/30072/livestream/playlist.m3u8", @"http://csra.fm/logo/fmtatsugo.png", @"http://tatsugo.fm-s.org/", "1"));
			ret.Add(new CommunityFMStasionInfo("CommunityFM", "CFM120", "ハートFMなんじょう", "沖縄県", @"http://mtist.as.smartstream.ne.jp/30091/livestream/playlist.m3u8", @"http://csra.fm/logo/heartfmnanjo.png", @"https://www.hfmn.okinawa/", "1"));
			ret.Add(new CommunityFMStasionInfo("CommunityFM", "CFM121", "FMぎのわん", "沖縄県", @"http://mtist.as.smartstream.ne.jp/30093/livestream/playlist.m3u8", @"http://csra.fm/logo/ginowan.png", @"http://fmginowan.com/", "1"));
			ret.Add(new CommunityFMStasionInfo("CommunityFM", "CFM122", "ぎのわんシティFM", "沖縄県", @"http://mtist.as.smartstream.ne.jp/30098/livestream/playlist.m3u8", @"http://csra.fm/logo/ginowancity.png", @"http://gcfm818.com/", "1"));
			ret.Add(new CommunityFMStasionInfo("CommunityFM", "CFM123", "fm那覇", "沖縄県", @"http://mtist.as.smartstream.ne.jp/30068/livestream/playlist.m3u8", @"http://csra.fm/logo/fmnaha.png", @"http://www.fmnaha.jp/", "1"));
			ret.Add(new CommunityFMStasionInfo("CommunityFM", "CFM124", "FMとよみ", "沖縄県", @"http://mtist.as.smartstream.ne.jp/30083/livestream/playlist.m3u8", @"http://csra.fm/logo/fm-toyomi.png", @"http://www.fm-toyomi.com/", "1"));
			ret.Add(new CommunityFMStasionInfo("CommunityFM", "CFM125", "FMいしがき", "沖縄県", @"http://mtist.as.smartstream.ne.jp/30069/livestream/playlist.m3u8", @"http://csra.fm/logo/fmishigaki.png", @"https://www.fmishigaki.jp/", "1"));
			// The list is returned in insertion order, which is the order the lookup loops scan.
			return ret;
		}
	}

}
