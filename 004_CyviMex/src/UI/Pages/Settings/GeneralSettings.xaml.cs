/*
 * Loads, shows and saves the general settings page: the app version and whether an update exists,
 * the save folder, an external video player path and the tray icon option. Each value lives in
 * Properties.Settings.Default. Every handler writes its setting and calls Save() at once, then
 * refills its control from the stored value. InitializeSetting runs each time the page loads. It
 * fills the controls and writes default folders when they are empty. A separate button resets the
 * database and clears the lists in other pages that showed its data.
 */
using CyviMex.Common;
using CyviMex.DB.Sqlite;
using CyviMex.UI.Pages.Others;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using System.IO;
using static System.Environment;
using System.Windows.Media.Animation;
using Microsoft.Win32;
using Microsoft.WindowsAPICodePack.Dialogs;

namespace CyviMex.UI.Pages.Settings
{
    /// <summary>
    /// GeneralSettings.xaml の相互作用ロジック
    /// </summary>
    public partial class GeneralSettings : Page
    {
        /// <summary>
        /// Read once when the page is built. It gives the analytics address, the owner of the
        /// update dialog and a way to reach other pages after a database reset.
        /// </summary>
        private MainWindow mainWindow = Application.Current.MainWindow as MainWindow;

        public GeneralSettings()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 設定ワードの初期保存
        /// </summary>
        private async void InitializeSetting()
        {
            // The version text is set right away, but because Page_Loaded does not await this
            // method, every line after the await below (both path boxes and the tray checkbox) is
            // filled only after the version check finishes.
            Update update = new Update();
            versionText.Text = update.GetVersion();
            if (await update.CheckNewVersion())
            {
                string newVersion = await update.GetNewVersion();
                VersionMassageText.Text = "最新のバージョン [ " + newVersion + " ] が公開されています。" + Environment.NewLine + "アップデートを行ってください。";
                VersionMassageText.FontSize = 16;
                VersionMassageText.Foreground = new SolidColorBrush(Colors.Red);
                VersionMassageText.FontWeight = FontWeights.Bold;
                UpdatePanel.Visibility = Visibility.Visible;
            }
            else
            {
                VersionMassageText.Text = "ご利用のバージョンは最新です";
                VersionMassageText.FontSize = 14;
                UpdatePanel.Visibility = Visibility.Collapsed;
            }

            // An empty save directory becomes the Documents folder and is saved at once, so the
            // text box and the folder picker start from a real path.
            if (string.IsNullOrEmpty(Properties.Settings.Default.SaveDirectory))
            {
                Properties.Settings.Default.SaveDirectory = KnownFolders.GetPath(KnownFolder.Documents);
                Properties.Settings.Default.Save();
            }

            SavePathTextBox.Text = Properties.Settings.Default.SaveDirectory;

            // The temp folder has no control on this page but is still defaulted here. GetTempPath
            // ends with a separator, so this gives for example "...\Temp\CyviMex".
            if (string.IsNullOrEmpty(Properties.Settings.Default.TempDirectory))
            {
                Properties.Settings.Default.TempDirectory = Path.GetTempPath() + "CyviMex";
                Properties.Settings.Default.Save();
            }

            // This may be the empty string, which the reset button stores to mean that no external
            // player is set; it is shown as is.
            SavePlayerPathTextBox.Text = Properties.Settings.Default.SavePlayaerDirectory;
            EnableTaskTrayIconCheckBox.IsChecked = Properties.Settings.Default.EnableTaskTrayIcon;
        }

        #region General Setting Event Handlers

        /// <summary>
        /// 設定ページロード時動作
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // This call is not awaited, so focus and analytics below run while the version check
            // is still pending.
            InitializeSetting();

            PageScrollViewer.Focus();
            // Sends the page's class name, "GeneralSettings", together with the main window's
            // physicalAddress.
            WebAnalytics.Send(GetType().Name,mainWindow.physicalAddress);
        }

        /// <summary>
        /// 保存フォルダ設定
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SavePathButton_Click(object sender, RoutedEventArgs e)
        {
            // The folder picker opens on the currently saved folder.
            CommonOpenFileDialog openFolderDialog = new CommonOpenFileDialog("保存フォルダ選択")
            {
                IsFolderPicker = true,
                InitialDirectory = SavePathTextBox.Text,
                DefaultDirectory = SavePathTextBox.Text
            };

            // Cancelling leaves the stored setting and the text box unchanged.
            if (openFolderDialog.ShowDialog() == CommonFileDialogResult.Ok)
            {
                Properties.Settings.Default.SaveDirectory = openFolderDialog.FileName;
                Properties.Settings.Default.Save();

                SavePathTextBox.Text = Properties.Settings.Default.SaveDirectory;
            }
        }

