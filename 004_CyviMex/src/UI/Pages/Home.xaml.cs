/*
 * Code-behind for a WPF page that hosts a WebView2 control showing a fixed remote home page. Its
 * buttons send the user to other sections through the main window, open the report address in an
 * external program, or call the Sns share helpers. The constructor builds the XAML tree and then
 * starts the WebView2 setup without awaiting it, so the page can appear before the web content
 * loads. WebView2 navigation events switch an indeterminate progress bar on and off, and each load
 * of the page reports its type name to WebAnalytics.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Web;
using Microsoft.Web.WebView2.Core;
using CyviMex.Common;

namespace CyviMex.UI.Pages
{
    /// <summary>
    /// Home.xaml の相互作用ロジック
    /// </summary>
    public partial class Home : System.Windows.Controls.Page
    {
        /// <summary>
        /// Taken once, when the instance is created, from the application's current main window;
        /// every handler here expects it to be a MainWindow and uses it directly.
        /// </summary>
        MainWindow mainWindow = System.Windows.Application.Current.MainWindow as MainWindow;

        private string uriReport = "https://vendor.example/report/";

        public Home()
        {
            InitializeComponent();

            // WebView2の設定
            InitializeWebView2();
        }

        /// <summary>
        /// async void started from the constructor: a failure to create the environment is
        /// logged here, and Source is set only after the core is ready.
        /// </summary>
        private async void InitializeWebView2()
        {
            try
            {
                // A null browser folder selects the installed WebView2 runtime, and the main
                // window's cache folder becomes the user data folder for this control.
                CoreWebView2Environment env = await CoreWebView2Environment.CreateAsync(null, mainWindow.CacheFolderPath);
                // This must finish before Source is assigned, because setting Source first makes
                // the control initialize itself with a default environment instead of the one
                // created above.
                await WebView_Home.EnsureCoreWebView2Async(env);
                WebView_Home.Source = new Uri("https://vendor.example/cl-home-cyvimex/");
            }
            catch (Exception e1)
            {
                ErrorLogs.Write(e1, "Home.InitializeWebView2");
            }
        }

        /// <summary>
        /// ラジオページに移動
        /// </summary>
        private void RadioButton_Click(object sender, RoutedEventArgs e)
        {
            // The destination keys used here are the same strings GlobalMenu passes for the same
            // sections.
            mainWindow.NavigatePage("radio");
        }
        /// <summary>
        /// 設定ページに移動
        /// </summary>
        private void SettingButton_Click(object sender, RoutedEventArgs e)
        {
            mainWindow.NavigatePage("settings");
        }
        /// <summary>
        /// 画像配信ページに移動
        /// </summary>
        private void VideoButton_Click(object sender, RoutedEventArgs e)
        {
            mainWindow.NavigatePage("video");
        }
        /// <summary>
        /// お気に入り番組ページに移動
        /// </summary>
        private void LibraryButton_Click(object sender, RoutedEventArgs e)
        {
            mainWindow.NavigatePage("library");
        }
        /// <summary>
        /// インフォメーションページに移動
        /// </summary>
        private void InfomationButton_Click(object sender, RoutedEventArgs e)
        {
            mainWindow.NavigatePage("infomation");
        }
        /// <summary>
        /// 不具合報告
        /// </summary>
        private void ReportButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Passes the report address to Process.Start so it opens outside the app. Any
                // failure is logged and shown to the user as a message, so the exception does not
                // leave the click handler.
                System.Diagnostics.Process.Start(this.uriReport);
            }
            catch (Exception e1)
            {
                ErrorLogs.Write(e1,"Home.ReportButton_Clicke");
                ErrorMessage.Show("Webブラウザが開けませんでした");
            }

        }
        private void TwitterButton_Click(object sender, RoutedEventArgs e)
        {
            Sns.OpenTwitter();
        }
        private void LineButton_Click(object sender, RoutedEventArgs e)
        {
            Sns.OpenLineGood();
        }
        private void FaceBookButton_Click(object sender, RoutedEventArgs e)
        {
            Sns.OpenFaceBookShare();
        }

        private void WebView_Home_NavigationStarting(object sender, CoreWebView2NavigationStartingEventArgs e)
        {
            // Runs the change through the page's dispatcher so the progress bar is only touched on
            // its owning thread; it stays indeterminate until NavigationCompleted clears it.
            this.Dispatcher.Invoke((Action)delegate () //UIスレッド
            {
                try
                {
                    LoadingProgressBar.IsIndeterminate = true;
                }
                catch (Exception e1) { ErrorLogs.Write(e1, "CyviMex.UI.Pages.Video.VideoSearchChromium.WebBrowserLoadingStateChanged"); }
            });

        }

        private void WebView_Home_NavigationCompleted(object sender, CoreWebView2NavigationCompletedEventArgs e)
        {
            this.Dispatcher.Invoke((Action)delegate () //UIスレッド
            {
                try
                {
                    LoadingProgressBar.IsIndeterminate = false;
                }
                catch (Exception e1) { ErrorLogs.Write(e1, "CyviMex.UI.Pages.Video.VideoSearchChromium.WebBrowserLoadingStateChanged"); }
            });

        }

        // Pageロード後の処理
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // Sends the runtime type name, here "Home", with the main window's physicalAddress
            // value, so every load of the page, including a revisit, sends another report.
            WebAnalytics.Send(this.GetType().Name, mainWindow.physicalAddress);
        }
        // Pageアンロード後の処理
        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
        }
    }

}
