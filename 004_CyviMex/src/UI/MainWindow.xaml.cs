/*
 * Hosts the application's main window: the constructor prepares the database, restores saved
 * settings and window geometry, builds the tray icon and the page instances, and then applies
 * command-line options to choose the first page. Navigation goes through NavigateStartPage, which
 * splits a dotted name such as radio.search into section and sub-page, and then NavigatePage,
 * which swaps the page shown in MainContentFrame, recolors the player panel and records history in
 * GlobalMenu. Two System.Timers timers poll for notifications: one each second refreshes the menu
 * badge count, and one each hour pulls an RSS feed into the notification store. Window size and
 * position are written to the application settings as they change, and the notification check time
 * is written on close. Closing also deletes the temp directory and shuts the application down.
 */
using CyviMex.Common;
using CyviMex.DB.Sqlite;
using CyviMex.UI.UserControl;
using System;
using System.Collections.Generic;
using System.IO;
using System.Media;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shell;
using System.Timers;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using Microsoft.Win32;
using CyviMex.Radio;
using Application = System.Windows.Application;
using Binding = System.Windows.Data.Binding;
using Cursors = System.Windows.Input.Cursors;
using MessageBox = System.Windows.MessageBox;
using MouseEventArgs = System.Windows.Input.MouseEventArgs;
using Microsoft.Web.WebView2.Wpf;
using System.Runtime.Remoting.Contexts;
using System.Diagnostics;
using System.Net.NetworkInformation;

