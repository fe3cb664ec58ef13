/*
 * Shows the program list of one fixed station and lets the user play a program, queue it for
 * recording, or add or remove the station in favorites. The constructor sets the station from
 * CyviMex.Radio.Others.GetOnsenStation, and playback, recording records and favorites calls all
 * reuse it. Page_Loaded reads the favorite state and paints the button, then starts the
 * asynchronous program fetch without waiting for it, focuses the scroll viewer and sends an
 * analytics hit. The play and record buttons read their program from the button's Tag and pass it
 * on to Play or Rec.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace CyviMex.UI.Pages.Radio
{
    /// <summary>
    /// SearchOnsen.xaml の相互作用ロジック
    /// </summary>
    public partial class SearchOnsen : System.Windows.Controls.Page
    {
        /// <summary>
        /// Resolved once with an as-cast when the page is built; every action here dereferences it
        /// without a null check.
        /// </summary>
        MainWindow mainWindow = System.Windows.Application.Current.MainWindow as MainWindow;

        /// <summary>
        /// Null until the fetch in SetOnsenProgramList returns; the same list instance becomes the
        /// items control's ItemsSource.
        /// </summary>
        private List<CyviMex.Radio.OnsenProgram> OnsenProgramList;
        private CyviMex.Radio.RadioStation station = new CyviMex.Radio.RadioStation();

        /// <summary>
        /// Set on load from CheckFavRadioStation and flipped by the favorite button;
        /// FavRadioStationColor renders it.
        /// </summary>
        private bool isFavRadioStation = false;

        public SearchOnsen()
        {
            this.InitializeComponent();

            InitializeStation();
        }

        private void InitializeStation()
        {
            this.station = CyviMex.Radio.Others.GetOnsenStation();
        }

        private void InitializeSearchResult()
        {
            OnsenProgramList = null;
        }

        /// <summary>
        /// Declared async void so Page_Loaded can start it without waiting. If the fetch throws,
        /// the exception is only logged and the loading area stays visible with the list collapsed.
        /// </summary>
        private async void SetOnsenProgramList()
        {
            try
            {
                Loading_area.Visibility = Visibility.Visible;
                OnsenProgramItems.Visibility = Visibility.Collapsed;

                OnsenProgramList = await new CyviMex.Radio.Onsen().GetProgramAsync();

                OnsenProgramItems.ItemsSource = OnsenProgramList;

                Loading_area.Visibility = Visibility.Collapsed;
                OnsenProgramItems.Visibility = Visibility.Visible;
            }
            catch (Exception exception)
            {
                Common.ErrorLogs.Write(exception, "Pages.Radio.SetOnsenProgramList");
            }
        }

        /// <summary>
        /// Two looks: a theme-colored background with white text when the station is a favorite,
        /// and a white background with theme-colored text otherwise. ConvertFromString throws if
        /// the theme setting is not a color string.
        /// </summary>
        private void FavRadioStationColor()
        {
            if (isFavRadioStation)
            {
                this.FavRadioStationButton.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString(Properties.Settings.Default.ThemeBackgroundColorRadio));
                this.FavRadioStationTextBlock.Foreground = new SolidColorBrush(Colors.White);
                this.FavRadioStationTextBlock.Text = "★ マイラジオ済";
            }
            else
            {
                this.FavRadioStationButton.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFFFFF"));
                this.FavRadioStationTextBlock.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString(Properties.Settings.Default.ThemeBackgroundColorRadio));
                this.FavRadioStationTextBlock.Text = "★ マイラジオ登録";
            }
        }

        private void Play(string address, string name)
        {
            try
            {
                // Builds an extra player argument that sends a Referer header, with the header
                // wrapped in quotes.
                string addArg = "-headers \"Referer: " + @"https://www.onsen.ag/" + "\"";
                string FLVURL = address
                    .Replace(@"https:", @"http:");

                mainWindow.LinePlayer.PlayRadio(FLVURL, name, station, false, false, true, "", addArg);
            }
            catch (Exception exception)
            {
                // A failure stops the player and shows an error dialog; nothing is rethrown.
                mainWindow.LinePlayer.Stop();
                Common.ErrorMessage.Show("ラジオ配信データが取得できませんでした。\n時間外の可能性や当ソフトウェアがインターネット通信が可能な状態かご確認ください。");
            }

        }

        /// <summary>
        /// Builds a DownloadRecordItem from the program and the station and queues it on the
        /// recording page. The title fills both Title and ProgramName.
        /// </summary>
        private void Rec(CyviMex.Radio.OnsenProgram item)
        {
            try
            {
                string title = item.title;

                DownloadRecordItem record = new DownloadRecordItem();

                record.Service = this.station.Service;
                record.StationId = this.station.Id;
                record.StationName = this.station.Name;
                record.Title = title;
                record.ProgramName = title;
                record.FileUrl = item.url;
                record.RecordingTime = DateTime.Now;
                record.Pfm = item.personalities;
                record.Size = "録音開始待ち";
                record.isTimeFree = false;

                // StartTime is set only when update is non-empty. DateTime.Parse uses the current
                // culture and throws on unparsable text, which the catch below handles.
                if (!String.IsNullOrEmpty(item.update))
                {
                    record.StartTime = DateTime.Parse(item.update);
                }

                mainWindow.RadioPage.RecordingPage.AddDownloadRec(record);
            }
            catch (Exception exception)
            {
                mainWindow.LinePlayer.Stop();
                Common.ErrorMessage.Show("ラジオ配信データが取得できませんでした。\n時間外の可能性や当ソフトウェアがインターネット通信が可能な状態かご確認ください。");
            }
        }

        private void FavRadioStationButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The flag flips only after the Add or Del call returns, so if that call throws,
                // the flag and colors keep their old state.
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
            catch (Exception exception)
            {
                Common.ErrorLogs.Write(exception, "Pages.Radio.Station.FavRadioStationButton_Click");
            }
        }

        private void PlayButton_Click(object sender, RoutedEventArgs e)
        {
            Button button = sender as Button;

            // An unexpected Tag type throws InvalidCastException here, and this handler does not
            // catch it.
            CyviMex.Radio.OnsenProgram item = (CyviMex.Radio.OnsenProgram)button.Tag;

            // Station name and title go on two lines: station "A" with title "B" gives "A" +
            // Environment.NewLine + "B".
            string name = this.station.Name + Environment.NewLine + item.title;

            Play(item.url, name);
        }

        private void RecordButton_Click(object sender, RoutedEventArgs e)
        {
            Button button = sender as Button;
            CyviMex.Radio.OnsenProgram item = (CyviMex.Radio.OnsenProgram)button.Tag;

            Rec(item);

            // The button is disabled and greyed even when Rec failed, because Rec catches its own
            // errors.
            button.IsEnabled = false;
            BrushConverter bc = new BrushConverter();
            button.Background = (Brush)bc.ConvertFrom("#FFDDDDDD");
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            this.isFavRadioStation = mainWindow.RadioPage.CheckFavRadioStation(station.Service, station.Area.Id, this.station.Id, this.station.Name, this.station.Image);
            FavRadioStationColor();

            // Not awaited, so loading finishes while the fetch is still running.
            SetOnsenProgramList();

            this.PageScrollViewer.Focus();

            Common.WebAnalytics.Send("Library/" + this.GetType().Name, mainWindow.physicalAddress);
        }
    }
}
