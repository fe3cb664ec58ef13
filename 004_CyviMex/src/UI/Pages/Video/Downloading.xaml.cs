/*
 * Tracks media downloads in a WPF page and turns each finished download into a library entry.
 * Items enter downloadingList at the front through AddDownload, and progress reports from the
 * downloader update their display fields. A "finished" report makes DownloadprogressFinish copy
 * the downloaded files from the working folder into the save folder, get or build a thumbnail,
 * optionally copy or convert the file and add it to iTunes, and then queue the item in
 * libraryAddList. Adding to that list opens the database connection and starts a one-second timer,
 * which writes one queued item to the library per tick, removes it from both lists on the UI
 * thread and sends a completion notification. The two collection classes enable WPF collection
 * synchronization so bound lists can be changed from timer and worker threads.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using CyviMex.Common;
using CyviMex.DB.Sqlite;
using CyviMex.Share;
using CyviMex.UI.Pages.Video;
using CyviMex.Properties;
using Toast = CyviMex.Common.Toast;

namespace CyviMex.UI.Pages.Video
{
    /// <summary>
    /// Downloading.xaml の相互作用ロジック
    /// </summary>
    public partial class Downloading : Page
    {
        /// <summary>
        /// While this is true, RemoveItemFromDownloadingList puts off the removal in 500 ms steps
        /// instead of removing at once.
        /// </summary>
        private bool IsDownloadingListChanged = false;

        /// <summary>
        /// Items currently shown as downloading. It is the DataContext of DownloadingListView, and
        /// new items are inserted at index 0.
        /// </summary>
        public DownloadingCollection downloadingList { get; private set; }
        /// <summary>
        /// Set while the timer handler is writing an item to the library, so a tick that fires
        /// before the previous one has finished skips its turn.
        /// </summary>
        private bool IsLibraryAdding = false;
        /// <summary>
        /// Items waiting to be written to the library database. Its changes open or close the
        /// database connection and start the timer.
        /// </summary>
        public DownloadingCollection libraryAddList { get; private set; }
        private DB.Sqlite.Library dbLibrary = new DB.Sqlite.Library();
        /// <summary>
        /// This first instance is replaced by InitializeCheckLibraryAddListTimer in the
        /// constructor.
        /// </summary>
        private System.Timers.Timer checkLibraryAddListTimer = new System.Timers.Timer();

        /// <summary>
        /// Read once when the page is built. The as cast leaves it null if the application's main
        /// window is not a MainWindow. It is passed to every Toast.
        /// </summary>
        private MainWindow mainWindow = Application.Current.MainWindow as MainWindow;

        /// <summary>
        /// Both collections exist before InitializeComponent runs, so XAML bindings that reach them
        /// see non-null lists. Handlers are attached before any item can be added.
        /// </summary>
        public Downloading()
        {
            downloadingList = new DownloadingCollection();
            libraryAddList = new DownloadingCollection();
            InitializeComponent();

            downloadingList.CollectionChanged += DownloadingList_CollectionChanged;
            libraryAddList.CollectionChanged += LibraryAddList_CollectionChanged;

            DownloadingListView.DataContext = downloadingList;

            InitializeCheckLibraryAddListTimer();
        }

        /// <summary>
        /// タイマーの初期化
        /// </summary>
        private void InitializeCheckLibraryAddListTimer()
        {
            // Starts disabled, and LibraryAddList_CollectionChanged starts it once the queue has
            // items. No SynchronizingObject is set, so Elapsed runs on a thread-pool thread rather
            // than the UI thread.
            checkLibraryAddListTimer = new System.Timers.Timer();
            checkLibraryAddListTimer.Interval = 1000;
            checkLibraryAddListTimer.Enabled = false;
            checkLibraryAddListTimer.Elapsed += CheckLibraryAddListTimer_Elapsed;
        }

        /// <summary>
        /// ダウンロードリストにすでにある動画かどうか調べる
        /// </summary>
        /// <param name="videoinfos"></param>
        /// <returns></returns>
        public bool IsDupDownloadingItem(VideoInfos videoinfos)
        {
            // Compares VideoUrl against every item and keeps looping after a match. An empty list
            // returns false.
            var isdup = false;
            if (downloadingList.Count > 0)
            {
                
                foreach (var item in downloadingList)
                {
                    if (item.VideoUrl == videoinfos.VideoUrl)
                    {
                        isdup = true;
                    }
                }
            }

            return isdup;
        }

        /// <summary>
        /// ダウンロードを開始させる処理
        /// </summary>
        /// <param name="videoinfos">ダウンロードしたい動画の情報</param>
        public async void AddDownload(VideoInfos videoinfos)
        {
            // A URL already in the list shows a message box, and the item is not added.
            foreach (var p in downloadingList)
            {
                if (p.VideoUrl == videoinfos.VideoUrl)
                {
                    MessageBox.Show("現在ダウンロード中の動画です");
                    return;
                }
            }

            // Every dot is removed from the title, so "a.b.mp4" becomes "abmp4". The title is used
            // later in file names, for example by CopyVideo.
            videoinfos.Title = videoinfos.Title.Replace(".", "");


            try
            {
                // If the insert throws, the method waits three seconds and tries once more.
                // Because it is async void, the caller does not wait for this retry.
                downloadingList.Insert(0, videoinfos);
            } catch
            {
                await Task.Delay(3000);
                downloadingList.Insert(0, videoinfos);
            }
        }

        /// <summary>
        /// 直接URLが入力された時の処理
        /// </summary>
        /// <param name="videoUrl">動画のURL</param>
        /// <param name="mediaType">メディアタイプ</param>
        public void AddDownload(string videoUrl, string mediaType)
        {
            // Same duplicate check by URL as the other overload, done before any placeholder is
            // built.
            foreach (var p in downloadingList)
            {
                if (p.VideoUrl == videoUrl)
                {
                    MessageBox.Show("現在ダウンロード中の動画です");
                    return;
                }
            }

            // Placeholder entry: the URL stands in as the title, and the status reads as fetching
            // information.
            VideoInfos Info = new VideoInfos();
            Info.VideoUrl = videoUrl;
            Info.Title = videoUrl;
            Info.StatusText = "情報取得中";
            Info.MediaType = mediaType;

            downloadingList.Insert(0, Info);
        }

        /// <summary>
        /// Removes by reference. An item that is not in the list leaves the list unchanged.
        /// </summary>
        public void FinishDownload(VideoInfos videoinfos)
        {
            downloadingList.Remove(videoinfos);
        }

        /// <summary>
        /// Runs DownloadStart on a thread-pool thread. The returned task completes when
        /// DownloadStart returns.
        /// </summary>
        public async Task DownloadStartTaskAsync(VideoInfos item)
        {
            await Task.Run(() =>
           {
               this.DownloadStart(item);
           });
        }
        /// <summary>
        /// 別スレッドの中で動いてるからawaitで待てない
        /// 終わった時の処理はコールバックで処理する
        /// </summary>
        private void DownloadStart(VideoInfos item)
        {
            
        }

        /// <summary>
        /// ライブラリ追加用クラスを登録する
        /// </summary>
        /// <param name="videoinfos"></param>
        private DB.Sqlite.Library.VideoInfos SetLibraryVideoInfos(VideoInfos videoinfos, string filepath)
        {
            // Maps the display item's fields one to one onto the database record. filepath is the
            // saved file path, which the timer takes from SavedFileFullPath.
            var newitem = new DB.Sqlite.Library.VideoInfos()
            {
                videoUrl = videoinfos.VideoUrl,
                extractor = videoinfos.Extractor,
                vid = videoinfos.Id,
                title = videoinfos.Title,
                description = videoinfos.Description,
                categories = videoinfos.Categories,
                tags = videoinfos.Tags,
                thumbnail = videoinfos.Thumbnail,
                filesize = videoinfos.Filesize,
                duration = videoinfos.Duration,
                filepath = filepath
            };

            return newitem;
        }

        /// <summary>
        /// 保存先のファイル名かぶってたらリネームして(5).mp4みたいな感じにする
        /// </summary>
        /// <param name="fullPath">ファイル名</param>
        /// <returns>パス</returns>
        private string GetSaveFileName(string fullPath)
        {
            // Keeps the base name fixed and raises only the counter. If "D:\v\a.mp4" and
            // "D:\v\a(1).mp4" both exist, the result is "D:\v\a(2).mp4". A path that does not
            // exist is returned unchanged.
            int count = 1;
            string fileNameOnly = System.IO.Path.GetFileNameWithoutExtension(fullPath);
            string extension = System.IO.Path.GetExtension(fullPath);
            string path = System.IO.Path.GetDirectoryName(fullPath);
            string newFilePath = fullPath;

            while (System.IO.File.Exists(newFilePath))
            {
                // The counter is formatted before it increments, so the first candidate carries
                // (1).
                string tempFileName = string.Format("{0}({1})", fileNameOnly, count++);
                newFilePath = System.IO.Path.Combine(path, tempFileName + extension);
            }

            return newFilePath;
        }

        /// <summary>
        /// ディレクトリをまるまる移動させる
        /// </summary>
        /// <param name="sourcePath"></param>
        /// <param name="movePath"></param>
        private void MoveDirectory(string sourcePath, string movePath)
        {
            //移動先のディレクトリが存在しなかったら作る
            ClearDirectory(movePath);

            //ファイルのコピー、移動処理
            foreach (string file in Directory.GetFiles(sourcePath))
            {
                // The copy does not overwrite. ClearDirectory has already deleted the files
                // directly in movePath, so a file with the same name there no longer blocks it.
                File.Copy(file, System.IO.Path.Combine(movePath, System.IO.Path.GetFileName(file)));
            }

            //フォルダのコピー、移動処理
            foreach (string directory in Directory.GetDirectories(sourcePath))
            {
                // Each subfolder goes through this same method, which clears or creates its own
                // target folder first.
                MoveDirectory(directory, System.IO.Path.Combine(movePath, System.IO.Path.GetFileName(directory)));
            }

            //移動元のディレクトリを削除
            try
            {
                // The source tree is deleted only after all copies are done. A failure here is
                // ignored and leaves the source in place.
                Directory.Delete(sourcePath, true);
            }
            catch { }
            return;
        }

        /// <summary>
        /// フォルダの中身を空にする
        /// </summary>
        /// <param name="path"></param>
        private void ClearDirectory(string path)
        {
            // Deletes files at every depth but keeps the subfolders themselves, so the result is
            // an empty tree of folders. A missing path is created instead. Any exception ends the
            // work silently, possibly partway through.
            try
            {
                if (Directory.Exists(path))
                {
                    foreach (string file in Directory.GetFiles(path))
                    {
                        File.Delete(file);
                    }

                    foreach (string directory in Directory.GetDirectories(path))
                    {
                        ClearDirectory(directory);
                    }
                } else
                {
                    Directory.CreateDirectory(path);
                }

            }
            catch (Exception)
            {
            }
        }


        /// <summary>
        /// ビデオライブラリをリセットする
        /// </summary>
        private void ResetVideoLibrary()
        {
            
        }

        /// <summary>
        /// 音楽ライブラリをリセットする
        /// </summary>
        private void ResetMusicLibrary()
        {
            
        }

        /// <summary>
        /// ダウンロード中のタブとダウンロードしたタブのトグルボタンの状態をタブと合わせる
        /// </summary>
        private void ResetToggleDownloadingTabButton()
        {
            // Expects the selected item to be a TabItem, and its Name decides the toggles. Any
            // name other than the two tabs falls back to the downloading state, so exactly one
            // toggle ends up checked.
            switch ((this.DownloadingTabControl.SelectedItem as TabItem).Name)
            {
                case "DownloadingTab":
                    DownloadingTabButton.IsChecked = true;
                    DownloadedTabButton.IsChecked = false;
                    break;
                case "DownloadedTab":
                    DownloadingTabButton.IsChecked = false;
                    DownloadedTabButton.IsChecked = true;
                    break;
                default:
                    DownloadingTabButton.IsChecked = true;
                    DownloadedTabButton.IsChecked = false;
                    break;
            }
        }

        /// <summary>
        /// 通知用クラスを作る
        /// </summary>
        /// <param name="videoinfos"></param>
        /// <returns></returns>
        private NotificationItem SetNewNotificationItemForVideo(VideoInfos videoinfos)
        {
            // actvalue names the library page for the media type, such as "library.MUSIC". The
            // item is stored as already read.
            NotificationItem notiItem = new NotificationItem();
            notiItem.title = videoinfos.MediaTypeText;
            notiItem.msg = "「" + videoinfos.Title + "」のダウンロードが終了しました。";
            notiItem.imgtype = "video";
            notiItem.acttype = "page";
            notiItem.actvalue = "library." + videoinfos.MediaType;
            notiItem.isRead = true;
            notiItem.isImportant = false;

            return notiItem;
        }
        /// <summary>
        /// The displayed title and icon come from mediatype: "MUSIC" gives the music pair, and any
        /// other value, null included, gives the video pair.
        /// </summary>
        private NotificationItem SetAnyNotification(string title, string msg, string mediatype, string actiontype, string actvalue)
        {
            NotificationItem notiItem = new NotificationItem();
            if (mediatype == "MUSIC")
            {
                notiItem.title = "音楽";
                notiItem.imgtype = "music";
            } else
            {
                notiItem.title = "動画";
                notiItem.imgtype = "video";
            }
            notiItem.msg = msg;
            notiItem.acttype = actiontype;
            notiItem.actvalue = actvalue;
            notiItem.isRead = true;
            notiItem.isImportant = false;

            return notiItem;
        }
        /// <summary>
        /// Records the completion in the notification store, then shows a toast for the same item.
        /// </summary>
        private void SendNotification(VideoInfos videoinfos)
        {
            NotificationItem item = SetNewNotificationItemForVideo(videoinfos);

            Notification noti = new Notification();
            noti.Add(item);

            var toast = new Toast(mainWindow);
            toast.SendDownloadCompleted(videoinfos);
        }

        /// <summary>
        /// The toast gets an action only when actvalue is non-empty. The error calls pass "", so
        /// their toasts carry an empty dictionary, while the "folder" calls carry the new file
        /// path.
        /// </summary>
        private void SendAnyNotification(string title, string msg, string mediatype, string actiontype, string actvalue, string toastMsg)
        {

            NotificationItem item = SetAnyNotification(title, msg, mediatype, actiontype, actvalue);

            Notification noti = new Notification();
            noti.Add(item);
            Dictionary<string, string> when = new Dictionary<string, string>();
            if (!string.IsNullOrEmpty(actvalue)) {
                when.Add("action", actiontype);
                when.Add("actvalue", actvalue);
            }

            var toast = new Toast(mainWindow);
            toast.Send(toastMsg, title, when);
        }

        /// <summary>
        /// Picks the video or music copy settings by MediaType, then either copies the file as it
        /// is or converts it. Success and the handled failures are reported through
        /// SendAnyNotification rather than thrown.
        /// </summary>
        private void CopyVideo(string filePath, VideoInfos videoinfos)
        {

            string mediatypetext = "動画";
            string copyTo = Properties.Settings.Default.VideoCopyDirectory;
            string copyFormat = Properties.Settings.Default.VideoCopyFormat;
            if (videoinfos.MediaType == "MUSIC") {
                mediatypetext = "音楽";
                copyTo = Properties.Settings.Default.MusicCopyDirectory;
                copyFormat = Properties.Settings.Default.MusicCopyFormat;
            }

            // An empty or null copy folder setting stops the copy with an error notification that
            // carries no action.
            if (string.IsNullOrEmpty(copyTo))
            {
                this.SendAnyNotification(videoinfos.Title, "「" + videoinfos.Title + "」のコピー先のフォルダが設定されていないためコピーを中断しました。", videoinfos.MediaType, "error", "",  mediatypetext + "のコピーに失敗");
                return;
            }
            if (!Directory.Exists(copyTo))
            {
                Directory.CreateDirectory(copyTo);
            }
            string newFilePath = "";
            // The value "copy" means a plain file copy that keeps the source extension. Any other
            // value is appended after the escaped title as the target extension and selects
            // conversion.
            if (copyFormat == "copy")
            {
                newFilePath = copyTo + @"\" + SpecialChars.EscapeTitleString(videoinfos.Title) + System.IO.Path.GetExtension(filePath);
                try
                {
                    // Overwrite is true, so copying the same title again replaces the earlier
                    // file. The specific catch clauses come before the general one, since C# uses
                    // the first compatible clause.
                    System.IO.File.Copy(filePath, newFilePath, true);
                    this.SendAnyNotification(videoinfos.Title, "「" + videoinfos.Title + "」のコピーが終了しました。", videoinfos.MediaType, "folder", newFilePath, mediatypetext + "のコピー完了");
                } catch (System.IO.FileNotFoundException)
                {
                    this.SendAnyNotification(videoinfos.Title, "「" + videoinfos.Title + "」のコピー元のファイルが見つからなかったため、コピーに失敗しました。", videoinfos.MediaType, "error", "", mediatypetext + "のコピーに失敗");
                } catch (System.IO.DirectoryNotFoundException)
                {
                    this.SendAnyNotification(videoinfos.Title, "「" + videoinfos.Title + "」のコピー先のフォルダが存在しないため、コピーに失敗しました。", videoinfos.MediaType, "error", "", mediatypetext + "のコピーに失敗");
                } catch (System.UnauthorizedAccessException)
                {
                    this.SendAnyNotification(videoinfos.Title, "「" + videoinfos.Title + "」のコピー先のファイルへのアクセスが拒否されたため、コピーに失敗しました。", videoinfos.MediaType, "error", "", mediatypetext + "のコピーに失敗");
                } catch (Exception)
                {
                    this.SendAnyNotification(videoinfos.Title, "「" + videoinfos.Title + "」のコピーに失敗しました。", videoinfos.MediaType, "error", "", mediatypetext + "のコピーに失敗");
                }
            } else
            {

                // Example: with copyTo "E:\out", an escaped title "song" and copyFormat ".mp3",
                // the target becomes "E:\out\song.mp3".
                newFilePath = copyTo + @"\" + SpecialChars.EscapeTitleString(videoinfos.Title) + copyFormat;
                try
                {
                    var convert = new VideoConvert();
                    // The success notification is sent from ConvertCompleted, so it arrives only
                    // when the converter raises that event. The catch below covers only failures
                    // thrown while setting up or starting.
                    convert.ConvertCompleted += (s, e) =>
                    {
                        this.SendAnyNotification(videoinfos.Title, "「" + videoinfos.Title + "」のコピーが終了しました。", videoinfos.MediaType, "folder", newFilePath, mediatypetext + "のコピー完了");
                    };
                    string ffmpegOptions = "";
                    // The options are chosen from the display label, "動画" or "音楽", not from
                    // MediaType.
                    ffmpegOptions = ID3.GetCopyFfmpegOptions(mediatypetext);
                    convert.Start(filePath, newFilePath, videoinfos.MediaType, ffmpegOptions, true, false);
                } catch (Exception er)
                {
                    ErrorLogs.Write(er, "CopyVideo:コピーに失敗しました");
                    this.SendAnyNotification(videoinfos.Title, "コピーに失敗しました。", videoinfos.MediaType, "error", "", mediatypetext + "のコピーに失敗");
                    return;
                }
            }
        }

        private void DownloadingList_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
        }

        private void downloadedList_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
        }

        /// <summary>
        /// Runs on every change. Each change that leaves the list non-empty requests the connection
        /// open, and a removal that empties the list closes it. Errors are logged and not rethrown.
        /// </summary>
        private void LibraryAddList_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e) {

            try
            {
                if (libraryAddList.Count > 0)
                {
                    dbLibrary.ConnectionOpen();
                    if (!checkLibraryAddListTimer.Enabled)
                    {
                        checkLibraryAddListTimer.Start();
                    }
                }
                else
                {
                    dbLibrary.ConnectionClose();
                }
                
            }
            catch (Exception er)
            {
                ErrorLogs.Write(er, "CyviMex.UI.Pages.Video.Downloading.LibraryAddList_CollectionChanged");
            }
        }

        /// <summary>
        /// ライブラリに登録する処理を行うためのタイマー
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CheckLibraryAddListTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Handles at most one queued item per tick, always the front one, so N items take at
            // least N ticks of about one second. If the library write throws, the item stays at
            // index 0 and is retried on a later tick.
            if (libraryAddList.Count > 0)
            {
                if (!IsLibraryAdding) {

                    try
                    {
                        var item = libraryAddList[0];

                        // Set after the item is read and cleared in finally, so even after an
                        // exception the next tick can work.
                        IsLibraryAdding = true;

                        if (item.MediaType == "MUSIC")
                        {
                            //ライブラリに追加
                            dbLibrary.AddMusic(SetLibraryVideoInfos(item, item.SavedFileFullPath));
                            //ライブラリをリセット
                            ResetMusicLibrary();
                        }
                        else
                        {
                            //ライブラリに追加
                            dbLibrary.AddVideo(SetLibraryVideoInfos(item, item.SavedFileFullPath));
                            //ライブラリをリセット
                            ResetVideoLibrary();
                        }

                        // Both removals run on the UI thread, and this timer thread waits until
                        // they are done. Removing the last queued item raises
                        // LibraryAddList_CollectionChanged there, which closes the database
                        // connection.
                        this.Dispatcher.Invoke(() =>
                        {
                            //ダウンロードリストから削除
                            RemoveItemFromDownloadingList(item);
                            libraryAddList.Remove(item);
                        });

                        // Status and notification follow the removal. The item object is still
                        // referenced here even though it has left both lists.
                        item.StatusText = "完了";

                        SendNotification(item);
                    }
                    catch (Exception er)
                    {
                        ErrorLogs.Write(er, "CheckLibraryAddListTimer_Elapsed - downloadList.Remove");
                    } finally
                    {
                        IsLibraryAdding = false;
                    }

                }
            }
        }

        /// <summary>
        /// youtubeダウンローダー.exe(仮)から受け取った進行状況を表示させるイベント
        /// </summary>
        private async void DownloadprogressChanged(VideoInfos videoinfos, string allinfo, string taskname
            , double progress, string maxSize, string downloadedSize, string eta, string savedDirectory)
        {
            //キャンセルされたときの処理
            if (taskname == "Canceled")
            {
                // The downloader's state arrives as taskname. "Canceled", "finished", "download"
                // and "ffmpeg" are handled, and any other value changes nothing. A cancelled item
                // shows its cancel state for one second before it leaves the list.
                videoinfos.StatusText = "キャンセル";
                videoinfos.Progress = 0;
                videoinfos.ProgressText = "キャンセル";
                videoinfos.ESTText = "";

                await Task.Delay(1000);

                try
                {
                    if (downloadingList.Count > 0)
                    {
                        downloadingList.Remove(videoinfos);
                    }
                }
                catch (Exception er)
                {
                    ErrorLogs.Write(er, "DownloadprogressChanged - downloadList.Remove");
                }
            }

            //完了した時の処理
            if (taskname == "finished")
            {
                // All remaining work for a finished item, from copying files to queuing it for the
                // library, happens in DownloadprogressFinish.
                DownloadprogressFinish(videoinfos, savedDirectory);
            }

            //ダウンロード中状態のときの処理
            if (taskname == "download")
            {
                // A progress of 0 leaves the fields as they were. Example: 42.5 shows "42.5%" with
                // the given ETA and size.
                if (progress != 0)
                {
                    videoinfos.StatusText = "ダウンロード中";
                    videoinfos.Progress = progress;
                    videoinfos.ProgressText = progress.ToString() + "%";
                    videoinfos.IsProgressIndeterminate = false;
                    videoinfos.ESTText = eta;
                    videoinfos.FileSizeText = maxSize;
                }

                // A value of -1 first passes the block above, since it is not 0. This block then
                // overwrites those fields with an indeterminate bar and an unknown ETA and size.
                if (progress == -1)
                {
                    videoinfos.StatusText = "ダウンロード中";
                    videoinfos.Progress = 0;
                    videoinfos.ProgressText = "・・・処理中・・・";
                    videoinfos.IsProgressIndeterminate = true;
                    videoinfos.ESTText = "不明";
                    videoinfos.FileSizeText = "不明";
                }

            }

            //エンコード中状態の時の処理
            if (taskname == "ffmpeg")
            {
                videoinfos.StatusText = "変換中";
                // The bar is shown full during conversion, with no percentage or ETA text.
                videoinfos.Progress = 100;
                videoinfos.ProgressText = "";
                videoinfos.ESTText = "";
            }
        }


        /// <summary>
        /// ダウンロードが完了した時の処理
        /// </summary>
        /// <param name="videoinfos"></param>
        /// <param name="savedDirectory"></param>
        private void DownloadprogressFinish(VideoInfos videoinfos, string savedDirectory)
        {
            // Called once the downloader reports "finished". savedDirectory is the downloader's
            // working folder; its files are copied into the library folder and the folder is
            // deleted at the end, unless an error stops the processing first.
            videoinfos.Progress = 100;
            videoinfos.ProgressText = "";
            videoinfos.ESTText = "";
            videoinfos.StatusText = "ファイル移動中";

            //保存先のディレクトリ
            var saveDirectory = Properties.Settings.Default.SaveDirectory + @"\" + videoinfos.MediaType + @"\" + SpecialChars.Delete(videoinfos.Extractor) + "_" + SpecialChars.Delete(videoinfos.Id);

            //サムネイルの保存先
            string thumbnailPath = saveDirectory + @"\" + Path.GetFileName(videoinfos.Thumbnail);

            //保存先のディレクトリがとりあえずあるかどうか
            try
            {
                // A failure here is only logged, and processing goes on.
                Directory.CreateDirectory(saveDirectory);
            }
            catch (Exception er)
            {
                ErrorLogs.Write(er, "DownloadprogressChanged - CreateDirectory");
            }

            try
            {
                //保存先に動画ファイルを移動させる
                if (!Directory.Exists(savedDirectory))
                {
                    // A missing working folder counts as a failed download. The user sees an
                    // error, and the item leaves the downloading list without being queued for the
                    // library.
                    ErrorMessage.Show("ダウンロードに失敗しました");
                    this.RemoveItemFromDownloadingList(videoinfos);
                    return;
                }
                // Each file in the working folder is handled on its own, and the steps below run
                // once per file.
                foreach (var file in Directory.GetFiles(savedDirectory))
                {
                    string filePath = file;
                    //flvだったらmp4に変換する
                    if (Path.GetExtension(filePath) == ".flv")
                {
                    videoinfos.StatusText = "変換中";
                    // The .mp4 sits next to the .flv with the same base name, so "x.flv" gives
                    // "x.mp4" in the same folder. The copy below reads the .mp4, so the conversion
                    // output must exist by then.
                    string convertFp = Path.Combine(Path.GetDirectoryName(filePath), Path.GetFileNameWithoutExtension(filePath) + ".mp4");
                        VideoConvert convert = new VideoConvert();
                        convert.Start(filePath, convertFp, videoinfos.MediaType, "", false, true);

                    filePath = convertFp;
                }
                //保存先に動画ファイルを移動させる
                //ファイル名が重複していた場合は別名にして保存する
                string newFilePath = GetSaveFileName(System.IO.Path.Combine(saveDirectory, System.IO.Path.GetFileName(filePath)));
                // GetSaveFileName has already picked a free name, so this copy without overwrite
                // does not collide with an earlier file.
                File.Copy(filePath, newFilePath);
                    //ファイル名が重複していた場合は別名を付けたのでサムネもそれに合わせる
                    videoinfos.StatusText = "サムネイル取得中";
                    // The thumbnail is named after the saved file, so a renamed copy such as
                    // "a(1).mp4" gets "a(1)" plus the thumbnail extension in the images subfolder.
                    var saveFileName = Path.GetFileNameWithoutExtension(newFilePath);
                string thumbExt = Path.GetExtension(videoinfos.Thumbnail);
                // Path.GetExtension returns null for a null Thumbnail and "" for a name without an
                // extension. Both fall back to ".jpg".
                if(string.IsNullOrEmpty(thumbExt))
                {
                    thumbExt = ".jpg";
                }
                thumbnailPath = saveDirectory + @"\images\" + saveFileName + thumbExt;
                //サムネイルのダウンロード
                if (!string.IsNullOrEmpty(videoinfos.Thumbnail))
                {
                    // Started only when a thumbnail URL exists. For VIDEO items, the later check
                    // on thumbnailPath decides whether the ffmpeg frame is used instead.
                    DownloadImgAsyc.Async(videoinfos.Thumbnail, thumbnailPath);
                }

                //プロパティに保存先のパスを指定しておく
                    videoinfos.SavedFileFullPath = newFilePath;

                //ライブラリ登録のためにLibraryAddListに追加
                    videoinfos.StatusText = "ライブラリに登録中";
                    // Adding to the queue opens the database connection and starts the library
                    // timer, which later removes the item from the downloading list.
                    libraryAddList.Add(videoinfos);

                if (videoinfos.MediaType == "VIDEO")
                {
                    //ライブラリ用サムネイルをffmpegから作成
                    FfmpegController ffmpeg = new FfmpegController();
                        // Makes a frame image from the saved file using the given width and height
                        // strings. It is used only when no downloaded thumbnail exists at
                        // thumbnailPath.
                        ffmpeg.MakeThumbnail(newFilePath, "240", "136", 10);
                        if(!File.Exists(thumbnailPath))
                        {
                            //ffmpegから作成したサムネをコピーする
                            var di = new System.IO.DirectoryInfo(System.IO.Path.GetDirectoryName(newFilePath) + @"\images\" + System.IO.Path.GetFileNameWithoutExtension(thumbnailPath) + @"\");
                            // Searches recursively under the saved file's folder, then images,
                            // then the thumbnail base name, and copies the first .jpg found over
                            // thumbnailPath. An empty result leaves no thumbnail.
                            var files = di.GetFiles("*.jpg", System.IO.SearchOption.AllDirectories);
                            if (files.Length > 0)
                        {
                                try
                                {
                                    File.Copy(files[0].FullName, thumbnailPath, true);
                                }
                                catch(Exception er)
                                {
                                    ErrorLogs.Write(er, "CyviMex.Common.FfmpegController.DownloadprogressFinish.CopyJpeg");
                                }
                            }
                        }
                        // The copy and iTunes steps are separate settings for each media type. An
                        // iTunes failure is reported by notification and does not stop processing.
                        if(Properties.Settings.Default.doVideoCopyAfterRecord)
                        {
                            CopyVideo(newFilePath, videoinfos);
                        }
                        if(Properties.Settings.Default.doVideoAddItunesAfterRecord)
                        {
                            try {
                                iTunes.AddFile(newFilePath);
                            } catch
                            {
                                this.SendAnyNotification(videoinfos.Title, "「" + videoinfos.Title + "」のiTunes登録に失敗しました。", videoinfos.MediaType, "error", "", videoinfos.MediaType + "のiTunes登録に失敗");
                            }

                        }
                    } else if (videoinfos.MediaType == "MUSIC")
                    {
                        // MUSIC items skip the ffmpeg thumbnail. A MediaType other than VIDEO or
                        // MUSIC gets neither branch.
                        if (Properties.Settings.Default.doMusicCopyAfterRecord)
                        {
                            CopyVideo(newFilePath, videoinfos);
                        }
                        if (Properties.Settings.Default.doMusicAddItunesAfterRecord)
                        {
                            try {
                                iTunes.AddFile(newFilePath);
                            }
                            catch
                            {
                                this.SendAnyNotification(videoinfos.Title, "「" + videoinfos.Title + "」のiTunes登録に失敗しました。", videoinfos.MediaType, "error", "", videoinfos.MediaType + "のiTunes登録に失敗");
                            }
                        }
                    }
                }

            }
            catch (Exception err)
            {
                // Any failure after the working folder check lands here. The item may then stay in
                // the downloading list, since only the library timer removes it. The working
                // folder is kept.
                ErrorLogs.Write(err, "CyviMex.Common.FfmpegController.DownloadprogressFinish");
                return;
            }

            //ダウンロードの中間ファイルは削除する
            try
            {
                // Reached only when the loop ended without an exception. The whole working folder
                // is deleted recursively, and a failure is only logged.
                Directory.Delete(savedDirectory, true);
            }
            catch (Exception err)
            {
                ErrorLogs.Write(err, "DownloadprogressChanged - Directory.Delete");
            }

        }

        /// <summary>
        /// Removes the item directly unless IsDownloadingListChanged is set, in which case it
        /// checks again every 500 ms. Because it is async void, callers return before a deferred
        /// removal happens.
        /// </summary>
        private async void RemoveItemFromDownloadingList(VideoInfos item)
        {
            if (IsDownloadingListChanged)
            {
                await Task.Delay(500);
                this.RemoveItemFromDownloadingList(item);
            }
            else
            {
                downloadingList.Remove(item);
            }
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
        }

        private void LibraryButton_Click(object sender, RoutedEventArgs e)
        {
            // Reads the row's item from the clicked button's DataContext. The cast throws if the
            // sender is not a Button or the context is not a VideoInfos.
            var item = (VideoInfos)((Button)sender).DataContext;
        }

        private void DownloadingTabButton_Click(object sender, RoutedEventArgs e)
        {
            // Selecting the tab raises SelectionChanged, which also resyncs the toggles. The
            // direct call after it keeps the toggles right when the tab was already selected.
            if(!DownloadingTab.IsSelected)
            {
                DownloadingTab.IsSelected = true;
            }
            ResetToggleDownloadingTabButton();
        }

        private void DownloadedTabButton_Click(object sender, RoutedEventArgs e)
        {
            if(!DownloadedTab.IsSelected)
            {
                DownloadedTab.IsSelected = true;
            }
            ResetToggleDownloadingTabButton();
        }

        private void DownloadingTabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ResetToggleDownloadingTabButton();
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            PageScrollViewer.Focus();
        }
    }
    /// <summary>
    /// Collection of download items. The constructor registers it with WPF binding together with a
    /// private lock, so WPF locks on that object when it reads the collection for bound views.
    /// </summary>
    public class DownloadingCollection : ObservableCollection<VideoInfos>
    {
        //「System.NotSupportedException」を防ぐ為
        private object _lockObject = new object();
        public DownloadingCollection()
        {
            System.Windows.Data.BindingOperations.EnableCollectionSynchronization(this, _lockObject);
        }
    }
    /// <summary>
    /// Same setup as DownloadingCollection, with its own lock object.
    /// </summary>
    public class DownloadedCollection : ObservableCollection<VideoInfos>
    {
        //「System.NotSupportedException」を防ぐ為
        private object _lockObject = new object();
        public DownloadedCollection()
        {
            System.Windows.Data.BindingOperations.EnableCollectionSynchronization(this, _lockObject);
        }
    }

    public class DownloadCountNow
    {
        /// <summary>
        /// カウント数
        /// </summary>
        public int Num { get; set; }

        public string NumText
        {
            get
            {
                // Wraps the count in full-width parentheses, so a Num of 3 gives "（3）".
                return "（" + Num.ToString() + "）";
            }
        }

        public DownloadCountNow()
        {
            Num = 0;
        }

        
    }
}
