/*
 * Code-behind for a WPF page that shows one station's NHK Gogaku programs, opens a chosen
 * program's broadcast list, and plays or queues recordings of broadcasts. SetStation is the entry
 * point: it checks connectivity, clears the lists, stores the station and starts SetStationInfos,
 * which fills the program list and reads the favourite state. Clicking a program button calls
 * SettBroadcastList, which fills a second list whose buttons carry BroadcastItem values in Tag for
 * Play and Rec. The shared station field must be set before Play, Rec or the favourite button are
 * used, and isFavRadioStation drives both the favourite toggle and FavRadioStationColor.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace CyviMex.UI.Pages.Radio
{
    /// <summary>
    /// ProgramNhkGogaku.xaml の相互作用ロジック
    /// </summary>
    public partial class ProgramNhkGogaku : Page
    {
        /// <summary>
        /// Resolved once when the page is built; every later call into RadioPage, LinePlayer and
        /// physicalAddress goes through it, so the page assumes the application's main window is a
        /// MainWindow.
        /// </summary>
        private MainWindow mainWindow = Application.Current.MainWindow as MainWindow;
        private CyviMex.Radio.NHKGogaku gogaku = new CyviMex.Radio.NHKGogaku();
        public CyviMex.Radio.RadioStation station;
        /// <summary>
        /// Mirrors whether the current station is a favourite; it is set from CheckFavRadioStation
        /// and flipped by the button, and it decides both the next add or delete and the button
        /// colours.
        /// </summary>
        private bool isFavRadioStation = false;

        public ProgramNhkGogaku()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Takes the station as an object so it can be called with navigation arguments; a null
        /// argument keeps the station already shown, or navigates to the search page when none has
        /// been set yet.
        /// </summary>
        public async void SetStation(object args)
        {
            try
            {
                StationPanel.Visibility = Visibility.Collapsed;
                Loading_area.Visibility = Visibility.Visible;

                // When the ping check fails, only the no-connection message is shown; StationPanel
                // stays collapsed and the previous station is left as it was.
                if (Common.NetworkAvailabe.IsInternetConnectedByPing("8.8.8.8"))
                {
                    NoInternetConnectionMessage.Visibility = Visibility.Collapsed;
                    if (args != null)
                    {
                        // The lists are cleared before the new station is stored, so programs and
                        // broadcasts from the last station are not shown while the new ones load.
                        IniStationInfos();
                        station = (CyviMex.Radio.RadioStation)args;
                        // SetStationInfos is async void and not awaited, so the panel is shown and
                        // the loading area hidden while its program request may still be running;
                        // its own errors are caught inside it.
                        SetStationInfos();
                    }
                    else if (station == null)
                    {
                        await mainWindow.RadioPage.NavigateSubPage("search", null);
                    }
                    StationPanel.Visibility = Visibility.Visible;
                }
                else
                {
                    NoInternetConnectionMessage.Visibility = Visibility.Visible;
                }
                Loading_area.Visibility = Visibility.Collapsed;
            }
            catch (Exception e)
            {
                Common.ErrorLogs.Write(e, "Pages.Radio.Station.SetStation");
            }

        }
        /// <summary>
        /// 局情報の初期化
        /// </summary>
        private void IniStationInfos()
        {
            BroadcastListPanel.Visibility = Visibility.Collapsed;
            NHKGogakuPrograms.ItemsSource = null;
            BroadcastListItems.ItemsSource = null;
        }
        /// <summary>
        /// Fetches the program list using station.Image as the request URI, then asks RadioPage
        /// whether this service, area, id, name and image combination is a favourite. Any
        /// exception, including an Image value that is not a valid URI, ends the method quietly and
        /// leaves the favourite state and colours as they were.
        /// </summary>
        private async void SetStationInfos()
        {
            try
            {
                stationName.Text = "▼ " + station.Name;

                var items = await gogaku.GetRadioProgramsAsync(new Uri(station.Image));
                NHKGogakuPrograms.ItemsSource = items;
                NHKGogakuPrograms.Visibility = Visibility.Visible;

                /*--------------------------
                 * お気に入りチェック
                 --------------------------*/
                isFavRadioStation = mainWindow.RadioPage.CheckFavRadioStation(station.Service, station.Area.Id, station.Id, station.Name, station.Image);
                FavRadioStationColor();

            }
            catch (Exception)
            {
                // 局情報が取得できない場合はそのまま終了
            }


        }

        /// <summary>
        /// 放送一覧表示
        /// </summary>
        private async void SettBroadcastList(CyviMex.Radio.NHKGogaku.RadioProgram program)
        {
            // The panel is shown with an empty list and the loading indicator first, so the
            // previous program's broadcasts disappear at once.
            BroadcastListLoading_area.Visibility = Visibility.Visible;
            BroadcastListItems.ItemsSource = null;
            BroadcastListPanel.Visibility = Visibility.Visible;

            // An exception here is logged and the loading image is hidden.
            try
            {
                var items = await gogaku.GetBroadcastListAsync(new Uri(program.url));

                BroadcastListLoading_area.Visibility = Visibility.Collapsed;

                BroadcastListItems.ItemsSource = items;
            }
            catch (Exception e)
            {
                BroadcastListLoading_area.Visibility = Visibility.Collapsed;
                Common.ErrorLogs.Write(e, "Pages.Radio.Station.SettBroadcastList");
            }
        }

        /// <summary>
        /// The station is passed along with the stream address and display name; any player error
        /// stops the player and shows the message instead of propagating.
        /// </summary>
        private void Play(string address, string name)
        {
            try
            {
                mainWindow.LinePlayer.PlayRadio(address, name, station);
            }
            catch (Exception)
            {
                mainWindow.LinePlayer.Stop();
                Common.ErrorMessage.Show("ラジオ配信データが取得できませんでした。\n時間外の可能性や当ソフトウェアがインターネット通信が可能な状態かご確認ください。");
            }
        }

        private void Rec(CyviMex.Radio.NHKGogaku.BroadcastItem item)
        {
            try
            {
                // The same title-plus-date text fills both Title and ProgramName of the queued
                // item, and the broadcast's hlsurl becomes the file to download.
                string title = item.title + " " + item.hdate;
                var downloadRecordItem = new DownloadRecordItem
                {
                    Service = station.Service,
                    StationId = station.Id,
                    StationName = station.Name,
                    Title = title,
                    ProgramName = title,
                    FileUrl = item.hlsurl,
                    RecordingTime = DateTime.Now,
                    Pfm = "",
                    Size = "録音開始待ち",
                    isTimeFree = false
                };

                // Only queues the item on the recording page; Size holds a waiting label until the
                // download starts.
                mainWindow.RadioPage.RecordingPage.AddDownloadRec(downloadRecordItem);


            }
            catch (Exception)
            {
                mainWindow.LinePlayer.Stop();
                Common.ErrorMessage.Show("ラジオ配信データが取得できませんでした。\n時間外の可能性や当ソフトウェアがインターネット通信が可能な状態かご確認ください。");
            }
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            PageScrollViewer.Focus();
            PageScrollViewer.ScrollToTop();
            // Each load focuses the scroll viewer, scrolls to the top and sends the page type name
            // with mainWindow.physicalAddress to WebAnalytics.
            Common.WebAnalytics.Send(this.GetType().Name, mainWindow.physicalAddress);
        }

        private void FavRadioStationButton_Click(object sender, RoutedEventArgs e)
        {
            // Does nothing until a station has been set; the flag is flipped only after the add or
            // delete call returns, so a failed call leaves the flag and colours unchanged.
            if (station != null)
            {

                try
                {
                    if (isFavRadioStation)
                    {
                        mainWindow.RadioPage.DelFavRadioStation(station.Service, station.Area.Id, station.Id, station.Name, station.Image);
                        isFavRadioStation = false;
                    }
                    else
                    {
                        mainWindow.RadioPage.AddFavRadioStation(station.Service, station.Area.Id, station.Id, station.Name, station.Image);
                        isFavRadioStation = true;
                    }

                    FavRadioStationColor();
                }
                catch (System.Exception ex)
                {
                    CyviMex.Common.ErrorLogs.Write(ex, "Pages.Radio.Station.FavRadioStationButton_Click");
                }
            }
        }
        /// <summary>
        /// マイラジオ登録番組登録済みの背景・文字色
        /// </summary>
        private void FavRadioStationColor()
        {
            // Both branches read ThemeBackgroundColorRadio from settings through ColorConverter;
            // the registered state fills the button with that colour, and the unregistered state
            // uses it for the text on white.
            if (isFavRadioStation)
            {
                // 背景色はテーマを利用。文字色白
                FavRadioStationButton.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString(Properties.Settings.Default.ThemeBackgroundColorRadio));
                FavRadioStationTextBlock.Foreground = new SolidColorBrush(Colors.White);
                FavRadioStationTextBlock.Text = "★ マイラジオ済";
            }
            else
            {
                // 背景色白。文字色はテーマを利用
                FavRadioStationButton.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFFFFF"));
                FavRadioStationTextBlock.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString(Properties.Settings.Default.ThemeBackgroundColorRadio));
                FavRadioStationTextBlock.Text = "★ マイラジオ登録";
            }
        }

        /// <summary>
        /// 番組の選択処理
        /// </summary>
        private void ProgramSelectButton_Click(object sender, RoutedEventArgs e)
        {
            // Relies on the button's Tag holding a RadioProgram; any other value makes the cast
            // throw.
            CyviMex.Radio.NHKGogaku.RadioProgram program = (CyviMex.Radio.NHKGogaku.RadioProgram)((Button)sender).Tag;
            SettBroadcastList(program);
        }

        private void PlayButton_Click(object sender, RoutedEventArgs e)
        {
            CyviMex.Radio.NHKGogaku.BroadcastItem item = (CyviMex.Radio.NHKGogaku.BroadcastItem)((Button)sender).Tag;
            string name = item.title + " " + item.hdate;
            Play(item.hlsurl, name);
        }

        private void RecordButton_Click(object sender, RoutedEventArgs e)
        {
            Button recButton = (Button)sender;
            CyviMex.Radio.NHKGogaku.BroadcastItem item = (CyviMex.Radio.NHKGogaku.BroadcastItem)recButton.Tag;
            Rec(item);
            // The button is hidden after Rec returns, even when Rec caught an error and showed its
            // message.
            recButton.Visibility = Visibility.Hidden;
        }
    }
}
