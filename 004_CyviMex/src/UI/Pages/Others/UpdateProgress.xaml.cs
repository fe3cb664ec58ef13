/*
 * Downloads an update installer, shows its progress, then offers to run it and close the main
 * window. The constructor starts the download through ExeUpdate. From then on, WebClient events
 * drive the window: progress events update the bar and percentage text. The completion event
 * either reports the error or asks whether to launch the file saved at the Update path. The cancel
 * button stops the pending download through the stored client before closing.
 */
using CyviMex.Common;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Windows;

namespace CyviMex.UI.Pages.Others
{
    /// <summary>
    /// UpdateProgress.xaml の相互作用ロジック
    /// </summary>
    public partial class UpdateProgress : Window
    {
        /// <summary>
        /// Kept in a field so CloseButton_Click can cancel the download that ExeUpdate started.
        /// </summary>
        private System.Net.WebClient Client;
        /// <summary>
        /// Closed together with this window once the user agrees to run the installer.
        /// </summary>
        private MainWindow mainWindow;

        public UpdateProgress(MainWindow _mainWindow)
        {
            InitializeComponent();
            mainWindow = _mainWindow;
            this.Title = "アップデート";
            TitleTextBlock.Text = "最新版へアップデート";
            // The call returns as soon as the asynchronous download starts, so the status text
            // below is set while downloading.
            ExeUpdate();
            PrograssText.Text = "最新のインストーラーをダウンロード中です。" + Environment.NewLine + "ダウンロード完了時に自動でインストーラーが起動します";
        }

        public void ExeUpdate()
        {
            var update = new Common.Update();
            using (System.Net.WebClient wc = Client = new System.Net.WebClient())
            {
                // The handlers are attached before DownloadFileAsync, so no progress or completion
                // event is missed.
                Client.DownloadFileCompleted += new System.ComponentModel.AsyncCompletedEventHandler(Client_DownloadFileCompleted);
                Client.DownloadProgressChanged += new System.Net.DownloadProgressChangedEventHandler(Client_DownloadProgressChanged);
                // FullName turns the update path, which may be relative, into an absolute path for
                // the download target.
                FileInfo fileInfo = new FileInfo(update.pathUpdateFile);
                Client.DownloadFileAsync(update.uriUpateFile, fileInfo.FullName);
            }
        }

        private void Client_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            if (e.Error == null)
            {
                if (MessageBox.Show("ダウンロードが完了しました。" + Environment.NewLine + "らじれこを終了しアップデートを実行しますか？", "確認", MessageBoxButton.YesNo, MessageBoxImage.Question) is MessageBoxResult.Yes)
                {
                    try
                    {
                        var update = new Common.Update();
                        Process.Start(update.pathUpdateFile);
                    }
                    catch (Exception ex)
                    {
                        ErrorLogs.Write(ex, "CyviMex.UI.UpdateProgress.Client_DownloadFileCompleted", null);
                    }
                    // Both windows close whether or not Process.Start succeeded; a failure is only
                    // logged.
                    Close();
                    mainWindow.Close();
                }
                else
                {
                    Close();
                }
            }
            else
            {
                MessageBox.Show(e.Error.Message, "エラー", MessageBoxButton.OK, MessageBoxImage.Error);
                Close();
            }
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show("アップデートをキャンセルしますか？", "確認", MessageBoxButton.YesNo, MessageBoxImage.Question) is MessageBoxResult.Yes)
            {
                if (Client != null)
                {
                    Client.CancelAsync();
                }
                Close();
            }

        }

        private void Client_DownloadProgressChanged(object sender, System.Net.DownloadProgressChangedEventArgs e)
        {
            // Invoke runs the control updates on this window's UI thread, the only thread allowed
            // to touch them.
            Dispatcher.Invoke(() =>
            {
                ProgressBar.Value = e.ProgressPercentage;
                PrograssPercentageText.Text = e.ProgressPercentage.ToString() + "%";
            });

        }
    }
}
