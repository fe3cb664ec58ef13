/*
 * Hosts the radio section: a side menu of toggle buttons and a frame, RadioContentFrame, that
 * shows one of many sub-pages. The constructor creates each sub-page once, and later visits reuse
 * them. Button clicks and outside callers go through NavigateSubPage, which maps a lowercased key
 * to a sub-page, runs that page's refresh method and stores the key in SelectedSubPageName. The
 * frame's Navigated handler then checks the matching menu button and, after the first navigation,
 * passes "radio." plus the page title to the main window's history. Favourite stations live in the
 * FavRadioStation user setting as ":::"-joined strings. The side menu width is animated between
 * 200 and 35, and its open state is kept in the IsOpenSubMenu setting, which Page_Loaded reads.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;
using System.Windows.Threading;
using System.Windows.Media.Animation;
using CyviMex.UI.Pages.Library;
using CyviMex.Common;
using CyviMex.Radio;

namespace CyviMex.UI.Pages.Radio
{
    /// <summary>
    /// Radio.xaml の相互作用ロジック
    /// </summary>
    public partial class Radio : Page
    {
        /// <summary>
        /// Read once when the page is constructed, so it is whatever Application.Current.MainWindow
        /// is at that moment; the as-cast gives null if that window is not a MainWindow, and the
        /// Navigated handler and Page_Loaded both use it.
        /// </summary>
        MainWindow mainWindow = Application.Current.MainWindow as MainWindow;
        /// <summary>
        /// Holds the key exactly as passed to NavigateSubPage, not lowercased; the default matches
        /// the page SetFrameContent shows first.
        /// </summary>
        public string SelectedSubPageName = "myradio";
        private Storyboard closeSubMenuStoryboard = new Storyboard();
        private Storyboard openSubMenuStoryboard = new Storyboard();
        /// <summary>
        /// Guards the animations: OpenSubMenu only starts when this is false, CloseSubMenu only
        /// when true. Because it starts true, a call to OpenSubMenu from Page_Loaded starts no
        /// animation and the column keeps its XAML width.
        /// </summary>
        private bool isSubMenuOpend = true;
        /// <summary>
        /// True until the first Navigated event, so the constructor's initial navigation to
        /// MyRadioPage is not added to the main window's page history.
        /// </summary>
        private bool isInitializeFrameContent = true;

        /// <summary>
        /// When null, IsSoundCaptureRacording returns false without asking the scheduler.
        /// </summary>
        public Microsoft.Win32.TaskScheduler.Task SoundCaptureTask;

        /// <summary>
        /// Each sub-page field is filled once by InitializePages and reused on every visit, so
        /// pages keep their state between navigations.
        /// </summary>
        public MyRadio MyRadioPage;
        public SearchStationByService SearchStationByServicePage;
        public ProgramSearch ProgramSearchPage;
        public Reserve ReservePage;
        public PlayReserve PlayReservePage;
        public SoundCapture SoundCapturePage;
        public Station StationPage;
        public SearchRadiruOnDemand SearchRadiruOnDemandPage;
        public ProgramRadiruOnDemand ProgramRadiruOnDemandPage;
        public ProgramNhkGogaku NhkGogakuPage;
        public SearchRadiruOnDemandGogaku SearchRadiruOnDemandGogakuPage;
        public SearchOnsen SearchOnsenPage;
        public SearchShoutcast SearchSoutcastPage;
        public Recording RecordingPage;
        public Lion LionPage;
        public CyviMex.UI.Pages.Library.Radio RadioLibraryPage;


        /// <summary>
        /// コンストラクタ
        /// </summary>
        public Radio()
        {
            // Order matters: InitializeComponent creates RadioContentFrame and the menu buttons,
            // and InitializePages must fill MyRadioPage before SetFrameContent navigates to it.
            InitializeComponent();
            InitializePages();
            SetFrameContent();
        }

        /// <summary>
        /// ページ初期化
        /// </summary>
        private void InitializePages() {
            // One try covers every constructor, so if one throws, that page and every page after
            // it stay null and the error is only logged.
            try {
                MyRadioPage = new MyRadio();
                SearchStationByServicePage = new SearchStationByService();
                ProgramSearchPage = new ProgramSearch();
                ReservePage = new Reserve();
                PlayReservePage = new PlayReserve();
                SoundCapturePage = new SoundCapture();
                LionPage = new Lion();
                RecordingPage = new Recording();
                StationPage = new Station();
                RadioLibraryPage = new CyviMex.UI.Pages.Library.Radio();
                SearchRadiruOnDemandPage = new SearchRadiruOnDemand();
                ProgramRadiruOnDemandPage = new ProgramRadiruOnDemand();
                NhkGogakuPage = new ProgramNhkGogaku();
                SearchRadiruOnDemandGogakuPage = new SearchRadiruOnDemandGogaku();
                SearchOnsenPage = new SearchOnsen();
                SearchSoutcastPage = new SearchShoutcast();
            } catch(Exception ex)
            {
                ErrorLogs.Write(ex, "Pages.Radio.InitializePages");
            }
        }

        public void IniRadiTalkWebBrowser(String url)
        {
        }

        /// <summary>
        /// サブページ表示
        /// </summary>
        public async Task NavigateSubPage(string subPage, object args = null, string action = null)
        {
            try
            {
                StationPage.removeSiteWebBrowser();

                // Matching is on the lowercased key. An unknown key navigates nowhere but still
                // updates SelectedSubPageName. A null key throws here, and the outer catch logs
                // it.
                switch (subPage.ToLower())
                {
                    case "myradio":
                        RadioContentFrame.Navigate(MyRadioPage);
                        break;

                    case "search":
                        RadioContentFrame.Navigate(SearchStationByServicePage);
                        // The argument is passed on as its ToString() text, together with the
                        // optional action.
                        if (args != null) SearchStationByServicePage.SetSelectedInfos(args.ToString(), action);
                        break;

                    case "programsearch":
                        RadioContentFrame.Navigate(ProgramSearchPage);
                        break;

                    case "reserve":
                        RadioContentFrame.Navigate(ReservePage);
                        // The page is reused, so its list is rebuilt on every visit to show
                        // current reservations.
                        ReservePage.SetReserveListView();
                        break;

                    case "playreserve":
                        RadioContentFrame.Navigate(PlayReservePage);
                        PlayReservePage.SetReserveListView();
                        break;

                    case "soundcapture":
                        RadioContentFrame.Navigate(SoundCapturePage);
                        SoundCapturePage.SetSoundCaptureRecordingButton();
                        break;

                    case "lion":
                        RadioContentFrame.Navigate(LionPage);
                        LionPage.SetSoundCaptureRecordingButton();
                        break;

                    case "recording":
                        RadioContentFrame.Navigate(RecordingPage);
                        break;
                        
                    case "station":
                        if (args != null)
                        {
                            // Throws InvalidCastException if args is not a RadioStation; the outer
                            // catch logs it and SelectedSubPageName stays unchanged.
                            var radioStation = (RadioStation)args;

                            // Checks run in order and the first match wins, using case-sensitive
                            // Contains on the id. For example, an id "x_ondemand_gogaku" contains
                            // "ondemand" and goes to SearchRadiruOnDemandPage, and "onsen" in
                            // lowercase would not match the "Onsen" test.
                            if (radioStation.Id.Contains("ondemand"))
                            {
                                RadioContentFrame.Navigate(SearchRadiruOnDemandPage);
                            }
                            else if (radioStation.Id.Contains("gogaku"))
                            {
                                RadioContentFrame.Navigate(SearchRadiruOnDemandGogakuPage);
                            }
                            else if (radioStation.Id.Contains("nhkgogaku"))
                            {
                                RadioContentFrame.Navigate(SearchRadiruOnDemandGogakuPage);
                            }
                            else if (radioStation.Id.Contains("Onsen"))
                            {
                                RadioContentFrame.Navigate(SearchOnsenPage);
                            }
                            else if (radioStation.Id.Contains("Shoutcast"))
                            {
                                RadioContentFrame.Navigate(SearchSoutcastPage);
                            }
                            else
                            {
                                RadioContentFrame.Navigate(StationPage);
                                // Waits for the station data to load before resetting the reserve
                                // button, so the visibility is computed for the new station.
                                await StationPage.SetStation(args);
                                StationPage.ResetReserveButtonVisibility();
                            }
                        }
                        else
                        {
                            // With null args the station page is still shown, and SetStation
                            // receives null.
                            RadioContentFrame.Navigate(StationPage);
                            await StationPage.SetStation(args);
                            StationPage.ResetReserveButtonVisibility();
                        }
                        break;

                    case "searchradiruondemand":
                        RadioContentFrame.Navigate(SearchRadiruOnDemandPage);
                        break;

                    case "searchradiruondemandgogaku":
                        RadioContentFrame.Navigate(SearchRadiruOnDemandGogakuPage);
                        break;

                    case "libraryradio":
                        // Resets the library page before showing it, so it does not display its
                        // previous state.
                        RadioLibraryPage.ResetRadioLibrary();
                        RadioContentFrame.Navigate(RadioLibraryPage);
                        break;

                    case "programradiruondemand":
                        RadioContentFrame.Navigate(ProgramRadiruOnDemandPage);
                        // The frame is told to navigate first; the program is then set on the
                        // reused page instance.
                        ProgramRadiruOnDemandPage.SetProgram(args);
                        break;

                    case "searchonsen":
                        RadioContentFrame.Navigate(SearchOnsenPage);
                        break;
                }
                // Reached only when the switch finished without an exception.
                SelectedSubPageName = subPage;
            }
            catch (Exception ex)
            {
                ErrorLogs.Write(ex, "Pages.Radio.NavigateSubPage");
            }
        }

        /// <summary>
        /// お気に入りラジオに追加
        /// </summary>
        public void AddFavRadioStation(string serviceId, string areacode, string stationId, string stationName, string stationImage = "")
        {
            try
            {
                // The key joins all five values with ":::"; for example
                // ("svc","A1","st1","Name","") gives "svc:::A1:::st1:::Name:::". Add does not
                // check for an existing entry, so adding twice stores two equal strings.
                var favRadioStationValue = serviceId + ":::" + areacode + ":::" + stationId + ":::" + stationName + ":::" + stationImage;
                var radioFavList = Properties.Settings.Default.FavRadioStation;

                // Null means nothing has been saved yet; a new collection is created and written
                // back below.
                if (radioFavList == null) radioFavList = new StringCollection();

                radioFavList.Add(favRadioStationValue);
                Properties.Settings.Default.FavRadioStation = radioFavList;
                // Persists the user settings, including any unsaved IsOpenSubMenu value changed by
                // the menu animations.
                Properties.Settings.Default.Save();

                // Rebuilds the MyRadio station list so the new favourite appears at once.
                ReloadFavRadioStation();
            }
            catch (Exception ex)
            {
                ErrorLogs.Write(ex, "Pages.Radio.AddFavRadioStation");
            }
        }

        /// <summary>
        /// お気に入りラジオを削除
        /// </summary>
        public void DelFavRadioStation(string serviceId, string areacode, string stationId, string stationName, string stationImage = "")
        {
            try
            {
                // Must build exactly the same string as AddFavRadioStation, including the same
                // stationImage, or nothing matches. StringCollection.Remove removes only the first
                // equal entry and does nothing when none is found.
                var favRadioStationValue = serviceId + ":::" + areacode + ":::" + stationId + ":::" + stationName + ":::" + stationImage;
                var radioFavList = Properties.Settings.Default.FavRadioStation;

                if (radioFavList == null) radioFavList = new StringCollection();

                radioFavList.Remove(favRadioStationValue);
                Properties.Settings.Default.FavRadioStation = radioFavList;
                Properties.Settings.Default.Save();

                ReloadFavRadioStation();
            }
            catch (Exception ex)
            {
                ErrorLogs.Write(ex, "Pages.Radio.DelFavRadioStation");
            }
        }

        /// <summary>
        /// お気に入りラジオが登録済みかをチェック
        /// </summary>
        public bool CheckFavRadioStation(string serviceId, string areacode, string stationId, string stationName, string stationImage = "")
        {
            var isFaved = false;
            try
            {
                var radioFavList = Properties.Settings.Default.FavRadioStation;

                if (radioFavList != null)
                {
                    var favRadioStationValue = serviceId + ":::" + areacode + ":::" + stationId + ":::" + stationName + ":::" + stationImage;
                    // Compares whole strings with ordinal equality, so the same station saved with
                    // a different name or image counts as not favourited.
                    foreach (string itemLine in radioFavList)
                    {
                        if (favRadioStationValue == itemLine)
                        {
                            isFaved = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLogs.Write(ex, "Pages.Radio.CheckFavRadioStation");
            }
            // False when the setting is null, when no entry matches, or when an exception was
            // logged.
            return isFaved;
        }

        public void ReloadFavRadioStation()
        {
            try
            {
                // If MyRadioPage failed to initialize, the resulting exception is logged here
                // instead of thrown.
                MyRadioPage.SetStationList();
            }
            catch (Exception ex)
            {
                ErrorLogs.Write(ex, "Pages.Radio.ReloadFavRadioStation");
            }
        }

        public bool IsSoundCaptureRacording()
        {
            if (SoundCaptureTask != null)
            {
                try
                {
                    // Asks the scheduler whether a task with this task's name is running in
                    // radioRecorderFolder. Any exception is logged and the method falls through to
                    // false.
                    var taskScheduler = new CyviMex.Common.TaskScheduler();
                    return taskScheduler.IsRunningTaskExist(SoundCaptureTask.Name, taskScheduler.radioRecorderFolder);
                }
                catch (Exception ex)
                {
                    ErrorLogs.Write(ex, "Pages.Radio");
                }
            }
            return false;
        }

        private async Task sleepAsync(int milliseconds)
        {
            await Task.Delay(milliseconds);
        }

        private void SetFrameContent()
        {
            try
            {
                // This first navigation raises Navigated while isInitializeFrameContent is true,
                // so it selects the MyRadio button without recording history.
                RadioContentFrame.Navigate(MyRadioPage);
            }
            catch (Exception ex)
            {
                ErrorLogs.Write(ex, "SetFrameContent");
            }
        }

        /// <summary>
        /// beginTime and duration are in seconds; the column animates from its current width to
        /// 200.
        /// </summary>
        private void OpenSubMenu(double beginTime, double duration)
        {
            try
            {
                //サブメニューを開く
                var openSubMenuAnimation = new GridLengthAnimation
                {
                    From = SideMenuColumn.Width,
                    To = new GridLength(200),
                    BeginTime = TimeSpan.FromSeconds(beginTime),
                    Duration = TimeSpan.FromSeconds(duration)
                };

                // A new storyboard replaces the field each call, so CloseSubMenu's Stop acts on
                // the most recent open animation.
                openSubMenuStoryboard = new Storyboard();
                openSubMenuStoryboard.Children.Add(openSubMenuAnimation);
                Storyboard.SetTarget(openSubMenuAnimation, SideMenuColumn);
                Storyboard.SetTargetProperty(openSubMenuAnimation, new PropertyPath(ColumnDefinition.WidthProperty));

                // The ad browser reappears only once the column has finished widening; with a zero
                // duration this happens almost at once.
                openSubMenuStoryboard.Completed += delegate (object sender, EventArgs e) {
                    //ブラウザー表示
                    SwitchVisibilityAdWebBrowser(true);
                };

                // When the menu is already open the storyboard is built but never started.
                if (!this.isSubMenuOpend)
                {
                    // Stopping the close storyboard removes its held Width value before the open
                    // animation starts from the current width.
                    this.closeSubMenuStoryboard.Stop();
                    this.openSubMenuStoryboard.Begin();
                    this.isSubMenuOpend = true;
                    // Only changes the in-memory setting; it is persisted the next time
                    // Settings.Default.Save() runs.
                    Properties.Settings.Default.IsOpenSubMenu = true;
                }
            }
            catch (Exception ex)
            {
                ErrorLogs.Write(ex, "Pages.Radio.OpenSubMenu");
            }
        }

        private void CloseSubMenu(double beginTime, double duration)
        {
            try
            {
                //サブメニューを閉じる
                var closeSubMenuAnimation = new GridLengthAnimation
                {
                    From = SideMenuColumn.Width,
                    To = new GridLength(35),
                    BeginTime = TimeSpan.FromSeconds(beginTime),
                    Duration = TimeSpan.FromSeconds(duration)
                };

                closeSubMenuStoryboard = new Storyboard();
                closeSubMenuStoryboard.Children.Add(closeSubMenuAnimation);
                Storyboard.SetTarget(closeSubMenuAnimation, this.SideMenuColumn);
                Storyboard.SetTargetProperty(closeSubMenuAnimation, new PropertyPath(ColumnDefinition.WidthProperty));

                // The browser is hidden at once, before the column starts narrowing, which is the
                // reverse of the opening order.
                if (isSubMenuOpend)
                {
                    //ブラウザー非表示
                    SwitchVisibilityAdWebBrowser(false);

                    this.openSubMenuStoryboard.Stop();
                    this.closeSubMenuStoryboard.Begin();
                    this.isSubMenuOpend = false;
                    Properties.Settings.Default.IsOpenSubMenu = false;
                }
            }
            catch (Exception ex)
            {
                ErrorLogs.Write(ex, "Pages.Radio.CloseSubMenu");
            }
        }

        /// <summary>
        /// Unchecks all nine menu buttons first, so only the given button ends up checked.
        /// </summary>
        private void ChangeSideMenuSelection(System.Windows.Controls.Primitives.ToggleButton btn)
        {
            try
            {
                MyRadioAreaButton.IsChecked = false;
                AreaSelectButton.IsChecked = false;
                ProgramSearchButton.IsChecked = false;
                RadioReservationButton.IsChecked = false;
                RadioPlayReservationButton.IsChecked = false;
                SoundCaptureButton.IsChecked = false;
                LionButton.IsChecked = false;
                RecordingButton.IsChecked = false;
                LibraryButton.IsChecked = false;

                btn.IsChecked = true;
            }
            catch (Exception ex)
            {
                ErrorLogs.Write(ex, "Pages.Radio.ChangeSideMenuSelection");
            }
        }

        private void SwitchVisibilityAdWebBrowser(bool visible)
        {
            if (visible)
            {
                this.FormsHost_AdWebBrowser_Radio.Visibility = Visibility.Visible;
            }
            else
            {
                this.FormsHost_AdWebBrowser_Radio.Visibility = Visibility.Collapsed;
            }
        }

        private void SubMenuButton_Click(object sender, RoutedEventArgs e)
        {
            if (isSubMenuOpend)
            {
                // Clicks use a 0.3 second animation, while Page_Loaded uses zero duration.
                CloseSubMenu(0, 0.3);
            }
            else
            {
                OpenSubMenu(0, 0.3);
            }
        }

        /// <summary>
        /// NavigateSubPage catches and logs its own exceptions, so these async void handlers do not
        /// rethrow.
        /// </summary>
        private async void MyRadioButton_Click(object sender, RoutedEventArgs e)
        {
            await NavigateSubPage("myradio");
        }

        public async void AreaSelectButton_Click(object sender, RoutedEventArgs e)
        {
            await NavigateSubPage("search");
        }

        public async void ProgramSearchButton_Click(object sender, RoutedEventArgs e)
        {
            await NavigateSubPage("programsearch");

        }

        private async void ReserveButton_Click(object sender, RoutedEventArgs e)
        {
            await NavigateSubPage("reserve");
        }

        private async void PlayReserveButton_Click(object sender, RoutedEventArgs e)
        {
            await NavigateSubPage("playreserve");
        }

        private async void SoundCaptureButton_Click(object sender, RoutedEventArgs e)
        {
            await NavigateSubPage("soundcapture");
        }

        private async void LionButton_Click(object sender, RoutedEventArgs e)
        {
            await NavigateSubPage("lion");
        }

        private async void RecordingButton_Click(object sender, RoutedEventArgs e)
        {
            await NavigateSubPage("recording");
        }

        private async void RadioLibraryButton_Click(object sender, RoutedEventArgs e)
        {
            await NavigateSubPage("libraryradio");
        }

        private void StackPanel_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
        }

        private void StackPanel_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
        }

        private void RadioContentFrame_Navigated(object sender, NavigationEventArgs e)
        {
            try {
                // If the content is not a Page, page is null and the Title access below throws;
                // the catch logs it.
                var page = e.Content as Page;

                if(!isInitializeFrameContent)
                {
                    // History entries take the form "radio." + Title; for example, a page titled
                    // "MyRadio" gives "radio.MyRadio".
                    mainWindow.GlobalMenu.AddPageHistory("radio." + page.Title);
                    mainWindow.GetPageShowing("radio." + page.Title);
                }
                else
                {
                    isInitializeFrameContent = false;
                }

                if (page == MyRadioPage) ChangeSideMenuSelection(MyRadioAreaButton);
                if (page == SearchStationByServicePage) ChangeSideMenuSelection(AreaSelectButton);
                // Compares ToString() results instead of references, so the page can match
                // mainWindow.LibraryPage.RadioPage without being that exact instance.
                if (page.ToString() == mainWindow.LibraryPage.RadioPage.ToString()) ChangeSideMenuSelection(LibraryButton);
                if (page == ProgramSearchPage) ChangeSideMenuSelection(ProgramSearchButton);
                if (page == ReservePage) ChangeSideMenuSelection(RadioReservationButton);
                if (page == PlayReservePage) ChangeSideMenuSelection(RadioPlayReservationButton);
                if (page == SoundCapturePage) ChangeSideMenuSelection(SoundCaptureButton);
                if (page == LionPage) ChangeSideMenuSelection(LionButton);
                if (page == RecordingPage) ChangeSideMenuSelection(RecordingButton);

                // Pages reached from station search (station, on-demand search and program, Onsen
                // search) keep the area-select button checked.
                if (page == StationPage) ChangeSideMenuSelection(AreaSelectButton);
                if (page == SearchRadiruOnDemandPage) ChangeSideMenuSelection(AreaSelectButton);
                if (page == ProgramRadiruOnDemandPage) ChangeSideMenuSelection(AreaSelectButton);
                if (page == SearchOnsenPage) ChangeSideMenuSelection(AreaSelectButton);
            }
            catch (Exception ex)
            {
                ErrorLogs.Write(ex, "Pages.Radio.RadioContentFrame_Navigated");
            }
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // Applies the saved open or closed state with zero duration, so no animation is
            // visible on load.
            if (Properties.Settings.Default.IsOpenSubMenu) {
                this.OpenSubMenu(0,0);
            }
            else
            {
                this.CloseSubMenu(0,0);
            }

            // Sends this page's type name, "Radio", together with mainWindow.physicalAddress.
            WebAnalytics.Send(this.GetType().Name, mainWindow.physicalAddress);
        }
    }
}
