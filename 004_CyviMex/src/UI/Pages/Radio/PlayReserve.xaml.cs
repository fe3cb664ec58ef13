/*
 * Lists, creates, edits and deletes playback reservations kept as tasks in one Task Scheduler
 * folder, using a list view and an edit popup on one page. SetReserveListView reads the tasks,
 * deletes finished ones, turns the rest into RadioReserveItem rows and passes them to
 * ResetResReserveItemList, which sorts by the checked menu entries and rebinds the view. The popup
 * is filled by SetNewEditReservePopup or SetEditReserveInfo. Picking a service runs SetAreaList
 * and picking an area runs SetStationList, with selectedService, selectedArea, stations and two
 * cached station lists carrying state between them. Saving runs CheckEditReservePopup, then
 * AddPlayTask.
 */
using Microsoft.Win32.TaskScheduler;
using CyviMex.Common;
using CyviMex.Radio;
using CyviMex.Share;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace CyviMex.UI.Pages.Radio
{
    //　予約関係

    public partial class PlayReserve : System.Windows.Controls.Page
    {

        /// <summary>
        /// Main window of the running application, cast once when the page is built. The station
        /// loaders use its RadioPage to mark favourites, and Page_Loaded reads a value from it for
        /// analytics. It is null if the main window is not a MainWindow.
        /// </summary>
        private MainWindow mainWindow = (System.Windows.Application.Current.MainWindow) as MainWindow;
        /// <summary>
        /// Rows shown in ReserveListView. SetReserveListView builds a fresh collection on every
        /// load, and SortReserveItemList replaces it with a new sorted collection, so an old
        /// reference to it goes stale.
        /// </summary>
        private ObservableCollection<RadioReserveItem> reserveItemList = null;
        /// <summary>
        /// Area picked in the area combo box. List_area_SelectionChanged sets it, and the station
        /// loaders read it and copy its Id and Name into the stations they build.
        /// </summary>
        private ListAreaInfo selectedArea = null;
        /// <summary>
        /// Station collection bound to the station combo box. SetEditReserveInfo fills it with one
        /// station, each loader replaces it, and SetStationList clears it before loading again.
        /// </summary>
        private StationCollection stations;
        /// <summary>
        /// Cache of JCBA stations that SetJcba fills when that service is picked. SetStationJcba
        /// later filters it by area name without fetching again, and it stays null until SetJcba
        /// succeeds.
        /// </summary>
        private List<JcbaStasionInfo> JsbaStationList = null;
        /// <summary>
        /// Cache of community FM stations that SetCommunityFM fills. SetStationCommunityFM filters
        /// it per prefecture name.
        /// </summary>
        private List<CommunityFMStasionInfo> communityFMStationList = null;
        /// <summary>
        /// Service key last passed to SetAreaList. SetStationList switches on it and loads nothing
        /// while it is empty.
        /// </summary>
        private string selectedService = "";

        public PlayReserve()
        {
            InitializeComponent();
            // Date ascending is the starting sort. After this the menu click handlers keep at most
            // one target and exactly one order checked, which SortReserveItemList relies on.
            MenuSortTargetDate.IsChecked = true;
            MenuSortOrderAsc.IsChecked = true;

            // Gives the date picker a value from the start, so it is not empty before the popup is
            // first filled.
            EditReserveStartDatePicker.SelectedDate = DateTime.Now;
        }

        // 予約情報のリストを設定する

        public void SetReserveListView()
        {
            try
            {
                // The list is rebuilt from nothing each time, so rows whose tasks were removed
                // elsewhere disappear on reload.
                reserveItemList = new ObservableCollection<RadioReserveItem>();

                CyviMex.Common.TaskScheduler TaskScheduler = new CyviMex.Common.TaskScheduler();
                TaskCollection tasks = null;
                try
                {
                    // If the folder cannot be read, the error is logged and tasks stays null. The
                    // view is still rebound below, then with an empty list.
                    tasks = TaskScheduler.GetAllTask(TaskScheduler.radioPlayFolder);
                }
                catch (Exception ex)
                {
                    ErrorLogs.Write(ex, "CyviMex.UI.Pages.Radio.PlayReserve.SetReserveListView.GetAllTask");
                }

                if (tasks != null)
                {
                    try
                    {
                        foreach (Task task in tasks)
                        {
                            // Cleanup rule: a task is deleted and not listed when its next run
                            // time has passed, its state is Ready or Unknown, its last result is
                            // non-negative and its last run time differs from the constant date. A
                            // task with a negative last result, or with that constant last run
                            // time, falls through instead and is listed as failed.
                            if (task.NextRunTime < System.DateTime.Now)
                            {
                                if (task.State == TaskState.Ready || task.State == TaskState.Unknown)
                                {
                                    if (task.LastTaskResult >= 0 && task.LastRunTime != new DateTime(1999, 11, 30))
                                    {
                                        try
                                        {
                                            // Passing false turns off the fallback delete in
                                            // DeletePlayTask. A cleanup that fails leaves the task
                                            // in place, and it is tried again on the next load.
                                            DeletePlayTask(task.Name, false);
                                            // The continue in both branches keeps the task out of
                                            // the list whether or not DeletePlayTask throws.
                                            continue;
                                        }
                                        catch (Exception ex)
                                        {
                                            ErrorLogs.Write(ex, "CyviMex.UI.Pages.Radio.PlayReserve.SetReserveListView.DeleteRecordTask");
                                            continue;
                                        }
                                    }
                                }
                            }

                            // 削除予約は表示しないようにする
                            if (task.State != TaskState.Running)
                            {


                                // Only tasks that are not in the Running state get this far, so
                                // running ones are left out of the list.
                                RadioReserveItem item = new RadioReserveItem();
                                try
                                {
                                    // If the conversion throws, the error is logged and the blank
                                    // item created above is added instead. A task that cannot be
                                    // read therefore still gives a row.
                                    item = RadioReserveItem.SetItemFromTask(task);
                                }
                                catch (Exception ex)
                                {
                                    ErrorLogs.Write(ex, "CyviMex.UI.Pages.Radio.PlayReserve.SetReserveListView.RadioReserveItem.SetItemFromTask");

                                }

                        // 前回失敗した場合は状態を再生中にせず、ステータスを表示する
                        //              　タスクが完了した場合に以下のようなステータスとなり、
                        //　　　　        nextRunTimeが0001/01/01になってしまうため
                        //                これを補正する
                        //        実行可能
                        //        18:30:00
                        //        タスクは実行を停止しました。


                                if (task.LastTaskResult < 0)
                                {
                                    // A negative last result marks the row as failed, whatever its
                                    // run times are.
                                    item.Status = "前回失敗";
                                }
                                else if (task.NextRunTime < System.DateTime.Now && task.LastRunTime == new DateTime(1999, 11, 30))
                                {
                                    // Second failure case: the next run is already past and the
                                    // last run time equals the constant date, which the cleanup
                                    // rule above excluded from deletion.
                                    item.Status = "前回失敗";
                                }

                                try
                                {
                                    reserveItemList.Add(item);
                                }
                                catch (Exception ex)
                                {
                                    ErrorLogs.Write(ex, "CyviMex.UI.Pages.Radio.PlayReserve.SetReserveListView.reserveItemList.Add");
                                }
                            }
                        }
                    }
                    catch(Exception ex)
                    {
                        // An exception while walking the tasks ends the loop. The rows gathered up
                        // to that point are kept and still shown.
                        ErrorLogs.Write(ex, "CyviMex.UI.Pages.Radio.PlayReserve.SetReserveListView");
                    }
                }

                try
                {
                    // Sorting and rebinding run even when reading the tasks failed, so the view
                    // always ends up on the newly built list, even if it is empty.
                    ResetResReserveItemList();
                }
                catch (Exception ex)
                {
                    ErrorLogs.Write(ex, "CyviMex.UI.Pages.Radio.Reserve.SetReserveListView.ResetResReserveItemList");
                }


            }
            catch (Exception ex)
            {
                ErrorLogs.Write(ex, "CyviMex.UI.Pages.Radio.Reserve.SetReserveListView.GetAllTask");
            }
        }

        // 予約情報リストのバインディングをし直す

        private void ResetResReserveItemList()
        {
            try
            {
                // The sort runs first because SortReserveItemList may replace reserveItemList with
                // a new instance, and the view must bind to that instance.
                SortReserveItemList();
                // Setting ItemsSource to null first forces a rebind when the same collection
                // instance is assigned again, which happens when no sort target is checked.
                // Assigning the identical reference on its own would not refresh the view.
                ReserveListView.ItemsSource = null;
                ReserveListView.ItemsSource = reserveItemList;
            }
            catch (Exception ex)
            {
                ErrorLogs.Write(ex, "CyviMex.UI.Pages.Radio.Reserve.ResetResReserveItemList");
            }

        }

        /// <summary>
        /// Reorders reserveItemList by the checked target (title, station name or start time) and
        /// the checked direction, building a new ObservableCollection from a LINQ ordering. The
        /// three target checks are separate ifs; because the handlers keep at most one target
        /// checked, at most one ordering applies. With none checked, the list keeps its current
        /// order. Example: start times 18:30 and 07:00, with Date and Asc checked, come out as
        /// 07:00 then 18:30.
        /// </summary>
        private void SortReserveItemList()
        {
            if (reserveItemList != null)
            {
                try
                {
                    // 番組名
                    if (MenuSortTargetTitle.IsChecked)
                    {
                        if (MenuSortOrderAsc.IsChecked)
                        {
                            // LINQ ordering is stable, so rows with equal titles keep their
                            // previous relative order. The same holds for the station and date
                            // orderings below.
                            reserveItemList = new ObservableCollection<RadioReserveItem>(reserveItemList.OrderBy(item => item.Title));
                        }
                        if (MenuSortOrderDesc.IsChecked)
                        {
                            reserveItemList = new ObservableCollection<RadioReserveItem>(reserveItemList.OrderByDescending(item => item.Title));
                        }
                    }
                    // ラジオ局
                    if (MenuSortTargetStation.IsChecked)
                    {
                        if (MenuSortOrderAsc.IsChecked)
                        {
                            reserveItemList = new ObservableCollection<RadioReserveItem>(reserveItemList.OrderBy(item => item.StationName));
                        }
                        if (MenuSortOrderDesc.IsChecked)
                        {
                            reserveItemList = new ObservableCollection<RadioReserveItem>(reserveItemList.OrderByDescending(item => item.StationName));
                        }
                    }
                    // 日付
                    if (MenuSortTargetDate.IsChecked)
                    {
                        if (MenuSortOrderAsc.IsChecked)
                        {
                            reserveItemList = new ObservableCollection<RadioReserveItem>(reserveItemList.OrderBy(item => item.Starttime));
                        }
                        if (MenuSortOrderDesc.IsChecked)
                        {
                            reserveItemList = new ObservableCollection<RadioReserveItem>(reserveItemList.OrderByDescending(item => item.Starttime));
                        }
                    }
                }
                catch (Exception ex)
                {
                    ErrorLogs.Write(ex, "CyviMex.UI.Pages.Radio.Reserve.SortReserveItemList");

                }
            }


        }

        // 再生タスクの追加
        public Task AddPlayTask()
        {
            // タスクの一時保存変数
            Task task = null;

            // フォームからタスクの情報を取得
            RadioRecordingInfo tinfo = null;
            // Reads the popup into a RadioRecordingInfo. EditReserveInfoOKButton_Click calls
            // CheckEditReservePopup before this, so by now a station is selected and a date is
            // set.
            try
            {
                tinfo = GetRecordingInfoFromEditReservePopup();
            }
            catch (Exception ex)
            {
                ErrorLogs.Write(ex, "CyviMex.UI.Pages.Radio.PlayReserve.AddPlayTask.GetRecordingInfoFromEditReservePopup");
            }


            if (tinfo != null)
            {
                // Editing works as delete-then-create. SetEditReserveInfo stores the existing
                // task's name in the delete button's Tag, and ClearReservePopup resets it to null
                // for a new reservation. A failed delete is logged, and the new task is still
                // added.
                if (EditReserveInfoDeleteButton.Tag != null)
                {
                    try
                    {
                        string taskName = EditReserveInfoDeleteButton.Tag.ToString();
                        if (!string.IsNullOrEmpty(taskName))
                        {
                            DeletePlayTask(taskName);
                        }
                    }
                    catch (Exception ex)
                    {
                        ErrorLogs.Write(ex, "CyviMex.UI.Pages.Radio.PlayReserve.AddPlayTask.DeleteRecordTask");
                    }
                }

                // 再生コマンドの作成
                try
                {
                    // Builds the command the scheduled task runs. It names the station as
                    // Service.AreaId.Id and asks for play, so service S, area A and id X give
                    // "page radio.staton station S.A.X action play". listenradio stations have an
                    // empty Area.Id, which gives "S..X".
                    string action = "page radio.staton station " + tinfo.station.Service + "." + tinfo.station.Area.Id + "." + tinfo.station.Id + " action play";
                    CyviMex.Common.TaskScheduler TaskScheduler = new CyviMex.Common.TaskScheduler();
                    // Trigger type, weekdays, active flag and start time reach the scheduler
                    // inside tinfo; only the command text is built here.
                    TaskScheduler.AddPlayTask(tinfo, action);
                }
                catch (Exception ex)
                {
                    ErrorLogs.Write(ex, "CyviMex.UI.Pages.Radio.PlayReserve.AddPlayTask.AddPlayTask");
                }
                
            }
            return task;
        }

        // 再生タスクの解除
        public void DeletePlayTask(string taskName, bool isExecuteTaskDelete = true)
        {
            // A null or empty name does nothing.
            if (!string.IsNullOrEmpty(taskName))
            {
                CyviMex.Common.TaskScheduler TaskScheduler = new CyviMex.Common.TaskScheduler();
                
                try
                {
                    // Normal path: find the task in the playback folder, stop it, then delete it
                    // by name.
                    Task task = TaskScheduler.GetTask(taskName, TaskScheduler.radioPlayFolder);
                    task.Stop();
                    TaskScheduler.DeleteRadioPlayTask(taskName);

                }
                catch (Exception)
                {
                    try
                    {
                        // Any failure in the lookup, stop or delete switches to
                        // ExecuteTaskDeletePlay, unless the caller passed false, as the cleanup in
                        // SetReserveListView does. Errors from this fallback are only logged.
                        if (isExecuteTaskDelete)
                        {
                            TaskScheduler.ExecuteTaskDeletePlay(taskName);
                        }
                    }
                    catch(Exception e)
                    {
                        ErrorLogs.Write(e, "CyviMex.UI.Pages.Radio.Reserve.ExecuteTaskDelete");
                    }
                }
            }
        }

        // 編集用ポップアップからタスクを予約するための情報を取得
        private RadioRecordingInfo GetRecordingInfoFromEditReservePopup()
        {
            // 予約情報収集用の変数
            RadioRecordingInfo tinfo = new RadioRecordingInfo();
            // program and station start as empty objects; station is replaced below by the combo
            // box selection.
            RadioProgram program = new RadioProgram();
            RadioStation station = new RadioStation();

            // フォーム情報の取得
            try
            {

                // The start time joins the picker's date with the hour and minute pickers, with
                // seconds set to zero. Hour 18 and minute 30 give 18:30:00 on the chosen day. A
                // missing date or an empty hour or minute picker throws here.
                DateTime Starttime = new DateTime(EditReserveStartDatePicker.SelectedDate.Value.Year, EditReserveStartDatePicker.SelectedDate.Value.Month, EditReserveStartDatePicker.SelectedDate.Value.Day, (int)EditReserveStartHourPicker.Value, (int)EditReserveStartMinutePicker.Value, 0);
                program.Title = SpecialChars.EscapeTitleString(EditReserveTitleTextBox.Text);
                program.Starttime = Starttime;
                // The as cast leaves station null if the selected item is not a RadioStation.
                station = EditReserveList_station.SelectedItem as RadioStation;

                tinfo.program = program;
                tinfo.station = station;
                // The program points to the same station object as tinfo.station, so changes
                // through either reference are seen by both.
                tinfo.program.Staion = tinfo.station;

                // 録音の有効・無効を取得
                tinfo.isActive = (bool)EditReserveActiveCheckBox.IsChecked;

                // 時刻は１度きり
                if ((bool)EditReservetrigger_time.IsChecked == true)
                {
                    // The two trigger radios are tested one after the other. Weekly is assigned
                    // later, so it wins if both were checked.
                    tinfo.triggerType = TaskTriggerType.Time;
                }
                // 曜日は毎週
                if ((bool)EditReservetrigger_week.IsChecked == true)
                {
                    tinfo.triggerType = TaskTriggerType.Weekly;

                    // 予約曜日を取得
                    DaysOfTheWeek DayOfWeek = 0;
                    // Each checked box ORs its flag into DayOfWeek, so Monday and Friday together
                    // give Monday | Friday. With no box checked the value stays 0, which
                    // CheckEditReservePopup rejects for weekly reservations.
                    bool inFriday = EditReserveFri_Checkbox.IsChecked == true ? true : false;
                    bool inMonday = EditReserveMon_Checkbox.IsChecked == true ? true : false;
                    bool inSaturday = EditReserveSat_Checkbox.IsChecked == true ? true : false;
                    bool inSunday = EditReserveSun_Checkbox.IsChecked == true ? true : false;
                    bool inThursday = EditReserveThurs_Checkbox.IsChecked == true ? true : false;
                    bool inTuesday = EditReserveTue_Checkbox.IsChecked == true ? true : false;
                    bool inWednesday = EditReserveWed_Checkbox.IsChecked == true ? true : false;

                    if (inFriday)
                        DayOfWeek |= DaysOfTheWeek.Friday;
                    if (inMonday)
                        DayOfWeek |= DaysOfTheWeek.Monday;
                    if (inSaturday)
                        DayOfWeek |= DaysOfTheWeek.Saturday;
                    if (inSunday)
                        DayOfWeek |= DaysOfTheWeek.Sunday;
                    if (inThursday)
                        DayOfWeek |= DaysOfTheWeek.Thursday;
                    if (inTuesday)
                        DayOfWeek |= DaysOfTheWeek.Tuesday;
                    if (inWednesday)
                        DayOfWeek |= DaysOfTheWeek.Wednesday;


                    // 金 月 土 日 木 火 水 (127)
                    if (
                        (bool)EditReserveFri_Checkbox.IsChecked == true
                        && (bool)EditReserveMon_Checkbox.IsChecked == true
                        && (bool)EditReserveSat_Checkbox.IsChecked == true
                        && (bool)EditReserveSun_Checkbox.IsChecked == true
                        && (bool)EditReserveThurs_Checkbox.IsChecked == true
                        && (bool)EditReserveTue_Checkbox.IsChecked == true
                        && (bool)EditReserveWed_Checkbox.IsChecked == true
                    )
                    {
                        // When every box is checked, the combined flags are replaced by the
                        // library's named AllDays value.
                        DayOfWeek = DaysOfTheWeek.AllDays;
                    }
                    // The weekday set is stored only for weekly reservations; for one-time ones,
                    // daysOfTheWeek keeps its default.
                    tinfo.daysOfTheWeek = DayOfWeek;
                }
                else
                {
                    // This else belongs to the weekly test only: every reservation that is not
                    // weekly gets doGetTitle set to false, while weekly ones keep the default from
                    // RadioRecordingInfo.
                    tinfo.doGetTitle = false;
                }
            }
            catch(Exception ex)
            {
                // Errors are logged and the partly filled tinfo is still returned, so AddPlayTask
                // receives an object even when reading the form failed.
                ErrorLogs.Write(ex, "CyviMex.UI.Pages.Radio.Reserve.GetRecordingInfoFromEditReservePopup");
            }

            // 再生情報を返す
            return tinfo;
        }

        // 予約編集用ポップアップの内容をチェック
        private Boolean CheckEditReservePopup()
        {
            try
            { 
                // The checks run in a fixed order, and the first failure shows its message and
                // returns false. A true result can also mean the title box was changed (see
                // below).
                if (EditReserveList_station.SelectedItem == null)
                {
                    ErrorMessage.Show("ラジオ局が選択されていません");
                    return false;
                }

                if (!EditReserveStartDatePicker.SelectedDate.HasValue)
                {
                    ErrorMessage.Show("開始時間が設定されていません");
                    return false;
                }

                // Using .Value.Value throws if the hour or minute picker is empty; the catch below
                // then rejects the form.
                DateTime Starttime = new DateTime(EditReserveStartDatePicker.SelectedDate.Value.Year, EditReserveStartDatePicker.SelectedDate.Value.Month, EditReserveStartDatePicker.SelectedDate.Value.Day, (int)EditReserveStartHourPicker.Value.Value, (int)EditReserveStartMinutePicker.Value.Value, 0);
                // The past-time check covers only stations without isTimeFree. A start up to 59
                // seconds in the past is allowed: at 18:30:40, a start of 18:30 passes because
                // 18:30:00 is after 18:29:41, while 18:29 fails.
                if (EditReserveList_station.SelectedItem != null && ((RadioStation)EditReserveList_station.SelectedItem).isTimeFree == false)
                {
                    if (Starttime < DateTime.Now.AddSeconds(-59))
                    {
                        ErrorMessage.Show("開始時間が過去の時間に設定されています。");
                        return false;
                    }
                }



                // 毎週のが考慮されていないのでチェックする
                if (EditReservetrigger_week.IsChecked.Value == true)
                {
                    // A weekly reservation needs at least one weekday; without one,
                    // GetRecordingInfoFromEditReservePopup would produce an empty day set.
                    if (EditReserveFri_Checkbox.IsChecked.Value == false
                       && EditReserveMon_Checkbox.IsChecked.Value == false
                       && EditReserveSat_Checkbox.IsChecked.Value == false
                       && EditReserveSun_Checkbox.IsChecked.Value == false
                       && EditReserveThurs_Checkbox.IsChecked.Value == false
                       && EditReserveTue_Checkbox.IsChecked.Value == false
                       && EditReserveWed_Checkbox.IsChecked.Value == false
                        )
                    {
                        ErrorMessage.Show("毎週を選択した場合には曜日を選択してください。");
                        return false;

                    }
                }

                // An empty title is filled in place with the station name and start time, so
                // station X at 18:05 becomes "X（18時05分）". Checking the form therefore changes it.
                if (string.IsNullOrEmpty(EditReserveTitleTextBox.Text))
                {
                    EditReserveTitleTextBox.Text = ((RadioStation)EditReserveList_station.SelectedItem).Name + "（" + Starttime.ToString("HH時mm分") + "）";
                }


            }
            catch (Exception ex)
            {
                // Any exception rejects the form with a general message, and the error is logged.
                ErrorMessage.Show("予約情報のチェックで問題が発生しました。" + Environment.NewLine + "CheckEditReservePopup");
                ErrorLogs.Write(ex, "CyviMex.UI.Pages.Radio.Reserve.CheckEditReservePopup");
                return false;
            }
            return true;
        }


        // 予約情報ポップアップをからのデータに設定（新規用）
        private void ClearReservePopup()
        {

            // タイトル
            EditReserveInfoTitle.Text = "";

            // 番組名
            EditReserveTitleTextBox.Text = "";

            // 録音サービスの初期化
            EditReserveService_Radiko.IsChecked = false;

            // 録音サービスのエリアの初期化
            EditReserveList_area.Visibility = Visibility.Hidden;
            EditReserveList_station.Visibility = Visibility.Hidden;
            // Releasing ItemsSource lets SetAreaList call Items.Clear and add items directly. An
            // ItemsControl does not allow direct changes to Items while ItemsSource is set.
            EditReserveList_area.ItemsSource = null;
            EditReserveList_station.ItemsSource = null;


            // トリガータイプを時間指定にする
            EditReservetrigger_time.IsChecked = true;
            // Every weekday box is cleared because SetNewEditReservePopup and SetEditReserveInfo
            // only ever check boxes and never uncheck them.
            EditReserveFri_Checkbox.IsChecked = false;
            EditReserveMon_Checkbox.IsChecked = false;
            EditReserveSat_Checkbox.IsChecked = false;
            EditReserveSun_Checkbox.IsChecked = false;
            EditReserveThurs_Checkbox.IsChecked = false;
            EditReserveTue_Checkbox.IsChecked = false;
            EditReserveWed_Checkbox.IsChecked = false;

            // 録音開始時間
            EditReserveStartDatePicker.SelectedDate = new DateTime();
            // new DateTime() is DateTime.MinValue, so with the line above the date picker gets
            // that date and both time pickers get 0.
            EditReserveStartHourPicker.Value = new DateTime().Hour;
            EditReserveStartMinutePicker.Value = new DateTime().Minute;
            // An index of -1 clears the template choice.
            // EditReserveStartTimeTemplatePicker_SelectionChanged ignores the resulting null
            // selection, so the time pickers stay untouched.
            EditReserveStartTimeTemplatePicker.SelectedIndex = -1;

            // Cleared and new reservations start out active.
            EditReserveActiveCheckBox.IsChecked = true;
            // 削除ボタンのタグ
            EditReserveInfoDeleteButton.Tag = null;

            // 時間指定済み番組マーク
            EditReserveTimeFreeMark.Visibility = Visibility.Hidden;

        }

        // 予約編集ポップアップを新品の状態に設定
        private void SetNewEditReservePopup()
        {
            // 初期化処理を施した後に、初期設定を代入する。

            ClearReservePopup();

            // One reading of the clock supplies the date, hour and minute, so the three fields
            // agree.
            DateTime startT = DateTime.Now;

            // 開始日
            EditReserveStartDatePicker.SelectedDate = new DateTime(startT.Year, startT.Month, startT.Day);
            EditReserveStartHourPicker.Value = startT.Hour;
            EditReserveStartMinutePicker.Value = startT.Minute;

            // 曜日を予約登録した日にあてる
            switch (DateTime.Now.DayOfWeek)
            {
                // Checking today's weekday means a switch to weekly already has one day checked
                // and passes the day rule in CheckEditReservePopup.
                case System.DayOfWeek.Friday:
                    EditReserveFri_Checkbox.IsChecked = true;
                    break;
                case System.DayOfWeek.Monday:
                    EditReserveMon_Checkbox.IsChecked = true;
                    break;
                case System.DayOfWeek.Saturday:
                    EditReserveSat_Checkbox.IsChecked = true;
                    break;
                case System.DayOfWeek.Sunday:
                    EditReserveSun_Checkbox.IsChecked = true;
                    break;
                case System.DayOfWeek.Thursday:
                    EditReserveThurs_Checkbox.IsChecked = true;
                    break;
                case System.DayOfWeek.Tuesday:
                    EditReserveTue_Checkbox.IsChecked = true;
                    break;
                case System.DayOfWeek.Wednesday:
                    EditReserveWed_Checkbox.IsChecked = true;
                    break;
            }


            // 録音サービスを指定する
            EditReserveService_Radiko.IsChecked = true;

            // 体裁の調整
            // ラジオ局の表示をコンボボックスに変更
            EditReserveRadioServiceTextBlock.Visibility = Visibility.Hidden;
            // ClearReservePopup set the radiko button to false just before it is set true above,
            // so the button raises its Checked event. New reservations pick the service through
            // the selector box and not the plain text block; SetEditReserveInfo does the reverse.
            RadioServiceSelectBox.Visibility = Visibility.Visible;

            // 有効無効は非表示
            StatusBox.Visibility = Visibility.Hidden;

            // 削除ボタンを非表示
            EditReserveInfoDeleteButton.Visibility = Visibility.Hidden;

        }

        // 予約編集ポップアップ内のコンポーネントに予約情報をセットする
        private void SetEditReserveInfo(RadioReserveItem item)
        {
            // 入力チェック
            if (item != null)
            {
                // A null item leaves the popup as ClearReservePopup left it.
                try
                {
                    // ラジオ局情報の作成
                    RadioStation station = new RadioStation();
                    // The station is rebuilt from the row's fields, not fetched, and becomes the
                    // only entry in stations, so the combo box can show it without loading any
                    // service. The row's task name also goes into the delete button's Tag, which
                    // AddPlayTask and EditReserveInfoDeleteButton_Click read to find the task to
                    // replace or remove.
                    RadioStationArea area = new RadioStationArea();
                    station.Service = item.Service;
                    station.Id = item.StationId;
                    station.Name = item.StationName;
                    area.Id = item.AreaId;
                    station.Area = area;
                    station.isTimeFree = item.isTimeFree;
                    stations = new StationCollection();
                    stations.Add(station);

                    // ポップアップのタイトル
                    EditReserveInfoTitle.Text = item.TaskName;

                    // タグ
                    EditReserveInfoDeleteButton.Tag = item.TaskName;

                    // 番組名
                    EditReserveTitleTextBox.Text = item.Title;

                    // 録音サービスのエリアの設定
                    EditReserveList_station.ItemsSource = null;
                    // ItemsSource is reset to null first so the combo box rebinds even if it
                    // already held this collection. Index 0 then selects the single station, and
                    // the text block below reads the name from that selection.
                    EditReserveList_station.ItemsSource = stations;
                    EditReserveList_station.SelectedIndex = 0;


                    // ラジオ局のテキストブロック
                    EditReserveRadioServiceTextBlock.Text = ((RadioStation)EditReserveList_station.SelectedItem).Name;

                    // 番組の開始時刻をセットする
                    EditReserveStartDatePicker.SelectedDate = item.Starttime;
                    // The date picker receives the full start time, but only its date part is used
                    // when the form is read back; hour and minute go to their own pickers.
                    EditReserveStartHourPicker.Value = item.Starttime.Hour;
                    EditReserveStartMinutePicker.Value = item.Starttime.Minute;

                    // 時刻指定済み番組はマークを付ける
                    if (item.isTimeFree == true)
                    {
                        EditReserveTimeFreeMark.Visibility = Visibility.Visible;
                    }

                    // スケジュール情報から録音方法の指定
                    if (item.Schedule.Equals("１回"))
                    {
                        // A schedule of "１回" (with a full-width digit) marks a one-time task. The
                        // time trigger is chosen and the start date's weekday box is checked, so
                        // switching to weekly offers that day.
                        EditReservetrigger_time.IsChecked = true;
                        switch (item.Starttime.DayOfWeek)
                        {
                            case System.DayOfWeek.Monday:
                                EditReserveMon_Checkbox.IsChecked = true;
                                break;
                            case System.DayOfWeek.Tuesday:
                                EditReserveTue_Checkbox.IsChecked = true;
                                break;
                            case System.DayOfWeek.Wednesday:
                                EditReserveWed_Checkbox.IsChecked = true;
                                break;
                            case System.DayOfWeek.Thursday:
                                EditReserveThurs_Checkbox.IsChecked = true;
                                break;
                            case System.DayOfWeek.Friday:
                                EditReserveFri_Checkbox.IsChecked = true;
                                break;
                            case System.DayOfWeek.Saturday:
                                EditReserveSat_Checkbox.IsChecked = true;
                                break;
                            case System.DayOfWeek.Sunday:
                                EditReserveSun_Checkbox.IsChecked = true;
                                break;
                        }

                    }
                    else
                    {
                        EditReservetrigger_week.IsChecked = true;

                        // Weekly schedules are matched by substring, one weekday character per
                        // box, so a text holding several characters checks several boxes.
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

                        // 月～日
                        if (item.Schedule.Contains("月～日"))
                        {
                            // The range text would otherwise check only Monday and Sunday, the two
                            // characters it contains, so all seven boxes are checked here.
                            EditReserveMon_Checkbox.IsChecked = true;
                            EditReserveTue_Checkbox.IsChecked = true;
                            EditReserveWed_Checkbox.IsChecked = true;
                            EditReserveThurs_Checkbox.IsChecked = true;
                            EditReserveFri_Checkbox.IsChecked = true;
                            EditReserveSat_Checkbox.IsChecked = true;
                            EditReserveSun_Checkbox.IsChecked = true;
                        }

                    }

                    // Any status other than "無効", including "前回失敗" set by SetReserveListView,
                    // shows as active.
                    if (item.Status.Equals("無効"))
                    {
                        EditReserveActiveCheckBox.IsChecked = false;
                    }
                    else
                    {
                        EditReserveActiveCheckBox.IsChecked = true;
                    }


                    // 録音サービスとスタジオはコンボボックス中に表示をしない
                    EditReserveRadioServiceTextBlock.Visibility = Visibility.Visible;
                    // When editing, the station shows as plain text and the service selector is
                    // hidden, so an existing reservation's service and station cannot be changed
                    // here.
                    RadioServiceSelectBox.Visibility = Visibility.Hidden;

                    // 有効無効はチェックボックスで表示をする
                    StatusBox.Visibility = Visibility.Visible;

                    // 削除ボタンを表示
                    EditReserveInfoDeleteButton.Visibility = Visibility.Visible;
                }
                catch(Exception ex)
                {
                    ErrorLogs.Write(ex, "CyviMex.UI.Pages.Radio.Reserve.SetEditReserveInfo");
                }

            }
        }


        // 予約編集ポップアップを表示する
        // 新規時はnull
        private void ShowEditReserveInfoPopup(RadioReserveItem item = null)
        {
            //メインウインドウに対してポップアップを表示
            EditReserveInfoLayer.Visibility = Visibility.Visible;
        }

        // 録音サービスが変更した時に対象エリアを設定する
        private async void SetAreaList(string service)
        {
            // The service is stored before any await, so SetStationList, which runs once an area
            // is selected, switches on the new service.
            selectedService = service;

            // エリアとラジオ局リストのコンボボックスを隠し、クリアする
            EditReserveList_area.Visibility = Visibility.Hidden;
            EditReserveList_station.Visibility = Visibility.Hidden;

            try
            {
                // Clearing the items can raise SelectionChanged with no selection, which
                // List_area_SelectionChanged ignores. It throws if ItemsSource is still set, and
                // the catch logs that.
                EditReserveList_area.Items.Clear();
            }
            catch (Exception ex)
            {
                ErrorLogs.Write(ex, "CyviMex.UI.Pages.Radio.Reserve.SetAreaList.EditReserveList_area.Items.Clear");
            }

            // サービスごとにエリアを設定する
            switch (selectedService)
            {
                // The network-backed loaders are awaited between showing and hiding the loading
                // indicator. "radikoTimeFree" shares the "radiko" area list and differs only in
                // SetStationList.
                case "radiko":
                    EditReserveLoading.Visibility = Visibility.Visible;
                    await SetRadikoArea();
                    EditReserveLoading.Visibility = Visibility.Hidden;
                    break;
                case "radikoTimeFree":
                    EditReserveLoading.Visibility = Visibility.Visible;
                    await SetRadikoArea();
                    EditReserveLoading.Visibility = Visibility.Hidden;
                    break;
                case "radiru":
                    // SetRadiruArea is synchronous and runs without the loading indicator. Service
                    // keys not handled in this switch leave the area list empty and hidden.
                    SetRadiruArea();
                    break;
                case "listenradio":
                    EditReserveLoading.Visibility = Visibility.Visible;
                    // SetListenRadioArea is synchronous, so the indicator is shown and hidden
                    // again around it with no await in between.
                    SetListenRadioArea();
                    EditReserveLoading.Visibility = Visibility.Hidden;
                    break;
                case "jcba":
                    EditReserveLoading.Visibility = Visibility.Visible;
                    await SetJcba();
                    EditReserveLoading.Visibility = Visibility.Hidden;
                    break;
                case "communityfm":
                    EditReserveLoading.Visibility = Visibility.Visible;
                    await SetCommunityFM();
                    EditReserveLoading.Visibility = Visibility.Hidden;
                    break;
            }
        }

        // radikoのエリア情報
        private async System.Threading.Tasks.Task SetRadikoArea()
        {
            try
            {
                RadikoInfo radiko = new RadikoInfo();
                
                // 現在エリア情報
                ListAreaInfo currentArea = await radiko.getRadikoAriaInfo();
                // The current area is added first, so it is the first entry and the only one
                // offered without a login.
                EditReserveList_area.DisplayMemberPath = "Name";
                EditReserveList_area.SelectedIndex = 0;
                EditReserveList_area.Items.Add(currentArea);

                // プレミアム会員になっているかどうか確認する
                // プレミアム会員の場合は他の地域のラジオ局の選択が可能
                if (!(string.IsNullOrEmpty(CyviMex.Properties.Settings.Default.radikoEmail) || string.IsNullOrEmpty(CyviMex.Properties.Settings.Default.radikoPass)))
                {
                    // Other areas are offered only when both a stored email and a stored password
                    // exist and the login with the decrypted password succeeds. Otherwise the list
                    // holds only the current area.
                    if (radiko.Login(CyviMex.Properties.Settings.Default.radikoEmail, EncryptDecryptString.DecryptString(CyviMex.Properties.Settings.Default.radikoPass, "CyviMex.radikopass")))
                    {

                        List<ListAreaInfo> allAreaInfo = radiko.getRadikoAllAriaInfo();

                        foreach (ListAreaInfo area in allAreaInfo)
                        {
                            // Skipping the current area's Id stops it from appearing twice.
                            if (area.Id != currentArea.Id)
                            {
                                EditReserveList_area.Items.Add(area);
                            }
                        }

                    }
                }

                if (EditReserveList_area.Items.Count > 0)
                {
                    EditReserveList_area.Visibility = Visibility.Visible;
                }

            }
            catch (Exception ex)
            {
                ErrorLogs.Write(ex, "CyviMex.UI.Pages.Radio.Reserve.SetRadikoArea");
                // On failure the user also sees a connectivity message; the other area loaders
                // with a catch only log.
                ErrorMessage.Show("radiko.jpのエリア情報が取得できませんでした。\n当ソフトウェアがインターネット通信が可能な状態かご確認ください。");
            }
        }

        // radiruのエリア情報
        private void SetRadiruArea()
        {
            try
            {
                RadiruInfo radiru = new RadiruInfo();
                // Every area returned is offered, with none filtered out.
                List<ListAreaInfo> areas = radiru.getRadiruAriaInfo();

                EditReserveList_area.DisplayMemberPath = "Name";
                EditReserveList_area.SelectedIndex = 0;
                foreach (ListAreaInfo area in areas)
                {
                    EditReserveList_area.Items.Add(area);
                }

                if (EditReserveList_area.Items.Count > 0)
                {
                    EditReserveList_area.Visibility = Visibility.Visible;
                }
            }
            catch (Exception ex)
            {
                ErrorLogs.Write(ex, "CyviMex.UI.Pages.Radio.Reserve.SetRadiruArea");
            }
        }

        // listenRadioのチャンネルを一つだけにするもの
        private void SetListenRadioArea()
        {
            // The listenradio service gets one made-up area entry so the user has an area to pick;
            // SetStationListListenRadio does not read the area's values.
            ListAreaInfo area = new ListAreaInfo("99999", "すべてのチャンネル");

            EditReserveList_area.DisplayMemberPath = "Name";
            EditReserveList_area.SelectedIndex = 0;
            EditReserveList_area.Items.Add(area);
            EditReserveList_area.Visibility = Visibility.Visible;


        }

        // JCBAのリストをポップアップのリストにセットする
        private async System.Threading.Tasks.Task SetJcba()
        {
            try
            {
                Jcba jcba = new Jcba();

                // The fetched list is kept in JsbaStationList, so SetStationJcba can filter it per
                // area without fetching again.
                JsbaStationList = await jcba.getStationInfosyncTask();

                EditReserveList_area.DisplayMemberPath = "Name";
                EditReserveList_area.SelectedIndex = 0;

                // Builds distinct, non-empty area names in the order they first appear, each used
                // as both Id and Name. Station areas "A", "A", "" and "B" give the entries A and
                // B.
                List<string> setListArea = new List<string>();
                foreach (JcbaStasionInfo info in JsbaStationList)
                {
                    if (setListArea.Contains(info.Area) == false && info.Area != "")
                    {
                        setListArea.Add(info.Area);
                        ListAreaInfo area = new ListAreaInfo(info.Area, info.Area);
                        EditReserveList_area.Items.Add(area);
                    }
                }

                if (EditReserveList_area.Items.Count > 0)
                {
                    EditReserveList_area.Visibility = Visibility.Visible;
                }
            }
            catch (Exception ex)
            {
                ErrorLogs.Write(ex, "CyviMex.UI.Pages.Radio.Reserve.SetRadiruArea");
            }
        }

        // コミュニティFMのリストをポップアップのリストにセットする
        private async System.Threading.Tasks.Task SetCommunityFM()
        {
            try
            {
                CommunityFM communityFM = new CommunityFM();

                // The fetched stations are kept in communityFMStationList for
                // SetStationCommunityFM to filter later.
                communityFMStationList = await communityFM.GetStationInfosyncTask();

                EditReserveList_area.DisplayMemberPath = "Name";
                EditReserveList_area.SelectedIndex = 0;


                // The areas come from Prefectures.Get(), not from the fetched stations, so a
                // prefecture with no station still appears and leads to an empty station list.
                foreach(string area in Prefectures.Get())
                {
                    ListAreaInfo areaInfo = new ListAreaInfo(area, area);
                    EditReserveList_area.Items.Add(areaInfo);
                }

                if (EditReserveList_area.Items.Count > 0)
                {
                    EditReserveList_area.Visibility = Visibility.Visible;
                }
            }
            catch (Exception ex)
            {
                ErrorLogs.Write(ex, "CyviMex.UI.Pages.Radio.Reserve.SetCommunityFM");
            }
        }

        private void SetCapture()
        {


        }

        // 選択されたサービスのラジオ局リストを取得する
        private void SetStationList()
        {
            // Hides the station list and shows the loading indicator while a loader runs, then
            // undoes both at the end.
            EditReserveList_station.Visibility = Visibility.Hidden;
            EditReserveLoading.Visibility = Visibility.Visible;
            try
            {
                if (stations != null)
                {
                    // Clearing the current collection empties the station combo box if it is bound
                    // to it, so the previous area's stations disappear before the new ones load.
                    stations.Clear();
                }
            }
            catch (Exception ex)
            {
                ErrorLogs.Write(ex, "CyviMex.UI.Pages.Radio.Reserve.SetStationList.stations.Clear");
            }

            // Nothing loads until both a service and an area are chosen. "csra" and "shoutcast"
            // are accepted but load nothing.
            if (!string.IsNullOrEmpty(selectedService) && selectedArea != null)
            {
                switch (selectedService)
                {
                    case "csra":
                        break;
                    case "shoutcast":
                        break;
                    case "radiko":
                        // SetStationListRadiko and SetStationListListenRadio are async void. They
                        // return at their first await and bind their results after this method has
                        // already shown the list and hidden the indicator.
                        SetStationListRadiko();
                        break;
                    case "radikoTimeFree":
                        SetStationListRadiko(true);
                        break;
                    case "radiru":
                        SetStationListRadiru();
                        break;
                    case "WREP":
                        SetStationWrep();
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
                }
            }

            EditReserveList_station.Visibility = Visibility.Visible;
            EditReserveLoading.Visibility = Visibility.Hidden;
        }

        // radikoのラジオ局リストを取得する
        private async void SetStationListRadiko(bool isTimeFree = false)
        {
            try
            {
                RadikoInfo radiko = new RadikoInfo();
                // Station data for the selected area arrives as parallel arrays, ID, Name and
                // AreaFree, all indexed by i.
                RadikoStationInfo rai = await radiko.getRadikoStationInfo(selectedArea.Id);
                stations = new StationCollection();

                // 現在地のエリア情報
                ListAreaInfo currentArea = await radiko.getRadikoAriaInfo();


                // A station is kept when the selected area is the user's current area, or when its
                // AreaFree entry is anything other than "0". Example: while browsing another area,
                // a station with AreaFree "0" is dropped and one with "1" is kept.
                for (int i = 0; i < rai.ID.Length; i++)
                {
                    // 現在地のエリアと、タイムフリーしているエリアをふるいにかける
                    if (currentArea.Id == selectedArea.Id || rai.AreaFree[i].ToString() != "0")
                    {
                        RadioStation sdata = new RadioStation();
                        RadioStationArea adata = new RadioStationArea();

                        sdata.Id = rai.ID[i].ToString();
                        sdata.Service = rai.Service.ToString();
                        sdata.Name = rai.Name[i].ToString();


                        // The station's area takes the selected area's Id and Name, not values
                        // from the response.
                        adata.Id = selectedArea.Id;
                        adata.Name = selectedArea.Name;
                        sdata.Area = adata;
                        // Favourite status comes from the main window's radio page, looked up by
                        // service, area, station id, name and image; Image is not set for these
                        // stations.
                        sdata.fav = mainWindow.RadioPage.CheckFavRadioStation(sdata.Service, sdata.Area.Id, sdata.Id, sdata.Name, sdata.Image);

                        if (isTimeFree)
                        {
                            // Only the "radikoTimeFree" service passes true, and that flag also
                            // exempts the reservation from the past-time rule in
                            // CheckEditReservePopup.
                            sdata.isTimeFree = true;
                        }

                        stations.Add(sdata);
                    }
                }

                // If no station qualifies, the combo box keeps its current binding, which
                // SetStationList already emptied.
                if (stations.Count > 0)
                {
                    EditReserveList_station.DisplayMemberPath = "Name";
                    EditReserveList_station.SelectedIndex = 0;
                    EditReserveList_station.ItemsSource = null;
                    EditReserveList_station.ItemsSource = stations;
                }

            }
            catch (Exception ex)
            {
                ErrorLogs.Write(ex, "CyviMex.UI.Pages.Radio.Reserve.SetStationListRadiko");
                // On failure the user also sees a connectivity message, besides the log entry.
                ErrorMessage.Show("ラジオ局情報が取得できませんでした。\n当ソフトウェアがインターネット通信が可能な状態かご確認ください。");
            }
        }

        // radiruのラジオ局リストを取得する
        private void SetStationListRadiru()
        {
            RadiruInfo radiru = new RadiruInfo();
            List<ListStationItem> rai = new List<ListStationItem>();

            try
            {
                // The whole selectedArea object is passed to the lookup, not just its Id.
                rai = radiru.getRadiruStationInfo(selectedArea);
                stations = new StationCollection();

                foreach (ListStationItem r in rai)
                {
                    // Entries whose Id contains "ondemand" are skipped. Ch is copied for the
                    // others, which the radiko loader does not set.
                    if (r.Id.Contains("ondemand") == false)
                    {
                        RadioStation sdata = new RadioStation();
                        RadioStationArea adata = new RadioStationArea();

                        sdata.Id = r.Id.ToString();
                        sdata.Service = r.Service.ToString();
                        sdata.Name = r.Name.ToString();
                        sdata.Ch = r.Ch;
                        adata.Id = selectedArea.Id;
                        adata.Name = selectedArea.Name;
                        sdata.Area = adata;
                        sdata.fav = mainWindow.RadioPage.CheckFavRadioStation(sdata.Service, sdata.Area.Id, sdata.Id, sdata.Name, sdata.Image);

                        stations.Add(sdata);
                    }


                }

            }
            catch (Exception ex)
            {
                ErrorLogs.Write(ex, "CyviMex.UI.Pages.Radio.Reserve.SetStationListRadiru");
            }

            if (stations.Count > 0)
            {
                EditReserveList_station.DisplayMemberPath = "Name";
                EditReserveList_station.SelectedIndex = 0;
                EditReserveList_station.ItemsSource = null;
                EditReserveList_station.ItemsSource = stations;
            }
        }

        // listenradioのラジオ局リストを取得する
        private async void SetStationListListenRadio()
        {
            try
            {
                ListenRadio listenRadio = new ListenRadio();
                // Channels are fetched without any area; the selected area only gates
                // SetStationList.
                List<ListenRadioChannel> rai = await listenRadio.getChanelssyncTask();

                stations = new StationCollection();

                foreach (ListenRadioChannel r in rai)
                {
                    RadioStation sdata = new RadioStation();
                    RadioStationArea adata = new RadioStationArea();

                    // The channel id is used as both Id and Ch.
                    sdata.Id = r.ChannelId.ToString();
                    sdata.Ch = r.ChannelId.ToString();
                    sdata.Service = "listenradio";
                    sdata.Name = r.ChannelName.ToString();
                    sdata.Image = r.ChannelLogo.ToString();
                    // These stations have an empty area Id and Name, so the play command built in
                    // AddPlayTask has an empty middle part.
                    adata.Id = "";
                    adata.Name = "";
                    sdata.Area = adata;
                    sdata.fav = mainWindow.RadioPage.CheckFavRadioStation(sdata.Service, sdata.Area.Id, sdata.Id, sdata.Name, sdata.Image);

                    stations.Add(sdata);
                }
            }
            catch (Exception ex)
            {
                ErrorLogs.Write(ex, "CyviMex.UI.Pages.Radio.Reserve.SetListenRadioArea");
            }

            if (stations.Count > 0)
            {
                EditReserveList_station.DisplayMemberPath = "Name";
                EditReserveList_station.SelectedIndex = 0;
                EditReserveList_station.ItemsSource = null;
                EditReserveList_station.ItemsSource = stations;
            }
        }

        // JCBAのラジオ局リストを取得する
        private void SetStationJcba()
        {
            try
            {
                // This relies on the list SetJcba cached when the service was picked. If that list
                // is null, nothing is built, and stations keeps the collection SetStationList
                // cleared.
                if (JsbaStationList != null)
                {
                    stations = new StationCollection();

                    foreach (JcbaStasionInfo info in JsbaStationList)
                    {
                        // The match is on area name, which equals the area Id because SetJcba used
                        // the name for both.
                        if (selectedArea.Name == info.Area)
                        {

                            RadioStation sdata = new RadioStation();
                            RadioStationArea adata = new RadioStationArea();

                            sdata.Id = info.Id.ToString();
                            sdata.Ch = info.Id.ToString();
                            sdata.Service = "jcba";
                            sdata.Name = info.Name.ToString();
                            sdata.Image = info.Logo.ToString();
                            // Area Id and Name both take the station's area text, matching the
                            // entries SetJcba created.
                            adata.Id = info.Area;
                            adata.Name = info.Area;
                            sdata.Area = adata;
                            sdata.fav = mainWindow.RadioPage.CheckFavRadioStation(sdata.Service, sdata.Area.Id, sdata.Id, sdata.Name, sdata.Image);

                            stations.Add(sdata);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLogs.Write(ex, "CyviMex.UI.Pages.Radio.Reserve.SetListenRadioArea");
            }

            if (stations.Count > 0)
            {
                EditReserveList_station.DisplayMemberPath = "Name";
                EditReserveList_station.SelectedIndex = 0;
                EditReserveList_station.ItemsSource = null;
                EditReserveList_station.ItemsSource = stations;
            }
        }

        // コミュニティFMのラジオ局リストを取得する
        private void SetStationCommunityFM()
        {
            try
            {
                // This relies on the list cached by SetCommunityFM; while that list is null,
                // nothing is built.
                if (communityFMStationList != null)
                {
                    stations = new StationCollection();

                    foreach (CommunityFMStasionInfo info in communityFMStationList)
                    {
                        // The prefecture name from the area combo box must equal the station's
                        // Area text exactly.
                        if (selectedArea.Name == info.Area)
                        {
                            RadioStation sdata = new RadioStation();
                            RadioStationArea adata = new RadioStationArea();

                            sdata.Id = info.Id.ToString();
                            sdata.Ch = info.Id.ToString();
                            sdata.Service = "communityfm";
                            sdata.Name = info.Name.ToString();
                            // Unlike the other services, these stations also carry a stream URL
                            // and a link from the fetched data.
                            sdata.StreamUrl = info.StreamUrl.ToString();
                            sdata.Image = info.Logo.ToString();
                            sdata.Link = info.Link.ToString();
                            adata.Id = info.Area;
                            adata.Name = info.Area;
                            sdata.Area = adata;
                            sdata.fav = mainWindow.RadioPage.CheckFavRadioStation(sdata.Service, sdata.Area.Id, sdata.Id, sdata.Name, sdata.Image);

                            stations.Add(sdata);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLogs.Write(ex, "CyviMex.UI.Pages.Radio.Reserve.SetStationCommunityFM");
            }

            if (stations.Count > 0)
            {
                EditReserveList_station.DisplayMemberPath = "Name";
                EditReserveList_station.SelectedIndex = 0;
                EditReserveList_station.ItemsSource = null;
                EditReserveList_station.ItemsSource = stations;
            }
        }

        // Ag
        private void SetStationAg()
        {
            try
            {
                // ラジオ局情報（固定情報）
                stations = new StationCollection();
                RadioStation sdata = new RadioStation();
                // The station is a predefined entry from CyviMex.Radio.Others, not a network
                // lookup, so the list has exactly one entry unless that call throws.
                sdata = CyviMex.Radio.Others.GetAGStation();
                stations.Add(sdata);
            }
            catch (Exception ex)
            {
                ErrorLogs.Write(ex, "CyviMex.UI.Pages.Radio.Reserve.SetListenRadioArea");
            }

            // Here ItemsSource is bound before SelectedIndex is set, so index 0 refers to the new
            // single-station list. The three loaders below follow the same order.
            if (stations.Count > 0)
            {
                EditReserveList_station.DisplayMemberPath = "Name";
                EditReserveList_station.ItemsSource = null;
                EditReserveList_station.ItemsSource = stations;
                EditReserveList_station.SelectedIndex = 0;
            }
        }

        // Ottava
        private void SetStationOttava()
        {
            try
            {
                // ラジオ局情報（固定情報）
                stations = new StationCollection();

                RadioStation sdata = new RadioStation();
                // Same pattern as SetStationAg, with the station taken from
                // Others.GetOttavaStation.
                sdata = CyviMex.Radio.Others.GetOttavaStation();

                stations.Add(sdata);
            }
            catch (Exception ex)
            {
                ErrorLogs.Write(ex, "CyviMex.UI.Pages.Radio.Reserve.SetStationOttava");
            }

            if (stations.Count > 0)
            {
                EditReserveList_station.DisplayMemberPath = "Name";
                EditReserveList_station.ItemsSource = null;
                EditReserveList_station.ItemsSource = stations;
                EditReserveList_station.SelectedIndex = 0;
            }
        }

        // バックステージカフェ
        private void SetStationBackstageCafe()
        {
            try
            {
                // ラジオ局情報（固定情報）
                stations = new StationCollection();

                RadioStation sdata = new RadioStation();
                // Same single-station pattern, with the station from
                // Others.GetBackstageCafeStation.
                sdata = CyviMex.Radio.Others.GetBackstageCafeStation();

                stations.Add(sdata);
            }
            catch (Exception ex)
            {
                ErrorLogs.Write(ex, "CyviMex.UI.Pages.Radio.Reserve.SetStationBackstageCafe");
            }

            if (stations.Count > 0)
            {
                EditReserveList_station.DisplayMemberPath = "Name";
                EditReserveList_station.ItemsSource = null;
                EditReserveList_station.ItemsSource = stations;
                EditReserveList_station.SelectedIndex = 0;
            }
        }

        // FM世田谷
        private void SetStationFmSatagaya()
        {
            try
            {
                // ラジオ局情報（固定情報）
                stations = new StationCollection();

                RadioStation sdata = new RadioStation();
                // Same single-station pattern, with the station from Others.GetFmSetagayaStation;
                // the "FmSetagaya" key in SetStationList leads here.
                sdata = CyviMex.Radio.Others.GetFmSetagayaStation();

                stations.Add(sdata);
            }
            catch (Exception ex)
            {
                ErrorLogs.Write(ex, "CyviMex.UI.Pages.Radio.Reserve.SetStationFmSatagaya");
            }

            if (stations.Count > 0)
            {
                EditReserveList_station.DisplayMemberPath = "Name";
                EditReserveList_station.ItemsSource = null;
                EditReserveList_station.ItemsSource = stations;
                EditReserveList_station.SelectedIndex = 0;
            }
        }

        // WREP
        private void SetStationWrep()
        {
            try
            {
                // ラジオ局情報（固定情報）
                stations = new StationCollection();

                RadioStation sdata = new RadioStation();
                // Same single-station pattern, with the station from Others.GetWREPStation,
                // reached by the "WREP" key.
                sdata = CyviMex.Radio.Others.GetWREPStation();

                stations.Add(sdata);
            }
            catch (Exception ex)
            {
                ErrorLogs.Write(ex, "CyviMex.UI.Pages.Radio.Reserve.SetStationWrep");
            }

            if (stations.Count > 0)
            {
                EditReserveList_station.DisplayMemberPath = "Name";
                EditReserveList_station.ItemsSource = null;
                EditReserveList_station.ItemsSource = stations;
                EditReserveList_station.SelectedIndex = 0;
            }
        }


        #region イベント

        // ページ読み込み完了時
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // Every load of the page rereads the task folder, which also deletes finished tasks as
            // SetReserveListView does.
            SetReserveListView();
            ReserveListScrollViewer.Focus();

            try
            {
                 CyviMex.Common.TaskScheduler TaskScheduler = new CyviMex.Common.TaskScheduler();
                // ClearanceWakeUpTask runs on every page load, and any exception from it is
                // dropped without being logged.
                TaskScheduler.ClearanceWakeUpTask();
            }
            catch (Exception)
            {
                
            }
            // Page views are sent to WebAnalytics with this page's type name and a value read from
            // the main window.
            WebAnalytics.Send(this.GetType().Name, mainWindow.physicalAddress);
        }


        #region 予約選択

        // 予約情報編集ボタン押下
        private void EditButton_Click(object sender, RoutedEventArgs e)
        {
            // ポップアップの情報をクリア
            ClearReservePopup();

            // The row's RadioReserveItem comes from the clicked button's Tag. If Tag holds
            // something else, item is null and the popup opens in its cleared state.
            RadioReserveItem item = (sender as Button).Tag as RadioReserveItem;

            // ポップアップの予約内容を取得し、フォームにセットする
            SetEditReserveInfo(item);

            // ポップアップを開く
            ShowEditReserveInfoPopup(null);
        }

        // ソートボタン押下
        private void SortButton_Click(object sender, RoutedEventArgs e)
        {
            // The sort menu is the button's own ContextMenu, opened on a normal click by setting
            // IsOpen with the button as its placement target.
            System.Windows.Controls.ContextMenu cm = SortButton.ContextMenu;
            cm.PlacementTarget = sender as System.Windows.Controls.Button;
            cm.IsOpen = true;
        }

        // ソート種別の変更：番組名
        private void MenuSortTargetTitle_Click(object sender, RoutedEventArgs e)
        {
            // Each target handler checks its own entry and unchecks the others, then sorts the
            // rows already loaded without reading the tasks again.
            MenuSortTargetTitle.IsChecked = true;
            MenuSortTargetStation.IsChecked = false;
            MenuSortTargetDate.IsChecked = false;
            ResetResReserveItemList();
        }

        // ソート種別の変更：ラジオ局
        private void MenuSortTargetStation_Click(object sender, RoutedEventArgs e)
        {
            MenuSortTargetTitle.IsChecked = false;
            MenuSortTargetStation.IsChecked = true;
            MenuSortTargetDate.IsChecked = false;
            ResetResReserveItemList();
        }

        // ソート種別の変更：日付
        private void MenuSortTargetDate_Click(object sender, RoutedEventArgs e)
        {
            MenuSortTargetTitle.IsChecked = false;
            MenuSortTargetStation.IsChecked = false;
            MenuSortTargetDate.IsChecked = true;
            ResetResReserveItemList();
        }

        // ソート種別の選択を解除
        private void MenuSortTargetIsPlay_Click(object sender, RoutedEventArgs e)
        {
            // With no target checked, SortReserveItemList changes nothing. The rows keep their
            // current order until the next reload, which returns them to the order the tasks were
            // enumerated in.
            MenuSortTargetTitle.IsChecked = false;
            MenuSortTargetStation.IsChecked = false;
            MenuSortTargetDate.IsChecked = false;
            ResetResReserveItemList();
        }

        // ソート種別の変更：昇順
        private void MenuSortOrderAsc_Click(object sender, RoutedEventArgs e)
        {
            // The two order handlers keep exactly one of Asc and Desc checked, so
            // SortReserveItemList applies a single direction.
            MenuSortOrderAsc.IsChecked = true;
            MenuSortOrderDesc.IsChecked = false;
            ResetResReserveItemList();
        }

        // ソート種別の変更：降順
        private void MenuSortOrderDesc_Click(object sender, RoutedEventArgs e)
        {
            MenuSortOrderAsc.IsChecked = false;
            MenuSortOrderDesc.IsChecked = true;
            ResetResReserveItemList();
        }

        // リロードボタン
        private void ReloadButton_Click(object sender, RoutedEventArgs e)
        {
            // Reloading rereads the task folder, so changes made outside this page appear and
            // finished tasks are cleaned up.
            SetReserveListView();
            ReserveListScrollViewer.Focus();
        }


        // 予約削除
        private void DeleteAllButton_Click(object sender, RoutedEventArgs e)
        {

            // Only a Yes answer deletes. DeleteRadioPlayAllTask removes every playback
            // reservation, and the list is then rebuilt.
            if (MessageBox.Show("全ての番組予約を削除します", "確認", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                CyviMex.Common.TaskScheduler TaskScheduler = new CyviMex.Common.TaskScheduler();

                // タスクの削除
                try
                {
                    // The reload sits in the same try as the delete, so if the delete throws, the
                    // list is not reloaded.
                    TaskScheduler.DeleteRadioPlayAllTask();
                    SetReserveListView();
                    ReserveListScrollViewer.Focus();
                }
                catch (Exception ex)
                {
                    ErrorLogs.Write(ex, "CyviMex.UI.Pages.Radio.Reserve.DeleteAllButton_Click.DeleteAllTask");
                }

            }


        }

        // 予約情報追加（ラジオ局、番組表から）
        private async void AddTaskFromScheduleButton_Click(object sender, RoutedEventArgs e)
        {
            // ヘッドパスをクリックした動作と同様
            await mainWindow.RadioPage.NavigateSubPage("Search");
        }

        // 予約情報追加（設定から）
        private void AddTaskFromSettingButton_Click(object sender, RoutedEventArgs e)
        {
            // ポップアップにデフォルトの設定を追加
            SetNewEditReservePopup();

            // ポップアップを開く
            ShowEditReserveInfoPopup(null);
        }

        #endregion

        #region 予約編集

        // 予約編集ポップアップを閉じる
        private void EditReserveInfoLayerCloseButton_Click(object sender, RoutedEventArgs e)
        {
            // Closing throws away unsaved input. The clear also resets the delete button's Tag, so
            // the next save cannot replace the task that was open.
            EditReserveInfoLayer.Visibility = Visibility.Collapsed;
            ClearReservePopup();
        }

        // 予約登録
        private void EditReserveInfoOKButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Validation comes first and may fill in a default title before AddPlayTask reads
                // the form.
                if (CheckEditReservePopup() == true)
                {

                    // AddPlayTask handles both new and edited reservations; for an edit it removes
                    // the old task first.
                    AddPlayTask();

                    EditReserveInfoLayer.Visibility = Visibility.Collapsed;
                    ClearReservePopup();

                    // The reload comes after the popup is cleared, so the list shows the newly
                    // scheduled task.
                    SetReserveListView();

                }
            }
            catch (Exception ex)
            {
                ErrorLogs.Write(ex, "CyviMex.UI.Pages.Radio.Reserve.EditReserveInfoOKButton_Click");
            }
        }

        // 予約をやめる
        private void EditReserveInfoCancelButton_Click(object sender, RoutedEventArgs e)
        {
            // Cancelling behaves like the close button: the popup is hidden and all its fields
            // reset.
            EditReserveInfoLayer.Visibility = Visibility.Collapsed;
            ClearReservePopup();
        }

        // 予約を削除する
        private void EditReserveInfoDeleteButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {

                // The task name comes from the button's Tag, set by SetEditReserveInfo. A null Tag
                // throws here; the error is only logged and the popup stays open.
                string taskName = (sender as Button).Tag.ToString();

                if (!string.IsNullOrEmpty(taskName))
                {
                    if (MessageBox.Show("本当に削除してもよろしいですか？", "確認", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                    {

                        // 再生タスクの削除
                        try
                        {
                            DeletePlayTask(taskName);
                        }
                        catch (Exception ex)
                        {
                            ErrorLogs.Write(ex, "Radio.Reserve.EditReserveInfoDeleteButton_Click");
                            ErrorMessage.Show("タスクの削除に失敗しました");
                        }
                    }
                }

                // The list is reloaded and the popup closed whether or not the user confirmed the
                // deletion.
                SetReserveListView();

                EditReserveInfoLayer.Visibility = Visibility.Collapsed;
                ClearReservePopup();
            }
            catch (Exception ex)
            {
                ErrorLogs.Write(ex, "Radio.Reserve.EditReserveInfoDeleteButton_Click");
            }
        }

        #endregion

        #region 予約編集メニュー

        // 録音サービス：radiko.jp
        private void Service_Radiko_Checked(object sender, RoutedEventArgs e)
        {
            // Starts the chain: areas for "radiko" load, and picking one of them then loads its
            // stations.
            SetAreaList("radiko");
        }

        // エリアのコンボボックスの値が変更された時
        private void List_area_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A null selection, as after the area items are cleared, is ignored, so selectedArea
            // keeps its previous value.
            ListAreaInfo lai = EditReserveList_area.SelectedItem as ListAreaInfo;

            if (lai != null)
            {
                selectedArea = lai;
                SetStationList();
            }
        }

        // 開始時刻のテンプレートの値が変わった時
        private void EditReserveStartTimeTemplatePicker_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBoxItem templateItem = EditReserveStartTimeTemplatePicker.SelectedItem as ComboBoxItem;

            // Template items carry the hour in Tag, with "-1" meaning none. A template sets the
            // hour and resets the minutes to 0, so Tag "18" gives 18:00.
            if (templateItem != null && templateItem.Tag != null && templateItem.Tag.ToString() != "-1")
            {
                decimal hour;
                // A Tag that does not parse leaves hour at 0, which sets the start to midnight.
                System.Decimal.TryParse(templateItem.Tag.ToString(), out hour);
                EditReserveStartHourPicker.Value = hour;
                decimal min;
                // Parsing "0" always yields 0, so the minute picker is reset to the full hour.
                System.Decimal.TryParse("0", out min);
                EditReserveStartMinutePicker.Value = min;
            }
        }

        // 予約曜日のラジオボタンの値が変更された時
        private void EditReservetrigger_week_Checked(object sender, RoutedEventArgs e)
        {
        }

        private void EditReservetrigger_week_Unchecked(object sender, RoutedEventArgs e)
        {
        }

        #endregion


        #endregion

    }
}
