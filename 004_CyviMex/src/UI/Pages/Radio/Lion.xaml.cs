/*
 * Hosts a WebView2 browser page with home, back, forward, reload and address-bar navigation, plus
 * a toggle that records system sound through the SoundCapture page. The constructor starts
 * InitializeWebView2 without awaiting it. That method creates the browser environment in the main
 * window's cache folder, subscribes to SourceChanged and DocumentTitleChanged, then opens the home
 * page. Because setup finishes later, the button handlers check that CoreWebView2 exists before
 * using it. The title field is shared state: DocumentTitleChanged keeps it current, and starting a
 * recording passes it on as the recording title.
 */
using System;
using System.IO;
using System.ComponentModel;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using CyviMex.Common;
using Microsoft.Win32.TaskScheduler;
using Task = Microsoft.Win32.TaskScheduler.Task;
using DataObject = System.Windows.DataObject;
using CyviMex.Radio;
using WinForms = System.Windows.Forms;
using HtmlAgilityPack;
using Microsoft.Web.WebView2.Core;


namespace CyviMex.UI.Pages.Radio {
    public partial class Lion {
        /// <summary>
        /// Every handler dereferences this, so it is null only if the application's main window is
        /// not a MainWindow.
        /// </summary>
        private readonly MainWindow mainWindow = Application.Current.MainWindow as MainWindow;
        private string urlHome = "https://soundsite.example/lion/";
        /// <summary>
        /// Used as the recording title if recording starts before any page has reported a document
        /// title.
        /// </summary>
        private string title = "サウンドブラウザー";

        public Lion() {
            InitializeComponent();
            // This call is async void, so the constructor returns before WebView2 is ready.
            InitializeWebView2();
        }

        /// <summary>
        /// WebView2の初期化
        /// </summary>
        private async void InitializeWebView2() {
            // Cookies and cache for this browser are stored under the main window's cache folder
            // path.
            CoreWebView2Environment env = await CoreWebView2Environment.CreateAsync(userDataFolder: mainWindow.CacheFolderPath);
            await WebView_Lion.EnsureCoreWebView2Async(env);

            // ナビゲーションイベントを追加
            WebView_Lion.CoreWebView2.SourceChanged += CoreWebView2_SourceChanged;
            WebView_Lion.CoreWebView2.DocumentTitleChanged += CoreWebView2_DocumentTitleChanged;
            // Source is set only after both handlers are attached, so the first load of the home
            // page already raises them.
            WebView_Lion.Source = new Uri(urlHome);
        }

        /// <summary>
        /// Setting IsChecked raises the Checked or Unchecked handler, but StartSoundCapture and
        /// StopSoundCapture check the recording state first, so syncing does not start a second
        /// capture.
        /// </summary>
        public void SetSoundCaptureRecordingButton() {
            if (mainWindow.RadioPage.IsSoundCaptureRacording()) {
                RecordingButton.IsChecked = true;
            } else {
                RecordingButton.IsChecked = false;
            }
        }

        /// <summary>
        /// Downloads the page synchronously and scans every REF tag for a quoted HREF. It returns
        /// the first value that is an absolute URI with the mms scheme or an .mp3 extension. It
        /// returns an empty string for empty input or a WebException; other exceptions propagate.
        /// </summary>
        private string getMmsUrl(string url) {
            if (!String.IsNullOrEmpty(url)) {
                try {
                    WebClient wc = new WebClient();
                    string html = wc.DownloadString(url);
                    // The lazy group captures the text between the first pair of double quotes
                    // after HREF=.
                    string pattern = @"<REF.*?HREF.*?=.*?""(.*?)"".*?>";
                    Regex reg = new Regex(pattern, RegexOptions.Multiline | RegexOptions.IgnoreCase);
                    MatchCollection matches = reg.Matches(html);
                    string murl = "";
                    foreach (Match match in matches) {
                        murl = match.Groups[1].ToString().Trim();
                        if (!string.IsNullOrEmpty(murl)) {
                            string ext = System.IO.Path.GetExtension(murl);
                            Uri uri;
                            if (Uri.TryCreate(murl, UriKind.Absolute, out uri)) {
                                if (uri.Scheme == "mms" || ext==".mp3") {
                                    return murl;
                                }
                            }
                        }
                    }
                    // When no value qualifies, this is the trimmed value from the last match, not
                    // the first, and it may be empty.
                    return murl;
                } catch (WebException e) {
                    Console.WriteLine(e.Message);
                }
            }
            return "";
        }

        /// <summary>
        /// ナビゲーション開始時
        /// </summary>
        private void WebView_Lion_NavigationStarting(object sender, CoreWebView2NavigationStartingEventArgs e) {
            // Invoke runs the button and progress-bar updates on the UI thread.
            this.Dispatcher.Invoke(() =>
            {
                RefreshButton.IsEnabled = true;
                if (WebView_Lion.CanGoBack) {
                    BackButton.IsEnabled = true;
                } else {
                    BackButton.IsEnabled = false;
                }
                if (WebView_Lion.CanGoForward) {
                    ForwardButton.IsEnabled = true;
                } else {
                    ForwardButton.IsEnabled = false;
                }
                // The progress bar stays indeterminate until NavigationCompleted clears it.
                LoadingProgressBar.IsIndeterminate = true;
            });
        }

