/*
 * Backs a WPF settings page for radio recording: it loads stored values into the controls when the
 * page loads, and writes each change straight back as the user edits. Simple options live in
 * AppSettings.Default and are saved after every change. Format, naming and ID3 choices live in a
 * ConvertSettings object that is read from and written to an XML file, and failures there are
 * logged and shown to the user. Buttons on the page check or log out of the radiko account, pick a
 * copy folder, and reset the radio library database. After a reset, the two library views held by
 * the main window are refreshed.
 */
using Microsoft.Win32.TaskScheduler;
using Microsoft.WindowsAPICodePack.Dialogs;
using CyviMex.Common;
using CyviMex.DB.Sqlite;
using CyviMex.Properties;
using CyviMex.Radio;
using System;
using System.Windows;
using System.Windows.Controls;

namespace CyviMex.UI.Pages.Settings
{
    using AppSettings = CyviMex.Properties.Settings;

    /// <summary>
    /// RadioSettings.xaml の相互作用ロジック
    /// </summary>
    public partial class RadioSettings : Page
    {
        /// <summary>
        /// Stays false until InitializeComponent has returned, so handlers that run while the XAML
        /// is being built can tell they are not reacting to the user.
        /// </summary>
        private bool IsInitialised;
        /// <summary>
        /// Resolved once when the page is created, and null if the application's main window is not
        /// a MainWindow. Page_Loaded and the reset button both read members through it.
        /// </summary>
        private MainWindow mainWindow = System.Windows.Application.Current.MainWindow as MainWindow;
        /// <summary>
        /// A per-page copy of the XML-backed settings. Its Instance holds the values that
        /// LoadFromXmlFile fills and SaveToXmlFile writes out.
        /// </summary>
        CyviMex.Share.ConvertSettings convertSettings = new CyviMex.Share.ConvertSettings();
        CyviMex.Share.CommonSettings commonSettings = new CyviMex.Share.CommonSettings();

        public RadioSettings()
        {
            InitializeComponent();
            IsInitialised = true;
        }

