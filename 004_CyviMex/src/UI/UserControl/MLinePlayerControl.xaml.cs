/*
 * Runs a bottom-bar audio player for library files, seekable streams and live radio. Sound comes
 * from an embedded mplayer instance (which may play a file that a RadikoPlayer is writing), an
 * FfplayController or a Jcba object. The main entry points (PlayRadio, PlayRadioWithSchedule,
 * PlayRadioWithRtmpRecording, PlayTimeFree, PlayM3U8, PlayFile) call Stop first, then set the
 * station state and backend flags that the Play and Pause buttons read later to resume or restart.
 * Each start builds a fresh mplayer through InitializeLinePlayer; its position and end-of-file
 * events are marshalled to the UI thread, drive the timeline, and advance library playlists
 * through PlayNext. A System.Timers timer keeps the live program title current, and a
 * DispatcherTimer updates the clock once a second.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Reflection;
using System.Timers;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Windows.Forms;

using System.Data;

using MessageBox = System.Windows.MessageBox;

using Microsoft.WindowsAPICodePack.Dialogs;

using CyviMex;
using CyviMex.Common;
using CyviMex.DB.Sqlite;
using CyviMex.Radio;
using CyviMex.UI.Pages.Radio;

namespace CyviMex.UI.UserControl
{
    /// <summary>
    /// Interaction logic for MLinePlayerControl.xaml
    /// </summary>
    public partial class MLinePlayerControl : System.Windows.Controls.UserControl
    {

        /// <summary>
        /// メインウィンドウ
        /// </summary>
        private MainWindow mainWindow = System.Windows.Application.Current.MainWindow as MainWindow;

        /// <summary>
        /// MplayerController
        /// </summary>
        public LibMPlayerCommon.MPlayer MediaPlayer;
        /// <summary>
        /// Full path to mplayer.exe under libs\mplayer next to the running assembly; the
        /// constructor sets it before InitializeLinePlayer reads it.
        /// </summary>
        private string pathMplayer;
        /// <summary>
        /// Main window HWND as an int, passed to every new MPlayer; WindowInteropHelper gives 0 if
        /// that window has no handle yet.
        /// </summary>
        private int handle;

        /// <summary>
        /// スピーカーミュート
        /// </summary>
        private string MPlayerOptions = "-volume 0";

        /// <summary>
        /// Library kind of the current item, set by PlayFile; PlayNext and MediaInfoPanel compare
        /// it exactly against "RADIO", so the lower-case default always takes the music branch.
        /// </summary>
        public string mediaType = "music";
        /// <summary>
        /// Extra ffplay options from the last radio start, kept so PlayButton_Click can restart
        /// ffplay with them; PlayM3U8 clears it.
        /// </summary>
        private string ffmpegOptions = "";

        /// <summary>
        /// 再生中のメディアのアドレス
        /// </summary>
        public string nowPlaying;

        /// <summary>
        /// 再生状態でtrue
        /// </summary>
        public bool isPlaying = false;

        /// <summary>
        /// isRadio marks live radio: position events then leave the timeline alone, and Pause stops
        /// instead of pausing unless isM3U8 is also set. isRtmpRecording, isFFPlay and isJcba
        /// choose the backend branch in Stop, PauseButton_Click and PlayButton_Click.
        /// </summary>
        public bool isRadio;
        public bool isRtmpRecording;
        public bool isFFPlay;
        public bool isJcba;
        public bool isM3U8;
        /// <summary>
        /// Taken from the argument of each Play, FFPlay or FFPlayForJCBA call; PlayNext advances a
        /// playlist only while it is true.
        /// </summary>
        public bool isLibrary = false;

        /// <summary>
        /// PlayListFile fills musicPlayList and PlayRadioList fills radioPlayList; playListId is
        /// the index of the playing item, and PlayNext moves it on.
        /// </summary>
        private DataView musicPlayList = null;
        private ObservableCollection<RadioLibraryItem> radioPlayList = null;
        private int playListId = 0;

        private Rtmpgw rtmpgw;
        /// <summary>
        /// Non-mplayer backends. Stop calls the stop method of each one that exists and then nulls
        /// it; PauseButton_Click stops them but keeps the objects.
        /// </summary>
        private RadikoPlayer rtmpRecording;
        private FfplayController ffplay;
        private Jcba jcba;

        /// <summary>
        /// True while the timeline slider holds mouse capture; position events then leave the thumb
        /// alone and ValueChanged only previews the time text.
        /// </summary>
        private bool isSliderDrag = false;

        /// <summary>
        /// Stream start offset in seconds; it is subtracted from mplayer positions so the timeline
        /// starts at zero.
        /// </summary>
        private double startTime = 0;
        /// <summary>
        /// When set, positions and end time are shown as clock times (baseTime plus offset,
        /// HH:mm:ss) instead of elapsed hh:mm:ss; ReseRadioFlags clears it.
        /// </summary>
        private DateTime? baseTime;
        /// <summary>
        /// One-second timer that rewrites the radio title from programSchedul; the schedule and
        /// recording paths start it and Stop stops it.
        /// </summary>
        private System.Timers.Timer checkRadioProgramTitleTimer;

        /// <summary>
        /// Station of the last radio, time-free or M3U8 start. Stop keeps it so PlayButton_Click
        /// and MediaInfoPanel can reuse it; servicestation is "Service.Id", e.g. "abc" and "XYZ"
        /// give "abc.XYZ".
        /// </summary>
        public RadioStation station;
        public string stationName;
        public string servicestation;
        /// <summary>
        /// Schedule scanned by the title timer. programNow is the program last written to the
        /// title, compared by reference so the text changes only when the airing program changes.
        /// </summary>
        private List<RadioProgramList> programSchedul;
        private RadioProgram programNow;

        /// <summary>
        /// The order matters: the saved volume goes onto VolumeSlider, and pathMplayer and handle
        /// are set, before InitializeLinePlayer, which reads all three to build the player. Setting
        /// the slider may fire VolumeSlider_ValueChanged, which leaves the player alone because
        /// MediaPlayer is still null.
        /// </summary>
        public MLinePlayerControl()
        {
            InitializeComponent();
            ///メインバー時刻取得
            time();
            InitializeCheckRadioProgramTitleTimer();

            // Stop runs when the UI dispatcher begins shutting down, so each backend gets its stop
            // call before exit.
            this.Dispatcher.ShutdownStarted += OnShutdownStartedLinePlayer;
            VolumeSlider.ValueChanged += new RoutedPropertyChangedEventHandler<double>(VolumeSlider_ValueChanged);
            VolumeSlider.Value = global::CyviMex.Properties.Settings.Default.SoundVolume;

            pathMplayer = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + @"\libs\mplayer\mplayer.exe";
            handle = new WindowInteropHelper(mainWindow).Handle.ToInt32();

            // A failure is only logged; MediaPlayer can then stay null until a later Play rebuilds
            // it.
            try
            {
                InitializeLinePlayer();
            }
            catch (Exception ex)
            {
                ErrorLogs.Write(ex, "MLinePlayerControl.InitializeLinePlayer");
            }
        }

        /// <summary>
        /// Full teardown for the close button: mplayer is quit, Stop handles the other backends and
        /// flags, MediaPlayer is dropped and the bar collapses. Until the next Play builds a new
        /// instance, PlayButton_Click finds MediaPlayer null and only logs.
        /// </summary>
        public void Closing()
        {
            if (MediaPlayer != null)
            {
                if (MediaPlayer.MplayerRunning)
                {
                    MediaPlayer.Quit();
                }
                Stop();
                MediaPlayer = null;
            }
            mainWindow.LinePlayer.Visibility = System.Windows.Visibility.Collapsed;
        }

        /// <summary>
        /// Replaces the mplayer instance: a running one is quit and discarded, then a new one is
        /// built with the current volume and its three events attached. Play, FFPlay and
        /// FFPlayForJCBA all come through here, so each start gets a fresh instance. If
        /// construction throws, the error is logged and shown and MediaPlayer is left null.
        /// </summary>
        private void InitializeLinePlayer()
        {
            if (MediaPlayer != null)
            {
                if (MediaPlayer.MplayerRunning)
                {
                    try
                    {
                        MediaPlayer.Quit();
                    }
                    catch (Exception ex)
                    {
                        ErrorLogs.Write(ex, "MLinePlayerControl.InitializeLinePlayer");
                    }
                }
                MediaPlayer = null;
            }

            try
            {

                // mplayer gets half the slider value, floored: slider 75 gives 37.5 and so
                // "-volume 37". -novideo keeps it audio-only, and scaletempo keeps pitch when the
                // speed changes.
                double volume = VolumeSlider.Value * 0.5;
                MPlayerOptions = "-af scaletempo -nofontconfig -noautosub -novideo -volume " + Convert.ToInt32(Math.Floor(volume)).ToString();

                MediaPlayer = new LibMPlayerCommon.MPlayer(handle, LibMPlayerCommon.MplayerBackends.Directx, pathMplayer, false, MPlayerOptions);
                // Each handler touches controls only inside Dispatcher.Invoke, so it works on
                // whatever thread raises it.
                MediaPlayer.VideoExited += MediaPlayerVideoExited;
                MediaPlayer.Finalfile += MediaPlayerFinalfile;
                MediaPlayer.CurrentPosition += MediaPlayerCurrentPosition;
            }
            catch (Exception ex)
            {
                ErrorLogs.Write(ex, "UserControl.InitializeLinePlayer");
                ErrorMessage.Show("メディアプレイヤーの初期化に失敗しました。ライブラリの読み込みが正常に行えていない可能性が考えられます。再インストールやインストール先に変更で症状が改善される可能性があります。");
            }
        }

        /// <summary>
        /// メインバー時刻取得
        /// </summary>
        private void time()
        {
            // No field keeps this timer, so nothing in the control stops it; a running
            // DispatcherTimer is held by its dispatcher.
            DispatcherTimer mytimer = new DispatcherTimer();
            mytimer.Tick += new EventHandler(time_Tick);
            mytimer.Interval = new TimeSpan(0, 0, 1);           //1秒に1回Tickイベントが起こるように設定
            mytimer.Start();
        }

        /// <summary>
        /// メインバー時刻更新
        /// </summary>
        private void time_Tick(object sender, EventArgs e)
        {
            try
            {
                // 24-hour clock text, e.g. 13:05:09.
                this.timeNow.Text = DateTime.Now.ToString("HH:mm:ss");
            }
            catch (Exception ex)
            {
                ErrorLogs.Write(ex, "LinePlayerControl.time_Tick");
            }
        }

        /// <summary>
        /// Created stopped. Without a SynchronizingObject, Elapsed runs on a thread-pool thread,
        /// not the UI thread.
        /// </summary>
        private void InitializeCheckRadioProgramTitleTimer()
        {
            this.checkRadioProgramTitleTimer = new System.Timers.Timer();
            this.checkRadioProgramTitleTimer.Interval = 1000;
            this.checkRadioProgramTitleTimer.Elapsed += new System.Timers.ElapsedEventHandler(CheckRadioProgramTitleTimer_Elapsed);
            this.checkRadioProgramTitleTimer.Enabled = false;
        }

        /// <summary>
        /// In each schedule list, finds the program airing now, strictly between Starttime and
        /// Endtime, and writes "station name, newline, title" to the title. For a 10:00–11:00
        /// program, 10:00:00 itself does not match but 10:00:01 does.
        /// </summary>
        private void CheckRadioProgramTitleTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            if (programSchedul != null)
            {
                try
                {
                    foreach (var programList in programSchedul)
                    {
                        DateTime now = DateTime.Now;
                        foreach (var program in programList.program)
                        {
                            if (program.Starttime < now && now < program.Endtime)
                            {
                                // Same object as last time: the title already shows it, so the UI
                                // call is skipped for this list.
                                if ((object)this.programNow == (object)program) break;
                                this.programNow = program;
                                if (this.programNow == null) break;

                                // The TextBlock belongs to the UI thread, so the write goes
                                // through Dispatcher.Invoke, which blocks this pool thread until
                                // it is done.
                                this.Dispatcher.Invoke(() =>
                                {
                                    TitleTextBlock.Text = this.station.Name + Environment.NewLine + this.programNow.Title;
                                });
                                // break leaves only the inner loop; later schedule lists are still
                                // scanned and may replace programNow and the title.
                                break;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    ErrorLogs.Write(ex, "TaskScheduler.GetAllRunningTask");
                }
            }
        }

        private async Task<double> GetCurrentPosionAsync()
        {
            return await Task.Run(() =>
            {
                return MediaPlayer.GetCurrentPosition();
            });
        }

        /// <summary>
        /// MediaElementコントロールの表示を再生するメディアに合わせる
        /// </summary>
        public void setVideoControl(string mediatype, string title, string duration = "")
        {
            // Resets the title, position text, timeline and duration text for a new source.
            // Matching is case-sensitive: "MUSIC" shows the timeline panel and "RADIO" shows the
            // radio panel with its loading indicator. Any other value keeps the music icon and
            // leaves both panels as they were.
            try
            {
                this.TitleTextBlock.Text = title;
                this.DurationNowTextBlock.Text = "00:00:00";
                this.TimeLineBar.Value = 0;
                this.DurationTextBlock.Text = duration;
                var uri = new System.Uri(@"/Images/player/music.png", System.UriKind.Relative);
                switch (mediatype)
                {
                    case "MUSIC":
                        uri = new System.Uri(@"/Images/player/music.png", System.UriKind.Relative);
                        this.musicPanel.Visibility = System.Windows.Visibility.Visible;
                        this.radioPanel.Visibility = System.Windows.Visibility.Collapsed;
                        break;
                    case "RADIO":
                        uri = new System.Uri(@"/Images/player/radio.png", System.UriKind.Relative);
                        this.musicPanel.Visibility = System.Windows.Visibility.Collapsed;
                        this.radioPanel.Visibility = System.Windows.Visibility.Visible;
                        this.radioLoading.Visibility = System.Windows.Visibility.Visible;
                        this.radioIndeterminate.Visibility = System.Windows.Visibility.Collapsed;
                        break;
                }

                BitmapImage bmpImage = new BitmapImage();
                bmpImage.BeginInit();
                bmpImage.UriSource = uri;
                bmpImage.EndInit();
                LinePlayerTypeImage.Source = bmpImage;
                // Returns to the default speed item from the XAML. If that changes the selection,
                // SpeedComboBox_SelectionChanged passes it on, and it reaches mplayer only while
                // mplayer runs.
                SpeedComboBox.SelectedValue = DefaultSpeedComboBoxItem;
            }
            catch (Exception ex)
            {
                ErrorLogs.Write(ex, "LinePlayerControl.setVideoControl");
            }
        }

        /// <summary>
        /// Starts live radio after a Stop, so only the flags set here are in force. The backend is
        /// picked first by station.Service "jcba", then by the ffplay flag, and otherwise mplayer
        /// is used.
        /// </summary>
        public void PlayRadio(string address, string title, RadioStation _station, bool _isM3U8 = false, bool _checkRadioProgramTitleTimer = false, bool _isFFPlay = false, string startoption = "", string _ffmpegOptions = "")
        {
            try
            {
                this.Stop();

                this.isPlaying = true;
                this.isRadio = true;
                this.isM3U8 = _isM3U8;
                this.isFFPlay = _isFFPlay;
                this.ffmpegOptions = _ffmpegOptions;
                this.station = _station;
                this.servicestation = this.station.Service + "." + this.station.Id;
                this.SwitchPlayButton(this.isPlaying);
                this.setVideoControl("RADIO", title);
                // Same panel state that setVideoControl just set; MediaPlayerPlaying later swaps
                // the loading indicator for the progress bar.
                this.radioPanel.Visibility = System.Windows.Visibility.Visible;
                this.radioIndeterminate.Visibility = System.Windows.Visibility.Collapsed;
                this.radioLoading.Visibility = System.Windows.Visibility.Visible;

                if (_checkRadioProgramTitleTimer)
                {
                    this.checkRadioProgramTitleTimer.Start();
                }

                // For "jcba" stations only the station id is used, not address, and the ffplay
                // flag has no effect.
                if (this.station.Service == "jcba")
                {
                    this.FFPlayForJCBA(this.station.Id, startoption, this.ffmpegOptions);
                }
                else if (isFFPlay)
                {
                    this.FFPlay(address, startoption, this.ffmpegOptions);
                }
                else
                {
                    this.Play(address, startoption);
                }
            }
            catch (Exception ex)
            {
                ErrorLogs.Write(ex, "LinePlayerControl.PlayRadio");
            }
        }

        /// <summary>
        /// Live radio with a program schedule. It stores the station and schedule, then hands off
        /// to PlayRadio with the title timer on and isM3U8 false. PlayRadio calls Stop again, which
        /// sets isRtmpRecording back to false and stops the timer before restarting it;
        /// programSchedul survives because Stop leaves it alone.
        /// </summary>
        public void PlayRadioWithSchedule(string address, string _programTitle, RadioStation _station, List<RadioProgramList> _programSchedul,
            bool _isRtmpRecording = false, bool _isFFPlay = false, string startoption = "", string ffmpegOptions = "", bool _isM3U8 = false)
        {
            try
            {
                this.Stop();

                this.radioLoading.Visibility = System.Windows.Visibility.Visible;
                this.radioIndeterminate.Visibility = System.Windows.Visibility.Collapsed;
                this.SwitchPlayButton(true);

                this.stationName = _station.Name;
                this.station = _station;
                this.programSchedul = _programSchedul;
                this.isRtmpRecording = _isRtmpRecording;
                this.isFFPlay = _isFFPlay;
                // The title takes the same "station name, newline, program title" form that the
                // timer writes later.
                this.PlayRadio(address, this.station.Name + Environment.NewLine + _programTitle, _station, false, true, this.isFFPlay, startoption, ffmpegOptions);
            }
            catch (Exception ex)
            {
                ErrorLogs.Write(ex, "LinePlayerControl.PlayRadioWithSchedule");
            }
        }

        /// <summary>
        /// async void, so callers cannot await it and every exception ends in the log. A
        /// RadikoPlayer is started with the station id, a timestamped radikoplay_yyyyMMddHHmmss.flv
        /// path in RadikoInfo's temp folder and the stored account settings. When that call
        /// completes, mplayer plays the file through Play.
        /// </summary>
        public async void PlayRadioWithRtmpRecording(string programTitle, RadioStation station, List<RadioProgramList> programSchedul)
        {
            try
            {
                this.Stop();

                this.radioLoading.Visibility = System.Windows.Visibility.Visible;
                this.radioIndeterminate.Visibility = System.Windows.Visibility.Collapsed;
                this.radioLoading.Visibility = System.Windows.Visibility.Visible;

                this.isPlaying = true;
                this.isRadio = true;
                this.isM3U8 = false;
                this.SwitchPlayButton(true);

                this.stationName = station.Name;
                this.station = station;
                this.programSchedul = programSchedul;
                this.isRtmpRecording = true;
                this.servicestation = this.station.Service + "." + this.station.Id;
                this.setVideoControl("RADIO", station.Name + Environment.NewLine + programTitle);
                this.checkRadioProgramTitleTimer.Start();

                RadikoInfo radikoInfo = new RadikoInfo();
                // rtmpRecording is assigned before the await, so a Stop during the wait can reach
                // it and call StopPlayRtmpdump.
                this.rtmpRecording = new RadikoPlayer();
                string filename = radikoInfo.tempFolder + @"\radikoplay_" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".flv";
                // The password setting is stored encrypted and is decrypted only for this call.
                await rtmpRecording.PlayRtmpdumpTaskAsunc(station.Id, filename,
                    global::CyviMex.Properties.Settings.Default.radikoEmail, EncryptDecryptString.DecryptString(global::CyviMex.Properties.Settings.Default.radikoPass, "CyviMex.radikopass"));

                // Play does not call Stop, so rtmpRecording stays alive next to the new mplayer
                // instance.
                Play(filename);
            }
            catch (Exception ex)
            {
                ErrorLogs.Write(ex, "LinePlayerControl.PlayRadioWithSchedule");
            }
        }

        /// <summary>
        /// Plays a seekable stream that needs an auth token. ReseRadioFlags clears isRadio, so
        /// position events drive the timeline, and isM3U8 makes Pause pause instead of stop. With
        /// baseTime set, position and end time are shown as clock times.
        /// </summary>
        public async void PlayTimeFree(string address, string token, string title, RadioStation _station, DateTime? _baseTime = null)
        {
            try
            {
                this.Stop();
                ReseRadioFlags();
                this.isM3U8 = true;
                this.baseTime = _baseTime;
                this.station = _station;
                this.servicestation = this.station.Service + "." + this.station.Id;
                this.isPlaying = true;
                this.SwitchPlayButton(this.isPlaying);
                this.setVideoControl("MUSIC", title);

                // The token goes to mplayer as an HTTP header option, and Play takes the
                // two-argument path because this string is not empty.
                string startoption = "-http-header-fields \"X-Radiko-AuthToken:" + token + "\"";

                // Awaited before Play, so the duration probe, which also gets the token, sets the
                // timeline maximum and end-time text first.
                await setDurationFromMediaFileAsync(address, token);
                this.Play(address, startoption);
            }
            catch (Exception ex)
            {
                ErrorLogs.Write(ex, "LinePlayerControl.PlayFile");
            }
        }

        /// <summary>
        /// Like PlayTimeFree but without a token, and ffplay can be chosen. ffmpegOptions has just
        /// been cleared, so the ffplay branch runs with empty options.
        /// </summary>
        public async void PlayM3U8(string address, string title, RadioStation _station, DateTime? _baseTime = null, bool _isFFPlay = false)
        {
            try
            {
                this.Stop();
                ReseRadioFlags();
                this.isM3U8 = true;
                this.baseTime = _baseTime;
                this.station = _station;
                this.servicestation = this.station.Service + "." + this.station.Id;
                this.isFFPlay = _isFFPlay;
                this.ffmpegOptions = "";
                this.isPlaying = true;
                this.SwitchPlayButton(this.isPlaying);
                this.setVideoControl("MUSIC", title);
                await setDurationFromMediaFileAsync(address);

                if (this.isFFPlay)
                {
                    FFPlay(address, this.ffmpegOptions);
                }
                else
                {
                    Play(address);
                }
            }
            catch (Exception ex)
            {
                ErrorLogs.Write(ex, "LinePlayerControl.PlayFile");
            }
        }

        /// <summary>
        /// Plays a library file. setVideoControl first shows the stored duration text. Play is
        /// async void and is not awaited, so the mplayer start and the probe run side by side. The
        /// probe replaces the duration text when it finishes, and TimeLineBar.Maximum ends up with
        /// whichever of the probe or MediaPlayerPlaying writes it last.
        /// </summary>
        public async void PlayFile(MusicLibraryItem item, string _mediaType = "MUSIC", bool isLibrary = false)
        {
            try
            {
                this.Stop();
                this.ReseRadioFlags();
                this.mediaType = _mediaType;
                this.setVideoControl("MUSIC", item.title, item.duration);

                this.isPlaying = true;
                this.SwitchPlayButton(this.isPlaying);

                Play(item.filepath, "", isLibrary);

                await setDurationFromMediaFileAsync(item.filepath);
            }
            catch (Exception ex)
            {
                ErrorLogs.Write(ex, "LinePlayerControl.PlayFile");
            }
        }
        /// <summary>
        /// Same as the music overload. Calling ReseRadioFlags before Stop gives the same state,
        /// because the only flags both touch (isPlaying, isRtmpRecording, isFFPlay) are set to
        /// false by each.
        /// </summary>
        public async void PlayFile(RadioLibraryItem item, string _mediaType = "RADIO", bool isLibrary = false)
        {
            try
            {
                this.ReseRadioFlags();
                this.mediaType = _mediaType;
                this.Stop();

                this.setVideoControl("MUSIC", item.title, item.duration);

                this.isPlaying = true;
                this.SwitchPlayButton(this.isPlaying);

                Play(item.filepath, "", isLibrary);

                await setDurationFromMediaFileAsync(item.filepath);
            }
            catch (Exception ex)
            {
                ErrorLogs.Write(ex, "FfmpegLinePlayerControl.PlayFile");
            }
        }

        /// <summary>
        /// Stores the list and index for PlayNext, then plays that row with isLibrary true. An
        /// index outside the view throws and is logged, and the list and index stay stored.
        /// </summary>
        public void PlayListFile(DataView list, int id, string mediaType = "MUSIC")
        {
            this.musicPlayList = list;
            this.playListId = id;
            try
            {
                MusicLibraryItem item = this.SetMusicLibraryItemFromDataRowView(this.musicPlayList[this.playListId]);
                this.PlayFile(item, mediaType, true);
            }
            catch (Exception ex)
            {
                ErrorLogs.Write(ex, "LinePlayerControl.PlayList");
            }
        }

        /// <summary>
        /// Radio counterpart; isLibrary is passed through, so auto-advance happens only when the
        /// caller asks for it.
        /// </summary>
        public void PlayRadioList(ObservableCollection<RadioLibraryItem> list, int id, bool isLibrary, string mediaType = "RADIO")
        {
            this.radioPlayList = list;
            this.playListId = id;
            try
            {
                RadioLibraryItem item = list[id];
                this.PlayFile(item, mediaType, isLibrary);
            }
            catch (Exception ex)
            {
                ErrorLogs.Write(ex, "LinePlayerControl.PlayList");
            }
        }

        /// <summary>
        /// Core mplayer start, used by every path that does not use ffplay or Jcba. It rebuilds the
        /// player and calls InitializeMplayerAndPlay on a pool thread, off the UI thread.
        /// Afterwards it enables the Play button and runs MediaPlayerPlaying to read the length and
        /// start offset.
        /// </summary>
        public async void Play(string uri, string startoption = "", bool isLibrary = false)
        {
            this.isLibrary = isLibrary;
            nowPlaying = uri;
            mainWindow.LinePlayer.Visibility = System.Windows.Visibility.Visible;
            try
            {
                this.InitializeLinePlayer();
                TimeLineBar.Value = 0;
                await Task.Run(() =>
                {
                    // For "suono" radio the UI switches to playing before InitializeMplayerAndPlay
                    // is called, not only after it returns; MediaPlayerPlaying runs once more
                    // after the await.
                    if (this.isRadio && this.station.Service == "suono")
                    {
                        this.Dispatcher.Invoke(() =>
                        {
                            this.PlayButton.IsEnabled = true;
                            MediaPlayerPlaying();
                        });
                    }

                    try
                    {
                        // startoption, such as PlayTimeFree's token header, goes to the
                        // two-argument overload only when it is not empty.
                        if (!String.IsNullOrEmpty(startoption))
                        {
                            MediaPlayer.InitializeMplayerAndPlay(uri, startoption);
                        }
                        else
                        {
                            MediaPlayer.InitializeMplayerAndPlay(uri);
                        }
                    }
                    catch (Exception)
                    {
                        // A start failure is shown here and not rethrown, so the code after the
                        // await still enables the button and marks the state as playing.
                        ErrorMessage.Show("エラーが発生しました。再生が行えません。");
                    }
                });
                this.PlayButton.IsEnabled = true;
                // 再生状態管理用
                MediaPlayerPlaying();
            }
            catch (AccessViolationException)
            {
                // After an access violation, one retry with a fresh instance and the plain Play
                // call, without startoption.
                this.InitializeLinePlayer();
                MediaPlayer.Play(uri);
                this.PlayButton.IsEnabled = true;
                // 再生状態管理用
                MediaPlayerPlaying();
            }
            catch (Exception)
            {
                ErrorMessage.Show("エラーが発生しました。再生が行えません。");
                this.PlayButton.IsEnabled = true;
            }

        }

        /// <summary>
        /// Plays through ffplay instead of mplayer. InitializeLinePlayer still runs so MediaPlayer
        /// is not null, because Pause and PauseButton_Click act only when it exists. The volume
        /// button is hidden because the volume slider drives only mplayer; Stop shows it again.
        /// </summary>
        public async void FFPlay(string uri, string startoption = "", string ffmpegOptions = "", bool isLibrary = false)
        {
            this.isLibrary = isLibrary;
            nowPlaying = uri;
            mainWindow.LinePlayer.Visibility = System.Windows.Visibility.Visible;
            try
            {
                // メディアプレイヤーの初期化
                this.InitializeLinePlayer();

                this.isFFPlay = true;
                TimeLineBar.Value = 0;
                await Task.Run(() =>
                {
                    // The controller is created and started on a pool thread and kept in ffplay
                    // for Stop and PauseButton_Click.
                    ffplay = new FfplayController();
                    ffplay.PlayRadio(uri, startoption, ffmpegOptions);
                });
                this.PlayButton.IsEnabled = true;
                // 再生状態管理用
                MediaPlayerPlaying();
                this.VolumeButton.Visibility = System.Windows.Visibility.Hidden;
            }
            catch (Exception)
            {
                ErrorMessage.Show("エラーが発生しました。再生が行えません。");
                this.PlayButton.IsEnabled = true;
            }
        }

        /// <summary>
        /// Jcba counterpart of FFPlay, keyed by station id, so nowPlaying holds the id rather than
        /// a URL. An existing Jcba would be reused, but Stop nulls it, so a start through PlayRadio
        /// always gets a new one.
        /// </summary>
        public async void FFPlayForJCBA(string id, string startoption = "", string ffmpegOptions = "", bool isLibrary = false)
        {
            this.isLibrary = isLibrary;
            nowPlaying = id;
            mainWindow.LinePlayer.Visibility = System.Windows.Visibility.Visible;
            try
            {
                // メディアプレイヤーの初期化
                this.InitializeLinePlayer();

                this.isJcba = true;
                TimeLineBar.Value = 0;
                if (this.jcba == null)
                {
                    this.jcba = new Jcba();
                }
                await Task.Run(() =>
                {
                    this.jcba.PlayAsync(id);
                });
                this.PlayButton.IsEnabled = true;
                // 再生状態管理用
                MediaPlayerPlaying();
                this.VolumeButton.Visibility = System.Windows.Visibility.Hidden;
            }
            catch (Exception)
            {
                ErrorMessage.Show("エラーが発生しました。再生が行えません。");
                this.PlayButton.IsEnabled = true;
            }
        }

        /// <summary>
        /// Auto-advance after a finished item. It runs only in library mode and only when the
        /// matching RepeatPlay setting is on; otherwise nothing more plays, though playListId has
        /// already moved. At the end the index wraps: with 3 items, finishing index 2 gives 3, and
        /// 3 &lt;= 3 resets it to 0.
        /// </summary>
        public async void PlayNext()
        {
            playListId++;
            try
            {
                if (this.isLibrary == true)
                {
                    if (this.mediaType == "RADIO")
                    {
                        if (CyviMex.Properties.Settings.Default.RadioLibraryRepeatPlay == false) return;

                        if (this.radioPlayList.Count <= playListId)
                        {
                            playListId = 0;
                        }

                        // Three-second gap before the next item. Called inside Dispatcher.Invoke
                        // from MediaPlayerFinalfile, this async void method hands control back to
                        // that caller at this await and resumes on the UI thread.
                        await Task.Delay(3000);

                        RadioLibraryItem item = this.radioPlayList[playListId];
                        // Marks the item as played in the RADIO table and updates the playing
                        // marks in both radio library views before starting it.
                        this.SetIsPlay(item.id, 1, "RADIO");
                        mainWindow.LibraryPage.RadioPage.SetListIsPlay(item.id, true);
                        mainWindow.RadioPage.RadioLibraryPage.SetListIsPlay(item.id, true);
                        mainWindow.LibraryPlayingId = item.id;
                        mainWindow.LibraryPage.RadioPage.SetListIsPlaying();
                        mainWindow.RadioPage.RadioLibraryPage.SetListIsPlaying();
                        this.PlayFile(item, this.mediaType, isLibrary);
                    }
                    else
                    {
                        if (CyviMex.Properties.Settings.Default.MusicLibraryRepeatPlay == false) return;

                        if (this.musicPlayList.Count <= playListId)
                        {
                            playListId = 0;
                        }

                        await Task.Delay(3000);

                        MusicLibraryItem item = this.SetMusicLibraryItemFromDataRowView(this.musicPlayList[this.playListId]);
                        // Music items are only marked played in the MUSIC table; no view is
                        // updated here.
                        this.SetIsPlay(item.id, 1, "MUSIC");
                        this.PlayFile(item, this.mediaType, isLibrary);
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLogs.Write(ex, "LinePlayerControl.PlayNext");
            }
        }

        /// <summary>
        /// Stops each backend that exists and resets the backend flags, play button, volume button
        /// and title timer. It leaves isRadio, isM3U8, station, nowPlaying and programSchedul
        /// alone, because PlayButton_Click uses them to restart. All steps share one try, so an
        /// exception in an early step skips the rest.
        /// </summary>
        public void Stop()
        {
            try
            {
                if (MediaPlayer != null)
                {
                    if (MediaPlayer.MplayerRunning)
                    {
                        MediaPlayer.Quit();
                    }
                    // MediaPlayer.Stop is called whether or not mplayer was running; each block
                    // below quits mplayer again if it still runs, then stops its own backend.
                    MediaPlayer.Stop();
                }
                if (this.rtmpRecording != null)
                {
                    if (MediaPlayer != null)
                    {
                        if (MediaPlayer.MplayerRunning)
                        {
                            MediaPlayer.Quit();
                        }
                    }
                    this.rtmpRecording.StopPlayRtmpdump();
                    this.rtmpRecording = null;
                }
                this.isRtmpRecording = false;
                if (this.ffplay != null)
                {
                    if (MediaPlayer != null)
                    {
                        if (MediaPlayer.MplayerRunning)
                        {
                            MediaPlayer.Quit();
                        }
                    }
                    this.ffplay.Stop();
                    this.ffplay = null;
                }
                this.isFFPlay = false;
                if (this.jcba != null)
                {
                    if (MediaPlayer != null)
                    {
                        if (MediaPlayer.MplayerRunning)
                        {
                            MediaPlayer.Quit();
                        }
                    }
                    this.jcba.PlayStopAsync();
                    this.jcba = null;
                }
                this.isJcba = false;

                isPlaying = false;
                SwitchPlayButton(isPlaying);
                // FFPlay and FFPlayForJCBA hide the volume button; this shows it again.
                this.VolumeButton.Visibility = System.Windows.Visibility.Visible;
                this.checkRadioProgramTitleTimer.Stop();

                // Clears the main window's library playing id on every stop, including the Stop at
                // the start of each new item.
                this.ClearLibraryPlayingId();
            }
            catch (Exception ex)
            {
                ErrorLogs.Write(ex, "LinePlayerControl.Stop");
            }
        }

        /// <summary>
        /// Live radio that is not M3U8 is stopped instead of paused. Other sources get
        /// MediaPlayer.Pause, the same call PlayButton_Click uses to resume. When MediaPlayer is
        /// null, only isPlaying changes.
        /// </summary>
        public void Pause()
        {
            this.isPlaying = false;
            if (MediaPlayer != null)
            {
                try
                {
                    if (this.isRadio && !this.isM3U8)
                    {
                        this.Stop();
                    }
                    else
                    {
                        MediaPlayer.Pause();
                    }
                    this.SwitchPlayButton(this.isPlaying);
                }
                catch (Exception ex)
                {
                    ErrorLogs.Write(ex, "LinePlayerControl.Pause");
                }
            }
        }

        public void SetRtmpgw(Rtmpgw rtmpgw)
        {
            try
            {
                this.rtmpgw = rtmpgw;
            }
            catch (Exception ex)
            {
                ErrorLogs.Write(ex, "LinePlayerControl.SetRtmpgw");
            }
        }

        /// <summary>
        /// Takes in a RadikoPlayer from other code. Once it is set, Stop and PauseButton_Click call
        /// StopPlayRtmpdump on it, and when isRadio is also set PlayButton_Click restarts through
        /// PlayRadioWithRtmpRecording.
        /// </summary>
        public void SetRtmpRecording(RadikoPlayer _rtmpRecording)
        {
            try
            {
                this.rtmpRecording = _rtmpRecording;
                this.isRtmpRecording = true;
            }
            catch (Exception ex)
            {
                ErrorLogs.Write(ex, "LinePlayerControl.SetRtmpRecording");
            }
        }

        /// <summary>
        /// Restores non-radio defaults for file and stream playback. Clearing isRadio lets position
        /// events reach the timeline, and clearing startTime and baseTime brings back plain elapsed
        /// hh:mm:ss times.
        /// </summary>
        private void ReseRadioFlags()
        {
            this.isPlaying = false;
            this.isRadio = false;
            this.isRtmpRecording = false;
            this.isFFPlay = false;
            this.isM3U8 = false;
            this.startTime = 0;
            this.baseTime = null;
        }

        /// <summary>
        /// Shows exactly one of the Pause and Play buttons, and runs the radio progress animation
        /// only while playing.
        /// </summary>
        public void SwitchPlayButton(bool isPlaying)
        {
            try
            {
                if (isPlaying)
                {
                    PauseButton.Visibility = System.Windows.Visibility.Visible;
                    PlayButton.Visibility = System.Windows.Visibility.Collapsed;
                    radioIndeterminate.IsIndeterminate = true;
                }
                else
                {
                    PauseButton.Visibility = System.Windows.Visibility.Collapsed;
                    PlayButton.Visibility = System.Windows.Visibility.Visible;
                    radioIndeterminate.IsIndeterminate = false;
                }
            }
            catch (Exception ex)
            {
                ErrorLogs.Write(ex, "LinePlayerControl.switchPlayButton");
            }
        }

        public void ClearLibraryPlayingId()
        {
            mainWindow.LibraryPlayingId = "";
        }

        /// <summary>
        /// ボリュームの変更
        /// </summary>
        private void SetMediaPlayerVolume()
        {
            // Uses the same halving and flooring as the start option: slider 63.7 sends 31 to
            // mplayer, and the setting gets the truncated slider value 63.
            if (MediaPlayer != null && MediaPlayer.MplayerRunning)
            {
                try
                {
                    double volume = VolumeSlider.Value * 0.5;
                    MediaPlayer.Volume(Convert.ToInt32(Math.Floor(volume)));
                    CyviMex.Properties.Settings.Default.SoundVolume = (int)VolumeSlider.Value;
                }
                catch (Exception ex)
                {
                    ErrorLogs.Write(ex, "LinePlayerControl.SetMediaPlayerVolume");
                }
            }
        }

        /// <summary>
        /// Sets MuteButton's check state from the argument, then calls MediaPlayer.Mute the same
        /// way for either value, only while mplayer runs. When MediaPlayer is null, nothing
        /// changes, not even the button.
        /// </summary>
        private void Mute(bool isMute)
        {
            if (MediaPlayer != null)
            {
                try
                {
                    if (isMute)
                    {
                        MuteButton.IsChecked = true;
                    }
                    else
                    {
                        MuteButton.IsChecked = false;
                    }

                    if (MediaPlayer.MplayerRunning)
                    {
                        MediaPlayer.Mute();
                    }
                }
                catch (Exception ex)
                {
                    ErrorLogs.Write(ex, "UserControl.Mute");
                }
            }
        }

        /// <summary>
        /// Runs the probe on a pool thread so callers can await it.
        /// </summary>
        private async Task setDurationFromMediaFileAsync(string filePath, string token = "")
        {
            await Task.Run(() =>
            {
                setDurationFromMediaFile(filePath, token);
            });
        }


        /// <summary>
        /// Reads duration and start offset with FfmpegController.GetVideoInfo (the token is passed
        /// on for authenticated streams), then sets the timeline maximum and end-time text.
        /// Example: "00:03:25.50" parses to 205.5 s, giving Maximum 205.5 and text "00:03:25", or
        /// "10:03:25" with baseTime at 10:00:00. Any failure, such as a duration that won't parse,
        /// is swallowed and leaves the old display.
        /// </summary>
        private void setDurationFromMediaFile(string filePath, string token = "")
        {
            TimeSpan durationTime;
            string duration = null;
            try
            {
                var ffmpeg = new FfmpegController();
                var info = ffmpeg.GetVideoInfo(filePath, false, token);
                durationTime = TimeSpan.Parse(info.duration);
                // hh is only the hour part of a TimeSpan, so days drop out: 25 hours shows as
                // "01:00:00".
                duration = durationTime.ToString(@"hh\:mm\:ss");
                double start = 0;
                double.TryParse(info.start, out start);
                // A start of 0, or one that won't parse, leaves startTime as it was.
                if (start != 0) this.startTime = start;

                this.Dispatcher.Invoke(() =>
                {
                    this.TimeLineBar.Maximum = durationTime.TotalSeconds;
                });
                if (!String.IsNullOrEmpty(duration))
                {
                    if (this.baseTime != null)
                    {
                        DateTime durationTimeTemp = (DateTime)this.baseTime;
                        durationTimeTemp = durationTimeTemp.AddSeconds(durationTime.TotalSeconds);
                        duration = durationTimeTemp.ToString(@"HH\:mm\:ss");
                    }

                    try
                    {
                        this.Dispatcher.Invoke(() =>
                        {
                            this.DurationTextBlock.Text = duration;
                        });
                    }
                    catch (Exception ex)
                    {
                        ErrorLogs.Write(ex, "LinePlayerControl.setDurationFromMediaFile");
                    }
                }
            }
            catch (Exception)
            {
                //時間取得失敗
            }
        }

        /// <summary>
        /// Seeks mplayer to the whole-second timeline value. If mplayer is Paused after the move,
        /// Pause is called again (the call the code also uses to resume), and the state is set to
        /// playing. Nothing happens unless mplayer runs.
        /// </summary>
        private void ChangePosition(int position)
        {
            if (MediaPlayer != null && MediaPlayer.MplayerRunning)
            {
                MediaPlayer.MovePosition(position);

                if (MediaPlayer.CurrentStatus == LibMPlayerCommon.MediaStatus.Paused)
                {
                    MediaPlayer.Pause();
                }

                this.Dispatcher.Invoke(() =>
                {
                    this.isPlaying = true;
                    this.SwitchPlayButton(this.isPlaying);
                });
            }
        }

        /// <summary>
        /// Switches the UI to playing and copies length and start offset from mplayer into
        /// TimeLineBar.Maximum and startTime. Unlike the probe, a start offset of 0 here resets
        /// startTime to 0. Dispatcher.Invoke lets it be called from any thread; on the UI thread it
        /// runs at once.
        /// </summary>
        private void MediaPlayerPlaying()
        {
            this.isPlaying = true;

            try
            {
                this.Dispatcher.Invoke(() =>
                {
                    //再生状態管理用
                    this.SwitchPlayButton(this.isPlaying);
                    this.radioLoading.Visibility = System.Windows.Visibility.Collapsed;
                    this.radioIndeterminate.Visibility = System.Windows.Visibility.Visible;
                    if (MediaPlayer != null)
                    {
                        double length = MediaPlayer.CurrentPlayingFileLength();
                        double startTime = MediaPlayer.CurrentPlayingFileStartTime();

                        this.TimeLineBar.Maximum = length;
                        this.startTime = 0;
                        if (startTime != 0)
                        {
                            this.startTime = startTime;
                        }
                    }
                });
            }
            catch (Exception ex)
            {
                ErrorLogs.Write(ex, "LinePlayerControl.MediaPlayerPlaying");
            }
        }

        /// <summary>
        /// speed is the Tag text of the chosen speed item, passed unchanged to SetSpeed; it has no
        /// effect unless mplayer runs.
        /// </summary>
        public void ChangePlaySpeed(string speed)
        {
            try
            {
                if (this.MediaPlayer != null && MediaPlayer.MplayerRunning)
                {
                    MediaPlayer.SetSpeed(speed);
                }
            }
            catch (Exception)
            {
                ErrorMessage.Show("エラーが発生しました。再生速度の変更が行えません。");
                this.PlayButton.IsEnabled = true;
            }
        }

        /// <summary>
        /// Maps a library row to an item by column name; a missing column throws to the caller.
        /// isPlay is false only for the text "0"; any other value counts as played, including
        /// DBNull, whose text is empty.
        /// </summary>
        private MusicLibraryItem SetMusicLibraryItemFromDataRowView(DataRowView row)
        {
            MusicLibraryItem item = new MusicLibraryItem();
            item.id = row["id"].ToString();
            item.filepath = row["filepath"].ToString();
            item.videoUrl = row["videoUrl"].ToString();
            item.extractor = row["extractor"].ToString();
            item.vid = row["vid"].ToString();
            item.title = row["title"].ToString();
            item.description = row["description"].ToString();
            item.categories = row["categories"].ToString();
            item.thumbnail = row["thumbnail"].ToString();
            item.duration = row["duration"].ToString();
            if (row["isPlay"].ToString() == "0")
            {
                item.isPlay = false;
            }
            else
            {
                item.isPlay = true;
            }

            return item;
        }

        /// <summary>
        /// Writes the isPlay flag for id into the named table ("MUSIC" or "RADIO") through
        /// Library.UpdateIsPlay.
        /// </summary>
        private void SetIsPlay(string id, long isPlay, string table)
        {
            Library dbLibrary = new Library();
            dbLibrary.UpdateIsPlay(id, isPlay, table);

        }
        #region イベント

        /// <summary>
        /// Handles mplayer's file-end event. The button always flips back to Play, but only the
        /// trimmed message "1" pins the timeline to its maximum, shows the final time and calls
        /// PlayNext.
        /// </summary>
        private void MediaPlayerFinalfile(object sender, LibMPlayerCommon.MplayerEvent e)
        {
            this.isPlaying = false;
            try
            {
                this.Dispatcher.Invoke(() =>
                {
                    //再生状態管理用
                    this.SwitchPlayButton(this.isPlaying);

                    //再生終了の場合
                    if (e.Message.Trim() == "1")
                    {
                        // A jump to Maximum is usually more than 2 s, so TimeLineBar_ValueChanged
                        // passes it to ChangePosition, which acts only while mplayer still runs.
                        this.TimeLineBar.Value = TimeLineBar.Maximum;
                        if (this.baseTime != null)
                        {
                            this.DurationNowTextBlock.Text = ((DateTime)((DateTime)this.baseTime).AddSeconds(this.TimeLineBar.Value)).ToString(@"HH\:mm\:ss");
                        }
                        else
                        {
                            this.DurationNowTextBlock.Text = TimeSpan.FromSeconds(this.TimeLineBar.Value).ToString(@"hh\:mm\:ss");
                        }
                        this.PlayNext();
                    }
                });
            }
            catch (Exception ex)
            {
                ErrorLogs.Write(ex, "LinePlayerControl.MediaPlayerStopped");
            }
        }

        private void MediaPlayerVideoExited(object sender, LibMPlayerCommon.MplayerEvent e)
        {

        }

        /// <summary>
        /// Moves the timeline from mplayer position events, minus startTime, except for live radio
        /// and while the user drags. Example: startTime 1.4 and e.Value 61.4 give 60, shown as
        /// "00:01:00", or "10:01:00" with baseTime at 10:00:00. Steps this small stay inside the
        /// 2-second window in TimeLineBar_ValueChanged, so they are not sent back as seeks.
        /// </summary>
        private void MediaPlayerCurrentPosition(object sender, LibMPlayerCommon.MplayerPositionEvent e)
        {
            double position;
            try
            {
                if (!this.isRadio)
                {
                    if (!this.isSliderDrag)
                    {
                        if (MediaPlayer != null)
                        {
                            position = 0;
                            if (this.startTime != 0)
                            {
                                position = e.Value - this.startTime;
                            }
                            else
                            {
                                position = e.Value;
                            }

                            this.Dispatcher.Invoke(() =>
                            {
                                this.TimeLineBar.Value = position;
                                if (this.baseTime != null)
                                {
                                    this.DurationNowTextBlock.Text = ((DateTime)((DateTime)this.baseTime).AddSeconds(this.TimeLineBar.Value)).ToString(@"HH\:mm\:ss");

                                }
                                else
                                {
                                    this.DurationNowTextBlock.Text = TimeSpan.FromSeconds(this.TimeLineBar.Value).ToString(@"hh\:mm\:ss");
                                }
                            });
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLogs.Write(ex, "LinePlayerControl.MediaPlayerPlaying");
            }
        }

        /// <summary>
        /// 開放の処理
        /// </summary>
        private void OnShutdownStartedLinePlayer(object sender, EventArgs e)
        {
            this.Stop();
        }

        /// <summary>
        /// コントロールがアンロードされた際に実行されるイベントハンドラ
        /// </summary>
        private void mediaElement_Unloaded(object sender, RoutedEventArgs e)
        {
            // Unloading the control stops every backend, the same as dispatcher shutdown.
            this.Stop();
        }

        /// <summary>
        /// Resumes a paused mplayer; otherwise restarts the last source. Radio restarts through
        /// ffplay if isFFPlay is still set (PauseButton_Click leaves it set), through the recording
        /// path if isRtmpRecording is set, and otherwise through PlayRadio, which also routes
        /// "jcba" stations by their service. Other media replay nowPlaying from the start with no
        /// start option.
        /// </summary>
        private void PlayButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // MediaPlayer is null after Closing or after a failed initialisation; the
                // exception is then logged by the outer catch.
                if (MediaPlayer.CurrentStatus == LibMPlayerCommon.MediaStatus.Paused)
                {
                    MediaPlayer.Pause();

                    //再生状態管理用
                    this.MediaPlayerPlaying();
                }
                else
                {
                    if (this.isRadio)
                    {
                        try
                        {
                            if (this.isFFPlay)
                            {
                                // TitleTextBlock already holds "station, newline, program", so it
                                // is reused as the title.
                                PlayRadio(this.nowPlaying, this.TitleTextBlock.Text, this.station, this.isM3U8, false, true, "", this.ffmpegOptions);
                            }
                            else if (this.isRtmpRecording)
                            {
                                // Only the title timer sets programNow; if it is still null this
                                // throws and is logged.
                                this.PlayRadioWithRtmpRecording(this.programNow.Title, this.station, this.programSchedul);
                            }
                            else
                            {
                                PlayRadio(this.nowPlaying, this.TitleTextBlock.Text, this.station, this.isM3U8);
                            }
                        }
                        catch (Exception ex)
                        {
                            ErrorLogs.Write(ex, "LinePlayerControl.PlayButton_Click.isRadio1");
                        }
                    }
                    else
                    {
                        //再度再生の場合
                        try
                        {
                            this.DurationNowTextBlock.Text = "00:00:00";
                            this.TimeLineBar.Value = 0;
                            Play(nowPlaying);
                        }
                        catch (Exception ex)
                        {
                            ErrorLogs.Write(ex, "LinePlayerControl.PlayButton_Click.isRadio2");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLogs.Write(ex, "LinePlayerControl.PlayButton_Click");
            }
        }

        /// <summary>
        /// For ffplay, Jcba and recording sources, stops mplayer and that backend but keeps the
        /// backend object and its flag, unlike Stop, so PlayButton_Click can start the same kind of
        /// source again. Other sources go through Pause. Nothing happens when MediaPlayer is null,
        /// which is why FFPlay and FFPlayForJCBA still build one.
        /// </summary>
        public void PauseButton_Click(object sender, RoutedEventArgs e)
        {
            if (MediaPlayer != null)
            {
                try
                {
                    if (this.isJcba)
                    {
                        MediaPlayer.Stop();
                        if (this.jcba != null)
                        {
                            this.jcba.PlayStopAsync();
                        }
                        this.isPlaying = false;
                        this.SwitchPlayButton(this.isPlaying);
                    }
                    else if (this.isFFPlay)
                    {
                        MediaPlayer.Stop();
                        if (this.ffplay != null)
                        {
                            this.ffplay.Stop();
                        }
                        this.isPlaying = false;
                        this.SwitchPlayButton(this.isPlaying);
                    }
                    else if (this.isRtmpRecording)
                    {
                        MediaPlayer.Stop();
                        if (this.rtmpRecording != null)
                        {
                            this.rtmpRecording.StopPlayRtmpdump();
                        }
                        this.isPlaying = false;
                        this.SwitchPlayButton(this.isPlaying);
                    }
                    else
                    {
                        Pause();
                    }
                    // Set again after every branch, so the state reads as stopped even when Pause
                    // took the stop path.
                    this.isPlaying = false;
                }
                catch (Exception ex)
                {
                    ErrorLogs.Write(ex, "LinePlayerControl.PauseButton_Click");
                }
            }
        }

        private void ForwardButton_Click(object sender, RoutedEventArgs e)
        {
        }

        private void BackButton_Click(object sender, RoutedEventArgs e)
        {
        }

        private void MediaControl_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
        }

        private void TimeLineBar_GotMouseCapture(object sender, System.Windows.Input.MouseEventArgs e)
        {
            //再生位置シーク
            this.isSliderDrag = true;
        }

        /// <summary>
        /// Releasing the thumb seeks to its floored value, e.g. 125.8 goes to 125.
        /// </summary>
        private void TimeLineBar_LostMouseCapture(object sender, System.Windows.Input.MouseEventArgs e)
        {
            //再生位置シーク
            this.isSliderDrag = false;
            this.ChangePosition(Convert.ToInt32(Math.Floor(TimeLineBar.Value)));
        }

        /// <summary>
        /// While dragging, only the time text follows the thumb. Otherwise a change of more than 2
        /// s counts as a jump and is sent as a seek: 30 to 45 gives -15 and seeks to 45, while a
        /// step from 30 to 31 gives -1 and does nothing. Changes made from code count as well.
        /// </summary>
        private void TimeLineBar_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {

            try
            {
                if (this.isSliderDrag)
                {
                    if (this.baseTime != null)
                    {
                        this.DurationNowTextBlock.Text = ((DateTime)((DateTime)this.baseTime).AddSeconds(this.TimeLineBar.Value)).ToString(@"HH\:mm\:ss");
                    }
                    else
                    {
                        this.DurationNowTextBlock.Text = TimeSpan.FromSeconds(this.TimeLineBar.Value).ToString(@"hh\:mm\:ss");
                    }
                }
                else
                {
                    if (MediaPlayer != null)
                    {
                        double ValueDiff = e.OldValue - e.NewValue;
                        if (ValueDiff > 2 || ValueDiff < -2)
                        {
                            this.ChangePosition(Convert.ToInt32(Math.Floor(TimeLineBar.Value)));
                        }

                    }

                }
            }
            catch (Exception ex)
            {
                ErrorLogs.Write(ex, "LinePlayerControl.TimeLineBar_ValueChanged");
            }
        }

        private void VolumeSlider_PreviewMouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {

        }

        private void Slider_DragCompleted(object sender, System.Windows.Controls.Primitives.DragCompletedEventArgs e)
        {
        }

        private void Slider_DragStarted(object sender, System.Windows.Controls.Primitives.DragStartedEventArgs e)
        {

        }

        /// <summary>
        /// 音量変更時に処理
        /// </summary>
        private void VolumeSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            try
            {
                // Any volume change first unmutes when the mute button is checked, then applies the
                // volume. The volume is saved to settings only while mplayer is running.
                if (MuteButton.IsChecked == true) Mute(false);
                SetMediaPlayerVolume();
            }
            catch (Exception ex)
            {
                ErrorLogs.Write(ex, "LinePlayerControl.VolumeSlider_ValueChanged");
            }
        }

        private void VolumeButton_Click(object sender, RoutedEventArgs e)
        {
            // The popup with the volume slider closes again when the mouse leaves its panel.
            VolumePopup.IsOpen = true;
        }

        private void VolumeChangePanel_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            VolumePopup.IsOpen = false;
        }

        /// <summary>
        /// Calls MediaPlayer.Mute whenever an instance exists, without the running check in
        /// Mute(bool); the check state is left to the button itself.
        /// </summary>
        private void MuteButton_Click(object sender, RoutedEventArgs e)
        {
            if (MediaPlayer != null)
            {
                try
                {
                    MediaPlayer.Mute();
                }
                catch (Exception ex)
                {
                    ErrorLogs.Write(ex, "UserControl.MuteButton_Click");
                }
            }
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            this.Closing();
        }

        /// <summary>
        /// Clicking the now-playing info goes to its source. Radio (except "soundbrowser") opens
        /// the radio page and then the station page, or the program subpage for on-demand stations.
        /// Other media open the radio or music library tab according to mediaType.
        /// </summary>
        private async void MediaInfoPanel_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                if(this.isRadio)
                {
                    if (station != null && station.Service != "soundbrowser")
                    {
                        if (mainWindow.MainContentFrame.Content != mainWindow.RadioPage)
                        {
                            ///ラジオの局一覧画面に遷移
                            mainWindow.NavigatePage("radio");
                        }

                        // Go to the station page when the radio frame shows another page, a
                        // different station Id, or no station at all.
                        bool isNavigateStationPage = false;
                        if (mainWindow.RadioPage.RadioContentFrame.Content != mainWindow.RadioPage.StationPage)
                        {
                            isNavigateStationPage = true;
                        }
                        else if (mainWindow.RadioPage.StationPage.station != null)
                        {
                            if (mainWindow.RadioPage.StationPage.station.Id != station.Id)
                            {
                                isNavigateStationPage = true;
                            }
                        }
                        else
                        {
                            isNavigateStationPage = true;
                        }

                        if (isNavigateStationPage)
                        {
                            if (station.isRadiruOndemand)
                            {
                                await mainWindow.RadioPage.NavigateSubPage("programradiruondemand", station.RadiruOndemandProgram);
                            }
                            else
                            {
                                await mainWindow.RadioPage.NavigateSubPage("station", station);
                            }
                        }
                    }
                }
                else
                {
                    if(this.mediaType == "RADIO")
                    {
                        mainWindow.NavigatePage("library", "libraryradio");
                    }
                    else
                    {
                        mainWindow.NavigatePage("library", "librarymusic");
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLogs.Write(ex, "LinePlayerControl.MediaInfoPanel_MouseLeftButtonDown");
            }
        }

        /// <summary>
        /// Steps to the previous speed item and stops at index 0; SelectionChanged also disables
        /// the button there. Exceptions are ignored.
        /// </summary>
        private void SpeedDownButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                int index = SpeedComboBox.SelectedIndex;
                index--;
                if (index >= 0)
                {
                    SpeedComboBox.SelectedIndex = index;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Steps to the next speed item; SelectionChanged disables this button on the last item.
        /// Exceptions are ignored.
        /// </summary>
        private void SpeedUpButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                int index = SpeedComboBox.SelectedIndex;
                index++;
                if (SpeedComboBox.Items.Count >= index)
                {
                    SpeedComboBox.SelectedIndex = index;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Sends the selected item's Tag to mplayer and enables each step button only when there is
        /// another item in its direction. The null checks cover calls made while the XAML is still
        /// loading and the buttons are not yet assigned.
        /// </summary>
        private void SpeedComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBoxItem cbi = (ComboBoxItem)SpeedComboBox.SelectedItem;
            this.ChangePlaySpeed(cbi.Tag.ToString());
            if (this.SpeedDownButton != null)
            {
                if (this.SpeedComboBox.SelectedIndex > 0)
                {
                    this.SpeedDownButton.IsEnabled = true;
                }
                else
                {
                    this.SpeedDownButton.IsEnabled = false;
                }
            }
            if (this.SpeedUpButton != null)
            {
                if (this.SpeedComboBox.SelectedIndex < this.SpeedComboBox.Items.Count - 1)
                {
                    this.SpeedUpButton.IsEnabled = true;
                }
                else
                {
                    this.SpeedUpButton.IsEnabled = false;
                }
            }
        }

        #endregion

    }
}
