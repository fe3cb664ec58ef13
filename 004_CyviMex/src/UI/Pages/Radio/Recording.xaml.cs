/*
 * Shows the scheduled radio recordings that are running and runs a queue of downloaded recordings
 * for the Recording page. A one-second timer polls the task scheduler's radio-recorder folder
 * while the main window reports this page as current. On each poll it rebuilds recordingList from
 * each running task's description string and then nudges the download queue. Adding an item to
 * downloadingList starts RecDownload through its CollectionChanged handler, and
 * timeFreeDownloadingItems marks the item being downloaded, so later items wait behind it.
 * Progress events from RadioRecorder update the row; on finished or canceled the item leaves both
 * lists, is stored in the SQLite library, is announced, may be copied or converted, and the next
 * item starts.
 */
using CyviMex.Common;
using CyviMex.DB.Sqlite;
using CyviMex.Radio;
using CyviMex.Share;
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;

namespace CyviMex.UI.Pages.Radio
{
    /// <summary>
    /// Recording.xaml の相互作用ロジック
    /// </summary>
    public partial class Recording : Page
    {
        /// <summary>
        /// Shared between the timer callback and SetRecordingItems. The callback reads it on timer
        /// threads and skips a refresh while it is raised.
        /// </summary>
        private bool isRecordingListChanging = false;
        /// <summary>
        /// Scheduled recordings running right now. Each timer tick rebuilds the whole list, and it
        /// is the DataContext of RecordingListView. Its count, added to the queue count, makes up
        /// the Recording tab label.
        /// </summary>
        public RecordingCollection recordingList { get; private set; }

        public object DispInfos { get; private set; }

        /// <summary>
        /// Download queue. Index 0 is the current or next item, and adding an item is what starts a
        /// download, through DownloadingList_CollectionChanged.
        /// </summary>
        public DownloadingCollection downloadingList { get; private set; }

        /// <summary>
        /// Resolved once at construction. The as-cast leaves it null when the main window is not a
        /// MainWindow, and then every use below throws inside its own try and is logged.
        /// </summary>
        private MainWindow mainWindow = System.Windows.Application.Current.MainWindow as MainWindow;
        /// <summary>
        /// Items whose download has started and has not yet finished, been canceled or failed.
        /// RecDownload adds to it only while it is empty, and RecNextDownload uses it to avoid
        /// restarting the head of the queue.
        /// </summary>
        private List<DownloadRecordItem> timeFreeDownloadingItems = new List<DownloadRecordItem>();

        /// <summary>
        /// Both collections exist before InitializeComponent, and the handlers and bindings are
        /// attached after it. The polling timer starts last, once both lists and their handlers are
        /// in place.
        /// </summary>
        public Recording()
        {

            recordingList = new RecordingCollection();
            downloadingList = new DownloadingCollection();

            this.InitializeComponent();

            recordingList.CollectionChanged += RecordingList_CollectionChanged;
            RecordingListView.DataContext = recordingList;

            downloadingList.CollectionChanged += DownloadingList_CollectionChanged;
            DownloadingListView.ItemsSource = downloadingList;

            InitializeCheckTaskSchedulerTimer();
        }

        /// <summary>
        /// Registers a scheduled recording for item through RadioRecorder.Record, passing an empty
        /// second argument, and returns the scheduler task. It returns null when item is null or
        /// when Record throws; the exception is logged and not rethrown, so callers must check for
        /// null.
        /// </summary>
        public Microsoft.Win32.TaskScheduler.Task AddRecordTask(RadioRecordingInfo item)
        {
            Microsoft.Win32.TaskScheduler.Task result = null;
            if (item != null)
            {
                try
                {
                    RadioRecorder radioRecorder = new RadioRecorder();
                    result = radioRecorder.Record(item, "");
                }
                catch (Exception e)
                {
                    ErrorLogs.Write(e, "Pages.Radio.Recording.AddRecordTask");
                }
            }
            return result;
        }

