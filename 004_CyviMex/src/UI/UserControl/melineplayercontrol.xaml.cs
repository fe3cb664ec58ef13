/*
 * Plays music files, recorded radio files and live radio streams through a MediaElement created in
 * code, and shows the title, elapsed time, duration, a clock and a volume popup.
 * PlayRadioWithSchedule, PlayRadio and both PlayFile overloads rebuild the element through
 * InitializeLinePlayer, set the labels through setVideoControl, then pass the URI to Play. Play
 * records the URI in nowPlaying and shows the main window's line player. The MediaOpened and
 * MediaEnded handlers update the isPlaying and isEndReached flags, which the button handlers read
 * to decide whether to resume, rebuild or restart. Stop leaves MediaPlayer null, so any later use
 * must first go through InitializeLinePlayer. Two System.Timers timers fire on thread-pool threads
 * and reach the UI through Dispatcher.Invoke.
 */
using System;
using System.Collections.Generic;
using System.Management;
using System.Runtime.ExceptionServices;
using System.Security.Authentication;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using CyviMex.Common;
using CyviMex.Radio;
using CyviMex.UI.Pages;
using CyviMex.UI.Pages.Radio;
using IO = System.IO;
using MediaElement = System.Windows.Controls.MediaElement;

namespace CyviMex.UI.UserControl
{
    /// <summary>
    /// MELinePlayerControl.xaml の相互作用ロジック
    /// </summary>
    public partial class MELinePlayerControl : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Uses an "as" cast, so this is null if the application's main window is some other type.
        /// Play, Closing and the info-panel handler use it to show or hide LinePlayer and to
        /// navigate.
        /// </summary>
        MainWindow mainWindow = System.Windows.Application.Current.MainWindow as MainWindow;

        /// <summary>
        /// Starts as lower-case "music", but both PlayFile overloads overwrite it, and only the
        /// exact value "RADIO" sends the info panel to the radio library.
        /// </summary>
        public string mediaType = "music";
        /// <summary>
        /// The last URI handed to Play. It is kept through Stop so that MediaPlayerStopped,
        /// PlayButton_Click and a radio restart can reload the same source into a rebuilt element.
        /// </summary>
        public Uri nowPlaying;
        /// <summary>
        /// Set true when playback starts or MediaOpened fires; set false by Stop, Pause and end of
        /// media. It picks which of the play and pause buttons switchPlayButton shows.
        /// </summary>
        public bool isPlaying = false;
        /// <summary>
        /// Only PlayRadio sets this, and both PlayFile overloads clear it. While it is true, Pause
        /// does a full Stop and the play button reopens the stream instead of resuming.
        /// </summary>
        public bool isRadio = false;
        public bool isRtmpRecording = false;

        /// <summary>
        /// Null after Stop or after a failed InitializeLinePlayer, so every user checks for null or
        /// rebuilds first.
        /// </summary>
        private MediaElement MediaPlayer;

        private Rtmpgw rtmpgw;
        /// <summary>
        /// While this is non-null, Stop ends its rtmpdump playback and the pause button stops
        /// instead of pausing.
        /// </summary>
        private Radio.RadikoPlayer rtmpRecording;
        /// <summary>
        /// True while TimeLineBar holds mouse capture. The position timer is stopped then, so it
        /// does not overwrite the value the user is dragging.
        /// </summary>
        private bool isSliderDrag = false;
        /// <summary>
        /// Set when media ends and cleared by the next play click, which then takes the
        /// rebuild-or-restart branch.
        /// </summary>
        private bool isEndReached = false;
        /// <summary>
        /// The constructor replaces this instance in InitializePositionTimer before the timer is
        /// ever started.
        /// </summary>
        private System.Timers.Timer positionTimer = new System.Timers.Timer();

        /// <summary>
        /// Each ChangePosition cancels the current source and makes a new one, so only the most
        /// recent seek request holds an uncancelled token.
        /// </summary>
        private CancellationTokenSource tokenSource = new CancellationTokenSource();