        /// <summary>
        /// Copies stored settings into the controls. Where a value is missing, it first writes a
        /// default back to AppSettings, so later reads and other pages find a real value.
        /// </summary>
        private void InitializeSetting()
        {
            //radikoアカウント関連
            radikoEmailTextBox.Text = AppSettings.Default.radikoEmail;
            // Decrypt is only attempted on a non-empty stored value, so a first run leaves the
            // password box blank.
            if (!string.IsNullOrEmpty(AppSettings.Default.radikoPass))
            {
                radikoPassTextBox.Password = CyviMex.Common.EncryptDecryptString.DecryptString(AppSettings.Default.radikoPass, "CyviMex.radikopass");
            }
            //ラジオ予約
            RadioReserveStartMargin.Value = AppSettings.Default.RadioReserveStartMargin;
            RadioReserveEndMargin.Value = AppSettings.Default.RadioReserveEndMargin;
            TimeFreeReserveRecStartMargin.Value = AppSettings.Default.TimeFreeReserveRecStartMargin;

            //15. ラジオ録音完了後のコピー処理
            if (string.IsNullOrEmpty(AppSettings.Default.RadioCopyFormat))
            {
                // The default is saved at once, so the loop below always has a tag to match
                // against.
                AppSettings.Default.RadioCopyFormat = ".mp3";
                AppSettings.Default.Save();
            }


            // Selects the item whose Tag equals the stored extension, for example ".mp3". With no
            // match, nothing is selected.
            foreach (ComboBoxItem item in RadioCopyFormatComboBox.Items)
            {
                if (item.Tag.ToString() == AppSettings.Default.RadioCopyFormat)
                {
                    item.IsSelected = true;
                }
            }

            if (string.IsNullOrEmpty(AppSettings.Default.RadioCopyDirectory))
            {
                // With no stored copy folder, the user's Music folder becomes the default and is
                // saved.
                AppSettings.Default.RadioCopyDirectory = KnownFolders.GetPath(KnownFolder.Music);
                AppSettings.Default.Save();
            }
            this.RadioCopyPathTextBox.Text = AppSettings.Default.RadioCopyDirectory;
            this.RadioCopyCheckBox.IsChecked = AppSettings.Default.doRadioCopyAfterRecord;
            // Runs after IsChecked is set, so the detail panel's visibility matches the stored
            // flag from the start.
            SwitchRadioCopyDetailPanel();

            //16. radiko録音完了後のiTunes取込処理
            this.RadioAddItunesCheckBox.IsChecked = AppSettings.Default.doRadioAddItunesAfterRecord;

            //8. フォーマット変換時のAR/AB設定
            try
            {
                // If loading fails, the error is logged and shown, and the combo boxes below are
                // matched against whatever Instance already holds.
                this.convertSettings.LoadFromXmlFile();
            }
            catch (Exception ex)
            {
                ErrorLogs.Write(ex, "CyviMex.Common. RadioSettings.InitializeSetting", null);
                ErrorMessage.Show("設定が読み込みませんでした。" + "\n" + ex.Message);
            }
            // There is no break, so if several items share a tag, the last one checked stays
            // selected in the single-select combo box.
            foreach (ComboBoxItem item in this.RadioCopyARComboBox.Items)
            {
                if (item.Tag.ToString() == convertSettings.Instance.RadioAr)
                {
                    item.IsSelected = true;
                }
            }
            foreach (ComboBoxItem item in this.RadioCopyABComboBox.Items)
            {
                if (item.Tag.ToString() == convertSettings.Instance.RadioAb)
                {
                    item.IsSelected = true;
                }
            }
            // Stays true until a stored file name matches some item's tag.
            bool flag = true;
            foreach (ComboBoxItem item in this.RadioCopyNameComboBox.Items)
            {
                if (item.Tag.ToString() == convertSettings.Instance.RadioCopyFileName)
                {
                    item.IsSelected = true;
                    flag = false;
                    break;
                }
            }
            if (flag == true)
            {
                // A stored name that matches no preset tag, such as a user-written pattern,
                // selects the last item. If that item's tag is "custom", its handler then loads
                // the stored pattern into the text box. With an empty list the index is -1, which
                // clears the selection.
                this.RadioCopyNameComboBox.SelectedIndex = this.RadioCopyNameComboBox.Items.Count - 1;
            }

            //10. タイトルから放送局名を削除
            this.RemoveStationNameFromTitleCheckBox.IsChecked = AppSettings.Default.RemoveStationNameFromTitle;
            this.RemoveTimeFreeFromTitleCheckBox.IsChecked = AppSettings.Default.RemoveTimeFreeFromTitle;

            //11.ID3タグ書込み
            this.RadioAddID3CheckBox.IsChecked = convertSettings.Instance.RadioAddID3;

            //13.ラジオライブラリのリスト連続再生
            RadioLibraryRepeatPlayCheckBox.IsChecked = AppSettings.Default.RadioLibraryRepeatPlay;

            // Common settings are loaded separately, so a failure here does not undo the convert
            // settings applied above.
            try
            {
                this.commonSettings.LoadFromXmlFile();
            }
            catch (Exception ex)
            {
                ErrorLogs.Write(ex, "CyviMex.Common. RadioSettings.InitializeSetting - Common Setting", null);
                ErrorMessage.Show("設定が読み込みませんでした。" + "\n" + ex.Message);
            }
        }



        /// <summary>
        /// Settings are re-read each time Loaded fires, so returning to the page shows values
        /// changed elsewhere.
        /// </summary>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            this.InitializeSetting();
            this.PageScrollViewer.Focus();
            //HTTPリクエスト送信
            WebAnalytics.Send(this.GetType().Name, this.mainWindow.physicalAddress);
        }

        #region 15.ラジオ録音完了後のコピー処理
        /// <summary>
        /// IsChecked is a nullable bool. Comparing with true treats both null and false as
        /// unchecked, which collapses the panel.
        /// </summary>
        private void SwitchRadioCopyDetailPanel()
        {
            if (this.RadioCopyCheckBox.IsChecked == true)
            {
                this.RadioCopyDetailPanel.Visibility = Visibility.Visible;
            }
            else
            {
                this.RadioCopyDetailPanel.Visibility = Visibility.Collapsed;
            }
        }
        #endregion

