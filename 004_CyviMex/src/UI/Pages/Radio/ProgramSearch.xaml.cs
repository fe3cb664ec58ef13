/*
 * Searches radiko program schedules by keyword and shows the matches 100 to a page, with buttons
 * to reserve, record now, play or record time-free. The first search, and the first search after a
 * reload, fetches the station list and then each station's programs into radioProgramListAll.
 * Later searches reuse that cache. Each search filters the cache into radioProgramListSearched.
 * SetPageSelector fills the page dropdowns, and SetRadioProgramList copies the current page into
 * the bound ObservableCollection after setting each program's button flags. Button handlers take
 * the RadioProgram from the clicked button's Tag and hand tasks to the main window's recording
 * page. They then call ResetReserveButtonVisibility, which recomputes the flags of the shown rows
 * from the task scheduler.
 */
using CyviMex.Common;
using CyviMex.Radio;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;

namespace CyviMex.UI.Pages.Radio
{
    /// <summary>
    /// ProgramSearch.xaml の相互作用ロジック
    /// </summary>
    public partial class ProgramSearch : Page
    {
        /// <summary>
        /// Read once when the page is built, from the application's current main window via an
        /// as-cast, so it is null if that window is not a MainWindow. It is the route to RadioPage,
        /// RecordingPage, LinePlayer and physicalAddress.
        /// </summary>
        private MainWindow mainWindow = System.Windows.Application.Current.MainWindow as MainWindow;
        /// <summary>
        /// Cache of every program fetched from all stations. It is refetched only while empty,
        /// which ReloadButton_Click forces by clearing it.
        /// </summary>
        private List<RadioProgram> radioProgramListAll = new List<RadioProgram>();
        /// <summary>
        /// Matches for the current keywords; the result count, last page number and page slices are
        /// all computed from this list.
        /// </summary>
        private List<RadioProgram> radioProgramListSearched = new List<RadioProgram>();
        /// <summary>
        /// Bound to SchedulListView and holding only the current page's programs, so clearing and
        /// adding here updates the view directly.
        /// </summary>
        public ObservableCollection<RadioProgram> radioProgramList = new ObservableCollection<RadioProgram>();
        /// <summary>
        /// Current page, counted from 1; SetRadioProgramList raises values of 0 or below back to 1.
        /// </summary>
        private int pageNum = 1;       
        /// <summary>
        /// Page size; for example 250 matches give pages of 100, 100 and 50.
        /// </summary>
        private int perPage = 100;

        /// <summary>
        /// Keeps the text of the last search so the reload button can repeat it; it starts empty,
        /// so a reload before any search does nothing.
        /// </summary>
        private string lastKeyward = "";

        public ProgramSearch()
        {
            InitializeComponent();
            // Binding the list view to the observable collection lets Add and Clear in
            // SetRadioProgramList appear in the view without further calls.
            SchedulListView.DataContext = radioProgramList;
        }