        /// <summary>
        /// ナビゲーション完了時
        /// </summary>
        private void WebView_Lion_NavigationCompleted(object sender, CoreWebView2NavigationCompletedEventArgs e) {
            this.Dispatcher.Invoke(() =>
            {
                RefreshButton.IsEnabled = true;
                if (WebView_Lion.CanGoBack) {
                    BackButton.IsEnabled = true;
                } else {
                    BackButton.IsEnabled = false;
                }
                if (WebView_Lion.CanGoForward) {
                    ForwardButton.IsEnabled = true;
                } else {
                    ForwardButton.IsEnabled = false;
                }
                LoadingProgressBar.IsIndeterminate = false;
            });
        }

        private void Dispatcher_ShutdownStarted(object sender, System.EventArgs e) {
        }

        private void HomeButton_Click(object sender, RoutedEventArgs e) {
            // CoreWebView2 stays null until the async initialisation finishes, so clicks before
            // that do nothing.
            if (WebView_Lion != null && WebView_Lion.CoreWebView2 != null) {
                WebView_Lion.CoreWebView2.Navigate(urlHome);
            }
        }

        private void BackButton_Click(object sender, RoutedEventArgs e) {
            if (WebView_Lion != null && WebView_Lion.CoreWebView2 != null) {
                if (WebView_Lion.CoreWebView2.CanGoBack) {
                    WebView_Lion.CoreWebView2.GoBack();
                }
            }
        }

        private void ForwardButton_Click(object sender, RoutedEventArgs e) {
            if (WebView_Lion != null && WebView_Lion.CoreWebView2 != null) {
                if (WebView_Lion.CoreWebView2.CanGoForward) {
                    WebView_Lion.CoreWebView2.GoForward();
                }
            }
        }

        private void RefreshButton_Click(object sender, RoutedEventArgs e) {
            if (WebView_Lion != null && WebView_Lion.CoreWebView2 != null) {
                WebView_Lion.CoreWebView2.Reload();
            }
        }

        private void UrlTextBox_KeyDown(object sender, KeyEventArgs e) {
            if (e.Key == Key.Return) {
                if (WebView_Lion != null && WebView_Lion.CoreWebView2 != null) {
                    try {
                        // Navigate throws for text that is not a valid absolute URI. For example,
                        // typing radio lands in the catch and becomes a web search for radio.
                        WebView_Lion.CoreWebView2.Navigate(UrlTextBox.Text);
                    } catch {
                        WebView_Lion.CoreWebView2.Navigate("https://www.google.com/search?hl=ja&q=" + Uri.EscapeDataString(UrlTextBox.Text ?? ""));
                    }
                }
            }
        }

        /// <summary>
        /// 録音ボタンクリック時の処理
        /// </summary>
        private void RecordingButton_Checked(object sender, RoutedEventArgs e) {
            // Starts capture with the current page title, which DocumentTitleChanged keeps
            // updated.
            mainWindow.RadioPage.SoundCapturePage.StartSoundCapture(title);
            RecordingButton.ToolTip = "録音中";
        }

        private void RecordingButton_Unchecked(object sender, RoutedEventArgs e) {
            mainWindow.RadioPage.SoundCapturePage.StopSoundCapture();
            RecordingButton.ToolTip = "録音する";
        }

        /// <summary>
        /// エラーメッセージを閉じる
        /// </summary>
        private void BrowserNotificationCloseButton_Click(object sender, RoutedEventArgs e) {
            BrowserNotificationPanel.Visibility = System.Windows.Visibility.Collapsed;
        }

        private void Page_Loaded(object sender, RoutedEventArgs e) {
            // Reports this page's type name and the main window's physicalAddress each time the
            // page loads.
            WebAnalytics.Send(GetType().Name, mainWindow.physicalAddress);
        }

        /// <summary>
        /// 対象サイトがダウンしていたらエラーを表示する
        /// </summary>
        private void CoreWebView2_SourceChanged(object sender, CoreWebView2SourceChangedEventArgs e) {
            // Reachability is tested against the home URL on every source change, not against the
            // new address.
            if (NetworkAvailabe.IsInternetConnected(urlHome)) {
                this.Dispatcher.Invoke(() =>
                {
                    // The text box is rewritten only when it differs from the browser's current
                    // address.
                    if (UrlTextBox.Text!=WebView_Lion.Source.ToString()) {
                        UrlTextBox.Text = WebView_Lion.Source.ToString();
                    }
                });
            } else {
                this.Dispatcher.Invoke(() =>
                {
                    // The message says there is no internet connection or the server is not
                    // responding.
                    Run run = new Run("インターネット接続が無い、もしくはサーバーの応答がありません");
                    BrowserNotificationText.Inlines.Clear();
                    BrowserNotificationText.Inlines.Add(run);
                    BrowserNotificationPanel.Visibility = System.Windows.Visibility.Visible;
                });
            }
        }

        /// <summary>
        /// タイトルが変更したタイミングでタイトルを更新
        /// </summary>
        private void CoreWebView2_DocumentTitleChanged(object sender, object e) {
            // Cached so that a recording started later uses the latest page title.
            title = WebView_Lion.CoreWebView2.DocumentTitle;
        }
    }
}
