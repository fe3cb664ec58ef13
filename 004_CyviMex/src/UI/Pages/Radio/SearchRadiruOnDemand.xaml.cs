/*
 * Lists Radiru on-demand programs in two modes and lets the user filter them by channel, open one,
 * or mark the Radiru on-demand station as a favorite. The "new" search fetches one flat program
 * list. The "on air" search fetches programs grouped by broadcast date, builds a day button for
 * each group and loads the first day. Both modes end in ChangeRadiruOnDemandPrograms, which
 * filters radiruOnDemandProgramList by selectedCh and binds the result, so in on-air mode that
 * field holds only the chosen day's programs. Every mode switch clears the old results and resets
 * the channel filter to all before fetching.
 */
using Microsoft.Win32;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;

using HtmlAgilityPack;

using Microsoft.WindowsAPICodePack.Dialogs;

using CyviMex.Radio;
using CyviMex.Common;
using System.Web;

namespace CyviMex.UI.Pages.Radio
{
    /// <summary>
    /// Interaction logic for SearchRadiruOnDemand.xaml
    /// </summary>
    public partial class SearchRadiruOnDemand : Page
    {
        /// <summary>
        /// Resolved once when the page is constructed. The cast yields null if the application's
        /// main window is not a MainWindow, and all navigation, favorite and analytics calls go
        /// through it.
        /// </summary>
        private MainWindow mainWindow = Application.Current.MainWindow as MainWindow;
        /// <summary>
        /// Source for the channel filter. It holds the whole fetched list in new mode, or the
        /// current day's programs in on-air mode. Null means there is nothing to show.
        /// </summary>
        private List<RadiruOndemandProgram> radiruOnDemandProgramList;
        private List<RadiruOndemandOnAirProgram> radiruOnDemandOnAirProgramList;
        private List<SchedulDay> radiruProgramOnDemandDays = new List<SchedulDay>();
        /// <summary>
        /// Set by SelectChButton to "all", "n1", "n2" or "n3". Any value other than "all" is turned
        /// into a media code for filtering.
        /// </summary>
        private string selectedCh = "all";
        /// <summary>
        /// Replaced in the constructor. Its service, area id, id, name and image identify this
        /// page's station in every favorites call.
        /// </summary>
        private RadioStation station = new RadioStation();
        private bool isFavRadioStation;

        public SearchRadiruOnDemand()
        {
            InitializeComponent();
            InitializeStation();
        }

        private void InitializeStation()
        {
            station = RadiruOndemandStationInfo.get();
        }

        /// <summary>
        /// Empties both result lists and the day list, hides both list controls and resets the
        /// channel filter. Because radiruOnDemandProgramList is already null here, SelectChButton
        /// does not rebind anything.
        /// </summary>
        private void InitializeSearchResult()
        {
            radiruOnDemandProgramList = null;
            radiruOnDemandOnAirProgramList = null;
            radiruProgramOnDemandDays = new List<SchedulDay>();
            RadiruProgramOnDemandDays.ItemsSource = null;
            RadiruProgramOnDemandDays.Visibility = Visibility.Hidden;
            RadiruProgramOnDemandItems.ItemsSource = null;
            RadiruProgramOnDemandItems.Visibility = Visibility.Hidden;
            SelectChButton(ChAllButton);
        }

        #region ----- Search Packs -----

        /// <summary>
        /// Highlights the chosen mode button, clears earlier results, then fetches and shows that
        /// mode's list. The method is async void, so the click handlers and Page_Loaded return
        /// before the data arrives.
        /// </summary>
        private async void SelectSearchButton(Button selectedBtn)
        {
            var unSelectedStyle = FindResource("RadioButton") as Style;
            var selectedStyle = FindResource("RadioButtonSelected") as Style;

            SearchNewButton.Style = unSelectedStyle;
            SearchOnAireButton.Style = unSelectedStyle;
            
            selectedBtn.Style = selectedStyle;

            InitializeSearchResult();
            switch (selectedBtn.Name)
            {
                case "SearchNewButton":
                    await GetRadiruOnDemandProgramSchedule();
                    // A null list means there is nothing to show, so the items panel stays hidden.
                    if (radiruOnDemandProgramList != null) ChangeRadiruOnDemandPrograms();
                    break;

                case "SearchOnAireButton":
                    await GetRadiruOnDemandOnAirProgramSchedule();
                    SetRadiruOnDemandOnAirProgramList();
                    break;
            }
        }