        /// <summary>
        /// Started by PlayRadioWithSchedule and stopped by Stop. It rewrites the title once a
        /// second when the airing program changes.
        /// </summary>
        System.Timers.Timer checkRadioProgramTitleTimer;
        public RadioStation station;
        public string stationName;
        public string servicestation;
        /// <summary>
        /// The schedule scanned by the title timer. While it is null, the timer does nothing.
        /// </summary>
        List<RadioProgramList> programSchedul;
        /// <summary>
        /// The program whose title is shown. The comparison with it is by reference, so the title
        /// is rewritten only when a different program object matches.
        /// </summary>
        RadioProgram programNow;

        public MELinePlayerControl()
        {
            // Must run first so that named elements such as timeNow and VolumeSlider exist before
            // the timers and handlers touch them.
            InitializeComponent();
            time();
            InitializeCheckRadioProgramTitleTimer();
            InitializePositionTimer();

            try
            {
                // A failure here is only logged. MediaPlayer then stays null until a later play
                // call rebuilds it.
                InitializeLinePlayer();
            }
            catch (Exception ex)
            {
                ErrorLogs.Write(ex, "FFmepgLinePlayerControl.InitializeLinePlayer");
            }

            // Stops playback and any attached rtmpdump when the UI dispatcher shuts down with the
            // application.
            this.Dispatcher.ShutdownStarted += OnShutdownStartedLinePlayer;

            VolumeSlider.ValueChanged += VolumeSlider_ValueChanged;
            // Assigned after the handler is attached, so a saved volume that differs from the
            // slider's initial value runs VolumeSlider_ValueChanged. That handler applies the
            // volume to the element that now exists, unmutes, and writes the value back to
            // settings.
            VolumeSlider.Value = Properties.Settings.Default.SoundVolume;
        }

