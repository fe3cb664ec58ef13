/*
 * Shows the user's radio recording reservations as scheduled tasks and lets them create, edit and
 * delete these reservations in an overlay editor on the same page. SetReserveListView reads every
 * task in the scheduler's radio recorder folder and deletes reservations that have already
 * finished. It turns the remaining tasks into RadioReserveItem rows, marks failed ones, and sorts
 * them by whichever sort menu items are checked. In the editor, a service radio button calls
 * SetAreaList, which fills the area combo; choosing an area calls SetStationList, which fills the
 * station combo for the current selectedService and selectedArea. The OK button runs
 * CheckEditReservePopup and then AddRecordTask, which builds a RadioRecordingInfo from the
 * controls. When editing, AddRecordTask first deletes the old task, whose name SetEditReserveInfo
 * stored in the delete button's Tag, and then passes the info to RadioRecorder.Record.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32.TaskScheduler;
using Microsoft.WindowsAPICodePack.Dialogs;

using CyviMex.Radio;
using CyviMex.Common;
using CyviMex.Share;

using Task = Microsoft.Win32.TaskScheduler.Task;
using TaskScheduler = CyviMex.Common.TaskScheduler;

namespace CyviMex.UI.Pages.Radio
{
    public partial class Reserve : System.Windows.Controls.Page
    {
        /// <summary>
        /// Resolved once when the page is constructed; the `as` cast yields null if the
        /// application's main window is not a MainWindow. It is used for
        /// RadioPage.CheckFavRadioStation in every station loader, for NavigateSubPage, and for
        /// physicalAddress in Page_Loaded.
        /// </summary>
        MainWindow mainWindow = Application.Current.MainWindow as MainWindow;

        /// <summary>
        /// Rows shown in ReserveListView. SetReserveListView rebuilds it from scratch, and each
        /// sort replaces it with a new collection instance, so the view must be re-bound after
        /// every sort; ResetResReserveItemList does this.
        /// </summary>
        ObservableCollection<RadioReserveItem> reserveItemList;
        /// <summary>
        /// Area chosen in the area combo, set only by List_area_SelectionChanged and read by
        /// SetStationList and the per-service station loaders. ClearReservePopup does not reset it,
        /// so it keeps the last area until another one is selected.
        /// </summary>
        ListAreaInfo selectedArea = null;
        /// <summary>
        /// Station list bound to EditReserveList_station. Most loaders replace it with a new
        /// collection, SetStationList clears it in place first, and OpenNewEditReservePopup and
        /// SetEditReserveInfo set it to a single station.
        /// </summary>
        StationCollection stations;
        /// <summary>
        /// JCBA stations fetched once by SetJcba when that service is chosen, then filtered by area
        /// name in SetStationJcba without a second fetch.
        /// </summary>
        List<JcbaStasionInfo> JsbaStationList;
        /// <summary>
        /// Community FM stations fetched by SetCommunityFM and filtered by prefecture name in
        /// SetStationCommunityFM, in the same way as the JCBA cache.
        /// </summary>
        List<CommunityFMStasionInfo> communityFMStationList;

        /// <summary>
        /// Service key set by SetAreaList and read by SetStationList. The keys passed by the radio
        /// button handlers must match the case labels in both switches exactly, including case, or
        /// nothing is loaded.
        /// </summary>
        string selectedService = "";

        /// <summary>
        /// Reservation currently open in the editor. Only its Pfm is read back when building the
        /// program, and ClearReservePopup replaces it with an empty item.
        /// </summary>
        RadioReserveItem EditingItem = new RadioReserveItem();

        /// <summary>
        /// 新しいタスクからプログラムを追加する
        /// </summary>
        /// <param name="station"></param>
        /// <param name="title"></param>
        public void OpenNewEditReservePopup(RadioStation station, string title)
        {
            // Public entry point for adding a reservation from a known station and title.
            // SetNewEditReservePopup resets the editor to its new-reservation state and shows the
            // service selector; the steps below then hide that selector and lock the editor to
            // this one station.
            try
            {
                SetNewEditReservePopup(); //入力値をリセット

                // The service radio buttons are hidden so the user cannot switch service; the area
                // combo was already collapsed by ClearReservePopup, so only this station can be
                // recorded.
                RadioServiceSelectBox.Visibility = Visibility.Collapsed;
                stations = new StationCollection();
                stations.Add(station);
                // Clearing ItemsSource before assigning the new one-item collection drops any
                // earlier binding. SelectedIndex 0 matters because CheckEditReservePopup rejects a
                // missing SelectedItem, and GetRecordingInfoFromEditReservePopup takes the station
                // from SelectedItem.
                EditReserveList_station.ItemsSource = null;
                EditReserveList_station.ItemsSource = stations;
                EditReserveList_station.SelectedIndex = 0;
                EditReserveRadioServiceTextBlock.Text = ((RadioStation)EditReserveList_station.SelectedItem).Name;

                EditReserveRadioServiceTextBlock.Visibility = Visibility.Visible;
                EditReserveRadioServiceTextBlock.Text = station.Name;

                // The title goes into the text box as given; CheckEditReservePopup refuses an
                // empty one, and escaping happens only later in
                // GetRecordingInfoFromEditReservePopup.
                EditReserveTitleTextBox.Text = title;
                ShowEditReserveInfoPopup();
            }
            catch (Exception ex)
            {
                // Any failure is logged and not shown to the user, and the overlay may then stay
                // closed.
                ErrorLogs.Write(ex, "CyviMex.UI.Pages.Radio.Reserve.OpenNewEditReservePopup");
            }
        }

        /// <summary>
        /// 予約編集ページを表示する。
        /// </summary>
        /// <param name="item"></param>
        private void ShowEditReserveInfoPopup(RadioReserveItem item = null)
        {
            // Makes the overlay visible and nothing more; the controls must already be filled by
            // SetNewEditReservePopup or SetEditReserveInfo. The close, cancel, OK and delete
            // handlers hide it again with Hidden rather than Collapsed.
            EditReserveInfoLayer.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Sets the default sort of date ascending; these check marks are the only state that
        /// SortReserveItemList reads. Both date pickers start at today's date.
        /// </summary>
        public Reserve()
        {
            try
            {
                InitializeComponent();

                MenuSortTargetDate.IsChecked = true;
                MenuSortOrderAsc.IsChecked = true;
                EditReserveStartDatePicker.SelectedDate = DateTime.Now;
                EditReserveEndDatePicker.SelectedDate = DateTime.Now;
            }
            catch (Exception e)
            {
                ErrorLogs.Write(e, "Reserve.Reserve");
            }
        }

        /// <summary>
        /// 予約リストを作る
        /// </summary>
        public void SetReserveListView()
        {
            // Called on page load, by the reload button, and after OK, delete and delete-all. It
            // creates a fresh collection each time, so rows from the previous call never survive.
            try
            {
                //ObservableCollectionを初期化する
                reserveItemList = new ObservableCollection<RadioReserveItem>();

                //TaskCollectionを取得する
                TaskScheduler taskscheduler = new TaskScheduler();
                TaskCollection taskList = null;
                try
                {
                    // If reading the folder fails, the error is logged and taskList stays null.
                    // The empty collection is still sorted and bound below, so the view shows no
                    // rows instead of stale ones.
                    taskList = taskscheduler.GetAllTask(taskscheduler.radioRecorderFolder);
                }
                catch (Exception e)
                {
                    ErrorLogs.Write(e, "CyviMex.UI.Pages.Radio.Reserve.SetReserveListView.GetAllTask");
                }

                if (taskList != null)
                {
                    try
                    {
                        // A task is treated as finished and deleted when all four tests pass: its
                        // next run time is already past, its state is Ready or Unknown, its last
                        // result is zero or higher, and its last run time differs from the fixed
                        // date 1999-11-30 that the code treats as "not yet run". For example, a
                        // one-shot reservation that ran yesterday with result 0 is deleted and not
                        // listed. A weekly one has a future next run time and is kept.
                        foreach (Task task in taskList)
                        {
                            //taskの次の実行日が過去
                            if (task.NextRunTime < DateTime.Now)
                            {
                                //状態が準備もしくは不明
                                if (
                                    task.State == TaskState.Ready
                                    ||
                                    task.State == TaskState.Unknown
                                    )
                                {
                                    //前回の戻り値が0以上かつ、実行済みの場合
                                    if(
                                        task.LastTaskResult >= 0
                                        &&
                                        task.LastRunTime != new DateTime(1999, 11, 30)
                                        )
                                    {
                                        //終了した予約なので削除する
                                        try
                                        {
                                            // Passing false means the ExecuteTaskDelete fallback
                                            // is not tried if deleting fails. Both paths
                                            // `continue`, so a finished task never appears in the
                                            // list, even when its deletion threw.
                                            DeleteRecordTask(task.Name, false);
                                            continue;
                                        }
                                        catch (Exception e)
                                        {
                                            ErrorLogs.Write(e, "CyviMex.UI.Pages.Radio.Reserve.SetReserveListView.DeleteRecordTask");
                                            continue;
                                        }
                                        
                                    }
                                }
                            }

                            // A default item is created first so that, if SetItemFromTask throws,
                            // an empty row is still added for the task instead of the loop
                            // stopping.
                            RadioReserveItem reserveItem = new RadioReserveItem();
                            //RadioReserveItemクラスにtaskを変換して取得する
                            try
                            {
                                reserveItem = RadioReserveItem.SetItemFromTask(task);
                            }
                            catch (Exception e)
                            {
                                ErrorLogs.Write(e, "CyviMex.UI.Pages.Radio.Reserve.SetReserveListView.RadioReserveItem.SetItemFromTask");
                            }

                            // The status set by SetItemFromTask is overwritten with the failure
                            // text in two cases. The first is a negative last result. The second
                            // is a next run time already past while the last run time is still the
                            // "not yet run" date, as with a one-shot reservation whose start
                            // passed without it running. In every other case the converted status
                            // stays.
                            if (task.LastTaskResult < 0)
                            {
                                reserveItem.Status = "前回失敗";
                            }
                            else
                            {
                                if(
                                    task.NextRunTime < DateTime.Now
                                    &&
                                    task.LastRunTime == new DateTime(1999, 11, 30)
                                    )
                                {
                                    reserveItem.Status = "前回失敗";
                                }
                            }


                            //ObservableCollectionに追加する
                            try
                            {
                                // Adding to a newly built ObservableCollection that is not yet
                                // bound to the view; the catch only logs and moves on to the next
                                // task.
                                reserveItemList.Add(reserveItem);
                            }
                            catch (Exception e)
                            {
                                ErrorLogs.Write(e, "CyviMex.UI.Pages.Radio.Reserve.SetReserveListView.reserveItemList.Add");
                            }

                        }
                    }
                    catch (Exception e)
                    {
                        ErrorLogs.Write(e, "CyviMex.UI.Pages.Radio.Reserve.SetReserveListView");
                    }
                }

                // The new collection reaches the view only through ResetResReserveItemList, which
                // sorts and re-binds it; without this call the page would keep showing the
                // previous list.
                try
                {
                    //ソートする
                    ResetResReserveItemList();
                }
                catch (Exception e)
                {
                    ErrorLogs.Write(e, "CyviMex.UI.Pages.Radio.Reserve.SetReserveListView.ResetResReserveItemList");
                }
                

            }
            catch (Exception e)
            {
                ErrorLogs.Write(e, "CyviMex.UI.Pages.Radio.Reserve.SetReserveListView.GetAllTask");
            }
        }

        /// <summary>
        /// 予約アイテムをソートする
        /// </summary>
        private void ResetResReserveItemList()
        {
            // SortReserveItemList may assign a new collection to reserveItemList. ItemsSource is
            // therefore set to null and then to the current reference, so the view switches to the
            // sorted instance. Each sort menu handler calls this method.
            try
            {
                SortReserveItemList();
                ReserveListView.ItemsSource = null;
                ReserveListView.ItemsSource = reserveItemList;
            }
            catch (Exception e)
            {
                ErrorLogs.Write(e, "CyviMex.UI.Pages.Radio.Reserve.ResetResReserveItemList");
            }
        }


        /// <summary>
        /// 現在のソート項目設定に基づいて、reserveItemListをソートする。
        /// </summary>
        private void SortReserveItemList()
        {
            // Before the first SetReserveListView the field is null, and sorting does nothing.
            if (reserveItemList != null)
            {

                try
                {
                    // The three targets are tested independently. The menu handlers keep at most
                    // one checked, so at most one block applies; when none is checked, the list
                    // keeps its current order. LINQ OrderBy is a stable sort, so items with equal
                    // titles keep their previous relative order.
                    if (MenuSortTargetTitle.IsChecked)
                    {
                        if (MenuSortOrderAsc.IsChecked)
                        {
                            //タイトルで昇順
                            reserveItemList = new ObservableCollection<RadioReserveItem>(
                                                            reserveItemList.OrderBy(item => item.Title)
                                                            );

                        }
                        // Asc and desc are also tested separately; the order handlers keep them
                        // exclusive, so only one of the two branches runs.
                        if (MenuSortOrderDesc.IsChecked)
                        {
                            //タイトルで降順
                            reserveItemList = new ObservableCollection<RadioReserveItem>(
                                                            reserveItemList.OrderByDescending(item => item.Title)
                                                            );
                        }
                        
                    }
                    // Station sorting compares StationName with the default string comparer, so
                    // items are grouped by station name in that comparer's order.
                    if (MenuSortTargetStation.IsChecked)
                    {
                        if (MenuSortOrderAsc.IsChecked)
                        {
                            //放送局で昇順
                            reserveItemList = new ObservableCollection<RadioReserveItem>(
                                                            reserveItemList.OrderBy(item => item.StationName)
                                                            );

                        }
                        if (MenuSortOrderDesc.IsChecked)
                        {
                            //放送局で降順
                            reserveItemList = new ObservableCollection<RadioReserveItem>(
                                                            reserveItemList.OrderByDescending(item => item.StationName)
                                                            );
                        }
                        
                    }
                    // Date sorting uses Starttime, the value the editor also loads into its start
                    // pickers; this is the default set in the constructor.
                    if (MenuSortTargetDate.IsChecked)
                    {
                        if (MenuSortOrderAsc.IsChecked)
                        {
                            //放送日で昇順
                            reserveItemList = new ObservableCollection<RadioReserveItem>(
                                                            reserveItemList.OrderBy(item => item.Starttime)
                                                            );

                        }
                        if (MenuSortOrderDesc.IsChecked)
                        {
                            //放送日で降順
                            reserveItemList = new ObservableCollection<RadioReserveItem>(
                                                            reserveItemList.OrderByDescending(item => item.Starttime)
                                                            );
                        }
                        
                    }
                }
                catch (Exception e)
                {
                    ErrorLogs.Write(e, "CyviMex.UI.Pages.Radio.Reserve.SortReserveItemList");
                }
            }
        }

       
        /// <summary>
        /// 予約編集画面での入力値を使って、タスクを作成する
        /// </summary>
        /// <returns></returns>
        public Task AddRecordTask ()
        {
            // Returns the task built by RadioRecorder.Record, or null when building the info or
            // recording fails; the OK handler ignores the result. Callers must have run
            // CheckEditReservePopup first, since the controls are read here without further
            // checks.
            Task task = null;
            //予約編集画面から予約情報を取得する
            RadioRecordingInfo radioRecordingInfo = null;
            try
            {
                // Errors inside GetRecordingInfoFromEditReservePopup are caught there and a partly
                // filled object is returned, so this catch only sees failures that escape it.
                radioRecordingInfo = GetRecordingInfoFromEditReservePopup();
            }
            catch (Exception e)
            {
                ErrorLogs.Write(e, "CyviMex.UI.Pages.Radio.Reserve.AddRecordTask.GetRecordingInfoFromEditReservePopup");
            }

            //RadioRecordingInfoから予約を実行する
            if (radioRecordingInfo != null)
            {
                //修正する場合は、削除してから追加する。
                if (EditReserveInfoDeleteButton.Tag != null)
                {
                    try
                    {
                        string old_name = EditReserveInfoDeleteButton.Tag.ToString();
                        if (!string.IsNullOrEmpty(old_name))
                        {
                            DeleteRecordTask(old_name);
                        }
                    }
                    catch (Exception e)
                    {
                        ErrorLogs.Write(e, "CyviMex.UI.Pages.Radio.Reserve.AddRecordTask.DeleteRecordTask");
                    }
                }

                // Recording failures are only logged, and the popup is still closed by the caller.
                RadioRecorder radioRecorder = new RadioRecorder();
                try
                {
                    task = radioRecorder.Record(radioRecordingInfo);
                }
                catch (Exception e)
                {
                    ErrorLogs.Write(e, "CyviMex.UI.Pages.Radio.Reserve.AddRecordTask.radioRecorder.Record");
                }
                
            }
            return task;
        }

        /// <summary>
        /// タスクの削除処理（RadioRecorderのタスク以外は無視する）
        /// </summary>
        /// <param name="taskName"></param>
        /// <param name="isExecuteTaskDelete"></param>
        public void DeleteRecordTask (string taskName, bool isExecuteTaskDelete = true)
        {
            // An empty or null name is ignored. Otherwise the task is stopped and then removed
            // from the radio recorder folder. If either step throws, the first exception is not
            // logged, and ExecuteTaskDelete is tried when isExecuteTaskDelete is true; errors from
            // that fallback are logged.
            if (!string.IsNullOrEmpty(taskName))
            {
                TaskScheduler taskScheduler = new TaskScheduler();
                try
                {
                    // Stopping comes first so that a recording still running is halted before its
                    // task entry disappears. If GetTask finds nothing, Stop throws and the
                    // fallback branch runs.
                    taskScheduler.GetTask(taskName, taskScheduler.radioRecorderFolder).Stop();
                    taskScheduler.DeleteRadioRecorderTask(taskName);
                }
                catch (Exception)
                {
                    try
                    {
                        if (isExecuteTaskDelete)
                        {
                            taskScheduler.ExecuteTaskDelete(taskName);
                        }
                    }
                    catch(Exception e2)
                    {
                        ErrorLogs.Write(e2, "CyviMex.UI.Pages.Radio.Reserve.ExecuteTaskDelete");
                    }
                }
            }
        }


        /// <summary>
        /// 予約編集画面から予約情報を作る
        /// </summary>
        /// <returns></returns>
        private RadioRecordingInfo GetRecordingInfoFromEditReservePopup()
        {
            // The three objects are created before the try block, so if a later step throws, the
            // caller still gets this object with only the fields set up to that point.
            RadioRecordingInfo radioRecordingInfo = new RadioRecordingInfo();
            RadioProgram program = new RadioProgram();
            RadioStation station = new RadioStation();

            try
            {
                //開始日時を設定
                DateTime starttime = new DateTime(EditReserveStartDatePicker.SelectedDate.Value.Year,
                                                EditReserveStartDatePicker.SelectedDate.Value.Month,
                                                EditReserveStartDatePicker.SelectedDate.Value.Day,
                                                (int)EditReserveStartHourPicker.Value,
                                                (int)EditReserveStartMinutePicker.Value,
                                                00);

                //終了日時を設定
                DateTime endtime = new DateTime(EditReserveEndDatePicker.SelectedDate.Value.Year,
                                                EditReserveEndDatePicker.SelectedDate.Value.Month,
                                                EditReserveEndDatePicker.SelectedDate.Value.Day,
                                                (int)EditReserveEndHourPicker.Value,
                                                (int)EditReserveEndMinutePicker.Value,
                                                00);

                //番組のタイトルを設定
                program.Title = SpecialChars.EscapeTitleString(EditReserveTitleTextBox.Text);

                //番組の時間を設定
                program.Starttime = starttime;
                program.Endtime = endtime;
                // Pfm is carried over only from the item being edited; new reservations have an
                // empty EditingItem, so theirs stays unset.
                if (!string.IsNullOrEmpty(EditingItem.Pfm))
                {
                    program.Pfm = EditingItem.Pfm;
                }

                //番組のメディアを設定
                if (EditReserveService_SoundCapture.IsChecked == true)
                {
                    station.Service = "capture";
                    station.Name = "サウンドキャプチャー";
                }
                else
                {
                    station = (RadioStation)EditReserveList_station.SelectedItem;
                }

                radioRecordingInfo.program = program;
                radioRecordingInfo.station = station;
                // The program is given a back reference to the same station object the info holds,
                // so both point to one instance.
                radioRecordingInfo.program.Staion = radioRecordingInfo.station;

                // The cast throws if the checkbox state is null, which ends the build in the catch
                // below.
                radioRecordingInfo.isActive = (bool)EditReserveActiveCheckBox.IsChecked;

                //トリガータイプ１回の場合
                if (EditReservetrigger_time.IsChecked == true)
                {
                    radioRecordingInfo.triggerType = TaskTriggerType.Time;
                }
                //トリガータイプ毎週の場合
                if (EditReservetrigger_week.IsChecked == true)
                {
                    radioRecordingInfo.triggerType = TaskTriggerType.Weekly;
                    // Starts from no days and ORs in one flag for each ticked checkbox. For
                    // example, Monday and Friday ticked gives Monday | Friday.
                    DaysOfTheWeek daysOfTheWeek = 0;
                    if (EditReserveFri_Checkbox.IsChecked == true)
                    {
                        daysOfTheWeek = daysOfTheWeek | DaysOfTheWeek.Friday;
                    }
                    if (EditReserveMon_Checkbox.IsChecked == true)
                    {
                        daysOfTheWeek = daysOfTheWeek | DaysOfTheWeek.Monday;
                    }
                    if (EditReserveSat_Checkbox.IsChecked == true)
                    {
                        daysOfTheWeek = daysOfTheWeek | DaysOfTheWeek.Saturday;
                    }
                    if (EditReserveSun_Checkbox.IsChecked == true)
                    {
                        daysOfTheWeek = daysOfTheWeek | DaysOfTheWeek.Sunday;
                    }
                    if (EditReserveThurs_Checkbox.IsChecked == true)
                    {
                        daysOfTheWeek = daysOfTheWeek | DaysOfTheWeek.Thursday;
                    }
                    if (EditReserveTue_Checkbox.IsChecked == true)
                    {
                        daysOfTheWeek = daysOfTheWeek | DaysOfTheWeek.Tuesday;
                    }
                    if (EditReserveWed_Checkbox.IsChecked == true)
                    {
                        daysOfTheWeek = daysOfTheWeek | DaysOfTheWeek.Wednesday;
                    }
                    //毎日の場合
                    if (
                            EditReserveFri_Checkbox.IsChecked == true
                            && EditReserveMon_Checkbox.IsChecked == true
                            && EditReserveSat_Checkbox.IsChecked == true
                            && EditReserveSun_Checkbox.IsChecked == true
                            && EditReserveThurs_Checkbox.IsChecked == true
                            && EditReserveTue_Checkbox.IsChecked == true
                            && EditReserveWed_Checkbox.IsChecked == true
                    )
                    {
                    radioRecordingInfo.daysOfTheWeek = DaysOfTheWeek.Friday
                                                        | DaysOfTheWeek.Monday
                                                        | DaysOfTheWeek.Saturday
                                                        | DaysOfTheWeek.Sunday
                                                        | DaysOfTheWeek.Thursday
                                                        | DaysOfTheWeek.Tuesday
                                                        | DaysOfTheWeek.Wednesday;
                    }
                    else
                    {
                        radioRecordingInfo.daysOfTheWeek = daysOfTheWeek;
                    }


                    // Reading the weekly options also enables the title checkbox as a side effect.
                    // doGetTitle follows its state only for weekly reservations.
                    EditReserveGetNewTitle_Checkbox.IsEnabled = true;
                    if(EditReserveGetNewTitle_Checkbox.IsChecked == true)
                    {
                        radioRecordingInfo.doGetTitle = true;
                    }
                    else
                    {
                        radioRecordingInfo.doGetTitle = false;
                    }
                }
                else
                {
                    // One-shot reservations never fetch a new title, whatever the checkbox shows.
                    radioRecordingInfo.doGetTitle = false;
                }

                //録音先にコピーする場合
                if (RadioCopyCheckBox.IsChecked == true)
                {
                    radioRecordingInfo.doCopy = true;
                }
                else
                {
                    radioRecordingInfo.doCopy = false;
                }
                // The path is stored whether or not copying is enabled, so a saved reservation
                // remembers it for later edits.
                radioRecordingInfo.copyPath = RadioCopyPathTextBox.Text;
                
                // The format comes from the selected item's Tag, for example ".mp3", the default
                // written into settings. When no item is selected, copyFormat is null and reading
                // its Tag throws into the catch below.
                var copyFormat = RadioCopyFormatComboBox.SelectedValue as ComboBoxItem;
                if (!string.IsNullOrEmpty(copyFormat.Tag.ToString()))
                {
                    radioRecordingInfo.copyFormat = copyFormat.Tag.ToString();
                }
                else
                {
                    radioRecordingInfo.copyFormat = "";
                }

                //追加ファイルの再生が終わるのを待つ場合
                if (RadioSuspenCheckBox.IsChecked == true)
                {
                    radioRecordingInfo.doSuspend = true;
                }
                else
                {
                    radioRecordingInfo.doSuspend = false;
                }
            }
            catch (Exception e)
            {
                // The exception is logged and the partly built object is still returned, so
                // AddRecordTask goes on to record it.
                ErrorLogs.Write(e, "CyviMex.UI.Pages.Radio.Reserve.GetRecordingInfoFromEditReservePopup");
            }


            return radioRecordingInfo;
        }

        /// <summary>
        /// 予約編集画面のチェック
        /// </summary>
        /// <returns></returns>
        private bool CheckEditReservePopup()
        {
            // Rules are checked in order, and the first failure shows its message and returns
            // false. Any exception, such as an empty start hour picker hitting the cast, shows a
            // generic message and also returns false.
            try
            {
                //番組のタイトルが入力されていない場合
                if (String.IsNullOrEmpty(EditReserveTitleTextBox.Text))
                {
                    ErrorMessage.Show("番組名が設定されていません");
                    return false;
                }
                //サウンドキャプチャ録音以外でステーションが選択されていない場合
                if( !(bool)EditReserveService_SoundCapture.IsChecked && EditReserveList_station.SelectedItem == null)
                {
                    ErrorMessage.Show("ラジオ局が選択されていません");
                    return false;
                }
                //開始時間が入力されていない場合
                if( !EditReserveStartDatePicker.SelectedDate.HasValue)
                {
                    ErrorMessage.Show("開始時間が設定されていません");
                    return false;
                }
                //終了時間が入力されていない場合
                if (
                    !EditReserveEndDatePicker.SelectedDate.HasValue
                    || !EditReserveEndHourPicker.Value.HasValue
                    || !EditReserveEndMinutePicker.Value.HasValue
                    )
                {
                    ErrorMessage.Show("終了時間が設定されていません");
                    return false;
                }

                DateTime startdate = new DateTime(EditReserveStartDatePicker.SelectedDate.Value.Year,
                                        EditReserveStartDatePicker.SelectedDate.Value.Month,
                                        EditReserveStartDatePicker.SelectedDate.Value.Day,
                                        (int)EditReserveStartHourPicker.Value,
                                        (int)EditReserveStartMinutePicker.Value,
                                        00);

                DateTime enddate = new DateTime(EditReserveEndDatePicker.SelectedDate.Value.Year,
                                                EditReserveEndDatePicker.SelectedDate.Value.Month,
                                                EditReserveEndDatePicker.SelectedDate.Value.Day,
                                                (int)EditReserveEndHourPicker.Value,
                                                (int)EditReserveEndMinutePicker.Value,
                                                00);

                //開始時間より終了時間の方が古い場合
                if (startdate >= enddate)
                {
                    ErrorMessage.Show("開始時間と終了時間が同じ、もしくは終了時間が開始時間より過去に設定されています。");
                    return false;
                }

                //終了時間が現在の時間より過去
                if(enddate < System.DateTime.Now)
                {
                    ErrorMessage.Show("終了時間が過去の時間に設定されています。");
                    return false;
                }

                //ラジオ局がリアルタイムラジオ局で、開始時間が過去
                if(EditReserveList_station.SelectedItem != null)
                {
                    if (!((RadioStation)EditReserveList_station.SelectedItem).isTimeFree)
                    {
                        if(startdate < (DateTime.Now.AddSeconds(-59)))
                        {
                            ErrorMessage.Show("開始時間が過去の時間に設定されています。");
                            return false;
                        }
                    }
                }

                //毎週が選択されているが、曜日チェックボックスが未入力
                if (EditReservetrigger_week.IsChecked == true)
                {
                    if (
                        EditReserveFri_Checkbox.IsChecked == false
                        && EditReserveMon_Checkbox.IsChecked == false
                        && EditReserveSat_Checkbox.IsChecked == false
                        && EditReserveSun_Checkbox.IsChecked == false
                        && EditReserveThurs_Checkbox.IsChecked == false
                        && EditReserveTue_Checkbox.IsChecked == false
                        && EditReserveWed_Checkbox.IsChecked == false
                        )
                    {
                        ErrorMessage.Show("毎週を選択した場合には曜日を選択してください。");
                        return false;
                    }
                }
            }
            catch (Exception e)
            {
                ErrorMessage.Show("予約情報のチェックで問題が発生しました。"
                    + Environment.NewLine + "CheckEditReservePopup");
                ErrorLogs.Write(e, "CyviMex.UI.Pages.Radio.Reserve.CheckEditReservePopup");
                return false;
            }
            return true;
        }
        

        /// <summary>
        /// 予約編集画面のコントロールの値をクリアする
        /// </summary>
        private void ClearReservePopup()
        {
            // Resets the editor to empty values. selectedService, selectedArea and stations are
            // left as they are; only the combos' item sources are cleared.
            EditingItem = new RadioReserveItem();

            EditReserveInfoTitle.Text = "";
            EditReserveTitleTextBox.Text = "";
            EditReserveService_Radiko.IsChecked = false;
            EditReserveService_RadikoTimeFree.IsChecked = false;
            EditReserveService_Radiru.IsChecked = false;
            EditReserveService_CommunityFM.IsChecked = false;
            EditReserveService_Ag.IsChecked = false;
            EditReserveService_BackstageCafe.IsChecked = false;
            EditReserveService_Wrep.IsChecked = false;
            EditReserveService_ShibuyaCrossFM.IsChecked = false;
            EditReserveService_AbemaRadio.IsChecked = false;
            EditReserveService_SoundCapture.IsChecked = false;
            // The area and station combos are hidden and unbound, so a service has to be picked
            // again before a station can be chosen.
            EditReserveList_area.Visibility = Visibility.Collapsed;
            EditReserveList_station.Visibility = Visibility.Collapsed;
            EditReserveList_area.ItemsSource = null;
            EditReserveList_station.ItemsSource = null;
            // One-shot is the default trigger type; every day checkbox is cleared.
            EditReservetrigger_time.IsChecked = true;
            EditReserveFri_Checkbox.IsChecked = false;
            EditReserveMon_Checkbox.IsChecked = false;
            EditReserveSat_Checkbox.IsChecked = false;
            EditReserveSun_Checkbox.IsChecked = false;
            EditReserveThurs_Checkbox.IsChecked = false;
            EditReserveTue_Checkbox.IsChecked = false;
            EditReserveWed_Checkbox.IsChecked = false;
            // new DateTime() is the minimum date, so the pickers show that date with hour 0 and
            // minute 0 until SetNewEditReservePopup or SetEditReserveInfo fills them.
            EditReserveStartDatePicker.SelectedDate = new DateTime();
            EditReserveStartHourPicker.Value = new DateTime().Hour;
            EditReserveStartMinutePicker.Value = new DateTime().Minute;
            EditReserveEndDatePicker.SelectedDate = new DateTime();
            EditReserveEndHourPicker.Value = new DateTime().Hour;
            EditReserveEndMinutePicker.Value = new DateTime().Minute;
            EditReserveStartTimeTemplatePicker.SelectedIndex = -1;
            EditReserveEndTimeTemplatePicker.SelectedIndex = -1;
            EditReserveActiveCheckBox.IsChecked = true;
            // A null Tag marks the next save as a new reservation, so AddRecordTask deletes
            // nothing.
            EditReserveInfoDeleteButton.Tag =  null;

            RadioCopyPathTextBox.Text = "";
            RadioCopyCheckBox.IsChecked = false;
            RadioSuspenCheckBox.IsChecked = false;

            // The time-free mark is shown again only by SetEditReserveInfo, for time-free items.
            EditReserveTimeFreeMark.Visibility = Visibility.Collapsed;

        }
        /// <summary>
        /// 予約編集画面に新規予約の入力値をセットする
        /// </summary>
        private void SetNewEditReservePopup()
        {
            // Clears the editor first, then fills defaults: the start is now, the end one hour
            // later. For example, at 23:30 the end date picker moves to the next day with hour 0
            // and minute 30. Today's weekday checkbox is ticked ahead of time in case the user
            // switches to weekly.
            ClearReservePopup();
            //編集画面に今日の日付を入れておく
            DateTime today = System.DateTime.Now;
            DateTime oneHourLater = System.DateTime.Now.AddHours(1);
            EditReserveStartDatePicker.SelectedDate = new DateTime(today.Year, today.Month, today.Day);
            EditReserveStartHourPicker.Value = today.Hour;
            EditReserveStartMinutePicker.Value = today.Minute;
            EditReserveEndDatePicker.SelectedDate = new DateTime(oneHourLater.Year, oneHourLater.Month, oneHourLater.Day);
            EditReserveEndHourPicker.Value = oneHourLater.Hour;
            EditReserveEndMinutePicker.Value = oneHourLater.Minute;
            //曜日を設定
            DateTime dt1 = System.DateTime.Now;
            // Each weekday maps to its own checkbox; exactly one gets ticked, matching today.
            switch (dt1.DayOfWeek)
            {
                case DayOfWeek.Friday:
                    EditReserveFri_Checkbox.IsChecked = true;
                    break;
                case DayOfWeek.Monday:
                    EditReserveMon_Checkbox.IsChecked = true;
                    break;
                case DayOfWeek.Saturday:
                    EditReserveSat_Checkbox.IsChecked = true;
                    break;
                case DayOfWeek.Sunday:
                    EditReserveSun_Checkbox.IsChecked = true;
                    break;
                case DayOfWeek.Thursday:
                    EditReserveThurs_Checkbox.IsChecked = true;
                    break;
                case DayOfWeek.Tuesday:
                    EditReserveTue_Checkbox.IsChecked = true;
                    break;
                case DayOfWeek.Wednesday:
                    EditReserveWed_Checkbox.IsChecked = true;
                    break;
            }

            //録音後のコピー先フォーマットの設定
            if (string.IsNullOrEmpty(Properties.Settings.Default.RadioCopyFormat))
            {
                Properties.Settings.Default.RadioCopyFormat = ".mp3";
                Properties.Settings.Default.Save();
            }
            //録音後のコピー先フォルダの設定
            if (string.IsNullOrEmpty(Properties.Settings.Default.RadioCopyDirectory))
            {
                Properties.Settings.Default.RadioCopyDirectory = KnownFolders.GetPath(KnownFolder.Music);
                Properties.Settings.Default.Save();
            }
            RadioCopyPathTextBox.Text = Properties.Settings.Default.RadioCopyDirectory;
            RadioCopyCheckBox.IsChecked = Properties.Settings.Default.doRadioCopyAfterRecord;

            // Selects the combo item whose Tag equals the saved format; if none matches, nothing
            // is selected, and reading the format when building the info then fails.
            foreach (ComboBoxItem item in RadioCopyFormatComboBox.Items)
            {
                if (item.Tag.ToString() == Properties.Settings.Default.RadioCopyFormat)
                {
                    item.IsSelected = true;
                }
            }

            //追加ファイルの再生が終わるのを待つ
            RadioSuspenCheckBox.IsChecked = false;

            //ラジオサービスのチェックを入力可に
            EditReserveRadioServiceTextBlock.Visibility = Visibility.Collapsed;
            RadioServiceSelectBox.Visibility = Visibility.Visible;
            StatusBox.Visibility = Visibility.Collapsed;
            EditReserveInfoDeleteButton.Visibility = Visibility.Collapsed;
            
        }

        /// <summary>
        /// ラジオサービスがチェックされた際に、エリアを取得する
        /// </summary>
        /// <param name="service">サービスID</param>
        private async void SetAreaList(string service)
        {
            // Runs from the service radio buttons' Checked handlers. The method is async void, so
            // callers do not wait for it. Both combos are hidden and the area Items are cleared,
            // because area entries are added to Items directly and not through ItemsSource.
            selectedService = service;
            EditReserveList_area.Visibility = Visibility.Collapsed;
            EditReserveList_station.Visibility = Visibility.Collapsed;
            try { EditReserveList_area.Items.Clear(); } catch (Exception e) { ErrorLogs.Write(e, "CyviMex.UI.Pages.Radio.Reserve.SetAreaList.EditReserveList_area.Items.Clear"); }
            // Services with areas fill the area combo, and selecting an area then loads stations.
            // Single-station services and capture load their station at once and leave the area
            // combo hidden. Keys with no case, such as "suono", only clear and hide the lists.
            switch (selectedService)
            {
                case "radiko":
                    // The loading indicator wraps the awaited fetch, so it stays visible until the
                    // areas arrive. Both radiko keys share one area loader; the time-free
                    // difference is applied later in SetStationList.
                    EditReserveLoading.Visibility = Visibility.Visible;
                    await SetRadikoArea();
                    EditReserveLoading.Visibility = Visibility.Collapsed;
                    break;
                case "radikoTimeFree":
                    EditReserveLoading.Visibility = Visibility.Visible;
                    await SetRadikoArea();
                    EditReserveLoading.Visibility = Visibility.Collapsed;
                    break;
                case "radiru":
                    SetRadiruArea();
                    break;
                case "listenradio":
                    // SetListenRadioArea is synchronous, so the indicator is shown and hidden
                    // within the same call.
                    EditReserveLoading.Visibility = Visibility.Visible;
                    SetListenRadioArea();
                    EditReserveLoading.Visibility = Visibility.Collapsed;
                    break;
                case "jcba":
                    EditReserveLoading.Visibility = Visibility.Visible;
                    await SetJcba();
                    EditReserveLoading.Visibility = Visibility.Collapsed;
                    break;
                case "communityfm":
                    EditReserveLoading.Visibility = Visibility.Visible;
                    await SetCommunityFM();
                    EditReserveLoading.Visibility = Visibility.Collapsed;
                    break;
                case "ag":
                    SetAg();
                    break;
                case "ottava":
                    SetOttava();
                    break;
                case "backstageCafe":
                    SetBackstageCafe();
                    break;
                case "FmSetagaya":
                    SetFmSetagaya();
                    break;
                case "WREP":
                    SetWrep();
                    break;
                case "ShibuyaCrossFM":
                    SetShibuyaCrossFM();;
                    break;
                case "AmebaRadio":
                    SetAmebaRadio();
                    break;
                case "capture":
                    SetCapture();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// radikoのエリア情報セットする
        /// </summary>
        private async System.Threading.Tasks.Task SetRadikoArea()
        {
            try
            {
                // Adds the area returned by getRadikoAriaInfo first, which the code treats as the
                // home area. When an email and stored password exist and Login succeeds with the
                // decrypted password, every other area is added, skipping the one whose Id equals
                // the home area's so it is not listed twice.
                RadikoInfo radiko = new RadikoInfo();
                //東京地区の情報を取得する
                var TokyoArea = await radiko.getRadikoAriaInfo();
                EditReserveList_area.DisplayMemberPath = "Name";
                EditReserveList_area.SelectedIndex = 0;
                EditReserveList_area.Items.Add(TokyoArea);
                //ログインしている場合は、他の地域もコンボボックスに表示する
                if (
                    !string.IsNullOrEmpty(Properties.Settings.Default.radikoEmail)
                    && !string.IsNullOrEmpty(Properties.Settings.Default.radikoPass)
                    && radiko.Login(Properties.Settings.Default.radikoEmail, EncryptDecryptString.DecryptString(Properties.Settings.Default.radikoPass, "CyviMex.radikopass"))
                    )
                {
                    var areaList = radiko.getRadikoAllAriaInfo();
                    foreach (var areaItem in areaList)
                    {
                        if (areaItem.Id != TokyoArea.Id)
                        {
                            EditReserveList_area.Items.Add(areaItem);
                        }
                    }

                }
                // The combo is shown only when at least one area was added; on failure the user
                // also gets a connection message.
                if (EditReserveList_area.Items.Count > 0)
                {
                    EditReserveList_area.Visibility = Visibility.Visible;
                }
            }
            catch (Exception e)
            {
                ErrorLogs.Write(e, "CyviMex.UI.Pages.Radio.Reserve.SetRadikoArea");
                ErrorMessage.Show("radiko.jpのエリア情報が取得できませんでした。\n当ソフトウェアがインターネット通信が可能な状態かご確認ください。");
            }
        }

        /// <summary>
        /// radiruのエリア情報セットする
        /// </summary>
        private void SetRadiruArea()
        {
            try
            {
                // The area list comes from RadiruInfo.getRadiruAriaInfo and is added in the order
                // returned.
                RadiruInfo radiko = new RadiruInfo();
                List<ListAreaInfo> areaList = radiko.getRadiruAriaInfo();
                EditReserveList_area.DisplayMemberPath = "Name";
                EditReserveList_area.SelectedIndex = 0;
                foreach (var areaItem in areaList)
                {
                    EditReserveList_area.Items.Add(areaItem);
                }
                if (EditReserveList_area.Items.Count > 0)
                {
                    EditReserveList_area.Visibility = Visibility.Visible;
                }
            }
            catch (Exception e)
            {
                ErrorLogs.Write(e, "CyviMex.UI.Pages.Radio.Reserve.SetRadiruArea");
            }
        }


        /// <summary>
        /// エリアフリーラジオのエリア情報をセットする
        /// </summary>
        private void SetListenRadioArea()
        {
            // Adds one pseudo-area so the user can still make the area selection that triggers
            // SetStationList. SetStationListListenRadio loads every channel and ignores this area.
            ListAreaInfo ListenRadio = new ListAreaInfo("99999", "すべてのチャンネル");
            EditReserveList_area.DisplayMemberPath = "Name";
            EditReserveList_area.SelectedIndex = 0;
            EditReserveList_area.Items.Add(ListenRadio);
            EditReserveList_area.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// サイマルラジオ（JCBA）エリア情報をセットする
        /// </summary>
        private async System.Threading.Tasks.Task SetJcba()
        {
            try
            {
                // Fetches all JCBA stations once and keeps them in JsbaStationList. Areas are
                // derived from their Area strings, kept in order of first appearance, with blank
                // ones skipped; each area uses its name as both id and name. For example, stations
                // in areas A, B, A and "" yield areas A and B.
                Jcba jcba = new Jcba();

                JsbaStationList = await jcba.getStationInfosyncTask();
                EditReserveList_area.DisplayMemberPath = "Name";
                EditReserveList_area.SelectedIndex = 0;
                List<string> areaList = new List<string>();
                foreach (var station in JsbaStationList)
                {
                    if (!areaList.Contains(station.Area) && station.Area != "")
                    {
                        areaList.Add(station.Area);
                        ListAreaInfo stationArea = new ListAreaInfo(station.Area, station.Area);
                        EditReserveList_area.Items.Add(stationArea);
                    }
                }

                if (EditReserveList_area.Items.Count > 0)
                {
                    EditReserveList_area.Visibility = Visibility.Visible;
                }
            }
            catch (Exception e)
            {
                ErrorLogs.Write(e, "CyviMex.UI.Pages.Radio.Reserve.SetRadiruArea");
            }
        }
        /// <summary>
        /// コミュニティFMエリア情報セット
        /// </summary>
        private async System.Threading.Tasks.Task SetCommunityFM()
        {
            try
            {
                // Fetches the station list once and caches it. The areas are the fixed prefecture
                // list from Prefectures.Get, not values taken from the stations, so a prefecture
                // may have no stations.
                CommunityFM communityFM = new CommunityFM();

                communityFMStationList = await communityFM.GetStationInfosyncTask();
                EditReserveList_area.DisplayMemberPath = "Name";
                EditReserveList_area.SelectedIndex = 0;

                //都道府県をエリアとして表示する
                List<string> prefectures = Prefectures.Get();
                foreach (var prefecture in prefectures)
                {
                    ListAreaInfo stationArea = new ListAreaInfo(prefecture, prefecture);
                    EditReserveList_area.Items.Add(stationArea);
                }
                if (EditReserveList_area.Items.Count > 0)
                {
                    EditReserveList_area.Visibility = Visibility.Visible;
                }
            }
            catch(Exception e)
            {
                ErrorLogs.Write(e, "CyviMex.UI.Pages.Radio.Reserve.SetCommunityFM");
            }
        }
        /// <summary>
        /// A&amp;Gの局情報をセットする
        /// </summary>
        private void SetAg()
        {
            // Single-station services have no area step; these wrappers go straight to the station
            // loader from SetAreaList, and SetStationList calls the same loaders.
            SetStationAg();
        }

        /// <summary>
        /// OTTAVAの局情報をセットする
        /// </summary>
        private void SetOttava()
        { 
            // Same pattern as SetAg: the OTTAVA station is loaded at once, with no area list.
            SetStationOttava();
        }

        /// <summary>
        /// Backstage Cafeの局情報をセットする
        /// </summary>
        private void SetBackstageCafe()
        {
            // Same pattern: one fixed station, with no area list.
            SetStationBackstageCafe();
        }
        /// <summary>
        /// FM世田谷の局情報をセットする
        /// </summary>
        private void SetFmSetagaya()
        {
            // Same pattern: one fixed station, with no area list.
            SetStationFmSatagaya();
        }

        /// <summary>
        /// WREP
        /// </summary>
        private void SetWrep()
        {
            // Same pattern: one fixed station, with no area list.
            SetStationWrep();
        }

        /// <summary>
        /// 渋谷クロスFMの局情報をセットする
        /// </summary>
        private void SetShibuyaCrossFM()
        {
            // Same pattern: one fixed station, with no area list.
            SetStationShibuyaCrossFM();
        }

        /// <summary>
        /// AbemaRadioの局情報をセットする
        /// </summary>
        private void SetAmebaRadio()
        {
            // Same pattern: one fixed station, with no area list.
            SetStationAmebaRadio();
        }

        /// <summary>
        /// サウンドキャプチャー（局情報なし）
        /// </summary>
        private void SetCapture()
        { 
            // Sound capture has no stations, so one station with service and id "capture" and an
            // empty area is bound and preselected. This keeps SelectedItem non-null for the rest
            // of the editor.
            try
            {
                // サウンドキャプチャーは放送局が無いので、キャプチャー自身を局とする
                stations = new StationCollection();
                RadioStation station = new RadioStation();
                station.Service = "capture";
                station.Id = "capture";
                station.Name = "サウンドキャプチャー";
                station.Area = new RadioStationArea { Id = "", Name = "" };
                stations.Add(station);
            }
            catch (Exception e)
            {
                ErrorLogs.Write(e, "CyviMex.UI.Pages.Radio.Reserve.SetCapture");
            }
            // Binding happens only when the station was added; the station combo's visibility is
            // not changed here.
            if (stations.Count > 0)
            {
                EditReserveList_station.DisplayMemberPath = "Name";
                EditReserveList_station.ItemsSource = null;
                EditReserveList_station.ItemsSource = stations;
                EditReserveList_station.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// 地域が選択された際に、局一覧を作る
        /// </summary>
        private void SetStationList()
        {
            // Hides the station combo, shows the loading indicator and clears the current
            // collection in place, which empties the combo if it is still bound to it. Loading
            // happens only when both a service and an area are set.
            EditReserveList_station.Visibility = Visibility.Collapsed;
            EditReserveLoading.Visibility = Visibility.Visible;
            try { if (stations != null) { stations.Clear(); } } catch (Exception e) { ErrorLogs.Write(e, "CyviMex.UI.Pages.Radio.Reserve.SetStationList.stations.Clear"); }
            if (!string.IsNullOrEmpty(selectedService)
                && selectedArea != null)
            {
                // SetStationListRadiko and SetStationListListenRadio are async void and return at
                // their first await. The visibility changes below therefore run before their
                // stations arrive, and those loaders bind the combo themselves when their fetch
                // completes.
                switch (selectedService)
                {
                    // These two keys are accepted but load nothing, so the station combo is shown
                    // empty.
                    case "csra":
                        break;
                    case "shoutcast":
                        break;
                    case "radiko":
                        SetStationListRadiko();
                        break;
                    case "radikoTimeFree":
                        // The time-free variant loads the same stations but flags each as
                        // time-free, which lifts the past-start rule in CheckEditReservePopup.
                        SetStationListRadiko(true);
                        break;
                    case "radiru":
                        SetStationListRadiru();
                        break;
                    case "listenradio":
                        SetStationListListenRadio();
                        break;
                    case "jcba":
                        SetStationJcba();
                        break;
                    case "communityfm":
                        SetStationCommunityFM();
                        break;
                    case "ag":
                        SetStationAg();
                        break;
                    case "ottava":
                        SetStationOttava();
                        break;
                    case "backstageCafe":
                        SetStationBackstageCafe();
                        break;
                    case "FmSetagaya":
                        SetStationFmSatagaya();
                        break;
                    case "WREP":
                        SetStationWrep();
                        break;
                    case "ShibuyaCrossFM":
                        SetStationShibuyaCrossFM();
                        break;
                    case "AmebaRadio":
                        SetStationAmebaRadio();
                        break;
                    default:
                        break;
                }
            }
            EditReserveList_station.Visibility = Visibility.Visible;
            EditReserveLoading.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// radikoの局を取得する
        /// </summary>
        /// <param name="isTimeFree">タイムフリーかどうか</param>
        private async void SetStationListRadiko(bool isTimeFree = false)
        {
            // Fetches the selected area's stations as parallel arrays (ID, Name, AreaFree) read by
            // index i, plus one Service value for all of them. The home area from
            // getRadikoAriaInfo is fetched again so it can be compared with the selected area.
            try
            {
                RadikoInfo radiko = new RadikoInfo();
                RadikoStationInfo stationInfo = await radiko.getRadikoStationInfo(selectedArea.Id);
                stations = new StationCollection();
                var tokyoArea = await radiko.getRadikoAriaInfo();

                for (var i = 0; i < stationInfo.ID.Length; i++)
                {
                    // Outside the home area, stations whose AreaFree entry is "0" are left out.
                    // For example, with home area X and selected area Y, a station with AreaFree
                    // "0" is skipped; in area X every station is kept.
                    bool flg = false;
                    //他エリアでエリアフリー非対応の局は、予約可能リストに載せない
                    if(tokyoArea.Id != selectedArea.Id && stationInfo.AreaFree[i].ToString() == "0")
                    {
                        flg = true;
                    }
                    if (!flg)
                    {
                        RadioStation station = new RadioStation();
                        RadioStationArea stationArea = new RadioStationArea();
                        station.Id = stationInfo.ID[i].ToString();
                        station.Service = stationInfo.Service.ToString();
                        station.Name = stationInfo.Name[i].ToString();
                        // The area object gets the selected area's id and name, so the saved
                        // reservation records which area the station was picked from.
                        stationArea.Id = selectedArea.Id; station.Area = stationArea;
                        //エリア情報をセットしておく
                        station.Area.Id = selectedArea.Id; station.Area.Name = selectedArea.Name;
                        //お気に入り有無も調べておく
                        station.fav = mainWindow.RadioPage.CheckFavRadioStation(station.Service, station.Area.Id, station.Id, station.Name, station.Image);
                        if (isTimeFree)
                        {
                            station.isTimeFree = true;
                        }
                        stations.Add(station);
                    }
                }
                // The combo is re-bound only when at least one station passed the filter.
                if (stations.Count > 0)
                {
                    EditReserveList_station.DisplayMemberPath = "Name";
                    EditReserveList_station.SelectedIndex = 0;
                    EditReserveList_station.ItemsSource = null;
                    EditReserveList_station.ItemsSource = stations;
                }
            }
            catch (Exception e)
            {
                ErrorLogs.Write(e, "CyviMex.UI.Pages.Radio.Reserve.SetStationListRadiko");
                ErrorMessage.Show("ラジオ局情報が取得できませんでした。\n当ソフトウェアがインターネット通信が可能な状態かご確認ください。");
            }
        }

        /// <summary>
        /// radiru局セット
        /// </summary>
        private void SetStationListRadiru()
        {
            // Stations come from getRadiruStationInfo for the selected area; channel Ch values are
            // copied so the recorder can tell the channels apart.
            RadiruInfo radiruInfo = new RadiruInfo();
            List<ListStationItem> channels = new List<ListStationItem>();

            //局リストを取得する
            try
            {
                channels = radiruInfo.getRadiruStationInfo(selectedArea);
                stations = new StationCollection();

                foreach (var station in channels)
                {
                    //特集CHやオンデマンドCHでなければリストに入れる
                    if (!station.Id.Contains("ondemand") && !station.Id.Contains("gogaku"))
                    {
                        RadioStation radioStation = new RadioStation();
                        RadioStationArea radioStationArea = new RadioStationArea();
                        radioStation.Id = station.Id.ToString();
                        radioStation.Service = station.Service.ToString();
                        radioStation.Name = station.Name.ToString();
                        radioStation.Ch = station.Ch;
                        radioStationArea.Id = selectedArea.Id; radioStation.Area = radioStationArea;
                        //エリア情報をセットしておく
                        radioStation.Area.Id = selectedArea.Id; radioStation.Area.Name = selectedArea.Name;
                        //お気に入り有無も調べておく
                        radioStation.fav = mainWindow.RadioPage.CheckFavRadioStation(radioStation.Service, radioStation.Area.Id, radioStation.Id, radioStation.Name, radioStation.Image);

                        stations.Add(radioStation);
                    }
                }
            }
            catch (Exception e)
            {
                ErrorLogs.Write(e, "CyviMex.UI.Pages.Radio.Reserve.SetStationListRadiru");
            }
            //局リストを入力する
            if (stations != null && stations.Count > 0)
            {
                EditReserveList_station.DisplayMemberPath = "Name";
                EditReserveList_station.SelectedIndex = 0;
                EditReserveList_station.ItemsSource = null;
                EditReserveList_station.ItemsSource = stations;
            }
        }

        /// <summary>
        /// リッスンラジオ局取得
        /// </summary>
        private async void SetStationListListenRadio()
        {
            // Fetches every channel; the area is ignored. Both Id and Ch are set to the channel
            // id, and the area id and name are empty strings.
            try
            {
                ListenRadio listenRadio = new ListenRadio();
                //局リストを取得する
                var channels = await listenRadio.getChanelssyncTask();
                stations = new StationCollection(); ;

                foreach (var channel in channels)
                {
                    RadioStation station = new RadioStation();
                    RadioStationArea stationArea = new RadioStationArea();
                    station.Id = channel.ChannelId.ToString();
                    station.Ch = channel.ChannelId.ToString();
                    station.Service = "listenradio";
                    station.Name = channel.ChannelName.ToString();
                    station.Image = channel.ChannelLogo.ToString();

                    stationArea.Id = ""; station.Area = stationArea;
                    //エリア情報をセットしておく
                    station.Area.Id = ""; station.Area.Name = "";
                    //お気に入り有無も調べておく
                    station.fav = mainWindow.RadioPage.CheckFavRadioStation(station.Service, station.Area.Id, station.Id, station.Name, station.Image);
                    stations.Add(station);
                }

            }
            catch (Exception e)
            {
                ErrorLogs.Write(e, "CyviMex.UI.Pages.Radio.Reserve.SetListenRadioArea");
            }
            // Runs after the await completes, which is after SetStationList has already made the
            // combo visible.
            if (stations != null && stations.Count > 0)
            {
                EditReserveList_station.DisplayMemberPath = "Name";
                EditReserveList_station.SelectedIndex = 0;
                EditReserveList_station.ItemsSource = null;
                EditReserveList_station.ItemsSource = stations;
            }
        }

        /// <summary>
        /// サイマルラジオ（JCBA）局取得
        /// </summary>
        private void SetStationJcba()
        {
            // Uses the cached list from SetJcba. Stations are matched when their Area equals the
            // selected area's Name, which is also its id because SetJcba built the areas from the
            // same strings. If the cache is null, stations stays as SetStationList left it.
            try
            {
                if(JsbaStationList != null)
                {
                    stations = new StationCollection();

                    foreach (var station in JsbaStationList)
                    {
                        if (selectedArea.Name == station.Area)
                        {
                            RadioStation stat = new RadioStation();
                            RadioStationArea stationArea = new RadioStationArea();
                            stat.Id = station.Id.ToString();
                            stat.Ch = station.Id.ToString();
                            stat.Service = "jcba";
                            stat.Name = station.Name.ToString();
                            stat.Image = station.Logo.ToString();


                            stationArea.Id = station.Area;
                            stationArea.Name = station.Area;
                            stat.Area = stationArea;
                            //お気に入り有無も調べておく
                            stat.fav = mainWindow.RadioPage.CheckFavRadioStation(stat.Service, stat.Area.Id, stat.Id, stat.Name, stat.Image);

                            stations.Add(stat);
                        }
                    }
                }

            }
            catch (Exception e)
            {
                ErrorLogs.Write(e, "CyviMex.UI.Pages.Radio.Reserve.SetListenRadioArea");
            }
            // With no matching stations, the combo is not re-bound and keeps whatever collection
            // it was last given.
            if (stations.Count > 0)
            {
                EditReserveList_station.DisplayMemberPath = "Name";
                EditReserveList_station.SelectedIndex = 0;
                EditReserveList_station.ItemsSource = null;
                EditReserveList_station.ItemsSource = stations;
            }
        }

        /// <summary>
        /// コミュニティFM局取得
        /// </summary>
        private void SetStationCommunityFM()
        {
            // Same filtering as JCBA, but against prefecture names. Community FM stations also
            // carry StreamUrl and Link, and Service comes from the station data instead of a fixed
            // key.
            try
            {
                if(communityFMStationList != null)
                {
                    stations = new StationCollection();

                    foreach (var station in communityFMStationList)
                    {
                        if (selectedArea.Name == station.Area)
                        {
                            RadioStation stat = new RadioStation();
                            RadioStationArea stationArea = new RadioStationArea();
                            stat.Id = station.Id.ToString();
                            stat.Ch = station.Id.ToString();
                            stat.Service = station.Service.ToString();
                            stat.Name = station.Name.ToString();
                            stat.StreamUrl = station.StreamUrl.ToString();
                            stat.Image = station.Logo.ToString();
                            stat.Link = station.Link.ToString();

                            stationArea.Id = station.Area;
                            stationArea.Name = station.Area;
                            stat.Area = stationArea;
                            //お気に入り有無も調べておく
                            stat.fav = mainWindow.RadioPage.CheckFavRadioStation(stat.Service, stat.Area.Id, stat.Id, stat.Name, stat.Image);

                            stations.Add(stat);
                        }
                    }
                }

            }
            catch (Exception e)
            {
                ErrorLogs.Write(e, "CyviMex.UI.Pages.Radio.Reserve.SetStationCommunityFM");
            }
            // A prefecture with no stations leaves the collection empty, so nothing is bound or
            // selected.
            if (stations.Count > 0)
            {
                EditReserveList_station.DisplayMemberPath = "Name";
                EditReserveList_station.SelectedIndex = 0;
                EditReserveList_station.ItemsSource = null;
                EditReserveList_station.ItemsSource = stations;
            }
        }

        /// <summary>
        /// A&amp;G局取得
        /// </summary>
        private void SetStationAg()
        {
            // The station comes entirely from Others.GetAGStation; the RadioStation created just
            // before is replaced. The collection is bound before SelectedIndex is set, so index 0
            // refers to the new item.
            try
            {
                stations = new StationCollection();
                RadioStation station = new RadioStation();
                station = CyviMex.Radio.Others.GetAGStation();
                stations.Add(station);
            }
            catch (Exception e)
            {
                ErrorLogs.Write(e, "CyviMex.UI.Pages.Radio.Reserve.SetListenRadioArea");
            }
            if (stations.Count > 0)
            {
                EditReserveList_station.DisplayMemberPath = "Name";
                EditReserveList_station.ItemsSource = null;
                EditReserveList_station.ItemsSource = stations;
                EditReserveList_station.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// OTTAVA局取得
        /// </summary>
        private void SetStationOttava()
        {
            // The OTTAVA station comes from Others.GetOttavaStation and is bound and selected the
            // same way.
            try
            {
                stations = new StationCollection();
                RadioStation station = new RadioStation();
                station = CyviMex.Radio.Others.GetOttavaStation();
                stations.Add(station);
            }
            catch (Exception e)
            {
                ErrorLogs.Write(e, "CyviMex.UI.Pages.Radio.Reserve.SetStationOttava");
            }
            if (stations.Count > 0)
            {
                EditReserveList_station.DisplayMemberPath = "Name";
                EditReserveList_station.ItemsSource = null;
                EditReserveList_station.ItemsSource = stations;
                EditReserveList_station.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Backstage Cafe局取得
        /// </summary>
        private void SetStationBackstageCafe()
        {
            // The station comes from Others.GetBackstageCafeStation and is bound and selected the
            // same way.
            try
            {
                stations = new StationCollection();
                RadioStation station = new RadioStation();
                station = CyviMex.Radio.Others.GetBackstageCafeStation();
                stations.Add(station);
            }
            catch (Exception e)
            {
                ErrorLogs.Write(e, "CyviMex.UI.Pages.Radio.Reserve.SetStationBackstageCafe");
            }
            if (stations.Count > 0)
            {
                EditReserveList_station.DisplayMemberPath = "Name";
                EditReserveList_station.ItemsSource = null;
                EditReserveList_station.ItemsSource = stations;
                EditReserveList_station.SelectedIndex = 0;
            }
        }
        /// <summary>
        /// FM世田谷局取得
        /// </summary>
        private void SetStationFmSatagaya()
        {
            // The station comes from Others.GetFmSetagayaStation and is bound and selected the
            // same way.
            try
            {
                stations = new StationCollection();
                RadioStation station = new RadioStation();
                station = CyviMex.Radio.Others.GetFmSetagayaStation();
                stations.Add(station);
            }
            catch (Exception e)
            {
                ErrorLogs.Write(e, "CyviMex.UI.Pages.Radio.Reserve.SetStationFmSatagaya");
            }
            if (stations.Count > 0)
            {
                EditReserveList_station.DisplayMemberPath = "Name";
                EditReserveList_station.ItemsSource = null;
                EditReserveList_station.ItemsSource = stations;
                EditReserveList_station.SelectedIndex = 0;
            }

        }

        /// <summary>
        /// WREP局取得
        /// </summary>
        private void SetStationWrep()
        {
            // The station comes from Others.GetWREPStation and is bound and selected the same way.
            try
            {
                stations = new StationCollection();
                RadioStation station = new RadioStation();
                station = CyviMex.Radio.Others.GetWREPStation();
                stations.Add(station);
            }
            catch (Exception e)
            {
                ErrorLogs.Write(e, "CyviMex.UI.Pages.Radio.Reserve.SetStationWrep");
            }
            if (stations.Count > 0)
            {
                EditReserveList_station.DisplayMemberPath = "Name";
                EditReserveList_station.ItemsSource = null;
                EditReserveList_station.ItemsSource = stations;
                EditReserveList_station.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// 渋谷クロスFM局取得
        /// </summary>
        private void SetStationShibuyaCrossFM()
        {
            // The station comes from Others.GetShibuyacrossfmStation and is bound and selected the
            // same way.
            try
            {
                stations = new StationCollection();
                RadioStation station = new RadioStation();
                station = CyviMex.Radio.Others.GetShibuyacrossfmStation();
                stations.Add(station);
            }
            catch (Exception e)
            {
                ErrorLogs.Write(e, "CyviMex.UI.Pages.Radio.Reserve.SetStationShibuyaCrossFM");
            }
            if (stations.Count > 0)
            {
                EditReserveList_station.DisplayMemberPath = "Name";
                EditReserveList_station.ItemsSource = null;
                EditReserveList_station.ItemsSource = stations;
                EditReserveList_station.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// AbemaRadio局取得
        /// </summary>
        private void SetStationAmebaRadio()
        {
            // The station comes from Others.GetAmebaRadioStation and is bound and selected the
            // same way.
            try
            {
                stations = new StationCollection();
                RadioStation station = new RadioStation();
                station = CyviMex.Radio.Others.GetAmebaRadioStation();
                stations.Add(station);
            }
            catch (Exception e)
            {
                ErrorLogs.Write(e, "CyviMex.UI.Pages.Radio.Reserve.SetStationAmebaRadio");
            }
            if (stations.Count > 0)
            {
                EditReserveList_station.DisplayMemberPath = "Name";
                EditReserveList_station.ItemsSource = null;
                EditReserveList_station.ItemsSource = stations;
                EditReserveList_station.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// エラー通知を登録する
        /// </summary>
        private static void SendErrorNotification(string msg)
        {
            // Builds a notification titled "ラジオ" with the message text. It is stored already
            // marked as read and not important, with a page action pointing to "Library.RADIO",
            // and saved through the SQLite Notification store.
            NotificationItem n_item = new NotificationItem();
            n_item.title = "ラジオ";
            n_item.msg = msg;
            n_item.imgtype = "radio";
            n_item.acttype = "page";
            n_item.actvalue = "Library.RADIO";
            n_item.isRead = true;
            n_item.isImportant = false;

            DB.Sqlite.Notification n = new DB.Sqlite.Notification();
            n.Add(n_item);
        }

        /// <summary>
        /// 予約編集画面に編集される予約の情報をセットする
        /// </summary>
        /// <param name="item">RadioReserveItemオブジェクト</param>
        private void SetEditReserveInfo(RadioReserveItem item)
        {
            // A null item is ignored, and the editor keeps the state ClearReservePopup left.
            // EditButton_Click clears the editor first, so every checkbox starts unticked and only
            // the ones set here end up ticked.
            if (item != null)
            {
                EditingItem = item;
                try
                {
                    //サウンドキャプチャー録音の場合
                    if (item.Service == "capture")
                    {
                        EditReserveService_SoundCapture.IsChecked = true;
                    }
                    // The item's station is rebuilt from its service, id, name and time-free flag,
                    // without area data, and bound as the only choice. The task name goes into the
                    // delete button's Tag, so saving deletes the old task before recording the new
                    // one.
                    RadioStation station = new RadioStation();
                    station.Service = item.Service;
                    station.Id = item.StationId;
                    station.Name = item.StationName;
                    station.isTimeFree = item.isTimeFree;

                    stations = new StationCollection();
                    stations.Add(station);

                    EditReserveInfoTitle.Text = item.TaskName;
                    EditReserveInfoDeleteButton.Tag = item.TaskName;
                    EditReserveTitleTextBox.Text = item.Title;
                    EditReserveList_station.ItemsSource = null;
                    EditReserveList_station.ItemsSource = stations;
                    EditReserveList_station.SelectedIndex = 0;
                    EditReserveRadioServiceTextBlock.Text = ((RadioStation)EditReserveList_station.SelectedItem).Name;
                    //以下は表示するが入力不要
                    EditReserveStartDatePicker.SelectedDate = item.Starttime;
                    EditReserveStartHourPicker.Value = item.Starttime.Hour;
                    EditReserveStartMinutePicker.Value = item.Starttime.Minute;
                    EditReserveEndDatePicker.SelectedDate = item.Endtime;
                    EditReserveEndHourPicker.Value = item.Endtime.Hour;
                    EditReserveEndMinutePicker.Value = item.Endtime.Minute;
                    if (item.isTimeFree)
                    {
                        EditReserveTimeFreeMark.Visibility = Visibility.Visible;
                    }

                    //１回の場合
                    if (item.Schedule.Equals("１回"))
                    {
                        EditReservetrigger_time.IsChecked = true;
                        switch (item.Starttime.DayOfWeek)
                        {
                            case DayOfWeek.Monday:
                                EditReserveMon_Checkbox.IsChecked = true;
                                break;
                            case DayOfWeek.Tuesday:
                                EditReserveTue_Checkbox.IsChecked = true;
                                break;
                            case DayOfWeek.Wednesday:
                                EditReserveWed_Checkbox.IsChecked = true;
                                break;
                            case DayOfWeek.Thursday:
                                EditReserveThurs_Checkbox.IsChecked = true;
                                break;
                            case DayOfWeek.Friday:
                                EditReserveFri_Checkbox.IsChecked = true;
                                break;
                            case DayOfWeek.Saturday:
                                EditReserveSat_Checkbox.IsChecked = true;
                                break;
                            case DayOfWeek.Sunday:
                                EditReserveSun_Checkbox.IsChecked = true;
                                break;
                        }
                        EditReserveGetNewTitle_Checkbox.IsEnabled = false;
                        EditReserveGetNewTitle_Checkbox.IsChecked = true;
                    }
                    //毎週
                    else
                    {
                        EditReservetrigger_week.IsChecked = true;
                        // Each weekday is found by its kanji in the schedule text. A range such as
                        // "月～日" matches only 月 and 日 in the single tests, so the range check below
                        // ticks all seven days.
                        if (item.Schedule.Contains("月"))
                        {
                            EditReserveMon_Checkbox.IsChecked = true;
                        }
                        if (item.Schedule.Contains("火"))
                        {
                            EditReserveTue_Checkbox.IsChecked = true;
                        }
                        if (item.Schedule.Contains("水"))
                        {
                            EditReserveWed_Checkbox.IsChecked = true;
                        }
                        if (item.Schedule.Contains("木"))
                        {
                            EditReserveThurs_Checkbox.IsChecked = true;
                        }
                        if (item.Schedule.Contains("金"))
                        {
                            EditReserveFri_Checkbox.IsChecked = true;
                        }
                        if (item.Schedule.Contains("土"))
                        {
                            EditReserveSat_Checkbox.IsChecked = true;
                        }
                        if (item.Schedule.Contains("日"))
                        {
                            EditReserveSun_Checkbox.IsChecked = true;
                        }
                        if (item.Schedule.Contains("月～日"))
                        {
                            EditReserveMon_Checkbox.IsChecked = true;
                            EditReserveTue_Checkbox.IsChecked = true;
                            EditReserveWed_Checkbox.IsChecked = true;
                            EditReserveThurs_Checkbox.IsChecked = true;
                            EditReserveFri_Checkbox.IsChecked = true;
                            EditReserveSat_Checkbox.IsChecked = true;
                            EditReserveSun_Checkbox.IsChecked = true;

                        }
                        EditReserveGetNewTitle_Checkbox.IsEnabled = true;
                        EditReserveGetNewTitle_Checkbox.IsChecked = item.doGetTitle;
                    }



                    //録音後のコピー先フォルダの設定
                    RadioCopyCheckBox.IsChecked = item.doCopy;

                    if (!string.IsNullOrEmpty(item.CopyPath))
                    {
                        RadioCopyPathTextBox.Text = item.CopyPath;
                    }
                    else
                    {
                        RadioCopyPathTextBox.Text = Properties.Settings.Default.RadioCopyDirectory;
                    }

                    //録音後のコピー先フォーマットの設定
                    if (!string.IsNullOrEmpty(item.CopyPath))
                    {
                        foreach (ComboBoxItem comboitem in RadioCopyFormatComboBox.Items)
                        {
                            if (comboitem.Tag.ToString() == item.CopyFormat)
                            {
                                comboitem.IsSelected = true;
                            }
                        }
                    }
                    else
                    {
                        foreach (ComboBoxItem comboitem in RadioCopyFormatComboBox.Items)
                        {
                            if (comboitem.Tag.ToString() == Properties.Settings.Default.RadioCopyFormat)
                            {
                                comboitem.IsSelected = true;
                            }
                        }
                    }

                    //追加ファイルの再生が終わるのを待つ
                    RadioSuspenCheckBox.IsChecked = item.doSuspend;

                    //有効かどうか
                    if (item.Status.Equals("無効"))
                    {
                        EditReserveActiveCheckBox.IsChecked = false;
                    }
                    else
                    {
                        EditReserveActiveCheckBox.IsChecked = true;
                    }

                    //ラジオサービスのチェックを入力不可に （ラジオ局のみ入力可にする）
                    EditReserveRadioServiceTextBlock.Visibility = Visibility.Visible;
                    RadioServiceSelectBox.Visibility = Visibility.Collapsed;
                    StatusBox.Visibility = Visibility.Visible;
                    EditReserveInfoDeleteButton.Visibility = Visibility.Visible;
                }
                catch (Exception e)
                {
                    ErrorLogs.Write(e, "CyviMex.UI.Pages.Radio.Reserve.SetEditReserveInfo");
                }
            }
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // Fills the list on every load. ClearanceWakeUpTask errors are swallowed without
            // logging, and then the page name and mainWindow.physicalAddress are passed to
            // WebAnalytics.Send.
            SetReserveListView();
            ReserveListScrollViewer.Focus();
            //プロセスを起こさないタスクを一旦削除する
            try
            {
                TaskScheduler taskscheduler = new TaskScheduler();
                taskscheduler.ClearanceWakeUpTask();
            }catch(Exception)
            {
            }

            //アクセス解析
            WebAnalytics.Send(GetType().Name, mainWindow.physicalAddress);
        }

        /// <summary>
        /// 番組表リストの編集ボタンが押された時
        /// </summary>
        private void EditButton_Click(object sender, RoutedEventArgs e)
        {
            // The row's button carries the reservation in its Tag; a Tag that is not a
            // RadioReserveItem yields null, and SetEditReserveInfo then leaves the editor cleared.
            ClearReservePopup();
            RadioReserveItem item = (sender as Button).Tag as RadioReserveItem;
            SetEditReserveInfo(item);
            ShowEditReserveInfoPopup();
        }

        /// <summary>
        /// 番組表リストで並び順がタイトルが選択された時
        /// </summary>
        private void MenuSortTargetTitle_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // The three sort targets act as one exclusive choice, and the list is re-sorted and
            // re-bound at once.
            MenuSortTargetTitle.IsChecked = true;
            MenuSortTargetStation.IsChecked = false;
            MenuSortTargetDate.IsChecked = false;
            ResetResReserveItemList();
        }

        /// <summary>
        /// 番組表リストで並び順が局名が選択された時
        /// </summary>
        private void MenuSortTargetStation_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            MenuSortTargetTitle.IsChecked = false;
            MenuSortTargetStation.IsChecked = true;
            MenuSortTargetDate.IsChecked = false;
            ResetResReserveItemList();
        }

        /// <summary>
        /// 番組表リストで並び順が放送日時が選択された時
        /// </summary>
        private void MenuSortTargetDate_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            MenuSortTargetTitle.IsChecked = false;
            MenuSortTargetStation.IsChecked = false;
            MenuSortTargetDate.IsChecked = true;
            ResetResReserveItemList();
        }

        /// <summary>
        /// 番組表リストで並び順が再生状況が選択された時
        /// </summary>
        private void MenuSortTargetIsPlay_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // All three targets are unchecked, so SortReserveItemList applies no ordering and the
            // list is only re-bound in its current order.
            MenuSortTargetTitle.IsChecked = false;
            MenuSortTargetStation.IsChecked = false;
            MenuSortTargetDate.IsChecked = false;
            ResetResReserveItemList();
        }


        /// <summary>
        /// 番組表リストで並び順が昇順が選択された時
        /// </summary>
        private void MenuSortOrderAsc_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Asc and desc are kept exclusive here, which SortReserveItemList relies on to apply
            // only one ordering.
            MenuSortOrderAsc.IsChecked = true;
            MenuSortOrderDesc.IsChecked = false;
            ResetResReserveItemList();
        }

        /// <summary>
        /// 番組表リストで並び順が降順が選択された時
        /// </summary>
        private void MenuSortOrderDesc_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            MenuSortOrderAsc.IsChecked = false;
            MenuSortOrderDesc.IsChecked = true;
            ResetResReserveItemList();
        }

        /// <summary>
        /// 番組表リスト右上のソートボタンが押された時、メニューを表示する
        /// </summary>
        private void SortButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Opens the sort button's own context menu placed at the clicked button, instead of
            // waiting for a right click.
            ContextMenu c = SortButton.ContextMenu;
            c.PlacementTarget = sender as Button;
            c.IsOpen = true;
        }

        /// <summary>
        /// リロードボタンが押されたとき
        /// </summary>
        private void ReloadButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Rebuilds the list from the scheduler, which also deletes any reservations that have
            // finished since the last load.
            SetReserveListView();
            ReserveListScrollViewer.Focus();
        }

        /// <summary>
        /// 予約全削除ボタンが押されたとき
        /// 　→全RadioRecorderからはじまるタスクを削除する。他のタスクは削除しない。
        /// </summary>
        private void DeleteAllButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // The deletion happens only after a Yes answer, and the list is reloaded only if
            // DeleteRadioRecorderAllTask did not throw.
            if (MessageBox.Show("全ての番組予約を削除します", "確認", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                TaskScheduler taskscheduler = new TaskScheduler();
                try
                {
                    taskscheduler.DeleteRadioRecorderAllTask();
                    SetReserveListView();
                    ReserveListScrollViewer.Focus();
                }
                catch (Exception e2)
                {
                    ErrorLogs.Write(e2, "CyviMex.UI.Pages.Radio.Reserve.DeleteAllButton_Click.DeleteAllTask");
                }
            }
        }

        /// <summary>
        /// 予約表リストのタスク追加ボタンが押されたとき
        /// </summary>
        private async void AddTaskFromScheduleButton_Click(object sender, RoutedEventArgs e)
        {
            // Adding from the program schedule leaves this page for the radio page's "Search" sub
            // page.
            await mainWindow.RadioPage.NavigateSubPage("Search");
        }

        /// <summary>
        /// 予約表リストの、新しい予約を追加ボタンが押されたとき
        /// </summary>
        private void AddTaskFromSettingButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Opens the editor in new-reservation mode with the service selector and default
            // times.
            SetNewEditReservePopup();
            ShowEditReserveInfoPopup();
        }

        /// <summary>
        /// 予約編集画面を閉じる
        /// </summary>
        private void EditReserveInfoLayerCloseButton_Click(object sender, RoutedEventArgs e)
        {
            // Closing discards every edit, because the controls are cleared at once.
            EditReserveInfoLayer.Visibility = Visibility.Hidden;
            ClearReservePopup();
        }

        /// <summary>
        /// 予約編集画面のOKボタンが押されたとき
        /// </summary>
        private void EditReserveInfoOKButton_Click(object sender, RoutedEventArgs e)
        {
            // Nothing is saved unless validation passes. Failures inside AddRecordTask are logged
            // there, so the editor still closes and the list reloads even when recording failed.
            try
            {
                //チェックして、問題がなければ、予約保存する
                if (CheckEditReservePopup())
                {
                    AddRecordTask();
                    EditReserveInfoLayer.Visibility = Visibility.Hidden;
                    ClearReservePopup();
                    SetReserveListView();
                }
            }
            catch (Exception e2)
            {
                ErrorLogs.Write(e2, "CyviMex.UI.Pages.Radio.Reserve.EditReserveInfoOKButton_Click");
            }
        }

        /// <summary>
        /// 予約編集画面のキャンセルボタンが押されたとき
        /// </summary>
        private void EditReserveInfoCancelButton_Click(object sender, RoutedEventArgs e)
        {
            // Same as the close button: hide the overlay and discard the edits.
            EditReserveInfoLayer.Visibility = Visibility.Hidden;
            ClearReservePopup();
        }

        /// <summary>
        /// 予約編集画面の削除ボタンが押されたとき
        /// </summary>
        private void EditReserveInfoDeleteButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The delete button is visible only in edit mode, where SetEditReserveInfo put the
                // task name in its Tag. The list is reloaded and the editor closed whether or not
                // the user confirms.
                string taskName = (sender as Button).Tag.ToString();
                if (!string.IsNullOrEmpty(taskName))
                {
                    if (MessageBox.Show("本当に削除してもよろしいですか？", "確認", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                    {
                        try
                        {
                            DeleteRecordTask(taskName);
                        }
                        catch(Exception e2)
                        {
                            ErrorLogs.Write(e2, "Radio.Reserve.EditReserveInfoDeleteButton_Click");
                            ErrorMessage.Show("タスクの削除に失敗しました");
                        }
                    }
                }
            
                SetReserveListView();
                EditReserveInfoLayer.Visibility = Visibility.Hidden;
                ClearReservePopup();
            }
            catch (Exception e2)
            { ErrorLogs.Write(e2, "Radio.Reserve.EditReserveInfoDeleteButton_Click"); }
        }

        #region ラジオサービスラジオボタンイベント
        /// <summary>
        /// radikoラジオがチェックされた際にradikoの地域情報をセットする
        /// </summary>
        private void Service_Radiko_Checked(object sender, RoutedEventArgs e)
        {
            // Each service radio button passes a fixed key to SetAreaList, which must match the
            // case labels there and in SetStationList.
            SetAreaList("radiko");
        }
        private void Service_RadikoTimeFree_Checked(object sender, RoutedEventArgs e)
        {
            SetAreaList("radikoTimeFree");
        }

        /// <summary>
        /// radiruがチェックされた際にradiruの地域情報をセットする
        /// </summary>
        private void Service_Radiru_Checked(object sender, RoutedEventArgs e)
        {
            SetAreaList("radiru");
        }

        /// <summary>
        /// リッスンラジオがチェックされた際にチャンネルリストを取得する
        /// </summary>
        private void Service_ListenRadio_Checked(object sender, RoutedEventArgs e)
        {
            SetAreaList("listenradio");
        }

        /// <summary>
        /// サイマルラジオ（JCBA）がチェックされた際にチャンネルリストを取得する
        /// </summary>
        private void Service_Jcba_Checked(object sender, RoutedEventArgs e)
        {
            SetAreaList("jcba");
        }

        /// <summary>
        /// コミュニティFMがチェックされた際にチャンネルリストを取得する
        /// </summary>
        private void Service_CommunityFM_Checked(object sender, RoutedEventArgs e)
        {
            SetAreaList("communityfm");
        }

        /// <summary>
        /// A&amp;Gがチェックされた際にチャンネルリストを取得する
        /// </summary>
        private void Service_Ag_Checked(object sender, RoutedEventArgs e)
        {
            SetAreaList("ag");
        }
        private void Service_Suono_Checked(object sender, RoutedEventArgs e)
        {
            // "suono" has no case in SetAreaList, so checking this button only clears and hides
            // the area and station lists.
            SetAreaList("suono");
        }
        private void Service_Ottava_Checked(object sender, RoutedEventArgs e)
        {
            SetAreaList("ottava");
        }
        private void Service_BackstageCafe_Checked(object sender, RoutedEventArgs e)
        {
            SetAreaList("backstageCafe");
        }
        private void Service_FmSetagaya_Checked(object sender, RoutedEventArgs e)
        {
            SetAreaList("FmSetagaya");
        }
        private void Service_Wrep_Checked(object sender, RoutedEventArgs e)
        {
            SetAreaList("WREP");
        }
        private void Service_ShibuyaCrossFM_Checked(object sender, RoutedEventArgs e)
        {
            SetAreaList("ShibuyaCrossFM");
        }
        private void Service_AbemaRadio_Checked(object sender, RoutedEventArgs e)
        {
            // The AbemaRadio button sends the key "AmebaRadio", the spelling used by the case
            // labels in both switches.
            SetAreaList("AmebaRadio");
        }

        private void Service_SoundCapture_Checked(object sender, RoutedEventArgs e)
        {
            // Sound capture goes through the same entry point and ends in SetCapture, which binds
            // the single capture station.
            SetAreaList("capture");
        }

        #endregion

        #region ラジオ局コンボボックスの変更イベント
        /// <summary>
        /// エリアコンボボックスの値が変更された際に、放送局コンボボックスの値を変更する
        /// </summary>
        private void List_area_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // The local variable hides the field. A null selection occurs while the area Items are
            // cleared, and it is ignored so the field and the station list stay unchanged.
            ListAreaInfo selectedArea = (ListAreaInfo)EditReserveList_area.SelectedItem;
            if (selectedArea != null)
            {
                this.selectedArea = selectedArea;
                SetStationList();
            }
        }

        #endregion

        #region 録音後のフォルダコピー関連処理


        private void RadioCopyCheckBox_Click(object sender, RoutedEventArgs e)
        {
        }

        private void RadioCopyFormatComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        /// <summary>
        /// コピー先フォルダを選択する
        /// </summary>
        private void RadioCopyPathButton_Click(object sender, RoutedEventArgs e)
        {
            // Opens a folder picker starting at the current path; a chosen folder replaces the
            // text, while cancelling leaves it as it was.
            CommonOpenFileDialog commonOpenFileDialog = new CommonOpenFileDialog("コピー先フォルダ選択");

            //フォルダピッカー
            commonOpenFileDialog.IsFolderPicker = true;

            commonOpenFileDialog.InitialDirectory = RadioCopyPathTextBox.Text;
            commonOpenFileDialog.DefaultDirectory = RadioCopyPathTextBox.Text;
            if (commonOpenFileDialog.ShowDialog() == CommonFileDialogResult.Ok)
            {
                RadioCopyPathTextBox.Text = commonOpenFileDialog.FileName;
            }
        }
        #endregion

        #region 予約情報時間指定
        private void EditReserveStartTimeTemplatePicker_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A template item's Tag holds the hour to use; "-1" means no change. The minute is
            // reset to 0, so a Tag of "21" sets 21:00. An unparsable Tag gives 0 through TryParse,
            // which sets 00:00.
            ComboBoxItem selectedItem = (ComboBoxItem)EditReserveStartTimeTemplatePicker.SelectedItem;
            if (selectedItem != null)
            {
                if (selectedItem.Tag != null)
                {
                    if (selectedItem.Tag.ToString() != "-1")
                    {
                        decimal tagdecimal = 0;
                        decimal.TryParse(selectedItem.Tag.ToString(), out tagdecimal);
                        EditReserveStartHourPicker.Value = tagdecimal;
                        EditReserveStartMinutePicker.Value = 0;
                    }
                }
            }
        }
        private void EditReserveEndTimeTemplatePicker_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Same template logic for the end time. For example, Tag "22" sets the end to 22:00.
            ComboBoxItem selectedItem = (ComboBoxItem)EditReserveEndTimeTemplatePicker.SelectedItem;
            if (selectedItem != null)
            {
                if (selectedItem.Tag != null)
                {
                    if (selectedItem.Tag.ToString() != "-1")
                    {
                        decimal tagdecimal = 0;
                        decimal.TryParse(selectedItem.Tag.ToString(), out tagdecimal);
                        EditReserveEndHourPicker.Value = tagdecimal;
                        EditReserveEndMinutePicker.Value = 0;
                    }
                }
            }
        }
        #endregion

        #region 予約情報トリガータイプ

        /// <summary>
        /// 毎週が選択された場合にタイトルの自動取得を行うかどうかを選択可能にする。
        /// </summary>
        private void EditReservetrigger_week_Checked(object sender, RoutedEventArgs e)
        {
            // The Checked and Unchecked handlers share one rule: title fetching can be chosen only
            // while the weekly trigger is checked.
            if ((bool)EditReservetrigger_week.IsChecked)
            {
                EditReserveGetNewTitle_Checkbox.IsEnabled = true;
            }
            else
            {
                EditReserveGetNewTitle_Checkbox.IsEnabled = false;
            }
        }

        /// <summary>
        /// 毎週が選択されていない場合にタイトルの自動取得を行わないようにする。
        /// </summary>
        private void EditReservetrigger_week_Unchecked(object sender, RoutedEventArgs e)
        {
            // Reads the radio button's current state instead of assuming it is unchecked, so the
            // result matches the Checked handler.
            if ((bool)EditReservetrigger_week.IsChecked)
            {
                EditReserveGetNewTitle_Checkbox.IsEnabled = true;
            }
            else
            {
                EditReserveGetNewTitle_Checkbox.IsEnabled = false;
            }
        }
        #endregion


        private void EditReserveService_FmSetagaya_Checked(object sender, RoutedEventArgs e)
        {

        }
    }
}
