/*
 * Loads the on-demand program list of one station through RadiruInfo, shows it, and opens a sub
 * page when a program is clicked. Page_Loaded first reads the favorite state, then calls
 * SelectSearchButton, which clears the results, awaits the fetch and shows the list. A second path
 * works by day. SetRadiruOnDemandOnAirProgramList needs radiruOnDemandOnAirProgramList already
 * filled by GetRadiruOnDemandOnAirProgramSchedule; it turns each on-air group into a SchedulDay
 * button and selects the first one. Selecting a day marks the matching entries and rebuilds
 * radiruOnDemandProgramList from the groups whose onair_date contains that day's text. Both paths
 * share radiruOnDemandProgramList as the list on display.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Input;

namespace CyviMex.UI.Pages.Radio
{
    /// <summary>
    /// SearchRadiruOnDemandGogaku.xaml の相互作用ロジック
    /// </summary>
    public partial class SearchRadiruOnDemandGogaku : System.Windows.Controls.Page
    {
        /// <summary>
        /// Resolved once with an as-cast; every handler dereferences it without a null check.
        /// </summary>
        MainWindow mainWindow = System.Windows.Application.Current.MainWindow as MainWindow;

        /// <summary>
        /// The list on display. The fetch fills it, and the day filter replaces it.
        /// </summary>
        private List<CyviMex.Radio.RadiruOndemandProgram> radiruOnDemandProgramList;
        /// <summary>
        /// On-air groups, each with an onair_date text and its programs. It feeds both the day
        /// buttons and the day filter.
        /// </summary>
        private List<CyviMex.Radio.RadiruOndemandOnAirProgram> radiruOnDemandOnAirProgramList;

        /// <summary>
        /// Bound to the day buttons; each entry's selected flag marks the chosen day.
        /// </summary>
        private List<SchedulDay> radiruProgramOnDemandDays = new List<SchedulDay>();

        private CyviMex.Radio.RadioStation station = new CyviMex.Radio.RadioStation();

        private bool isFavRadioStation = false;

        public SearchRadiruOnDemandGogaku()
        {
            InitializeComponent();

            InitializeStation();
        }

        private void InitializeStation()
        {
            this.station = CyviMex.Radio.RadiruOndemandGogakuStationInfo.get();
        }

        /// <summary>
        /// Drops the data and collapses both lists so a new search starts empty. The day list gets
        /// a new instance instead of being cleared.
        /// </summary>
        private void InitializeSearchResult()
        {
            this.radiruOnDemandProgramList = null;
            this.radiruOnDemandOnAirProgramList = null;
            this.radiruProgramOnDemandDays = new List<SchedulDay>();

            this.RadiruProgramOnDemandDays.ItemsSource = null;
            this.RadiruProgramOnDemandDays.Visibility = Visibility.Collapsed;
            this.RadiruProgramOnDemandItems.ItemsSource = null;
            this.RadiruProgramOnDemandItems.Visibility = Visibility.Collapsed;

        }

        /// <summary>
        /// Order matters: reset, await the fetch, then show. A null result keeps the list hidden.
        /// Because the method is async void, exceptions from the fetch are not caught here.
        /// </summary>
        private async void SelectSearchButton()
        {
            InitializeSearchResult();
            await GetRadiruOnDemandProgramSchedule();

            if (radiruOnDemandProgramList != null)
            {
                ChangeRadiruOnDemandPrograms();
            }
        }

        /// <summary>
        /// Shows the current list again when one exists.
        /// </summary>
        private void SelectChButton(Button selectedBtn)
        {
            var radioChAllButton = this.FindResource("RadioChAllButton") as Style;
            var radioChAllButtonSelected = this.FindResource("RadioChAllButtonSelected") as Style;

            if (radiruOnDemandProgramList != null)
            {
                ChangeRadiruOnDemandPrograms();
            }
        }

        /// <summary>
        /// Does nothing while the on-air list is null.
        /// </summary>
        private void SetRadiruOnDemandOnAirProgramList()
        {
            if (radiruOnDemandOnAirProgramList != null)
            {
                RadiruProgramOnDemandDays.Visibility = Visibility.Collapsed;
                radiruProgramOnDemandDays.Clear();

                try
                {
                    foreach (CyviMex.Radio.RadiruOndemandOnAirProgram RadiruOndemandOnAirProgram in radiruOnDemandOnAirProgramList)
                    {
                        SchedulDay schedulDay = new SchedulDay();

                        // The label is onair_date with that word removed, so "X放送" becomes "X".
                        schedulDay.daytext = RadiruOndemandOnAirProgram.onair_date.Replace("放送", "");
                        schedulDay.selected = false;
                        radiruProgramOnDemandDays.Add(schedulDay);
                    }

                    //初期曜日を選択
                    this.SelectRadiruOnDemandDay(radiruProgramOnDemandDays[0]);


                    // Binding happens after the first day is selected, so that button renders as
                    // selected. An empty group list makes the [0] index throw; that is logged and
                    // the day buttons stay hidden.
                    RadiruProgramOnDemandDays.ItemsSource = radiruProgramOnDemandDays;
                    RadiruProgramOnDemandDays.Visibility = Visibility.Visible;

                }
                catch (Exception exception)
                {
                    Common.ErrorLogs.Write(exception, "Pages.Radio.SetRadiruOnDemandOnAirProgramList");
                }
            }
        }

        private void ChangeRadiruOnDemandPrograms()
        {
            if (radiruOnDemandProgramList != null)
            {
                List<CyviMex.Radio.RadiruOndemandProgram> items = new List<CyviMex.Radio.RadiruOndemandProgram>();

                // The empty list created above is thrown away. ItemsSource gets the same reference
                // as the field.
                items = radiruOnDemandProgramList;

                RadiruProgramOnDemandItems.ItemsSource = items;

                // Refreshes the day buttons so that changed selected flags are redrawn.
                RadiruProgramOnDemandDays.Items.Refresh();

                RadiruProgramOnDemandItems.Visibility = Visibility.Visible;

            }
        }

        /// <summary>
        /// Collects, in group order, the programs of every group whose onair_date contains the day
        /// text. Matching is by substring, so day "1日" also matches "11日放送". A null on-air list
        /// throws here.
        /// </summary>
        private void ChangeRadiruOnDemandOnAirPrograms(SchedulDay schedulDay)
        {
            if (schedulDay != null)
            {
                List<CyviMex.Radio.RadiruOndemandProgram> items = new List<CyviMex.Radio.RadiruOndemandProgram>();

                foreach (CyviMex.Radio.RadiruOndemandOnAirProgram RadiruOndemandOnAirProgram in radiruOnDemandOnAirProgramList)
                {

                    if (RadiruOndemandOnAirProgram.onair_date.Contains(schedulDay.daytext))
                    {
                        foreach (CyviMex.Radio.RadiruOndemandProgram items_program in RadiruOndemandOnAirProgram.RadiruOndemandPrograms)
                        {
                            items.Add(items_program);
                        }

                    }
                }

                // This overwrites the fetched list; the unfiltered list comes back only on the
                // next fetch.
                radiruOnDemandProgramList = items;

                ChangeRadiruOnDemandPrograms();
            }
        }


        /// <summary>
        /// Clears every flag, then sets the flag on each entry whose text contains the chosen text,
        /// so more than one entry can end up selected.
        /// </summary>
        private void SelectRadiruOnDemandDay(SchedulDay schedulDay)
        {
            foreach (SchedulDay itemschedulDay in radiruProgramOnDemandDays)
            {
                itemschedulDay.selected = false;

                if (itemschedulDay.daytext.Contains(schedulDay.daytext))
                {
                    itemschedulDay.selected = true;
                }
            }
            ChangeRadiruOnDemandOnAirPrograms(schedulDay);
        }


        /// <summary>
        /// The field is set to an empty list before the await and then to the result, which may be
        /// null; callers check for null before displaying it.
        /// </summary>
        private async Task GetRadiruOnDemandProgramSchedule()
        {
            var syncTask = new CyviMex.Radio.RadiruInfo();
            radiruOnDemandProgramList = new List<CyviMex.Radio.RadiruOndemandProgram>();
            var GetradiruOnDemandProgramList = await syncTask.getOndemandGogakuProgramInfoSyncTask();

            radiruOnDemandProgramList = GetradiruOnDemandProgramList;
        }

        private async Task GetRadiruOnDemandOnAirProgramSchedule()
        {
            var syncTask = new CyviMex.Radio.RadiruInfo();
            radiruOnDemandOnAirProgramList = new List<CyviMex.Radio.RadiruOndemandOnAirProgram>();
            // Same pattern as the program fetch, but for the on-air groups.
            var GetRadiruOnDemandOnAirProgramList = await syncTask.getOndemandOnAirProgramInfoSyncTask();

            radiruOnDemandOnAirProgramList = GetRadiruOnDemandOnAirProgramList;
        }


        private void RadiruProgramOnDemandDaysButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Button button = sender as Button;
                // Tag holds the SchedulDay bound to the button; a failed cast is logged.
                SchedulDay schedulDay = (SchedulDay)button.Tag;

                SelectRadiruOnDemandDay(schedulDay);
            }
            catch (Exception exception)
            {
                Common.ErrorLogs.Write(exception, "Pages.Radio.Station.RadiruProgramOnDemandDaysButton_Click");
            }
        }

        private async void RadiruProgramOnDemandItem_MouseLeftDown(object sender, MouseButtonEventArgs e)
        {
            StackPanel stackPanel = sender as StackPanel;

            // The as-cast leaves selectItem null when Tag is not a program, and the null is still
            // passed to navigation.
            CyviMex.Radio.RadiruOndemandProgram selectItem = stackPanel.Tag as CyviMex.Radio.RadiruOndemandProgram;

            await mainWindow.RadioPage.NavigateSubPage("programradiruondemand", selectItem);
        }

        private void ChButton_Click(object sender, RoutedEventArgs e)
        {
            Button button = sender as Button;

            SelectChButton(button);
        }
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

        private void FavRadioStationButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The flag flips only after the Add or Del call returns; if the call throws, it is
                // logged and the colors stay as they were.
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

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            this.isFavRadioStation = mainWindow.RadioPage.CheckFavRadioStation(station.Service, station.Area.Id, this.station.Id, this.station.Name, this.station.Image);
            FavRadioStationColor();

            // Not awaited, so the focus and analytics calls below run while the fetch is still
            // pending.
            SelectSearchButton();

            this.PageScrollViewer.Focus();

            // The analytics path is "Radio/" followed by the page's runtime type name.
            Common.WebAnalytics.Send("Radio/" + this.GetType().Name, mainWindow.physicalAddress);
        }
    }
}