        /// <summary>
        /// Hides the line player after stopping. The next call to Play makes it visible again.
        /// </summary>
        public void Closing()
        {
            Stop();
            mainWindow.LinePlayer.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Stops and discards any existing element, then creates a new one and attaches the
        /// MediaOpened and MediaEnded handlers to it. The finally block drops the old reference
        /// even when its Stop throws. If creation fails, a message is shown and MediaPlayer stays
        /// null.
        /// </summary>
        private void InitializeLinePlayer()
        {
            if (MediaPlayer != null)
            {
                try
                {
                    MediaPlayer.Stop();
                }
                catch (Exception ex)
                {
                    ErrorLogs.Write(ex, "FFmepgLinePlayerControl.InitializeLinePlayer");
                }
                finally
                {
                    MediaPlayer = null;
                }
            }

            try
            {
                MediaPlayer = new MediaElement();
                MediaPlayer.UnloadedBehavior = MediaState.Manual;

                MediaPlayer.MediaOpened += MediaPlayerPlaying;
                MediaPlayer.MediaEnded += MediaPlayerStopped;
            }
            catch (Exception ex)
            {
                ErrorLogs.Write(ex, "UserControl.InitializeLinePlayer");
                ErrorMessage.Show("メディアプレイヤーの初期化に失敗しました。ライブラリの読み込みが正常に行えていない可能性が考えられます。再インストールやインストール先に変更で症状が改善される可能性があります。");
            }
        }

        /// <summary>
        /// The DispatcherTimer raises Tick on the UI thread, so time_Tick can write the clock text
        /// without Invoke. It is started once here and never stopped in this class.
        /// </summary>
        private void time()
        {
            DispatcherTimer dispatcherTimer = new DispatcherTimer();
            dispatcherTimer.Tick += new EventHandler(time_Tick);
            dispatcherTimer.Interval = new TimeSpan(0, 0, 1);
            dispatcherTimer.Start();
        }

        private void time_Tick(object sender, EventArgs e)
        {
            try
            {
                // HH is the 24-hour clock, so 2:05:09 PM shows as 14:05:09.
                timeNow.Text = DateTime.Now.ToString("HH:mm:ss");
            }
            catch (Exception ex)
            {
                ErrorLogs.Write(ex, "LinePlayerControl.time_Tick");
            }
        }

        private void InitializeCheckRadioProgramTitleTimer()
        {
            checkRadioProgramTitleTimer = new System.Timers.Timer();
            checkRadioProgramTitleTimer.Interval = 1000;
            checkRadioProgramTitleTimer.Enabled = false;
            checkRadioProgramTitleTimer.Elapsed += new System.Timers.ElapsedEventHandler(CheckRadioProgramTitleTimer_Elapsed);
        }
        /// <summary>
        /// Runs on a thread-pool thread. For each list, the first program with Starttime &lt; now
        /// &lt; Endtime is taken, and it replaces programNow only when it is a different object.
        /// The bounds are strict, so at the exact instant one program ends and the next begins,
        /// neither matches and the old title stays. The break leaves only the inner loop, so a
        /// match in a later list overrides one found earlier in the same tick.
        /// </summary>
        private void CheckRadioProgramTitleTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            if (programSchedul != null)
            {
                try
                {
                    foreach (RadioProgramList list in programSchedul)
                    {
                        DateTime now = DateTime.Now;
                        foreach (RadioProgram program in list.program)
                        {
                            if (program.Starttime < now && now < program.Endtime)
                            {
                                if (programNow != program)
                                {
                                    programNow = program;
                                    if (programNow != null)
                                    {
                                        this.Dispatcher.Invoke(() =>
                                        {
                                            // Example: a station named A with a matching program
                                            // titled B shows "A", a line break, then "B".
                                            // PlayRadioWithSchedule builds the first title in the
                                            // same format.
                                            TitleTextBlock.Text = station.Name + Environment.NewLine + programNow.Title;
                                        });
                                    }
                                }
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

        /// <summary>
        /// Ticks every 100 ms, ten updates a second. It is started by MediaPlayerPlaying and at the
        /// end of a slider drag, and stopped by Pause, Stop and the start of a drag.
        /// </summary>
        private void InitializePositionTimer()
        {
            positionTimer = new System.Timers.Timer();
            positionTimer.Interval = 100;
            positionTimer.Enabled = false;
            positionTimer.Elapsed += new System.Timers.ElapsedEventHandler(PositionTimer_Elapsed);
        }
        /// <summary>
        /// Invoke blocks this timer thread until the UI thread has read Position, since
        /// MediaElement may only be used on its own thread.
        /// </summary>
        private void PositionTimer_Elapsed(object sender, System.EventArgs e)
        {
            try
            {
                this.Dispatcher.Invoke(() =>
                {
                    if (MediaPlayer != null)
                    {
                        TimeLineBar.Value = MediaPlayer.Position.TotalSeconds;
                        TimeSpan currentTime = TimeSpan.FromSeconds(TimeLineBar.Value);

                        // Example: 75.4 seconds gives "00:01:15". hh is the hours part without
                        // days, so 25 hours shows as "01:00:00".
                        DurationNowTextBlock.Text = currentTime.ToString(@"hh\:mm\:ss");
                    }
                });
            }
            catch (Exception ex)
            {
                ErrorLogs.Write(ex, "LinePlayerControl.MediaPlayerPlaying");
            }
        }

        /// <summary>
        /// The mediatype match is case-sensitive. Any value other than "MUSIC" or "RADIO" keeps the
        /// music icon and leaves the panels as they were. Both PlayFile overloads pass "MUSIC", so
        /// recorded radio files also get the music panel. The duration defaults to empty, which
        /// leaves the duration label blank for live radio.
        /// </summary>
        public void setVideoControl(string mediatype, string title, string duration = "")
        {
            try
            {
                TitleTextBlock.Text = title;
                DurationNowTextBlock.Text = "00:00:00";
                TimeLineBar.Value = 0;
                DurationTextBlock.Text = duration;

                Uri iconUri = new Uri("/Images/player/music.png", UriKind.Relative);
                switch (mediatype)
                {
                    case "MUSIC":
                        iconUri = new Uri("/Images/player/music.png", UriKind.Relative);
                        musicPanel.Visibility = Visibility.Visible;
                        radioPanel.Visibility = Visibility.Hidden;
                        break;
                    case "RADIO":
                        iconUri = new Uri("/Images/player/radio.png", UriKind.Relative);
                        musicPanel.Visibility = Visibility.Hidden;
                        radioPanel.Visibility = Visibility.Visible;
                        radioLoading.Visibility = Visibility.Visible;
                        radioIndeterminate.Visibility = Visibility.Hidden;
                        break;
                    default:
                        break;
                }

                // BeginInit and EndInit wrap the UriSource assignment so that the image loads
                // once, with the relative URI resolved against the application's resources.
                BitmapImage icon = new BitmapImage();
                icon.BeginInit();
                icon.UriSource = iconUri;
                icon.EndInit();
                LinePlayerTypeImage.Source = icon;

            }
            catch (Exception ex)
            {
                ErrorLogs.Write(ex, "LinePlayerControl.setVideoControl");
            }
        }

        /// <summary>
        /// Stores the schedule and starts the title timer before playback begins. PlayRadio does
        /// not stop that timer, so the title keeps updating while the stream plays.
        /// </summary>
        public void PlayRadioWithSchedule(Uri address, string _programTitle, RadioStation _station, List<RadioProgramList> _programSchedul)
        {
            try
            {
                stationName = _station.Name;
                station = _station;
                programSchedul = _programSchedul;
                checkRadioProgramTitleTimer.Start();
                PlayRadio(address, station.Name + Environment.NewLine + _programTitle, _station);
            }
            catch (Exception ex)
            {
                ErrorLogs.Write(ex, "LinePlayerControl.PlayRadioWithSchedule");
            }
        }

        /// <summary>
        /// Does not call Stop, so an attached RadikoPlayer and the title timer stay as they are.
        /// The previous element is still replaced through InitializeLinePlayer.
        /// </summary>
        public void PlayRadio(Uri address, string title, RadioStation _station)
        {
            try
            {
                isPlaying = true;
                isRadio = true;
                station = _station;
                // Joins the two parts with a dot: Service "x" and Id "y" give "x.y".
                servicestation = station.Service + "." + station.Id;

                InitializeLinePlayer();

                setVideoControl("RADIO", title);

                radioPanel.Visibility = Visibility.Visible;
                // switchPlayButton(true) hides radioLoading. The next two lines therefore bring
                // the loading indicator back and hide the bar, so the loading indicator shows
                // until MediaOpened calls switchPlayButton again.
                switchPlayButton(isPlaying);
                radioLoading.Visibility = Visibility.Visible;
                radioIndeterminate.Visibility = Visibility.Hidden;

                Play(address);
            }
            catch (Exception ex)
            {
                ErrorLogs.Write(ex, "LinePlayerControl.PlayRadio");
            }
        }

        /// <summary>
        /// Stop runs first, which clears any recording and both timers. The play button stays
        /// visible until MediaOpened flips isPlaying. new Uri needs an absolute path; a relative
        /// one throws, and the exception is only logged.
        /// </summary>
        public void PlayFile(MusicLibraryItem item, string _mediaType = "MUSIC")
        {
            try
            {
                isRadio = false;
                mediaType = _mediaType;
                Stop();

                InitializeLinePlayer();

                setVideoControl("MUSIC", item.title, item.duration);

                isPlaying = false;
                switchPlayButton(isPlaying);
                Play(new Uri(item.filepath));
            }
            catch (Exception ex)
            {
                ErrorLogs.Write(ex, "LinePlayerControl.PlayFile");
            }
        }

        /// <summary>
        /// async void, so callers cannot await it. The pause button shows at once. After Play
        /// starts, the file is probed with FFmpeg off the UI thread, and a duration that parses
        /// replaces the label taken from item.duration.
        /// </summary>
        public async void PlayFile(RadioLibraryItem item, string _mediaType = "RADIO")
        {
            try
            {
                isRadio = false;
                mediaType = _mediaType;
                Stop();

                InitializeLinePlayer();

                setVideoControl("MUSIC", item.title, item.duration);

                isPlaying = true;
                switchPlayButton(isPlaying);
                Play(new Uri(item.filepath));

                await setDurationFromMediaFileAsync(item.filepath);
            }
            catch (Exception ex)
            {
                ErrorLogs.Write(ex, "FfmpegLinePlayerControl.PlayFile");
            }
        }

        /// <summary>
        /// On .NET Framework, this attribute lets the catch below receive an
        /// AccessViolationException from the media stack. Without it, the process would end.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        private void Play(Uri uri)
        {
            // Both lines run before the try, so the URI is remembered and the player shown even if
            // starting playback fails.
            nowPlaying = uri;
            mainWindow.LinePlayer.Visibility = Visibility.Visible;

            try
            {
                MediaPlayer.Source = uri;
                SetMediaPlayerVolume();
                MediaPlayer.Play();
                PlayButton.IsEnabled = true;
            }
            catch (AccessViolationException)
            {
                // Rebuilds the element and retries once. An exception from this retry is not
                // caught here and goes to the caller's catch.
                InitializeLinePlayer();
                MediaPlayer.Source = uri;
                SetMediaPlayerVolume();
                MediaPlayer.Play();
                PlayButton.IsEnabled = true;
            }
            catch
            {
                ErrorMessage.Show("エラーが発生しました。再生が行えません。");
                PlayButton.IsEnabled = true;
            }
        }

        /// <summary>
        /// Leaves nowPlaying, station and the title untouched, so the play button can reload the
        /// same source later. The element is set to null and rebuilt on the next play.
        /// </summary>
        public void Stop()
        {
            try
            {
                if (MediaPlayer != null)
                {
                    MediaPlayer.Stop();
                    MediaPlayer = null;
                }
                if (rtmpRecording != null)
                {
                    rtmpRecording.StopPlayRtmpdump();
                    rtmpRecording = null;
                }

                isRtmpRecording = false;
                isPlaying = false;
                switchPlayButton(isPlaying);

                checkRadioProgramTitleTimer.Stop();
                positionTimer.Stop();
            }
            catch (Exception ex)
            {
                ErrorLogs.Write(ex, "LinePlayerControl.Stop");
            }
        }

        /// <summary>
        /// Live radio cannot be paused, so it is fully stopped and resumed by reopening the stream.
        /// A file keeps its position in the paused element. isPlaying drops even when there is no
        /// element, but the buttons are then left as they are.
        /// </summary>
        public void Pause()
        {
            isPlaying = false;
            if (MediaPlayer != null)
            {
                try
                {
                    if (isRadio)
                    {
                        Stop();
                    }
                    else
                    {
                        MediaPlayer.Pause();
                        positionTimer.Stop();
                    }

                    switchPlayButton(isPlaying);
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
        /// Attaches the RadikoPlayer that Stop ends and that makes the pause button stop instead of
        /// pause.
        /// </summary>
        public void SetRtmpRecording(RadikoPlayer _rtmpRecording)
        {
            try
            {
                rtmpRecording = _rtmpRecording;
                isRtmpRecording = true;
            }
            catch (Exception ex)
            {
                ErrorLogs.Write(ex, "LinePlayerControl.SetRtmpRecording");
            }
        }

        /// <summary>
        /// Both branches hide radioLoading and show radioIndeterminate. Only the animation differs:
        /// it runs while playing and is static while stopped.
        /// </summary>
        private void switchPlayButton(bool isPlaying)
        {
            try
            {
                if (isPlaying)
                {
                    PauseButton.Visibility = Visibility.Visible;
                    PlayButton.Visibility = Visibility.Hidden;
                    radioLoading.Visibility = Visibility.Hidden;
                    radioIndeterminate.Visibility = Visibility.Visible;
                    radioIndeterminate.IsIndeterminate = true;
                }
                else
                {
                    PauseButton.Visibility = Visibility.Hidden;
                    PlayButton.Visibility = Visibility.Visible;
                    radioLoading.Visibility = Visibility.Hidden;
                    radioIndeterminate.Visibility = Visibility.Visible;
                    radioIndeterminate.IsIndeterminate = false;
                }
            }
            catch (Exception ex)
            {
                ErrorLogs.Write(ex, "LinePlayerControl.switchPlayButton");
            }
        }

        private void SetMediaPlayerVolume()
        {
            if (MediaPlayer != null)
            {
                try
                {
                    // MediaElement.Volume runs from 0 to 1. For example, a slider value of 100
                    // gives 0.5 and 200 gives 1.0.
                    double volume = VolumeSlider.Value * 0.005;
                    MediaPlayer.Volume = volume;

                    // Truncates to an integer, so 37.8 is stored as 37. The value is written to
                    // settings only while an element exists.
                    Properties.Settings.Default.SoundVolume = (int)VolumeSlider.Value;
                }
                catch (Exception ex)
                {
                    ErrorLogs.Write(ex, "LinePlayerControl.SetMediaPlayerVolume");
                }
            }
        }

        /// <summary>
        /// Keeps MuteButton's checked state matching the element. With no element, the button is
        /// left as it is.
        /// </summary>
        private void Mute(bool isMute)
        {
            if (MediaPlayer != null)
            {
                try
                {
                    if (isMute)
                    {
                        MediaPlayer.IsMuted = true;
                        MuteButton.IsChecked = true;
                    }
                    else
                    {
                        MediaPlayer.IsMuted = false;
                        MuteButton.IsChecked = false;
                    }
                }
                catch (Exception ex)
                {
                    ErrorLogs.Write(ex, "UserControl.Mute");
                }
            }
        }

        /// <summary>
        /// Runs the blocking FFmpeg probe on the thread pool so the UI stays responsive while the
        /// file is read.
        /// </summary>
        private async Task setDurationFromMediaFileAsync(string filePath)
        {
            await Task.Run(() =>
            {
                setDurationFromMediaFile(filePath);
            });
        }

        /// <summary>
        /// Any failure while probing or parsing leaves duration null, and the label keeps the value
        /// that setVideoControl set.
        /// </summary>
        private void setDurationFromMediaFile(string filePath)
        {
            string duration = null;
            try
            {
                FfmpegController ffmpeg = new FfmpegController();
                FfmpegController.MovieInfo movieInfo = ffmpeg.GetVideoInfo(filePath);
                // Example: "00:03:25.50" parses to 3 minutes 25.5 seconds and is shown as
                // "00:03:25".
                duration = TimeSpan.Parse(movieInfo.duration).ToString(@"hh\:mm\:ss");
            }
            catch
            {
                //エラーの場合は空白のまま
            }

            if (!string.IsNullOrEmpty(duration))
            {
                try
                {
                    // This runs on a pool thread, so the label is set through the dispatcher.
                    this.Dispatcher.Invoke(() =>
                    {
                        DurationTextBlock.Text = duration;
                    });
                }
                catch (Exception ex)
                {
                    ErrorLogs.Write(ex, "LinePlayerControl.setDurationFromMediaFile");
                }
            }
        }

        private void ChangePosition(double position)
        {
            // Cancels the token given to any earlier seek before making a fresh one, so
            // overlapping drags leave only the newest request live.
            tokenSource.Cancel();
            tokenSource = new CancellationTokenSource();
            try
            {
                ChangePositionAsync(position, tokenSource.Token);
            }
            catch
            {
                //エラーの場合は処理しない
            }
        }
        private void ChangePositionAsync(double position, CancellationToken token)
        {
        }

        /// <summary>
        /// Handles MediaOpened and is also called directly by PlayButton_Click, because resuming an
        /// already-open source does not raise MediaOpened again. Invoke runs the delegate directly
        /// when already on the UI thread.
        /// </summary>
        private void MediaPlayerPlaying(object sender, RoutedEventArgs e)
        {
            isPlaying = true;
            try
            {
                this.Dispatcher.Invoke(() =>
                {
                    switchPlayButton(isPlaying);
                });
                positionTimer.Start();
            }
            catch (Exception ex)
            {
                ErrorLogs.Write(ex, "LinePlayerControl.MediaPlayerPlaying");
            }
        }

        /// <summary>
        /// Raised at end of media. It loads the same source into a new element and pauses it, so
        /// the next play starts from the beginning. For radio, Pause calls Stop and the element
        /// becomes null. isEndReached stays true until the next play click.
        /// </summary>
        private void MediaPlayerStopped(object sender, RoutedEventArgs e)
        {
            isPlaying = false;
            isEndReached = true;
            try
            {
                // Reset to 0 so that PlayButton_Click does not seek to the old end position when
                // playback restarts.
                TimeLineBar.Value = 0;
                InitializeLinePlayer();
                MediaPlayer.Source = nowPlaying;
                SetMediaPlayerVolume();
                Pause();
            }
            catch (Exception ex)
            {
                ErrorLogs.Write(ex, "LinePlayerControl.MediaPlayerStopped");
            }
        }

        private void OnShutdownStartedLinePlayer(object sender, EventArgs e)
        {
            Stop();
        }

        /// <summary>
        /// Stops playback and any attached rtmpdump through Stop.
        /// </summary>
        private void mediaElement_Unloaded(object sender, RoutedEventArgs e)
        {
            Stop();
        }

        /// <summary>
        /// Radio restarts through PlayRadio with the currently shown title text. For a file, a null
        /// element (after Stop) is rebuilt from nowPlaying. If the timeline is not at zero, a seek
        /// to the slider value is requested before playing.
        /// </summary>
        private void PlayButton_Click(object sender, RoutedEventArgs e)
        {
            if (isRadio)
            {
                try
                {
                    PlayRadio(nowPlaying, TitleTextBlock.Text, station);
                }
                catch (Exception ex)
                {
                    ErrorLogs.Write(ex, "LinePlayerControl.PlayButton_Click.isRadio1");
                }
            }
            else
            {
                try
                {
                    if (isEndReached || MediaPlayer == null)
                    {
                        isEndReached = false;
                        if (MediaPlayer == null)
                        {
                            InitializeLinePlayer();
                            MediaPlayer.Source = nowPlaying;
                            SetMediaPlayerVolume();
                        }
                        if (TimeLineBar.Value != 0)
                        {
                            ChangePosition(TimeLineBar.Value);
                        }

                        MediaPlayer.Play();
                        // Updates the buttons and starts the position timer at once, without
                        // waiting for an event.
                        MediaPlayerPlaying(sender, e);
                    }
                    else
                    {
                        MediaPlayer.Play();
                        MediaPlayerPlaying(sender, e);
                    }
                }
                catch (Exception ex)
                {
                    ErrorLogs.Write(ex, "LinePlayerControl.PlayButton_Click.isRadio2");
                }
            }
        }

        /// <summary>
        /// Does nothing when no element exists. With a RadikoPlayer attached, Stop is used so that
        /// its rtmpdump playback ends as well.
        /// </summary>
        private void PauseButton_Click(object sender, RoutedEventArgs e)
        {
            if (MediaPlayer != null)
            {
                try
                {
                    if (rtmpRecording != null)
                    {
                        Stop();
                    }
                    else
                    {
                        Pause();
                    }
                    isPlaying = false;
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

        private void TimeLineBar_GotMouseCapture(object sender, MouseEventArgs e)
        {
            isSliderDrag = true;
            positionTimer.Stop();
        }

        /// <summary>
        /// Restarts position updates and requests a seek to where the user released the slider.
        /// </summary>
        private void TimeLineBar_LostMouseCapture(object sender, MouseEventArgs e)
        {
            isSliderDrag = false;
            positionTimer.Start();
            ChangePosition(TimeLineBar.Value);
        }

        private void TimeLineBar_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            try
            {
                if (!isSliderDrag)
                {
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
        /// Any volume change unmutes first, so dragging the slider makes sound audible again.
        /// </summary>
        private void VolumeSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            try
            {
                Mute(false);
                SetMediaPlayerVolume();
            }
            catch (Exception ex)
            {
                ErrorLogs.Write(ex, "LinePlayerControl.VolumeSlider_ValueChanged");
            }
        }

        /// <summary>
        /// The popup opens from the button and closes when the pointer leaves VolumeChangePanel.
        /// </summary>
        private void VolumeButton_Click(object sender, RoutedEventArgs e)
        {
            VolumePopup.IsOpen = true;
        }

        private void VolumeChangePanel_MouseLeave(object sender, MouseEventArgs e)
        {
            VolumePopup.IsOpen = false;
        }

        /// <summary>
        /// Toggles by reading the element's IsMuted rather than the button's checked state, so the
        /// two are brought back into line on each click.
        /// </summary>
        private void MuteButton_Click(object sender, RoutedEventArgs e)
        {
            if (MediaPlayer != null)
            {
                try
                {
                    if (MediaPlayer.IsMuted)
                    {
                        Mute(false);
                    }
                    else
                    {
                        Mute(true);
                    }
                }
                catch (Exception ex)
                {
                    ErrorLogs.Write(ex, "UserControl.MuteButton_Click");
                }
            }
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Closing();
        }

        /// <summary>
        /// Live radio opens the station's page only when the service is "radiko" or "radiru"; other
        /// services do nothing. Files open the radio library when mediaType is exactly "RADIO",
        /// which is the RadioLibraryItem overload's default, and the music library otherwise.
        /// </summary>
        private async void MediaInfoPanel_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                if (isRadio)
                {
                    if (station != null && (station.Service == "radiko" || station.Service == "radiru"))
                    {
                        mainWindow.NavigatePage("radio");
                        await mainWindow.RadioPage.NavigateSubPage("station", station);
                    }
                }
                else
                {
                    if (mediaType == "RADIO")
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
    }
}
