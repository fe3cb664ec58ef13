/*
 * Runs one radio recording as a console process: it parses the command-line options, fills the
 * shared static library item, and RecRadio starts the recorder that matches the service key, after
 * which Main's parse callback sleeps until exitSystem becomes true. A stop can start from a
 * console control event, from Ctrl+C, from the parent-process watch timer, or from a recorder
 * method once its own Rec call has returned. All of these go through closing, which holds a lock
 * while it stops whichever recorder field is set and takes its output path. It then runs
 * AddLibrary, AddiTunes and Copy, which all read the shared item and partly rewrite it. Setting
 * exitSystem at the end lets Main leave, optionally after asking about suspending the OS.
 */
using System;
using System.Collections.Generic;
using CommandLine;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using CyviMex.RecRadio.Common;
using System.Globalization;
using CyviMex.DB.Sqlite;
using CyviMex.Common;
using System.Timers;

namespace CyviMex.RecRadio
{
    /// <summary>
    /// All state is static because the console handler thread, the timer callback, the recorder
    /// events and Main reach it without sharing an instance.
    /// </summary>
    class Program
    {
        /// <summary>
        /// Absolute output path from the options; the recording itself goes to item.filepath, which
        /// adds a timestamp suffix to this name.
        /// </summary>
        private static string filename;
        private static string tempFilename;
        /// <summary>
        /// Service key from the options; RecRadio's switch compares it case-sensitively.
        /// </summary>
        private static string service;
        /// <summary>
        /// Performer text from the options; it is the starting value of item.pfm and is passed as
        /// it is to the ListenRadio and Ag recorders.
        /// </summary>
        private static string pfm;

        /// <summary>
        /// Process watched by TimerCallback; set only when the parent id option parses as an
        /// integer.
        /// </summary>
        static Process parentProcess;
        /// <summary>
        /// One field per recorder kind. A non-null field tells closingRecorders and Main's error
        /// path which recorder is running, and each branch clears its field once stopped so a
        /// repeated closing call skips it.
        /// </summary>
        static Radiko radikoRecorder;
        static RadikoTimeFree radikoTimeFreeRecorder;
        static Radiru radiruRecorder;
        static Radio.ListenRadio litenRadioRecorder;
        static Radio.Ag agRecorder;
        static Radio.Jcba jcbaRecorder;
        static Radio.CommunityFM communityFMRecorder;
        static Radio.Ottava OttavaRecorder;
        static Radio.Suono SuonoRecorder;
        static Radio.BackstageCafe BackstageCafeRecorder;
        static Radio.FmSetagaya FmSetagayaRecorder;
        static Radio.Wrep WrepRecorder;
        static Radio.ShibuyaCrossFM ShibuyaCrossFMRecorder;
        static Radio.Abema AbemaRadioRecorder;
        static Radio.NonstopCasiopea NonstopCasiopeaRecorder;
        static SoundCapture scRecorder;
        static Shoutcast shoutcastRecorder;
        static Asx asxRecorder;
        /// <summary>
        /// Serializes closing so the console handler, the Ctrl+C handler, the parent-watch timer
        /// and the recorder methods cannot stop and post-process the same recording at the same
        /// time.
        /// </summary>
        static readonly object closingLock = new object();

        /// <summary>
        /// Set after the first library attempt on a non-empty file, whether or not the insert
        /// succeeded, so later closing calls do not insert the recording again.
        /// </summary>
        static bool isLibraryAdded = false;

        /// <summary>
        /// Single record describing the recording: Main builds it, the recorder methods refine
        /// title, filepath, pfm and dates, SpendTime updates the duration, and AddLibrary,
        /// AddiTunes and Copy consume it at the end.
        /// </summary>
        static Library.RadioLibraryDBItem item = new Library.RadioLibraryDBItem();

        /// <summary>
        /// Time-free window bounds as raw yyyyMMddHHmmss strings, and the start margin as given;
        /// each is parsed where it is used.
        /// </summary>
        static string startDateTime;
        static string endDateTime;
        static string startMargin;
        /// <summary>
        /// Selects the time-free recorder in the radiko branch of RecRadio.
        /// </summary>
        static bool isTimeFree = false;
        /// <summary>
        /// With repeat, RecRadikoTimeFree moves the given window onto the current day before
        /// recording.
        /// </summary>
        static bool repeat = false;
        /// <summary>
        /// Enables the program lookups that rewrite item.title, item.filepath and item.pfm before
        /// recording starts.
        /// </summary>
        static bool doGetTitle = false;
        /// <summary>
        /// Parsed start margin; 0 when the option is missing or not a number. Main adds it to the
        /// current time as seconds, and RecRadikoTimeFree subtracts it as minutes.
        /// </summary>
        static double smargin;
        /// <summary>
        /// When copyPath is set, Copy writes a second file there; copyFormat is either the literal
        /// "copy" for a byte copy or an extension, dot included, to convert to.
        /// </summary>
        static string copyPath;
        static string copyFormat;
        static bool doSuspend = false;
        static bool addiTunes = false;
        /// <summary>
        /// Both flags change only the name of the copy made by Copy, not item.title.
        /// </summary>
        static bool removeStationNameText = false;
        static bool removeTimeFreeText = false;

        /// <summary>
        /// Read by SpendTime to decide whether a progress update is shown; closingRecorders resets
        /// it to false.
        /// </summary>
        static bool isStoped = false;
        /// <summary>
        /// Polled by Main every 500 ms; closingRecorders, a parse failure, an unknown service key,
        /// a setup exception or getFileName failing set it and let Main's wait loop end.
        /// </summary>
        static bool exitSystem = false;

        const int SW_HIDE = 0;
        /// <summary>
        /// Tray icon whose tooltip shows the title and elapsed time; the exit paths hide it so no
        /// stale icon remains in the tray.
        /// </summary>
        static NotifyIcon notifyIcon = new NotifyIcon();
        /// <summary>
        /// Keeps the console control delegate referenced from a static field so it is not collected
        /// while native code still holds it.
        /// </summary>
        static EventHandler _handler;

        /// <summary>
        /// Registers or removes a console control handler, which receives close, logoff and
        /// shutdown events as well as Ctrl+C and Ctrl+Break.
        /// </summary>
        [DllImport("Kernel32")]
        static extern bool SetConsoleCtrlHandler(EventHandler handler, bool add);

        [DllImport("Kernel32")]
        static extern IntPtr GetConsoleWindow();

        [DllImport("user32.dll")]
        private static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

        /// <summary>
        /// Adds a folder to the search path used for later native DLL loads.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern bool SetDllDirectory(string lpPathName);

        /// <summary>
        /// Managed form of the native console handler routine: it receives the event code and
        /// returns true when the event was handled.
        /// </summary>
        private delegate bool EventHandler(CtrlType sig);

        /// <summary>
        /// Codes the system passes to the console handler; the numbering follows those values,
        /// which is why 3 and 4 are absent.
        /// </summary>
        enum CtrlType
        {
            CTRL_C_EVENT = 0,
            CTRL_BREAK_EVENT = 1,
            CTRL_CLOSE_EVENT = 2,
            CTRL_LOGOFF_EVENT = 5,
            CTRL_SHUTDOWN_EVENT = 6
        }

        /// <summary>
        /// Called on a thread the system creates for each console control event. It runs the whole
        /// closing sequence before it returns true, so the stop and post-processing get the chance
        /// to finish before the process is ended for close, logoff or shutdown.
        /// </summary>
        private static bool Handler(CtrlType sig)
        {
            closing();
            notifyIcon.Visible = false;

            return true;
        }

        /// <summary>
        /// The WinForms tray icon and the modal dialog in Suspend need a single-threaded apartment
        /// on this thread.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            var handle = Process.GetCurrentProcess().MainWindowHandle;
            // Both the native handler and CancelKeyPress are hooked; closeHandler cancels the
            // default Ctrl+C termination so closing can run to the end.
            _handler += new EventHandler(Handler);
            SetConsoleCtrlHandler(_handler, true);
            Console.CancelKeyPress += new ConsoleCancelEventHandler(closeHandler);

            // Set before any recorder exists, so native libraries placed in libs are found by
            // later loads.
            SetDllDirectory("libs");