        #region Radikoアカウント関連
        /// <summary>
        /// Saves on every keystroke. No validation is done here.
        /// </summary>
        private void radikoEmailTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            AppSettings.Default.radikoEmail = this.radikoEmailTextBox.Text;
            AppSettings.Default.Save();
        }

        /// <summary>
        /// Each non-empty change is encrypted and saved, so the plain password is never stored in
        /// AppSettings.
        /// </summary>
        private void radikoPassTextBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrEmpty(this.radikoPassTextBox.Password))
            {
                AppSettings.Default.radikoPass = CyviMex.Common.EncryptDecryptString.EncryptString(this.radikoPassTextBox.Password, "CyviMex.radikopass");
                AppSettings.Default.Save();
            }
            else
            {
                // An empty box only erases the stored password when the page is initialised and
                // the box has focus. This means a blank box set by code, rather than cleared by
                // the user, keeps the saved credential.
                if (this.IsInitialised && this.radikoPassTextBox.IsFocused)
                {
                    AppSettings.Default.radikoPass = "";
                    AppSettings.Default.Save();
                }
            }
        }

        /// <summary>
        /// Does nothing when either stored value is empty. Otherwise it decrypts the stored
        /// password, tries a login, and shows a success or failure message based on the bool
        /// result.
        /// </summary>
        private void CheckRadikoAccountButton_Click(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrEmpty(AppSettings.Default.radikoEmail) && !string.IsNullOrEmpty(AppSettings.Default.radikoPass))
            {
                RadikoInfo radikoInfo = new RadikoInfo();
                if (radikoInfo.Login(AppSettings.Default.radikoEmail, CyviMex.Common.EncryptDecryptString.DecryptString(AppSettings.Default.radikoPass, "CyviMex.radikopass")))
                {
                    System.Windows.MessageBox.Show("正しい会員設定です。" + System.Environment.NewLine + "全国のラジオ局の視聴/録音が可能です。", "ラジコプレミアムアカウント会員設定確認", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return;
                }
                else
                {
                    //ログインできなかった場合
                    System.Windows.MessageBox.Show("会員設定が正しくありません。" + System.Environment.NewLine + "登録メールアドレスとパスワードを再度ご確認ください。" + System.Environment.NewLine + "(大文字小文字や全角にご注意ください)", "ラジコプレミアムアカウント会員設定確認", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
            }
        }

        /// <summary>
        /// Logs out through a new RadikoInfo. The stored email and password are left as they are.
        /// </summary>
        private void LogoutRadikoAccountButton_Click(object sender, RoutedEventArgs e)
        {
            RadikoInfo radikoInfo = new RadikoInfo();
            radikoInfo.LoginOut();
        }
        #endregion

        /// <summary>
        /// On success, both library views are told to reset so they stop showing entries from the
        /// cleared database. On failure, only a message asking for a restart is shown.
        /// </summary>
        private void RadioResetButton_Click(object sender, RoutedEventArgs e)
        {
            //ラジオライブラリの初期化
            InitializeDb initializeDb = new InitializeDb();
            if (initializeDb.ResetRadioDB() == true)
            {
                System.Windows.MessageBox.Show("ラジオライブラリの初期化に成功しました。");
                this.mainWindow.LibraryPage.RadioPage.ResetRadioLibrary();
                this.mainWindow.RadioPage.RadioLibraryPage.ResetRadioLibrary();
            }
            else
            {
                System.Windows.MessageBox.Show("ラジオライブラリの初期化に失敗しました。らじれこを再起動後に再度お試しください。");
            }
        }

        #region ラジオ予約
        /// <summary>
        /// The control's Value is null when the box is empty. In that case the stored margin is
        /// kept rather than cast and overwritten.
        /// </summary>
        private void RadioReserveStartMargin_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (RadioReserveStartMargin.Value != null)
            {
                AppSettings.Default.RadioReserveStartMargin = (int)RadioReserveStartMargin.Value;
                AppSettings.Default.Save();
            }
        }

        /// <summary>
        /// Same null guard as the start margin. Only a non-null value is cast to int and saved.
        /// </summary>
        private void RadioReserveEndMargin_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (RadioReserveEndMargin.Value != null)
            {
                AppSettings.Default.RadioReserveEndMargin = (int)RadioReserveEndMargin.Value;
                AppSettings.Default.Save();
            }
        }

        /// <summary>
        /// Same null guard as the start margin. Only a non-null value is cast to int and saved.
        /// </summary>
        private void TimeFreeReserveRecStartMargin_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (TimeFreeReserveRecStartMargin.Value != null)
            {
                AppSettings.Default.TimeFreeReserveRecStartMargin = (int)TimeFreeReserveRecStartMargin.Value;
                AppSettings.Default.Save();
            }
        }

        #endregion  

        #region 8. フォーマット変換時のAR/AB設定
        /// <summary>
        /// The selected item's Tag becomes RadioAr. If the save fails, Instance still holds the new
        /// value, so a later successful save will write it.
        /// </summary>
        private void RadioCopyARComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBoxItem comboBoxItem = RadioCopyARComboBox.SelectedValue as ComboBoxItem;
            if (!string.IsNullOrEmpty(comboBoxItem.Tag.ToString()))
            {
                this.convertSettings.Instance.RadioAr = comboBoxItem.Tag.ToString();
                try
                {
                    convertSettings.SaveToXmlFile();
                }
                catch (Exception ex)
                {
                    ErrorLogs.Write(ex, "CyviMex.Common. RadioSettings.RadioCopyARComboBox_SelectionChanged", null);
                    ErrorMessage.Show("設定の保存に失敗しました。" + "\n" + ex.Message);
                }
            }
        }

        /// <summary>
        /// Works like the AR handler, but stores the selected Tag as RadioAb.
        /// </summary>
        private void RadioCopyABComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBoxItem comboBoxItem = RadioCopyABComboBox.SelectedValue as ComboBoxItem;
            if (!string.IsNullOrEmpty(comboBoxItem.Tag.ToString()))
            {
                this.convertSettings.Instance.RadioAb = comboBoxItem.Tag.ToString();

                try
                {
                    convertSettings.SaveToXmlFile();
                }
                catch (Exception ex)
                {
                    ErrorLogs.Write(ex, "CyviMex.Common. RadioSettings.RadioCopyARComboBox_SelectionChanged", null);
                    ErrorMessage.Show("設定の保存に失敗しました。" + "\n" + ex.Message);
                }
            }
        }
        #endregion

        #region 15.ラジオ録音完了後のコピー処理
        /// <summary>
        /// For "custom", the text box is enabled and filled with the stored name. An empty name
        /// falls back to "%TITLE%_%YEARDATETIME%", which is written back as the file name. Any
        /// other tag disables the box, shows the tag, and stores it directly.
        /// </summary>
        private void RadioCopyNameComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBoxItem comboBoxItem = RadioCopyNameComboBox.SelectedValue as ComboBoxItem;
            if (!string.IsNullOrEmpty(comboBoxItem.Tag.ToString()))
            {

                if (comboBoxItem.Tag.ToString() == "custom")
                {
                    this.RadioCopyNameCustomTextBox.IsEnabled = true;
                    this.RadioCopyNameCustomTextBox.Text = this.convertSettings.Instance.RadioCopyFileName;
                    if (string.IsNullOrEmpty(this.RadioCopyNameCustomTextBox.Text))
                    {
                        this.RadioCopyNameCustomTextBox.Text = "%TITLE%_%YEARDATETIME%";
                    }
                    this.convertSettings.Instance.RadioCopyFileName = this.RadioCopyNameCustomTextBox.Text;
                }
                else
                {
                    this.RadioCopyNameCustomTextBox.IsEnabled = false;
                    this.RadioCopyNameCustomTextBox.Text = comboBoxItem.Tag.ToString();
                    this.convertSettings.Instance.RadioCopyFileName = comboBoxItem.Tag.ToString();
                }

                try
                {
                    convertSettings.SaveToXmlFile();
                }
                catch (Exception ex)
                {
                    ErrorLogs.Write(ex, "CyviMex.Common. RadioSettings.RadioCopyARComboBox_SelectionChanged", null);
                    ErrorMessage.Show("設定の保存に失敗しました。" + "\n" + ex.Message);
                }
            }
        }

        /// <summary>
        /// Clearing the text stores the default pattern "%TITLE%_%YEARDATETIME%", but the box
        /// itself stays empty.
        /// </summary>
        private void RadioCopyNameCustomTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (string.IsNullOrEmpty(this.RadioCopyNameCustomTextBox.Text))
            {
                this.convertSettings.Instance.RadioCopyFileName = "%TITLE%_%YEARDATETIME%";
            }
            else
            {
                this.convertSettings.Instance.RadioCopyFileName = this.RadioCopyNameCustomTextBox.Text;
            }
            // The save is gated on the inherited IsInitialized property, not on the IsInitialised
            // field, so edits made while the page is still being built only update Instance.
            try
            {
                //初期化前に実行されるとエラー出るので
                if (this.IsInitialized)
                {
                    convertSettings.SaveToXmlFile();
                }
            }
            catch (Exception ex)
            {
                ErrorLogs.Write(ex, "CyviMex.Common.RadioCopyNameCustomTextBox_TextChanged", null);
                ErrorMessage.Show("設定の保存に失敗しました。" + "\n" + ex.Message);
            }
        }

        /// <summary>
        /// Opens a folder picker at the current path. Only an OK result changes and saves the
        /// directory; cancelling leaves it as it was.
        /// </summary>
        private void RadioCopyPathButton_Click(object sender, RoutedEventArgs e)
        {
            CommonOpenFileDialog commonOpenFileDialog = new CommonOpenFileDialog("コピー先フォルダ選択");
            commonOpenFileDialog.IsFolderPicker = true;
            commonOpenFileDialog.InitialDirectory = this.RadioCopyPathTextBox.Text;
            commonOpenFileDialog.DefaultDirectory = this.RadioCopyPathTextBox.Text;
            if (commonOpenFileDialog.ShowDialog() == CommonFileDialogResult.Ok)
            {
                AppSettings.Default.RadioCopyDirectory = commonOpenFileDialog.FileName;
                AppSettings.Default.Save();
                this.RadioCopyPathTextBox.Text = AppSettings.Default.RadioCopyDirectory;
            }
        }

        /// <summary>
        /// Stores the selected Tag, an extension such as ".mp3", as the copy format.
        /// </summary>
        private void RadioCopyFormatComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBoxItem comboBoxItem = RadioCopyFormatComboBox.SelectedValue as ComboBoxItem;
            if (!string.IsNullOrEmpty(comboBoxItem.Tag.ToString()))
            {
                AppSettings.Default.RadioCopyFormat = comboBoxItem.Tag.ToString();
                AppSettings.Default.Save();
            }
        }

        /// <summary>
        /// Saves the flag, then shows or hides the detail panel to match it.
        /// </summary>
        private void RadioCopyCheckBox_Click(object sender, RoutedEventArgs e)
        {
            AppSettings.Default.doRadioCopyAfterRecord = this.RadioCopyCheckBox.IsChecked.Value;
            AppSettings.Default.Save();
            this.SwitchRadioCopyDetailPanel();
        }

        /// <summary>
        /// Saves the copy-to-library flag straight to AppSettings.
        /// </summary>
        private void RadioAddItunesCheckBox_Click(object sender, RoutedEventArgs e)
        {
            AppSettings.Default.doRadioAddItunesAfterRecord = this.RadioAddItunesCheckBox.IsChecked.Value;
            AppSettings.Default.Save();
        }

        private void RadioAddID3CheckBox_Click(object sender, RoutedEventArgs e)
        {
            // ID3 tagging lives in the XML convert settings, not in AppSettings.Default, so its save
            // can fail and is reported.
            this.convertSettings.Instance.RadioAddID3 = this.RadioAddID3CheckBox.IsChecked.Value;
            try
            {
                convertSettings.SaveToXmlFile();
            }
            catch (Exception ex)
            {
                ErrorLogs.Write(ex, "CyviMex.Common. RadioSettings.RadioAddID3CheckBox_Click", null);
                ErrorMessage.Show("設定の保存に失敗しました。" + "\n" + ex.Message);
            }
        }


        #endregion

        #region 10. タイトルから放送局名を削除

        /// <summary>
        /// Each click is saved at once. The flag is read elsewhere when titles are built.
        /// </summary>
        private void RemoveStationNameFromTitleCheckBox_Click(object sender, RoutedEventArgs e)
        {
            AppSettings.Default.RemoveStationNameFromTitle = this.RemoveStationNameFromTitleCheckBox.IsChecked.Value;
            AppSettings.Default.Save();
        }

        /// <summary>
        /// Each click is saved at once to AppSettings.
        /// </summary>
        private void RemoveTimeFreeFromTitleCheckBox_Click(object sender, RoutedEventArgs e)
        {
            AppSettings.Default.RemoveTimeFreeFromTitle = this.RemoveTimeFreeFromTitleCheckBox.IsChecked.Value;
            AppSettings.Default.Save();
        }

        #endregion

        #region 13.ラジオライブラリのリスト連続再生

        /// <summary>
        /// Saved at once, so the library player sees the new repeat setting without a restart.
        /// </summary>
        private void RadioLibraryRepeatPlayCheckBox_Click(object sender, RoutedEventArgs e)
        {
            AppSettings.Default.RadioLibraryRepeatPlay = this.RadioLibraryRepeatPlayCheckBox.IsChecked.Value;
            AppSettings.Default.Save();
        }

        #endregion
    }
}