        /// <summary>
        /// Runs a whole search and switches the panels: while it works only the loading indicator
        /// is visible, and afterwards either the results panel or the no-result message is shown.
        /// Being async void, callers cannot await it or see its exceptions.
        /// </summary>
        private async void SearchByKeyword(string inputtext)
        {
            // Null or empty input leaves the page exactly as it was.
            if (!string.IsNullOrEmpty(inputtext))
            {
                StationPanel.Visibility = System.Windows.Visibility.Hidden;
                SchedulListView.Visibility = System.Windows.Visibility.Hidden;
                Loading.Visibility = System.Windows.Visibility.Visible;
                lastKeyward = inputtext;
                // Every new search starts again from the first page.
                pageNum = 1;
                // キーワード分解
                var keywords = inputtext.Replace("　", " ").Trim().ToLower().Split(' ');
                // The network fetch happens only when the cache is empty, that is on the first
                // search or after a reload.
                if (radioProgramListAll.Count == 0)
                {
                    //番組情報が取得していない場合実施
                    radioProgramListAll.Clear();
                    // GetRadioProgramInfo reports its own errors and still returns a list, which
                    // may be empty or hold only the stations fetched before a failure.
                    radioProgramListAll = await GetRadioProgramInfo();
                }
                radioProgramListSearched.Clear();
                // Filtering starts from the cache itself; FindAll returns a new list, so the loop
                // narrows the copy and leaves the cache whole.
                radioProgramListSearched = radioProgramListAll;
                foreach (string keyword in keywords)
                {
                    if (!string.IsNullOrEmpty(keyword))
                    {
                        // Keywords combine with AND and fields with OR: a program survives a
                        // keyword when the lowercased keyword occurs in its lowercased title,
                        // description, info, Pfm, subtitle or station name. For example "news
                        // tokyo" keeps only programs where both words appear, each in any of those
                        // fields.
                        radioProgramListSearched = radioProgramListSearched.FindAll(x =>
                        x.Title.ToLower().Contains(keyword) ||
                        x.Description.ToLower().Contains(keyword) ||
                        x.Info.ToLower().Contains(keyword) ||
                        x.Pfm.ToLower().Contains(keyword) ||
                        x.Subtitle.ToLower().Contains(keyword) ||
                        x.Staion.Name.ToLower().Contains(keyword)
                        );
                    }
                }
                // The dropdowns are rebuilt before the page is filled; SetPageSelector is async
                // void and not awaited, so its item loop can still be running when
                // SetRadioProgramList starts.
                SetPageSelector();
                SetRadioProgramList();
                Loading.Visibility = System.Windows.Visibility.Hidden;
                SchedulListView.Visibility = System.Windows.Visibility.Visible;
                // With no matches the results panel stays hidden and the no-result message is
                // shown in its place.
                if (radioProgramListSearched.Count != 0)
                {
                    StationPanel.Visibility = System.Windows.Visibility.Visible;
                    NoResultMessage.Visibility = System.Windows.Visibility.Hidden;
                }
                else
                {
                    StationPanel.Visibility = System.Windows.Visibility.Hidden;
                    NoResultMessage.Visibility = System.Windows.Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// 検索結果の番組リストを作成する
        /// </summary>
        private async void SetRadioProgramList()
        {
            radioProgramList.Clear();
            if (radioProgramListSearched.Count != 0)
            {
                // Pager buttons and dropdown selection are refreshed from pageNum before the slice
                // is taken.
                SetPager();
                if (pageNum <= 0) { pageNum = 1; }
                // Start of the slice: page 3 with 100 per page starts at index 200; an index past
                // the end is pulled back to the last element.
                int index = ((pageNum - 1) * perPage);
                if (index <= 0) { index = 0; }
                if (index >= radioProgramListSearched.Count) { index = radioProgramListSearched.Count - 1; }
                // The last page is cut short: 250 matches on page 3 give index 200 and count 250 -
                // 200 = 50, while page 2 gives index 100 and the full 100.
                int count = perPage;
                if (index + perPage >= radioProgramListSearched.Count) { count = radioProgramListSearched.Count - index; }
                var onepagePrograms = radioProgramListSearched.GetRange(index, count);
                // Flags are computed on a thread-pool thread, while each Add goes through
                // Dispatcher.Invoke because the bound collection must change on the UI thread.
                await System.Threading.Tasks.Task.Run(() =>
                {
                    // One timestamp serves every row, so all programs on the page are judged
                    // against the same instant.
                    var now = DateTime.Now;
                    foreach (RadioProgram program in onepagePrograms)
                    {
                        // 番組情報の予約可否欄を初期化
                        program.CanReserve = false;
                        program.IsReserved = false;
                        program.CanTimefree = false;
                        program.CanPlayTimefree = false;
                        program.NoTimefree = false;
                        program.CanReserveTimefree = false;
                        program.IsReservedTimefree = false;
                        program.CanRecord = false;
                        // Display text for the list: station name, plus air time in the pattern
                        // "MM/dd(ddd) HH:mm～HH:mm", where the weekday name follows the current
                        // culture.
                        program.StationName = program.Staion.Name;
                        program.OnAirTime = program.Starttime.ToString("MM/dd(ddd) HH:mm") + "～" + program.Endtime.ToString("HH:mm");
                        // Not yet started: only the ordinary reserve button is offered. There is
                        // no scheduler lookup here, so IsReserved stays false until
                        // ResetReserveButtonVisibility runs.
                        if (program.Starttime > now)
                        {
                            // 放送前なら配信を予約
                            program.CanReserve = true;
                        }
                        // On air now: record-now replaces reservation. A program whose start
                        // equals now exactly matches neither this test nor the one above.
                        if (program.Starttime < now && now < program.Endtime)
                        {
                            // 今なっている番組なら録音する
                            program.CanRecord = true;
                            program.CanReserve = false;
                            program.IsReserved = false;
                        }
                        // Time-free flags are set only for programs whose station service is
                        // "radiko"; other services get none of them.
                        if (program.Staion.Service == "radiko")
                        {
                            // Ended programs are offered time-free playback and recording when
                            // IsTimeFree is set, and otherwise marked NoTimefree; programs that
                            // have not ended are offered a time-free reservation instead, or
                            // marked NoTimefreeReserve.
                            if (program.Endtime < now)
                            {
                                // 過去番組の場合、過去再生と過去録ボタンを表示する
                                if (program.IsTimeFree)
                                {
                                    // タイムフリー
                                    program.CanTimefree = true;
                                    program.CanPlayTimefree = true;
                                }
                                else
                                {
                                    program.NoTimefree = true;
                                }
                            }
                            else
                            {
                                // 未来番組の場合、過去録ボタンを表示する
                                if (program.IsTimeFree)
                                {
                                    // タイムフリー
                                    program.CanReserveTimefree = true;
                                }
                                else
                                {
                                    program.NoTimefreeReserve = true;
                                }
                            }
                            // Describes this program's time-free download with the same service,
                            // station, times and the title plus "(TimeFree)"; if the recording
                            // page reports it already downloading, the time-free record button is
                            // withdrawn.
                            var item = new DownloadRecordItem();
                            item.Service = program.Staion.Service;
                            item.StationId = program.Staion.Id;
                            item.Title = program.Title + "(TimeFree)";
                            item.StartTime = program.Starttime;
                            item.EndTime = program.Endtime;
                            if (mainWindow.RadioPage.RecordingPage.IsDownloading(item))
                            {
                                program.CanTimefree = false;
                            }
                        }
                        // リストに番組を追加
                        this.Dispatcher.Invoke(() =>
                        {
                            radioProgramList.Add(program);
                        });
                    }
                });
                // Brings the newly filled page back into view from the top.
                PageScrollViewer.ScrollToTop();
            }
        }

        /// <summary>
        /// ページャー表示の更新
        /// </summary>
        private void SetPager()
        {
            // All eight pager buttons, top and bottom, start collapsed; only the ones that lead
            // somewhere are shown again below.
            PageTop_top.Visibility = System.Windows.Visibility.Collapsed;
            PageBack_top.Visibility = System.Windows.Visibility.Collapsed;
            PageForward_top.Visibility = System.Windows.Visibility.Collapsed;
            PageLast_top.Visibility = System.Windows.Visibility.Collapsed;
            PageTop_buttom.Visibility = System.Windows.Visibility.Collapsed;
            PageBack_buttom.Visibility = System.Windows.Visibility.Collapsed;
            PageForward_buttom.Visibility = System.Windows.Visibility.Collapsed;
            PageLast_buttom.Visibility = System.Windows.Visibility.Collapsed;
            // Back and first-page buttons appear from page 2 on; forward and last-page appear
            // while pageNum is below the last page. For example, page 1 of 3 shows only forward
            // and last.
            if (pageNum > 1)
            {
                PageBack_top.Visibility = System.Windows.Visibility.Visible;
                PageTop_top.Visibility = System.Windows.Visibility.Visible;
                PageBack_buttom.Visibility = System.Windows.Visibility.Visible;
                PageTop_buttom.Visibility = System.Windows.Visibility.Visible;
            }
            if (pageNum < GetLastPageNum())
            {
                PageForward_top.Visibility = System.Windows.Visibility.Visible;
                PageLast_top.Visibility = System.Windows.Visibility.Visible;
                PageForward_buttom.Visibility = System.Windows.Visibility.Visible;
                PageLast_buttom.Visibility = System.Windows.Visibility.Visible;
            }
            // Both dropdowns show the current page, which works only once SetPageSelector has
            // added that number to their items.
            PageSelector_top.SelectedValue = pageNum;
            PageSelector_buttom.SelectedValue = pageNum;
        }

        /// <summary>
        /// ページャー作成
        /// </summary>
        private async void SetPageSelector()
        {
            resultCount.Text = "結果：" + radioProgramListSearched.Count.ToString() + "件";
            int lastPageNum = GetLastPageNum();
            PageSelector_top.Items.Clear();
            PageSelector_buttom.Items.Clear();
            // Items are added from a pool thread, one Dispatcher.Invoke per page number. Invoke
            // waits for the UI thread, so each lambda reads i before the loop increments it.
            await System.Threading.Tasks.Task.Run(() =>
            {
                int i = 1;
                while (lastPageNum >= i)
                {
                    this.Dispatcher.Invoke(() =>
                    {
                        PageSelector_top.Items.Add(i);
                        PageSelector_buttom.Items.Add(i);
                    });
                    i++;
                }
            });
        }

        /// <summary>
        /// 最後ページ番号の取得・作成
        /// </summary>
        /// <returns></returns>
        private int GetLastPageNum()
        {
            // Ceiling division of the match count by the page size: 250 / 100 = 2.5 rounds up to
            // 3, 200 gives 2 and 0 gives 0.
            return Convert.ToInt32(Math.Ceiling((double)radioProgramListSearched.Count / (double)perPage));
        }

        /// <summary>
        /// 番組表からラジオ番組情報を取得する
        /// </summary>
        /// <returns></returns>
        private async System.Threading.Tasks.Task<List<RadioProgram>> GetRadioProgramInfo()
        {
            List<RadioProgram> programs = new List<RadioProgram>();
            try
            {
                programs = await GetRadikoProgramInfo();
            }
            catch (Exception e)
            {
                ErrorMessage.Show("radiko.jpの番組情報が取得できませんでした。\n当ソフトウェアがインターネット通信が可能な状態かご確認ください。");
            }
            return programs;
        }

        /// <summary>
        /// 各局の番組表からラジオ番組情報を取得する
        /// </summary>
        /// <returns></returns>
        private async System.Threading.Tasks.Task<List<RadioProgram>> GetRadikoProgramInfo()
        {
            List<RadioProgram> programs = new List<RadioProgram>();
            try
            {
                // The station list reports its own errors and may come back empty, in which case
                // no programs are fetched.
                StationCollection stations = await GetRadikoStations();
                foreach (var station in stations)
                {
                    RadikoInfo radiko = new RadikoInfo();
                    List<RadioProgram> programs_station = await radiko.getStationProgramsV3TaskAsync(station);
                    programs.AddRange(programs_station);
                }
            }
            catch (Exception e)
            {
                ErrorMessage.Show("radiko.jpの番組情報が取得できませんでした。\n当ソフトウェアがインターネット通信が可能な状態かご確認ください。");
            }
            return programs;
        }


        /// <summary>
        /// 　radikoの放送局リストを取得
        /// </summary>
        /// <returns></returns>
        private async System.Threading.Tasks.Task<StationCollection> GetRadikoStations()
        {
            RadikoInfo rm = new RadikoInfo();
            StationCollection stations = new StationCollection();
            try
            {
                if (!string.IsNullOrEmpty(Properties.Settings.Default.radikoEmail) && !string.IsNullOrEmpty(Properties.Settings.Default.radikoPass))
                {
                    // The saved password is stored encrypted and is decrypted before being passed
                    // to Login.
                    if (rm.Login(Properties.Settings.Default.radikoEmail, Common.EncryptDecryptString.DecryptString(Properties.Settings.Default.radikoPass, "CyviMex.radikopass")))
                    {
                        stations = await rm.getRadikoAllStationInfo();
                    }
                    else
                    {
                        //無料プランと同じ放送局リストを設定する
                        ListAreaInfo listAreaInfo = await rm.getRadikoAriaInfo();
                        RadikoStationInfo radikoStationInfo = await rm.getRadikoStationInfo(listAreaInfo.Id);
                        ListAreaInfo nowListAreaInfo = await rm.getRadikoAriaInfo();
                        // ID, Name, Image and AreaFree are parallel arrays indexed by i. A station
                        // is added when both area answers match, which keeps every station, or
                        // when its AreaFree entry is anything other than "0".
                        for (int i = 0; i < radikoStationInfo.ID.Length; i++)
                        {
                            if (nowListAreaInfo.Id == listAreaInfo.Id || radikoStationInfo.AreaFree[i].ToString() != "0")
                            {
                                RadioStation station = new RadioStation();
                                RadioStationArea area = new RadioStationArea();
                                station.Id = radikoStationInfo.ID[i].ToString();
                                station.Service = radikoStationInfo.Service.ToString();
                                station.Name = radikoStationInfo.Name[i].ToString();
                                station.Image = radikoStationInfo.Image[i].ToString();
                                area.Id = listAreaInfo.Id;
                                area.Name = listAreaInfo.Name;
                                station.Area = area;
                                // The favourite flag comes from RadioPage, which is handed the
                                // station's service, area, id, name and image.
                                station.fav = mainWindow.RadioPage.CheckFavRadioStation(station.Service, station.Area.Id, station.Id, station.Name, station.Image);
                                stations.Add(station);
                            }
                        }
                    }
                }
                else
                {
                    //ログインしていない場合の処理
                    ListAreaInfo listAreaInfo = await rm.getRadikoAriaInfo();
                    RadikoStationInfo radikoStationInfo = await rm.getRadikoStationInfo(listAreaInfo.Id);
                    ListAreaInfo nowListAreaInfo = await rm.getRadikoAriaInfo();
                    for (int i = 0; i < radikoStationInfo.ID.Length; i++)
                    {
                        if (nowListAreaInfo.Id == listAreaInfo.Id || radikoStationInfo.AreaFree[i].ToString() != "0")
                        {
                            RadioStation station = new RadioStation();
                            RadioStationArea area = new RadioStationArea();
                            station.Id = radikoStationInfo.ID[i].ToString();
                            station.Service = radikoStationInfo.Service.ToString();
                            station.Name = radikoStationInfo.Name[i].ToString();
                            station.Image = radikoStationInfo.Image[i].ToString();
                            area.Id = listAreaInfo.Id;
                            area.Name = listAreaInfo.Name;
                            station.Area = area;
                            station.fav = mainWindow.RadioPage.CheckFavRadioStation(station.Service, station.Area.Id, station.Id, station.Name, station.Image);
                            stations.Add(station);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // On any failure the message is shown and the stations gathered so far, possibly
                // none, are returned.
                ErrorMessage.Show("radiko.jpのラジオ局情報が取得できませんでした。\n当ソフトウェアがインターネット通信が可能な状態かご確認ください。");
            }
            return stations;
        }

        /// <summary>
        /// 番組リストの予約ボタン・予約済ボタンの表示を切り替える処理
        /// </summary>
        /// <param name="station">ラジオ局情報</param>
        public void ResetReserveButtonVisibility(RadioStation station)
        {
            // One timestamp for all rows, so every program is compared with the same instant.
            var now = DateTime.Now;
            // 番組の予約ボタンを切り替える
            try
            {
                // 表示中の番組リストを順次処理
                foreach (RadioProgram program in radioProgramList)
                {
                    // 番組情報の予約可否欄を初期化
                    program.CanReserve = false;
                    program.IsReserved = false;
                    program.CanTimefree = false;
                    program.CanPlayTimefree = false;
                    program.NoTimefree = false;
                    program.CanReserveTimefree = false;
                    program.IsReservedTimefree = false;
                    program.CanRecord = false;

                    // Two scheduler lookups per row; both return false on error rather than
                    // throwing.
                    bool isReserved = IsReserved(station, program);
                    bool isRunning = IsRunningTask(station, program);
                    // Future program: reserve is offered, or shown as reserved when a task already
                    // exists.
                    if (program.Starttime > now)
                    {
                        // 放送前なら配信を予約
                        program.CanReserve = true;
                        if (isReserved)
                        {
                            // タスクが予約済なら予約状態にする
                            program.IsReserved = true;
                            program.CanReserve = false;
                        }
                    }
                    // On air now: record-now is offered; when the recorder task is already running
                    // the row shows reserved and neither record nor reserve.
                    if (program.Starttime < now && now < program.Endtime)
                    {
                        // 今なっている番組なら録音する
                        program.CanRecord = true;
                        program.CanReserve = false;
                        program.IsReserved = false;
                        if (isRunning)
                        {
                            program.CanRecord = false;
                            program.CanReserve = false;
                            program.IsReserved = true;
                        }
                    }
                    if (station.Service == "radiko")
                    {
                        //タイムフリーの場合は、過去再生・過去録・予約ボタン等を表示
                        if (program.Endtime < now)
                        {
                            // 過去番組の場合、過去再生と過去録ボタンを表示する
                            if (program.IsTimeFree)
                            {
                                // タイムフリー
                                program.CanTimefree = true;
                                program.CanPlayTimefree = true;
                            }
                            else
                            {
                                program.NoTimefree = true;
                            }
                        }
                        else
                        {
                            // 未来番組の場合、過去録ボタンを表示する
                            if (program.IsTimeFree)
                            {
                                // タイムフリー
                                program.CanReserveTimefree = true;
                                if (isReserved)
                                {
                                    // タスクが予約済なら予約状態にする
                                    if (IsTimeFreeReserved(station, program))
                                    {
                                        // タスクがタイムフリー予約済なら予約状態にする
                                        program.IsReservedTimefree = true;
                                        program.CanReserve = true;
                                        program.CanReserveTimefree = false;
                                        program.IsReserved = false;
                                        if (program.Starttime < now && now < program.Endtime)
                                        {
                                            program.CanReserve = false;
                                            program.CanRecord = true;
                                        }
                                    }
                                    else
                                    {
                                        // If the existing task is an ordinary reservation, the row
                                        // shows reserved and still offers time-free reservation;
                                        // while the program is on air, reserved is shown only if
                                        // the task is running.
                                        program.CanReserve = false;
                                        program.CanReserveTimefree = true;
                                        program.IsReserved = true;
                                        if (program.Starttime < now && now < program.Endtime)
                                        {
                                            if (isRunning)
                                            {
                                                program.IsReserved = true;
                                            }
                                            else
                                            {
                                                program.IsReserved = false;
                                            }
                                        }
                                    }
                                }
                            }
                            else
                            {
                                program.NoTimefreeReserve = true;
                            }
                        }
                        // As in SetRadioProgramList, the time-free record button is withdrawn
                        // while the same download is in progress.
                        var item = new DownloadRecordItem();
                        item.Service = station.Service;
                        item.StationId = station.Id;
                        item.Title = program.Title + "(TimeFree)";
                        item.StartTime = program.Starttime;
                        item.EndTime = program.Endtime;
                        if (mainWindow.RadioPage.RecordingPage.IsDownloading(item))
                        {
                            program.CanTimefree = false;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Errors are only logged; rows handled before the failure keep their new flags and
                // the rest keep their old ones.
                ErrorLogs.Write(e, "Pages.Radio.Station.ResetReserveButtonVisibility");
            }
        }

        /// <summary>
        /// 予約しているかどうかを確認する処理
        /// </summary>
        /// <param name="station">ラジオ局情報</param>
        /// <param name="program">ラジオ番組情報</param>
        /// <returns>予約済ならtrue、それ以外はfalse</returns>
        private bool IsReserved(RadioStation station, RadioProgram program)
        {
            // ラジオ録音情報作成
            RadioRecordingInfo ri = new RadioRecordingInfo();
            ri.station = station;
            ri.program = program;
            Common.TaskScheduler ts = new Common.TaskScheduler();
            try
            {

                // The task name is derived from station and program, so the same pair always maps
                // to the same scheduler task; existence in the recorder folder means reserved.
                string taskName = ts.MakeRadioRecorderTaskName(ri);

                if (ts.IsTaskExist(taskName, ts.radioRecorderFolder))
                {
                    // 予約済なら予約済ボタンを表示
                    return true;
                }
                else
                {
                    // 予約済でなければ予約ボタンを表示
                    return false;
                }
            }
            catch (Exception e)
            {
                // Any scheduler error counts as not reserved.
                ErrorLogs.Write(e, "Pages.Radio.Station.IsReserved");
                return false;
            }
        }

        /// <summary>
        /// 録音しているかどうかを確認する処理
        /// </summary>
        /// <param name="station">ラジオ局情報</param>
        /// <param name="program">ラジオ番組情報</param>
        /// <returns>録音中ならtrue、それ以外はfalse</returns>
        private bool IsRunningTask(RadioStation station, RadioProgram program)
        {
            // ラジオ録音情報作成
            RadioRecordingInfo ri = new RadioRecordingInfo();
            ri.station = station;
            ri.program = program;
            Common.TaskScheduler ts = new Common.TaskScheduler();
            try
            {

                // Same name derivation as IsReserved, but this asks whether that task is currently
                // running.
                string taskName = ts.MakeRadioRecorderTaskName(ri);

                if (ts.IsRunningTaskExist(taskName, ts.radioRecorderFolder))
                {
                    // 録音中なら録音中表示
                    return true;
                }
                else
                {
                    // 録音でなければ録音中表示しない
                    return false;
                }
            }
            catch (Exception e)
            {
                // Any scheduler error counts as not recording.
                ErrorLogs.Write(e, "Pages.Radio.Station.IsRunningTask");
                return false;
            }
        }

        /// <summary>
        /// タイムフリーで予約しているかどうかを確認する処理
        /// </summary>
        /// <param name="station">ラジオ局情報</param>
        /// <param name="program">ラジオ番組情報</param>
        /// <returns>予約済ならtrue、それ以外はfalse</returns>
        private bool IsTimeFreeReserved(RadioStation station, RadioProgram program)
        {
            // ラジオ録音情報作成
            RadioRecordingInfo ri = new RadioRecordingInfo();
            ri.station = station;
            ri.program = program;
            Common.TaskScheduler ts = new Common.TaskScheduler();
            try
            {
                // Looks up the task by the same derived name; a missing task, or any error, yields
                // false.
                string taskName = ts.MakeRadioRecorderTaskName(ri);
                Microsoft.Win32.TaskScheduler.Task task = ts.GetTask(taskName, ts.radioRecorderFolder);

                if (task != null)
                {
                    // The task is read back into a RadioReserveItem and its isTimeFree value
                    // decides the answer.
                    var isTimeFree = RadioReserveItem.SetItemFromTask(task).isTimeFree;
                    if (isTimeFree)
                    {
                        // タイムフリー予約なら過去録ボタンに戻す
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
            catch (Exception e)
            {
                ErrorLogs.Write(e, "Pages.Radio.Station.IsTimeFreeReserved");
                return false;
            }
        }

        /// <summary>
        /// 録音タスクを追加する処理
        /// </summary>
        /// <param name="program">ラジオ番組情報</param>
        /// <param name="isTimeFree">タイムフリーかどうか</param>
        private void AddReseveTask(RadioProgram program, bool isTimeFree = false)
        {
            // Builds the recording request for a program and passes it to the recording page.
            // Errors are logged, and callers go on to refresh the buttons either way.
            try
            {
                RadioRecordingInfo ri = new RadioRecordingInfo();
                // The station's isTimeFree is set here from the parameter, so it records whether
                // this task is a time-free reservation.
                ri.station = program.Staion;
                ri.station.isTimeFree = isTimeFree;
                ri.program = program;
                // A time-based trigger, with the copy-after-record option, target folder and
                // format taken from the saved settings.
                ri.triggerType = Microsoft.Win32.TaskScheduler.TaskTriggerType.Time;
                ri.doCopy = Properties.Settings.Default.doRadioCopyAfterRecord;
                ri.copyPath = Properties.Settings.Default.RadioCopyDirectory;
                ri.copyFormat = Properties.Settings.Default.RadioCopyFormat;

                mainWindow.RadioPage.RecordingPage.AddRecordTask(ri);
            }
            catch (Exception e)
            {
                ErrorLogs.Write(e, "Pages.Radio.Station.AddReseveTask");
            }
        }

        /// <summary>
        /// メディアプレイヤーのラジオ再生情報を更新する処理
        /// </summary>
        /// <param name="station">ラジオ局情報</param>
        /// <param name="program">ラジオ番組情報</param>
        private void ResetPlayerRadioInfos(RadioStation station, RadioProgram program)
        {
            // 他の再生を停止する
            try
            {
                mainWindow.LinePlayer.Stop();
                // プレーヤー情報を更新する
                mainWindow.LinePlayer.isPlaying = true;
                mainWindow.LinePlayer.isRadio = true;
                // Player key in the form service.id, for example "radiko.ABC" for service "radiko"
                // and id "ABC".
                mainWindow.LinePlayer.servicestation = station.Service + "." + station.Id;
                mainWindow.LinePlayer.Visibility = System.Windows.Visibility.Visible;
                mainWindow.LinePlayer.setVideoControl("RADIO", station.Name + "\r\n" + program.Title, "");
                mainWindow.LinePlayer.SwitchPlayButton(true);
            }
            catch
            {

            }
        }

        /// <summary>
        /// ラジオ配信を再生する処理
        /// </summary>
        /// <param name="station">ラジオ局情報</param>
        /// <param name="program">ラジオ番組情報</param>
        public void PlayRadio(RadioStation station, RadioProgram program)
        {
            // Nothing happens when the station has no service; otherwise player info is updated
            // first and the service name picks the handler. A service other than "radiko",
            // "radiru" or "ag" only updates player info.
            try
            {
                if (!string.IsNullOrEmpty(station.Service))
                {
                    ResetPlayerRadioInfos(station, program);

                    switch (station.Service)
                    {
                        case "radiko":
                            PlayRadiko(station, program);
                            break;
                        case "radiru":
                            PlayRadiru(station, program);
                            break;
                        case "ag":
                            PlayAg(station, program);
                            break;
                    }
                }

            }
            catch (Exception e)
            {
                // Errors thrown synchronously by the handlers end here; the async handlers report
                // their own errors.
                ErrorMessage.Show("ラジオ配信データが取得できませんでした。\n時間外の可能性や当ソフトウェアがインターネット通信が可能な状態かご確認ください。");
            }
        }

        /// <summary>
        /// radikoの配信用オブジェクトを作成する処理
        /// </summary>
        /// <param name="station"></param>
        private void PlayRadiko(RadioStation station, RadioProgram program)
        {
            RadikoInfo radiko = new RadikoInfo();
            var player = new RadikoPlayer();
        }

        /// <summary>
        /// radikoのタイムフリーのストリームURLを取得してMediaPlayerElementで配信する処理
        /// </summary>
        /// <param name="station"></param>
        private async void PlayRadikoTimeFree(RadioStation station, RadioProgram program)
        {
            // Plays an ended radiko program through its time-free playlist. It builds the playlist
            // request, downloads the playlist file into the temp folder and plays it from there.
            try
            {
                ResetPlayerRadioInfos(station, program);
                mainWindow.LinePlayer.setVideoControl("RADIO", station.Name + "\r\n" + program.Title, "");
                RadikoInfo radiko = new RadikoInfo();
                RadioRecorder rr = new RadioRecorder();
                // The recorder's playlist URL template is filled with station id, start and end,
                // both formatted as yyyyMMddHHmmss.
                string playlistUrl = string.Format(rr.playlistApiUrl, station.Id, program.Starttime.ToString("yyyyMMddHHmmss"), program.Endtime.ToString("yyyyMMddHHmmss"));
                // The request carries the saved email and the decrypted saved password.
                var playlist = await radiko.getTimefreePlaylistTaskAsync(playlistUrl, Properties.Settings.Default.radikoEmail, EncryptDecryptString.DecryptString(Properties.Settings.Default.radikoPass, "CyviMex.radikopass"));
                // If the response has no "playlistUrl" entry nothing is played and no message is
                // shown.
                if (playlist.ContainsKey("playlistUrl"))
                {
                    string fmsUrl = playlist["playlistUrl"];
                    // Local file name is the last path segment of the playlist URL, placed in the
                    // RadikoInfo temp folder.
                    string filename = radiko.tempFolder + "\\" + System.IO.Path.GetFileName(fmsUrl);
                    System.Net.WebClient wc = new System.Net.WebClient();
                    await wc.DownloadFileTaskAsync(fmsUrl, filename);
                    // Playback starts only if the download left a file behind; otherwise the user
                    // gets the delivery error.
                    if (System.IO.File.Exists(filename))
                    {
                        mainWindow.LinePlayer.PlayM3U8(filename, station.Name + "\r\n" + program.Title, station, program.Starttime, false);
                    }
                    else
                    {
                        ErrorMessage.Show("ラジオ配信データが取得できませんでした。\n時間外の可能性や当ソフトウェアがインターネット通信が可能な状態かご確認ください。");
                    }
                }
            }
            catch (Exception e)
            {
                mainWindow.LinePlayer.Stop();
                ErrorMessage.Show("ラジオ配信データが取得できませんでした。\n時間外の可能性や当ソフトウェアがインターネット通信が可能な状態かご確認ください。");
            }
        }

        /// <summary>
        /// らじるのストリームURLを取得する処理
        /// </summary>
        /// <param name="station"></param>
        private async void PlayRadiru(RadioStation station, RadioProgram program)
        {
            try
            {
                RadiruInfo radiru = new RadiruInfo();
                // The HLS address from RadiruInfo is parsed as a Uri; a string that cannot be
                // parsed throws and is reported by the catch below.
                Uri streamUrl = new Uri(await radiru.PlayHls(station.Id));
                string localPath = $"{station.Service}.{station.Id}";
            }
            catch (Exception e)
            {
                mainWindow.LinePlayer.Stop();
                ErrorMessage.Show("ラジオ配信データが取得できませんでした。\n時間外の可能性や当ソフトウェアがインターネット通信が可能な状態かご確認ください。");
            }
        }

        /// <summary>
        /// AGのストリームURLを取得する処理
        /// </summary>
        /// <param name="station"></param>
        private void PlayAg(RadioStation station, RadioProgram program)
        {
            try
            {
                Ag ag = new Ag();
                string streamUrl = ag.GetStreamUrl();
                // A null or empty stream address shows the address error instead of the general
                // delivery error.
                if (!string.IsNullOrEmpty(streamUrl))
                {
                    string localPath = $"{station.Service}.{station.Id}";
                }
                else
                {
                    ErrorMessage.Show("ラジオ配信データのアドレスが取得できませんでした。");
                }
            }
            catch (Exception e)
            {
                mainWindow.LinePlayer.Stop();
                ErrorMessage.Show("ラジオ配信データが取得できませんでした。\n時間外の可能性や当ソフトウェアがインターネット通信が可能な状態かご確認ください。");
            }
        }

        /// <summary>
        /// 予約ボタンクリック
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RecRadioButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                // Each row button carries its RadioProgram in Tag; a failed cast is caught by the
                // outer handler and logged.
                RadioProgram program = (RadioProgram)(((Button)sender).Tag);
                try
                {
                    // Adds an ordinary reservation, not time-free, then refreshes the rows against
                    // the program's station so the reserved state appears.
                    AddReseveTask(program);
                    // 番組の予約ボタンを切り替える
                    ResetReserveButtonVisibility(program.Staion);
                }
                catch (Exception ex)
                {
                    ErrorLogs.Write(ex, "Pages.Radio.ProgramSearch.PlayRadioButton_Click");
                }

            }
            catch (Exception ex)
            {
                ErrorLogs.Write(ex, "Pages.Radio.ProgramSearch.PlayTimefreeButton_Click");
            }
        }

        /// <summary>
        /// 今すぐ録ボタンクリック
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RecordNowPlayingButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                try
                {
                    // Record-now is handled exactly like the reserve button, adding the same
                    // time-triggered task.
                    RecRadioButton_Click(sender, e);
                }
                catch (Exception ex)
                {
                    ErrorLogs.Write(ex, "Pages.Radio.ProgramSearch.PlayRadioButton_Click");
                }

            }
            catch (Exception ex)
            {
                ErrorLogs.Write(ex, "Pages.Radio.ProgramSearch.PlayTimefreeButton_Click");
            }
        }

        /// <summary>
        /// Playボタンクリック
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PlayTimefreeButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                RadioProgram program = (RadioProgram)(((Button)sender).Tag);
                try
                {
                    // PlayRadikoTimeFree is async void and handles its own errors, so this catch
                    // sees only failures before its first await.
                    PlayRadikoTimeFree(program.Staion, program);
                }
                catch (Exception ex)
                {
                    ErrorLogs.Write(ex, "Pages.Radio.Station.PlayRadioButton_Click");
                }

            }
            catch (Exception ex)
            {
                ErrorLogs.Write(ex, "Pages.Radio.Station.PlayTimefreeButton_Click");
            }
        }

        /// <summary>
        /// 過去録ボタンクリック
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RecordTimefreeButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                RadioProgram program = (RadioProgram)(((Button)sender).Tag);
                // 録音予約処理
                mainWindow.RadioPage.RecordingPage.AddRecTimefree(program.Staion, program);
                // 番組の予約ボタンを切り替える
                ResetReserveButtonVisibility(program.Staion);
            }
            catch (Exception ex)
            {
                ErrorLogs.Write(ex, "Pages.Radio.Station.RecordTimefreeButton_Click");

            }
        }

        /// <summary>
        /// タイムフリー予約クリック
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ReservationTimefreeButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                RadioProgram program = (RadioProgram)(((Button)sender).Tag);
                // Same path as the reserve button, but with isTimeFree true so the task is marked
                // as a time-free reservation.
                AddReseveTask(program, true);
                // 番組の予約ボタンを切り替える
                ResetReserveButtonVisibility(program.Staion);
            }
            catch (Exception ex)
            {
                ErrorLogs.Write(ex, "Pages.Radio.Station.ReservationTimefreeButton_Click");
            }
        }

        /// <summary>
        /// タイムフリー予約済ボタンクリック
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void ReservedTimefreeButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                // Opens the reservation sub page of the radio page.
                await mainWindow.RadioPage.NavigateSubPage("reserve", null, null);
            }
            catch (Exception ex)
            {
                ErrorLogs.Write(ex, "Pages.Radio.Station.ReservedTimefreeButton_Click");
            }
        }