            ParserResult<RadioRacorderOptions> result;
            try
            {
                // The tray tooltip has a length limit and its setter throws when it is exceeded,
                // hence the 30-character cut and the try block. Example: a 45-character name keeps
                // its first 30 characters followed by an ellipsis.
                string streamTitle = "[録音] - らじれこ";

                string streamStation = getFileName(filename);
                if (!string.IsNullOrEmpty(streamStation))
                {
                    if (streamStation.Length >= 30)
                    {
                        streamStation = streamStation.Substring(0, 30) + "…";
                    }
                    streamTitle = "[録音] " + streamStation + " - らじれこ";
                }
                // The tray icon reuses the icon associated with the running executable.
                notifyIcon.Icon = System.Drawing.Icon.ExtractAssociatedIcon(System.Reflection.Assembly.GetExecutingAssembly().Location);
                notifyIcon.Visible = true;
                notifyIcon.Text = streamTitle;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }

            // No message loop runs here, so the async recorders must continue on the thread pool,
            // as they do with a tray icon on Windows; WinForms under Mono installs its context for it.
            System.Threading.SynchronizationContext.SetSynchronizationContext(null);

            // Parser.Default writes help and parse errors to the console itself; only the outcome
            // is handled here.
            result = Parser.Default.ParseArguments<RadioRacorderOptions>(args);
            result.WithNotParsed(o =>
            {
                Console.WriteLine("コマンドライン引数の解析に失敗");
                // On a parse failure no recording starts; exitSystem and the hidden icon let Main
                // return at once.
                exitSystem = true;
                notifyIcon.Visible = false;
            });
            result.WithParsed(opts =>
            {
                // The parent watch starts before the required-option checks. If the service,
                // channel or output file is missing, the process exits with code 0 and records
                // nothing.
                if (!string.IsNullOrEmpty(opts.ParentProcessId)) MonitoringParent(opts.ParentProcessId);
                if (string.IsNullOrEmpty(opts.Service)) { Environment.Exit(0); }
                if (string.IsNullOrEmpty(opts.Channel)) { Environment.Exit(0); }
                if (string.IsNullOrEmpty(opts.OutputFile)) { Environment.Exit(0); }

                try
                {
                    service = opts.Service;
                    string channel = opts.Channel;
                    // GetFullPath makes the path absolute, so GetDirectoryName below and in
                    // RecRadio yields a real folder.
                    filename = Path.GetFullPath(opts.OutputFile);
                    tempFilename = filename;
                    isTimeFree = opts.TimeFree;
                    pfm = opts.Pfm;
                    startDateTime = opts.StartDateTime;
                    endDateTime = opts.EndDateTime;
                    repeat = opts.Repeat;
                    doGetTitle = opts.GetTitle;
                    startMargin = opts.StartMargin;
                    copyPath = opts.CopyPath;
                    copyFormat = opts.CopyFormat;
                    addiTunes = opts.AddiTunes;
                    removeStationNameText = opts.RemoveStationNameText;
                    removeTimeFreeText = opts.RemoveTimeFreeText;
                    doSuspend = opts.Suspend;

                    // Item
                    item.title = getFileName(filename);
                    // The recording path gets the current local time appended, so runs started in
                    // different seconds write different files: out\show.m4a becomes
                    // out\show_yyyyMMddHHmmss.m4a.
                    item.filepath = Path.GetDirectoryName(filename) + "\\" + Path.GetFileNameWithoutExtension(filename) + "_" + DateTime.Now.ToString("yyyyMMddHHmmss") + Path.GetExtension(filename);
                    item.service = service;
                    item.station = channel;
                    // Three lines: service.station, then the title, then the recording path.
                    item.description = item.service + "." + item.station + Environment.NewLine +  item.title + Environment.NewLine + item.filepath;
                    // startDt is the process start time; onairtime starts equal to it and is moved
                    // below only when a numeric start margin is given.
                    item.startDt = DateTime.Now;
                    item.onairtime = item.startDt;
                    item.pfm = pfm;
                    item.extra = "";
                    if (!string.IsNullOrEmpty(startMargin))
                    {
                        smargin = 0;
                        // TryParse sets smargin to 0 when the text is not a number, and onairtime
                        // then stays at startDt.
                        if (double.TryParse(startMargin, out smargin))
                        {
                            // onairtime takes its date from now plus the margin in seconds and,
                            // when startDateTime is given, its time of day from that value.
                            // Example: margin 90 at 23:59:00 with a startDateTime ending in 000100
                            // gives the next day at 00:01:00.
                            DateTime orgDt = DateTime.Now.AddSeconds(smargin);
                            if (!string.IsNullOrEmpty(startDateTime))
                            {
                                DateTime val = DateTime.Now;
                                // If startDateTime is not in yyyyMMddHHmmss form, TryParseExact
                                // sets val to DateTime.MinValue, so the time of day becomes
                                // 00:00:00.
                                DateTime.TryParseExact(startDateTime, "yyyyMMddHHmmss", CultureInfo.InvariantCulture, DateTimeStyles.None, out val);
                                orgDt = new DateTime(orgDt.Year, orgDt.Month, orgDt.Day, val.Hour, val.Minute, val.Second);
                                item.onairtime = orgDt;
                            } else
                            {
                                item.onairtime = orgDt;
                            }
                        }
                    }

                    string user = "";
                    string pass = "";
                    // Credentials are used only as a pair; if either one is missing, both stay
                    // empty.
                    if (!string.IsNullOrEmpty(opts.User) && !string.IsNullOrEmpty(opts.Pass)) {
                        user = opts.User;
                        pass = opts.Pass;
                    }

                    // RecRadio returns either at the first await of an async recorder method or
                    // once a synchronous Rec call returns; the wait loop below then takes over.
                    RecRadio(service, channel, item.title, item.filepath, user, pass);
                }
                catch (Exception ex)
                {
                    // A setup failure stops whichever recorder was already assigned, skips the
                    // library and copy steps, and ends the process through exitSystem.
                    Console.WriteLine(ex);

                    //エラーならStopして終了する
                    if (radikoRecorder != null)
                    {
                        radikoRecorder.StopRec();
                        radikoRecorder = null;
                    }
                    if (radikoTimeFreeRecorder!=null)
                    {
                        radikoTimeFreeRecorder.RecStop();
                        radikoTimeFreeRecorder = null;
                    }
                    if (radiruRecorder != null)
                    {
                        radiruRecorder.RecStop();
                        radiruRecorder = null;
                    }
                    if (litenRadioRecorder != null)
                    {
                        litenRadioRecorder.RecStop();
                        litenRadioRecorder = null;
                    }
                    if (agRecorder != null)
                    {
                        agRecorder.RecStop();
                        agRecorder = null;
                    }
                    if (jcbaRecorder!=null){
                       jcbaRecorder.RecStop();
                       jcbaRecorder = null;
                    }
                    if (communityFMRecorder != null) {
                       communityFMRecorder.RecStop();
                       communityFMRecorder = null;
                    }
                    if (OttavaRecorder != null) {
                        OttavaRecorder.RecStop();
                        OttavaRecorder = null;
                    }
                    if (FmSetagayaRecorder != null)
                    {
                        FmSetagayaRecorder.RecStop();
                        FmSetagayaRecorder = null;
                    }
                    if (WrepRecorder != null)
                    {
                        WrepRecorder.RecStop();
                        WrepRecorder = null;
                    }
                    if (ShibuyaCrossFMRecorder != null)
                    {
                        ShibuyaCrossFMRecorder.RecStop();
                        ShibuyaCrossFMRecorder = null;
                    }
                    if (AbemaRadioRecorder != null)
                    {
                        AbemaRadioRecorder.RecStop();
                        AbemaRadioRecorder = null;
                    }
                    if (NonstopCasiopeaRecorder != null)
                    {
                        NonstopCasiopeaRecorder.RecStop();
                        NonstopCasiopeaRecorder = null;
                    }
                    if (SuonoRecorder != null)
                    {
                        SuonoRecorder.RecStop();
                        SuonoRecorder = null;
                    }
                    if (scRecorder != null)
                    {
                        scRecorder.Stop();
                        scRecorder = null;
                    }
                    if (BackstageCafeRecorder != null)
                    {
                        BackstageCafeRecorder.RecStop();
                        BackstageCafeRecorder = null;
                    }
                    
                    exitSystem = true;
                }


                // The recording runs elsewhere; this thread only waits for closingRecorders or
                // another exit path to set exitSystem.
                while (exitSystem == false)
                {
                    System.Threading.Thread.Sleep(500);
                }
                // On the normal path closingRecorders sets exitSystem only after post-processing,
                // so the suspend prompt comes after library registration and copying.
                Suspend();
            });
            // Also reached after a parse failure, so the tray icon is removed on both outcomes.
            notifyIcon.Visible = false;
        }

