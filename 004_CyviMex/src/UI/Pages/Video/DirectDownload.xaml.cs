/*
 * Shows a newest-first list of video entries with alternating row shading, a collapsible login
 * panel, buttons that mark every entry for video or music download, and buttons that open help
 * pages. AddVideoAsync runs AddVideo on a thread-pool task. AddVideo marshals each insert back to
 * the UI thread, then re-shades the rows and updates the bulk-download panel. The Id and password
 * boxes feed GetVideo from both the button and the Return key. Page_Loaded focuses the scroll
 * viewer and reports the page name to WebAnalytics.
 */
using CyviMex.Common;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace CyviMex.UI.Pages.Video
{
    ///<summary>
    ///Interaction logic for DirectDownload.xaml
    ///</summary>

    public partial class DirectDownload : Page
    {
        #region CONST&VALUES
        /// <summary>
        /// Taken once at construction from the application's main window; the "as" cast leaves it
        /// null if that window is not a MainWindow, and Page_Loaded dereferences it.
        /// </summary>
        private MainWindow mainWindow = System.Windows.Application.Current.MainWindow as MainWindow;
        /// <summary>
        /// Starts false, so the first click on the login switch shows the panel.
        /// </summary>
        private bool showLoginPanel = false;
        #endregion
        #region EVENT
        #endregion


        public DirectDownload()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Returns to the caller at the await, so AddVideo's blocking Dispatcher.Invoke calls run
        /// off the UI thread.
        /// </summary>
        public async void AddVideoAsync(List<VideoInfos> videoinfosList)
        {
            await System.Threading.Tasks.Task.Run(() => { AddVideo(videoinfosList); });
        }
        #region 
        /// <summary>
        /// Each Invoke blocks until the UI thread has inserted the entry, so SetRowColor sees the
        /// previous insert at index 0. Called directly on the UI thread, the Invoke calls simply
        /// run inline.
        /// </summary>
        public void AddVideo(List<VideoInfos> videoinfosList)
        {
            foreach (var videoinfos in videoinfosList)
            {
                // Entries go in at index 0, so the last one in videoinfosList ends up on top.
                this.Dispatcher.Invoke(() => { videoinfos.BackgroundColor = SetRowColor(); DownloadlistView.Items.Insert(0, videoinfos); });
            }
            // Shading is recomputed over the whole list after inserting, because insertion at the
            // top can break the alternation.
            this.Dispatcher.Invoke(() => { ResetListViewBackGround(); ResetAllDownloadPanel(); });
        }

        private void AddDownload(VideoInfos videoinfos)
        {

        }
        void GetVideo(string id = "", string pwd = "")
        {



        }

        /// <summary>
        /// Returns the opposite shade of the current top row, which is the latest insert. An empty
        /// list or a white top row gives #FFF3F3F3; a #FFF3F3F3 top row gives #FFFFFFFF.
        /// </summary>
        string SetRowColor()
        {
            string color = "#FFF3F3F3";
            if (DownloadlistView.Items.Count > 0)
            {
                if ((DownloadlistView.Items[0] as VideoInfos).BackgroundColor == color)
                {
                    color = "#FFFFFFFF";
                }
            }
            return color;
        }

        void ResetListViewBackGround()
        {
            // Queued with BeginInvoke, so it runs after the current dispatcher work rather than at
            // once.
            DownloadlistView.Dispatcher.BeginInvoke(new Action(delegate ()
            {
                bool resetColor = false;
                // An odd count starts with the shaded colour and an even count with white, so the
                // bottom row always ends up #FFF3F3F3. With 3 rows: shaded, white, shaded. With 2
                // rows: white, shaded. Existing rows therefore keep their colour as new ones are
                // added at the top.
                if (DownloadlistView.Items.Count % 2 == 1)
                {
                    resetColor = true;
                }
                else
                {
                    resetColor = false;
                }
                foreach (VideoInfos item in DownloadlistView.Items)
                {
                    if (resetColor)
                    {
                        item.BackgroundColor = "#FFF3F3F3";
                        resetColor = false;
                    }
                    else
                    {
                        item.BackgroundColor = "#FFFFFFFF";
                        resetColor = true;
                    }
                }
            }));
        }

        void ResetAllDownloadPanel()
        {
            // The bulk video and music buttons appear only when there are at least two entries.
            if (DownloadlistView.Items.Count >= 2)
            {
                AllDownloadPanel.Visibility = Visibility.Visible;
            }
            else
            {
                AllDownloadPanel.Visibility = Visibility.Collapsed;
            }
        }

        #endregion

        #region EVENT


        private void GetVideoButton_Click(object sender, RoutedEventArgs e)
        {
            // Both the button and the Return key pass the current login fields, which may be
            // empty.
            GetVideo(IdTextBox.Text, PwdTextBox.Password);
        }

        private void UrlTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                GetVideo(IdTextBox.Text, PwdTextBox.Password);
            }
        }

        private void DeleteButton_Click(object sender, RoutedEventArgs e)
        {

        }

        private void VideoDownloadButton_Click(object sender, RoutedEventArgs e)
        {

        }

        private void MusicDownloadButton_Click(object sender, RoutedEventArgs e)
        {

        }

        private void VidoAllDownloadButton_Click(object sender, RoutedEventArgs e)
        {
            // Items are first gathered into a separate list, so the second loop does not enumerate
            // the ListView's live Items collection while AddDownload runs.
            List<VideoInfos> downloadInfosList = new List<VideoInfos>();
            foreach (VideoInfos item in DownloadlistView.Items)
            {
                item.MediaType = "VIDEO";
                downloadInfosList.Add(item);
            }

            foreach (var info in downloadInfosList)
            {
                AddDownload(info);
            }
        }

        private void MusicAllDownloadButton_Click(object sender, RoutedEventArgs e)
        {
            // Same as the video variant, but every entry is tagged "MUSIC".
            List<VideoInfos> downloadInfosList = new List<VideoInfos>();
            foreach (VideoInfos item in DownloadlistView.Items)
            {
                item.MediaType = "MUSIC";
                downloadInfosList.Add(item);
            }

            foreach (var info in downloadInfosList)
            {
                AddDownload(info);
            }
        }


        private void DownloadlistView_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // 親要素(このケースでは ScrollView)に スクロールイベントを渡す
            // デフォルトイベントの処理が終わってない場合だけだけイベントを発生
            if (!e.Handled)
            {
                // Without this, the ListView would consume the wheel and the outer page would not
                // scroll while the pointer is over the list. A fresh event is raised because the
                // original is now marked handled.
                e.Handled = true;
                var eventArg = new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta);
                eventArg.RoutedEvent = MouseWheelEvent;
                eventArg.Source = sender;
                var parent = ((Control)sender).Parent as UIElement;
                parent.RaiseEvent(eventArg);
            }
        }

        private void LoginClearButton_Click(object sender, RoutedEventArgs e)
        {
            IdTextBox.Text = "";
            PwdTextBox.Password = "";
        }

        /// <summary>
        /// Toggles the panel and its ＋/－ marker together, keeping showLoginPanel in step with the
        /// visibility.
        /// </summary>
        private void LoginSwitchPanel_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (showLoginPanel)
            {
                LoginPanel.Visibility = Visibility.Collapsed;
                LoginPanelVisibilityMark.Text = "＋";
                showLoginPanel = false;
            }
            else
            {
                LoginPanel.Visibility = Visibility.Visible;
                LoginPanelVisibilityMark.Text = "－";
                showLoginPanel = true;
            }
        }

        private void FAQ_DDL_Youtube_Click(object sender, RoutedEventArgs e)
        {
            // Each FAQ handler only opens a fixed help page through Common.WebBrowser.Open.
            Common.WebBrowser.Open("https://cyvimex.com/faqs/v/v_directdownload_youtube.html");
        }

        private void FAQ_DDL_Nico_Click(object sender, RoutedEventArgs e)
        {
            Common.WebBrowser.Open("https://cyvimex.com/faqs/v/v_directdownload_nico.html");

        }

        private void FAQ_DDL_Facebook_Click(object sender, RoutedEventArgs e)
        {
            Common.WebBrowser.Open("https://cyvimex.com/faqs/v/v_directdownload_facebook.html");

        }

        private void FAQ_DDL_Twitter_Click(object sender, RoutedEventArgs e)
        {
            Common.WebBrowser.Open("https://cyvimex.com/faqs/v/v_directdownload_twitter.html");

        }

        private void FAQ_DDL_Insta_Click(object sender, RoutedEventArgs e)
        {
            Common.WebBrowser.Open("https://cyvimex.com/faqs/v/v_directdownload_insta.html");

        }

        #endregion

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // Runs on every Loaded event, so the focus is set and the analytics are sent each time
            // this page is shown.
            PageScrollViewer.Focus();
            WebAnalytics.Send(this.GetType().Name, mainWindow.physicalAddress);
        }
    }
}