namespace CyviMex.UI
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// The page instances are created once in InitializePages and reused by every navigation,
        /// so a page keeps its state while another is shown. They stay null until that call, which
        /// the constructor makes before GetArgs navigates.
        /// </summary>
        public Pages.Home HomePage;
        public Pages.Radio.Radio RadioPage;
        public Pages.Library.Library LibraryPage;
        public Pages.Settings.Settings SettingPage;
        public Pages.Infomation.Infomation InfomationPage;



        /// <summary>
        /// Created near the end of construction, after the start page is chosen. Both close paths
        /// call OffFullScreen on it.
        /// </summary>
        public FullScreenWindow fullScreen;

        /// <summary>
        /// Both objects are built and run by InitializeDb, the first constructor step, so database
        /// setup finishes before any XAML element or page exists.
        /// </summary>
        public InitializeDb initializeDb;
        public UpdateDb updateDb;

        /// <summary>
        /// 最終チェック日時
        /// </summary>
        public DateTime NotificationLastCheckDateTime;

        /// <summary>
        /// お知らせのチェックタイマー
        /// </summary>
        public System.Timers.Timer timerCheckNotification;

        /// <summary>
        /// お知らせのチェックタイマー（RSS用）
        /// </summary>
        public System.Timers.Timer timerCheckNotificationRss;

        /// <summary>
        /// 全放送局情報
        /// </summary>
        public AllStationCollection allStation;

        public DispatcherTimer timeRefreshAdAdWebBrowser1;
        public bool isAdWebBrowserInitialized = false;

        /// <summary>
        /// Created in IniTaskTrayIcon. ShowTaskTrayIcon toggles its visibility, so that method must
        /// not run before the icon is built.
        /// </summary>
        private System.Windows.Forms.NotifyIcon _notifyIcon;

        /// <summary>
        /// Field initializers run before the constructor body, so this lookup happens before the
        /// database and settings are set up.
        /// </summary>
        public string physicalAddress = PCInfomation.GetPhysicalAddressString();
        public string AdWebBrowser1Uri = "";
        public string tempFolder = System.IO.Path.GetTempPath() + "CyviMex";
        /// <summary>
        /// GetPageShowing overwrites this after each navigation of the main frame with a name such
        /// as "radio.search". The initial "home" only holds until the first navigation completes.
        /// </summary>
        public string pageNow = "home";
        public string LibraryPlayingId = "";
        /// <summary>
        /// Filled by IniAdWebBrowser during construction. It stays empty until then.
        /// </summary>
        public string CacheFolderPath = "";


        /// <summary>
        /// コンストラクタ
        /// </summary>
        public MainWindow()
        {
            // Database setup runs before InitializeComponent, so it is complete before the XAML
            // builds any control.
            InitializeDb();

            InitializeComponent();

            InitilizeWindow();

            // Settings are restored before the tray icon and the pages are built. Upgraded values,
            // the folder defaults and the saved window size and position are therefore in place
            // when later steps read them.
            InisializeSettings();

            // Caps the window height at the height a maximized window has on the primary screen.
            this.MaxHeight = SystemParameters.MaximizedPrimaryScreenHeight;

            IniTaskTrayIcon();

            IniAdWebBrowser();

            // Pages must exist before GetArgs runs, because GetArgs navigates and NavigatePage
            // dereferences these page fields.
            InitializePages();

            GetArgs();

            fullScreen = new FullScreenWindow(this);

            // The timers start last. This call also reads the RSS feed once, synchronously, so
            // startup waits for that request.
            InitializeCheckNotificationTimer();

            UpdateLibraries();
        }

        private async void TEST()
        {
        }

        /// <summary>
        /// ウィンドウの初期化
        /// </summary>
        private void InitilizeWindow()
        {
            try
            {
                // Loads the window icon from the embedded resource. On failure the error is logged
                // and the window keeps its default icon.
                Icon = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/CyviMex;component/Images/CyviMex.png", UriKind.RelativeOrAbsolute));
            }
            catch (Exception ex)
            {
                ErrorLogs.Write(ex, "MainWindow.InitilizeWindow");
            }
        }

        /// <summary>
        /// DBの初期化
        /// </summary>
        private void InitializeDb()
        {
            try
            {
                // Start runs before UpdateDatabase. Both share one try, so an exception in Start
                // skips the update, is only logged, and construction continues.
                initializeDb = new InitializeDb();
                initializeDb.Start();

                updateDb = new UpdateDb();
                updateDb.UpdateDatabase();

            }
            catch (Exception ex)
            {
                ErrorLogs.Write(ex, "MainWindow.InitializeDb");
            }
        }



        public void IniAdWebBrowser()
        {
            try
            {
                // GetTempPath ends with a separator, so this is the CyviMex folder under temp with
                // a trailing backslash.
                CacheFolderPath = System.IO.Path.GetTempPath() + @"CyviMex\";
            }
            catch (Exception ex)
            {
                ErrorLogs.Write(ex, "MainWindow.IniCefBrowser");
            }
        }


        private void TimeRefreshAdAdWebBrowser1_Tick(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// 設定の初期化
        /// </summary>
        private void InisializeSettings()
        {
            try
            {
                // Runs first so that values carried over from a previous settings version are in
                // place before any setting is read below.
                UpgradeSettings();

                // Width and Height are applied as stored, with no range check, unlike Top and Left
                // below.
                Width = CyviMex.Properties.Settings.Default.WindowWidth;
                Height = CyviMex.Properties.Settings.Default.WindowHeight;

                // Top is applied only when it lies between zero and the work-area height. With a
                // work area 1040 pixels high, a saved 1200 or -8 is ignored and the window keeps
                // its XAML position, so it cannot open above or below the visible area.
                if (0 <= CyviMex.Properties.Settings.Default.WindowTop)
                {
                    if (CyviMex.Properties.Settings.Default.WindowTop <= SystemParameters.WorkArea.Height)
                    {
                        Top = CyviMex.Properties.Settings.Default.WindowTop;
                    }
                }

                // Same rule for Left, checked against the work-area width.
                if (0 <= CyviMex.Properties.Settings.Default.WindowLeft)
                {
                    if (CyviMex.Properties.Settings.Default.WindowLeft <= SystemParameters.WorkArea.Width)
                    {
                        Left = CyviMex.Properties.Settings.Default.WindowLeft;
                    }
                }

                // If the stored value cannot be read, both the field and the setting fall back to
                // a DateTime of zero ticks, earlier than any other value. The Save at the end of
                // this method persists that reset.
                try
                {
                    NotificationLastCheckDateTime = CyviMex.Properties.Settings.Default.NotificationLastCheckDateTime;
                }
                catch
                {
                    NotificationLastCheckDateTime = new DateTime(0);

                    CyviMex.Properties.Settings.Default.NotificationLastCheckDateTime = new DateTime(0);
                }

                // An empty save directory defaults to the user's Documents folder.
                if (String.IsNullOrEmpty(CyviMex.Properties.Settings.Default.SaveDirectory))
                {
                    CyviMex.Properties.Settings.Default.SaveDirectory = KnownFolders.GetPath(KnownFolder.Documents);
                }

                // The temp directory is reset to the CyviMex folder under the system temp path
                // both when it is unset and when it points at a folder that no longer exists.
                if (String.IsNullOrEmpty(CyviMex.Properties.Settings.Default.TempDirectory))
                {
                    // GetTempPath ends with a separator, so plain concatenation gives the CyviMex
                    // folder under temp.
                    CyviMex.Properties.Settings.Default.TempDirectory = System.IO.Path.GetTempPath() + "CyviMex";
                }
                else if (!System.IO.Directory.Exists(CyviMex.Properties.Settings.Default.TempDirectory))
                {
                    CyviMex.Properties.Settings.Default.TempDirectory = System.IO.Path.GetTempPath() + "CyviMex";
                }
                // CreateDirectory makes the folder and does nothing if it already exists. Whatever
                // folder ends up here is deleted with all its contents when the window closes.
                System.IO.Directory.CreateDirectory(CyviMex.Properties.Settings.Default.TempDirectory);

                System.IO.Directory.CreateDirectory(Constants.PathAppDataFolder);



                // The flag is cleared only when FirstExecute returns without throwing; otherwise
                // it stays true and first-run work is tried again at the next start.
                // AddDefaultMyRadio is async void, so FirstExecute returns at its first await. A
                // later failure of the station lookup never reaches this catch, and the flag is
                // still cleared.
                if (CyviMex.Properties.Settings.Default.FirstExecute)
                {
                    try
                    {
                        FirstExecute();
                        CyviMex.Properties.Settings.Default.FirstExecute = false;
                    }
                    catch
                    {
                        CyviMex.Properties.Settings.Default.FirstExecute = true;
                    }
                }

                if (String.IsNullOrEmpty(CyviMex.Properties.Settings.Default.RadioCopyDirectory))
                {
                    CyviMex.Properties.Settings.Default.RadioCopyDirectory = KnownFolders.GetPath(KnownFolder.Music);
                }

                // Forced to true at every start, whatever value was saved.
                CyviMex.Properties.Settings.Default.IsOpenSubMenu = true;

                // A single Save persists every default set above. An exception earlier in this try
                // skips it, and those defaults then live only in memory for this run.
                CyviMex.Properties.Settings.Default.Save();
            }
            catch (Exception ex)
            {
                ErrorLogs.Write(ex, "InisializeSettings");
            }
        }

        /// <summary>
        /// メインウィンドウを閉じる
        /// </summary>
        public void CloseMainWindow()
        {
            try
            {
                // Stops the one-second badge timer first, so no new check starts while the window
                // is torn down.
                timerCheckNotification.Stop();

                LinePlayer.Closing();

                fullScreen.OffFullScreen();

                SaveSettings();

                // Deletes the configured temp directory recursively. Its own empty catch swallows
                // failures such as files still in use, so the settings already saved stay saved
                // and shutdown still runs.
                System.IO.DirectoryInfo di1 = new System.IO.DirectoryInfo(CyviMex.Properties.Settings.Default.TempDirectory);
                try
                {
                    di1.Delete(true);
                }
                catch
                {
                }
            }
            catch (Exception ex)
            {
            }
            finally
            {
                // The finally block makes shutdown happen even when an earlier step throws.
                Application.Current.Shutdown();
            }
        }

        private void CloseWebBrowser()
        {
        }

        /// <summary>
        /// 設定のアップグレード
        /// </summary>
        private void UpgradeSettings()
        {
            // Settings.Upgrade copies user settings from the previous application version while
            // IsUpgrade is false. Setting and saving the flag keeps it from running again.
            // Failures are ignored, and because the flag is then not saved, the upgrade is
            // attempted again at the next start.
            if (!CyviMex.Properties.Settings.Default.IsUpgrade)
            {
                try
                {
                    CyviMex.Properties.Settings.Default.Upgrade();
                    CyviMex.Properties.Settings.Default.IsUpgrade = true;
                    CyviMex.Properties.Settings.Default.Save();
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// 設定保存
        /// </summary>
        private void SaveSettings()
        {
            try
            {
                // Copies the in-memory check time back to the setting so the next start resumes
                // from it.
                CyviMex.Properties.Settings.Default.NotificationLastCheckDateTime = NotificationLastCheckDateTime;

                CyviMex.Properties.Settings.Default.Save();
            }
            catch (Exception ex)
            {
                ErrorLogs.Write(ex, "MainWindow.SaveSettings");
            }
        }

        /// <summary>
        /// 各ページの初期化
        /// </summary>
        private void InitializePages()
        {
            try
            {
                // One try covers all five constructors, so if one throws, the pages after it stay
                // null and only the exception is logged.
                HomePage = new Pages.Home();
                LibraryPage = new Pages.Library.Library();
                RadioPage = new Pages.Radio.Radio();
                SettingPage = new Pages.Settings.Settings();
                InfomationPage = new Pages.Infomation.Infomation();
            }
            catch (Exception ex)
            {
                ErrorLogs.Write(ex, "MainWindow.InitializePages");
            }

            try
            {
                // Clears GlobalMenu's back and forward history, so the first navigation from
                // GetArgs starts a fresh history.
                GlobalMenu.pageHistory.Clear();
                GlobalMenu.pageForwardHistory.Clear();
                GlobalMenu.pageNow = "";
            }
            catch (Exception ex)
            {
                ErrorLogs.Write(ex, "MainWindow.InitializePages.pageHistory");
            }
        }

        /// <summary>
        /// お知らせチェックタイマーの初期化
        /// </summary>
        private void InitializeCheckNotificationTimer()
        {
            // No SynchronizingObject is set, so Elapsed is raised every 1000 ms on a thread-pool
            // thread and the handlers must pass UI work to the Dispatcher. A check that takes
            // longer than a second can overlap the next one.
            timerCheckNotification = new System.Timers.Timer();
            timerCheckNotification.Interval = 1000;
            timerCheckNotification.Enabled = true;
            timerCheckNotification.Elapsed += CheckNotificationTimer_Elapsed;

            try
            {
                // Reads the feed once right away, on the constructing thread, so notifications
                // appear without waiting an hour for the first RSS timer tick.
                CheckNotificationRss();
            }
            catch (Exception ex)
            {
                ErrorLogs.Write(ex, "MainWindow.InitializeCheckNotificationTimer");
            }

            // RSS用
            timerCheckNotificationRss = new System.Timers.Timer();
            timerCheckNotificationRss.Interval = 3600000; // 60分毎に実行
            timerCheckNotificationRss.Enabled = true;
            // Like the badge timer, this one raises Elapsed on a thread-pool thread.
            timerCheckNotificationRss.Elapsed += CheckNotificationRssTimer_Elapsed;
        }

        private void UpdateLibraries()
        {
        }

        /// <summary>
        /// 起動時の引数を取得
        /// </summary>
        private void GetArgs()
        {
            try
            {
                // GetCommandLineArgs puts the executable path at index 0, so pairs are read from
                // index 1. For "app.exe --page radio.search --station X" the loop yields
                // page=radio.search and station=X. A final key with no value is dropped by the
                // bounds check.
                string[] args = Environment.GetCommandLineArgs();
                Dictionary<string, string> argument = new Dictionary<string, string>();

                for (int i = 1; i < args.Length; i += 2)
                {
                    if (i + 1 < args.Length)
                    {
                        // Replace strips every "--" anywhere in the key, not only a leading one.
                        // Values are kept unchanged.
                        string key = args[i].Replace("--", "");
                        // Dictionary.Add throws on a repeated key. The catch then logs it, and the
                        // rest of GetArgs, including the subscription below, is skipped.
                        argument.Add(key, args[i + 1]);
                    }
                }

                actOption(argument);

                // When no page key was given, the home page is shown.
                if (!argument.ContainsKey("page"))
                {
                    NavigatePage("home");
                }

                // Arguments from later launches arrive through App.ArgsReceived. The handler
                // brings this window to the front and applies them the same way. Pairing starts at
                // index 0 here, so the first element is read as a key.
                App.ArgsReceived += (rargs) =>
                {
                    Activate();
                    Dictionary<string, string> argument2 = new Dictionary<string, string>();
                    for (int i = 0; i < rargs.Length; i += 2)
                    {
                        if (i + 1 < rargs.Length)
                        {
                            string key = rargs[i].Replace("--", "");
                            argument2.Add(key, rargs[i + 1]);
                        }
                    }

                    actOption(argument2);
                };
            }
            catch (Exception ex)
            {
                ErrorLogs.Write(ex, "MainWindow.GetArgs");
            }
        }

        private void actOption(Dictionary<string, string> argument)
        {
            try
            {
                string page = "";
                string station = "";
                string action = "";

                foreach (KeyValuePair<string, string> keyValues in argument)
                {
                    // A page key sets the target directly. A station key forces "radio.search" and
                    // keeps the station id. An action key is passed through. Entries with empty
                    // values are ignored. When both page and station are present, the one
                    // enumerated later decides the page.
                    if (keyValues.Key == "page" && !String.IsNullOrEmpty(keyValues.Value))
                    {
                        page = keyValues.Value;
                    }
                    if (keyValues.Key == "station" && !String.IsNullOrEmpty(keyValues.Value))
                    {
                        page = "radio.search";
                        station = keyValues.Value;
                    }
                    if (keyValues.Key == "action" && !String.IsNullOrEmpty(keyValues.Value))
                    {
                        action = keyValues.Value;
                    }
                }

                // Navigation happens only when some key produced a page name; otherwise this
                // method does nothing.
                if (!String.IsNullOrEmpty(page))
                {
                    NavigateStartPage(page, station, action);
                }
            }
            catch (Exception ex)
            {
                ErrorLogs.Write(ex, "MainWindow.actOption");
            }
        }

        public void NavigateStartPage(string page, string station = null, string action = null)
        {
            // A null or empty name returns without navigating.
            if (string.IsNullOrEmpty(page))
            {
                return;
            }

            try
            {
                string pageName = "home";
                string subPage = "";

                // Splits on dots: "radio.search" gives pageName "radio" and subPage "search".
                // "settings" gives subPage "", which still counts as non-null in NavigatePage.
                // Parts after the second are ignored.
                string[] pageSplit = page.Split('.');

                if (pageSplit[0] != null)
                {
                    pageName = pageSplit[0].ToString();
                }

                if (pageSplit.Length >= 2)
                {
                    subPage = pageSplit[1].ToString();
                }

                NavigatePage(pageName, subPage, station, action);
            }
            catch (Exception ex)
            {
                ErrorLogs.Write(ex, "MainWindow.NavigateStartPage");
            }
        }

        /// <summary>
        /// ページ遷移
        /// </summary>
        /// <param name="pageName"></param>
        /// <param name="subPage"></param>
        /// <param name="station"></param>
        /// <param name="action"></param>
        public async void NavigatePage(string pageName, string subPage = null, string station = null, string action = null)
        {
            try
            {
                // ToLower makes section matching case-insensitive, and a null pageName throws here
                // and is only logged. Each case navigates MainContentFrame, sets the player's
                // PanelBackground resource, and then either delegates to the section's own
                // sub-page navigation or records history from the title of the section's current
                // inner page.
                switch (pageName.ToLower())
                {
                    case "home":
                        // Home reassigns the WebView source on every visit, so its web content is
                        // requested again each time.
                        HomePage.WebView_Home.Source = new Uri("https://home.example/cl-home-cyvimex/");
                        MainContentFrame.Navigate(HomePage);
                        GlobalMenu.AddPageHistory("home");
                        LinePlayer.Resources["PanelBackground"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFDCD063"));
                        break;

                    case "radio":
                        MainContentFrame.Navigate(RadioPage);
                        LinePlayer.Resources["PanelBackground"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString(CyviMex.Properties.Settings.Default.ThemeBackgroundColorRadio));
                        // A non-null subPage, including the empty string that NavigateStartPage
                        // passes, goes to NavigateSubPage together with the station and action.
                        // Only a null subPage records history here, for example "radio.search"
                        // when the inner frame's page has the title search.
                        if (subPage != null)
                        {
                            // NavigatePage is async void, so its caller resumes at this await and
                            // cannot tell when the radio sub-page finishes. Exceptions raised
                            // after the await still land in this method's catch.
                            await RadioPage.NavigateSubPage(subPage, station, action);
                        }
                        else
                        {
                            GlobalMenu.AddPageHistory("radio." + ((Page)RadioPage.RadioContentFrame.Content).Title);
                        }
                        break;

                    case "library":
                        MainContentFrame.Navigate(RadioPage);
                        LinePlayer.Resources["PanelBackground"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString(CyviMex.Properties.Settings.Default.ThemeBackgroundColorRadio));
                        if (subPage != null)
                        {
                            await RadioPage.NavigateSubPage("libraryradio", null, null);
                        }
                        else
                        {
                            GlobalMenu.AddPageHistory("radio." + ((Page)RadioPage.RadioContentFrame.Content).Title);
                        }
                        break;

                    case "settings":
                        MainContentFrame.Navigate(SettingPage);
                        LinePlayer.Resources["PanelBackground"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString(CyviMex.Properties.Settings.Default.ThemeBackgroundColorSetting));
                        if (subPage != null)
                        {
                            // The settings sub-page navigation is called synchronously, with no
                            // station or action.
                            SettingPage.NavigateSubPage(subPage);
                        }
                        else
                        {
                            GlobalMenu.AddPageHistory("settings." + ((Page)SettingPage.SettingContentFrame.Content).Title);
                        }
                        break;

                    case "infomation":
                        MainContentFrame.Navigate(InfomationPage);
                        LinePlayer.Resources["PanelBackground"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString(CyviMex.Properties.Settings.Default.ThemeBackgroundColorInfo));
                        if (subPage != null)
                        {
                            InfomationPage.NavigateSubPage(subPage);
                        }
                        else
                        {
                            GlobalMenu.AddPageHistory("infomation." + ((Page)InfomationPage.InfomationContentFrame.Content).Title);
                        }
                        break;

                    default:
                        // Unrecognized names fall back to the home page without resetting the
                        // WebView source.
                        MainContentFrame.Navigate(HomePage);
                        GlobalMenu.AddPageHistory("home");
                        LinePlayer.Resources["PanelBackground"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFDCD063"));
                        break;
                }
            }
            catch (Exception ex)
            {
                ErrorLogs.Write(ex, "MainWindow.NavigatePager");
            }
        }

        /// <summary>
        /// アプリ内リンクの処理
        /// </summary>
        /// <param name="type"></param>
        /// <param name="value"></param>
        public void NotificationAct(string type, string value)
        {
            // The type selects the action, and unknown types are ignored.
            switch (type)
            {
                case "page":
                    NavigateStartPage(value);
                    break;

                case "web":
                    if (!String.IsNullOrEmpty(value))
                    {
                        try
                        {
                            // Process.Start with a single string lets the shell open the value
                            // with its associated program, so a URL opens in the default browser.
                            Process.Start(value);
                        }
                        catch (Exception ex)
                        {
                            ErrorLogs.Write(ex, "NotificationAct.Web");
                        }
                    }
                    break;

                case "folder":
                    try
                    {
                        // Quotes are stripped from the path and the whole path is then wrapped in
                        // quotes, so a path with spaces stays one argument to /select, which opens
                        // Explorer with that item selected. A null value becomes an empty path.
                        Process.Start("EXPLORER.EXE", "/select, \"" + (value ?? "").Replace("\"", "") + "\"");
                    }
                    catch (Exception ex)
                    {
                        ErrorLogs.Write(ex, "NotificationAct.Folder");
                    }
                    break;
            }
        }

        /// <summary>
        /// 新規お知らせを確認
        /// </summary>
        public void CheckNotifications()
        {
            int newNotificationCnt;
            // The empty catch swallows every exception, including one from Invoke, so on failure
            // the badge keeps its last state.
            try
            {
                // Runs on a timer thread. Counting happens off the UI thread, and only the badge
                // update is marshaled through Dispatcher.Invoke, because WPF elements may only be
                // touched from the thread that owns them.
                Notification notification = new Notification();
                newNotificationCnt = notification.GetCountNewNotification(NotificationLastCheckDateTime);

                this.Dispatcher.Invoke(new Action(() =>
                {
                    // A positive count shows the "on" image with the number. Zero shows the "off"
                    // image and clears the text.
                    if (newNotificationCnt > 0)
                    {
                        GlobalMenu.NotificationButtonImage.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(@"pack://application:,,,/CyviMex;component/Images/notification/notifi_on.png", UriKind.RelativeOrAbsolute));
                        GlobalMenu.NotificationButtonCountText.Text = newNotificationCnt.ToString();
                    }
                    else
                    {
                        GlobalMenu.NotificationButtonImage.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(@"pack://application:,,,/CyviMex;component/Images/notification/notifi_off.png", UriKind.RelativeOrAbsolute));
                        GlobalMenu.NotificationButtonCountText.Text = "";
                    }
                }));
            }
            catch
            {
            }
        }

        /// <summary>
        /// RSSでお知らせを確認
        /// </summary>
        public void CheckNotificationRss()
        {
            System.ServiceModel.Syndication.SyndicationFeed feed = null;
            try
            {
                // A null feed skips all processing. Exceptions from the fetch are logged by the
                // outer catch.
                feed = Rss.Get(Constants.UrlNotificationRss);

                if (feed != null)
                {
                    DateTime lastAdded = CyviMex.Properties.Settings.Default.LastDatetimeAddedNotificationRss;
                    foreach (System.ServiceModel.Syndication.SyndicationItem item in feed.Items)
                    {
                        // Only the DateTime part of PublishDate is used, and its offset is
                        // ignored.
                        DateTime pubDate = item.PublishDate.DateTime;

                        // The threshold is the stored setting as it was before this pass, so
                        // every newer item is added whatever the feed order. The stored stamp
                        // moves to the newest added item.
                        if (pubDate > lastAdded)
                        {
                            NotificationItem notificationItem = new NotificationItem();
                            // Each new feed item is stored as an unread, non-important
                            // notification with a web action.
                            notificationItem.title = "お知らせ";
                            notificationItem.msg = item.Title.Text;
                            notificationItem.imgtype = "infomation";

                            notificationItem.acttype = "web";
                            if (item.Links.Count > 0)
                            {
                                // Only the path of the feed link is kept, and UrlCyviMexWeb
                                // replaces its host. A link whose path is /news/12 becomes
                                // UrlCyviMexWeb followed by /news/12.
                                notificationItem.actvalue = Constants.UrlCyviMexWeb + item.Links[0].Uri.AbsolutePath;
                            }
                            else
                            {
                                // When the item carries no link, the action opens the general
                                // notification page.
                                notificationItem.actvalue = Constants.UrlNotificationWeb;
                            }

                            notificationItem.isRead = false;
                            notificationItem.isImportant = false;


                            Notification notification = new Notification();
                            try
                            {
                                // A failed Add is only logged. The stamp below still advances, so
                                // that item is not retried on later passes.
                                notification.Add(notificationItem);
                            }
                            catch (Exception ex)
                            {
                                ErrorLogs.Write(ex, "MainWindow.CheckNotificationRss.notification.Add");
                            }

                            // Example: with the stored stamp at T0 and a feed listing T2 then T1,
                            // both items pass the check. After T2 the stored stamp becomes T2, and
                            // T1 does not lower it.
                            if (pubDate > CyviMex.Properties.Settings.Default.LastDatetimeAddedNotificationRss)
                            {
                                CyviMex.Properties.Settings.Default.LastDatetimeAddedNotificationRss = pubDate;
                            }
                            // Saving after each added item keeps the progress so far if a later
                            // item throws.
                            CyviMex.Properties.Settings.Default.Save();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLogs.Write(ex, "MainWindow.CheckNotificationRss");
            }
        }

        /// <summary>
        /// 初回起動時に行う処理
        /// </summary>
        private void FirstExecute()
        {
            // AddDefaultMyRadio is async void, so this call returns at its first await, and its
            // failures are handled inside it.
            AddDefaultMyRadio();
        }

        /// <summary>
        /// 初回起動時に行う処理（マイラジオの初期化）
        /// </summary>
        private async void AddDefaultMyRadio()
        {
            try
            {
                // Each station is stored as one string of five ":::"-separated parts: service,
                // area, id, name and image. Radiru entries use area "tokyo" and an empty image.
                System.Collections.Specialized.StringCollection favRadioStation = new System.Collections.Specialized.StringCollection();

                RadiruInfo radiruInfo = new RadiruInfo();
                foreach (var info in radiruInfo.getRadiruStationInfo(new ListAreaInfo("tokyo", "東京")))
                {
                    favRadioStation.Add(info.Service + ":::tokyo:::" + info.Id + ":::" + info.Name + ":::");
                }

                RadikoInfo radikoInfo = new RadikoInfo();
                // The Radiko area comes from one request, and the station list for that area from
                // a second request.
                var ariaInfo = await radikoInfo.getRadikoAriaInfo();

                var radikoInfos = await radikoInfo.getRadikoStationInfo(ariaInfo.Id);
                // ID, Name and Image are parallel arrays read with the same index, so Name and
                // Image need at least as many entries as ID.
                for (int i = 0; i < radikoInfos.ID.Length; i++)
                {
                    favRadioStation.Add(radikoInfos.Service.ToString() + ":::" + radikoInfos.AriaCode.ToString() + ":::" + radikoInfos.ID[i].ToString() + ":::" + radikoInfos.Name[i].ToString() + ":::" + radikoInfos.Image[i].ToString());
                }

                // FavRadioStation is replaced only after both lookups succeed. On any failure
                // nothing is stored and a message asks the user to check the internet connection.
                CyviMex.Properties.Settings.Default.FavRadioStation = favRadioStation;
                CyviMex.Properties.Settings.Default.Save();


                // Reloads the radio page so it shows the newly stored list.
                RadioPage.ReloadFavRadioStation();
            }
            catch
            {
                ErrorMessage.Show("ラジオ局情報が取得できずマイラジオの初期登録に失敗しました。\nインターネット通信が可能な状態かご確認ください。");
            }
        }

        /// <summary>
        /// 表示ページ名を取得
        /// </summary>
        /// <param name="pageName"></param>
        /// <returns></returns>
        public string GetPageShowing(string pageName = "")
        {
            // An empty name means the name is derived from the frame: the lowercased title of the
            // top-level page selects the section, and the inner frame's current page title is
            // appended unchanged, for example "radio.search". Any exception, such as an empty
            // frame, yields "home".
            if (String.IsNullOrEmpty(pageName))
            {
                try
                {
                    switch (((Page)MainContentFrame.Content).Title.ToLower())
                    {
                        case "home":
                            pageName = "home";
                            break;

                        case "radio":
                            pageName = "radio";
                            var radio = (Page)RadioPage.RadioContentFrame.Content;
                            pageName = "radio" + "." + radio.Title;
                            break;

                        case "library":
                            var library = (Page)LibraryPage.LibraryContentFrame.Content;
                            pageName = "library" + "." + library.Title;
                            break;

                        case "settings":
                            var setting = (Page)SettingPage.SettingContentFrame.Content;
                            pageName = "settings" + "." + setting.Title;
                            break;

                        case "infomation":
                            var information = (Page)InfomationPage.InfomationContentFrame.Content;
                            pageName = "infomation" + "." + information.Title;
                            break;

                        default:
                            pageName = "home";
                            break;
                    }
                }
                catch (Exception ex)
                {
                    ErrorLogs.Write(ex, "MainWindows.GetPageShowing");
                    pageName = "home";
                }
            }

            // A passed-in name and a derived one are both stored in pageNow.
            pageNow = pageName;

            return pageName;
        }



        /// <summary>
        /// タスクトレイに表示
        /// </summary>
        /// <param name="show"></param>
        private void ShowTaskTrayIcon(bool show)
        {
            // Showing moves the window out of the taskbar only when EnableTaskTrayIcon is set;
            // otherwise a minimized window stays in the taskbar. Hiding always restores the
            // taskbar entry.
            if (show)
            {
                if (CyviMex.Properties.Settings.Default.EnableTaskTrayIcon)
                {
                    ShowInTaskbar = false;
                    _notifyIcon.Visible = true;
                }
            }
            else
            {
                ShowInTaskbar = true;
                _notifyIcon.Visible = false;
            }
        }

        private void MainContentFrame_Navigated(object sender, System.Windows.Navigation.NavigationEventArgs e)
        {
            var targetPage = e.Content;

            try
            {
                // Refreshes pageNow after every completed navigation of the main frame.
                GetPageShowing();
            }
            catch (Exception ex)
            {
                ErrorLogs.Write(ex, "MainWindows.MainContentFrame_Navigated");
            }
        }

        private void IniTaskTrayIcon()
        {
            // タスクトレイアイコン
            var contextMenu = new System.Windows.Forms.ContextMenuStrip();
            new System.Windows.Forms.NotifyIcon();
            // The tray icon image is read from the embedded .ico resource through a pack URI.
            Stream iconStream = Application.GetResourceStream(new Uri(@"pack://application:,,,/CyviMex;component/Images/CyviMex.ico")).Stream;

            _notifyIcon = new System.Windows.Forms.NotifyIcon();
            _notifyIcon.Text = "らじれこ";
            _notifyIcon.Icon = new System.Drawing.Icon(iconStream);

            var windowMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            windowMenuItem.Text = "らじれこを表示";
            // The "show" item restores the window from the tray and brings it to the front.
            // Exceptions are ignored.
            windowMenuItem.Click += (s, e) =>
            {
                try
                {
                    this.WindowState = WindowState.Normal;
                    this.Activate();
                }
                catch
                {
                }
            };

            var exitMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            exitMenuItem.Text = "らじれこを終了";
            exitMenuItem.Click += (s, e) =>
            {
                try
                {
                    // Disposing the icon first removes it from the tray before the application
                    // shuts down.
                    _notifyIcon.Dispose();
                    Application.Current.Shutdown();
                }
                catch
                {
                }
            };

            contextMenu.Items.Add(windowMenuItem);
            contextMenu.Items.Add(exitMenuItem);

            _notifyIcon.ContextMenuStrip = contextMenu;

            // A left click restores and activates the window. A right click opens the context menu
            // attached above.
            _notifyIcon.MouseClick += (s, e) =>
            {
                try
                {
                    if (e.Button == System.Windows.Forms.MouseButtons.Left)
                    {
                        this.WindowState = WindowState.Normal;
                        this.Activate();
                    }
                }
                catch
                {
                }
            };
        }

        private async void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            try
            {
                // Same teardown as CloseMainWindow, but under a single try: if one step throws,
                // the later steps, including the temp deletion, are skipped silently.
                timerCheckNotification.Stop();

                LinePlayer.Closing();

                fullScreen.OffFullScreen();

                SaveSettings();

                System.IO.DirectoryInfo di1 = new System.IO.DirectoryInfo(CyviMex.Properties.Settings.Default.TempDirectory);
                di1.Delete(true);

                CloseWebBrowser();
            }
            catch
            {
            }
            await Task.Delay(1000);
        }

        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Size is recorded only in the Normal state, so a maximized or minimized size never
            // replaces the restored size. It is saved on every change.
            if (WindowState == WindowState.Normal)
            {
                try
                {
                    CyviMex.Properties.Settings.Default.WindowWidth = e.NewSize.Width;
                    CyviMex.Properties.Settings.Default.WindowHeight = e.NewSize.Height;
                    CyviMex.Properties.Settings.Default.Save();
                }
                catch (Exception ex)
                {
                    ErrorLogs.Write(ex, "MainWindow.Window_SizeChanged");
                }
            }
        }

        private void Window_LocationChanged(object sender, EventArgs e)
        {
            try
            {
                // Position is saved on every move. Negative values, or values beyond the work
                // area, are rejected by the range check at the next start.
                CyviMex.Properties.Settings.Default.WindowTop = Top;
                CyviMex.Properties.Settings.Default.WindowLeft = Left;
                CyviMex.Properties.Settings.Default.Save();
            }
            catch (Exception ex)
            {
                ErrorLogs.Write(ex, "MainWindow.Window_LocationChanged");
            }
        }

        private void Window_StateChanged(object sender, EventArgs e)
        {
            try
            {
                // The tray icon is hidden first and shown again only for Minimized, so every other
                // state puts the window back on the taskbar.
                ShowTaskTrayIcon(false);

                switch (this.WindowState)
                {
                    case WindowState.Minimized:
                        ShowTaskTrayIcon(true);
                        break;

                    case WindowState.Normal:
                        // The border is 1 in the Normal state and 7 when maximized.
                        this.BorderThickness = new Thickness(1);
                        break;

                    case WindowState.Maximized:
                        this.BorderThickness = new Thickness(7);
                        break;
                }
            }
            catch (Exception ex)
            {
                ErrorLogs.Write(ex, "MainWindow.Window_StateChanged");
            }
        }

        private void CheckNotificationTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            try
            {
                CheckNotifications();
            }
            catch (Exception ex)
            {
                ErrorLogs.Write(ex, "MainWindow.CheckNotificationTimer_Elapsed");
            }
        }

        private void CheckNotificationRssTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            try
            {
                // Runs hourly on a thread-pool thread. CheckNotificationRss touches settings and
                // the notification store but no UI element, so it is called without the
                // Dispatcher.
                CheckNotificationRss();
            }
            catch (Exception ex)
            {
                ErrorLogs.Write(ex, "MainWindow.CheckNotificationRssTimer_Elapsed");
            }
        }
    }
}