        private static void NotifyIcon_Click(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Stops the recording through the same locked closing path as the other triggers.
        /// </summary>
        static void cancel_Click(object sender, EventArgs e)
        {
            closing();
        }
        /// <summary>
        /// Entry point for every stop trigger. A call made while another is running waits on the
        /// lock; by the time it enters, the recorder fields are null, so it only hides the icon and
        /// sets exitSystem again.
        /// </summary>
        static void closing ()
        {
            lock (closingLock)
            {
                closingRecorders();
            }
        }

        static void closingRecorders()
        {
            isStoped = false;
            // minCnt counts 3-second waits for the radiru recorder; killCnt counts the repeated
            // stop requests already sent.
            int minCnt = 0;
            int killCnt = 0;
            try
            {
                if (radikoRecorder != null) {
                    radikoRecorder.StopRec();
                    // Blocks the closing thread until the recorder reports that it has stopped;
                    // the output path is read only afterwards.
                    while (!radikoRecorder.isStoped)
                    {
                        System.Threading.Thread.Sleep(1000);
                    }
                    // The recorder supplies the output path, which replaces the one built in Main
                    // or by the title lookup.
                    item.filepath = radikoRecorder.GetOutFileName();
                    radikoRecorder = null;
                    AddLibrary();
                    AddiTunes();
                    Copy();
                }
                // The time-free and sound-capture branches do not wait on a stopped flag and keep
                // item.filepath as it was set before recording; a one-second pause separates
                // library registration from AddiTunes.
                if (radikoTimeFreeRecorder != null) {
                    radikoTimeFreeRecorder.RecStop();
                    radikoTimeFreeRecorder = null;
                    AddLibrary();
                    System.Threading.Thread.Sleep(1000);
                    AddiTunes();
                    Copy();
                }
                if (radiruRecorder != null) {
                    Console.WriteLine("Closing radiruRecorder");
                    radiruRecorder.RecStop();
                    // The stop is escalated if the flag never turns true. RecStop is sent again on
                    // the 12th wait (about 36 s), and on the 24th wait (about 72 s) RecStop is
                    // followed by RecKill; after that both are repeated every 36 s.
                    while (!radiruRecorder.isStoped)
                    {
                        System.Threading.Thread.Sleep(3000);
                        if (minCnt > 10)
                        {
                            radiruRecorder.RecStop();
                            minCnt = 0;
                            if (killCnt > 0) { radiruRecorder.RecKill(); } else killCnt++;
                        }
                        else minCnt++;
                    }
                    item.filepath = radiruRecorder.GetOutFileName();
                    radiruRecorder = null;
                    AddLibrary();
                    AddiTunes();
                    Copy();
                }
                if (litenRadioRecorder != null) {
                    litenRadioRecorder.RecStop();
                    while (!litenRadioRecorder.isStoped)
                    {
                        System.Threading.Thread.Sleep(1000);
                    }
                    item.filepath = litenRadioRecorder.GetOutFileName();
                    litenRadioRecorder = null;
                    AddLibrary();
                    AddiTunes();
                    Copy();
                }
                if (agRecorder != null) {
                    agRecorder.RecStop();
                    while (!agRecorder.isStoped)
                    {
                        System.Threading.Thread.Sleep(1000);
                    }
                    item.filepath = agRecorder.GetOutFileName();
                    agRecorder = null;
                    AddLibrary();
                    AddiTunes();
                    Copy();
                }
                if (jcbaRecorder != null) {
                    jcbaRecorder.RecStop();
                    while (!jcbaRecorder.isStoped)
                    {
                        System.Threading.Thread.Sleep(500);
                    }
                    item.filepath = jcbaRecorder.GetOutFileName();
                    jcbaRecorder = null;
                    AddLibrary();
                    AddiTunes();
                    Copy();
                }
                if (communityFMRecorder != null) {
                    communityFMRecorder.RecStop();
                    while (!communityFMRecorder.isStoped)
                    {
                        System.Threading.Thread.Sleep(500);
                    }
                    item.filepath = communityFMRecorder.GetOutFileName();
                    communityFMRecorder = null;
                    AddLibrary();
                    AddiTunes();
                    Copy();
                }
                // The following branches up to the sound-capture one repeat the same pattern with
                // 1-second waits.
                if (SuonoRecorder != null)
                {
                    SuonoRecorder.RecStop();
                    while (!SuonoRecorder.isStoped)
                    {
                        System.Threading.Thread.Sleep(1000);
                    }
                    item.filepath = SuonoRecorder.GetOutFileName();
                    SuonoRecorder = null;
                    AddLibrary();
                    AddiTunes();
                    Copy();
                }
                if (OttavaRecorder != null)
                {
                    OttavaRecorder.RecStop();
                    while (!OttavaRecorder.isStoped)
                    {
                        System.Threading.Thread.Sleep(1000);
                    }
                    item.filepath = OttavaRecorder.GetOutFileName();
                    OttavaRecorder = null;
                    AddLibrary();
                    AddiTunes();
                    Copy();
                }
                if (BackstageCafeRecorder != null)
                {
                    BackstageCafeRecorder.RecStop();
                    while (!BackstageCafeRecorder.isStoped)
                    {
                        System.Threading.Thread.Sleep(1000);
                    }
                    item.filepath = BackstageCafeRecorder.GetOutFileName();
                    BackstageCafeRecorder = null;
                    AddLibrary();
                    AddiTunes();
                    Copy();
                }
                if (FmSetagayaRecorder != null)
                {
                    FmSetagayaRecorder.RecStop();
                    while (!FmSetagayaRecorder.isStoped)
                    {
                        System.Threading.Thread.Sleep(1000);
                    }
                    item.filepath = FmSetagayaRecorder.GetOutFileName();
                    FmSetagayaRecorder = null;
                    AddLibrary();
                    AddiTunes();
                    Copy();
                }
                if (WrepRecorder != null)
                {
                    WrepRecorder.RecStop();
                    while (!WrepRecorder.isStoped)
                    {
                        System.Threading.Thread.Sleep(1000);
                    }
                    item.filepath = WrepRecorder.GetOutFileName();
                    WrepRecorder = null;
                    AddLibrary();
                    AddiTunes();
                    Copy();
                }
                if (ShibuyaCrossFMRecorder != null)
                {
                    ShibuyaCrossFMRecorder.RecStop();
                    while (!ShibuyaCrossFMRecorder.isStoped)
                    {
                        System.Threading.Thread.Sleep(1000);
                    }
                    item.filepath = ShibuyaCrossFMRecorder.GetOutFileName();
                    ShibuyaCrossFMRecorder = null;
                    AddLibrary();
                    AddiTunes();
                    Copy();
                }
                if (AbemaRadioRecorder != null)
                {
                    AbemaRadioRecorder.RecStop();
                    while (!AbemaRadioRecorder.isStoped)
                    {
                        System.Threading.Thread.Sleep(1000);
                    }
                    item.filepath = AbemaRadioRecorder.GetOutFileName();
                    AbemaRadioRecorder = null;
                    AddLibrary();
                    AddiTunes();
                    Copy();
                }
                if (NonstopCasiopeaRecorder != null)
                {
                    NonstopCasiopeaRecorder.RecStop();
                    while (!NonstopCasiopeaRecorder.isStoped)
                    {
                        System.Threading.Thread.Sleep(1000);
                    }
                    item.filepath = NonstopCasiopeaRecorder.GetOutFileName();
                    NonstopCasiopeaRecorder = null;
                    AddLibrary();
                    AddiTunes();
                    Copy();
                }
                if (scRecorder != null)
                {
                    scRecorder.Stop();
                    scRecorder = null;
                    AddLibrary();
                    System.Threading.Thread.Sleep(1000);
                    AddiTunes();
                    Copy();
                }
                // Shoutcast and ASX record once and block in Rec; stopping kills ffmpeg, after which
                // the file is complete.
                if (shoutcastRecorder != null)
                {
                    Shoutcast recorder = shoutcastRecorder;
                    shoutcastRecorder = null;
                    recorder.RecStop();
                    AddLibrary();
                    AddiTunes();
                    Copy();
                }
                if (asxRecorder != null)
                {
                    Asx recorder = asxRecorder;
                    asxRecorder = null;
                    recorder.RecStop();
                    AddLibrary();
                    AddiTunes();
                    Copy();
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                Console.WriteLine(ex.StackTrace);
            }
            // Any failure above is only logged; the icon is still hidden and exitSystem still set,
            // so Main can exit.
            notifyIcon.Visible = false;
            exitSystem = true;
        }

        /// <summary>
        /// Checks the parent every 500 ms (100 * 5). A parent id that is not a number skips the
        /// watch, and Process.GetProcessById throws ArgumentException when no process has that id.
        /// </summary>
        static void MonitoringParent(string pidstr)
        {
            int pid = 0;
            if (int.TryParse(pidstr, out pid))
            {
                parentProcess = Process.GetProcessById(pid);
                System.Timers.Timer timer = new System.Timers.Timer(100 * 5);
                timer.Elapsed += new ElapsedEventHandler(TimerCallback);
                timer.AutoReset = true;
                timer.Enabled = true;
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread. Once the parent has exited it stops the timer so no
        /// further tick starts during closing, runs closing, and then restarts at 60-second
        /// intervals; each later tick calls closing again, which finds no recorder left to stop.
        /// </summary>
        private static void TimerCallback(Object sender, EventArgs e)
        {
            if (parentProcess.HasExited)
            {
                System.Timers.Timer wtimer = (System.Timers.Timer)sender;
                wtimer.Stop();
                closing();
                // タイマーを60秒間隔に変更して再起動する
                wtimer.Interval = 60 * 1000;
                wtimer.Start();
            }
        }

        /// <summary>
        /// Acts only when the suspend option is set: it shows FormSleepCheck modally, and any
        /// answer other than Yes, a closed dialog included, calls SuspendOS.Suspend with 10 * 1000.
        /// </summary>
        static void Suspend()
        {
            if (doSuspend)
            {
                using (var form = new FormSleepCheck())
                {
                    var result = form.ShowDialog();
                    if (result != DialogResult.Yes)
                    {
                        Common.SuspendOS.Suspend(10 * 1000);
                    }
                }
            }
        }

        /// <summary>
        /// Creates the output folder first (a no-op if it exists) and then dispatches on the exact
        /// service key; the channel argument is a station id or a stream URL depending on the
        /// recorder. The keys are case-sensitive, so "Radiko" falls to default, and an unknown key
        /// sets exitSystem, so Main ends with no recording and no post-processing.
        /// </summary>
        static void RecRadio(string service, string channel, string title, string filename, string user, string pass)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(filename));
            switch (service)
            {
                case "radiko":
                    // Only the radiko branch uses credentials; the stored password passes through
                    // DecryptString before use, and isTimeFree chooses between the live and
                    // time-free recorders.
                    if (isTimeFree) RecRadikoTimeFree(channel, title, filename, startDateTime, endDateTime, repeat, smargin, user, CyviMex.Common.EncryptDecryptString.DecryptString(pass, "RADIKO_PASS_KEY_PLACEHOLDER"), pfm);
                    else RecRadiko(channel, title, filename, user, CyviMex.Common.EncryptDecryptString.DecryptString(pass, "RADIKO_PASS_KEY_PLACEHOLDER"), pfm);
                    break;
                case "radiru":
                    RecNnkNetRadio(channel, title, filename);
                    break;
                case "listenradio":
                    RecListenRadio(channel, title, filename);
                    break;
                case "ag":
                    RecAg(channel, title, filename);
                    break;
                case "jcba":
                    RecJcba(channel, title, filename);
                    break;
                case "communityfm":
                    RecCommunityFM(channel, title, filename);
                    break;
                case "suono":
                    RecSuono(channel, title, filename);
                    break;
                case "ottava":
                    RecOttava(channel, title, filename);
                    break;
                case "backstageCafe":
                    RecBackstageCafe(channel, title, filename);
                    break;
                case "FmSetagaya":
                    RecFmSetagaya(channel, title, filename);
                    break;
                case "WREP":
                    RecWrep(channel, title, filename);
                    break;
                case "ShibuyaCrossFM":
                    RecShibuyaCrossFM(channel, title, filename);
                    break;
                case "AmebaRadio":
                    RecAmebaRadio(channel, title, filename);
                    break;
                case "nonstopcasiopea":
                    RecNonstopCasiopea(channel, title, filename);
                    break;
                case "shoutcast":
                    RecShoutcast(channel, title, filename);
                    break;
                case "asx":
                    RecAsx(channel, title, filename);
                    break;

                case "capture":
                    RecSoundCapture(title, filename);
                    break;
                default:
                    exitSystem = true;
                    break;
            }
        }

        /// <summary>
        /// async void: the caller resumes at the first await, the program lookup, and the rest runs
        /// on the thread pool because Main cleared the synchronization context. The recorder field
        /// is set before that await, so a stop during the lookup still reaches StopRec. Exceptions
        /// are caught here because none can reach the caller of an async void method.
        /// </summary>
        static async void RecRadiko(string channel, string title, string filename, string user, string pass, string pfm = "")
        {
            Radiko rc = new Radiko();
            radikoRecorder = rc;
            rc.MessageEvent += SpendTime;
            try
            {
                DateTime startDt = item.startDt;
                if (doGetTitle)
                {
                    Radio.RadikoInfo ri = new Radio.RadikoInfo();
                    Radio.RadikoProgram program = await ri.getRadikoProgramTitle(channel, item.onairtime);
                    if (program != null)
                    {
                        // The station is the last [..] segment of the incoming title. The new
                        // title is [station] plus the program title, and the file name uses the
                        // program title with special characters removed plus startDt. Example:
                        // "[A]Morning" with program "News" becomes "[A]News".
                        string stationname = getStationName(title);
                        title = "[" + stationname + "]" + program.title;
                        item.title = title;
                        filename = Path.GetDirectoryName(filename) + "\\" + Share.SpecialChars.Delete(program.title) + "_" + startDt.ToString("yyyyMMddHHmmss") + Path.GetExtension(filename);
                        item.filepath = filename;
                        item.pfm = program.pfm;
                    }
                }
                string newTitle = title;
                // The title the recorder receives comes from GetRadioCopyFileName applied to title
                // and startDt.
                newTitle = Share.FileName.GetRadioCopyFileName(title, startDt);

                // item.pfm is the option value unless the lookup supplied the program's performer.
                rc.Rec(channel, newTitle, filename, user, pass, item.pfm);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Runs only when both window ends are given. It sets startDt and onairtime to the window
        /// start, so the library entry, the copy name and the file name carry the broadcast time
        /// instead of the process start.
        /// </summary>
        static async void RecRadikoTimeFree(string channel, string title, string filename, string startDateTime, string endDateTime, bool repeat, double startMargn, string user, string pass, string pfm = "")
        {
            if (!(string.IsNullOrEmpty(startDateTime) || string.IsNullOrEmpty(endDateTime)))
            {
                DateTime dateTimeStart = DateTime.Now;
                DateTime dateTimeEnd = DateTime.Now;
                // A value that is not in yyyyMMddHHmmss form leaves DateTime.MinValue.
                DateTime.TryParseExact(startDateTime, "yyyyMMddHHmmss", CultureInfo.InvariantCulture, DateTimeStyles.None, out dateTimeStart);
                DateTime.TryParseExact(endDateTime, "yyyyMMddHHmmss", CultureInfo.InvariantCulture, DateTimeStyles.None, out dateTimeEnd);
                item.startDt = dateTimeStart;
                item.onairtime = item.startDt;

                if (repeat)
                {
                    try
                    {
                        // Keeps the window's length and its end time of day, and moves the window
                        // to the day of now minus startMargn minutes. Example: for a window from
                        // 23:30:00 to 01:00:00 the next day (1h30), if that day is D, the new end
                        // is D 01:00:00 and the new start is the day before D at 23:30:00.
                        TimeSpan duration = dateTimeEnd - dateTimeStart;
                        DateTime preEndDate = DateTime.Now.AddMinutes(-startMargn);
                        // もしかしたら日付をまたいで録音したいときもあるかもしれないので
                        // 開始と終了は日付分切りだしておいて録音にかかった日付情報で日付をくっつける
                        DateTime newEndDateTime = new DateTime(preEndDate.Year, preEndDate.Month, preEndDate.Day, dateTimeEnd.Hour, dateTimeEnd.Minute, dateTimeEnd.Second);
                        DateTime newStartDateTime = newEndDateTime.Add(-duration);
                        // These rewritten strings, not the option values, are what Rec receives
                        // below.
                        startDateTime = newStartDateTime.ToString("yyyyMMddHHmmss");
                        endDateTime = newEndDateTime.ToString("yyyyMMddHHmmss");
                        item.startDt = newStartDateTime;
                        item.onairtime = item.startDt;
                        if (doGetTitle)
                        {
                            Radio.RadikoInfo ri = new Radio.RadikoInfo();
                            // The lookup uses the moved start, and only title and pfm change; the
                            // file name is built below from the final title.
                            Radio.RadikoProgram program = await ri.getRadikoProgramTitle(channel, newStartDateTime);
                            if (program != null)
                            {
                                string stationname = getStationName(title);
                                title = "[" + stationname + "]" + program.title;
                                item.pfm = program.pfm;
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine(e.Message);
                    }
                }

                // The file name is built from the title rather than the output name, plus the
                // window start, as folder\[A]Show(TimeFree)_yyyyMMddHHmmss with the output's
                // extension.
                title = title + "(TimeFree)";
                item.title = title;
                item.filepath = Path.GetDirectoryName(filename) + "\\" + Path.GetFileNameWithoutExtension(title) + "_" + item.startDt.ToString("yyyyMMddHHmmss") + Path.GetExtension(filename);
                try
                {
                    RadikoTimeFree rtf = new RadikoTimeFree();
                    radikoTimeFreeRecorder = rtf;
                    rtf.MessageEvent += SpendTime;
                    // Rec receives the window strings and onairtime; when it returns or throws,
                    // the code below runs closing itself.
                    rtf.Rec(channel, title, item.filepath, startDateTime, endDateTime, item.onairtime, user, pass, item.pfm);
                } catch(Exception e)
                {
                    Console.WriteLine(e.Message);
                }
                // Radikoタイムフリーは長時間の処理なので必要なくなったら閉じるようにする
                closing();
            }
        }
        /// <summary>
        /// Synchronous: the program lookup blocks RecRadio before recording starts.
        /// </summary>
        static void RecNnkNetRadio(string channel, string title, string filename)
        {
            Radiru rr = new Radiru();
            radiruRecorder = rr;
            rr.MessageEvent += SpendTime;
            try
            {
                DateTime startDt = item.startDt;
                // NHKはここでタイトル取得
                if (doGetTitle)
                {
                    string chName = CyviMex.Radio.RadiruChannel.GetChannelFromId(channel);
                    string area = "tokyo"; // デフォはtokyo
                    // Split returns at least one element, so area becomes the text before the
                    // first underscore, or the whole channel when there is none; "tokyo_r1" gives
                    // "tokyo".
                    var tmpArea = channel.Split('_');
                    if (tmpArea.Length > 0) area = tmpArea[0];
                    Radio.RadiruInfo ri = new Radio.RadiruInfo();
                    Radio.RadiruScheduleJson.Program program = ri.getRadiruProgram(area, chName, item.onairtime);
                    if (program != null)
                    {
                        string stationname = getStationName(title);
                        title = "[" + stationname + "]" + program.title;
                        item.title = title;
                        filename = Path.GetDirectoryName(filename) + "\\" + Path.GetFileNameWithoutExtension(title) + "_" + startDt.ToString("yyyyMMddHHmmss") + Path.GetExtension(filename);
                        item.filepath = filename;
                        // For this service the performer comes from the program's act field.
                        item.pfm = program.act;
                    }
                }
                string newTitle = title;
                newTitle = Share.FileName.GetRadioCopyFileName(title, startDt);
                rr.Rec(channel, newTitle, filename, item.pfm);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }
        /// <summary>
        /// async void like RecRadiko, but the recorder object performs the program lookup itself;
        /// Rec receives the pfm option directly, not item.pfm.
        /// </summary>
        static async void RecListenRadio(string channel, string title, string filename)
        {
            Radio.ListenRadio lr = new Radio.ListenRadio();
            litenRadioRecorder = lr;
            lr.MessageEvent += SpendTime;
            try
            {
                DateTime startDt = item.startDt;
                if (doGetTitle)
                {
                    Radio.ListenRadioProgramSchedule program = await lr.getProgram(channel, item.onairtime);
                    if (program != null)
                    {
                        string stationname = getStationName(title);
                        title = "[" + stationname + "]" + program.ProgramName;
                        item.title = title;
                        filename = Path.GetDirectoryName(filename) + "\\" + Path.GetFileNameWithoutExtension(title) + "_" + startDt.ToString("yyyyMMddHHmmss") + Path.GetExtension(filename);
                        item.filepath = filename;
                    }
                }
                string newTitle = title;
                newTitle = Share.FileName.GetRadioCopyFileName(title, startDt);
                lr.Rec(channel, newTitle, filename, pfm);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }
        static void RecAg(string url, string title, string filename)
        {
            Radio.Ag ag = new Radio.Ag();
            agRecorder = ag;
            ag.MessageEvent += SpendTime;
            try
            {
                // The url argument is replaced by the stream URL the recorder reports, so the
                // channel option does not select the stream here.
                url = ag.GetStreamUrl();
                DateTime startDt = item.startDt;
                if (doGetTitle)
                {
                    Radio.AgProgramInfo program = ag.getProgram(item.onairtime);
                    if (program != null)
                    {
                        string stationname = getStationName(title);
                        title = "[" + stationname + "]" + program.title;
                        item.title = title;
                        filename = Path.GetDirectoryName(filename) + "\\" + Path.GetFileNameWithoutExtension(title) + "_" + startDt.ToString("yyyyMMddHHmmss") + Path.GetExtension(filename);
                        item.filepath = filename;
                    }
                }
                string newTitle = title;
                newTitle = Share.FileName.GetRadioCopyFileName(title, startDt);

                string stationName = getStationName(title);
                string options = CyviMex.Common.ID3.GetRadioFfmpegOptions(title, stationName, "", item.onairtime);

                ag.Rec(url, newTitle, filename, pfm);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Records the channel URL to filename; no program lookup runs, and no title is passed to
        /// the recorder.
        /// </summary>
        static void RecJcba(string url, string title, string filename)
        {
            Radio.Jcba jc = new Radio.Jcba();
            jcbaRecorder = jc;
            jc.MessageEvent += SpendTime;
            try
            {
                jc.Rec(url, filename);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }
        /// <summary>
        /// CommunityFM and the methods after it up to NonstopCasiopea share one pattern: store the
        /// recorder, subscribe SpendTime, and call Rec with the channel URL, the title and the
        /// path. Most of them pass an empty string as the fourth argument, and none does a program
        /// lookup.
        /// </summary>
        static void RecCommunityFM(string url, string title, string filename)
        {
            Radio.CommunityFM cfm = new Radio.CommunityFM();
            communityFMRecorder = cfm;
            cfm.MessageEvent += SpendTime;
            try
            {
                DateTime startDt = item.startDt;
                string newTitle = title;
                newTitle = Share.FileName.GetRadioCopyFileName(title, startDt);

                string stationName = getStationName(title);
                string options = CyviMex.Common.ID3.GetRadioFfmpegOptions(title, stationName, "", item.onairtime);
                cfm.Rec(url, title, filename);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }
        static void RecCsra(string url, string title, string filename)
        {
            Csra csra = new Csra();
            csra.MessageEvent += SpendTime;
            try
            {
                csra.Rec(url, filename);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        static void RecSuono(string url, string title, string filename)
        {
            Radio.Suono suone = new Radio.Suono();
            SuonoRecorder = suone;
            suone.MessageEvent += SpendTime;
            try
            {
                DateTime startDt = item.startDt;
                string newTitle = title;
                newTitle = Share.FileName.GetRadioCopyFileName(title, startDt);

                string stationName = getStationName(title);
                string options = CyviMex.Common.ID3.GetRadioFfmpegOptions(title, stationName, "", item.onairtime);
                suone.Rec(url, title, filename, "");
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        static void RecOttava(string url, string title, string filename)
        {
            Radio.Ottava ottava = new Radio.Ottava();
            OttavaRecorder = ottava;
            ottava.MessageEvent += SpendTime;
            try
            {
                DateTime startDt = item.startDt;
                string newTitle = title;
                newTitle = Share.FileName.GetRadioCopyFileName(title, startDt);

                string stationName = getStationName(title);
                string options = CyviMex.Common.ID3.GetRadioFfmpegOptions(title, stationName, "", item.onairtime);
                ottava.Rec(url, title, filename, "");
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        static void RecBackstageCafe(string url, string title, string filename)
        {
            Radio.BackstageCafe backstageCafe = new Radio.BackstageCafe();
            BackstageCafeRecorder = backstageCafe;
            backstageCafe.MessageEvent += SpendTime;
            try
            {
                DateTime startDt = item.startDt;
                string newTitle = title;
                newTitle = Share.FileName.GetRadioCopyFileName(title, startDt);

                string stationName = getStationName(title);
                string options = CyviMex.Common.ID3.GetRadioFfmpegOptions(title, stationName, "", item.onairtime);
                backstageCafe.Rec(url, title, filename, "");
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        static void RecFmSetagaya(string url, string title, string filename)
        {
            Radio.FmSetagaya f = new Radio.FmSetagaya();
            FmSetagayaRecorder = f;
            f.MessageEvent += SpendTime;
            try
            {
                DateTime startDt = item.startDt;
                string newTitle = title;
                newTitle = Share.FileName.GetRadioCopyFileName(title, startDt);

                string stationName = getStationName(title);
                string options = CyviMex.Common.ID3.GetRadioFfmpegOptions(title, stationName, "", item.onairtime);
                f.Rec(url, title, filename, "");
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        static void RecWrep(string url, string title, string filename)
        {
            Radio.Wrep f = new Radio.Wrep();
            WrepRecorder = f;
            f.MessageEvent += SpendTime;
            try
            {
                DateTime startDt = item.startDt;
                string newTitle = title;
                newTitle = Share.FileName.GetRadioCopyFileName(title, startDt);

                string stationName = getStationName(title);
                string options = CyviMex.Common.ID3.GetRadioFfmpegOptions(title, stationName, "", item.onairtime);
                f.Rec(url, title, filename, "");
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Checks that the stream's playlist URL responds before recording. If it does not, the
        /// method reports a possible off-air time and calls closing; the recorder field was never
        /// set, so closing only hides the icon and sets exitSystem.
        /// </summary>
        static void RecShibuyaCrossFM(string url, string title, string filename)
        {
            Radio.ShibuyaCrossFM r = new Radio.ShibuyaCrossFM();
            string m3u8url = r.GetStreamUrl();
            if (!CyviMex.Common.Common.isURLExist(m3u8url))
            {
                // 放送時間外の可能性がある
                string msg = "「" + title + "」の録音が出来ませんでした。放送時間外の可能性がありますのでご確認ください。";
                Console.WriteLine(msg);
                SendErrorNotification(msg);
                closing();
            } else { 
                ShibuyaCrossFMRecorder = r;
                r.MessageEvent += SpendTime;
                try
                {
                    DateTime startDt = item.startDt;
                    string newTitle = title;
                    newTitle = Share.FileName.GetRadioCopyFileName(title, startDt);
    
                    string stationName = getStationName(title);
                    string options = CyviMex.Common.ID3.GetRadioFfmpegOptions(title, stationName, "", item.onairtime);
                    r.Rec(url, title, filename, "");
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                }
            }
        }

        /// <summary>
        /// Reached through the "AmebaRadio" service key.
        /// </summary>
        static void RecAmebaRadio(string url, string title, string filename)
        {
            Radio.Abema r = new Radio.Abema();
            AbemaRadioRecorder = r;
            r.MessageEvent += SpendTime;
            try
            {
                DateTime startDt = item.startDt;
                string newTitle = title;
                newTitle = Share.FileName.GetRadioCopyFileName(title, startDt);

                string stationName = getStationName(title);
                r.Rec(url, title, filename, "");
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        static void RecNonstopCasiopea(string url, string title, string filename)
        {
            Radio.NonstopCasiopea r = new Radio.NonstopCasiopea();
            NonstopCasiopeaRecorder = r;
            r.MessageEvent += SpendTime;
            try
            {
                DateTime startDt = item.startDt;
                string newTitle = title;
                newTitle = Share.FileName.GetRadioCopyFileName(title, startDt);

                string stationName = getStationName(title);
                string options = CyviMex.Common.ID3.GetRadioFfmpegOptions(title, stationName, "", item.onairtime);
                r.Rec(url, title, filename, "");
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// The field is set before Rec, so a stop from another trigger can reach RecStop while this
        /// thread is blocked in Rec.
        /// </summary>
        static void RecShoutcast(string url, string title, string filename)
        {
            Shoutcast shoutcast = new Shoutcast();
            shoutcastRecorder = shoutcast;
            shoutcast.MessageEvent += SpendTime;
            try
            {
                shoutcast.Rec(url, filename);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
            // Rec returns when the stream ends, fails or is stopped; the recording is then finished.
            closing();
        }

        static void RecAsx(string url, string title, string filename)
        {
            Asx asx = new Asx();
            asxRecorder = asx;
            asx.MessageEvent += SpendTime;
            try
            {
                asx.Rec(url, filename);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
            // As in RecShoutcast, this call post-processes the file once Rec has returned.
            closing();
        }

        /// <summary>
        /// Captures sound into filename; closingRecorders stops it through scRecorder.Stop.
        /// </summary>
        static void RecSoundCapture(string title, string filename)
        {
            SoundCapture cp = new SoundCapture();
            scRecorder = cp;
            cp.MessageEvent += SpendTime;
            try
            {
                cp.Rec(filename);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Progress callback from the recorders with the elapsed time. In the format, hh is the
        /// hours component, so whole days are dropped: 25 hours shows as 01:00:00. AddLibrary later
        /// overwrites the item.duration set here with the probed length.
        /// </summary>
        static void SpendTime(TimeSpan ts)
        {
            if (!isStoped)
            {
                item.duration = ts.ToString(@"hh\:mm\:ss");
                Console.WriteLine(ts.ToString(@"hh\:mm\:ss"));
                try
                {
                    string spendtitle = item.title;
                    // Same 30-character cut as in Main to stay within the tooltip limit. If
                    // item.title is null or setting the text still throws, the catch falls back to
                    // a tooltip without the title.
                    if (spendtitle.Length >= 30)
                    {
                        spendtitle = spendtitle.Substring(0, 30) + "…";
                    }
                    string streamTitle = "[録音](" + ts.ToString(@"hh\:mm\:ss") + ") " + spendtitle + "- らじれこ";
                    notifyIcon.Text = streamTitle;
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex);
                    notifyIcon.Text = "[録音](" + ts.ToString(@"hh\:mm\:ss") + ") - らじれこ";
                }
            }
        }

        /// <summary>
        /// Runs at most once per process for a non-empty recording. A missing file gives an error
        /// notification, while a zero-length file is skipped without any notification and leaves
        /// isLibraryAdded false, so a later closing may try again.
        /// </summary>
        static void AddLibrary()
        {
            if (!isLibraryAdded)
            {
                if (item.filepath != null)
                {
                    Console.WriteLine(item.filepath);
                    FileInfo fi = new FileInfo(item.filepath);
                    if (fi.Exists)
                    {
                        if (fi.Length > 0)
                        {
                            Ffprobe ff = new Ffprobe();
                            try
                            {
                                // Duration from Ffprobe in TimeSpan's default format, for example
                                // 01:02:03.5000000, replacing the value SpendTime stored.
                                TimeSpan ts = ff.GetDuration(item.filepath);
                                item.duration = ts.ToString();

                                // Finds tokens such as (@12) in the recording path and appends the
                                // last one to the title, so a path ending in
                                // Show(@12)_timestamp.m4a turns the title Show into Show(@12). A
                                // failure here, including in GetDuration, skips the tag silently.
                                var regex = new System.Text.RegularExpressions.Regex(@"\(@[0-9]*\)", System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.Singleline);
                                System.Text.RegularExpressions.MatchCollection ms = regex.Matches(item.filepath);
                                string streamStation = "";
                                foreach (System.Text.RegularExpressions.Match m in ms)
                                {
                                    streamStation = m.Groups[0].Value;
                                }
                                if (!String.IsNullOrEmpty(streamStation)) item.title = item.title + streamStation;
                            }
                            catch
                            {

                            }
                            try
                            {
                                // The database schema is updated before the insert. Any failure in
                                // this block, including the database write in SendNotification,
                                // produces an error notification.
                                UpdateDb updDB = new UpdateDb();
                                updDB.UpdateDatabase();
                                Library recDB = new Library();
                                recDB.AddRadio(item);
                                SendNotification(item);
                            }
                            catch
                            {

                                SendErrorNotification("「" + item.title + "」のライブラリの登録に失敗しました。");
                            }
                            // Set whether or not the insert succeeded, so a failed insert is not
                            // retried.
                            isLibraryAdded = true;
                        }
                    }
                    else
                    {
                        SendErrorNotification("「" + item.title + "」のライブラリに登録出来ませんでした。録音に失敗した可能性があります。");
                    }
                }
            }
        }

        /// <summary>
        /// Writes the notification record first, and its exceptions reach the caller; failures of
        /// the toast are ignored.
        /// </summary>
        static void SendNotification(Library.RadioLibraryDBItem item)
        {
            CyviMex.Common.NotificationItem noti = SetNewNotificationItemForVideo(item);
            Notification notifinDb = new Notification();
            notifinDb.Add(noti);

            try
            {
                CyviMex.Common.Toast tst = new CyviMex.Common.Toast();
                tst.SendDownloadCompleted(item);
            }
            catch
            {

            }
        }

        /// <summary>
        /// Builds the completion record, stored as already read and pointing to the radio library
        /// page.
        /// </summary>
        static CyviMex.Common.NotificationItem SetNewNotificationItemForVideo(Library.RadioLibraryDBItem item)
        {
            CyviMex.Common.NotificationItem ret = new CyviMex.Common.NotificationItem();
            ret.title = "ラジオ";
            ret.msg = "「" + item.title + "」の録音が終了しました。";
            ret.imgtype = "radio";
            ret.acttype = "page";
            ret.actvalue = "Library.RADIO";
            ret.isRead = true;
            ret.isImportant = false;
            return ret;
        }

        /// <summary>
        /// Same two steps for errors: a database record whose exceptions propagate, then a toast
        /// whose failures are ignored.
        /// </summary>
        static void SendErrorNotification(string msg)
        {
            CyviMex.Common.NotificationItem noti = SetErrorNotification(msg);
            noti.acttype = "error";
            Notification notifinDb = new Notification();
            notifinDb.Add(noti);

            try
            {
                CyviMex.Common.Toast tst = new CyviMex.Common.Toast();
                tst.SendError(msg);
            }
            catch
            {

            }
        }

        static CyviMex.Common.NotificationItem SetErrorNotification(string msg)
        {
            CyviMex.Common.NotificationItem ret = new CyviMex.Common.NotificationItem();
            ret.title = "ラジオ";
            ret.msg = msg;
            ret.imgtype = "radio";
            ret.acttype = "error";
            ret.actvalue = "Library.RADIO";
            ret.isRead = true;
            ret.isImportant = false;
            return ret;
        }

        /// <summary>
        /// General form used by Copy. The toast gets action arguments only when actvalue is
        /// non-empty; the failure calls pass an empty actvalue, so their toasts carry no action.
        /// </summary>
        static void SendAnyNotification(string title, string msg, string actiontype, string actvalue, string toastMsg)
        {
            CyviMex.Common.NotificationItem noti = SetAnyNotification(title, msg, actiontype, actvalue);
            Notification notifinDb = new Notification();
            notifinDb.Add(noti);

            Dictionary<string, string> arguments = new Dictionary<string, string>();
            if (!string.IsNullOrEmpty(actvalue))
            {
                arguments.Add("action", actiontype);
                arguments.Add("actvalue", actvalue);
            }

            try
            {
                CyviMex.Common.Toast tst = new CyviMex.Common.Toast();
                tst.Send(toastMsg, title, arguments);
            }
            catch
            {

            }
        }

        static CyviMex.Common.NotificationItem SetAnyNotification(string title, string msg, string actiontype, string actvalue)
        {
            CyviMex.Common.NotificationItem ret = new CyviMex.Common.NotificationItem();
            ret.title = "ラジオ";
            ret.imgtype = "radio";
            ret.msg = msg;
            ret.acttype = actiontype;
            ret.actvalue = actvalue;
            ret.isRead = true;
            ret.isImportant = false;
            return ret;
        }

        /// <summary>
        /// Acts only when a copy folder is set and the recording exists. The copy is named by
        /// GetRadioCopyFileName from the title (optionally stripped) and onairtime, or startDt when
        /// onairtime is DateTime.MinValue. With copyFormat "copy" the file is copied byte for byte,
        /// overwriting an existing target; otherwise it is converted with tag options built here.
        /// </summary>
        static void Copy()
        {
            if (!string.IsNullOrEmpty(copyPath))
            {
                if (!Directory.Exists(copyPath)) Directory.CreateDirectory(copyPath);
                if (item.filepath != null)
                {
                    FileInfo fi = new FileInfo(item.filepath);
                    if (fi.Exists)
                    {
                        string copyfile = "";
                        string title = item.title;
                        // Stripping changes only the copy's name; item.title and the notifications
                        // keep the full title.
                        if (removeTimeFreeText) title = Share.FileName.RemoveTimefee(title);
                        if (removeStationNameText) title = Share.FileName.RemoveStationName(title);
                        if (copyFormat == "copy")
                        {
                            if (item.onairtime != DateTime.MinValue)
                                copyfile = copyPath + "\\" + Share.FileName.GetRadioCopyFileName(title, item.onairtime) + Path.GetExtension(item.filepath);
                            else
                                copyfile = copyPath + "\\" + Share.FileName.GetRadioCopyFileName(title, item.startDt) + Path.GetExtension(item.filepath);
                            try
                            {
                                File.Copy(item.filepath, copyfile, true);
                                SendAnyNotification(item.title, "「" + item.title + "」のコピーが終了しました。", "folder", copyfile, "ラジオのコピー完了");
                            }
                            catch (System.IO.FileNotFoundException e)
                            {
                                SendAnyNotification(item.title, "「" + item.title + "」のコピー元のファイルが見つからなかったため、コピーに失敗しました。", "error", "", "ラジオのコピーに失敗");
                            }
                            catch (System.IO.DirectoryNotFoundException e)
                            {
                                SendAnyNotification(item.title, "「" + item.title + "」のコピー先のフォルダが存在しないため、コピーに失敗しました。", "error", "", "ラジオのコピーに失敗");
                            }
                            catch (System.UnauthorizedAccessException e)
                            {
                                SendAnyNotification(item.title, "「" + item.title + "」のコピー先のファイルへのアクセスが拒否されたため、コピーに失敗しました。", "error", "", "ラジオのコピーに失敗");
                            }
                            catch (Exception e)
                            {
                                SendAnyNotification(item.title, "「" + item.title + "」のコピーに失敗しました。", "error", "", "ラジオのコピーに失敗");
                            }
                        }
                        else
                        {
                            // copyFormat is appended as it is, so it must include the dot: ".mp3"
                            // gives name.mp3, while "mp3" gives namemp3.
                            if (item.onairtime != DateTime.MinValue)
                                copyfile = copyPath + "\\" + Share.FileName.GetRadioCopyFileName(title, item.onairtime) + copyFormat;
                            else
                                copyfile = copyPath + "\\" + Share.FileName.GetRadioCopyFileName(title, item.startDt) + copyFormat;
                            try
                            {
                                RadioConvert conv = new RadioConvert();
                                string tagTitle = getFileName(copyfile);
                                string streamStation = "";
                                // The tag title is the copy's file name with the last [station]
                                // segment of item.title removed, and that station also goes into
                                // the tags. Example: for item.title "[A]Show", "[A]" is taken out
                                // of the name.
                                var regex = new System.Text.RegularExpressions.Regex(@"\[(?<station>.*?)\]", System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.Singleline);
                                for (System.Text.RegularExpressions.Match m = regex.Match(item.title); m.Success; m = m.NextMatch())
                                {
                                    streamStation = m.Groups["station"].Value;
                                }
                                if (!string.IsNullOrEmpty(streamStation)) tagTitle = tagTitle.Replace("[" + streamStation + "]", "");
                                string pfm = "";
                                if (!string.IsNullOrEmpty(item.pfm)) pfm = item.pfm;
                                string options = CyviMex.Common.ID3.GetRadioFfmpegOptions(tagTitle, streamStation, pfm, item.onairtime);
                                conv.Start(item.filepath, copyfile, options, true);
                            }
                            catch (Exception e)
                            {
                                CyviMex.Common.ErrorLogs.Write(e, "CopyRadio:コピーに失敗しました");
                                SendAnyNotification(item.title, "コピーに失敗しました。", "error", "", "ラジオのコピーに失敗");
                            }
                            SendAnyNotification(item.title, "「" + item.title + "」のコピーが終了しました。", "folder", copyfile, "ラジオのコピー完了");
                        }
                    }
                    else
                    {
                        // A missing source file is reported with the same message AddLibrary uses.
                        SendErrorNotification("「" + item.title + "」のライブラリに登録出来ませんでした。録音に失敗した可能性があります。");
                    }
                }
            }
        }

        /// <summary>
        /// .mp3 and .m4a recordings are added as they are. The extension check is case-sensitive,
        /// so .MP3 goes through conversion. Other formats are first converted to an .mp3 next to
        /// the recording, named and tagged like Copy's output, and that file is the one added.
        /// </summary>
        static void AddiTunes()
        {
            if (addiTunes)
            {
                if (item.filepath != null)
                {
                    FileInfo fi = new FileInfo(item.filepath);
                    if (fi.Exists)
                    {
                        try
                        {
                            string outputfile = "";
                            if (Path.GetExtension(item.filepath) == ".mp3" || Path.GetExtension(item.filepath) == ".m4a")
                            {
                                outputfile = item.filepath;
                            } 
                            else
                            {
                                if (item.onairtime != DateTime.MinValue)
                                    outputfile = Path.GetDirectoryName(item.filepath) + "\\" + Share.FileName.GetRadioCopyFileName(item.title, item.onairtime) + ".mp3";
                                else
                                    outputfile = Path.GetDirectoryName(item.filepath) + "\\" + Share.FileName.GetRadioCopyFileName(item.title, item.startDt) + ".mp3";

                                RadioConvert conv = new RadioConvert();
                                string tagTitle = getFileName(outputfile);
                                string streamStation = "";
                                var regex = new System.Text.RegularExpressions.Regex(@"\[(?<station>.*?)\]", System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.Singleline);
                                for (System.Text.RegularExpressions.Match m = regex.Match(item.title); m.Success; m = m.NextMatch())
                                {
                                    streamStation = m.Groups["station"].Value;
                                }
                                if (!string.IsNullOrEmpty(streamStation)) tagTitle = tagTitle.Replace("[" + streamStation + "]", "");
                                string pfm = "";
                                if (!string.IsNullOrEmpty(item.pfm)) pfm = item.pfm;
                                string options = CyviMex.Common.ID3.GetRadioFfmpegOptions(tagTitle, streamStation, pfm, item.onairtime);
                                conv.Start(item.filepath, outputfile, options, true);
                            }
                            // Any exception, from conversion or from AddFileExe, produces a single
                            // error notification.
                            iTunes.AddFileExe(outputfile);
                        }
                        catch 
                        {
                            SendErrorNotification("「" + item.title + "」のiTunes登録に失敗しました。");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Setting Cancel stops Ctrl+C from ending the process, so closing can stop the recorder
        /// and post-process the file; Main's wait loop then ends on its own.
        /// </summary>
        protected static void closeHandler(object sender, ConsoleCancelEventArgs args)
        {
            Console.WriteLine("closeHandler");
            args.Cancel = true;

            closing();
            notifyIcon.Visible = false;
        }

        /// <summary>
        /// The output path is rebuilt from filename's folder, name and extension, which for an
        /// absolute path is filename itself; FFmpeg.Convert writes it from tempFilename.
        /// </summary>
        static void Convert(string tempFilename, string filename)
        {
            string outdir = Path.GetDirectoryName(filename);
            string ext = Path.GetExtension(filename);
            string inputfilepath = tempFilename;

            string outputfilepath = outdir + "\\" + Path.GetFileNameWithoutExtension(filename) + ext;
            CyviMex.Common.FFmpeg conv = new CyviMex.Common.FFmpeg();
            conv.Convert(inputfilepath, outputfilepath, "");
        }

        /// <summary>
        /// Same path handling as Convert, but through AudioCopy.
        /// </summary>
        static void ConvertAac(string tempFilename, string filename)
        {
            string outdir = Path.GetDirectoryName(filename);
            string ext = Path.GetExtension(filename);      //録音形式の拡張子
            string inputfilepath = tempFilename;

            string outputfilepath = outdir + "\\" + Path.GetFileNameWithoutExtension(filename) + ext;
            CyviMex.Common.FFmpeg conv = new CyviMex.Common.FFmpeg();
            conv.AudioCopy(inputfilepath, outputfilepath, "");
        }

        /// <summary>
        /// Extracts the audio stream of the .flv named after filename into the same folder, then
        /// has Mp4Box put the .aac of that base name into the target file. PromptOverwrite accepts
        /// every overwrite, and frame rates and warnings are only logged.
        /// </summary>
        static void ConvertM4a(string tempFilename, string filename)
        {
            string outdir = Path.GetDirectoryName(filename);
            string ext = Path.GetExtension(filename);

            string flvfile = outdir + "\\" + Path.GetFileNameWithoutExtension(filename) + ".flv";
            string aacfile = outdir + "\\" + Path.GetFileNameWithoutExtension(filename) + ".aac";
            string m4afile = outdir + "\\" + Path.GetFileNameWithoutExtension(filename) + ext;

            try
            {
                using (GARDEVEL.FLVFile f = new GARDEVEL.FLVFile(Path.GetFullPath(flvfile)))
                {
                    if (outdir != null)
                    {
                        f.OutputDirectory = Path.GetFullPath(outdir);
                    }

                    // Only audio is extracted, and the duration metadata is left as it is.
                    bool fixDurationMetadata = false;
                    bool extractAudio = true;
                    bool extractVideo = false;

                    f.ExtractStreams(
                     extractAudio, extractVideo, fixDurationMetadata,
                     new GARDEVEL.OverwriteDelegate(PromptOverwrite));

                    if (f.TrueFrameRate.HasValue || f.AverageFrameRate.HasValue)
                    {
                        if (f.TrueFrameRate.HasValue)
                        {
                            Console.WriteLine("True Frame Rate: " + f.TrueFrameRate.ToString());
                        }

                        if (f.AverageFrameRate.HasValue)
                        {
                            Console.WriteLine("Average Frame Rate: " + f.AverageFrameRate.ToString());
                        }
                    }

                    if (f.Warnings.Length > 0)
                    {
                        foreach (string warning in f.Warnings)
                        {
                            Console.WriteLine("Warning: " + warning);
                        }
                        Console.WriteLine();
                    }

                    CyviMex.Common.Mp4Box mp4box = new CyviMex.Common.Mp4Box();
                    mp4box.addBox(aacfile, m4afile, "");
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Error: " + e.Message);
            }
        }

        static bool PromptOverwrite(string path)
        {
            return true;
        }

        /// <summary>
        /// Returns the name without its folder and extension, and null for a null argument. On an
        /// exception it returns "NoName" and sets exitSystem, which ends the process once Main
        /// reaches its wait loop.
        /// </summary>
        static string getFileName(string filename)
        {
            string title = "NoName";
            try { 
                title = Path.GetFileNameWithoutExtension(filename);
            } catch
            {
                Console.WriteLine("Error: ファイル名が取得できませんでした");
                exitSystem = true;
            }
            return title;
        }

        /// <summary>
        /// Lazy match, and the last match wins: "[A][B]Show" gives "B", and a title without
        /// brackets gives an empty string.
        /// </summary>
        static string getStationName(string title)
        {
            string streamStation = "";
            var regex = new System.Text.RegularExpressions.Regex(@"\[(?<station>.*?)\]", System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.Singleline);
            for (System.Text.RegularExpressions.Match m = regex.Match(title); m.Success; m = m.NextMatch())
            {
                streamStation = m.Groups["station"].Value;
            }
            return streamStation;
        }

        /// <summary>
        /// Cleans the recorder task folder. It skips tasks whose next run is still ahead and tasks
        /// that are queued or running, and stops and deletes the rest when LastTaskResult is
        /// non-negative and LastRunTime differs from the fixed date in the comparison. Errors on a
        /// single task are logged, ClearanceWakeUpTask runs afterwards, and any other failure is
        /// ignored.
        /// </summary>
        static void ClearanceTask()
        {
            try
            {
                CyviMex.Common.TaskScheduler ts = new CyviMex.Common.TaskScheduler();
                Microsoft.Win32.TaskScheduler.TaskCollection collection = null;
                collection = ts.GetAllTask(ts.radioRecorderFolder);
                if (collection != null)
                {
                    foreach (var task in collection)
                    {
                        if (task.NextRunTime >= DateTime.Now)
                        {
                            continue;
                        }
                        if (task.State == Microsoft.Win32.TaskScheduler.TaskState.Queued || task.State == Microsoft.Win32.TaskScheduler.TaskState.Running)
                        {
                            continue;
                        }
                        else if (task.LastTaskResult >= 0 && task.LastRunTime != new DateTime(1999, 11, 30))
                        {
                            try
                            {
                                task.Stop();
                                ts.DeleteRadioRecorderTask(task.Name);
                            }
                            catch (Exception e)
                            {
                                CyviMex.Common.ErrorLogs.Write(e, "CyviMex.UI.Pages.Radio.Reserve.SetReserveListView.DeleteRecordTask");
                            }
                        }
                    }
                }
                ts.ClearanceWakeUpTask();
            }
            catch
            {
            }
        }
    }
}
