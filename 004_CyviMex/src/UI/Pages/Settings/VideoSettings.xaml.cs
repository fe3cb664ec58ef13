/*
 * Lets the user view and edit a settings page covering site login details, where recordings are
 * copied, the copy formats, encoding quality, the iTunes and tag options, and library repeat play.
 * Page_Loaded calls InitializeSetting, which reads stored values into the controls and fills in
 * and saves defaults for empty ones. After that, each control's event handler writes its new value
 * straight back and saves it at once. Most options live in Properties.Settings.Default. Encoding
 * quality, speed, sampling rate, bitrate and the tag flags live in the convertSettings object,
 * which loads from and saves to an XML file.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using HtmlAgilityPack;

using Microsoft.WindowsAPICodePack.Dialogs;

using CyviMex.Common;
using CyviMex.Share;

namespace CyviMex.UI.Pages.Settings
{
	/// <summary>
	/// VideoSettings.xaml の相互作用ロジック
	/// </summary>
	public partial class VideoSettings : Page
	{
		/// <summary>
		/// Set to true at the end of the constructor. The password handlers check it so that an
		/// empty password seen before then is never written over the stored value.
		/// </summary>
		private bool IsInitialised = false;
		/// <summary>
		/// Taken from the application's main window with an "as" cast, so it is null if that window
		/// is not a MainWindow. Page_Loaded reads its physicalAddress for the analytics call.
		/// </summary>
		private MainWindow mainWindow = System.Windows.Application.Current.MainWindow as MainWindow;
		/// <summary>
		/// Holds this page's own copy of the encoding options. InitializeSetting loads it once, and
		/// each quality handler changes one field of Instance and then writes the whole object
		/// back.
		/// </summary>
		private ConvertSettings convertSettings = new ConvertSettings();

		public VideoSettings()
		{
			InitializeComponent();

			// Set only after InitializeComponent returns, so any password events raised while the
			// XAML controls are being built still see false.
			IsInitialised = true;
		}

		/// <summary>
		/// Fills each control in the order the page shows them. Setting a combo box item's
		/// IsSelected or a box's Text raises that control's change handler, so loading also saves
		/// the same value back.
		/// </summary>
		private void InitializeSetting()
		{
			//ログイン情報(YouTube)
			this.youtubeEmailTextBox.Text = Properties.Settings.Default.youtubeEmail;
			// An empty stored password is left undecrypted and the box keeps its default.
			if(!string.IsNullOrEmpty(Properties.Settings.Default.youtubePass))
			{
				// Setting Password here fires youtubePassTextBox_PasswordChanged, which encrypts
				// the value again and saves it.
				this.youtubePassTextBox.Password = EncryptDecryptString.DecryptString(Properties.Settings.Default.youtubePass,"YOUTUBE_PASS_ENCRYPTION_KEY");	
			}

			//ログイン情報(ニコニコ動画)
			this.nicoEmailTextBox.Text = Properties.Settings.Default.nicoEmail;
			if(!string.IsNullOrEmpty(Properties.Settings.Default.nicoPass))
			{
				this.nicoPassTextBox.Password = EncryptDecryptString.DecryptString(Properties.Settings.Default.nicoPass , "NICO_PASS_ENCRYPTION_KEY");	
			}

			//動画フォーマット
			if(string.IsNullOrEmpty(Properties.Settings.Default.VideoCopyFormat))
			{
				// A missing format gets ".mp4" and is saved at once, so the loop below has a tag
				// to match.
				Properties.Settings.Default.VideoCopyFormat = ".mp4";
				Properties.Settings.Default.Save();
			}

			// Selects the item whose Tag equals the stored format. If no tag matches, nothing is
			// selected. If several match, the last one set stays selected, because a ComboBox
			// holds only one selection.
			foreach(ComboBoxItem item in this.VideoCopyFormatComboBox.Items)
			{
				if(item.Tag.ToString() == Properties.Settings.Default.VideoCopyFormat)
				{
					item.IsSelected = true;
				}
			}
			
			//動画保存先
			if(string.IsNullOrEmpty(Properties.Settings.Default.VideoCopyDirectory))
			{
				// An empty copy directory falls back to the user's Videos known folder and is
				// saved before the text box shows it.
				Properties.Settings.Default.VideoCopyDirectory = KnownFolders.GetPath(KnownFolder.Videos);
				Properties.Settings.Default.Save();
			}
			// This assignment fires youtubeEmailTextBox-style TextChanged logic only for the email
			// boxes. The path boxes have no change handler, so the path is stored only through the
			// browse buttons.
			this.VideoCopyPathTextBox.Text = Properties.Settings.Default.VideoCopyDirectory;

			//音楽フォーマット
			if(string.IsNullOrEmpty(Properties.Settings.Default.MusicCopyFormat))
			{
				Properties.Settings.Default.MusicCopyFormat = ".mp3";
				Properties.Settings.Default.Save();
			}

			foreach(ComboBoxItem item in this.MusicCopyFormatComboBox.Items)
			{
				if(item.Tag.ToString() == Properties.Settings.Default.MusicCopyFormat)
				{
					item.IsSelected = true;
				}
			}

			//音楽保存先
			if(string.IsNullOrEmpty(Properties.Settings.Default.MusicCopyDirectory))
			{
				Properties.Settings.Default.MusicCopyDirectory = KnownFolders.GetPath(KnownFolder.Music);
				Properties.Settings.Default.Save();
			}
			this.MusicCopyPathTextBox.Text = Properties.Settings.Default.MusicCopyDirectory;

			//録画後に動画コピー設定
			this.VideoCopyCheckBox.IsChecked = Properties.Settings.Default.doVideoCopyAfterRecord;
			//録画後に音楽コピー設定
			this.MusicCopyCheckBox.IsChecked = Properties.Settings.Default.doMusicCopyAfterRecord;

			//コピー設定のパネルの表示
			this.SwitchVideoCopyDetailPanel();
			// Like the video call above, this must run after the copy check boxes are set, because
			// it reads MusicCopyCheckBox.IsChecked to show or collapse the detail panel.
			this.SwitchMusicCopyDetailPanel();
			
			//録画後にiTunesに登録(動画)
			VideoAddItunesCheckBox.IsChecked = Properties.Settings.Default.doVideoAddItunesAfterRecord;
			//録画後にiTunesに登録(音楽)
			MusicAddItunesCheckBox.IsChecked = Properties.Settings.Default.doMusicAddItunesAfterRecord;

			//エンコード品質設定
			try
			{
				// If loading fails, the error is logged and shown. The combo boxes below are then
				// matched against whatever values Instance already holds.
				this.convertSettings.LoadFromXmlFile();
			}
			catch(Exception ex)
			{
				ErrorLogs.Write(ex, "CyviMex.Common.VideoSettings.InitializeSetting");
				ErrorMessage.Show("設定が読み込みませんでした。\n" + ex.Message);
			}

			//画質
			foreach(ComboBoxItem item in this.VideoCopyCrfComboBox.Items)
			{
				// The quality, speed, rate and bitrate combos are matched by comparing each item's
				// Tag string with the stored string. Selecting an item here runs its
				// SelectionChanged handler, which saves the XML file again.
				if(item.Tag.ToString() == convertSettings.Instance.VideoCrf)
				{
					item.IsSelected = true;
				}
			}
			
			//エンコード速度
			foreach(ComboBoxItem item in this.VideoCopyPresetComboBox.Items)
			{
				if(item.Tag.ToString() == convertSettings.Instance.VideoPreset)
				{
					item.IsSelected = true;
				}
			}

			//サンプリングレート
			foreach(ComboBoxItem item in this.MusicCopyARComboBox.Items)
			{
				if(item.Tag.ToString() == convertSettings.Instance.MusicAr)
				{
					item.IsSelected = true;
				}
			}

			//ビットレート
			foreach(ComboBoxItem item in this.MusicCopyABComboBox.Items)
			{
				if(item.Tag.ToString() == convertSettings.Instance.MusicAb)
				{
					item.IsSelected = true;
				}
			}

			//タグ付け(動画)
			this.VideoAddID3CheckBox.IsChecked = convertSettings.Instance.VideoAddID3;
			//タグ付け(音楽)
			this.MusicAddID3CheckBox.IsChecked = convertSettings.Instance.MusicAddID3;

			//ライブラリの動画リピート再生
			VideoLibraryRepeatPlayCheckBox.IsChecked = Properties.Settings.Default.VideoLibraryRepeatPlay;
			//ライブラリの音楽リピート再生
			MusicLibraryRepeatPlayCheckBox.IsChecked = Properties.Settings.Default.MusicLibraryRepeatPlay;
		}

		/// <summary>
		/// コピー詳細設定の表示非表示
		/// </summary>
		private void SwitchVideoCopyDetailPanel()
		{
			// IsChecked is a nullable bool, so a null (indeterminate) state counts as unchecked
			// and collapses the panel.
			this.VideoCopyDetailPanel.Visibility = (this.VideoCopyCheckBox.IsChecked == true)? Visibility.Visible : Visibility.Collapsed;
		}
		private void SwitchMusicCopyDetailPanel()
		{
			this.MusicCopyDetailPanel.Visibility = (this.MusicCopyCheckBox.IsChecked == true) ? Visibility.Visible : Visibility.Collapsed;
		}

		private void SetYouTubeDLVersion()
		{
		}

		/// <summary>
		/// WPF raises Loaded each time the page enters the visual tree, so settings are read again
		/// on each visit.
		/// </summary>
		private void Page_Loaded(object sender, RoutedEventArgs e)
		{
			//スクロールビューアにフォーカス
			this.PageScrollViewer.Focus();

			// 設定値の読み込み
			try
			{
				// Any failure in InitializeSetting is only logged with no message to the user. The
				// controls loaded before the failing step keep their values, and the analytics
				// call below still runs.
				this.InitializeSetting();
			}
			catch(Exception ex)
			{
				ErrorLogs.Write(ex , "Settings.VideoSettings.Page_Loaded.InitializeSetting");
			}

			//アクセス解析に追加
			WebAnalytics.Send(this.GetType().Name, this.mainWindow.physicalAddress);
		}
		
		private void VideoResetButton_Click(object sender, RoutedEventArgs e)
		{
		}

		private void MusicResetButton_Click(object sender, RoutedEventArgs e)
		{
            
		}

		/// <summary>
		/// YouTubeメールアドレス保存
		/// </summary>
		private void youtubeEmailTextBox_TextChanged(object sender , System.Windows.Controls.TextChangedEventArgs e)
		{
			// Saves on every text change, including each keystroke and the assignment made while
			// loading.
			Properties.Settings.Default.youtubeEmail = this.youtubeEmailTextBox.Text;
			Properties.Settings.Default.Save();
		}

		/// <summary>
		/// ニコニコメールアドレス保存
		/// </summary>
		private void nicoEmailTextBox_TextChanged(object sender , System.Windows.Controls.TextChangedEventArgs e)
		{
			Properties.Settings.Default.nicoEmail = this.nicoEmailTextBox.Text;
			Properties.Settings.Default.Save();
		}

		/// <summary>
		/// YouTubeパスワード保存
		/// </summary>
		private void youtubePassTextBox_PasswordChanged(object sender , System.Windows.RoutedEventArgs e)
		{
			// A non-empty password is encrypted with the YouTube key string and saved on every
			// change.
			if(!string.IsNullOrEmpty(youtubePassTextBox.Password))
			{
				Properties.Settings.Default.youtubePass = EncryptDecryptString.EncryptString(youtubePassTextBox.Password , "YOUTUBE_PASS_ENCRYPTION_KEY");
				Properties.Settings.Default.Save();
			}
			else
			{
				// An empty password clears the stored value only when the page is constructed and
				// the box has focus. For example, a user deleting the last character clears the
				// stored value, but an empty box during setup does not.
				if(IsInitialised == true && this.youtubePassTextBox.IsFocused == true)
				{
					Properties.Settings.Default.youtubePass = "";
					Properties.Settings.Default.Save();
				}
			}
		}

		/// <summary>
		/// ニコニコパスワード保存
		/// </summary>
		private void nicoPassTextBox_PasswordChanged(object sender , System.Windows.RoutedEventArgs e)
		{
			if(!string.IsNullOrEmpty(nicoPassTextBox.Password))
			{
				Properties.Settings.Default.nicoPass = EncryptDecryptString.EncryptString(nicoPassTextBox.Password , "NICO_PASS_ENCRYPTION_KEY");
				Properties.Settings.Default.Save();
			}
			else
			{
				if(IsInitialised == true && this.nicoPassTextBox.IsFocused == true)
				{
					Properties.Settings.Default.nicoPass = "";
					Properties.Settings.Default.Save();
				}
			}
		}


		/// <summary>
		/// 動画保存先参照
		/// </summary>
		private void VideoCopyPathButton_Click(object sender , System.Windows.RoutedEventArgs e)
		{
			// A folder picker that opens on the path currently shown. Cancelling leaves both the
			// setting and the text box unchanged.
			CommonOpenFileDialog dlg = new CommonOpenFileDialog("コピー先フォルダ選択");
			dlg.IsFolderPicker = true;
			dlg.InitialDirectory = this.VideoCopyPathTextBox.Text;
			dlg.DefaultDirectory = this.VideoCopyPathTextBox.Text;

			if(dlg.ShowDialog() == CommonFileDialogResult.Ok)
			{
				// With IsFolderPicker set, FileName is the chosen folder. The text box is then
				// refilled from the saved setting so the two stay equal.
				Properties.Settings.Default.VideoCopyDirectory = dlg.FileName;
				Properties.Settings.Default.Save();
				this.VideoCopyPathTextBox.Text = Properties.Settings.Default.VideoCopyDirectory;
			}
		}

		/// <summary>
		/// 音楽保存先参照
		/// </summary>
		private void MusicCopyPathButton_Click(object sender , System.Windows.RoutedEventArgs e)
		{
			CommonOpenFileDialog dlg = new CommonOpenFileDialog("コピー先フォルダ選択");
			dlg.IsFolderPicker = true;
			dlg.InitialDirectory = this.MusicCopyPathTextBox.Text;
			dlg.DefaultDirectory = this.MusicCopyPathTextBox.Text;

			if(dlg.ShowDialog() == CommonFileDialogResult.Ok)
			{
				Properties.Settings.Default.MusicCopyDirectory = dlg.FileName;
				Properties.Settings.Default.Save();
				this.MusicCopyPathTextBox.Text = Properties.Settings.Default.MusicCopyDirectory;
			}
		}

		/// <summary>
		/// 動画フォーマット変更
		/// </summary>
		private void VideoCopyFormatComboBox_SelectionChanged(object sender , System.Windows.Controls.SelectionChangedEventArgs e)
		{
			// The SelectedValue is the ComboBoxItem itself, and its Tag holds the extension string
			// that is stored. An empty tag is ignored.
			ComboBoxItem selectedItem = this.VideoCopyFormatComboBox.SelectedValue as ComboBoxItem;
			if(!string.IsNullOrEmpty(selectedItem.Tag.ToString()))
			{
				Properties.Settings.Default.VideoCopyFormat = selectedItem.Tag.ToString();
				Properties.Settings.Default.Save();
			}
		}

		/// <summary>
		/// 音楽フォーマット変更
		/// </summary>
		private void MusicCopyFormatComboBox_SelectionChanged(object sender , System.Windows.Controls.SelectionChangedEventArgs e)
		{
			ComboBoxItem selectedItem = this.MusicCopyFormatComboBox.SelectedValue as ComboBoxItem;
			if(!string.IsNullOrEmpty(selectedItem.Tag.ToString()))
			{
				Properties.Settings.Default.MusicCopyFormat = selectedItem.Tag.ToString();
				Properties.Settings.Default.Save();
			}
		}

		/// <summary>
		/// 録画後に動画コピー設定
		/// </summary>
		private void VideoCopyCheckBox_Click(object sender , System.Windows.RoutedEventArgs e)
		{
			// GetValueOrDefault maps an indeterminate check box to false before storing the flag.
			// The detail panel is then switched to match.
			Properties.Settings.Default.doVideoCopyAfterRecord = this.VideoCopyCheckBox.IsChecked.GetValueOrDefault();
			Properties.Settings.Default.Save();

			this.SwitchVideoCopyDetailPanel();
		}

		/// <summary>
		/// 録画後に音楽コピー設定
		/// </summary>
		private void MusicCopyCheckBox_Click(object sender , System.Windows.RoutedEventArgs e)
		{
			Properties.Settings.Default.doMusicCopyAfterRecord = this.MusicCopyCheckBox.IsChecked.GetValueOrDefault();
			Properties.Settings.Default.Save();

			this.SwitchMusicCopyDetailPanel();
		}

		/// <summary>
		/// 録画後にiTunes登録設定(動画)
		/// </summary>
		private void VideoAddItunesCheckBox_Click(object sender , System.Windows.RoutedEventArgs e)
		{
			// Only the flag is stored here. Nothing else on the page reads it after loading.
			Properties.Settings.Default.doVideoAddItunesAfterRecord = this.VideoAddItunesCheckBox.IsChecked.GetValueOrDefault();
			Properties.Settings.Default.Save();
		}

		/// <summary>
		/// 録画後にiTunes登録設定(音楽)
		/// </summary>
		private void MusicAddItunesCheckBox_Click(object sender , System.Windows.RoutedEventArgs e)
		{
			Properties.Settings.Default.doMusicAddItunesAfterRecord = this.MusicAddItunesCheckBox.IsChecked.GetValueOrDefault();
			Properties.Settings.Default.Save();
		}

		/// <summary>
		/// 画質設定
		/// </summary>
		private void VideoCopyCrfComboBox_SelectionChanged(object sender , System.Windows.Controls.SelectionChangedEventArgs e)
		{
			ComboBoxItem selectedItem = this.VideoCopyCrfComboBox.SelectedValue as ComboBoxItem;
			if(!string.IsNullOrEmpty(selectedItem.Tag.ToString()))
			{
				// Only the in-memory field changes first. The save below writes the whole
				// convertSettings object, so fields changed by other handlers are saved as well.
				this.convertSettings.Instance.VideoCrf = selectedItem.Tag.ToString();
				
				try
				{
					// A failed save is logged and reported. The new value stays in Instance, so a
					// later successful save from any handler writes it.
					this.convertSettings.SaveToXmlFile();
				}
				catch(Exception ex)
				{
					ErrorLogs.Write(ex, "CyviMex.Common. RadioSettings.VideoCopyCrfComboBox_SelectionChanged");
					ErrorMessage.Show("設定の保存に失敗しました。\n" + ex.Message);
				}
			}
		}

		/// <summary>
		/// 処理速度設定
		/// </summary>
		private void VideoCopyPresetComboBox_SelectionChanged(object sender , System.Windows.Controls.SelectionChangedEventArgs e)
		{
			ComboBoxItem selectedItem = this.VideoCopyPresetComboBox.SelectedValue as ComboBoxItem;
			if(!string.IsNullOrEmpty(selectedItem.Tag.ToString()))
			{
				this.convertSettings.Instance.VideoPreset = selectedItem.Tag.ToString();
				
				try
				{
					this.convertSettings.SaveToXmlFile();
				}
				catch(Exception ex)
				{
					ErrorLogs.Write(ex, "CyviMex.Common. RadioSettings.VideoCopyPresetComboBox_SelectionChanged");
					ErrorMessage.Show("設定の保存に失敗しました。\n" + ex.Message);
				}
			}
		}

		/// <summary>
		/// サンプリングレート設定
		/// </summary>
		private void MusicCopyARComboBox_SelectionChanged(object sender , System.Windows.Controls.SelectionChangedEventArgs e)
		{
			ComboBoxItem selectedItem = this.MusicCopyARComboBox.SelectedValue as ComboBoxItem;
			if(!string.IsNullOrEmpty(selectedItem.Tag.ToString()))
			{
				// The sampling rate is stored as the item's Tag string, unparsed, the same way as
				// quality, speed and bitrate.
				this.convertSettings.Instance.MusicAr = selectedItem.Tag.ToString();
				
				try
				{
					this.convertSettings.SaveToXmlFile();
				}
				catch(Exception ex)
				{
					ErrorLogs.Write(ex, "CyviMex.Common. RadioSettings.MusicCopyARComboBox_SelectionChanged");
					ErrorMessage.Show("設定の保存に失敗しました。\n" + ex.Message);
				}
			}
		}

		/// <summary>
		/// ビットレート設定
		/// </summary>
		private void MusicCopyABComboBox_SelectionChanged(object sender , System.Windows.Controls.SelectionChangedEventArgs e)
		{
			ComboBoxItem selectedItem = this.MusicCopyABComboBox.SelectedValue as ComboBoxItem;
			if(!string.IsNullOrEmpty(selectedItem.Tag.ToString()))
			{
				this.convertSettings.Instance.MusicAb = selectedItem.Tag.ToString();
				
				try
				{
					this.convertSettings.SaveToXmlFile();
				}
				catch(Exception ex)
				{
					ErrorLogs.Write(ex, "CyviMex.Common. RadioSettings.MusicCopyABComboBox_SelectionChanged");
					ErrorMessage.Show("設定の保存に失敗しました。\n" + ex.Message);
				}
			}
		}

		/// <summary>
		/// ID3タグ付け設定(動画)
		/// </summary>
		private void VideoAddID3CheckBox_Click(object sender , System.Windows.RoutedEventArgs e)
		{
			// "== true" treats an indeterminate state as false. The flag is saved to the XML file,
			// not to the application settings.
			this.convertSettings.Instance.VideoAddID3 = (VideoAddID3CheckBox.IsChecked == true);

			try
			{
				this.convertSettings.SaveToXmlFile();
			}
			catch(Exception ex)
			{
				ErrorLogs.Write(ex, "VideoSettings.VideoAddID3CheckBox_Click");
				ErrorMessage.Show("設定の保存に失敗しました。\n" + ex.Message);
			}
		}

		/// <summary>
		/// ID3タグ付け設定(音楽)
		/// </summary>
		private void MusicAddID3CheckBox_Click(object sender , System.Windows.RoutedEventArgs e)
		{
			this.convertSettings.Instance.MusicAddID3 = (MusicAddID3CheckBox.IsChecked == true);

			try
			{
				this.convertSettings.SaveToXmlFile();
			}
			catch(Exception ex)
			{
				ErrorLogs.Write(ex, "VideoSettings.MusicAddID3CheckBox_Click");
				ErrorMessage.Show("設定の保存に失敗しました。\n" + ex.Message);
			}
		}

		/// <summary>
		/// 動画ライブラリ設定 リピート再生
		/// </summary>
		private void VideoLibraryRepeatPlayCheckBox_Click(object sender, RoutedEventArgs e) {
			// Repeat play for the video library is kept in application settings and saved at once.
			// The music handler below does the same for its own flag.
			Properties.Settings.Default.VideoLibraryRepeatPlay = (VideoLibraryRepeatPlayCheckBox.IsChecked == true);
			Properties.Settings.Default.Save();
		}

		/// <summary>
		/// 音楽ライブラリ設定 リピート再生
		/// </summary>
		private void MusicLibraryRepeatPlayCheckBox_Click(object sender, RoutedEventArgs e) {
			Properties.Settings.Default.MusicLibraryRepeatPlay = (MusicLibraryRepeatPlayCheckBox.IsChecked == true);
			Properties.Settings.Default.Save();
		}

		private void YouTubeDLUpdateButton_Click(object sender, System.Windows.RoutedEventArgs e)
		{
		}
	}
}
