/*
 * Lets the user browse Shoutcast stations by genre and sub-genre, play or record one, and mark the
 * Shoutcast station entry as a favorite. The constructor fetches the genres, and selecting the
 * first one raises GenrelList_SelectionChanged. That handler fetches sub-genres and, through the
 * sub-genre selection, calls SetStationList, so one chain of selection events drives every load.
 * SetStationList numbers each load in stationListVersion and adds stations to the bound
 * stationList one at a time, so a newer load cuts off an older one. Play and record use the
 * station item held in each button's Tag, while the favorite button uses the fixed station field.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using CyviMex.Common;
using CyviMex.Radio;
using System.Windows.Controls.Primitives;

namespace CyviMex.UI.Pages.Radio
{
    /// <summary>
    /// Interaction logic for SearchShoutcast.xaml
    /// </summary>
    public partial class SearchShoutcast : Page
    {
        /// <summary>
        /// Resolved once at construction; it is null if the main window is not a MainWindow.
        /// </summary>
        private MainWindow mainWindow = Application.Current.MainWindow as MainWindow;
        /// <summary>
        /// Bound to StationItems. SetStationList clears and refills this same collection rather
        /// than replacing it, so the binding keeps tracking it.
        /// </summary>
        private ObservableCollection<CyviMex.Radio.Shoutcast.Station> stationList = new ObservableCollection<CyviMex.Radio.Shoutcast.Station>();
        private bool isFavRadioStation;
        /// <summary>
        /// Incremented at the start of each SetStationList call. A load whose captured number no
        /// longer matches is stale and stops adding stations.
        /// </summary>
        private int stationListVersion;
        private CyviMex.Radio.Shoutcast shoutcast = new CyviMex.Radio.Shoutcast();
        private RadioStation station = new RadioStation();
        /// <summary>
        /// Extra last entry in the sub-genre list. Choosing it loads stations by the parent genre's
        /// name instead.
        /// </summary>
        private string noSubGenrel = "サブジャンルなし";

        public SearchShoutcast()
        {
            InitializeComponent();
            InitializeStation();
            InitializeGenrelList();
        }

        private void InitializeStation()
        {
            station = CyviMex.Radio.Others.GetShoutcastStation();
        }


        private void InitializeGenrelList()
        {
            SetGenrelList();
        }


        private void InitializeSearchResult()
        {
            stationList = null;
            StationItems.ItemsSource = null;
            StationItems.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Fills GenrelList with (Id, Name) pairs, with Key as the value and Value as the display
        /// text. It then selects the first genre, which starts the sub-genre and station loads. On
        /// error it logs and leaves the entries added so far.
        /// </summary>
        private async void SetGenrelList()
        {
            try
            {
                GenrelList.Items.Clear();
                GenrelList.SelectedValuePath = "Key";
                GenrelList.DisplayMemberPath = "Value";

                foreach(var i in await shoutcast.GetGenresSync())
                {
                    GenrelList.Items.Add(new KeyValuePair<string, string>(i.Id, i.Name));
                }

                GenrelList.SelectedIndex = 0;

            }
            catch (Exception ex)
            {
                ErrorLogs.Write(ex, "Pages.Radio.Shoutcast.SetStationList");
                return;
            }

        }

        /// <summary>
        /// Clearing the list raises SubGenrelList_SelectionChanged with a null value, which that
        /// handler ignores. A genre without sub-genres goes straight to SetStationList with the
        /// genre's name. Otherwise the sub-genre names plus noSubGenrel are listed and the first is
        /// selected, which loads its stations.
        /// </summary>
        private async void SetSubGenrelList(string parentid, string name)
        {
            try
            {
                SubGenrelList.Items.Clear();
                var subgenrel = await shoutcast.GetSubGenresSync(parentid);

                if (subgenrel.Count == 0)
                {
                    SetStationList(name);
                    return;
                }

                foreach (var i in subgenrel)
                {
                    SubGenrelList.Items.Add(i.Name);
                }

                SubGenrelList.Items.Add(noSubGenrel);

                SubGenrelList.SelectedIndex = 0;

            }
            catch (Exception ex)
            {
                ErrorLogs.Write(ex, "Pages.Radio.Shoutcast.SetStationList");
                return;
            }
        }


        /// <summary>
        /// Callers pass a genre or sub-genre name here. The list is emptied and a loading indicator
        /// is shown while stations are fetched.
        /// </summary>
        private async void SetStationList(string parentid)
        {
            try
            {
                var version = ++stationListVersion;
                stationList.Clear();
                StationItems.ItemsSource = stationList;
                StationItems.Visibility = Visibility.Hidden;
                Loading_area.Visibility = Visibility.Visible;

                var stationsList = await shoutcast.GetStationsSync(parentid);
                var stations = stationsList;
                // If another call started during the fetch, this load returns without touching the
                // indicator, which the newer load now controls. For example, this load holds 1
                // while stationListVersion is now 2.
                if (version != stationListVersion) return;

                Loading_area.Visibility = Visibility.Hidden;
                StationItems.Visibility = Visibility.Visible;

                // Stations are added from a background task with a 10 ms pause between them, and
                // each Add runs on the UI thread. The version is checked again there, so a newer
                // load stops the rest. At that pace, 200 stations take at least about 2 s to
                // appear.
                await Task.Run(async () =>
                {
                    foreach (var station in stations)
                    {
                        await Task.Delay(10);
                        this.Dispatcher.Invoke(() =>
                        {
                            if (version == stationListVersion) stationList.Add(station);
                        });
                    }
                });
            }
            catch (Exception ex)
            {
                ErrorLogs.Write(ex, "Pages.Radio.Shoutcast.SetStationList");
                return;
            }
        }


        private void FavRadioStationColor()
        {
            if (isFavRadioStation)
            {
                FavRadioStationButton.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString(Properties.Settings.Default.ThemeBackgroundColorRadio));
                FavRadioStationTextBlock.Foreground = new SolidColorBrush(Colors.White);
                FavRadioStationTextBlock.Text = "★ マイラジオ済";
            }
            else
            {
                FavRadioStationButton.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFFFFF"));
                FavRadioStationTextBlock.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString(Properties.Settings.Default.ThemeBackgroundColorRadio));
                FavRadioStationTextBlock.Text = "★ マイラジオ登録";
            }
        }

        /// <summary>
        /// Passes the playlist address and the two-line name to the line player with the
        /// "-playlist" option. If the call throws, the player is stopped and a connection error
        /// message is shown.
        /// </summary>
        private void Play(string address, string name)
        {
            try
            {
                mainWindow.LinePlayer.PlayRadio(address, name, station, true, false, false, "-playlist", "");
            }
            catch (Exception)
            {
                mainWindow.LinePlayer.Stop();
                ErrorMessage.Show("ラジオ配信データが取得できませんでした。\n時間外の可能性や当ソフトウェアがインターネット通信が可能な状態かご確認ください。");
            }
        }

        /// <summary>
        /// Queues a recording on the recording page. The item's Id is used as the file URL, its
        /// name as both title and program name, and Size holds a waiting-to-start status text.
        /// </summary>
        private void Rec(CyviMex.Radio.Shoutcast.Station item)
        {
            try
            {
                var programName = item.Name;

                DownloadRecordItem RecItem = new DownloadRecordItem();
                RecItem.Service = station.Service;
                RecItem.StationId = station.Id;
                RecItem.StationName = station.Name;
                RecItem.Title = programName;
                RecItem.ProgramName = programName;
                RecItem.FileUrl = item.Id;
                RecItem.RecordingTime = DateTime.Now;
                RecItem.Size = "録音開始待ち";
                RecItem.isTimeFree = false;
                RecItem.Pfm = "";
                RecItem.StartTime = DateTime.Now;

                mainWindow.RadioPage.RecordingPage.AddDownloadRec(RecItem);

            }
            catch (Exception)
            {
                mainWindow.LinePlayer.Stop();
                ErrorMessage.Show("ラジオ配信データが取得できませんでした。\n時間外の可能性や当ソフトウェアがインターネット通信が可能な状態かご確認ください。");
            }
        }

        #region ----- UI Events -----

        /// <summary>
        /// Same toggle as the Radiru page. The flag changes only after the add or delete call
        /// returns, and failures are logged.
        /// </summary>
        private void FavRadioStationButton_Click(object sender, RoutedEventArgs e)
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
            catch (Exception ex)
            {
                ErrorLogs.Write(ex, "Pages.Radio.Station.FavRadioStationButton_Click");
            }
        }

        private void PlayButton_Click(object sender, RoutedEventArgs e)
        {
            var my = (Button)sender;
            var item = (CyviMex.Radio.Shoutcast.Station)my.Tag;

            // Service station name, a newline, then the stream name.
            var prname = station.Name + Environment.NewLine + item.Name;

            Play(item.m3u, prname);
        }

        /// <summary>
        /// Rec handles its own errors, so the button is collapsed even if queuing failed.
        /// </summary>
        private void RecordButton_Click(object sender, RoutedEventArgs e)
        {
            var my = (Button)sender;
            var item = (CyviMex.Radio.Shoutcast.Station)my.Tag;

            Rec(item);
            my.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Items are the KeyValuePair entries added by SetGenrelList. The Key (id) fetches
        /// sub-genres, and the Value (name) loads stations when there are none.
        /// </summary>
        private void GenrelList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (GenrelList.SelectedItem != null)
            {
                KeyValuePair<string, string> OriginalCheckedRadioProgramListData = (KeyValuePair<string, string>)GenrelList.SelectedItem;
                SetSubGenrelList(OriginalCheckedRadioProgramListData.Key, OriginalCheckedRadioProgramListData.Value);
            }
        }

        /// <summary>
        /// The noSubGenrel entry loads stations by the parent genre's name; any other entry loads
        /// them by the sub-genre's name.
        /// </summary>
        private void SubGenrelList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (SubGenrelList.SelectedValue != null)
            {
                if (SubGenrelList.SelectedValue.ToString().Contains(noSubGenrel))
                {
                    KeyValuePair<string, string> OriginalCheckedRadioProgramListData = (KeyValuePair<string, string>)GenrelList.SelectedItem;
                    SetStationList(OriginalCheckedRadioProgramListData.Value);
                }
                else SetStationList(SubGenrelList.SelectedValue.ToString());
            }
        }

        #endregion
        /// <summary>
        /// Refreshing the items view rebuilds the item containers, so record buttons collapsed
        /// earlier are shown again.
        /// </summary>
        private void ResetListBtn()
        {
            if (stationList != null)
            {
                StationItems.Items.Refresh();
            }
        }

        /// <summary>
        /// Nothing is fetched here because the genre load starts in the constructor. Analytics
        /// reports the view as "Radio/" plus the page class name.
        /// </summary>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            isFavRadioStation = mainWindow.RadioPage.CheckFavRadioStation(station.Service, station.Area.Id, station.Id, station.Name, station.Image);
            FavRadioStationColor();
            ResetListBtn();
            PageScrollViewer.Focus();
            WebAnalytics.Send("Radio/" + this.GetType().Name, mainWindow.physicalAddress);
        }
    }
}
