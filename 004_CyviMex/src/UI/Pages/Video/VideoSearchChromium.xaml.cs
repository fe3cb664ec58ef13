/*
 * Browser page that switches the video and music download buttons between off, enabled and loading
 * images, logs handler exceptions through ErrorLogs, and reports a page view to WebAnalytics once
 * loaded. ChangeDownloadButtonImage finds the element named _image inside each button's control
 * template and replaces its image through WpfAnimatedGif, so the loading GIF animates. The main
 * window is captured when the page is created, and its physicalAddress is sent with the page's
 * type name on load.
 */
#pragma warning disable IDE0044 // Add readonly modifier
#pragma warning disable IDE0028
#pragma warning disable CA1303   // Do not pass literals as localized parameters

using System;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Forms.Integration;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using CyviMex.Common;
using WpfAnimatedGif;
using static CyviMex.Common.Constants;
using DataFormats = System.Windows.DataFormats;
using DragDropEffects = System.Windows.DragDropEffects;
using DragEventArgs = System.Windows.DragEventArgs;
using ListView = System.Windows.Controls.ListView;
using Point = System.Drawing.Point;

namespace CyviMex.UI.Pages.Video
{
    /// <summary>
    ///     Interaction logic for Page.xaml
    /// </summary>
    public partial class VideoSearchChromium : Page
    {
        /// <summary>
        /// Page_Loaded reads physicalAddress from this field, so the application's main window must
        /// be a MainWindow before this page loads; otherwise the as cast leaves it null.
        /// </summary>
        private MainWindow mainWindow = System.Windows.Application.Current.MainWindow as MainWindow;
        #region "Download"

        private void DownloadAdd(VideoInfos videoinfos, string mediatype)
        {
        }

        public void CheckNewAddress()
        {
        }

        /// <summary>
        /// Mode takes "disable", "enable" or "checking", and mediatype takes "VIDEO" or "MUSIC",
        /// compared case-sensitively; any other value matches no branch and leaves both buttons as
        /// they were. For example ("checking", "MUSIC") shows the loading GIF on the music button
        /// and disables it, leaving the video button untouched.
        /// </summary>
        private void ChangeDownloadButtonImage(string mode, string mediatype)
        {

            try
            {
                // Both template images are looked up even when only one media type changes; if the
                // _image element is not an Image, the cast throws and the catch below logs it.
                System.Windows.Controls.Image imageVideo = (System.Windows.Controls.Image)DownloadVideoButton.Template.FindName("_image", DownloadVideoButton);
                System.Windows.Controls.Image imageMusic = (System.Windows.Controls.Image)DownloadMusicButton.Template.FindName("_image", DownloadMusicButton);

                switch (mode)
                {
                    case "disable":
                        if (mediatype == "VIDEO")
                        {
                            // SetAnimatedSource takes static PNGs as well as the GIF used while
                            // checking, so every state sets the image through this one call.
                            ImageBehavior.SetAnimatedSource(imageVideo, new BitmapImage(new Uri("pack://application:,,,/CyviMex;component/Images/webbrowser/download_video_off.png", UriKind.RelativeOrAbsolute)));
                            DownloadVideoButton.IsEnabled = false;
                        }

                        if (mediatype == "MUSIC")
                        {
                            ImageBehavior.SetAnimatedSource(imageMusic, new BitmapImage(new Uri("pack://application:,,,/CyviMex;component/Images/webbrowser/download_music_off.png", UriKind.RelativeOrAbsolute)));
                            DownloadMusicButton.IsEnabled = false;
                        }

                        break;
                    case "enable":
                        if (mediatype == "VIDEO")
                        {
                            ImageBehavior.SetAnimatedSource(imageVideo, new BitmapImage(new Uri("pack://application:,,,/CyviMex;component/Images/webbrowser/download_video.png", UriKind.RelativeOrAbsolute)));
                            DownloadVideoButton.IsEnabled = true;
                        }

                        if (mediatype == "MUSIC")
                        {
                            ImageBehavior.SetAnimatedSource(imageMusic, new BitmapImage(new Uri("pack://application:,,,/CyviMex;component/Images/webbrowser/download_music.png", UriKind.RelativeOrAbsolute)));
                            DownloadMusicButton.IsEnabled = true;

                        }

                        break;
                    case "checking":
                        if (mediatype == "VIDEO")
                        {
                            // Checking disables the button just as disable does and differs only
                            // in showing the loading GIF instead of the off image.
                            ImageBehavior.SetAnimatedSource(imageVideo, new BitmapImage(new Uri("pack://application:,,,/CyviMex;component/Images/common/ajax-loader.gif", UriKind.RelativeOrAbsolute)));
                            DownloadVideoButton.IsEnabled = false;
                        }

                        if (mediatype == "MUSIC")
                        {
                            ImageBehavior.SetAnimatedSource(imageMusic, new BitmapImage(new Uri("pack://application:,,,/CyviMex;component/Images/common/ajax-loader.gif", UriKind.RelativeOrAbsolute)));
                            DownloadMusicButton.IsEnabled = false;
                        }


                        break;
                }
            }
            catch (Exception ex)
            {
                // Errors from the lookup, the cast or the image loading are logged under the fully
                // qualified method name and not rethrown. A failure can therefore leave one button
                // updated and the other not.
                ErrorLogs.Write(ex, "CyviMex.UI.Pages.Video.VideoSearchChromium.ChangeDownloadButtonImage");
            }
        }

        private void Dispatcher_ShutdownStarted(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Dispatches on taskname; any value other than "download", "ffmpeg" or "finished" passes
        /// all three checks.
        /// </summary>
        private void DownloadprogressChanged(string allinfo, string taskname, double progress, string maxSize, string downloadedSize, string eta)
        {
            if (taskname == "download")
            {
            }
            else if (taskname == "ffmpeg")
            {
            }
            else if (taskname == "finished")
            {

            }
        }

        #endregion "Download"
        #region "GUI"

        private void DownloadVideoButton_Click(object sender, RoutedEventArgs e)
        {

        }

        private void DownloadMusicButton_Click(object sender, RoutedEventArgs e)
        {


        }

        private void GoButton_Click(object sender, RoutedEventArgs e)
        {

        }

        private void UrlTextBox_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            //Zeichen einegeben
            Key key = e.Key;
        }

        private void BackButton_Click(object sender, RoutedEventArgs e)
        {
        }

        private void ForwardButton_Click(object sender, RoutedEventArgs e)
        {



        }

        private void RefreshButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // An exception from CheckNewAddress is logged under this handler's name instead of
                // propagating into WPF's event dispatch.
                CheckNewAddress();
            }
            catch (Exception ex)
            {
                ErrorLogs.Write(ex, "CyviMex.UI.Pages.Video.VideoSearchChromium.RefreshButton_Click");
            }
        }

        private void HomeButton_Click(object sender, RoutedEventArgs e)
        {

        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // GetType gives the runtime type, so a derived page would report its own name, sent
            // together with the main window's physicalAddress.
            WebAnalytics.Send(GetType().Name, mainWindow.physicalAddress);
        }

        private void BrowserNotificationCloseButton_Click(object sender, RoutedEventArgs e)
        {
            // Collapsed removes the panel from layout, unlike Hidden, so the content around it
            // takes back its space.
            BrowserNotificationPanel.Visibility = System.Windows.Visibility.Collapsed;
        }

        #endregion
    }
}
