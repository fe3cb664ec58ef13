/*
 * Code-behind for the top menu shown over the video player. It offers section navigation, window
 * dragging, and close, minimize, maximize, restore and full-screen items. Each size item first
 * leaves the main window's fullScreen mode and then sets WindowState. ChangeMenuItem matches the
 * maximize and restore items to WindowState and runs on every StateChanged event and after
 * explicit changes. While full screen is on, the restore item is shown and window dragging is
 * ignored.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace CyviMex.UI.UserControl
{
    /// <summary>
    /// VideoPlayerTopMenu.xaml の相互作用ロジック
    /// </summary>
    public partial class VideoPlayerTopMenu : System.Windows.Controls.UserControl
    {
        MainWindow mainWindow = System.Windows.Application.Current.MainWindow as MainWindow;

        public VideoPlayerTopMenu()
        {
            InitializeComponent();
        }

        public void ChangeMenuItem()
        {
            #region
            // These are two separate checks; Minimized matches neither, so the items keep their
            // last visibility.
            if (mainWindow.WindowState == WindowState.Normal)
            {
                this.MenuItem_WindowNormal.Visibility = Visibility.Collapsed;
                this.MenuItem_WindowMaximize.Visibility = Visibility.Visible;
            }
            if (mainWindow.WindowState == WindowState.Maximized)
            {
                this.MenuItem_WindowNormal.Visibility = Visibility.Visible;
                this.MenuItem_WindowMaximize.Visibility = Visibility.Collapsed;
            }
            #endregion
        }

        // ウィンドウを閉じる
        private void Close_CmdExecuted(object sender, RoutedEventArgs e)
        {
            // Closes the main window directly, whereas GlobalMenu goes through the main window's
            // CloseMainWindow.
            this.mainWindow.Close();
        }

        // ウィンドウの状態が変更した場合
        private void MainWindow_StateChanged(object sender, EventArgs e)
        {
            ChangeMenuItem();
        }

        // ウインドウを最大化
        private void MenuItem_WindowMaximized_Click(object sender, RoutedEventArgs e)
        {
            #region
            // Every size item leaves full screen before setting WindowState, so choosing any of
            // them ends full-screen mode.
            mainWindow.fullScreen.OffFullScreen();

            this.mainWindow.WindowState = WindowState.Maximized;
            #endregion
        }
        // ウインドウを最小化
        private void MenuItem_WindowMinimized_Click(object sender, RoutedEventArgs e)
        {
            #region
            mainWindow.fullScreen.OffFullScreen();

            this.mainWindow.WindowState = WindowState.Minimized;
            #endregion
        }
        // ウインドウを復元
        private void MenuItem_WindowNormal_Click(object sender, RoutedEventArgs e)
        {
            #region
            mainWindow.fullScreen.OffFullScreen();

            this.mainWindow.WindowState = WindowState.Normal;
            // Called directly because setting Normal on a window that is already Normal raises no
            // StateChanged, while leaving full screen may have left the restore item showing.
            ChangeMenuItem();
            #endregion
        }

        // フルスクリーン処理
        private void MenuItem_WindowFullScreen_Click(object sender, RoutedEventArgs e)
        {
            #region
            // Entering full screen shows the restore item whatever WindowState is; leaving it
            // matches the items to WindowState again.
            if (!mainWindow.fullScreen.isFullScreen)
            {
                mainWindow.fullScreen.OnFullScreen();

                this.MenuItem_WindowNormal.Visibility = Visibility.Visible;
                this.MenuItem_WindowMaximize.Visibility = Visibility.Collapsed;
            }
            else
            {
                mainWindow.fullScreen.OffFullScreen();

                ChangeMenuItem();
            }
            #endregion
        }
        /// <summary>
        /// ラジオページに移動
        /// </summary>
        private void RadioButton_Click(object sender, RoutedEventArgs e)
        {
            mainWindow.NavigatePage("radio");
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
        /// 設定ページに移動
        /// </summary>
        private void SettingButton_Click(object sender, RoutedEventArgs e)
        {
            mainWindow.NavigatePage("settings");
        }
        /// <summary>
        /// ウィンドウドラッグ
        /// </summary>
        private void VideoPlayerTopMenuPanel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove throws unless the left button is still pressed, hence the early return; in
            // full screen the press is ignored.
            if (!mainWindow.fullScreen.isFullScreen)
            {
                // マウスの左ボタンの押下状態をチェックする。
                if (e.ButtonState != MouseButtonState.Pressed)
                    return;

                mainWindow.DragMove();
            }
        }

        /// <summary>
        /// ユーザコントロール　ロード完了時に実行します。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            #region
            // The window is set to Normal before StateChanged is subscribed, so this change raises
            // no menu update here.
            if (mainWindow != null)
            {
                this.mainWindow.WindowState = WindowState.Normal;
                this.mainWindow.StateChanged += new EventHandler(MainWindow_StateChanged);
            }
            #endregion
        }
    }
}