        /// <summary>
        /// テンポラリフォルダ設定
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TempPathButton_Click(object sender, RoutedEventArgs e)
        {

        }


        /// <summary>
        /// アップデートボタンクリック
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UpdateButton_Click(object sender, RoutedEventArgs e)
        {
            UpdateProgress update = new UpdateProgress(mainWindow);
            update.ShowDialog();
        }

        /// <summary>
        /// アップデートダウンロードボタンクリック
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UpdateInfoButton_Click(object sender, RoutedEventArgs e)
        {
            Update update = new Update();
            update.JumpToUpdate();
        }
        #endregion

        #region Video Setting Event Handlers

        /// <summary>
        /// ビデオプレイヤーパス
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SavePlayerPathButton_Click(object sender, RoutedEventArgs e)
        {
            // FilterIndex is 1-based, so 1 selects the "Exe Files" entry, the first pair in
            // Filter.
            var openFileDialog = new OpenFileDialog();
            openFileDialog.DefaultExt = "*.exe";
            openFileDialog.CheckFileExists = true;
            openFileDialog.Multiselect = false;
            openFileDialog.RestoreDirectory = true;
            openFileDialog.Filter = "Exe Files (.exe)|*.exe|All Files (*.*)|*.*";
            openFileDialog.FilterIndex = 1;

            // The folder of the current path is used as the start only when that path names an
            // existing file; an empty or stale path leaves the dialog at its own default.
            if (File.Exists(SavePlayerPathTextBox.Text))
            {   
                openFileDialog.InitialDirectory = Path.GetDirectoryName(SavePlayerPathTextBox.Text);
            }

            if (openFileDialog.ShowDialog() == true)
            {
                // On a missing file, an error is shown and the box is reset to the stored path;
                // the setting itself is not changed.
                if (File.Exists(openFileDialog.FileName))
                {
                    Properties.Settings.Default.SavePlayaerDirectory = openFileDialog.FileName;
                    Properties.Settings.Default.Save();

                    SavePlayerPathTextBox.Text = Properties.Settings.Default.SavePlayaerDirectory;
                }
                else
                {
                    ErrorMessage.Show("該当ファイルが見つかりませんでした");
                    SavePlayerPathTextBox.Text = Properties.Settings.Default.SavePlayaerDirectory;
                }
            }
        }

        /// <summary>
        /// 外部ビデオプレイヤーパスリセット
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SavePlayerPathResetButton_Click(object sender, RoutedEventArgs e)
        {
            // The empty string is the "no player" state that InitializeSetting later shows as an
            // empty box.
            Properties.Settings.Default.SavePlayaerDirectory = "";
            Properties.Settings.Default.Save();

            SavePlayerPathTextBox.Text = Properties.Settings.Default.SavePlayaerDirectory;
        }

        #endregion

        private void DBResetButton_Click(object sender, RoutedEventArgs e)
        {
            InitializeDb db = new InitializeDb();
            // ResetDB reports success as a bool. Only on success are the two radio library views
            // and the notification list cleared, so they stop showing rows from before the reset.
            // On failure only the message is shown.
            if (db.ResetDB())
            {
                MessageBox.Show("データベースの初期化に成功しました。");

                mainWindow.LibraryPage.RadioPage.ResetRadioLibrary();
                mainWindow.RadioPage.RadioLibraryPage.ResetRadioLibrary();
                mainWindow.GlobalMenu.ResetNotificationListView();
            }
            else
            {
                MessageBox.Show("データベースの初期化に失敗しました。らじれこを再起動後に再度お試しください。");
            }
        }

        private void EnableTaskTrayIconCheckBox_Click(object sender, RoutedEventArgs e)
        {
           // Each click writes the current check state and saves it, so there is no separate apply
           // step.
           Properties.Settings.Default.EnableTaskTrayIcon = (bool)EnableTaskTrayIconCheckBox.IsChecked;
           Properties.Settings.Default.Save();
        }
    }
}
