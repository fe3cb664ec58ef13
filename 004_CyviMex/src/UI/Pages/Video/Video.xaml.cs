/*
 * Hosts the video section: a side menu whose width is animated between 200 and 35, and a Frame
 * that switches between sub-pages. Each sub-page is created once in the constructor, and the same
 * instance is reused on every navigation, so a page keeps its state across switches. The menu's
 * open state is stored in Properties.Settings.Default.IsOpenSubMenu and applied on Loaded. On each
 * navigation the main window's history is updated, except for the first, and the matching
 * side-menu toggle is checked.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Navigation;
using CyviMex.Common;

namespace CyviMex.UI.Pages.Video
{
    /// <summary>
    /// Interaction logic for Video.xaml
    /// </summary>
    public partial class Video : Page
    {
        #region CONST&VALUES
        private MainWindow mainWindow = System.Windows.Application.Current.MainWindow as MainWindow;

        private Storyboard closeSubMenuStoryboard = new Storyboard();
        private Storyboard openSubMenuStoryboard = new Storyboard();

        /// <summary>
        /// Starts true, so on load OpenSubMenu does nothing and the column keeps its XAML width;
        /// only a stored closed state triggers an animation.
        /// </summary>
        private bool isSubMenuOpend = true;
        /// <summary>
        /// Makes the Navigated handler skip history for the page that SetFrameContent shows during
        /// construction.
        /// </summary>
        private bool isInitializeFrameContent = true;

        public Page DirectDownloadPage;
        public Page PlayingPage;
        public Page VideoSearchPage;
        public Page DownloadingPage;
        public CyviMex.UI.Pages.Library.Video VideoLibraryPage;
        public CyviMex.UI.Pages.Library.Music MusicLibraryPage;

        #endregion
        #region EVENT
        #endregion


        public Video()
        {
            InitializeComponent();
            InitializePages();
            SetFrameContent();
        }
        private void InitializePages()
        {
            DirectDownloadPage = new DirectDownload();
            VideoSearchPage = new VideoSearchChromium();
            PlayingPage = new Playing();
            DownloadingPage = new Downloading();
            VideoLibraryPage = new CyviMex.UI.Pages.Library.Video();
            MusicLibraryPage = new CyviMex.UI.Pages.Library.Music();
        }
        /// <summary>
        /// サイドメニューからのナビゲート用メソッド
        /// </summary>
        /// <param name="subPage"></param>
        public void NavigateSubPage(string subPage)
        {
            // Keys are matched case-insensitively; an unknown key leaves the frame unchanged, and
            // a null key throws at ToLower.
            switch (subPage.ToLower())
            {
                case "directdownload":
                    this.VideoContentFrame.Navigate(DirectDownloadPage);
                    break;
                case "videosearch":
                    this.VideoContentFrame.Navigate(VideoSearchPage);
                    break;
                case "downloading":
                    this.VideoContentFrame.Navigate(DownloadingPage);
                    break;
                case "libraryvideo":
                    this.VideoContentFrame.Navigate(VideoLibraryPage);
                    break;
                case "librarymusic":
                    this.VideoContentFrame.Navigate(MusicLibraryPage);
                    break;
                case "playing":
                    this.VideoContentFrame.Navigate(PlayingPage);
                    break;
            }
        }

        #region 
        private async Task sleepAsync(int milliseconds)
        {
            await Task.Delay(milliseconds);
        }
        private void SetFrameContent()
        {
            VideoContentFrame.Navigate(VideoSearchPage);
        }
        private void OpenSubMenu(double beginTime, double duration)
        {
            // サイドメニュー開閉用アニメーション
            var openAnim = new GridLengthAnimation()
            {
                From = SideMenuColumn.Width,
                To = new GridLength(200),
                BeginTime = TimeSpan.FromSeconds(beginTime),
                Duration = TimeSpan.FromSeconds(duration),
            };
            // The field is replaced on every call, so CloseSubMenu's Stop acts on the latest open
            // storyboard.
            openSubMenuStoryboard = new Storyboard();
            openSubMenuStoryboard.Children.Add(openAnim);
            Storyboard.SetTarget(openAnim, this.SideMenuColumn);
            Storyboard.SetTargetProperty(openAnim, new PropertyPath(ColumnDefinition.WidthProperty));
            openSubMenuStoryboard.Completed += (c, e) =>
            {
                // Runs only when the animation finishes, and SwitchVisibilityAdWebBrowser still
                // checks the open flag at that time.
                SwitchVisibilityAdWebBrowser(true);
            };

            // The storyboard is built even when the menu is already open, but it starts only on a
            // closed-to-open change.
            if (!isSubMenuOpend)
            {
                openSubMenuStoryboard.Begin();
                isSubMenuOpend = true;
                Properties.Settings.Default.IsOpenSubMenu = true;
            }
        }
        private void CloseSubMenu(double beginTime, double duration)
        {
            // サイドメニュー開閉用アニメーション
            var openAnim = new GridLengthAnimation()
            {
                From = SideMenuColumn.Width,
                To = new GridLength(35),
                BeginTime = TimeSpan.FromSeconds(beginTime),
                Duration = TimeSpan.FromSeconds(duration),
            };
            closeSubMenuStoryboard = new Storyboard();
            closeSubMenuStoryboard.Children.Add(openAnim);
            Storyboard.SetTarget(openAnim, this.SideMenuColumn);
            Storyboard.SetTargetProperty(openAnim, new PropertyPath(ColumnDefinition.WidthProperty));
            closeSubMenuStoryboard.Completed += (c, e) =>
            {
            };

            if (isSubMenuOpend)
            {
                // The browser host is hidden before the column shrinks, not after the animation
                // ends.
                SwitchVisibilityAdWebBrowser(false);
                // Stopping the open storyboard removes its held 200 width from the column before
                // the close animation takes over.
                openSubMenuStoryboard.Stop();
                closeSubMenuStoryboard.Begin();
                isSubMenuOpend = false;
                Properties.Settings.Default.IsOpenSubMenu = false;
            }
        }

        /// <summary>
        /// Clears the search, direct-download, video-library and downloading toggles, then checks
        /// btn.
        /// </summary>
        private void ChangeSideMenuSelection(System.Windows.Controls.Primitives.ToggleButton btn)
        {
            VideoSearchButton.IsChecked = false;
            DirectDownloadButton.IsChecked = false;

            VideoLibraryButton.IsChecked = false;
            DownloadingButton.IsChecked = false;
            btn.IsChecked = true;
        }
        public void SwitchVisibilityAdWebBrowser(bool visible)
        {
            // A show request is honoured only while the menu is open, so a Completed callback that
            // arrives after a close leaves the host collapsed.
            if (visible)
            {
                if (isSubMenuOpend)
                {
                    FormsHost_AdWebBrowser_Video.Visibility = Visibility.Visible;
                }
                else
                {
                    FormsHost_AdWebBrowser_Video.Visibility = Visibility.Collapsed;
                }
            }
            else
            {
                FormsHost_AdWebBrowser_Video.Visibility = Visibility.Collapsed;
            }
        }
        #endregion

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            if (Properties.Settings.Default.IsOpenSubMenu)
            {
                // Zero duration applies the stored state instantly; the menu button uses 0.3
                // seconds.
                OpenSubMenu(0, 0);
            }
            else
            {
                CloseSubMenu(0, 0);
            }
            WebAnalytics.Send(this.GetType().Name, mainWindow.physicalAddress);
        }

        private void VideoSearchButton_Click(object sender, RoutedEventArgs e)
        {
            this.VideoContentFrame.Navigate(VideoSearchPage);
        }

        private void DirectDownloadButton_Click(object sender, RoutedEventArgs e)
        {
            this.VideoContentFrame.Navigate(DirectDownloadPage);
        }

        private void VideoLibraryButton_Click(object sender, RoutedEventArgs e)
        {
            this.VideoContentFrame.Navigate(VideoLibraryPage);
        }

        private void MusicLibraryButton_Click(object sender, RoutedEventArgs e)
        {
            this.VideoContentFrame.Navigate(MusicLibraryPage);
        }
        private void PlayingButton_Click(object sender, RoutedEventArgs e)
        {
            this.VideoContentFrame.Navigate(PlayingPage);
        }
        private void DownloadingButton_Click(object sender, RoutedEventArgs e)
        {
            this.VideoContentFrame.Navigate(DownloadingPage);
        }

        private void StackPanel_MouseLeave(object sender, MouseEventArgs e)
        {

        }

        private void StackPanel_MouseEnter(object sender, MouseEventArgs e)
        {

        }

        private void SubMenuButton_Click(object sender, RoutedEventArgs e)
        {
            if (isSubMenuOpend)
            {
                CloseSubMenu(0, 0.3);
            }
            else
            {
                OpenSubMenu(0, 0.3);
            }
        }

        private void VideoContentFrame_Navigated(object sender, NavigationEventArgs e)
        {
            Page navigatedPage = e.Content as Page;
            #region GLOBALMENU
            if (!isInitializeFrameContent)
            {
                // The page Title, prefixed with "video.", is the key passed to both main-window
                // calls.
                mainWindow.GlobalMenu.AddPageHistory("video." + navigatedPage.Title);
                mainWindow.GetPageShowing("video." + navigatedPage.Title);
            }
            else
            {
                isInitializeFrameContent = false;
            }
            #endregion
            if (navigatedPage == VideoSearchPage) ChangeSideMenuSelection(VideoSearchButton);
            if (navigatedPage == DirectDownloadPage) ChangeSideMenuSelection(DirectDownloadButton);
            // The video library is matched by ToString against mainWindow.LibraryPage.VideoPage
            // rather than by reference to VideoLibraryPage.
            if (navigatedPage.ToString() == mainWindow.LibraryPage.VideoPage.ToString()) ChangeSideMenuSelection(VideoLibraryButton);
            if (navigatedPage == DownloadingPage) ChangeSideMenuSelection(DownloadingButton);
        }
    }
}
