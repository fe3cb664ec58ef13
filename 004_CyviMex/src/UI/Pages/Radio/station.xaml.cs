/*
 * Drives the station detail page of the radio section. SetStation receives a RadioStation and
 * resets the page, and SetStationInfos branches on the station's Service string. Schedule services
 * fetch program lists on thread-pool tasks and cache each fetched day in programSchedul.
 * SelectDay, ResetSchedul and GetRadioProgramInfos then slice that cache into radioProgramList for
 * the list view, and ResetReserveButtonVisibility sets per-row button flags from recording tasks.
 * Other services get one placeholder program and their home page in an embedded WebView2. A
 * one-second timer re-selects today when the current program ends and keeps the play/stop buttons
 * in step with mainWindow.LinePlayer.
 */
using Microsoft.Web.WebView2.Core;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using CyviMex.Common;
using CyviMex.Radio;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;

namespace CyviMex.UI.Pages.Radio
{
    /// <summary>
    /// Station.xaml の相互作用ロジック
    /// </summary>
    public partial class Station : Page
    {
        /// <summary>
        /// Read once at construction, so the page assumes the application's main window is already
        /// a MainWindow; if it is not, this is null and the many mainWindow accesses throw, mostly
        /// into the surrounding catch blocks.
        /// </summary>
        MainWindow mainWindow = System.Windows.Application.Current.MainWindow as MainWindow;
        /// <summary>
        /// The station shown on the page, assigned by SetStation from its argument; it stays null
        /// until then, and most methods dereference it without a check, so SetStation has to run
        /// first.
        /// </summary>
        public RadioStation station;
        /// <summary>
        /// The programs of the selected day bound to SchedulListView. GetRadioProgramInfos replaces
        /// this reference with a list held inside programSchedul, so the flags
        /// ResetReserveButtonVisibility writes land on the cached program objects.
        /// </summary>
        List<RadioProgram> radioProgramList = new List<RadioProgram>();
        /// <summary>
        /// Cache of per-day program lists for the current station. The per-service fetchers return
        /// early when a list for the requested yyyyMMdd already exists, and IniStationInfos
        /// replaces it with an empty list on every station change.
        /// </summary>
        List<RadioProgramList> programSchedul = new List<RadioProgramList>();
        /// <summary>
        /// Day buttons for today and later days, filled by SetSchedulDays and shared by the top and
        /// bottom day lists.
        /// </summary>
        List<SchedulDay> schedulDays = new List<SchedulDay>();
        /// <summary>
        /// Day buttons for days whose broadcast day is already over; the past-day rows are made
        /// visible only when this has entries.
        /// </summary>
        List<SchedulDay> schedulDaysPast = new List<SchedulDay>();
        public StringCollection favRadioStation = new StringCollection();
        /// <summary>
        /// The program treated as on air; it feeds the labels, the record buttons and the player
        /// title. The timer clears it when the current time leaves its start/end window.
        /// </summary>
        private RadioProgram programNow = null;
        /// <summary>
        /// Static, so the flag is shared by every Station instance; SetProgramInfos resets it
        /// before a new description is shown and programDescription_Navigating consumes it to let
        /// the first navigation through.
        /// </summary>
        static bool willNavigate = false;
        /// <summary>
        /// Mirrors whether the current station is in the favourites; FavRadioStationColor paints
        /// the button from it.
        /// </summary>
        bool isFavRadioStation = false;
        /// <summary>
        /// Program-schedule client created per radiko station in SetStationInfos and used by the
        /// radiko schedule fetchers; PlayRadikoTimeFree replaces it with a fresh instance.
        /// </summary>
        private RadikoInfo radiko = null;

        /// <summary>
        /// InitializeComponent has to come first because the other two steps touch named controls;
        /// the WebView2 setup is async void, so the constructor returns before CoreWebView2 exists.
        /// </summary>
        public Station()
        {
            InitializeComponent();
            InitializeWebView2();
            InitializeCheckProgramNowTimer();
        }
        private async void InitializeWebView2()
        {
            // The cache folder of the main window is passed as the WebView2 user data folder,
            // while a null browser folder selects the installed runtime.
            CoreWebView2Environment webView2Environment = await CoreWebView2Environment.CreateAsync(null, mainWindow.CacheFolderPath);
            // Until this await finishes WebView_Site.CoreWebView2 is null, which is why the Back,
            // Forward and Refresh handlers check it before use.
            await WebView_Site.EnsureCoreWebView2Async(webView2Environment);
        }
        private void InitializeCheckProgramNowTimer()
        {
            // A System.Timers.Timer raises Elapsed on a thread-pool thread, so the handler below
            // marshals every UI change through the Dispatcher; Enabled = true starts it
            // immediately with a 1000 ms period.
            System.Timers.Timer checkProgramNowTimer = new System.Timers.Timer
            {
                Interval = 1000,
                Enabled = true
            };
            checkProgramNowTimer.Elapsed += CheckProgramNowTimer_Elapsed;
        }
        /// <summary>
        /// Runs each second off the UI thread: first expires programNow when its slot is over, then
        /// refreshes the play/stop buttons.
        /// </summary>
        private void CheckProgramNowTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            if (programNow != null)
            {
                try
                {
                    // A program whose start or end equals DateTime.MinValue has no real time slot,
                    // so it is never treated as expired here.
                    if(programNow.Starttime != DateTime.MinValue && programNow.Endtime != DateTime.MinValue)
                    {
                        // Example: with Endtime 10:00, at 10:00:01 the second test holds and the
                        // program is expired; a start time still in the future also counts as out
                        // of slot.
                        if (programNow.Starttime > DateTime.Now || DateTime.Now > programNow.Endtime)
                        {
                            // Cleared before dispatching so the following ticks skip this block
                            // while the asynchronous refresh is still running.
                            programNow = null;
                            // The lambda is async, so Dispatcher.Invoke returns at its first await
                            // and the timer thread does not wait for the schedule reload;
                            // SetProgramInfos runs on the UI thread after SelectDay has reloaded
                            // today's list and picks the new on-air program.
                            this.Dispatcher.Invoke(new Action(async () =>
                            {
                                await SelectDay(DateTime.Now);
                                SetProgramInfos();
                            }));
                        }
                    }

                }
                catch (Exception)
                { }
            }

            // Checked every tick because playback can be started or stopped from the main window's
            // player, not only from this page's buttons.
            if (station != null)
            {
                // Exceptions from the UI call are dropped so one failed tick does not stop later
                // ticks.
                try
                {
                    this.Dispatcher.Invoke(() =>
                    {
                        SwitchPlayButton();
                    });

                }
                catch
                { }
            }
        }
        /// <summary>
        /// Entry point used to show a station: args must be a RadioStation or null, and any other
        /// type throws in the cast and is logged. The loading overlay shown here is hidden at the
        /// end on every path because the catch does not rethrow.
        /// </summary>
        public async Task SetStation(object args)
        {
            StationPanel.Visibility = System.Windows.Visibility.Hidden;
            Loading_area.Visibility = System.Windows.Visibility.Visible;
            try
            {
                // Network reachability is tested by pinging a public DNS address before any
                // schedule or stream request; when it fails only the no-connection message is
                // shown and StationPanel stays hidden.
                if (NetworkAvailabe.IsInternetConnectedByPing("8.8.8.8"))
                {
                    NoInternetConnectionMessage.Visibility = System.Windows.Visibility.Hidden;

                    if (args != null)
                    {
                        station = (RadioStation)args;
                        // Services listed here get the full page setup; every one of them has its
                        // own branch in SetStationInfos.
                        if (
                            station.Service == "radiko" ||
                            station.Service == "radiru" ||
                            station.Service == "jcba" ||
                            station.Service == "communityfm" ||
                            station.Service == "listenradio" ||
                            station.Service == "ag" ||
                            station.Service == "ottava" ||
                            station.Service == "suono"||
                            station.Service == "backstageCafe" ||
                            station.Service == "FmSetagaya" ||
                            station.Service == "WREP" ||
                            station.Service == "ShibuyaCrossFM" ||
                            station.Service == "AmebaRadio" ||
                            station.Service == "nonstopcasiopea")
                        {

                            // Reset first so nothing from the previously shown station (lists,
                            // labels, image) survives into the new one.
                            IniStationInfos();
                            await SetStationInfos(DateTime.Now);

                        }
                        else if(station.Service== "soundbrowser")
                        {
                            // 未対応
                            await this.mainWindow.RadioPage.NavigateSubPage("lion");
                        }
                        else
                        {
                            // Any Service value not handled above sends the user back to the
                            // search sub-page.
                            await mainWindow.RadioPage.NavigateSubPage("search");
                        }
                    }
                    else
                    {
                        // A null argument with a station already shown keeps the current content;
                        // only when nothing was ever shown does it fall back to the search page.
                        if (this.station == null)
                        {
                            if (mainWindow.RadioPage != null)
                            {
                                await mainWindow.RadioPage.NavigateSubPage("search");
                            }
                        }
                    }

                    // Shown even when a navigation to another sub-page happened above.
                    StationPanel.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    NoInternetConnectionMessage.Visibility = System.Windows.Visibility.Visible;
                }

            }
            catch (Exception e)
            {
                CyviMex.Common.ErrorLogs.Write(e, "Pages.Radio.Station.SetStation");
            }

            Loading_area.Visibility = System.Windows.Visibility.Hidden;
        }