        /// <summary>
        /// Restyles all four channel buttons as unselected, then gives the chosen one its selected
        /// style and records its channel id. If programs are already loaded, the item list is
        /// filtered again at once. A button whose name matches no case stays unselected and leaves
        /// selectedCh unchanged.
        /// </summary>
        private void SelectChButton(Button selectedBtn)
        {
            var unSelectedStyleAll = FindResource("RadioChAllButton") as Style;
            var selectedStyleAll = FindResource("RadioChAllButtonSelected") as Style;

            var unSelectedStyleN1 = FindResource("RadioChN1Button") as Style;
            var selectedStyleN1 = FindResource("RadioChN1ButtonSelected") as Style;

            var unSelectedStyleN2 = FindResource("RadioChN2Button") as Style;
            var selectedStyleN2 = FindResource("RadioChN2ButtonSelected") as Style;

            var unSelectedStyleFM = FindResource("RadioChFMButton") as Style;
            var selectedStyleFM = FindResource("RadioChFMButtonSelected") as Style;

            ChAllButton.Style = unSelectedStyleAll;
            ChN1Button.Style = unSelectedStyleN1;
            ChN2Button.Style = unSelectedStyleN2;
            ChFMButton.Style = unSelectedStyleFM;

            switch (selectedBtn.Name)
            {
                case "ChAllButton":
                    selectedBtn.Style = selectedStyleAll;
                    selectedCh = "all";
                    break;

                case "ChN1Button":
                    selectedBtn.Style = selectedStyleN1;
                    selectedCh = "n1";
                    break;

                case "ChN2Button":
                    selectedBtn.Style = selectedStyleN2;
                    selectedCh = "n2";
                    break;

                case "ChFMButton":
                    selectedBtn.Style = selectedStyleFM;
                    selectedCh = "n3";
                    break;
            }

            if (radiruOnDemandProgramList != null) ChangeRadiruOnDemandPrograms();
        }

        /// <summary>
        /// Builds one day entry per on-air group, in group order, removing every "放送" from
        /// onair_date. It then selects the first day and binds and shows the day buttons.
        /// </summary>
        private void SetRadiruOnDemandOnAirProgramList()
        {
            if (radiruOnDemandOnAirProgramList != null)
            {
                RadiruProgramOnDemandDays.Visibility = Visibility.Hidden;

                radiruProgramOnDemandDays.Clear();

                try
                {
                    foreach (RadiruOndemandOnAirProgram oap in radiruOnDemandOnAirProgramList)
                    {
                        var day = new SchedulDay();
                        day.daytext = oap.onair_date.Replace("放送", "");
                        day.selected = false;
                        radiruProgramOnDemandDays.Add(day);
                    }
                    // Selecting the first day loads its programs before the day list is bound. An
                    // empty group list makes the [0] index throw; the catch logs this and the day
                    // list stays hidden.
                    SelectRadiruOnDemandDay(radiruProgramOnDemandDays[0]);
                    RadiruProgramOnDemandDays.ItemsSource = radiruProgramOnDemandDays;                   
                    RadiruProgramOnDemandDays.Visibility = Visibility.Visible;
                }
                catch (Exception ex)
                {
                    ErrorLogs.Write(ex, "Pages.Radio.SetRadiruOnDemandOnAirProgramList");
                }
            }
        }

        /// <summary>
        /// For "all", the bound list is radiruOnDemandProgramList itself. Otherwise the channel id
        /// is turned into a media code, and each program whose media_code contains it is kept in
        /// order. For example, the FM button sets "n3", so only programs whose media_code contains
        /// the code returned for "n3" are listed.
        /// </summary>
        private void ChangeRadiruOnDemandPrograms()
        {
            if (radiruOnDemandProgramList != null)
            {
                List<RadiruOndemandProgram> selectedPrograms = new List<RadiruOndemandProgram>();

                if (selectedCh == "all")
                {
                    selectedPrograms = radiruOnDemandProgramList;
                }
                else
                {
                    string selectedMediaCode = CyviMex.Radio.RadiruChannel.GetMediaCodeFromId(selectedCh);
                    foreach (RadiruOndemandProgram ondemand in radiruOnDemandProgramList)
                    {
                        if (ondemand.media_code.Contains(selectedMediaCode))
                        {
                            selectedPrograms.Add(ondemand);
                        }
                    }
                }

                RadiruProgramOnDemandItems.ItemsSource = selectedPrograms;
                // Refreshes the day list as well, so the day buttons re-read the selected flags
                // that SelectRadiruOnDemandDay just changed.
                RadiruProgramOnDemandDays.Items.Refresh();
                RadiruProgramOnDemandItems.Visibility = Visibility.Visible;

            }

        }

        /// <summary>
        /// Collects, in group order, the programs of every on-air group whose onair_date contains
        /// the day's text, and makes that collection the new source for the channel filter. Since
        /// daytext is onair_date with "放送" removed, a group always matches its own day entry.
        /// </summary>
        private void ChangeRadiruOnDemandOnAirPrograms(SchedulDay schedulDay)
        {

            if (schedulDay != null)
            {
                List<RadiruOndemandProgram> selectedPrograms = new List<RadiruOndemandProgram>();

                foreach (RadiruOndemandOnAirProgram oap in radiruOnDemandOnAirProgramList)
                {
                    if (oap.onair_date.Contains(schedulDay.daytext))
                    {
                        foreach (RadiruOndemandProgram ondemand in oap.RadiruOndemandPrograms)
                        {
                            selectedPrograms.Add(ondemand);
                        }
                    }
                }

                radiruOnDemandProgramList = selectedPrograms;


                ChangeRadiruOnDemandPrograms();

            }

        }