        /// <summary>
        /// 予約ボタンクリック
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ReservationButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                RadioProgram program = (RadioProgram)(((Button)sender).Tag);
                AddReseveTask(program);
                // 番組の予約ボタンを切り替える
                ResetReserveButtonVisibility(program.Staion);
            }
            catch (Exception ex)
            {
                ErrorLogs.Write(ex, "Pages.Radio.Station.ReservationButton_Click");
            }
        }

        /// <summary>
        /// 予約済ボタンクリック
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void ReservedButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                await mainWindow.RadioPage.NavigateSubPage("reserve", null, null);
            }
            catch (Exception ex)
            {
                ErrorLogs.Write(ex, "Pages.Radio.Station.ReservedButton_Click");
            }
        }
        /// <summary>
        /// キーワード入力ボタンクリックイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void KeywordSearchButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Searching with an empty box is ignored here, as in SearchByKeyword.
            if (!string.IsNullOrEmpty(KeywordTextBox.Text))
            {
                SearchByKeyword(KeywordTextBox.Text);
            }
        }

        /// <summary>
        /// キーワード入力キーダウンイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void KeywordTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            //テキストボックスでEnterキーを押してかつ、テキストボックスがからではない場合
            if (e.Key == System.Windows.Input.Key.Enter && !string.IsNullOrEmpty(KeywordTextBox.Text))
            {
                // Enter runs the search only when the box has text.
                SearchByKeyword(KeywordTextBox.Text);
            }
        }
        /// <summary>
        /// キーワード入力TextChangedイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void KeywordTextBox_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {

        }

        /// <summary>
        /// 番組情報リロードボタンクリック
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ReloadButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Emptying the cache makes SearchByKeyword fetch again; with no earlier search
            // lastKeyward is "" and nothing is fetched until the next search.
            radioProgramListAll.Clear();
            SearchByKeyword(lastKeyward);
        }

        /// <summary>
        /// 検索結果ページナビボタン（最初のページ）クリック
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PageTop_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Each navigation handler changes pageNum and rebuilds the page, which also updates
            // the pager.
            pageNum = 1;
            SetRadioProgramList();
        }

        /// <summary>
        /// 検索結果ページナビボタン（前のページ）クリック
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PageBack_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            pageNum--;
            // Going back from page 1 stays on page 1.
            if (pageNum <= 1) { pageNum = 1; }
            SetRadioProgramList();
        }

        /// <summary>
        /// 検索結果ページナビボタン（最終ページ）クリック
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PageLast_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // With no matches this sets pageNum to 0; SetRadioProgramList then just empties the
            // list, since there is nothing to show.
            pageNum = GetLastPageNum();
            SetRadioProgramList();
        }

        /// <summary>
        /// 検索結果ページナビボタン（次のページ）クリック
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PageForward_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // On the last page forward leaves pageNum as is but the page is still rebuilt.
            if (GetLastPageNum() > pageNum)
            {
                pageNum++;
            }
            SetRadioProgramList();
        }

        /// <summary>
        /// ページ番号ドロップダウン項目選択
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PageSelector_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        /// <summary>
        /// ページ番号ドロップダウン選択後（トップ）
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PageSelector_top_DropDownClosed(object sender, EventArgs e)
        {
            // A dropdown closed without a selection keeps the current page, which is rebuilt
            // anyway.
            if (PageSelector_top.SelectedValue != null)
            {
                pageNum = (int)PageSelector_top.SelectedValue;
            }
            SetRadioProgramList();
        }

        /// <summary>
        /// ページ番号ドロップダウン選択後（ボトム）
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PageSelector_buttom_DropDownClosed(object sender, EventArgs e)
        {
            if (PageSelector_buttom.SelectedValue != null)
            {
                pageNum = (int)PageSelector_buttom.SelectedValue;
            }
            SetRadioProgramList();
        }

        private void KeywordTextBox_GotFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            // SelectAll is queued through the dispatcher so it runs after the current focus event
            // has been handled.
            this.Dispatcher.InvokeAsync((Action)(() =>
            {
                System.Threading.Tasks.Task.Delay(0);
                (sender as TextBox).SelectAll();
            }));
        }
        /// <summary>
        /// 番組情報ページ表示ボタン
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void gotoWebPageButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                RadioProgram program = (RadioProgram)(((Button)sender).Tag);

                try
                {
                    Uri uri;
                    // Only absolute http or https URLs are opened, with the system's default
                    // handler; anything else is ignored without a message.
                    if (Uri.TryCreate(program.Url, UriKind.Absolute, out uri)
                        && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
                    {
                        System.Diagnostics.Process.Start(uri.AbsoluteUri);
                    }
                }
                catch (Exception ex)
                {
                    ErrorLogs.Write(ex, "gotoWebPageButton_Click.OpenUrl");
                }
            }
            catch (Exception ex)
            {
                ErrorLogs.Write(ex, "Pages.Radio.ProgramSearch.gotoWebPageButton_Click");
            }
        }

        private void Page_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // On load the scroll viewer takes focus and returns to the top, and the page type name
            // and the main window's physicalAddress are sent to WebAnalytics.
            PageScrollViewer.Focus();
            PageScrollViewer.ScrollToTop();

            Common.WebAnalytics.Send(this.GetType().Name, mainWindow.physicalAddress);
        }
    }
}