        /// <summary>
        /// Recomputes every row flag of radioProgramList from the current time, the scheduled
        /// recording tasks and the running downloads; it is called after a day's list is loaded and
        /// after each reservation change. Each flag is cleared first and then set by layered rules:
        /// future, on air, radiko time-free, download in progress.
        /// </summary>
        public void ResetReserveButtonVisibility()
        {
            DateTime now = DateTime.Now;
            try
            {
                foreach (RadioProgram item in radioProgramList)
                {
                    item.CanReserve = false;
                    item.IsReserved = false;
                    item.CanTimefree = false;
                    item.CanPlayTimefree = false;
                    item.NoTimefree = false;
                    item.CanReserveTimefree = false;
                    item.IsReservedTimefree = false;
                    item.CanRecord = false;

                    // Both lookups open the task scheduler once per program, so the cost grows
                    // with the number of rows in the day.
                    bool isReserved = IsReserved(item);
                    bool isRunningTask = IsRunningTask(item);

                    // A program not yet started can be reserved unless a recording task already
                    // exists for it.
                    if (item.Starttime > now)
                    {
                        item.CanReserve = true;
                        if (isReserved)
                        {
                            item.IsReserved = true;
                            item.CanReserve = false;
                        }
                    }

                    // Strictly inside the slot, e.g. start 09:00, end 10:00, now 09:30: recording
                    // can start now, and a task that is already running means it is being
                    // recorded, which is shown as reserved.
                    if (item.Starttime < now && now < item.Endtime)
                    {
                        item.CanRecord = true;
                        item.CanReserve = false;
                        item.IsReserved = false;
                        if (isRunningTask)
                        {
                            item.CanRecord= false;
                            item.CanReserve = false;
                            item.IsReserved = true;
                        }
                    }

                    // The time-free rules and the download check below apply to radiko stations
                    // alone.
                    if (station.Service == "radiko")
                    {
                        // Finished programs offer replay when the schedule marked them time-free,
                        // and the no-time-free marker otherwise.
                        if (item.Endtime < now)
                        {
                            if (item.IsTimeFree)
                            {
                                item.CanTimefree = true;
                                item.CanPlayTimefree = true;
                            }
                            else
                            {
                                item.NoTimefree = true;
                            }

                        }
                        else
                        {
                            // Programs not yet finished that are time-free can get a time-free
                            // reservation; when a task already exists, IsTimeFreeReserved tells
                            // whether it is a time-free task or a live-recording task.
                            if (item.IsTimeFree)
                            {
                                item.CanReserveTimefree = true;
                                if (isReserved)
                                {
                                    // The existing task is a time-free one: the row shows it as
                                    // time-free reserved, while a normal live reservation stays
                                    // possible, or live recording if the program is on air.
                                    if (IsTimeFreeReserved(item))
                                    {
                                        item.IsReservedTimefree = true;
                                        item.CanReserve = true;
                                        item.CanReserveTimefree = false;
                                        item.IsReserved = false;
                                        if (item.Starttime < now && now < item.Endtime)
                                        {
                                            item.CanReserve = false;
                                            item.CanRecord = true;
                                        }
                                    }
                                    else
                                    {
                                        // The existing task is a live recording: it blocks a
                                        // second normal reservation, while a time-free reservation
                                        // is still offered.
                                        item.CanReserve = false;
                                        item.CanReserveTimefree = true;
                                        item.IsReserved = true;
                                        // While on air, the live reservation is shown as reserved
                                        // only when its task is actually running.
                                        if (item.Starttime < now && now < item.Endtime)
                                        {
                                            if (isRunningTask)
                                            {
                                                item.IsReserved = true;
                                            }
                                            else
                                            {
                                                item.IsReserved = false;
                                            }
                                        }

                                    }
                                }  
                            }
                            else
                            {
                                // Not time-free and not finished, so no time-free reservation can
                                // be offered.
                                item.NoTimefreeReserve = true;
                            }

                        }


                        // Describes this program's time-free download the way the recording page
                        // tracks it, with "(TimeFree)" appended to the title, so the replay button
                        // can be hidden while that download is in progress.
                        DownloadRecordItem drItem = new DownloadRecordItem();
                        drItem.Service = station.Service;
                        drItem.StationId = station.Id;
                        drItem.Title = item.Title+ "(TimeFree)";
                        drItem.StartTime = item.Starttime;
                        drItem.EndTime = item.Endtime;
                        if (this.mainWindow.RadioPage.RecordingPage.IsDownloading(drItem))
                        {
                            item.CanTimefree = false;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                CyviMex.Common.ErrorLogs.Write(e, "Pages.Radio.Station.ResetReserveButtonVisibility");
            }

        }

        /// <summary>
        /// Clears the station-dependent state and blanks every label, image and day list. It runs
        /// before each new station is loaded and, from the radiko fetcher through the Dispatcher,
        /// when no schedule data came back.
        /// </summary>
        private void IniStationInfos()
        {
            try
            {
                this.programNow = null;
                // Replaced before radioProgramList.Clear below, so clearing the list that
                // radioProgramList may point into only empties a list that is no longer cached.
                programSchedul = new List<RadioProgramList>();
                
                stationName.Text = "";
                stationNameInBox.Text = "";

                programName.Text = "";
                programSubtitle.Text = "";
                casttime.Text = "";
                programImage.Source = null;
                stationImagePanel.VerticalAlignment = VerticalAlignment.Stretch;
                // The Japanese culture fixes the weekday name in the date label regardless of the
                // system culture.
                Selectedday.Text = DateTime.Now.ToString("yyyy年MM月dd日（ddd）", new CultureInfo("ja-JP"));

                isFavRadioStation = false;

                PlayRadioButton.Visibility = System.Windows.Visibility.Visible;
                StopRadioButton.Visibility = System.Windows.Visibility.Hidden;

                radioProgramList.Clear();
                schedulDays.Clear();
                schedulDaysPast.Clear();

                // The bound sources are plain List<T>, which raise no change notifications, so the
                // item controls are refreshed by hand after clearing.
                this.SchedulDays.Items.Refresh();
                this.SchedulDaysPast.Items.Refresh();
                this.SchedulDaysBottom.Items.Refresh();
                this.SchedulDaysPastBottom.Items.Refresh();

                this.stationImageBorder.Visibility = System.Windows.Visibility.Hidden;

            }
            catch (Exception e)
            {
                CyviMex.Common.ErrorLogs.Write(e, "Pages.Radio.Station.IniStationInfos");
            }



        }
        /// <summary>
        /// Builds the page for the current station around the reference time dt, normally
        /// DateTime.Now. A common part resets panels and the station image, then the switch on
        /// Service either loads schedules or installs a placeholder program; any exception stops
        /// the remaining steps and is logged.
        /// </summary>
        private async Task SetStationInfos(DateTime dt)
        {
            stationName.Text = "▼ " + station.Name;
            stationNameInBox.Visibility = System.Windows.Visibility.Hidden;
            stationImageBorder.Visibility = System.Windows.Visibility.Visible;
            stationImage.Visibility = System.Windows.Visibility.Hidden;
            SchedulDaysPast.Visibility = System.Windows.Visibility.Hidden;
            SchedulDaysPastBottom.Visibility = System.Windows.Visibility.Hidden;
            

            // White backdrop for a station logo; the branch below swaps it for the radio theme
            // colour when there is no logo.
            stationImageBorder.Background = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#FFFFFFFF"));

            IconExplain_Top_TimeFree.Visibility = System.Windows.Visibility.Hidden;
            IconExplain_Top_TimeFreeReserve.Visibility = System.Windows.Visibility.Hidden;
            IconExplain_Top_PlayTimeFree.Visibility = System.Windows.Visibility.Hidden;
            IconExplain_Bottom_TimeFree.Visibility = System.Windows.Visibility.Hidden;
            IconExplain_Bottom_TimeFreeReserve.Visibility = System.Windows.Visibility.Hidden;
            IconExplain_Bottom_PlayTimeFree.Visibility = System.Windows.Visibility.Hidden;

            // Both service-specific notes start hidden; the radiko and radiru branches switch
            // their own on again.
            ChangeRadikoInfomationVisibility(false);
            ChangeRadiruInfomationVisibility(false);

            ProgramInfoPanel.Visibility = System.Windows.Visibility.Visible;

            ProgramOnAirInfo.Visibility = System.Windows.Visibility.Visible;

            OpneReservePageButton.Visibility = System.Windows.Visibility.Hidden;

            this.SiteWebBrowserPanel.Visibility = System.Windows.Visibility.Hidden;
            this.PlayRadioButton.Visibility =  System.Windows.Visibility.Visible;

            removeSiteWebBrowser();

            // Without an image URL the station name is shown as text inside the image box on the
            // theme colour.
            if (string.IsNullOrEmpty(station.Image))
            {
                stationNameInBox.Text = station.Name;
                stationNameInBox.Visibility=System.Windows.Visibility.Visible;
                stationImageBorder.Background = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(CyviMex.Properties.Settings.Default.ThemeBackgroundColorRadio));
            }
            else
            {
                stationNameInBox.Visibility = System.Windows.Visibility.Hidden;
                stationImage.Visibility = System.Windows.Visibility.Visible;
                try
                {
                    // BitmapImage with a UriSource loads the logo from the URL; IgnoreColorProfile
                    // tells the decoder to skip embedded colour profiles. A malformed URL throws
                    // from new Uri and is logged without stopping the page setup.
                    var bmpImage = new BitmapImage();
                    bmpImage.BeginInit();
                    bmpImage.CreateOptions = BitmapCreateOptions.IgnoreColorProfile;
                    bmpImage.UriSource = new Uri(station.Image);
                    bmpImage.EndInit();
                    stationImage.Source = bmpImage;
                }
                catch (Exception e)
                {
                    CyviMex.Common.ErrorLogs.Write(e, "Radio.Station.SetStationInfos.stationImage");
                }
            }

            try
            {
                // A broadcast day runs from 05:00 to 05:00, so before 05:00 the previous date is
                // used, e.g. 02:30 on the 12th gives 02:30 on the 11th; the time of day is kept.
                // Only the listenradio and ag branches use this value, since SelectDay makes its
                // own shift.
                DateTime scheduleDate = dt;
                if (dt.Hour < 5) {
                    scheduleDate = dt.AddDays(-1);
                }

                // The favourite lookup is keyed by service, area id, station id, name and image,
                // so station.Area must be set or the rest of this block is skipped through the
                // catch.
                isFavRadioStation = this.mainWindow.RadioPage.CheckFavRadioStation(station.Service, station.Area.Id, station.Id, station.Name, station.Image);
                FavRadioStationColor();

                RadioProgram program;
                switch (station.Service)
                {
                    // Day buttons span offsets -7 to 6 (the end is exclusive). SelectDay fetches
                    // and shows the selected day, GetRadioProgramInfosAsync selects the list whose
                    // month-day equals dt's, and SetProgramInfos then finds the on-air program
                    // across all cached days.
                    case "radiko":

                        radiko = new RadikoInfo();
                        SetSchedulDays(-7, 7);
                        await SelectDay(dt);
                        await GetRadioProgramInfosAsync(dt);
                        SetProgramInfos();

                        ChangeRadikoInfomationVisibility(true);

                        break;


                    case "radiru":

                        // Missing channels are derived from the station id, because the radiru
                        // schedule and now-playing requests filter by station.Ch.
                        if (string.IsNullOrEmpty(station.Ch))
                        {
                            station.Ch = RadiruChannel.GetChannelFromId(station.Id);
                        }

                        // Eight day buttons from today; the now-playing program comes from a
                        // separate live-info request and is passed explicitly, so SetProgramInfos
                        // does not search the schedule for it.
                        SetSchedulDays(0, 8);
                        await SelectDay(dt);
                        await GetRadioProgramInfosAsync(dt);
                        this.programNow = await GetRadiruProgramInfosAsync();
                        SetProgramInfos(programNow);

                        ChangeRadiruInfomationVisibility(true);

                        break;

                    // jcba has no schedule: the page shows a single placeholder program titled
                    // with the name from the station info, offers the reserve page, and loads the
                    // station's link into the embedded browser when there is one.
                    case "jcba":

                        Jcba jcba = new Jcba();
                        JcbaStasionInfo jcbaStasionInfo = await jcba.GetStationInfo(station.Id);
                        // setStationNoProgram and SetProgramInfos run before programNow is
                        // assigned, so the labels first get the no-programme texts while the
                        // program panels are hidden.
                        setStationNoProgram();
                        SetProgramInfos();

                        program = new RadioProgram();
                        program.Staion = station;
                        program.Title = jcbaStasionInfo.Name;
                        this.programNow = program;
                        SwitchRecRadioButton(this.programNow);
                        OpneReservePageButton.Visibility = System.Windows.Visibility.Visible;
                        if (!string.IsNullOrEmpty(jcbaStasionInfo.Link))
                        {
                            station.Link = jcbaStasionInfo.Link;
                            setSiteWebBrowser(station.Link);
                            this.SiteWebBrowserPanel.Visibility = Visibility.Visible;
                        }

                        break;

                    // Same placeholder pattern as jcba, but the station info is fetched afterwards
                    // and supplies both the link and the StreamUrl that PlayCommunityFM plays; a
                    // null result only shows the error message.
                    case "communityfm":

                        CommunityFM communityFM = new CommunityFM();
                        setStationNoProgram();
                        SetProgramInfos();

                        program = new RadioProgram();
                        program.Staion = station;
                        program.Title = station.Name;
                        this.programNow = program;
                        SwitchRecRadioButton(this.programNow);
                        OpneReservePageButton.Visibility = System.Windows.Visibility.Visible;

                        CommunityFMStasionInfo communityFMStasionInfo = await communityFM.GetStationInfo(station.Id);
                        if (communityFMStasionInfo != null)
                        {
                            station.Link = communityFMStasionInfo.Link;
                            station.StreamUrl = communityFMStasionInfo.StreamUrl;

                            if (!string.IsNullOrEmpty(station.Link))
                            {
                                setSiteWebBrowser(station.Link);
                                this.SiteWebBrowserPanel.Visibility = Visibility.Visible;
                            }
                        }
                        else
                        {
                            ErrorMessage.Show("番組情報が取得できませんでした。");
                        }
                        break;

                    // Seven day buttons from today; the list is fetched for the 05:00-adjusted
                    // scheduleDate.
                    case "listenradio":
                        SetSchedulDays(0, 7);
                        await SelectDay(dt);
                        await GetRadioProgramInfosAsync(scheduleDate);
                        SetProgramInfos();

                        break;

                    // Same flow as listenradio: seven day buttons from today and the day's list
                    // selected with the 05:00-adjusted date.
                    case "ag":
                        SetSchedulDays(0, 7);
                        await SelectDay(dt);
                        await GetRadioProgramInfosAsync(scheduleDate);
                        SetProgramInfos();

                        break;

                    // Placeholder pattern for a fixed-stream service: the program's station comes
                    // from the shared station definitions rather than this.station, and the
                    // service's home URL is stored as station.Link and shown in the embedded
                    // browser.
                    case "ottava":
                        setStationNoProgram();
                        SetProgramInfos();

                        RadioStation ottavaStation = CyviMex.Radio.Others.GetOttavaStation();
                        program = new RadioProgram();
                        program.Staion = ottavaStation;
                        program.Title = ottavaStation.Name;
                        this.programNow = program;
                        SwitchRecRadioButton(this.programNow);
                        OpneReservePageButton.Visibility = System.Windows.Visibility.Visible;
                        if (!string.IsNullOrEmpty(Ottava.homeUrl))
                        {
                            station.Link = Ottava.homeUrl;
                            setSiteWebBrowser(station.Link);
                            this.SiteWebBrowserPanel.Visibility = Visibility.Visible;
                        }
                        break;

                    // Same placeholder pattern as ottava, using the backstageCafe definitions and
                    // home URL.
                    case "backstageCafe":
                        setStationNoProgram();
                        SetProgramInfos();

                        RadioStation BackstageCafeStation = CyviMex.Radio.Others.GetBackstageCafeStation();
                        program = new RadioProgram();
                        program.Staion = BackstageCafeStation;
                        program.Title = BackstageCafeStation.Name;
                        this.programNow = program;
                        SwitchRecRadioButton(this.programNow);
                        OpneReservePageButton.Visibility = Visibility.Visible;
                        if (!string.IsNullOrEmpty(BackstageCafe.homeUrl))
                        {
                            station.Link = BackstageCafe.homeUrl;
                            setSiteWebBrowser(station.Link);
                            this.SiteWebBrowserPanel.Visibility = Visibility.Visible;
                        }
                        break;

                    // Same placeholder pattern as ottava, using the FmSetagaya definitions and
                    // home URL.
                    case "FmSetagaya":
                        setStationNoProgram();
                        SetProgramInfos();

                        RadioStation FmSetagayaStation = CyviMex.Radio.Others.GetFmSetagayaStation();
                        program = new RadioProgram();
                        program.Staion = FmSetagayaStation;
                        program.Title = FmSetagayaStation.Name;
                        this.programNow = program;
                        SwitchRecRadioButton(this.programNow);
                        OpneReservePageButton.Visibility = System.Windows.Visibility.Visible;
                        if (!string.IsNullOrEmpty(FmSetagaya.homeUrl))
                        {
                            station.Link = FmSetagaya.homeUrl;
                            setSiteWebBrowser(station.Link);
                            this.SiteWebBrowserPanel.Visibility = Visibility.Visible;
                        }
                        break;

                    // Same placeholder pattern as ottava, using the WREP definitions and home URL.
                    case "WREP":
                        setStationNoProgram();
                        SetProgramInfos();

                        RadioStation wrepStation = CyviMex.Radio.Others.GetWREPStation();
                        program = new RadioProgram();
                        program.Staion = wrepStation;
                        program.Title = wrepStation.Name;
                        this.programNow = program;
                        SwitchRecRadioButton(this.programNow);
                        OpneReservePageButton.Visibility = System.Windows.Visibility.Visible;
                        if (!string.IsNullOrEmpty(Wrep.homeUrl))
                        {
                            station.Link = Wrep.homeUrl;
                            setSiteWebBrowser(station.Link);
                            this.SiteWebBrowserPanel.Visibility = Visibility.Visible;
                        }
                        break;

                    // Same placeholder pattern as ottava, using the ShibuyaCrossFM definitions and
                    // home URL.
                    case "ShibuyaCrossFM":
                        setStationNoProgram();
                        SetProgramInfos();

                        RadioStation shibuyaCrossFMStation = CyviMex.Radio.Others.GetShibuyacrossfmStation();
                        program = new RadioProgram();
                        program.Staion = shibuyaCrossFMStation;
                        program.Title = shibuyaCrossFMStation.Name;
                        this.programNow = program;
                        SwitchRecRadioButton(this.programNow);
                        OpneReservePageButton.Visibility = System.Windows.Visibility.Visible;
                        if (!string.IsNullOrEmpty(ShibuyaCrossFM.homeUrl))
                        {
                            station.Link = ShibuyaCrossFM.homeUrl;
                            setSiteWebBrowser(station.Link);
                            this.SiteWebBrowserPanel.Visibility = Visibility.Visible;
                        }
                        break;


                    // Same placeholder pattern as ottava, with the page set to the AmebaRadio home
                    // URL; playback of this service happens inside that browser.
                    case "AmebaRadio":
                        setStationNoProgram();
                        SetProgramInfos();

                        RadioStation ameba = CyviMex.Radio.Others.GetAmebaRadioStation();
                        program = new RadioProgram();
                        program.Staion = ameba;
                        program.Title = ameba.Name;
                        this.programNow = program;
                        SwitchRecRadioButton(this.programNow);
                        OpneReservePageButton.Visibility = System.Windows.Visibility.Visible;
                        if (!string.IsNullOrEmpty(Abema.homeUrlRadio))
                        {
                            station.Link = Abema.homeUrlRadio;
                            setSiteWebBrowser(station.Link);
                            this.SiteWebBrowserPanel.Visibility = Visibility.Visible;
                        }
                        break;

                    case "nonstopcasiopea":
                        setStationNoProgram();
                        SetProgramInfos();

                        RadioStation nonstopCasiopea = CyviMex.Radio.Others.GetNonstopCasiopeaStation();
                        program = new RadioProgram();
                        program.Staion = nonstopCasiopea;
                        program.Title = nonstopCasiopea.Name;
                        this.programNow = program;
                        SwitchRecRadioButton(this.programNow);
                        OpneReservePageButton.Visibility = System.Windows.Visibility.Visible;
                        if (!string.IsNullOrEmpty(NonstopCasiopea.homeUrl))
                        {
                            station.Link = NonstopCasiopea.homeUrl;
                            setSiteWebBrowser(station.Link);
                            this.SiteWebBrowserPanel.Visibility = Visibility.Visible;
                        }
                        break;

                    // The placeholder title marks the service as ended, and both the play and
                    // record buttons are hidden so nothing can be started from the page.
                    case "suono":

                        setStationNoProgram();
                        SetProgramInfos();

                        program = new RadioProgram();
                        program.Title = "サービス終了";

                        this.programNow = program;
                        this.programName.Text = program.Title;
                        PlayRadioButton.Visibility = System.Windows.Visibility.Hidden;
                        RecRadioButton.Visibility = System.Windows.Visibility.Hidden;

                        break;
                }


                // Rebinding is needed because the fetchers swap the radioProgramList reference
                // instead of changing the bound list in place.
                this.SchedulListView.ItemsSource = radioProgramList;


            }
            catch (Exception e)
            {
                CyviMex.Common.ErrorLogs.Write(e, "Radio.Station.SetStationInfos");
            }
        }
        /// <summary>
        /// Used by services without a schedule: the station logo moves into the program image slot,
        /// centred, and the on-air, program-info and web-page controls are hidden.
        /// </summary>
        private void setStationNoProgram()
        {
            programImage.Source = stationImage.Source;
            stationImage.Visibility = Visibility.Hidden;
            stationImagePanel.VerticalAlignment = VerticalAlignment.Center;
            ProgramOnAirInfo.Visibility = System.Windows.Visibility.Hidden;
            ProgramInfoPanel.Visibility = System.Windows.Visibility.Hidden;
            OpneWebPageButton.Visibility = System.Windows.Visibility.Hidden;
        }

        /// <summary>
        /// Assigning Source makes WebView2 navigate to the page; a malformed URL throws from new
        /// Uri and is only logged.
        /// </summary>
        private void setSiteWebBrowser(string url)
        {
            try
            {
                this.WebView_Site.Source = new Uri(url);
            }
            catch (Exception e)
            {
                CyviMex.Common.ErrorLogs.Write(e, "Pages.Radio.Station.setSiteWebBrowser");
            }
        }
        public void removeSiteWebBrowser()
        {
        }
        private void noProgramInfo()
        {
        }

        /// <summary>
        /// Marks the chosen day button, updates the date label and reloads the list for that day.
        /// Hours 0–4 map to midnight of the previous day, e.g. 03:10 on the 12th gives 00:00 on the
        /// 11th; from 05:00 on, dt is used unchanged, including its time.
        /// </summary>
        private async Task SelectDay(DateTime dt)
        {
            // AM4時以前のDateTimeの場合は前日にしておく
            try
            {
                DateTime selectedDay = dt;
                if (dt.Hour < 5)
                {
                    try
                    {
                        selectedDay = new DateTime(dt.Year, dt.Month, dt.Day, 0, 0, 0);
                        selectedDay = selectedDay.AddDays(-1);
                    }
                    catch
                    { }
                }

                if (station.Service == "radiko")
                {
                    // Sets the page resource ListButtonsWidth: 130.0 for radiko, 70.0 for every
                    // other service.
                    this.Resources["ListButtonsWidth"] = 130.0;
                }
                else
                {
                    this.Resources["ListButtonsWidth"] = 70.0;
                }

                if (schedulDays != null)
                {
                    foreach (SchedulDay schedulDay in schedulDays)
                    {
                        schedulDay.selected = false;
                        // Matching uses month and day only; the day windows built by
                        // SetSchedulDays span at most two weeks, so no two buttons share a
                        // month-day.
                        if (schedulDay.day.ToString("MMdd") == selectedDay.ToString("MMdd"))
                        {
                            schedulDay.selected = true;
                        }
                    }
                }

                if (schedulDaysPast != null)
                {

                    foreach (SchedulDay schedulDay in schedulDaysPast)
                    {
                        schedulDay.selected = false;
                        if (schedulDay.day.ToString("MMdd") == selectedDay.ToString("MMdd"))
                        {
                            schedulDay.selected = true;
                        }
                    }

                }
                // Needed because setting a plain field on the SchedulDay items raises no change
                // notification in the bound controls.
                this.SchedulDays.Items.Refresh();
                this.SchedulDaysPast.Items.Refresh();
                this.SchedulDaysBottom.Items.Refresh();
                this.SchedulDaysPastBottom.Items.Refresh();

                this.Selectedday.Text = selectedDay.ToString("yyyy年MM月dd日（ddd）");

                await ResetSchedul(selectedDay);

            }
            catch (Exception e)
            {
                CyviMex.Common.ErrorLogs.Write(e, "Pages.Radio.Station.SelectDay");
            }

        }
        /// <summary>
        /// Shows the list spinner, fetches the day's schedule for the station's service (days
        /// already cached are skipped inside each fetcher), then selects that day's list. Services
        /// without schedules fall through and only rebind.
        /// </summary>
        private async Task ResetSchedul(DateTime dt)
        {
              
            SchedulListView.Visibility = System.Windows.Visibility.Hidden;
            Loading_SchedulListView.Visibility = System.Windows.Visibility.Visible;

            try
            {
                switch (station.Service)
                {
                    // Each pair runs on the thread pool: first the fetch into programSchedul, then
                    // the selection of the matching list into radioProgramList.
                    case "radiko":
                        await GetRadikoProgramSchedulV3Async(dt);
                        await GetRadioProgramInfosAsync(dt);
                        break;

                    case "radiru":
                        await GetRadiruProgramScheduleAsync(dt);
                        await GetRadioProgramInfosAsync(dt);
                        break;

                    case "listenradio":
                        await GetListenRadioProgramScheduleAsync(dt);
                        await GetRadioProgramInfosAsync(dt);
                        break;

                    case "ag":
                        await GetAgProgramScheduleAsync(dt);
                        await GetRadioProgramInfosAsync(dt);
                        break;
                    case "ottava":
                        break;
                    case "backstageCafe":
                        break;
                    case "suono":
                        break;
                }

                // The selection above may have replaced the reference, so the list view is rebound
                // to the current one.
                this.SchedulListView.ItemsSource = radioProgramList;
            }
            catch (Exception e)
            {
                CyviMex.Common.ErrorLogs.Write(e, "Pages.Radio.Station.ResetSchedul");
            }
            // Runs after the catch, so the spinner is removed even when the fetch failed.
            Loading_SchedulListView.Visibility = System.Windows.Visibility.Hidden;
            SchedulListView.Visibility = System.Windows.Visibility.Visible;    
        }

        /// <summary>
        /// An explicit program wins; otherwise every cached program is scanned for one whose slot
        /// strictly contains now. If none matches, programNow keeps its earlier value. The rest
        /// fills the labels, image, description and record button from programNow.
        /// </summary>
        private void SetProgramInfos(RadioProgram radioProgram = null)
        {
            try
            {
                if (radioProgram != null)
                {
                    programNow = radioProgram;
                }
                else if (programSchedul != null)
                {
                    foreach (RadioProgramList programList in programSchedul)
                    {
                        DateTime dtNow = System.DateTime.Now;
                        foreach (RadioProgram program in programList.program)
                        {
                            if (program.Starttime < dtNow && dtNow < program.Endtime)
                            {
                                programNow = program;
                                // break leaves only the inner loop, so later day lists are still
                                // scanned and a later match overwrites the earlier one.
                                break;
                            }
                        }
                    }
                }

                if (programNow != null)
                {

                    programName.Text = programNow.Title;
                    programSubtitle.Text = programNow.Subtitle;
                    casttime.Text = programNow.OnAirTime;

                    // The web-page button is offered only when the program has a URL, since
                    // OpneWebPageButton_Click opens programNow.Url.
                    if (!string.IsNullOrEmpty(programNow.Url))
                    {
                        OpneWebPageButton.Visibility = System.Windows.Visibility.Visible;
                    }
                    else
                    {
                        OpneWebPageButton.Visibility = System.Windows.Visibility.Hidden;
                    }

                    if (!string.IsNullOrEmpty(programNow.Image))
                    {
                        var bmpImage = new BitmapImage();
                        bmpImage.BeginInit();
                        bmpImage.CreateOptions = BitmapCreateOptions.IgnoreColorProfile;
                        bmpImage.UriSource = new Uri(programNow.Image);
                        bmpImage.EndInit();
                        programImage.Source = bmpImage;

                        //リストと番組画像が同じ場合、放送局画像の非表示
                        if (station.Image == programNow.Image)
                        {
                            stationImage.Visibility = Visibility.Hidden;
                            stationImagePanel.VerticalAlignment = VerticalAlignment.Center;
                        }
                    }
                    else
                    {
                        // Falls back to the radio icon packed into the application resources when
                        // the program has no image.
                        programImage.Source = new BitmapImage(new Uri("pack://application:,,,/CyviMex;component/Images/top_icon/radio.png"));
                    }

                    if (string.IsNullOrEmpty(programNow.Description))
                    {
                        programDescription.Visibility = System.Windows.Visibility.Hidden;
                    }
                    else
                    {
                        // Reset before the document is replaced, so programDescription_Navigating
                        // lets the next navigation through instead of opening it in the browser.
                        willNavigate = false;
                        programDescription.Visibility = System.Windows.Visibility.Visible;
                        try
                        {
                            var converter = new CyviMex.Common.HtmlToFlowDocConverter();
                            {
                                // The HTML description becomes a FlowDocument; any conversion
                                // error hides the description instead of showing partial content.
                                programDescription.Document = (System.Windows.Documents.FlowDocument)converter.Convert(programNow.Description);
                            }
                        }
                        catch
                        {
                            programDescription.Visibility = System.Windows.Visibility.Hidden;
                        }

                    }

                    //　この番組を録音中かどうかを表示
                    SwitchRecRadioButton(programNow);

                }
                else
                {
                    // Placeholder texts when no program is on air or the schedule has none for
                    // now.
                    programName.Text = "番組情報無し";
                    programSubtitle.Text = "";
                    casttime.Text = "--:--";
                    programDescription.Visibility = System.Windows.Visibility.Hidden;
                }

            }
            catch (Exception e)
            {
                CyviMex.Common.ErrorLogs.Write(e, "Radio.Station.SetProgramInfos");
            }

        }
        /// <summary>
        /// Runs the synchronous selection on a thread-pool thread, so ResetReserveButtonVisibility
        /// also runs off the UI thread from this path.
        /// </summary>
        private async Task GetRadioProgramInfosAsync(DateTime dt)
        {
            await Task.Run(() => {
                GetRadioProgramInfos(dt);
            });
        }
        /// <summary>
        /// Takes the first cached list whose month-day equals dt's, makes it the displayed list and
        /// recomputes its flags; without a match radioProgramList keeps its previous value.
        /// </summary>
        private void GetRadioProgramInfos(DateTime dt)
        {
            try
            {
                foreach (var item in programSchedul)
                {
                    // 番組表のひとまとまり単位でループ処理
                    if (dt.ToString("MMdd") == item.datetime.ToString("MMdd"))
                    {
                        radioProgramList = item.program;
                        ResetReserveButtonVisibility();
                        return;
                    }
                }

            }
            catch (InvalidOperationException)
            {
            }
            catch (Exception e)
            {
                CyviMex.Common.ErrorLogs.Write(e, "Pages.Radio.Station.GetRadioProgramInfos");
            }
        }
        /// <summary>
        /// True when a task exists for the program, except that on radiko a time-free task is a
        /// download reservation rather than a live recording and gives false.
        /// </summary>
        private bool isRecordingNow(RadioProgram programNow)
        {
            bool isRecordingNow = false;
            try
            {
                isRecordingNow = IsReserved(programNow);
                if (isRecordingNow)
                {
                    if (station.Service == "radiko")
                    {
                        if (IsTimeFreeReserved(programNow))
                        {
                            isRecordingNow = false;
                        }
                    }
                }

            }
            catch (Exception e)
            {
                CyviMex.Common.ErrorLogs.Write(e, "Pages.Radio.Station.isRecordingNow");
            }

            return isRecordingNow;
        }
        /// <summary>
        /// Shows record or stop-recording for the program: a running task means stop, but on radiko
        /// a running time-free task is a download, so the record button stays.
        /// </summary>
        private void SwitchRecRadioButton(RadioProgram program)
        {
            try
            {
                if (IsRunningTask(program))
                {
                    RecRadioButton.Visibility = System.Windows.Visibility.Hidden;
                    RecStopRadioButton.Visibility = System.Windows.Visibility.Visible;
                    if (station.Service == "radiko" && IsTimeFreeReserved(program))
                    {
                        RecRadioButton.Visibility = System.Windows.Visibility.Visible;
                        RecStopRadioButton.Visibility = System.Windows.Visibility.Hidden;
                    }
                }
                else
                {
                    RecRadioButton.Visibility = System.Windows.Visibility.Visible;
                    RecStopRadioButton.Visibility = System.Windows.Visibility.Hidden;
                }

            }
            catch (Exception e)
            {
                CyviMex.Common.ErrorLogs.Write(e, "Pages.Radio.Station.SwitchRecRadioButton");
            }

        }
        /// <summary>
        /// The key has the form service.id, e.g. Service "ag" with Id "x" gives "ag.x", which is
        /// the form ResetPlayerRadioInfos stores in LinePlayer.servicestation. It is built outside
        /// the try, so station must be set; the timer checks that.
        /// </summary>
        private void SwitchPlayButton()
        {
            string servicestation = station.Service + "." + station.Id;
            try
            {
                if (IsPlaying(servicestation))
                {
                    PlayRadioButton.Visibility = System.Windows.Visibility.Hidden;
                    StopRadioButton.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    PlayRadioButton.Visibility = System.Windows.Visibility.Visible;
                    StopRadioButton.Visibility = System.Windows.Visibility.Hidden;
                }
            }
            catch (Exception e)
            {
                CyviMex.Common.ErrorLogs.Write(e, "Pages.Radio.Station.SwitchPlayButton");
            }
        }
        /// <summary>
        /// A reservation exists when the task scheduler holds a task whose name
        /// MakeRadioRecorderTaskName derives from this station and program in the recorder folder;
        /// any failure counts as not reserved.
        /// </summary>
        private bool IsReserved(RadioProgram program)
        {
            RadioRecordingInfo radioRecordingInfo = new RadioRecordingInfo();
            radioRecordingInfo.station = station;
            radioRecordingInfo.program = program;
            Common.TaskScheduler taskScheduler = new Common.TaskScheduler();
            try
            {
                string taskName = taskScheduler.MakeRadioRecorderTaskName(radioRecordingInfo);
                return taskScheduler.IsTaskExist(taskName, taskScheduler.radioRecorderFolder);
            }
            catch (Exception e)
            {
                CyviMex.Common.ErrorLogs.Write(e, "Pages.Radio.Station.IsReserved");
                return false;
            }
        }
        /// <summary>
        /// Same task-name derivation as IsReserved, but asks whether that task is currently
        /// running; failures count as not running.
        /// </summary>
        private bool IsRunningTask(RadioProgram program)
        {
            RadioRecordingInfo radioRecordingInfo = new RadioRecordingInfo();
            radioRecordingInfo.station = station;
            radioRecordingInfo.program = program;
            Common.TaskScheduler taskScheduler = new Common.TaskScheduler();
            try
            {
                string taskName = taskScheduler.MakeRadioRecorderTaskName(radioRecordingInfo);
                return taskScheduler.IsRunningTaskExist(taskName, taskScheduler.radioRecorderFolder);
            }
            catch (Exception e)
            {
                CyviMex.Common.ErrorLogs.Write(e, "Pages.Radio.Station.IsRunningTask");
                return false;
            }
        }
        /// <summary>
        /// Loads the program's task and rebuilds a RadioReserveItem from it to read its time-free
        /// flag; no task or any failure gives false.
        /// </summary>
        private bool IsTimeFreeReserved(RadioProgram program)
        {
            RadioRecordingInfo radioRecordingInfo = new RadioRecordingInfo();
            radioRecordingInfo.station = station;
            radioRecordingInfo.program = program;
            Common.TaskScheduler taskScheduler = new Common.TaskScheduler();
            try
            {
                string taskName = taskScheduler.MakeRadioRecorderTaskName(radioRecordingInfo);
                Microsoft.Win32.TaskScheduler.Task task = taskScheduler.GetTask(taskName, taskScheduler.radioRecorderFolder);
                if (task != null)
                {
                    RadioReserveItem item = RadioReserveItem.SetItemFromTask(task);
                    if (item.isTimeFree)
                    {
                        return true;
                    }
                    return false;
                }
                return false;
            }
            catch (Exception e)
            {
                CyviMex.Common.ErrorLogs.Write(e, "Pages.Radio.Station.IsTimeFreeReserved");
                return false;
            }
        }
        /// <summary>
        /// Builds one day button from dt, which is 05:00 of a day. The day is today when dt ≤ now
        /// &lt; dt + 1 day and past when dt + 1 day ≤ now, e.g. at 02:00 on the 12th, 05:00 on the
        /// 11th is today and 05:00 on the 10th is past.
        /// </summary>
        private void SetSchedulDays(DateTime dt)
        {
            try
            {
                SchedulDay schedulDay = new SchedulDay();
                schedulDay.day = dt;
                // "MM/dd(ddd)" uses the current culture for the weekday; today's button replaces
                // this text below.
                schedulDay.daytext = schedulDay.day.ToString("MM/dd(ddd)");
                schedulDay.selected = false;
                schedulDay.isToday = false;
                DateTime now = DateTime.Now;

                if (schedulDay.day <= now && now < schedulDay.day.AddDays(1))
                {
                    schedulDay.daytext = "今日";
                    schedulDay.isToday = true;
                }

                if (schedulDay.day.AddDays(1) <= now)
                {
                    schedulDaysPast.Add(schedulDay);
                }
                else
                {
                    schedulDays.Add(schedulDay);
                }

            }
            catch (Exception e)
            {
                CyviMex.Common.ErrorLogs.Write(e, "Pages.Radio.Station.SetSchedulDays");
            }

        }
        /// <summary>
        /// Rebuilds both day lists for offsets [start, end) around today's 05:00 anchor, e.g. (0,
        /// 7) gives seven buttons starting with today. Top and bottom controls share the same list
        /// instances.
        /// </summary>
        private void SetSchedulDays(int start, int end)
        {
            SchedulDaysPast.Visibility = System.Windows.Visibility.Hidden;
            SchedulDaysPastBottom.Visibility = System.Windows.Visibility.Hidden;

            try
            {
                // Cleared rather than replaced, so the ItemsSource bindings set below keep
                // pointing at the same lists.
                schedulDays.Clear();
                schedulDaysPast.Clear();

                DateTime nowDate = DateTime.Now;
                // 5時前の場合は、dtの日付の日付データを前日にずらす
                if (DateTime.Now.Hour < 5)
                {
                    try
                    {
                        nowDate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 0, 0, 0);
                        nowDate = nowDate.AddDays(-1);
                    }
                    catch
                    { }

                }

                // Anchoring at 05:00 makes each button's day match a broadcast day, and lets
                // SelectDay take button days without another shift.
                DateTime dtBegin = new DateTime(nowDate.Year, nowDate.Month, nowDate.Day, 5, 0, 0);

                for (int i = start; i < end; i++)
                {
                    SetSchedulDays(dtBegin.AddDays(i));
                }

                SchedulDays.ItemsSource = schedulDays;
                SchedulDaysBottom.ItemsSource = schedulDays;
                // The past-day rows appear only when at least one day fell before the current
                // broadcast day.
                if (schedulDaysPast.Count > 0)
                {
                    SchedulDaysPast.ItemsSource = schedulDaysPast;
                    SchedulDaysPast.Visibility = Visibility.Visible;
                    SchedulDaysPastBottom.ItemsSource = schedulDaysPast;
                    SchedulDaysPastBottom.Visibility = Visibility.Visible;
                }
            }

            catch (Exception e)
            {
                CyviMex.Common.ErrorLogs.Write(e, "Pages.Radio.Station.SetSchedulDays");
            }
        }
        /// <summary>
        /// Runs the radiko fetch on the thread pool, which is why its failure path reaches the UI
        /// through the Dispatcher.
        /// </summary>
        private async Task GetRadikoProgramSchedulV3Async(DateTime dt)
        {
            await Task.Run(() => {
                GetRadikoProgramSchedulV3(dt);
            });
        }
        /// <summary>
        /// Fetches one radiko day for the station's area and id and appends a list per returned
        /// date to programSchedul. A day already cached by yyyyMMdd returns at once.
        /// </summary>
        private void GetRadikoProgramSchedulV3(DateTime dt)
        {
            if (programSchedul != null)
            {
                foreach (var item in programSchedul)
                {
                    if (item.datetime.ToString("yyyyMMdd") == dt.ToString("yyyyMMdd"))
                    {
                        return;
                    }
                }
            }

            try
            {
                List<RadikoPrograms> RadikoProgramsList = new List<RadikoPrograms>();

                List<RadikoStation> radikoStations = new List<RadikoStation>();

                radikoStations = radiko.getStationProgramsV3(station.Area.Id, dt, station.Id);

                // Only the first returned station is read; an empty or null answer resets the page
                // on the UI thread and ends the fetch.
                if (radikoStations != null && radikoStations.Count > 0)
                {
                    foreach (RadikoPrograms item in radikoStations[0].scd.programs)
                    {
                        RadikoProgramsList.Add(item);
                    }


                }
                else
                {
                    this.Dispatcher.Invoke(() => {
                        IniStationInfos();
                    });
                    return;
                }

                foreach (RadikoPrograms item in RadikoProgramsList)
                {
                    RadioProgramList programList = new RadioProgramList();
                    programList.datetime = DateTime.ParseExact(item.date, "yyyyMMdd", System.Globalization.DateTimeFormatInfo.InvariantInfo, System.Globalization.DateTimeStyles.None);

                    RadioProgram program = null;
                    foreach (RadikoProgram p in item.program)
                    {
                        program = new RadioProgram();

                        // Joins desc, info and performers with "<br><br>", e.g. desc "A", info
                        // empty, pfm "B" gives "A<br><br>出演者：B"; the result is HTML that
                        // SetProgramInfos converts for display.
                        string desc = "";
                        if (!string.IsNullOrEmpty(p.desc))
                        {
                            desc += p.desc;
                        }
                        if (!string.IsNullOrEmpty(p.info))
                        {
                            if (!string.IsNullOrEmpty(p.desc))
                            {
                                desc += "<br><br>";
                            }
                            desc += p.info;
                        }
                        if (!string.IsNullOrEmpty(p.pfm))
                        {
                            if (!string.IsNullOrEmpty(p.desc) || !string.IsNullOrEmpty(p.info))
                            {
                                desc += "<br><br>";
                            }
                            desc += "出演者：" + p.pfm;
                        }

                        // Subtitle precedence: sub_title, then tag-stripped desc, then stripped
                        // performers, then stripped info with line breaks removed; info is
                        // assigned only when at least 150 characters, cut to 150 plus " ...".
                        if (!string.IsNullOrEmpty(p.sub_title))
                        {
                            program.Subtitle = p.sub_title;
                        }
                        else if (!string.IsNullOrEmpty(p.desc))
                        {
                            program.Subtitle = StripHTML.FromString(p.desc);
                        }
                        else if (!string.IsNullOrEmpty(p.pfm))
                        {
                            program.Subtitle = StripHTML.FromString(p.pfm);
                        }
                        else if (!string.IsNullOrEmpty(p.info))
                        {
                            string subTitle = StripHTML.FromString(p.info).Replace("\r", "").Replace("\n", "");
                            if (subTitle.Length >= 150)
                            {
                                program.Subtitle = subTitle.Substring(0, 150) + " ...";
                            }
                        }

                        program.IsTimeFree = false;
                        // Time-free needs both restriction fields present; either equal to "2"
                        // marks the program as not time-free, any other pair marks it time-free,
                        // and a missing field leaves false.
                        if (!string.IsNullOrEmpty(p.ts_in_ng) && !string.IsNullOrEmpty(p.ts_out_ng))
                        {
                            if (p.ts_in_ng == "2" || p.ts_out_ng == "2")
                            {
                                program.IsTimeFree = false;
                            }
                            else
                            {
                                program.IsTimeFree = true;
                            }
                        }

                        program.Title = p.title;
                        program.Description = desc;
                        program.Ft = p.starttime;
                        program.Starttime = p.startDateTime;
                        program.Endtime = p.endDateTime;
                        // On-air time reads "HH:mm～HH:mm"; the weekday prefix below is added when
                        // the program starts on another calendar date than dt, e.g. a 01:00 start
                        // after midnight.
                        program.OnAirTime = p.startDateTime.ToString("HH:mm") + "～" + p.endDateTime.ToString("HH:mm");
                        program.Pfm = p.pfm;
                        program.Url = p.url.Trim();
                        program.Image = p.img;
                        program.Pid= p.pid;

                        if (dt.ToString("yyyyMMdd") != program.Starttime.ToString("yyyyMMdd"))
                        {
                            program.OnAirTime = "(" + program.Starttime.ToString("ddd") + ") " + program.OnAirTime;
                        }
                        // Every radiko program is marked as having a RadiTalk link.
                        program.CanRadiTalk = true;
                        programList.program.Add(program);
                    }
                    if (programList != null)
                    {
                        programSchedul.Add(programList);
                    }
                }
            }
            catch (Exception)
            {
                // Any failure, including a date parse error, ends the fetch with a message box;
                // lists added before the failure stay cached.
                ErrorMessage.Show("番組表情報が取得できませんでした。\n当ソフトウェアがインターネット通信が可能な状態かご確認ください。");
            }

        }
        /// <summary>
        /// Fetches radiko programs for offsets -8 to 7 days in one pass, turns each returned date
        /// into a cached list and a day button, and sorts days not later than one day before now
        /// into the past list.
        /// </summary>
        private void GetRadikoProgramSchedulV3All()
        {
            try
            {
                this.schedulDays = new List<SchedulDay>();

                SchedulDay schedulDay = new SchedulDay();

                int startDay = -8;
                int endDay = 8;

                List<RadikoPrograms> radikoProgramsRet = new List<RadikoPrograms>();
                List<RadikoStation> radikoStations;
                for (int i = startDay; i < endDay; i++)
                {
                    radikoStations = new List<RadikoStation>();
                    RadikoStation radikoStation = new RadikoStation();

                    if (i == 0)
                    {
                        radikoStations = radiko.getStationProgramsV3(station.Area.Id, DateTime.Now, station.Id);
                        radikoStation = radikoStations[0];
                    }
                    else
                    {
                        radikoStations = radiko.getStationProgramsV3(station.Area.Id, DateTime.Now.AddDays(i), station.Id);

                    }

                    if (radikoStations != null)
                    {
                        foreach(RadikoStation rStation in radikoStations)
                        {
                            foreach (RadikoPrograms item in rStation.scd.programs)
                            {
                                radikoProgramsRet.Add(item);
                            }
                        }                      
                    }
                }

                foreach (RadikoPrograms rPrograms in radikoProgramsRet)
                {
                    RadioProgramList programList = new RadioProgramList();
                    programList.datetime = DateTime.ParseExact(rPrograms.date, "yyyyMMdd", System.Globalization.DateTimeFormatInfo.InvariantInfo, System.Globalization.DateTimeStyles.None);
                    RadioProgram program = null;
                    foreach (RadikoProgram rProgram in rPrograms.program)
                    {
                        program = new RadioProgram();

                        string desc = "";
                        if (!string.IsNullOrEmpty(rProgram.desc))
                        {
                            desc += rProgram.desc;
                        }
                        if (!string.IsNullOrEmpty(rProgram.info))
                        {
                            if (!string.IsNullOrEmpty(rProgram.desc))
                            {
                                desc += "<br><br>";
                            }
                            desc += rProgram.info;
                        }
                        if (!string.IsNullOrEmpty(rProgram.pfm))
                        {
                            if (!string.IsNullOrEmpty(rProgram.desc) || !string.IsNullOrEmpty(rProgram.info))
                            {
                                desc += "<br><br>";
                            }
                            desc += "出演者：" + rProgram.pfm;
                        }

                        if (!string.IsNullOrEmpty(rProgram.sub_title))
                        {
                            program.Subtitle = rProgram.sub_title;
                        }
                        else if (!string.IsNullOrEmpty(rProgram.desc))
                        {
                            program.Subtitle = StripHTML.FromString(rProgram.desc);
                        }
                        else if (!string.IsNullOrEmpty(rProgram.pfm))
                        {
                            program.Subtitle = StripHTML.FromString(rProgram.pfm);
                        }
                        else if (!string.IsNullOrEmpty(rProgram.info))
                        {
                            string subTitle = StripHTML.FromString(rProgram.info).Replace("\r", "").Replace("\n", "");
                            if (subTitle.Length >= 150)
                            {
                                program.Subtitle = subTitle.Substring(0, 150) + " ...";
                            }
                        }


                        program.Title = rProgram.title;
                        program.Description = desc;
                        program.Ft = rProgram.starttime;
                        program.Starttime = rProgram.startDateTime;
                        program.Endtime = rProgram.endDateTime;
                        program.OnAirTime = rProgram.startDateTime.ToString("HH:mm") + "～" + rProgram.endDateTime.ToString("HH:mm");
                        program.Pfm = rProgram.pfm;
                        program.Url = rProgram.url.Trim();
                        program.Image = rProgram.img;

                        if (programList.datetime.ToString("yyyyMMdd") != program.Starttime.ToString("yyyyMMdd"))
                        {
                            program.OnAirTime = "(" + program.Starttime.ToString("ddd") + ") " + program.OnAirTime;
                        }
                        programList.program.Add(program);
                    }
                    if (programList != null)
                    {
                        programSchedul.Add(programList);
                    }


                    schedulDay = new SchedulDay();
                    schedulDay.day = DateTime.ParseExact(rPrograms.date, "yyyyMMdd", System.Globalization.DateTimeFormatInfo.InvariantInfo, System.Globalization.DateTimeStyles.None);
                    schedulDay.daytext = schedulDay.day.ToString("MM/dd(ddd)");
                    schedulDay.selected = false;
                    if (schedulDay.day <= DateTime.Now.AddDays(-1) )
                    {
                        schedulDaysPast.Add(schedulDay);
                    }
                    else
                    {
                        schedulDays.Add(schedulDay);
                    }

                }


            }
            catch (Exception)
            {
                ErrorMessage.Show("番組表情報が取得できませんでした。\n当ソフトウェアがインターネット通信が可能な状態かご確認ください。");
            }

        }
        /// <summary>
        /// Reads the whole schedule the V2 endpoint returns for the station, replacing
        /// programSchedul and schedulDays entirely, with one day button per returned date.
        /// </summary>
        private void GetRadikoProgramSchedulV2()
        {
            programSchedul = new List<RadioProgramList>();

            try
            {
                // Only the first station of the answer is used; an empty answer throws and ends in
                // the error message.
                List<RadikoPrograms> RadikoProgramsList = radiko.getStationProgramsV2(station.Id)[0].scd.programs;

                this.schedulDays = new List<SchedulDay>();

                SchedulDay schedulDay = new SchedulDay();

                foreach (var item in RadikoProgramsList)
                {
                    RadioProgramList programList = new RadioProgramList();
                    programList.datetime = DateTime.ParseExact(item.date, "yyyyMMdd", System.Globalization.DateTimeFormatInfo.InvariantInfo, System.Globalization.DateTimeStyles.None);

                    RadioProgram program = null;
                    foreach (RadikoProgram p in item.program)
                    {
                        program = new RadioProgram();

                        string desc = "";
                        if (!string.IsNullOrEmpty(p.desc))
                        {
                            desc += p.desc;
                        }
                        if (!string.IsNullOrEmpty(p.info))
                        {
                            if (!string.IsNullOrEmpty(p.desc))
                            {
                                desc += "<br><br>";
                            }
                            desc += p.info;
                        }
                        if (!string.IsNullOrEmpty(p.pfm))
                        {
                            if (!string.IsNullOrEmpty(p.desc) || !string.IsNullOrEmpty(p.info))
                            {
                                desc += "<br><br>";
                            }
                            desc += "出演者：" + p.pfm;
                        }

                        if (!string.IsNullOrEmpty(p.sub_title))
                        {
                            program.Subtitle = p.sub_title;
                        }
                        else if (!string.IsNullOrEmpty(p.desc))
                        {
                            program.Subtitle = StripHTML.FromString(p.desc);
                        }
                        else if (!string.IsNullOrEmpty(p.pfm))
                        {
                            program.Subtitle = StripHTML.FromString(p.pfm);
                        }
                        else if (!string.IsNullOrEmpty(p.info))
                        {
                            string subTitle = StripHTML.FromString(p.info).Replace("\r", "").Replace("\n", "");
                            if (subTitle.Length >= 150)
                            {
                                program.Subtitle = subTitle.Substring(0, 150) + " ...";
                            }
                        }

                        program.Title = p.title;
                        program.Description = desc;
                        program.Ft = p.starttime;
                        program.Starttime = p.startDateTime;
                        program.Endtime = p.endDateTime;
                        program.OnAirTime = p.startDateTime.ToString("HH:mm") + "～" + p.endDateTime.ToString("HH:mm");
                        program.Pfm = p.pfm;
                        program.Url = p.url.Trim();

                        if (programList.datetime.ToString("yyyyMMdd") != program.Starttime.ToString("yyyyMMdd"))
                        {
                            program.OnAirTime = "(" + program.Starttime.ToString("ddd") + ") " + program.OnAirTime;
                        }
                        programList.program.Add(program);
                    }
                    if (programList != null)
                    {
                        programSchedul.Add(programList);
                    }

                    schedulDay = new SchedulDay();
                    schedulDay.day = DateTime.ParseExact(item.date, "yyyyMMdd", System.Globalization.DateTimeFormatInfo.InvariantInfo, System.Globalization.DateTimeStyles.None);
                    schedulDay.daytext = schedulDay.day.ToString("MM/dd(ddd)");
                    schedulDay.selected = false;
                    schedulDays.Add(schedulDay);

                }


            }
            catch (Exception)
            {
                ErrorMessage.Show("番組表情報が取得できませんでした。\n当ソフトウェアがインターネット通信が可能な状態かご確認ください。");
            }

        }

        /// <summary>
        /// The result of the background call replaces the initial instance, so the caller can get
        /// null when no program is on air or the lookup failed.
        /// </summary>
        private async Task<RadioProgram> GetRadiruProgramInfosAsync()
        {
            RadioProgram program = new RadioProgram();

            await Task.Run(() => {
                program = GetRadiruProgramInfos();
            });


            return program;
        }
        /// <summary>
        /// Finds the program on station.Ch whose parsed start and end strictly contain now,
        /// converting it the same way as radiko items: HTML description, subtitle precedence and
        /// weekday prefix. The first match is returned.
        /// </summary>
        private RadioProgram GetRadiruProgramInfos()
        {
            RadioProgram program = new RadioProgram();
            try
            {
                RadiruInfo radiru = new RadiruInfo();
                radiru.getProgramInfo();

                DateTime now = System.DateTime.Now;
                foreach (ProgramInfoItem item in radiru.getProgramInfo().ProgramInfos)
                {
                    // DateTime.Parse uses the current culture to read the start and end strings.
                    DateTime starttime = DateTime.Parse(item.starttime);
                    DateTime endtime = DateTime.Parse(item.endtime);
                    if (item.ch == station.Ch && starttime < now && now < endtime)
                    {
                        string desc = "";
                        if (!string.IsNullOrEmpty(item.content))
                        {
                            desc += item.content;
                        }
                        if (!string.IsNullOrEmpty(item.act))
                        {
                            if (!string.IsNullOrEmpty(item.content))
                            {
                                desc += "<br><br>";
                            }
                            desc += item.act;
                        }
                        if (!string.IsNullOrEmpty(item.free))
                        {
                            if (!string.IsNullOrEmpty(item.content) || !string.IsNullOrEmpty(item.act))
                            {
                                desc += "<br><br>";
                            }
                            desc += item.free;
                        }

                        if (!string.IsNullOrEmpty(item.subtitle))
                        {
                            program.Subtitle = item.subtitle;
                        }
                        else if (!string.IsNullOrEmpty(item.content))
                        {
                            program.Subtitle = StripHTML.FromString(item.content);
                        }
                        else if (!string.IsNullOrEmpty(item.act))
                        {
                            program.Subtitle = StripHTML.FromString(item.act);
                        }
                        else if (!string.IsNullOrEmpty(item.free))
                        {
                            string subTitle = StripHTML.FromString(item.free).Replace("\r", "").Replace("\n", "");
                            if (subTitle.Length >= 150)
                            {
                                program.Subtitle = subTitle.Substring(0, 150) + " ...";
                            }
                        }

                        program.Title = item.title;
                        program.Description = desc;
                        program.Starttime = starttime;
                        program.Endtime = endtime;
                        program.OnAirTime = starttime.ToString("HH:mm") + "～" + endtime.ToString("HH:mm");
                        program.Pfm = item.act;
                        program.Url = item.link.Trim();

                        if (now.ToString("yyyyMMdd") != program.Starttime.ToString("yyyyMMdd"))
                        {
                            program.OnAirTime = "(" + program.Starttime.ToString("ddd") + ") " + program.OnAirTime;
                        }

                        return program;
                    }
                }
                return null;


            }
            catch (Exception)
            {
                noProgramInfo();
                ErrorMessage.Show("番組表情報が取得できませんでした。\n当ソフトウェアがインターネット通信が可能な状態かご確認ください。");
            }
            return null;

        }

        private async Task GetRadiruProgramScheduleAsync(DateTime dt)
        {
            await Task.Run(() => {
                GetRadiruProgramSchedule(dt);
            });
        }
        /// <summary>
        /// Fetches one radiru day for the station's area and channel, requested as "yyyy-MM-dd",
        /// and appends it as a single list; a day already cached by yyyyMMdd returns at once.
        /// </summary>
        private void GetRadiruProgramSchedule(DateTime dt)
        {
            if (programSchedul != null)
            {
                foreach (var item in programSchedul)
                {
                    if (item.datetime.ToString("yyyyMMdd") == dt.ToString("yyyyMMdd"))
                    {
                        return;
                    }
                }
            }
            try
            {
                RadioProgramList programList = new RadioProgramList();
                // The list is dated with dt itself, which may be midnight from SelectDay or carry
                // a time; later lookups compare only the date part.
                programList.datetime = dt;

                RadiruInfo radiru = new RadiruInfo();
                List<RadiruScheduleJson.Program> radiruPrograms = radiru.getScheduleDay(station.Area.Id, station.Ch, dt.ToString("yyyy-MM-dd"));

                foreach (var item in radiruPrograms)
                {
                    RadioProgram program = new RadioProgram();
                    DateTime starttime = DateTime.Parse(item.start_time);
                    DateTime endtime = DateTime.Parse(item.end_time);

                    program.Title = item.title;
                    program.Starttime = starttime;
                    program.Endtime = endtime;
                    program.OnAirTime = starttime.ToString("HH:mm") + "～" + endtime.ToString("HH:mm");
                    // Optional fields are copied only when present; the medium thumbnail becomes
                    // the program image.
                    if (item.url != null)
                    {
                        program.Url = item.url.pc;
                    }
                    if (item.subtitle != null)
                    {
                        program.Subtitle = item.subtitle;
                    }
                    if (item.content != null)
                    {
                        program.Description = item.content;
                    }
                    if (item.act != null)
                    {
                        program.Pfm = item.act;
                    }
                    if (item.images != null && item.images.thumbnail_m != null)
                    {
                        program.Image = item.images.thumbnail_m.url;
                    }

                    if (dt.ToString("yyyyMMdd") != program.Starttime.ToString("yyyyMMdd"))
                    {
                        program.OnAirTime = "(" + program.Starttime.ToString("ddd") + ") " + program.OnAirTime;
                    }

                    programList.program.Add(program);

                }
                if (programList != null)
                {
                    programSchedul.Add(programList);
                }
            }
            catch (Exception)
            {
                ErrorMessage.Show("番組表情報が取得できませんでした。\n当ソフトウェアがインターネット通信が可能な状態かご確認ください。");
            }
        }
        /// <summary>
        /// Thread-pool wrapper for the seven-day radiru fetch below.
        /// </summary>
        private async Task GetRadiruProgramScheduleAsyncAll()
        {
            await Task.Run(() => {
                GetRadiruProgramScheduleAll();
            });
        }
        /// <summary>
        /// Fetches seven radiru days starting at today's midnight, one request per day, replacing
        /// programSchedul and schedulDays with the new lists and buttons.
        /// </summary>
        private void GetRadiruProgramScheduleAll()
        {
            try
            {
                programSchedul = new List<RadioProgramList>();
                DateTime dtBegin = DateTime.Today;
                this.schedulDays = new List<SchedulDay>();
                for (int i = 0; i < 7; i++)
                {
                    DateTime dt = dtBegin.AddDays(i);
                    SchedulDay schedulDay = new SchedulDay();
                    schedulDay = new SchedulDay();
                    schedulDay.day = dt;
                    schedulDay.daytext = schedulDay.day.ToString("MM/dd(ddd)");
                    schedulDay.selected = false;
                    schedulDays.Add(schedulDay);

                    RadioProgramList programList = new RadioProgramList();
                    programList.datetime = dt;

                    RadiruInfo radiru = new RadiruInfo();
                    List<RadiruScheduleJson.Program> radiruPrograms = radiru.getScheduleDay(station.Area.Id, station.Ch, dt.ToString("yyyy-MM-dd"));
                    foreach (var item in radiruPrograms)
                    {
                        RadioProgram program = new RadioProgram();
                        DateTime starttime = DateTime.Parse(item.start_time);
                        DateTime endtime = DateTime.Parse(item.end_time);

                        program.Title = item.title;
                        program.Starttime = starttime;
                        program.Endtime = endtime;
                        program.OnAirTime = starttime.ToString("HH:mm") + "～" + endtime.ToString("HH:mm");
                        if (item.url != null)
                        {
                            program.Url = item.url.pc;
                        }
                        if (item.subtitle != null)
                        {
                            program.Subtitle = item.subtitle;
                        }
                        if (item.images != null && item.images.thumbnail_m != null)
                        {
                            program.Image = item.images.thumbnail_m.url;
                        }
                        if (dt.ToString("yyyyMMdd") != program.Starttime.ToString("yyyyMMdd"))
                        {
                            program.OnAirTime = "(" + program.Starttime.ToString("ddd") + ") " + program.OnAirTime;
                        }


                        programList.program.Add(program);

                    }
                    if (programList != null)
                    {
                        programSchedul.Add(programList);
                    }
                }


            }
            catch (Exception)
            {
                ErrorMessage.Show("番組表情報が取得できませんでした。\n当ソフトウェアがインターネット通信が可能な状態かご確認ください。");
            }
        }

        /// <summary>
        /// Thread-pool wrapper so the listenradio request and parsing do not block the UI.
        /// </summary>
        private async Task GetListenRadioProgramScheduleAsync(DateTime dt)
        {
            await Task.Run(() =>
            {
                GetListenRadioProgramSchedul(dt);
            });
        }
        /// <summary>
        /// listenradio returns the station's whole schedule in one request, so dt is only used for
        /// the cache check. The items are split into day lists wherever the calendar date of the
        /// start time changes.
        /// </summary>
        private void GetListenRadioProgramSchedul(DateTime dt)
        {
            if (programSchedul != null)
            {
                foreach (var item in programSchedul)
                {
                    if (item.datetime.ToString("yyyyMMdd") == dt.ToString("yyyyMMdd"))
                    {
                        return;
                    }
                }
            }
            try
            {
                ListenRadio listenRadio = new ListenRadio();
                List<ListenRadioProgramSchedule> programSchedules = listenRadio.getScheduleDay(station.Id);
                if (programSchedules.Count > 0)
                {
                    RadioProgramList programList = new RadioProgramList();
                    DateTime preDate = DateTime.MinValue;

                    for (int i = 0; i < programSchedules.Count; i++)
                    {
                        RadioProgram program = new RadioProgram();

                        // Start and end strings are parsed strictly as "yyyyMMddHHmm"; any other
                        // shape throws and ends in the error message.
                        DateTime starttime = DateTime.ParseExact(programSchedules[i].StartDate, "yyyyMMddHHmm", System.Globalization.DateTimeFormatInfo.InvariantInfo, System.Globalization.DateTimeStyles.None);
                        DateTime endtime = DateTime.ParseExact(programSchedules[i].EndDate, "yyyyMMddHHmm", System.Globalization.DateTimeFormatInfo.InvariantInfo, System.Globalization.DateTimeStyles.None);

                        // 初回は初期化
                        if (preDate == DateTime.MinValue)
                        {
                            preDate = starttime;
                        }

                        program.Title = programSchedules[i].ProgramName;
                        program.Starttime = starttime;
                        program.Endtime = endtime;
                        program.OnAirTime = starttime.ToString("HH:mm") + "～" + endtime.ToString("HH:mm");

                        // The summary serves as both subtitle and description, and the station
                        // image stands in for a program image.
                        if (programSchedules[i].ProgramSummary != null)
                        {
                            program.Subtitle = programSchedules[i].ProgramSummary;
                        }
                        if (programSchedules[i].ProgramSummary != null)
                        {
                            program.Description = programSchedules[i].ProgramSummary;
                        }
                        if (!string.IsNullOrEmpty(station.Image))
                        {
                            program.Image = station.Image;
                        }

                        // Date change closes the running list, dated with its first program's
                        // start time. Example: starts 10th 23:00, 11th 00:30, 11th 02:00 give one
                        // list for the 10th with one program and one for the 11th with two.
                        if (preDate.Date != starttime.Date)
                        {
                            programList.datetime = preDate;
                            programSchedul.Add(programList);
                            programList = new RadioProgramList();
                            preDate = starttime;
                        }

                        programList.program.Add(program);

                        // The last item closes the final list, since no later date change would
                        // add it.
                        if (programSchedules.Count == (i + 1))
                        {
                            if (programList != null)
                            {
                                programList.datetime = preDate;
                                programSchedul.Add(programList);
                                programList = new RadioProgramList();
                                preDate = starttime;
                            }
                        }

                    }
                }

            }
            catch (Exception)
            {
                ErrorMessage.Show("番組表情報が取得できませんでした。\n当ソフトウェアがインターネット通信が可能な状態かご確認ください。");
            }
        }

        /// <summary>
        /// Thread-pool wrapper for the ag schedule fetch.
        /// </summary>
        private async Task GetAgProgramScheduleAsync(DateTime dt)
        {
            await Task.Run(() => {
                GetAgProgramSchedul(dt);
            });
        }
        /// <summary>
        /// Fetches the ag schedule for dt and appends it as one list dated with the first item's
        /// start date; a day already cached by yyyyMMdd returns at once.
        /// </summary>
        private void GetAgProgramSchedul(DateTime dt)
        {
            if (programSchedul != null)
            {
                foreach (var item in programSchedul)
                {
                    if (item.datetime.ToString("yyyyMMdd") == dt.ToString("yyyyMMdd"))
                    {
                        return;
                    }
                }
            }
            try
            {
                Ag ag = new Ag();
                List<AgProgramInfo> agProgramInfos = ag.GetSchedul(dt);
                if (agProgramInfos.Count > 0)
                {
                    RadioProgramList programList = new RadioProgramList();
                    programList.datetime = agProgramInfos[0].startDateTime.Date;

                    foreach (var item in agProgramInfos)
                    {
                        // Items without an end time are skipped, since they cannot form a time
                        // slot.
                        if (item.endDateTime != DateTime.MinValue)
                        {
                            RadioProgram program = new RadioProgram();

                            program.Title = item.title;
                            program.Starttime = item.startDateTime;
                            program.Endtime = item.endDateTime;
                            program.OnAirTime = item.startDateTime.ToString("HH:mm") + "～" + item.endDateTime.ToString("HH:mm");
                            program.Pfm = item.personality;
                            program.Description = item.description;
                            program.Image = Ag.agImageUrl;
                            program.Url = Ag.agHomeUrl;

                            // Subtitle is the personality, two newlines, then the description;
                            // either part may be missing.
                            string preDesc = "";

                            if (!string.IsNullOrEmpty(item.personality))
                            {
                                preDesc = item.personality + Environment.NewLine + Environment.NewLine;
                            }

                            if (!string.IsNullOrEmpty(item.description))
                            {
                                preDesc += item.description;
                            }

                            program.Subtitle = preDesc;
                            programList.program.Add(program);
                            // Weekday prefix for programs starting after the list's date; it is
                            // set after the add, which still works because the list holds the same
                            // object.
                            if (programList.datetime.ToString("yyyyMMdd") != program.Starttime.ToString("yyyyMMdd"))
                            {
                                program.OnAirTime = "(" + program.Starttime.ToString("ddd") + ") " + program.OnAirTime;
                            }
                        }
                    }
                    if (programList != null)
                    {
                        programSchedul.Add(programList);
                    }
                }

            }
            catch (Exception)
            {
                ErrorMessage.Show("番組表情報が取得できませんでした。\n当ソフトウェアがインターネット通信が可能な状態かご確認ください。");
            }
        }

        /// <summary>
        /// Wraps an HTML fragment in a full document with UTF-8 meta tags and a style block that
        /// removes image borders, hides body overflow and sets grey, slightly smaller text.
        /// </summary>
        private string MakeDescription(string desc)
        {
            string retDesc = "";
            retDesc += "<html>";
            retDesc += "<head>";
            retDesc += "<meta charset='UTF -8'>";
            retDesc += "<meta http-equiv='Content-Type' content='text/html;charset=UTF-8'>";
            retDesc += "<style>";
            retDesc += "img { border:0;}";
            retDesc += "body {overflow:hidden;}";
            retDesc += "</style>";
            retDesc += "</head>";
            retDesc += "<body style='margin:0;padding:0;color:#666666;font-size:0.9em;'>";
            retDesc += desc;
            retDesc += "</body>";
            retDesc += "</html>";
            return retDesc;
        }

        /// <summary>
        /// The station counts as playing when the player is playing, in radio mode, not playing an
        /// M3U8 file, and its servicestation key equals ours; time-free playback through PlayM3U8
        /// therefore never counts as live play.
        /// </summary>
        private bool IsPlaying(string servicestation)
        {
            bool retIsPlaying = false;

            if (mainWindow.LinePlayer.isPlaying)
            {
                if (mainWindow.LinePlayer.isRadio)
                {
                    if (!mainWindow.LinePlayer.isM3U8)
                    {
                        if (mainWindow.LinePlayer.servicestation == servicestation)
                        {
                            retIsPlaying = true;
                        }
                    }
                }
            }

            return retIsPlaying;
        }

        /// <summary>
        /// Stops whatever plays, then marks the player as playing radio for this station before the
        /// stream is resolved, so the next SwitchPlayButton tick already shows stop. Any exception
        /// is swallowed.
        /// </summary>
        private void ResetPlayerRadioInfos()
        {
            try
            {
                mainWindow.LinePlayer.Stop();
                mainWindow.LinePlayer.isPlaying = true;
                mainWindow.LinePlayer.isRadio = true;
                mainWindow.LinePlayer.servicestation = station.Service + "." + station.Id;
                mainWindow.LinePlayer.Visibility = System.Windows.Visibility.Visible;
                // The player caption is the station name and the current program title on two
                // lines.
                mainWindow.LinePlayer.setVideoControl("RADIO", station.Name + Environment.NewLine + programNow.Title, "");
                mainWindow.LinePlayer.SwitchPlayButton(true);
            }
            catch
            {
            }

        }
        /// <summary>
        /// Flips the buttons, primes the player and dispatches on Service. Several play methods are
        /// async void, so they return at their first await and report their own errors; this catch
        /// sees only synchronous failures.
        /// </summary>
        public void PlayRadio()
        {
            try
            {
                if (!string.IsNullOrEmpty(station.Service))
                {
                    PlayRadioButton.Visibility= System.Windows.Visibility.Hidden;
                    StopRadioButton.Visibility = System.Windows.Visibility.Visible;

                    ResetPlayerRadioInfos();

                    switch (station.Service)
                    {
                        case "radiko":
                            PlayRadiko();
                            break;
                        case "radiru":
                            PlayRadiru();
                            break;
                        case "listenradio":
                            PlayListenRadioAsync();
                            break;
                        case "ag":
                            PlayAg();
                            break;
                        case "jcba":
                            PlayJcba();
                            break;
                        case "communityfm":
                            PlayCommunityFM();
                            break;
                        case "ottava":
                            PlayOttava();
                            break;
                        case "backstageCafe":
                            PlayBackstageCafe();
                            break;
                        case "FmSetagaya":
                            PlayFmSetagaya();
                            break;
                        case "WREP":
                            PlayWrep();
                            break;
                        case "ShibuyaCrossFM":
                            PlayShibuyaCrossFM();
                            break;
                        case "AmebaRadio":
                            PlayAbemaRadio();
                            break;
                        case "nonstopcasiopea":
                            PlayNonstopCasiopea();
                            break;
                        case "suono":
                            PlaySuono();
                            break;

                    }
                }
            }
            catch (Exception)
            {
                ErrorMessage.Show("ラジオ配信データが取得できませんでした。\n時間外の可能性や当ソフトウェアがインターネット通信が可能な状態かご確認ください。");
            }

        }

        /// <summary>
        /// Requests the station's stream entries and uses the first one with areafree "0". Its URL
        /// is played with extra header options carrying the area id and the entry's token, in the
        /// form " -headers \"Name: value\"".
        /// </summary>
        private async void PlayRadiko()
        {
            RadikoInfo radiko = new RadikoInfo();
            try
            {
                List<Dictionary<string, string>> dictionaryList = await radiko.getHlsUrlTaskAsync(station.Id);
                string playListUrl = "";
                string linkValidationOption = "";
                foreach (Dictionary<string, string> infos in dictionaryList)
                {
                    if (infos["areafree"] == "0")
                    {
                        // エリア内
                        playListUrl = infos["url"];
                        ListAreaInfo areaInfo = await radiko.getRadikoAriaInfo();

                        linkValidationOption = " -headers \"X-Radiko-AreaId: " + areaInfo.Id + "\"";
                        linkValidationOption += " -headers \"X-Radiko-AuthToken: " + infos["token"] + "\"";
                        break;
                    }
                }

                // With no in-area entry, playListUrl is still empty when it is passed here.
                mainWindow.LinePlayer.PlayRadioWithSchedule(playListUrl, programNow.Title, station, programSchedul, false, true, "", linkValidationOption, true);
            }
            catch (Exception)
            {
                this.mainWindow.LinePlayer.Stop();
                ErrorMessage.Show("ラジオ配信データが取得できませんでした。\n時間外の可能性や当ソフトウェアがインターネット通信が可能な状態かご確認ください。");

            }
        }

        /// <summary>
        /// Plays a past radiko program through LinePlayer.PlayTimeFree: the playlist URL comes from
        /// the recorder's format with station id and start/end as yyyyMMddHHmmss. A token is
        /// fetched, and a premium login is attempted when credentials are stored.
        /// </summary>
        private async void PlayRadikoTimeFree2(RadioProgram program)
        {
            try
            {
                ResetPlayerRadioInfos();
                mainWindow.LinePlayer.setVideoControl("RADIO", station.Name + Environment.NewLine + program.Title, "");

                RadioRecorder radioRecorder = new RadioRecorder();
                string url = String.Format(radioRecorder.playlistApiUrl, station.Id, program.Starttime.ToString("yyyyMMddHHmmss"), program.Endtime.ToString("yyyyMMddHHmmss"));

                // The auth request is given a file path under the temp folder's CyviMex directory.
                string authkeyFile = System.IO.Path.GetTempPath() + "CyviMex" + "\\" + "authkey.jpg";
                string currentAuthToken = await radiko.getAuthTaskAsync(authkeyFile);
                if (!String.IsNullOrEmpty(currentAuthToken))
                {
                    if (!String.IsNullOrEmpty(Properties.Settings.Default.radikoEmail) && !String.IsNullOrEmpty(EncryptDecryptString.DecryptString(Properties.Settings.Default.radikoPass, "CyviMex.radikopass")))
                    {
                        // A failed login shows a message, but cookies are still requested and
                        // playback goes ahead.
                        if (!radiko.Login(Properties.Settings.Default.radikoEmail, EncryptDecryptString.DecryptString(Properties.Settings.Default.radikoPass, "CyviMex.radikopass")))
                        {
                            ErrorMessage.Show("radiko.jpプレミアムアカウントのログインに失敗しました。" + "\n" + "ラジオ設定にてプレミアムアカウント情報の入力内容に誤りがないかご確認ください。");
                        }
                        radiko.getCookies();
                    }

                    mainWindow.LinePlayer.PlayTimeFree(url, currentAuthToken, station.Name + Environment.NewLine + program.Title, station, program.Starttime);


                }

            }
            catch (Exception)
            {
                this.mainWindow.LinePlayer.Stop();
                ErrorMessage.Show("ラジオ配信データが取得できませんでした。\n時間外の可能性や当ソフトウェアがインターネット通信が可能な状態かご確認ください。");
            }
        }
        /// <summary>
        /// Plays a past radiko program by downloading its M3U8 playlist into the client's temp
        /// folder and handing the local file to LinePlayer.PlayM3U8. Times go into the URL as
        /// yyyyMMddHHmmss, e.g. a 13:00–15:00 program ends in 130000 and 150000.
        /// </summary>
        private async void PlayRadikoTimeFree(RadioProgram program)
        {
            try
            {
                ResetPlayerRadioInfos();
                mainWindow.LinePlayer.setVideoControl("RADIO", station.Name + Environment.NewLine + program.Title, "");

                radiko = new RadikoInfo();

                RadioRecorder radioRecorder = new RadioRecorder();
                string url = String.Format(radioRecorder.playlistApiUrl, station.Id, program.Starttime.ToString("yyyyMMddHHmmss"), program.Endtime.ToString("yyyyMMddHHmmss"));

                // The stored password is decrypted before the request; when the answer has no
                // "playlistUrl" key nothing is played and no message appears.
                Dictionary<string, string> timefreePlaylist = await radiko.getTimefreePlaylistTaskAsync(url, Properties.Settings.Default.radikoEmail, EncryptDecryptString.DecryptString(Properties.Settings.Default.radikoPass, "CyviMex.radikopass"));
                if (timefreePlaylist.ContainsKey("playlistUrl"))
                {
                    string playlistUrl = timefreePlaylist["playlistUrl"];
                    // The local file is named after the last segment of the playlist URL, so a
                    // later program with the same segment overwrites it.
                    string fileName = System.IO.Path.GetFileName(playlistUrl);
                    string filename = radiko.tempFolder + "\\" + fileName;
                    WebClient myWebClient = new WebClient();
                    await myWebClient.DownloadFileTaskAsync(playlistUrl, filename);

                    if (System.IO.File.Exists(filename))
                    {
                        mainWindow.LinePlayer.PlayM3U8(filename, station.Name + Environment.NewLine + program.Title, station, program.Starttime, false);
                    }
                    else
                    {
                        ErrorMessage.Show("ラジオ配信データが取得できませんでした。\n時間外の可能性や当ソフトウェアがインターネット通信が可能な状態かご確認ください。");
                    }
                }

            }
            catch (Exception)
            {
                this.mainWindow.LinePlayer.Stop();
                ErrorMessage.Show("ラジオ配信データが取得できませんでした。\n時間外の可能性や当ソフトウェアがインターネット通信が可能な状態かご確認ください。");
            }
        }

        /// <summary>
        /// Gets the HLS address for the station id; the Uri round trip rejects malformed addresses
        /// before playback, and AbsoluteUri passes the normalized form.
        /// </summary>
        private async void PlayRadiru()
        {
            try
            {
                RadiruInfo radiru = new RadiruInfo();
                Uri url = new Uri(await radiru.PlayHls(station.Id));

                mainWindow.LinePlayer.PlayRadioWithSchedule(url.AbsoluteUri, programNow.Title, station, programSchedul, false, true, "", "", true);
            }
            catch (Exception)
            {
                this.mainWindow.LinePlayer.Stop();
                ErrorMessage.Show("ラジオ配信データが取得できませんでした。\n時間外の可能性や当ソフトウェアがインターネット通信が可能な状態かご確認ください。");
            }
        }

        /// <summary>
        /// Resolves the listenradio HLS address asynchronously; an empty answer shows a message
        /// instead of playing.
        /// </summary>
        private async void PlayListenRadioAsync()
        {
            try
            {
                ListenRadio listenRadio = new ListenRadio();
                string streamUrl = await listenRadio.getHlsUrlsyncTask(station.Id);

                if (!string.IsNullOrEmpty(streamUrl))
                {
                    mainWindow.LinePlayer.PlayRadioWithSchedule(streamUrl, programNow.Title, station, programSchedul);
                }
                else
                {
                    ErrorMessage.Show("ラジオ配信データのアドレスが取得できませんでした。");
                }

            }
            catch (Exception)
            {
                this.mainWindow.LinePlayer.Stop();
                ErrorMessage.Show("ラジオ配信データが取得できませんでした。\n時間外の可能性や当ソフトウェアがインターネット通信が可能な状態かご確認ください。");
            }
        }

        /// <summary>
        /// Passes an empty URL and title, so playback rests on the station and schedule arguments
        /// handed to the player.
        /// </summary>
        private void PlayJcba()
        {
            try
            {
                mainWindow.LinePlayer.PlayRadioWithSchedule("", "", station, programSchedul, false, true);
            }
            catch (Exception)
            {
                this.mainWindow.LinePlayer.Stop();
                ErrorMessage.Show("ラジオ配信データが取得できませんでした。\n時間外の可能性や当ソフトウェアがインターネット通信が可能な状態かご確認ください。");
            }
        }
        /// <summary>
        /// Plays the StreamUrl stored by SetStationInfos; ids containing "JCB" take the first
        /// branch and start nothing here.
        /// </summary>
        private void PlayCommunityFM()
        {
            try
            {
                if (station.Id.Contains("JCB"))
                {
                    Jcba jcba = new Jcba();
                }
                else
                {
                    string streamUrl = station.StreamUrl;

                    // mms->mmshに置換
                    if (streamUrl.Contains("mms://"))
                    {
                        streamUrl = streamUrl.Replace("mms://", "mmsh://");
                    }

                    if (!string.IsNullOrEmpty(streamUrl))
                    {
                        mainWindow.LinePlayer.PlayRadioWithSchedule(streamUrl, "", station, programSchedul, false, true);
                    }
                    else
                    {
                        ErrorMessage.Show("ラジオ配信データのアドレスが取得できませんでした。");
                    }

                }
            }
            catch (Exception)
            {
                this.mainWindow.LinePlayer.Stop();
                ErrorMessage.Show("ラジオ配信データが取得できませんでした。\n時間外の可能性や当ソフトウェアがインターネット通信が可能な状態かご確認ください。");
            }
        }

        /// <summary>
        /// The ag stream address comes from a synchronous call on the UI thread; an empty address
        /// shows a message.
        /// </summary>
        private void PlayAg()
        {
            try
            {
                Ag ag = new Ag();
                string streamUrl = ag.GetStreamUrl();
                if (!string.IsNullOrEmpty(streamUrl))
                {
                    mainWindow.LinePlayer.PlayRadioWithSchedule(streamUrl, programNow.Title, station, programSchedul);
                }
                else
                {
                    ErrorMessage.Show("ラジオ配信データのアドレスが取得できませんでした。");
                }
            }
            catch (Exception)
            {
                this.mainWindow.LinePlayer.Stop();
                ErrorMessage.Show("ラジオ配信データが取得できませんでした。\n時間外の可能性や当ソフトウェアがインターネット通信が可能な状態かご確認ください。");
            }
        }

        /// <summary>
        /// Fixed-stream pattern shared by the following services: get the service's stream URL,
        /// play it with an empty title and the cached schedule, or show a message when empty.
        /// </summary>
        private void PlayOttava()
        {
            try
            {
                Ottava ottava = new Ottava();
                string streamUrl = ottava.GetStreamUrl();
                if (!string.IsNullOrEmpty(streamUrl))
                {
                    mainWindow.LinePlayer.PlayRadioWithSchedule(streamUrl, "", station, programSchedul);
                }
                else
                {
                    ErrorMessage.Show("ラジオ配信データのアドレスが取得できませんでした。");
                }
            }
            catch (Exception)
            {
                this.mainWindow.LinePlayer.Stop();
                ErrorMessage.Show("ラジオ配信データが取得できませんでした。\n時間外の可能性や当ソフトウェアがインターネット通信が可能な状態かご確認ください。");
            }
        }

        private void PlayBackstageCafe()
        {
            try
            {
                BackstageCafe backstageCafe = new BackstageCafe();
                string streamUrl = backstageCafe.GetStreamUrl();
                if (!string.IsNullOrEmpty(streamUrl))
                {
                    mainWindow.LinePlayer.PlayRadioWithSchedule(streamUrl, "", station, programSchedul);
                }
                else
                {
                    ErrorMessage.Show("ラジオ配信データのアドレスが取得できませんでした。");
                }
            }
            catch (Exception)
            {
                this.mainWindow.LinePlayer.Stop();
                ErrorMessage.Show("ラジオ配信データが取得できませんでした。\n時間外の可能性や当ソフトウェアがインターネット通信が可能な状態かご確認ください。");
            }

        }
        private void PlayFmSetagaya()
        {
            try
            {
                FmSetagaya fmsetagaya = new FmSetagaya();
                string streamUrl = fmsetagaya.GetStreamUrl();
                if (!string.IsNullOrEmpty(streamUrl))
                {
                    mainWindow.LinePlayer.PlayRadioWithSchedule(streamUrl, "", station, programSchedul);
                }
                else
                {
                    ErrorMessage.Show("ラジオ配信データのアドレスが取得できませんでした。");
                }
            }
            catch (Exception)
            {
                this.mainWindow.LinePlayer.Stop();
                ErrorMessage.Show("ラジオ配信データが取得できませんでした。\n時間外の可能性や当ソフトウェアがインターネット通信が可能な状態かご確認ください。");
            }
        }

        private void PlayWrep()
        {
            try
            {
                Wrep wrep = new Wrep();
                string streamUrl = wrep.GetStreamUrl();
                if (!string.IsNullOrEmpty(streamUrl))
                {
                    mainWindow.LinePlayer.PlayRadioWithSchedule(streamUrl, "", station, programSchedul);
                }
                else
                {
                    ErrorMessage.Show("ラジオ配信データのアドレスが取得できませんでした。");
                }
            }
            catch (Exception)
            {
                this.mainWindow.LinePlayer.Stop();
                ErrorMessage.Show("ラジオ配信データが取得できませんでした。\n時間外の可能性や当ソフトウェアがインターネット通信が可能な状態かご確認ください。");
            }
        }

        /// <summary>
        /// Before playing, isURLExist checks that the stream answers; a failed check stops the
        /// player and reports a likely off-air time.
        /// </summary>
        private void PlayShibuyaCrossFM()
        {
            try
            {
                ShibuyaCrossFM shibuyaCrossFM = new ShibuyaCrossFM();
                string streamUrl = shibuyaCrossFM.GetStreamUrl();
                if (!string.IsNullOrEmpty(streamUrl))
                {
                    if (Common.Common.isURLExist(streamUrl))
                    {
                        mainWindow.LinePlayer.PlayRadioWithSchedule(streamUrl, "", station, programSchedul);
                    }
                    else
                    {
                        this.mainWindow.LinePlayer.Stop();
                        ErrorMessage.Show("ラジオ放送を再生出来ませんでした。\n放送時間外の可能性がありますのでご確認ください。");
                    }
                }
                else
                {
                    ErrorMessage.Show("ラジオ配信データのアドレスが取得できませんでした。");
                }
            }
            catch (Exception)
            {
                this.mainWindow.LinePlayer.Stop();
                ErrorMessage.Show("ラジオ配信データが取得できませんでした。\n時間外の可能性や当ソフトウェアがインターネット通信が可能な状態かご確認ください。");
            }
        }
        /// <summary>
        /// Plays inside the embedded browser instead of the player: the player bar is hidden and
        /// the page navigates to the service's play URL; StopRadioButton_Click navigates back to
        /// the home URL.
        /// </summary>
        private void PlayAbemaRadio()
        {
            try
            {
                mainWindow.LinePlayer.Visibility = Visibility.Hidden;
                this.removeSiteWebBrowser();
                this.setSiteWebBrowser(Abema.playUrlRadio);
            }
            catch (Exception)
            {
                mainWindow.LinePlayer.Stop();
                ErrorMessage.Show("ラジオ配信データが取得できませんでした。\n時間外の可能性や当ソフトウェアがインターネット通信が可能な状態かご確認ください。");
            }
        }

        /// <summary>
        /// Same reachability check as ShibuyaCrossFM before handing the stream to the player.
        /// </summary>
        private void PlayNonstopCasiopea()
        {
            try
            {
                NonstopCasiopea nonstopCasiopea = new NonstopCasiopea();
                string streamUrl = nonstopCasiopea.GetStreamUrl();
                if (!string.IsNullOrEmpty(streamUrl))
                {
                    if (Common.Common.isURLExist(streamUrl))
                    {
                        mainWindow.LinePlayer.PlayRadioWithSchedule(streamUrl, "", station, programSchedul);
                    }
                    else
                    {
                        this.mainWindow.LinePlayer.Stop();
                        ErrorMessage.Show("ラジオ放送を再生出来ませんでした。\n放送時間外の可能性がありますのでご確認ください。");
                    }
                }
                else
                {
                    ErrorMessage.Show("ラジオ配信データのアドレスが取得できませんでした。");
                }
            }
            catch (Exception)
            {
                this.mainWindow.LinePlayer.Stop();
                ErrorMessage.Show("ラジオ配信データが取得できませんでした。\n時間外の可能性や当ソフトウェアがインターネット通信が可能な状態かご確認ください。");
            }
        }

        /// <summary>
        /// Uses the plain PlayRadio call with the station name as title and no schedule;
        /// SetStationInfos hides the play button for this service.
        /// </summary>
        private void PlaySuono()
        {
            try
            {
                Suono suono = new Suono();
                string streamUrl = suono.GetStreamUrl();
                if (!string.IsNullOrEmpty(streamUrl))
                {
                    mainWindow.LinePlayer.PlayRadio(streamUrl, station.Name, station);
                }
                else
                {
                    ErrorMessage.Show("ラジオ配信データのアドレスが取得できませんでした。");
                }
            }
            catch (Exception)
            {
                this.mainWindow.LinePlayer.Stop();
                ErrorMessage.Show("ラジオ配信データが取得できませんでした。\n時間外の可能性や当ソフトウェアがインターネット通信が可能な状態かご確認ください。");
            }
        }

        /// <summary>
        /// Favourite shows the theme colour with white text and "★ マイラジオ済"; otherwise a white
        /// button with theme-coloured text and "★ マイラジオ登録".
        /// </summary>
        private void FavRadioStationColor()
        {
            if (isFavRadioStation)
            {
                FavRadioStationButton.Background = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(CyviMex.Properties.Settings.Default.ThemeBackgroundColorRadio));
                FavRadioStationTextBlock.Foreground = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.Colors.White);
                FavRadioStationTextBlock.Text = "★ マイラジオ済";
            }
            else
            {
                FavRadioStationButton.Background = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#FFFFFF"));
                FavRadioStationTextBlock.Foreground = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(CyviMex.Properties.Settings.Default.ThemeBackgroundColorRadio));
                FavRadioStationTextBlock.Text = "★ マイラジオ登録";
            }

        }

        /// <summary>
        /// Registers a time-triggered recording task through the recording page. isTimeFree marks a
        /// time-free reservation, and copy-after-record, copy directory and copy format come from
        /// the user settings at the time of the call.
        /// </summary>
        private void AddReseveTask(RadioProgram program, bool isTimeFree = false)
        {
            // タスク登録
            try
            {
                RadioRecordingInfo radioRecordingInfo = new RadioRecordingInfo();
                radioRecordingInfo.station = station;
                radioRecordingInfo.station.isTimeFree = isTimeFree;
                radioRecordingInfo.program = program;
                radioRecordingInfo.triggerType = Microsoft.Win32.TaskScheduler.TaskTriggerType.Time;
                radioRecordingInfo.doCopy = CyviMex.Properties.Settings.Default.doRadioCopyAfterRecord;
                radioRecordingInfo.copyPath = CyviMex.Properties.Settings.Default.RadioCopyDirectory;
                radioRecordingInfo.copyFormat = CyviMex.Properties.Settings.Default.RadioCopyFormat;
                this.mainWindow.RadioPage.RecordingPage.AddRecordTask(radioRecordingInfo);
            }
            catch (Exception e)
            {
                CyviMex.Common.ErrorLogs.Write(e, "Pages.Radio.Station.AddReseveTask");
            }

        }

        /// <summary>
        /// Keeps the two toggle buttons in step with the selected tab; an unknown tab name checks
        /// the schedule button. A missing selection throws, which the callers log.
        /// </summary>
        private void ResetToggleProgramInfoTabButton()
        {
            TabItem selectedTabItem = ProgramInfoTabControl.SelectedItem as System.Windows.Controls.TabItem;
            switch (selectedTabItem.Name)
            {
                case "ScheduleTab":
                    ScheduleTabButton.IsChecked = true;
                    ProgramDescriptionTabButton.IsChecked = false;
                    break;

                case "ProgramDescriptionTab":
                    ScheduleTabButton.IsChecked = false;
                    ProgramDescriptionTabButton.IsChecked = true;
                    break;

                default:
                    ScheduleTabButton.IsChecked = true;
                    ProgramDescriptionTabButton.IsChecked = false;
                    break;
            }
        }

        /// <summary>
        /// Shows or hides the six time-free icon legends, above and below the list, together.
        /// </summary>
        private void ChangeRadikoInfomationVisibility(bool visible)
        {
            if (visible)
            {
                IconExplain_Top_TimeFree.Visibility = System.Windows.Visibility.Visible;
                IconExplain_Top_TimeFreeReserve.Visibility = System.Windows.Visibility.Visible;
                IconExplain_Top_PlayTimeFree.Visibility = System.Windows.Visibility.Visible;
                IconExplain_Bottom_TimeFree.Visibility = System.Windows.Visibility.Visible;
                IconExplain_Bottom_TimeFreeReserve.Visibility = System.Windows.Visibility.Visible;
                IconExplain_Bottom_PlayTimeFree.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                IconExplain_Top_TimeFree.Visibility = System.Windows.Visibility.Hidden;
                IconExplain_Top_TimeFreeReserve.Visibility = System.Windows.Visibility.Hidden;
                IconExplain_Top_PlayTimeFree.Visibility = System.Windows.Visibility.Hidden;
                IconExplain_Bottom_TimeFree.Visibility = System.Windows.Visibility.Hidden;
                IconExplain_Bottom_TimeFreeReserve.Visibility = System.Windows.Visibility.Hidden;
                IconExplain_Bottom_PlayTimeFree.Visibility = System.Windows.Visibility.Hidden;
            }
        }
        /// <summary>
        /// Shows or hides the credit and HLS notice used for radiru stations.
        /// </summary>
        private void ChangeRadiruInfomationVisibility(bool visible)
        {

            if (visible)
            {
                CreditHNK.Visibility = System.Windows.Visibility.Visible;
                CautionHNKHls.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                CreditHNK.Visibility = System.Windows.Visibility.Hidden;
                CautionHNKHls.Visibility = System.Windows.Visibility.Hidden;
            }

        }
        /// <summary>
        /// Stops the program's task before deleting it. Any failure is swallowed, in which case the
        /// delete does not run.
        /// </summary>
        private void DeleteTask(RadioProgram program)
        {
            Common.TaskScheduler taskScheduler = new Common.TaskScheduler();
            RadioRecordingInfo radioRecordingInfo = new RadioRecordingInfo();
            radioRecordingInfo.station = station;
            radioRecordingInfo.program = program;
            try
            {
                string taskName = taskScheduler.MakeRadioRecorderTaskName(radioRecordingInfo);
                taskScheduler.GetTask(taskName, taskScheduler.radioRecorderFolder).Stop();
                taskScheduler.DeleteRadioRecorderTask(taskName);
            }
            catch (Exception)
            {

            }
        }
        /// <summary>
        /// Concatenates key, sid and ft into a fixed query string without escaping them.
        /// </summary>
        public string GetRadiTalkUrl(string key, string sid, string ft)
        {
            return "https://talk-service.example/redirecttopic.php?s=" + key + "&sid=" + sid + "&ft=" + ft;
        }

        #region ブラウザ系
        /// <summary>
        /// Updates the browser toolbar when a page starts loading: refresh on, back and forward
        /// from the history state, and an indeterminate progress bar until NavigationCompleted.
        /// </summary>
        private void WebView_Site_NavigationStarting(object sender, CoreWebView2NavigationStartingEventArgs e)
        {
            try
            {
                this.Dispatcher.Invoke(() =>
                {
                    this.RefreshButton.IsEnabled = true;
                    if (this.WebView_Site.CoreWebView2.CanGoBack)
                    {
                        this.BackButton.IsEnabled = true;
                    }
                    else
                    {
                        this.BackButton.IsEnabled = false;
                    }
                    if (this.WebView_Site.CoreWebView2.CanGoForward)
                    {
                        this.ForwardButton.IsEnabled = true;
                    }
                    else
                    {
                        this.ForwardButton.IsEnabled = false;
                    }
                    this.LoadingProgressBar.IsIndeterminate = true;
                });

            }
            catch (Exception ex)
            {
                ErrorLogs.Write(ex, "Radio.Station.WebBrowserLoadingStateChanged");
            }
        }

        /// <summary>
        /// Same button refresh as NavigationStarting, then stops the progress bar animation.
        /// </summary>
        private void WebView_Site_NavigationCompleted(object sender, CoreWebView2NavigationCompletedEventArgs e)
        {
            try
            {
                this.Dispatcher.Invoke(() =>
                {
                    this.RefreshButton.IsEnabled = true;
                    if (this.WebView_Site.CoreWebView2.CanGoBack)
                    {
                        this.BackButton.IsEnabled = true;
                    }
                    else
                    {
                        this.BackButton.IsEnabled = false;
                    }
                    if (this.WebView_Site.CoreWebView2.CanGoForward)
                    {
                        this.ForwardButton.IsEnabled = true;
                    }
                    else
                    {
                        this.ForwardButton.IsEnabled = false;
                    }
                    this.LoadingProgressBar.IsIndeterminate = false;
                });

            }
            catch (Exception ex)
            {
                ErrorLogs.Write(ex, "Radio.Station.WebBrowserLoadingStateChanged");
            }
        }
        #endregion

        #region イベント
        /// <summary>
        /// The first navigation after SetProgramInfos resets willNavigate is let through as the
        /// description load; each later one is cancelled. An http or https target is handed to the
        /// shell instead.
        /// </summary>
        private void programDescription_Navigating(object sender, System.Windows.Navigation.NavigatingCancelEventArgs e)
        {
            if (!willNavigate)
            {
                willNavigate = true;
                return;
            }

            // 要求をキャンセルし、新規にWebページを開くようにする
            e.Cancel = true;

            // 要求されたWebページへのURL
            if (IsWebUri(e.Uri))
            {
                var psInfo = new System.Diagnostics.ProcessStartInfo
                {
                    FileName = e.Uri.ToString()
                };
                if (!string.IsNullOrEmpty(e.Uri.ToString()))
                {
                    System.Diagnostics.Process.Start(psInfo);
                    return;
                }
            }
        }
        private void Dispatcher_ShutdownStarted(object sender, EventArgs e)
        {
        }

        private void programDescription_LoadCompleted(object sender, System.Windows.Navigation.NavigationEventArgs e)
        {
        }

        /// <summary>
        /// Opens the current program's URL in the default browser, accepting only absolute http or
        /// https addresses.
        /// </summary>
        private void OpneWebPageButton_Click(object sender, RoutedEventArgs e)
        {
            if (this.programNow != null)
            {
                if (!string.IsNullOrEmpty(this.programNow.Url))
                {
                    string url = this.programNow.Url.Trim();
                    try
                    {
                        Uri uri;
                        if (Uri.TryCreate(url, UriKind.Absolute, out uri) && IsWebUri(uri))
                        {
                            System.Diagnostics.Process.Start(url);
                        }
                    }
                    catch (Exception ex)
                    {
                        ErrorMessage.Show("ご利用のパソコンに設定されている標準Webブラウザでホームページを開くことが出来ませんでした。\n" + ex.Message);
                    }
                }
            }
        }
        /// <summary>
        /// Switches to the reserve sub-page first, because the popup belongs to that page's
        /// instance.
        /// </summary>
        private async void OpneReservePageButton_Click(object sender, RoutedEventArgs e)
        {
            await this.mainWindow.RadioPage.NavigateSubPage("reserve");
            mainWindow.RadioPage.ReservePage.OpenNewEditReservePopup(station, station.Name);
        }

        #endregion

        #region ボタンイベント
        private void PlayRadioButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                PlayRadio();
            }
            catch (Exception ex)
            {
                ErrorLogs.Write(ex, "Pages.Radio.Station.PlayRadioButton_Click");
            }
        }


        /// <summary>
        /// For the browser-played service, reloading the home page ends playback; for every service
        /// the player's pause handler is then invoked directly.
        /// </summary>
        private void StopRadioButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (station.Service== "AmebaRadio")
                {
                    this.removeSiteWebBrowser();
                    this.setSiteWebBrowser(Abema.homeUrlRadio);
                }
                this.mainWindow.LinePlayer.PauseButton_Click(new object(), new RoutedEventArgs());
            }
            catch(Exception ex)
            {
                ErrorLogs.Write(ex, "Pages.Radio.Station.StopRadioButton_Click");
            }
           
        }
        /// <summary>
        /// Reserves a live recording of the on-air program. An existing time-free reservation of
        /// the same program is deleted first, so the live task can be added; afterwards the record
        /// button and all row flags are refreshed.
        /// </summary>
        private void RecRadioButton_Click(object sender, RoutedEventArgs e)
        {
            if (this.station != null && this.programNow != null)
            {
                if (IsReserved(programNow))
                {
                    if (IsTimeFreeReserved(programNow))
                    {
                        try
                        {
                            DeleteTask(programNow);
                        }
                        catch (Exception ex)
                        {
                            ErrorLogs.Write(ex, "Pages.Radio.Station.RecRadioButton_Click");
                        }
                    }

                }
                try
                {
                    AddReseveTask(this.programNow);
                    SwitchRecRadioButton(programNow);

                    this.ResetReserveButtonVisibility();
                }
                catch (Exception ex)
                {
                    ErrorLogs.Write(ex, "Pages.Radio.Station.RecRadioButton_Click");
                }

            }
        }
        /// <summary>
        /// Deletes the on-air program's task, which also stops it, then refreshes the record button
        /// and row flags.
        /// </summary>
        private void RecStopRadioButton_Click(object sender, RoutedEventArgs e)
        {
            if (this.station != null && this.programNow != null)
            {
                try
                {
                    DeleteTask(programNow);
                    SwitchRecRadioButton(programNow);
                    this.ResetReserveButtonVisibility();
                }
                catch (Exception ex)
                {
                    ErrorLogs.Write(ex, "Pages.Radio.Station.RecStopRadioButton_Click");
                }

            }
        }

        /// <summary>
        /// Toggles the favourite in the radio page's store with the same five keys as the lookup,
        /// then repaints the button from the new flag.
        /// </summary>
        private void FavRadioStationButton_Click(object sender, RoutedEventArgs e)
        {
            if (this.station != null)
            {
                try
                {
                    if (this.isFavRadioStation)
                    {
                        this.mainWindow.RadioPage.DelFavRadioStation(this.station.Service, this.station.Area.Id, this.station.Id, this.station.Name, this.station.Image);
                        this.isFavRadioStation = false;
                    }
                    else
                    {
                        this.mainWindow.RadioPage.AddFavRadioStation(this.station.Service, this.station.Area.Id, this.station.Id, this.station.Name, this.station.Image);
                        this.isFavRadioStation = true;
                    }

                    FavRadioStationColor();

                }
                catch (Exception ex)
                {
                    ErrorLogs.Write(ex, "Pages.Radio.Station.FavRadioStationButton_Click");
                }
            }
        }

        /// <summary>
        /// Tag carries the SchedulDay; its day is at 05:00, so SelectDay uses it unshifted.
        /// </summary>
        private async void DaysButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Button button = sender as Button;
                SchedulDay schedulDay = (SchedulDay)button.Tag;
                await SelectDay(schedulDay.day);
            }
            catch (Exception ex)
            {
                ErrorLogs.Write(ex, "Pages.Radio.Station.DaysButton_Click");
            }
        }
        /// <summary>
        /// Tag carries the row's RadioProgram; after the task is added the row flags are recomputed
        /// so the button turns into reserved.
        /// </summary>
        private void ReservationButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Button button = sender as Button;
                RadioProgram program = (RadioProgram)button.Tag;
                this.AddReseveTask(program);
                this.ResetReserveButtonVisibility();
            }
            catch(Exception ex)
            {
                ErrorLogs.Write(ex, "Pages.Radio.Station.ReservationButton_Click");
            }
        }
        private async void ReservedButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                await this.mainWindow.RadioPage.NavigateSubPage("reserve");
            }
            catch(Exception ex)
            {
                ErrorLogs.Write(ex, "Pages.Radio.Station.ReservedButton_Click");
            }
        }

        /// <summary>
        /// Records the on-air program rather than a row, by reusing the record button's logic.
        /// </summary>
        private void RecordNowPlayingButton_Click(object sender, RoutedEventArgs e)
        {
            RecRadioButton_Click(sender, e);
        }


        /// <summary>
        /// PlayRadikoTimeFree is async void, so the inner catch sees only errors raised before its
        /// first await; later errors are handled inside it.
        /// </summary>
        private void PlayTimefreeButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Button button = sender as Button;
                RadioProgram program = (RadioProgram)button.Tag;
                try
                {
                    PlayRadikoTimeFree(program);
                }
                catch (Exception ex)
                {
                    ErrorLogs.Write(ex, "Pages.Radio.Station.PlayRadioButton_Click");
                }

            }
            catch (Exception ex)
            {
                ErrorLogs.Write(ex, "Pages.Radio.Station.PlayTimefreeButton_Click");
            }
        }

        /// <summary>
        /// Queues a time-free download of the row's program on the recording page, then recomputes
        /// flags so the replay button hides while downloading.
        /// </summary>
        private void RecordTimefreeButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Button button = sender as Button;
                RadioProgram program = (RadioProgram)button.Tag;
                this.mainWindow.RadioPage.RecordingPage.AddRecTimefree(station, program);
                this.ResetReserveButtonVisibility();
            }
            catch (Exception ex)
            {
                ErrorLogs.Write(ex, "Pages.Radio.Station.RecordTimefreeButton_Click");
            }
        }

        /// <summary>
        /// When the row is the on-air program and it holds a live reservation, that task is deleted
        /// first (programNow is compared by reference); then a time-free task is added and the
        /// flags recomputed.
        /// </summary>
        private void ReservationTimefreeButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Button button = sender as Button;
                RadioProgram program = (RadioProgram)button.Tag;
                if (this.programNow == program)
                {
                    if (isRecordingNow(program))
                    {
                        DeleteTask(programNow);
                    }
                    SwitchRecRadioButton(programNow);
                }
                AddReseveTask(program, true);
                this.ResetReserveButtonVisibility();
            }
            catch (Exception ex)
            {
                ErrorLogs.Write(ex, "Pages.Radio.Station.ReservationTimefreeButton_Click");
            }
        }
        /// <summary>
        /// Reserved rows link to the reserve sub-page, where existing reservations are edited.
        /// </summary>
        private async void ReservedTimefreeButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                await this.mainWindow.RadioPage.NavigateSubPage("reserve");
            }
            catch (Exception ex)
            {
                ErrorLogs.Write(ex, "Pages.Radio.Station.ReservedTimefreeButton_Click");
            }
        }


        /// <summary>
        /// Re-syncs the toggle buttons whenever the tab changes by any means.
        /// </summary>
        private void ProgramInfoTabControl_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {

            try
            {
                ResetToggleProgramInfoTabButton();
            }
            catch (Exception ex)
            {
                ErrorLogs.Write(ex, "Pages.Radio.Station.ProgramInfoTabControl_SelectionChanged");
            }
        }

        /// <summary>
        /// Selecting the tab here also raises SelectionChanged; the explicit sync covers a click on
        /// an already selected tab.
        /// </summary>
        private void ScheduleTabButton_Click(object sender, RoutedEventArgs e)
        {
            if (!ScheduleTab.IsSelected)
            {
                ScheduleTab.IsSelected = true;
            }
            try
            {
                ResetToggleProgramInfoTabButton();
            }
            catch (Exception ex)
            {
                ErrorLogs.Write(ex, "Pages.Radio.Station.ScheduleTabButton_Click");
            }
        }

        /// <summary>
        /// Same as the schedule button, for the description tab.
        /// </summary>
        private void ProgramDescriptionTabButton_Click(object sender, RoutedEventArgs e)
        {
            if (!ProgramDescriptionTab.IsSelected)
            {
                ProgramDescriptionTab.IsSelected = true;
            }
            try
            {
                ResetToggleProgramInfoTabButton();
            }
            catch (Exception ex)
            {
                ErrorLogs.Write(ex, "Pages.Radio.Station.ProgramDescriptionTabButton_Click");
            }
        }

        private void Page_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            changeSiteWebBrowserSize();
        }

        /// <summary>
        /// CoreWebView2 is null until InitializeWebView2 completes, so history navigation is
        /// skipped before that.
        /// </summary>
        private void BackButton_Click(object sender, RoutedEventArgs e)
        {
            if(this.WebView_Site!=null&& this.WebView_Site.CoreWebView2 != null)
            {
                this.WebView_Site.CoreWebView2.GoBack();
            }
        }

        private void ForwardButton_Click(object sender, RoutedEventArgs e)
        {
            if (this.WebView_Site != null && this.WebView_Site.CoreWebView2 != null)
            {
                this.WebView_Site.CoreWebView2.GoForward();
            }
        }

        private void RefreshButton_Click(object sender, RoutedEventArgs e)
        {
            if (this.WebView_Site != null && this.WebView_Site.CoreWebView2 != null)
            {
                this.WebView_Site.CoreWebView2.Reload();
            }
        }

        #endregion

        #region サブ処理
        private void changeSiteWebBrowserSize()
        {
        }

        /// <summary>
        /// Accepts only absolute URIs with the http or https scheme; null gives false.
        /// </summary>
        private static bool IsWebUri(Uri uri)
        {
            return uri != null && uri.IsAbsoluteUri
                && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);
        }


        #endregion

        /// <summary>
        /// Focuses and scrolls the page to the top, sends a page-view event with the main window's
        /// physicalAddress, and reloads the station site when the browser panel is visible and a
        /// link is set.
        /// </summary>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            this.PageScrollViewer.Focus();
            this.PageScrollViewer.ScrollToTop();
            WebAnalytics.Send(GetType().Name, this.mainWindow.physicalAddress);
            if (this.SiteWebBrowserPanel.Visibility == Visibility.Visible && !string.IsNullOrEmpty(station.Link))
            {
                setSiteWebBrowser(station.Link);
            }
        }
    }
}