        #endregion
        #region ----- UI Events -----
        /// <summary>
        /// The clicked panel's Tag carries the program, which is passed to the radio page to open
        /// the "programradiruondemand" sub-page.
        /// </summary>
        private async void RadiruProgramOnDemandItem_MouseLeftDown(object sender, MouseButtonEventArgs e)
        {
            var my = (StackPanel)sender;
            var item = my.Tag as RadiruOndemandProgram;

            await mainWindow.RadioPage.NavigateSubPage("programradiruondemand", item);
        }

        private void SearchNewButton_Click(object sender, RoutedEventArgs e)
        {
            Button selectedButton = (sender as Button);
            SelectSearchButton(selectedButton);

        }

        private void SearchOnAireButton_Click(object sender, RoutedEventArgs e)
        {
            Button selectedButton = (sender as Button);
            SelectSearchButton(selectedButton);

        }

        private void ChButton_Click(object sender, RoutedEventArgs e)
        {
            Button selectedButton = (sender as Button);
            SelectChButton(selectedButton);
        }

        /// <summary>
        /// Marks as selected each entry whose text contains the chosen day's text and clears the
        /// rest. It then loads that day's programs into the item list.
        /// </summary>
        private void SelectRadiruOnDemandDay(SchedulDay schedulDay)
        {
            foreach (SchedulDay sch in radiruProgramOnDemandDays)
            {
                sch.selected = false;
                if (sch.daytext.Contains(schedulDay.daytext))
                {
                    sch.selected = true;
                }
            }
            ChangeRadiruOnDemandOnAirPrograms(schedulDay);
        }


        private async Task GetRadiruOnDemandProgramSchedule()
        {
            RadiruInfo radiruInfo = new RadiruInfo();
            radiruOnDemandProgramList = new List<RadiruOndemandProgram>();
            // The list allocated just above is replaced as soon as this await completes.
            radiruOnDemandProgramList = await radiruInfo.getOndemandProgramInfoSyncTask();
        }

        private async Task GetRadiruOnDemandOnAirProgramSchedule()
        {
            RadiruInfo radiruInfo = new RadiruInfo();
            radiruOnDemandOnAirProgramList = new List<RadiruOndemandOnAirProgram>();
            radiruOnDemandOnAirProgramList = await radiruInfo.getOndemandOnAirProgramInfoSyncTask();
        }

        /// <summary>
        /// The day button's Tag carries its SchedulDay. Any failure while selecting it is logged
        /// and otherwise ignored.
        /// </summary>
        private void RadiruProgramOnDemandDaysButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                SchedulDay item = (SchedulDay)(sender as Button).Tag;

                SelectRadiruOnDemandDay(item);
            }
            catch (Exception ex)
            {
                ErrorLogs.Write(ex, "Pages.Radio.Station.RadiruProgramOnDemandDaysButton_Click");
            }

        }

        /// <summary>
        /// When registered, the button gets the theme color with white text; when not registered,
        /// it is white with theme-colored text. The theme color string from settings is parsed on
        /// each call.
        /// </summary>
        private void FavRadioStationColor()
        {
            if (isFavRadioStation)
            {
                FavRadioStationButton.Background = new SolidColorBrush((Color)(ColorConverter.ConvertFromString(Properties.Settings.Default.ThemeBackgroundColorRadio)));
                FavRadioStationTextBlock.Foreground = new SolidColorBrush(Colors.White);
                FavRadioStationTextBlock.Text = "★ マイラジオ済";
            }
            else
            {
                FavRadioStationButton.Background = new SolidColorBrush((Color)(ColorConverter.ConvertFromString("#FFFFFF")));
                FavRadioStationTextBlock.Foreground = new SolidColorBrush((Color)(ColorConverter.ConvertFromString(Properties.Settings.Default.ThemeBackgroundColorRadio)));
                FavRadioStationTextBlock.Text = "★ マイラジオ登録";
            }
        }
        /// <summary>
        /// The favorite flag flips only after the add or delete call returns. If that call throws,
        /// the flag and the button's look stay as they were and the error is logged.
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

        /// <summary>
        /// Reads the current favorite state before painting the button. It then starts the
        /// new-program search without awaiting it, focuses the scroll viewer, and reports the view
        /// as "Library/" plus the page class name.
        /// </summary>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            isFavRadioStation = mainWindow.RadioPage.CheckFavRadioStation(station.Service, station.Area.Id, station.Id, station.Name, station.Image);
            FavRadioStationColor();

            SelectSearchButton(SearchNewButton);
            PageScrollViewer.Focus();
            WebAnalytics.Send("Library/" + this.GetType().Name,  mainWindow.physicalAddress);
        }
    }
    #endregion
}
