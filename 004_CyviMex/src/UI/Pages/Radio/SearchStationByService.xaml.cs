/*
 * Lets the user pick a radio service, then an area, then a station, and also holds small helper
 * types for schedule display and mouse-wheel forwarding. SetAreaList runs either from
 * SetSelectedInfos or from the service radio buttons, and fills List_area for one service.
 * Selecting an area sets selectedArea and calls SetStationList, which hands off to a per-service
 * builder; each builder fills the shared stations collection and binds it to StationItems. The
 * jcba and communityfm station lists are fetched once during the area step and only filtered by
 * area name during the station step. preSelectedStation, parsed from a dotted
 * "service.area.station" string, can pick the radiko area, open the matching station sub-page and
 * start playback when preAction is "play".
 */
using CyviMex.Common;
using CyviMex.Radio;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace CyviMex.UI.Pages.Radio
{
    /// <summary>
    /// Plain holder of a title and a date/time text, both kept as strings rather than parsed
    /// values.
    /// </summary>
    public class SchedulListItem
    {
        public string Title { get; set; }
        public string DateTime { get; set; }
    }

    /// <summary>
    /// Only selected and isToday raise PropertyChanged, so bound views refresh when those two
    /// change; changing day or daytext after binding does not notify the view.
    /// </summary>
    public class SchedulDay : System.ComponentModel.INotifyPropertyChanged
    {
        public System.DateTime day { get; set; }
        public string daytext { get; set; }
        /// <summary>
        /// Backing storage for selected; writes must go through the public property so that the
        /// change notification is raised.
        /// </summary>
        private bool _selected { get; set; }
        public bool selected {
            get { return _selected; }
            set
            {
                _selected = value;
                this.OnPropertyChanged("selected");
            }
        }
        private bool _isToday { get; set; }
        public bool isToday {
            get { return _isToday; }
            set
            {
                _isToday = value;
                this.OnPropertyChanged("isToday");
            }
        }
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The name passed in must match the public property name exactly ("selected", "isToday"),
        /// or WPF bindings won't pick up the change; the null check skips raising when nothing is
        /// subscribed.
        /// </summary>
        protected virtual void OnPropertyChanged(string name)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(name));
            }
        }
    }

    /// <summary>
    /// Groups radio programs under one datetime; the program list is created with the object, so it
    /// starts empty rather than null.
    /// </summary>
    public class RadioProgramList
    {
        public System.DateTime datetime { get; set; }
        public List<RadioProgram> program = new List<RadioProgram>();
    }

    /// <summary>
    /// Behavior for System.Windows.Interactivity that stops an element from consuming mouse-wheel
    /// scrolling by re-raising the wheel on its visual parent, so an enclosing scroll container
    /// scrolls instead.
    /// </summary>
    public sealed class IgnoreMouseWheelBehavior : System.Windows.Interactivity.Behavior<UIElement>
    {
        protected override void OnAttached()
        {
            base.OnAttached();
            // Subscribing on attach and unsubscribing in OnDetaching keeps the handler tied to
            // exactly the time the behavior is attached.
            AssociatedObject.PreviewMouseWheel += AssociatedObject_PreviewMouseWheel;
        }

        protected override void OnDetaching()
        {
            AssociatedObject.PreviewMouseWheel -= AssociatedObject_PreviewMouseWheel;
            base.OnDetaching();
        }

        /// <summary>
        /// Static handler; sender is the element the behavior is attached to.
        /// </summary>
        static void AssociatedObject_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            var mouseWheelEventArg = e as MouseWheelEventArgs;
            if (mouseWheelEventArg == null)
                return;

            var ctrl = sender as System.Windows.DependencyObject;
            if (ctrl == null)
                return;

            // When the visual parent is not a UIElement (or is null at the top of the tree),
            // nothing is forwarded and the element handles the wheel as usual.
            var parent = System.Windows.Media.VisualTreeHelper.GetParent(ctrl);
            if (parent is UIElement)
            {
                // The new args copy the device, timestamp and delta, and use the bubbling
                // MouseWheelEvent rather than the preview event, so the parent and its ancestors
                // handle it like an ordinary wheel turn.
                var parentEventArg = new MouseWheelEventArgs(
                    mouseWheelEventArg.MouseDevice,
                    mouseWheelEventArg.Timestamp,
                    mouseWheelEventArg.Delta);
                parentEventArg.RoutedEvent = UIElement.MouseWheelEvent;

                (parent as UIElement).RaiseEvent(parentEventArg);
                // Marking the preview event handled keeps the original wheel from reaching the
                // element's own scrolling.
                e.Handled = true;
            }
        }
    }

    /// <summary>
    /// SearchStationByService.xaml の相互作用ロジック
    /// </summary>
    public partial class SearchStationByService : Page
    {
        /// <summary>
        /// This is set from the area list's selection, or directly by single-area services. Station
        /// loading is skipped while it is null.
        /// </summary>
        public CyviMex.Radio.ListAreaInfo selectedArea { get; set; }
        /// <summary>
        /// Service key such as "radiko" or "radiru"; while empty, SetStationList loads nothing.
        /// </summary>
        public string selectedService { get; set; } = "";
        /// <summary>
        /// Taken from Application.Current.MainWindow when the page is created; used for favorite
        /// checks, sub-page navigation, the shared allStation cache and settings navigation.
        /// </summary>
        MainWindow mainWindow = Application.Current.MainWindow as MainWindow;
        /// <summary>
        /// Action requested with a preselected station; "play" makes the radiko station listing
        /// start playback after it opens the matching station.
        /// </summary>
        public string preAction;
        /// <summary>
        /// Holds up to three keys, "service", "area" and "station", filled by SetSelectedInfos from
        /// the dotted station string.
        /// </summary>
        public Dictionary<string, string> preSelectedStation = new Dictionary<string, string>();
        /// <summary>
        /// Collection currently bound to StationItems; each builder replaces it with a new one.
        /// </summary>
        private CyviMex.Radio.StationCollection stations;
        /// <summary>
        /// Cached during the jcba area step and filtered by area name in SetStationListJcba; until
        /// the fetch finishes it is null and the jcba station step does nothing.
        /// </summary>
        private List<JcbaStasionInfo> JsbaStationList;
        /// <summary>
        /// Cached during the communityfm area step; stays null until the fetch completes, and
        /// SetStationListCommunityFM checks for that.
        /// </summary>
        private List<CommunityFMStasionInfo> communityFMStationList;

        public SearchStationByService()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Splits stationstr on dots: "radiko.X.Y" gives service "radiko", area "X" and station
        /// "Y", while "radiru" alone gives only a service. Any exception, such as a null
        /// stationstr, is logged, and preAction is still stored afterwards.
        /// </summary>
        public void SetSelectedInfos(string stationstr,string action = null)
        {
            try
            {
                // A new dictionary on each call keeps area and station keys from an earlier call
                // from carrying over.
                this.preSelectedStation = new Dictionary<string, string>();
                string[] values = stationstr.Split('.');

                if (values[0] != null)
                {
                    this.preSelectedStation.Add("service", values[0].ToString());
                }
                if (values.Length >= 2) 
                { 
                    this.preSelectedStation.Add("area", values[1].ToString());
                }
                if (values.Length >= 3)
                {
                    this.preSelectedStation.Add("station", values[2].ToString());
                }
                // A leading empty segment (for example ".X") leaves the service empty and skips
                // loading areas.
                if (!string.IsNullOrEmpty(this.preSelectedStation["service"]))
                {
                    SetAreaList(this.preSelectedStation["service"]);
                }
            }
            catch(Exception e)
            {
                ErrorLogs.Write(e, this.GetType().FullName + ".SetSelectedInfos");
            }
            
            // Stored for SetStationListRadiko, which reads it when it reaches the preselected
            // station.
            this.preAction = action;
        }

        #region Loading
        /// <summary>
        /// async void, so callers don't wait for it. It puts the page back into the area-selection
        /// state and clears List_area; clearing raises SelectionChanged with no selected item,
        /// which the handler ignores. selectedService is set first because the later selection
        /// changes call SetStationList, which dispatches on it.
        /// </summary>
        private async void SetAreaList(string service)
        {
            this.selectedService = service;
            this.List_area.Visibility = Visibility.Hidden;
            this.Loading_area.Visibility = Visibility.Visible;
            this.AreaSelect.Visibility = Visibility.Visible;
            this.StationSelect.Visibility = Visibility.Hidden;
            this.radikoPremium.Visibility = Visibility.Hidden;
            this.StatonSearchPanel.Visibility = Visibility.Hidden;
            this.List_area.Items.Clear();
            // The "shoutcast" case and any unknown key leave the area list empty.
            switch (this.selectedService)
            {
                case "radiko":
                    await SetRadikoArea();
                    break;
                case "radiru":
                    SetRadiruArea();
                    break;
                case "jcba":
                    SetListenJcbaArea();
                    break;
                case "communityfm":
                    await SetListenCommunityFMArea();
                    break;
                case "listenradio":
                    SetListenRadioArea();
                    break;
                case "nhkgogaku":
                    SetNhkGogakuArea();
                    break;
                case "others":
                    SetOthersArea();
                    break;
                case "csra":
                    SetCsraArea();
                    break;
                case "shoutcast":

                    break;
			}
			// Runs once the switch returns; the jcba and csra setups are async void and not
			// awaited, so for them the list is shown before its items arrive.
			this.List_area.Visibility = Visibility.Visible;
			this.Loading_area.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Always adds the area returned by getRadikoAriaInfo first and preselects it. When premium
        /// credentials are stored and login succeeds, every other area is added and the station
        /// search is shown; otherwise the premium prompt is shown instead.
        /// </summary>
        private async Task SetRadikoArea()
        {
            //エリア選択
            try
            {
                RadikoInfo radikom = new RadikoInfo();
                CyviMex.Radio.ListAreaInfo area = await radikom.getRadikoAriaInfo();
                this.List_area.DisplayMemberPath = "Name";
                CyviMex.Radio.ListAreaInfo selectedItem = area;
                this.List_area.Items.Add(area);
                // Both the stored email and the stored password must be non-empty to attempt the
                // premium login.
                if (!string.IsNullOrEmpty(CyviMex.Properties.Settings.Default.radikoEmail) && !string.IsNullOrEmpty(CyviMex.Properties.Settings.Default.radikoPass))
                {
                    // The stored password is decrypted before Login is called; Login returns a
                    // bool synchronously.
                    if (radikom.Login(CyviMex.Properties.Settings.Default.radikoEmail, 
                        EncryptDecryptString.DecryptString(CyviMex.Properties.Settings.Default.radikoPass, "CyviMex.radikopass")))
                    {
                        List<ListAreaInfo> allArea = radikom.getRadikoAllAriaInfo();
                        foreach (var arr in allArea)
                        {
                            // The default area was already added first, so it is skipped here to
                            // avoid listing it twice.
                            if (arr.Id != area.Id)
                            {
                                this.List_area.Items.Add(arr);
                                // The preselected area is only matched against the premium list;
                                // without premium the default area stays selected.
                                if (this.preSelectedStation.ContainsKey("area") && arr.Id == this.preSelectedStation["area"])
                                {
                                    selectedItem = arr;
                                }
                            }
                        }
                        this.radikoPremium.Visibility = Visibility.Hidden;
                        this.StatonSearchPanel.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        ErrorMessage.Show("radiko.jpプレミアムアカウントのログインに失敗しました。\n" +
                            "ラジオ設定にてプレミアムアカウント情報の入力内容に誤りがないかご確認ください。");
                        this.radikoPremium.Visibility = Visibility.Visible;
                        this.StatonSearchPanel.Visibility = Visibility.Hidden;
                    }
                }
                else
                {
                    this.radikoPremium.Visibility = Visibility.Visible;
                    this.StatonSearchPanel.Visibility = Visibility.Hidden;
                }
                // Setting the selection once, at the end, raises List_area_SelectionChanged a
                // single time, which loads stations for the final choice.
                this.List_area.SelectedItem = selectedItem;
            }
            catch (Exception e)
            {
                // Any failure while fetching or logging in ends here with a connectivity message;
                // items added before the failure stay in the list.
                ErrorMessage.Show("radiko.jpのエリア情報が取得できませんでした。\n" +
                    "当ソフトウェアがインターネット通信が可能な状態かご確認ください。");
            }
        }

        /// <summary>
        /// Fetches the areas synchronously, adds each one, then selects the first; that selection
        /// loads its stations through SelectionChanged.
        /// </summary>
        private void SetRadiruArea()
        {
            //エリア選択
            RadiruInfo radiru = new RadiruInfo();
            List<ListAreaInfo> area = radiru.getRadiruAriaInfo();
            this.List_area.DisplayMemberPath = "Name";
            foreach (var arr in area)
            {
                this.List_area.Items.Add(arr);
            };
            this.List_area.SelectedIndex = 0;
        }

        /// <summary>
        /// Builds the area list from the fetched station list in order of first appearance,
        /// skipping blank area names; stations with areas A, B, A and "" give the areas A and B.
        /// Each area uses its name as both id and name, which SetStationListJcba relies on when it
        /// compares by Name.
        /// </summary>
        private async void SetListenJcbaArea()
        {
            Jcba jcbam = new Jcba();
            JsbaStationList = await jcbam.getStationInfosyncTask();

            this.List_area.DisplayMemberPath = "Name";

            List<string> areaList = new List<string>();
            this.List_area.Items.Clear();
            foreach (var station in JsbaStationList)
            {
                if (!areaList.Contains(station.Area) && station.Area != "")
                {
                    areaList.Add(station.Area);
                    ListAreaInfo ar = new ListAreaInfo(station.Area, station.Area);
                    this.List_area.Items.Add(ar);
                }
            }
            this.List_area.SelectedIndex = 0;
            return;
        }

        /// <summary>
        /// The station list is fetched and cached first, but the areas are the fixed prefecture
        /// list from Prefectures.Get(), so an area can end up with no stations. SetAreaList awaits
        /// this method, so the loading indicator stays up until the list is filled.
        /// </summary>
        private async Task SetListenCommunityFMArea()
        {
            CommunityFM communityFM = new CommunityFM();
            this.communityFMStationList = await communityFM.GetStationInfosyncTask();
            this.List_area.DisplayMemberPath = "Name";
            this.List_area.Items.Clear();
            foreach (string ar in Prefectures.Get())
            {
                ListAreaInfo area = new ListAreaInfo(ar, ar);
                this.List_area.Items.Add(area);
            }
            this.List_area.SelectedIndex = 0;
        }

        /// <summary>
        /// Uses a single pseudo-area with id "99999". SelectedIndex is set while the list is still
        /// empty, so selectedArea is assigned and the station load is started directly.
        /// </summary>
        private void SetListenRadioArea()
        {
            //エリア選択
            this.List_area.DisplayMemberPath = "Name";
            this.List_area.SelectedIndex = 0;

            ListAreaInfo lai = new ListAreaInfo("99999", "すべてのチャンネル");
            this.List_area.Items.Add(lai);
            this.selectedArea = lai;
            SetStationList();
        }

        /// <summary>
        /// Single pseudo-area with id "0"; like the listenradio setup, it sets selectedArea itself
        /// and calls SetStationList directly.
        /// </summary>
        private void SetNhkGogakuArea()
        {
            //エリア選択
            this.List_area.DisplayMemberPath = "Name";
            this.List_area.SelectedIndex = 0;

            ListAreaInfo lai = new ListAreaInfo("0", "すべて");
            this.List_area.Items.Add(lai);
            this.selectedArea = lai;
            SetStationList();
        }

        /// <summary>
        /// Same single-area pattern with id "0", here for the "others" service.
        /// </summary>
        private void SetOthersArea()
        {
            //エリア選択
            this.List_area.DisplayMemberPath = "Name";
            this.List_area.SelectedIndex = 0;

            ListAreaInfo lai = new ListAreaInfo("0", "すべて");
            this.List_area.Items.Add(lai);
            this.selectedArea = lai;
            SetStationList();
        }

        /// <summary>
        /// async void and not awaited by SetAreaList. The areas come from Csra.getAriaInfo; a
        /// failure shows a connectivity message and leaves the list empty.
        /// </summary>
        private async void SetCsraArea()
        {
            //エリア選択
            try
            {
                Csra csram = new Csra();
                List<ListAreaInfo> area = await csram.getAriaInfo();
                this.List_area.DisplayMemberPath = "Name";
                this.List_area.SelectedIndex = 0;
                foreach (var arr in area)
                {
                    this.List_area.Items.Add(arr);
                }
            }
            catch (Exception e)
            {
                ErrorMessage.Show("エリア情報が取得できませんでした。\n" +
                       "当ソフトウェアがインターネット通信が可能な状態かご確認ください。");
            }
        }


        /// <summary>
        /// Shows the station panel with its loading indicator, clears the previous collection and
        /// hands off by service. The radiko, listenradio and nhkgogaku builders are async void, so
        /// the indicator is hidden when they hand back control, and they bind their results later.
        /// </summary>
        private void SetStationList()
        {
            this.StationItems.Visibility = Visibility.Hidden;
            this.Loading_station.Visibility = Visibility.Visible;
            this.StationSelect.Visibility = Visibility.Visible;
            if (this.stations != null) { 
                this.stations.Clear();
            }
            // Both a service and an area are required; while the area list is still loading,
            // selectedArea may be null and nothing is listed.
            if (!string.IsNullOrEmpty(selectedService) && this.selectedArea != null)
            {
                switch (selectedService)
                {
                    case "radiko":
                        SetStationListRadiko();
                        break;
                    case "radiru":
                        SetStationListRadiru();
                        break;
                    case "jcba":
                        SetStationListJcba();
                        break;
                    case "communityfm":
                        SetStationListCommunityFM();
                        break;
                    case "listenradio":
                        SetStationListListenRadio();
                        break;
                    case "nhkgogaku":
                        SetStationListNhkGogaku();
                        break;
                    case "others":
                        SetStationOthers();
                        break;
                }
            }
            this.StationItems.Visibility = Visibility.Visible;
            this.Loading_station.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Reads the station data as parallel arrays (ID, Name, Image, AreaFree) indexed by the
        /// same i. Outside the default area, only stations whose AreaFree is not "0" are listed. A
        /// station matching the preselected id opens its sub-page with preAction during the loop,
        /// before the list is bound.
        /// </summary>
        private async void SetStationListRadiko()
        {
            try
            {
                RadikoInfo radikom = new RadikoInfo();
                RadikoStationInfo radiko = await radikom.getRadikoStationInfo(selectedArea.Id);
                this.stations = new StationCollection();
                ListAreaInfo defaultArea = await radikom.getRadikoAriaInfo();
                for (int i = 0; i < radiko.ID.Length; i++)
                {
                    //departednのものをスキップする
                    if (defaultArea.Id != selectedArea.Id && radiko.AreaFree[i].ToString() == "0")
                    {
                        continue;
                    }
                    RadioStation station = new RadioStation();
                    RadioStationArea area = new RadioStationArea();
                    station.Id = radiko.ID[i].ToString();
                    station.Service = radiko.Service.ToString();
                    station.Name = radiko.Name[i].ToString();
                    station.Image = radiko.Image[i].ToString();
                    area.Id = selectedArea.Id;
                    area.Name = selectedArea.Name;
                    station.Area = area;
                    // Each station's fav flag comes from RadioPage, keyed by service, area id,
                    // station id, name and image.
                    station.fav = mainWindow.RadioPage.CheckFavRadioStation(station.Service, station.Area.Id, station.Id, station.Name, station.Image);
                    this.stations.Add(station);
                    //エリアと放送局が保存済みで、かつその番組であれば
                    if (this.preSelectedStation.ContainsKey("station") && station.Id == this.preSelectedStation["station"])
                    {
                        await mainWindow.RadioPage.NavigateSubPage("Station", station, this.preAction);
                        if (!string.IsNullOrEmpty(this.preAction) && this.preAction == "play")
                        {
                            mainWindow.RadioPage.StationPage.PlayRadio();
                        }
                    }
                }
                // The collection is bound only after the whole loop, including any preselected
                // navigation, has finished.
                this.StationItems.DataContext = this.stations;
                this.StationSelect.Visibility = Visibility.Visible;
            }
            catch (Exception e)
            {
                ErrorMessage.Show("ラジオ局情報が取得できませんでした。\n" +
                    "当ソフトウェアがインターネット通信が可能な状態かご確認ください。");
            }
        }

        /// <summary>
        /// Fetched synchronously for the selected area. Stations with the ids "tokyo_ondemand" and
        /// "tokyo_gogaku" always get the area id "tokyo" but keep the selected area's name. Image
        /// is not assigned here, so the favorite check receives whatever RadioStation holds by
        /// default.
        /// </summary>
        private void SetStationListRadiru()
        {
            RadiruInfo radiru = new RadiruInfo();
            List<ListStationItem> radios = radiru.getRadiruStationInfo(selectedArea);
            this.stations = new StationCollection();
            foreach (var arr in radios)
            {
                RadioStation station = new RadioStation();
                RadioStationArea area = new RadioStationArea();
                station.Id = arr.Id.ToString();
                station.Service = arr.Service.ToString();
                station.Name = arr.Name.ToString();
                station.Ch = arr.Ch;
                area.Id = selectedArea.Id;
                if (station.Id == "tokyo_ondemand") {
                    area.Id = "tokyo";
                }
                if (station.Id == "tokyo_gogaku") {
                    area.Id = "tokyo";
                }
                area.Name = selectedArea.Name;
                station.Area = area;
                station.fav = mainWindow.RadioPage.CheckFavRadioStation(station.Service, station.Area.Id, station.Id, station.Name, station.Image);
                this.stations.Add(station);
            }
            this.StationItems.DataContext = this.stations;
            this.StationSelect.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Keeps the cached stations whose Area equals the selected area's Name, which works
        /// because the jcba area ids were built from those names. Ch repeats the station id, and
        /// the service is fixed to "jcba".
        /// </summary>
        private void SetStationListJcba()
        {
            if (this.JsbaStationList != null)
            {
                this.stations = new StationCollection();
                foreach (var arr in this.JsbaStationList)
                {
                    if (selectedArea.Name == arr.Area) { 
                        RadioStation station = new RadioStation();
                        RadioStationArea area = new RadioStationArea();
                        station.Id = arr.Id.ToString();
                        station.Ch = arr.Id.ToString();
                        station.Service = "jcba";
                        station.Name = arr.Name.ToString();
                        station.Image = arr.Logo.ToString();
                        area.Id = arr.Area;
                        area.Name = arr.Area;
                        station.Area = area; 
                        station.fav = mainWindow.RadioPage.CheckFavRadioStation(station.Service, station.Area.Id, station.Id, station.Name, station.Image);
                        this.stations.Add(station);
                    }
                }
                this.StationItems.DataContext = this.stations;
                this.StationSelect.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Same name-based filter over the communityfm cache; it also copies the stream URL and
        /// link, and takes the service key from the data.
        /// </summary>
        private void SetStationListCommunityFM()
        {
            if (this.communityFMStationList != null)
            {
                this.stations = new StationCollection();
                foreach (var arr in this.communityFMStationList)
                {
                    if (selectedArea.Name == arr.Area)
                    {
                        RadioStation station = new RadioStation();
                        RadioStationArea area = new RadioStationArea();
                        station.Id = arr.Id.ToString();
                        station.Ch = arr.Id.ToString();
                        station.Service = arr.Service.ToString();
                        station.Name = arr.Name.ToString();
                        station.StreamUrl = arr.StreamUrl.ToString();
                        station.Image = arr.Logo.ToString();
                        station.Link = arr.Link.ToString();
                        area.Id = arr.Area;
                        area.Name = arr.Area;
                        station.Area = area;

                        station.fav = mainWindow.RadioPage.CheckFavRadioStation(station.Service, station.Area.Id, station.Id, station.Name, station.Image);
                        this.stations.Add(station);
                    }
                }
                this.StationItems.DataContext = this.stations;
                this.StationSelect.Visibility = Visibility.Visible;
            }
        }
        /// <summary>
        /// Lists every channel whatever area is selected; the area id and name are empty strings,
        /// so favorites for this service are keyed with an empty area.
        /// </summary>
        private async void SetStationListListenRadio()
        {
            ListenRadio listenRadio = new ListenRadio();
            List<ListenRadioChannel> listenRadioChannel = await listenRadio.getChanelssyncTask();
            this.stations = new StationCollection();
            foreach (var arr in listenRadioChannel)
            {
                RadioStation station = new RadioStation();
                RadioStationArea area = new RadioStationArea();
                station.Id = arr.ChannelId.ToString();
                station.Ch = arr.ChannelId.ToString();
                station.Service = "listenradio";
                station.Name = arr.ChannelName.ToString();
                station.Image = arr.ChannelLogo.ToString();
                area.Id = "";
                area.Name = "";
                station.Area = area;
                station.fav = mainWindow.RadioPage.CheckFavRadioStation(station.Service, station.Area.Id, station.Id, station.Name, station.Image); ;
                this.stations.Add(station);
            }
            this.StationItems.DataContext = this.stations;
            this.StationSelect.Visibility = Visibility.Visible;
        }
        /// <summary>
        /// GetChanels returns a ready StationCollection, which is bound as is with no favorite
        /// check.
        /// </summary>
        private async void SetStationListNhkGogaku()
        {
            NHKGogaku nhkgogaku = new NHKGogaku();
            this.stations = await nhkgogaku.GetChanels();
            this.StationItems.DataContext = this.stations;
            this.StationSelect.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// The fav flag is set on the station objects returned by Others.GetStationCollection,
        /// which are then copied into a new collection.
        /// </summary>
        private void SetStationOthers()
        {
            var stations1 = CyviMex.Radio.Others.GetStationCollection();
            this.stations = new StationCollection();
            foreach (RadioStation station in stations1)
            {
                station.fav = mainWindow.RadioPage.CheckFavRadioStation(station.Service, station.Area.Id, station.Id, station.Name, station.Image);
                this.stations.Add(station);
            }
            this.StationItems.DataContext = this.stations;
            this.StationSelect.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Radiko-only keyword search. It refreshes the shared station cache for the default area,
        /// filters by keyword, and keeps stations whose AreaFree is not "0". The loading indicator
        /// is hidden after both success and failure.
        /// </summary>
        private async void SearchRadikoStation(string keyword)
        {
            this.StationItems.Visibility = Visibility.Hidden;
            this.Loading_station.Visibility = Visibility.Visible;
            this.StationSelect.Visibility = Visibility.Visible;
            if (this.stations != null) { 
                this.stations.Clear();
            }
            try
            {
                RadikoInfo radikom = new RadikoInfo();
                ListAreaInfo defaultArea = await radikom.getRadikoAriaInfo();
                // allStation is kept on the main window, so the refreshed cache is shared beyond
                // this page; Refresh receives the previous value along with the default area id.
                mainWindow.allStation = await AllStationCollection.Refresh(mainWindow.allStation, defaultArea.Id);

                StationCollection stations = RadioStation.Search(mainWindow.allStation, keyword);
                var enableStations = new StationCollection();

                foreach (var station in stations)
                {
                    station.fav = mainWindow.RadioPage.CheckFavRadioStation(station.Service, station.Area.Id, station.Id, station.Name, station.Image);
                    //defaultArea以外で、その局を聞くことができるかを確認
                    if (station.AreaFree != "0")
                    {
                        enableStations.Add(station);
                    }
                }
                // The local variable named stations shadows the field; this line is where the
                // field gets the filtered result.
                this.stations = enableStations;
                this.StationItems.DataContext = this.stations;
                this.StationSelect.Visibility = Visibility.Visible;
            }
            catch (Exception e)
            {
                ErrorMessage.Show("ラジオ局情報が取得できませんでした。\n" +
                    "当ソフトウェアがインターネット通信が可能な状態かご確認ください。");
            }
            this.StationItems.Visibility = Visibility.Visible;
            this.Loading_station.Visibility = Visibility.Hidden;
        }
        #endregion

        #region Events
        /// <summary>
        /// A null selection, such as the one raised when Items.Clear runs, is ignored; otherwise
        /// the chosen area drives SetStationList.
        /// </summary>
        private void List_area_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ListAreaInfo area = (ListAreaInfo)this.List_area.SelectedItem;
            if (area != null)
            {
                this.selectedArea = area;
                SetStationList();
            }
        }

        /// <summary>
        /// The station is read from the Tag of the clicked Border; no action is passed, so opening
        /// it this way never starts playback.
        /// </summary>
        private async void StationItem_MouseDown(object sender, MouseButtonEventArgs e)
        {
            RadioStation seledtedStation = (sender as Border).Tag as RadioStation;
            await mainWindow.RadioPage.NavigateSubPage("Station", seledtedStation, null);
        }

        /// <summary>
        /// Opens the radio settings page, where the premium account is entered.
        /// </summary>
        private void radikoPremium_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            mainWindow.NavigatePage("settings", "radiosettings");
        }
        #endregion

        #region Buttons
        /// <summary>
        /// An empty keyword is ignored; the search runs without waiting.
        /// </summary>
        private void StationSearchButton_Click(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrEmpty(this.StationSearchKeyword.Text))
            {
                this.SearchRadikoStation(this.StationSearchKeyword.Text);
            }
        }

        /// <summary>
        /// Enter runs the same search as the button, and is likewise ignored for an empty keyword.
        /// </summary>
        private void StationSearchKeyword_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return && !string.IsNullOrEmpty(this.StationSearchKeyword.Text))
            {
                this.SearchRadikoStation(this.StationSearchKeyword.Text);
            }
        }

        #endregion

        #region RadioService_Checked
        /// <summary>
        /// Gives the page scroll viewer keyboard focus, then sends the page type name along with
        /// the main window's physicalAddress to WebAnalytics.
        /// </summary>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            this.PageScrollViewer.Focus();
            WebAnalytics.Send(this.GetType().Name, this.mainWindow.physicalAddress);
        }

        /// <summary>
        /// Shared Checked handler for the service radio buttons; it loads areas for every button
        /// currently checked. From here only radiko, radiru, communityfm and others can be chosen;
        /// the other services are reached through SetSelectedInfos.
        /// </summary>
        private void RadioService_Checked(object sender, RoutedEventArgs e)
        {
            if (this.Service_Radiko.IsChecked.Value)
            {
                SetAreaList("radiko");
            }
            if (this.Service_Radiru.IsChecked.Value)
            {
                SetAreaList("radiru");
            }
            if (this.Service_CommunityFM.IsChecked.Value)
            {
                SetAreaList("communityfm");
            }
            if (this.Service_Others.IsChecked.Value)
            {
                SetAreaList("others");
            }
        }
        #endregion
    }
}