        /// <summary>
        /// Elapsed on a System.Timers.Timer with no synchronizing object runs on a thread-pool
        /// thread, not the UI thread. For that reason any UI work reached from the tick goes
        /// through a Dispatcher.
        /// </summary>
        private void InitializeCheckTaskSchedulerTimer()
        {
            //CheckTaskSchedulerのタイマー
            Timer checkTaskSchedulerTimer = new Timer();
            checkTaskSchedulerTimer.Interval = 1000; //1秒
            checkTaskSchedulerTimer.Elapsed += CheckTaskSchedulerTimer_Elapsed;
            // Setting Enabled starts the timer. AutoReset defaults to true, so it fires again
            // every second.
            checkTaskSchedulerTimer.Enabled = true;
        }
        /// <summary>
        /// Refreshes only when the main window's pageNow equals radio.recording, ignoring case, and
        /// no rebuild is in progress. Because of this, the running list and the queue nudge both
        /// pause while another page is shown. A null pageNow throws and is logged, and the tick is
        /// skipped.
        /// </summary>
        private void CheckTaskSchedulerTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                string @this = "radio.recording";
                if (mainWindow.pageNow.ToLower() == @this.ToLower() && !isRecordingListChanging)
                {
                    SetRecordingItems();
                }
            }
            catch (Exception ex)
            {
                ErrorLogs.Write(ex, "CyviMex.UI.Pages.Radio.Recording.CheckTaskSchedulerTimer_Elapsed");
            }

        }
        /// <summary>
        /// Rebuilds recordingList from scratch. Task data is gathered on the calling timer thread,
        /// then the list is cleared and refilled inside Dispatcher.Invoke, which blocks until the
        /// UI thread has finished. It ends by calling RecNextDownload, so the download queue is
        /// retried on every refresh.
        /// </summary>
        private void SetRecordingItems()
        {
            try
            {
                // Raised before the rebuild and lowered after it, so timer ticks that arrive
                // meanwhile skip SetRecordingItems. If an exception escapes, the catch below lowers it.
                isRecordingListChanging = true;

                //現在実行中のラジオ録音一覧を取得
                var ts = new CyviMex.Common.TaskScheduler();
                // Only tasks in the radio recorder folder are considered. With none running, the
                // list is simply cleared below.
                var runningTasks = ts.GetAllRunningTask(ts.radioRecorderFolder);
                List<RecordListItem> recordedItems = new List<RecordListItem>();
                if (runningTasks.Count > 0)
                {
                    foreach (var runningTask in runningTasks)
                    {
                        if (runningTask != null)
                        {
                            // Any exception for one task drops only that task, so the remaining
                            // running tasks are still listed.
                            try
                            {
                                // The running entry is fetched again as a full task so its
                                // definition can be read. The registration description carries the
                                // programme metadata that SetRecordListInfoFromTask parses.
                                var task = ts.GetTask(runningTask.Name, ts.radioRecorderFolder);
                                RecordListItem recordListItem = SetRecordListInfoFromTask(task.Definition.RegistrationInfo.Description);
                                recordListItem.Task = runningTask;
                                // Scheduler times replace any Starttime or Endtime parsed from the
                                // description. The start is the last run time and the end adds the
                                // task's execution time limit; for example, a last run at 21:00
                                // with a 2-hour limit gives 21:00 to 23:00.
                                recordListItem.StartTime = task.LastRunTime;
                                recordListItem.EndTime = recordListItem.StartTime + task.Definition.Settings.ExecutionTimeLimit;
                                recordListItem.StartTimeText = recordListItem.StartTime.ToString("HH:mm");
                                recordListItem.EndTimeText = recordListItem.EndTime.ToString("HH:mm");

                                // Elapsed time since the start, shown as hh:mm:ss. For example, a
                                // start at 21:00 and a current time of 21:05:30 gives 00:05:30,
                                // and the custom format leaves out any days component.
                                recordListItem.StatusText = (DateTime.Now - recordListItem.StartTime).ToString(@"hh\:mm\:ss");
                                recordedItems.Add(recordListItem);
                            }
                            catch
                            {
                            }
                        }

                    }
                }
                // The list is bound to RecordingListView, so clearing and refilling must happen on
                // the UI thread. Each Clear and Add raises CollectionChanged, which updates the
                // tab count.
                this.Dispatcher.Invoke(new Action(() =>
                {
                    try
                    {
                        if (recordingList.Count > 0)
                        {
                            recordingList.Clear();
                        }
                    }
                    catch
                    {
                    }
                    if (recordedItems.Count > 0)
                    {
                        foreach (var item in recordedItems)
                        {
                            recordingList.Add(item);
                        }
                    }
                }));
                // Lowered only after Invoke has returned, so the next tick starts from a finished
                // list.
                isRecordingListChanging = false;
                RecNextDownload();
            }
            catch (Exception ex)
            {
                isRecordingListChanging = false;
                ErrorLogs.Write(ex, "CyviMex.UI.Pages.Radio.Recording.SetRecordingItems");
            }
        }
        /// <summary>
        /// Always returns true. The page-visibility test that actually gates refreshes is in
        /// CheckTaskSchedulerTimer_Elapsed.
        /// </summary>
        private bool IsThisPageDisplayed()
        {
            return true;
        }
        /// <summary>
        /// Asks the library's radio page to reload, marshalled through this page's Dispatcher so it
        /// can be called from any thread.
        /// </summary>
        private void ResetRadioLibrary()
        {
            try
            {
                this.Dispatcher.Invoke(new Action(() =>
                {
                    mainWindow.LibraryPage.RadioPage.ResetRadioLibrary();
                }));
            }
            catch (Exception e)
            {
                ErrorLogs.Write(e, "CyviMex.UI.Pages.Radio.Recording.");
            }
        }
        /// <summary>
        /// Keeps the two toggle buttons matched to the selected tab, with exactly one of them
        /// checked. Any tab other than RecordedTab checks the Recording button. With no tab
        /// selected the cast yields null and .Name throws, so the error is logged and the buttons
        /// stay as they were.
        /// </summary>
        private void ResetToggleRecordingTabButton()
        {
            try
            {
                switch ((RecordingTabControl.SelectedItem as TabItem).Name)
                {
                    case "RecordingTab":
                        RecordingTabButton.IsChecked = true;
                        RecordedTabButton.IsChecked = false;
                        break;
                    case "RecordedTab":
                        RecordingTabButton.IsChecked = false;
                        RecordedTabButton.IsChecked = true;
                        break;
                    default:
                        RecordingTabButton.IsChecked = true;
                        RecordedTabButton.IsChecked = false;
                        break;
                }
            }
            catch (Exception ex)
            {
                ErrorLogs.Write(ex, "Pages.Radio.Recording.ResetToggleRecordingTabButton");
            }
        }
        /// <summary>
        /// Parses a description made of comma-separated Key=Value cells, such as
        /// Title=News,TimeFree, into a RecordListItem. Keys match case-sensitively. Unknown keys,
        /// empty cells and cells with more than one '=' are ignored. A null line throws inside the
        /// try, and the result is then an empty item.
        /// </summary>
        private RecordListItem SetRecordListInfoFromTask(string line)
        {
            RecordListItem resultRecordListItem = new RecordListItem();
            // Captured once, so the elapsed text for Starttime is measured against one fixed
            // moment.
            DateTime time = DateTime.Now;
            try
            {
                string[] strArrayByComma = line.Split(new char[1] { ',' });
                if (strArrayByComma.Length != 0)
                {
                    foreach (string cell in strArrayByComma)
                    {
                        string[] strArrayByEqual = cell.Split(new char[1] { '=' });
                        if (strArrayByEqual.Length == 2)
                        {
                            if (strArrayByEqual[0] != null && strArrayByEqual[1] != null)
                            {
                                if (strArrayByEqual[0] == "Title")
                                {
                                    resultRecordListItem.Title = strArrayByEqual[1];
                                }
                                if (strArrayByEqual[0] == "StationName")
                                {
                                    resultRecordListItem.StationName = strArrayByEqual[1];
                                }
                                if (strArrayByEqual[0] == "StationID")
                                {
                                    resultRecordListItem.StationName = strArrayByEqual[1];
                                }
                                if (strArrayByEqual[0] == "Service")
                                {
                                    resultRecordListItem.Service = strArrayByEqual[1];
                                }
                                if (strArrayByEqual[0] == "Starttime")
                                {
                                    try
                                    {
                                        // The value must be exactly 14 digits in yyyyMMddHHmmss
                                        // form. Anything else throws and is swallowed, which
                                        // leaves StartTime at its default while the other cells
                                        // still parse.
                                        resultRecordListItem.StartTime = DateTime.ParseExact(strArrayByEqual[1], "yyyyMMddHHmmss", DateTimeFormatInfo.InvariantInfo, DateTimeStyles.None);
                                        resultRecordListItem.StartTimeText = resultRecordListItem.StartTime.ToString("HH:mm");
                                        TimeSpan timeSpan = time - resultRecordListItem.StartTime;
                                        resultRecordListItem.StatusText = timeSpan.ToString(@"hh\:mm\:ss");
                                    }
                                    catch
                                    {
                                    }
                                }
                                if (strArrayByEqual[0] == "Endtime")
                                {
                                    try
                                    {
                                        // Same exact format as Starttime. A bad value leaves
                                        // EndTime and EndTimeText unset.
                                        resultRecordListItem.EndTime = DateTime.ParseExact(strArrayByEqual[1], "yyyyMMddHHmmss", DateTimeFormatInfo.InvariantInfo, DateTimeStyles.None);
                                        resultRecordListItem.EndTimeText = resultRecordListItem.EndTime.ToString("HH:mm");
                                    }
                                    catch
                                    {
                                    }
                                }
                            }
                        }
                        else if (strArrayByEqual.Length == 1 && strArrayByEqual[0] == "TimeFree")
                        {
                            // A cell with no '=' whose whole text is TimeFree marks the item as a
                            // TimeFree recording.
                            resultRecordListItem.isTimeFree = true;
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            return resultRecordListItem;
        }
        /// <summary>
        /// Stores an entry in the notification list and shows a toast. The stored entry comes from
        /// SetNewNotificationItemForRadio, while the toast is built from the download item itself.
        /// </summary>
        private void SendNotification(DownloadRecordItem downloadRecordItem)
        {
            try
            {
                NotificationItem notificationItem = SetNewNotificationItemForRadio(downloadRecordItem);
                Notification notification = new Notification();
                notification.Add(notificationItem);
                Toast toast = new Toast(mainWindow);
                toast.SendDownloadCompleted(downloadRecordItem, "RADIO");
            }
            catch (Exception exception)
            {
                ErrorLogs.Write(exception, "Pages.Radio.Recording.SendNotification");
            }
        }
        /// <summary>
        /// Builds the completed-recording entry with action type page and value library.RADIO. It
        /// is stored already marked read and not important.
        /// </summary>
        private NotificationItem SetNewNotificationItemForRadio(DownloadRecordItem downloadRecordItem)
        {
            NotificationItem notificationItem = new NotificationItem();
            try
            {
                notificationItem.title = "ラジオ";
                notificationItem.msg = "「" + downloadRecordItem.Title + "」の録音が終了しました。";
                notificationItem.imgtype = "radio";
                notificationItem.acttype = "page";
                notificationItem.actvalue = "library.RADIO";
                notificationItem.isRead = true;
                notificationItem.isImportant = false;
            }
            catch (Exception e)
            {
                ErrorLogs.Write(e, "CyviMex.UI.Pages.Radio.Recording.SetNewNotificationItemForRadio");
            }
            return notificationItem;
        }
        /// <summary>
        /// Same shape as SetNewNotificationItemForRadio, but the caller chooses the message, action
        /// type and action value. The stored title and image are fixed to the radio ones.
        /// </summary>
        private NotificationItem SetAnyNotification(string title, string msg, string actiontype, string actvalue)
        {
            NotificationItem notificationItem = new NotificationItem();
            try
            {
                notificationItem.title = "ラジオ";
                notificationItem.imgtype = "radio";
                notificationItem.msg = msg;
                notificationItem.acttype = actiontype;
                notificationItem.actvalue = actvalue;
                notificationItem.isRead = true;
                notificationItem.isImportant = false;
            }
            catch (Exception e)
            {
                ErrorLogs.Write(e, "CyviMex.UI.Pages.Radio.Recording.SetAnyNotification");
            }
            return notificationItem;
        }
        /// <summary>
        /// Stores an entry and shows a toast with toastMsg and title. The toast gets action data
        /// only when actvalue is non-empty. Error calls pass an empty actvalue, so they produce a
        /// toast with no action, while folder calls carry the path of the copied file.
        /// </summary>
        private void SendAnyNotification(string title, string msg, string actiontype, string actvalue, string toastMsg)
        {
            try
            {
                NotificationItem notificationItem = SetAnyNotification(title, msg, actiontype, actvalue);
                Notification notification = new Notification();
                notification.Add(notificationItem);
                Dictionary<string, string> data = new Dictionary<string, string>();
                if (!string.IsNullOrEmpty(actvalue))
                {
                    data.Add("action", actiontype);
                    data.Add("actvalue", actvalue);
                }
                Toast toast = new Toast(mainWindow);
                toast.Send(toastMsg, title, data);
            }
            catch (Exception exception)
            {
                ErrorLogs.Write(exception, "Pages.Radio.Recording.SendAnyNotification");
            }
        }
        /// <summary>
        /// Copies or converts a finished recording into the configured copy folder. Depending on
        /// settings, the title may lose its TimeFree marker and gain a [station] prefix. With
        /// RadioCopyFormat set to copy, the file is copied as-is and keeps its extension. Any other
        /// value is used as the target extension, and the file is converted through VideoConvert
        /// with tag options.
        /// </summary>
        private void CopyRadio(string filePath, string title, string stationName, string artist, DateTime dt)
        {
            string mediatypetext = "ラジオ";
            string copyDirectory = Properties.Settings.Default.RadioCopyDirectory;
            string copyFormat = Properties.Settings.Default.RadioCopyFormat;
            if (Properties.Settings.Default.RemoveTimeFreeFromTitle)
            {
                title = FileName.RemoveTimefee(title);
            }
            // Captured after the TimeFree removal but before the station prefix. The tag options
            // below therefore use a title without the prefix.
            string orgTitle = title;
            if (!Properties.Settings.Default.RemoveStationNameFromTitle && !string.IsNullOrEmpty(stationName))
            {
                title = "[" + stationName + "]" + title;
            }
            // Without a copy folder nothing is copied, and the user gets an error notification
            // instead.
            if (string.IsNullOrEmpty(copyDirectory))
            {
                SendAnyNotification(title, "「" + title + "」のコピー先のフォルダが設定されていないためコピーを中断しました。", "error", "", mediatypetext + "のコピーに失敗");
                return;
            }
            try
            {
                // A failure to create the folder is only logged. The copy below then fails and
                // reports through its own notification.
                if (!Directory.Exists(copyDirectory))
                {
                    Directory.CreateDirectory(copyDirectory);
                }
            }
            catch (Exception e)
            {
                ErrorLogs.Write(e, "Pages.Radio.Recording.CopyRadio.CreateDirectory(copyDirectory)");
            }
            string newFilePath = "";
            if (copyFormat == "copy")
            {
                newFilePath = copyDirectory + "\\" + FileName.GetRadioCopyFileName(title, dt) + Path.GetExtension(filePath);
                // Each exception type maps to its own user message. The general catch must stay
                // last, because C# rejects a catch clause placed after a broader one.
                try
                {
                    // Overwrite is true, so an earlier copy with the same generated name is
                    // replaced.
                    File.Copy(filePath, newFilePath, true);
                    SendAnyNotification(title, "「" + title + "」のコピーが終了しました。", "folder", newFilePath, mediatypetext + "のコピー完了");
                }
                catch (FileNotFoundException)
                {
                    SendAnyNotification(title, "「" + title + "」のコピー元のファイルが見つからなかったため、コピーに失敗しました。", "error", "", mediatypetext + "のコピーに失敗");
                }
                catch (DirectoryNotFoundException)
                {
                    SendAnyNotification(title, "「" + title + "」のコピー先のフォルダが存在しないため、コピーに失敗しました。", "error", "", mediatypetext + "のコピーに失敗");
                }
                catch (UnauthorizedAccessException)
                {
                    SendAnyNotification(title, "「" + title + "」のコピー先のファイルへのアクセスが拒否されたため、コピーに失敗しました。", "error", "", mediatypetext + "のコピーに失敗");
                }
                catch (Exception)
                {
                    SendAnyNotification(title, "「" + title + "」のコピーに失敗しました。", "error", "", mediatypetext + "のコピーに失敗");
                }
            }
            else
            {
                // copyFormat is appended directly, so it must include its own dot; for example,
                // .mp3 gives a name ending in .mp3.
                newFilePath = copyDirectory + "\\" + FileName.GetRadioCopyFileName(title, dt) + copyFormat;
                try
                {
                    VideoConvert videoConvert = new VideoConvert();
                    // Success is reported only when the conversion raises ConvertCompleted. The
                    // catch below sees only exceptions thrown while the conversion is being set up
                    // or started.
                    videoConvert.ConvertCompleted += delegate
                    {
                        SendAnyNotification(title, "「" + title + "」のコピーが終了しました。", "folder", newFilePath, mediatypetext + "のコピー完了");
                    };
                    // The tag values use orgTitle, so the station prefix added for the file name
                    // does not appear in the tags; the station is passed separately.
                    string ffmpegOptions = ID3.GetRadioFfmpegOptions(FileName.GetRadioCopyFileName(orgTitle, dt), stationName, artist, dt);
                    videoConvert.Start(filePath, newFilePath, "RADIO", ffmpegOptions, true, false, null);
                }
                catch (Exception e)
                {
                    ErrorLogs.Write(e, "CopyRadio:コピーに失敗しました");
                    SendAnyNotification(title, "コピーに失敗しました。", "error", "", mediatypetext + "のコピーに失敗");
                }
            }
        }
        /// <summary>
        /// Sets the Recording tab label to the running recordings plus the queued downloads; for
        /// example, 1 running and 2 queued shows 録音中（3）. The null check covers calls made before
        /// InitializeComponent has created the button. The label is set through the button's
        /// Dispatcher so this works from any thread.
        /// </summary>
        private void ChangeDownloadCount()
        {
            int _dlcnt;
            try
            {
                if (RecordingTabButton != null)
                {
                    _dlcnt = 0;
                    _dlcnt = recordingList.Count + downloadingList.Count;
                    // Copied into a local so the lambda captures the count as computed now.
                    int dlcnt = _dlcnt;
                    RecordingTabButton.Dispatcher.Invoke(new Action(() =>
                    {
                        try
                        {
                            RecordingTabButton.Content = string.Concat("録音中（", dlcnt.ToString(), "）");
                        }
                        catch (Exception ex)
                        {
                            ErrorLogs.Write(ex, "CyviMex.UI.Pages.Radio.RecordingList_CollectionChanged");
                        }
                    }));
                }

            }
            catch (Exception ex)
            {
                ErrorLogs.Write(ex, "CyviMex.UI.Pages.Radio.Recording.RecordingList_CollectionChanged");
            }
        }

        /// <summary>
        /// Builds a queue item for a past programme and enqueues it. The (TimeFree) suffix on Title
        /// becomes part of the duplicate key in IsDownloading and of the stored library title,
        /// while ProgramName keeps the plain title. RecordingTime is set to the programme start.
        /// </summary>
        public void AddRecTimefree(RadioStation station, RadioProgram program)
        {
            try
            {
                DownloadRecordItem item = new DownloadRecordItem();
                item.Service = station.Service;
                item.StationId = station.Id;
                item.StationName = station.Name;
                item.Title = program.Title + "(TimeFree)";
                item.ProgramName = program.Title;
                item.Pfm = program.Pfm;
                item.StartTime = program.Starttime;
                item.EndTime = program.Endtime;
                item.RecordingTime = program.Starttime;
                // Size holds this waiting text until progress events replace it with size strings.
                item.Size = "録音開始待ち";
                item.isTimeFree = true;
                AddDownloadRec(item);
            }
            catch (Exception exception)
            {
                ErrorLogs.Write(exception, "Pages.Radio.Recording.AddRecTimefree");
            }
        }
        /// <summary>
        /// An item whose key matches one already queued is refused with a message box. Otherwise
        /// the add raises CollectionChanged, which calls RecDownload. If Add throws, the method
        /// waits three seconds and inserts at the front instead, which makes the item the next one
        /// RecNextDownload picks.
        /// </summary>
        public async void AddDownloadRec(DownloadRecordItem downloadListItem)
        {

            if (IsDownloading(downloadListItem))
            {
                MessageBox.Show("現在録音中のラジオ番組です");
                return;
            }
            try
            {
                downloadingList.Add(downloadListItem);
            }
            catch
            {
                await Task.Delay(3000);
                try
                {
                    downloadingList.Insert(0, downloadListItem);
                }
                catch (Exception e)
                {
                    ErrorLogs.Write(e, "CyviMex.UI.Pages.Radio.AddRecTimefree");
                }
            }
        }

        /// <summary>
        /// Builds a text key by concatenating Service, StationId, Title, StartTime and EndTime, and
        /// compares it with the key of every queued item. Two requests for the same station, title
        /// and time slot therefore match even when they are different objects. The times use the
        /// current culture's default DateTime text.
        /// </summary>
        public bool IsDownloading(DownloadRecordItem downloadListItem)
        {
            bool isDownloading = false;
            try
            {
                if (downloadingList.Count > 0)
                {
                    foreach (var item in downloadingList)
                    {
                        string itemkey = downloadListItem.Service + downloadListItem.StationId + downloadListItem.Title + downloadListItem.StartTime.ToString() + downloadListItem.EndTime.ToString();
                        string itemkey2 = item.Service + item.StationId + item.Title + item.StartTime.ToString() + item.EndTime.ToString();
                        if (itemkey == itemkey2)
                        {
                            isDownloading = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLogs.Write(ex, "CyviMex.UI.Pages.Radio.IsTimefreeDownloading");
            }
            return isDownloading;
        }

        /// <summary>
        /// Starts the head of the queue unless it is the one already downloading. If a different
        /// item is in progress, RecDownload only resets the head's Size to the waiting text. It is
        /// called after every refresh tick and after each item finishes, is canceled or fails.
        /// </summary>
        public void RecNextDownload()
        {
            try
            {
                if (downloadingList.Count > 0)
                {
                    if (!timeFreeDownloadingItems.Contains(downloadingList[0]))
                    {
                        RecDownload(downloadingList[0]);
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLogs.Write(ex, "CyviMex.UI.Pages.Radio.RecNextTimeFree");
            }
        }

        /// <summary>
        /// Starts downloading one item when none is in progress; otherwise it only marks the item
        /// as waiting. The item is registered in timeFreeDownloadingItems before the first await,
        /// so a call arriving meanwhile sees that a download is running. Because it is async void,
        /// callers do not wait, and completion comes back through RecordTimefreeprogressChanged.
        /// </summary>
        public async void RecDownload(DownloadRecordItem downloadListItem)
        {
            if (timeFreeDownloadingItems.Count < 1)
            {
                if (downloadListItem != null)
                {
                    try
                    {
                        timeFreeDownloadingItems.Add(downloadListItem);
                        RadikoInfo radikoInfo = new RadikoInfo();
                        RadioRecorder recorder = new RadioRecorder();
                        recorder.RecordTimefreeprogressChanged += Recorder_RecordTimefreeprogressChanged;
                        downloadListItem.Recorder = recorder;
                        if (downloadListItem.isTimeFree)
                        {
                            // playlistApiUrl is preferred over playlistUrl when both are present.
                            // If neither is present, FileUrl keeps whatever value it already had.
                            Dictionary<string, string> playListObject = await GetTimeFreePlayListUrl(recorder.playlistApiUrl, downloadListItem.StationId, downloadListItem.StartTime, downloadListItem.EndTime);
                            if (playListObject.ContainsKey("playlistApiUrl"))
                            {
                                downloadListItem.FileUrl = playListObject["playlistApiUrl"];
                            }
                            else if (playListObject.ContainsKey("playlistUrl"))
                            {
                                downloadListItem.FileUrl = playListObject["playlistUrl"];
                            }

                            if (playListObject.ContainsKey("authToken"))
                            {
                                downloadListItem.authToken = playListObject["authToken"];
                            }

                            // When no URL is available, the row shows a failure status, the
                            // recorder is told to stop and the user is notified.
                            if (string.IsNullOrEmpty(downloadListItem.FileUrl))
                            {
                                downloadListItem.StatusText = "情報取得に失敗";
                                downloadListItem.Recorder.StopRecTimefree();
                                SendAnyNotification(downloadListItem.Title, "「" + downloadListItem.Title + "」の情報取得に失敗しました。", "error", "", "ラジオの情報取得に失敗");
                            }
                        }

                        // Progress and completion arrive through
                        // Recorder_RecordTimefreeprogressChanged, which also removes the item and
                        // starts the next one. The catch below handles only exceptions thrown
                        // while starting.
                        await recorder.RecDownloadAsync(downloadListItem);
                    }
                    catch (Exception ex)
                    {
                        ErrorLogs.Write(ex, "CyviMex.UI.Pages.Radio.RecTimefree");
                        // The item leaves both lists before RecNextDownload runs. This order
                        // matters: RecNextDownload skips an item still in
                        // timeFreeDownloadingItems, and RecDownload refuses while that list is
                        // non-empty.
                        timeFreeDownloadingItems.Remove(downloadListItem);
                        downloadingList.Remove(downloadListItem);
                        RecNextDownload();
                    }
                }
            }
            else
            {
                try
                {
                    // IndexOf returns -1 for an item not in the queue, so the indexer then throws
                    // and the error is logged.
                    int i = downloadingList.IndexOf(downloadListItem);
                    downloadingList[i].Size = "録音開始待ち";
                }
                catch (Exception e)
                {
                    ErrorLogs.Write(e, "CyviMex.UI.Pages.Radio.RecTimefree");
                }
            }
        }

        /// <summary>
        /// Handles the recorder's state strings: recording updates the row's progress fields, while
        /// finished and canceled both end the item. A canceled download is still saved, announced
        /// and post-processed when its file exists and is non-empty, so a partial recording is
        /// kept. A finished download is saved without that file check.
        /// </summary>
        private void Recorder_RecordTimefreeprogressChanged(DownloadRecordItem downloadRecordItem, string state, string size, string time, string bitrate, string speed, string filePath)
        {
            if (state == "canceled")
            {
                try
                {
                    downloadingList.Remove(downloadRecordItem);
                    // Removing the item from timeFreeDownloadingItems is what frees the single
                    // download slot before RecNextDownload runs.
                    timeFreeDownloadingItems.Remove(downloadRecordItem);
                    RecNextDownload();

                    FileInfo fileInfo = new FileInfo(filePath);
                    if (fileInfo.Exists && fileInfo.Length > 0)
                    {
                        DB.Sqlite.Library library = new DB.Sqlite.Library();
                        library.AddRadio(SetRadioLibraryDBItem(downloadRecordItem, filePath));
                        ResetRadioLibrary();
                        SendNotification(downloadRecordItem);
                        if (Properties.Settings.Default.doRadioCopyAfterRecord)
                        {
                            CopyRadio(filePath, downloadRecordItem.Title, downloadRecordItem.StationName, downloadRecordItem.Pfm, downloadRecordItem.StartTime);
                        }
                        if (Properties.Settings.Default.doRadioAddItunesAfterRecord)
                        {
                            try
                            {
                                iTunes.AddFile(filePath);
                            }
                            catch
                            {
                                SendAnyNotification(downloadRecordItem.Title, "「" + downloadRecordItem.Title + "」のiTunes登録に失敗しました。", "error", "", "ラジオのiTunes登録に失敗");
                            }
                        }

                    }

                }
                catch (Exception ex)
                {
                    ErrorLogs.Write(ex, "CyviMex.UI.Pages.Radio.Recorder_RecordTimefreeprogressChanged");
                }
            }
            if (state == "finished")
            {
                try
                {
                    // The steps run in this order: leave the queue, save to the library, refresh
                    // the library page, notify, free the slot, start the next item, then copy and
                    // register the file as the settings say. The next download therefore starts
                    // before post-processing of this one.
                    downloadingList.Remove(downloadRecordItem);
                    DB.Sqlite.Library library = new DB.Sqlite.Library();
                    library.AddRadio(SetRadioLibraryDBItem(downloadRecordItem, filePath));
                    ResetRadioLibrary();
                    SendNotification(downloadRecordItem);
                    timeFreeDownloadingItems.Remove(downloadRecordItem);
                    RecNextDownload();
                    if (Properties.Settings.Default.doRadioCopyAfterRecord)
                    {
                        CopyRadio(filePath, downloadRecordItem.Title, downloadRecordItem.StationName, downloadRecordItem.Pfm, downloadRecordItem.StartTime);
                    }
                    if (Properties.Settings.Default.doRadioAddItunesAfterRecord)
                    {
                        try
                        {
                            iTunes.AddFile(filePath);
                        }
                        catch
                        {
                            SendAnyNotification(downloadRecordItem.Title, "「" + downloadRecordItem.Title + "」のiTunes登録に失敗しました。", "error", "", "ラジオのiTunes登録に失敗");
                        }
                    }

                }
                catch (Exception ex)
                {
                    ErrorLogs.Write(ex, "CyviMex.UI.Pages.Radio.Recorder_RecordTimefreeprogressChanged.finished");
                }
            }
            if (state == "recording")
            {
                // Drops fractional seconds from the recorder's time text; for example, 00:12:34.56
                // becomes 00:12:34, and text without a dot is kept whole.
                int removeMsIndex = time.IndexOf(".");
                if (removeMsIndex < 0)
                {
                    removeMsIndex = time.Length;
                }
                downloadRecordItem.Time = time.Substring(0, removeMsIndex);
                downloadRecordItem.Size = size;
                downloadRecordItem.Speed = speed;
                downloadRecordItem.Bitrate = bitrate;
            }
        }
        /// <summary>
        /// Maps an item to a library row. The duration is end minus start when both are set (for
        /// example, 21:00 to 23:00 gives 02:00:00); otherwise it is the last progress Time text, or
        /// 00:00:00. startDt records when the row was built and onairtime the programme start.
        /// Returns null if any step throws.
        /// </summary>
        private DB.Sqlite.Library.RadioLibraryDBItem SetRadioLibraryDBItem(DownloadRecordItem downloadRecordItem, string filePath)
        {
            DB.Sqlite.Library.RadioLibraryDBItem radioLibraryDBItem = new DB.Sqlite.Library.RadioLibraryDBItem();
            try
            {
                radioLibraryDBItem.service = downloadRecordItem.Service;
                radioLibraryDBItem.station = downloadRecordItem.StationId;
                radioLibraryDBItem.title = "[" + downloadRecordItem.StationName + "]" + downloadRecordItem.Title;
                if (downloadRecordItem.EndTime != DateTime.MinValue && downloadRecordItem.StartTime != DateTime.MinValue)
                {
                    radioLibraryDBItem.duration = (downloadRecordItem.EndTime - downloadRecordItem.StartTime).ToString(@"hh\:mm\:ss");
                }
                else
                {
                    radioLibraryDBItem.duration = ((!string.IsNullOrEmpty(downloadRecordItem.Time)) ? downloadRecordItem.Time : "00:00:00");
                }
                radioLibraryDBItem.filepath = filePath;
                radioLibraryDBItem.startDt = DateTime.Now;
                radioLibraryDBItem.pfm = downloadRecordItem.Pfm;
                radioLibraryDBItem.extra = "";
                radioLibraryDBItem.onairtime = downloadRecordItem.StartTime;
            }
            catch (Exception ex)
            {
                ErrorLogs.Write(ex, "Pages.Radio.Recording.SetRadioLibraryDBItem");
                return null;
            }
            return radioLibraryDBItem;
        }
        /// <summary>
        /// Fills apiUrl's placeholders with the station id and with the start and end times in
        /// yyyyMMddHHmmss form. It then fetches the playlist information using the stored account
        /// e-mail and the decrypted stored password.
        /// </summary>
        private async Task<Dictionary<string, string>> GetTimeFreePlayListUrl(string apiUrl, string stationid, DateTime startTime, DateTime endTime)
        {
            RadikoInfo radikoInfo = new RadikoInfo();
            new RadioRecorder();
            return await radikoInfo.getTimefreePlaylistTaskAsync(string.Format(apiUrl, stationid, startTime.ToString("yyyyMMddHHmmss"), endTime.ToString("yyyyMMddHHmmss")), Properties.Settings.Default.radikoEmail, EncryptDecryptString.DecryptString(Properties.Settings.Default.radikoPass, "CyviMex.radikopass"));
        }

        /// <summary>
        /// Any change to the running list refreshes the tab count.
        /// </summary>
        private void RecordingList_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            try
            {
                ChangeDownloadCount();
            }
            catch (Exception ex)
            {
                ErrorLogs.Write(ex, "CyviMex.UI.Pages.Radio.Recording.RecordingList_CollectionChanged");
            }
        }
        private void RecordedList_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
        }
        /// <summary>
        /// Selecting the tab raises SelectionChanged, which also resyncs the buttons. The direct
        /// call here still covers a click on the tab that is already selected, where the click may
        /// have flipped this button's IsChecked.
        /// </summary>
        private void RecordingTabButton_Click(object sender, RoutedEventArgs e)
        {
            if (!RecordingTab.IsSelected)
            {
                RecordingTab.IsSelected = true;
            }
            ResetToggleRecordingTabButton();
        }
        private void RecordedTabButton_Click(object sender, RoutedEventArgs e)
        {
            if (!RecordedTab.IsSelected)
            {
                RecordedTab.IsSelected = true;
            }
            ResetToggleRecordingTabButton();
        }
        private void RecordingTabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ResetToggleRecordingTabButton();
        }
        /// <summary>
        /// Shows the library's radio page inside the main window's radio frame.
        /// </summary>
        private void LibraryButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                mainWindow.RadioPage.RadioContentFrame.Navigate(mainWindow.LibraryPage.RadioPage);
            }
            catch (Exception exception)
            {
                ErrorLogs.Write(exception, "Pages.Radio.Recording.LibraryButton_Click");
            }
        }
        /// <summary>
        /// Cancels a running scheduled recording; the button's Tag must be the row's
        /// RecordListItem. The task is stopped and then deleted from the scheduler, and any failure
        /// is ignored. The next tick rebuilds the list, which replaces the cancelling text either
        /// way.
        /// </summary>
        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                RecordListItem recordListItem = (RecordListItem)(sender as Button).Tag;
                recordListItem.StatusText = "キャンセル中";
                recordListItem.Task.Stop();
                CyviMex.Common.TaskScheduler ts = new CyviMex.Common.TaskScheduler();
                ts.DeleteRadioRecorderTask(recordListItem.Task.Name);
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Each added item goes to RecDownload, which starts it only when nothing else is
        /// downloading. Removals and other changes only update the count. Only the first new item,
        /// at NewStartingIndex, is read.
        /// </summary>
        private void DownloadingList_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            try
            {
                if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add)
                {
                    DownloadRecordItem production = downloadingList[e.NewStartingIndex];
                    if (production != null)
                    {
                        RecDownload(production);
                    }
                }
                ChangeDownloadCount();
            }
            catch (Exception ex)
            {
                ErrorLogs.Write(ex, "CyviMex.UI.Pages.Radio.DownloadingList_CollectionChanged");
            }
        }
        /// <summary>
        /// An item with a Recorder has already been started, so the recorder is asked to stop and
        /// the button is hidden. Removal from the queue is left to the canceled branch of the
        /// progress handler. An item not yet started is simply removed from the queue.
        /// </summary>
        private void DownloadingCancelButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Button button = (Button)sender;
                DownloadRecordItem downloadRecordItem = (DownloadRecordItem)button.DataContext;
                if (downloadRecordItem.Recorder != null)
                {
                    downloadRecordItem.Recorder.StopRecTimefree();
                    button.Visibility = Visibility.Hidden;
                }
                else
                {
                    try
                    {
                        if (downloadingList.Count > 0)
                        {
                            downloadingList.Remove(downloadRecordItem);
                        }
                    }
                    catch (Exception ex)
                    {
                        ErrorLogs.Write(ex, "CyviMex.UI.Pages.Radio.DownloadingCancelButton_Click2");
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLogs.Write(ex, "CyviMex.UI.Pages.Radio.DownloadingCancelButton_Click1");
            }
        }

        /// <summary>
        /// Gives keyboard focus to the scroll viewer. It then sends a page-view record with the
        /// page type's name and the main window's physicalAddress value.
        /// </summary>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                PageScrollViewer.Focus();
                WebAnalytics.Send(GetType().Name, mainWindow.physicalAddress);
            }
            catch (Exception ex)
            {
                ErrorLogs.Write(ex, "CyviMex.UI.Pages.Radio.Recording.");
            }
        }
    }
}
