/*
 * Code-behind for a WPF page that shows one Radiru on-demand program, builds a list of its
 * playable files, and plays or queues them for recording. SetProgram stores the program passed in
 * and awaits SetProgramInfos, which fills the header and builds ProgramRadiruOnDemandListItem
 * entries from one of three sources: the program's detail JSON, a broadcast list fetched from
 * link_url, or a single placeholder. Each file entry's address, start and end then flow through
 * the button Tag into Play or Rec. The station used for playback and recording is fixed in the
 * constructor, and uriOpneWebPage is shared with the web page button.
 */
using CyviMex.Radio;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

using GogakuRadioProgram = CyviMex.Radio.NHKGogaku.RadioProgram;
using GogakuBroadcastItem = CyviMex.Radio.NHKGogaku.BroadcastItem;

namespace CyviMex.UI.Pages.Radio
{
    /// <summary>
    /// ProgramRadiruOnDemand.xaml の相互作用ロジック
    /// </summary>
    public partial class ProgramRadiruOnDemand : Page
    {
        private MainWindow mainWindow = Application.Current.MainWindow as MainWindow;
        /// <summary>
        /// Replaced by SetProgram with the passed program; its program_name, corner_name,
        /// thumbnail_p, detail_json and link_url drive the header, the file list and the titles
        /// used by Play and Rec.
        /// </summary>
        private CyviMex.Radio.RadiruOndemandProgram program = new CyviMex.Radio.RadiruOndemandProgram();
        private CyviMex.Radio.RadiruOndemandProgramDetail detail = new CyviMex.Radio.RadiruOndemandProgramDetail();
        private RadioStation station = new RadioStation();

        // サイトを開くボタンのURL
        string uriOpneWebPage = "";

        public ProgramRadiruOnDemand()
        {
            this.InitializeComponent();
            // Set once here; every play and recording from this page uses the station from
            // RadiruOndemandStationInfo.get, not one chosen per program.
            station = RadiruOndemandStationInfo.get();
        }

        /// <summary>
        /// The loading area is hidden after the try block, so it is cleared whether loading
        /// succeeded, failed with a logged error, or found no connection.
        /// </summary>
        public async void SetProgram(object args)
        {
            ProgramPanel.Visibility = Visibility.Collapsed;
            Loading_area.Visibility = Visibility.Visible;
            try
            {
                // With no connection nothing else changes: ProgramPanel stays collapsed and the
                // earlier program data remains in the fields.
                if (Common.NetworkAvailabe.IsInternetConnectedByPing("8.8.8.8"))
                {
                    NoInternetConnectionMessage.Visibility = Visibility.Collapsed;
                    if (args != null)
                    {
                        // The program is stored before the reset and fill because SetProgramInfos
                        // reads it; the fill is awaited, so the panel appears only after the list
                        // is built.
                        program = (CyviMex.Radio.RadiruOndemandProgram)args;
                        IniProgramInfos();
                        await SetProgramInfos();
                    }
                    else if (program == null && mainWindow.RadioPage != null)
                    {
                        await mainWindow.RadioPage.NavigateSubPage("searchradiruondemand", null);
                    }
                    ProgramPanel.Visibility = Visibility.Visible;
                }
            }
            catch (Exception e)
            {
                Common.ErrorLogs.Write(e, this.GetType() + ".SetProgram");
            }


            Loading_area.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Clears the header and hides the image border and web page button, so nothing from the
        /// previous program shows if the new one lacks those values.
        /// </summary>
        private void IniProgramInfos()
        {
            try
            {
                programName.Text = "";
                programName.Text = "";
                programSubtitle.Text = "";
                programImage.Source = null;
                programImagePanel.VerticalAlignment = VerticalAlignment.Stretch;
                programImageBorder.Visibility = Visibility.Collapsed;
                OpneWebPageButton.Visibility = Visibility.Collapsed;
            }
            catch (Exception e)
            {
                Common.ErrorLogs.Write(e, "Pages.Radio.ProgramRadiruOnDemand.IniStationInfos");
            }
        }

        private async Task SetProgramInfos()
        {
            // 番組画像を設定
            programImageBorder.Visibility = Visibility.Visible;
            programImage.Visibility = Visibility.Visible;

            // The image is loaded from thumbnail_p only when it is set, with IgnoreColorProfile
            // added to the create options; a bad URI or load error is logged without stopping the
            // rest of the fill.
            if (!string.IsNullOrEmpty(program.thumbnail_p))
            {
                programImage.Visibility = Visibility.Visible;
                try
                {
                    var programImageBitmap = new BitmapImage();
                    programImageBitmap.BeginInit();
                    programImageBitmap.CreateOptions |= BitmapCreateOptions.IgnoreColorProfile;
                    programImageBitmap.UriSource = new Uri(program.thumbnail_p);
                    programImageBitmap.EndInit();
                    programImage.Source = programImageBitmap;
                }
                catch (Exception e)
                {
                    Common.ErrorLogs.Write(e, "Radio.Station.SetStationInfos.SetProgramInfos");
                }
            }

            try
            {
                programName.Text = program.program_name + " " + program.corner_name;
                List<ProgramRadiruOnDemandListItem> items = new List<ProgramRadiruOnDemandListItem>();

                // detail_json takes precedence over link_url; when both are empty, a single
                // headline-only item is shown instead.
                if (!string.IsNullOrEmpty(program.detail_json))
                {
                    // site_detail from the fetched detail becomes the subtitle, and official_url,
                    // when present, becomes the web page target and shows its button.
                    detail = await new RadiruInfo().getOndemandProgramDetailSyncTask(program.detail_json);

                    programSubtitle.Text = detail.site_detail;

                    if (!string.IsNullOrEmpty(detail.official_url))
                    {
                        uriOpneWebPage = detail.official_url;
                        OpneWebPageButton.Visibility = Visibility.Visible;
                    }

                    if (detail.detail_list != null)
                    {
                        foreach (RadiruOndemandProgramDetailList p in detail.detail_list)
                        {
                            ProgramRadiruOnDemandListItem listItem = new ProgramRadiruOnDemandListItem();

                            listItem.headline = p.headline;
                            listItem.headline_id = p.headline_id;
                            listItem.headline_sub = p.headline_sub;
                            listItem.headline_image = p.headline_image;

                            List<ProgramRadiruOnDemandListFileItem> fileListItems = new List<ProgramRadiruOnDemandListFileItem>();

                            // Every file becomes one entry carrying its headline, so
                            // PlayButton_Click can prefix the title with it.
                            foreach (RadiruOndemandProgramDetailFileList f in p.file_list)
                            {
                                ProgramRadiruOnDemandListFileItem fileItem = new ProgramRadiruOnDemandListFileItem();
                                fileItem.title = f.file_title;
                                fileItem.onAir = f.onair_date;
                                fileItem.closeTime = f.close_time;
                                fileItem.file = f.file_name;
                                fileItem.headline = p.headline;

                                // Start and end come from aa_vinfo4 when it splits into exactly
                                // two parseable times; otherwise end stays default(DateTime) and
                                // only start is estimated below.
                                Dictionary<string, DateTime> dic = getOnAirStartEndDateTime(f.aa_vinfo4);
                                
                                if (dic.Count == 2)
                                {
                                    fileItem.start = dic["start"];
                                    fileItem.end = dic["end"];
                                }
                                else
                                {
                                    // オンデマンド番組情報の(aa_vinfo4)から録音開始時間取得できない場合は分からないため放送日付で記録
                                    try
                                    {
                                        // The broadcast date text has the word 放送 and any
                                        // parenthesised part removed, leaving a year, month and
                                        // day in the 年月日 form for ParseExact; if that still fails,
                                        // the current time is used as start.
                                        string datestr = f.onair_date.Replace("放送", "");
                                        datestr = new System.Text.RegularExpressions.Regex(@"\(.*?\)").Replace(datestr, "");
                                        fileItem.start = DateTime.ParseExact(datestr, "yyyy年M月d日", DateTimeFormatInfo.InvariantInfo, DateTimeStyles.None);
                                    }
                                    catch
                                    {
                                        fileItem.start = DateTime.Now;
                                    }
                                }

                                // 配信時間中のものだけ表示
                                try
                                {
                                    // Only files whose closeTime parses with DateTime.Parse and is
                                    // now or later are kept; an empty or unparseable closeTime
                                    // drops the file without a log entry.
                                    DateTime closed = System.DateTime.Parse(fileItem.closeTime);
                                    if (DateTime.Now <= closed)
                                    {
                                        fileListItems.Add(fileItem);
                                    }
                                }
                                catch
                                {
                                }
                            }

                            // A headline whose files have all closed is still added, with an empty
                            // file list.
                            listItem.file_list = fileListItems;
                            items.Add(listItem);
                        }
                    }

                }
                else if (!string.IsNullOrEmpty(program.link_url))
                {
                    // タイムフリー配信のものはリンク先からm3u8を取得する
                    List<GogakuBroadcastItem> broadcastItem = await new NHKGogaku().GetBroadcastListAsync(new Uri(program.link_url));

                    ProgramRadiruOnDemandListItem listItem = new ProgramRadiruOnDemandListItem();
                    List<ProgramRadiruOnDemandListFileItem> fileItems = new List<ProgramRadiruOnDemandListFileItem>();

                    foreach (GogakuBroadcastItem bItem in broadcastItem)
                    {
                        ProgramRadiruOnDemandListFileItem fileItem = new ProgramRadiruOnDemandListFileItem();
                        fileItem.title = bItem.title + " " + bItem.hdate + " (" + bItem.nendo + ")";
                        fileItem.onAir = bItem.nendo + "年度";
                        fileItem.closeTime = "";
                        fileItem.file = bItem.hlsurl;
                        fileItem.headline = bItem.title;

                        fileItems.Add(fileItem);
                    }

                    listItem.file_list = fileItems;
                    items.Add(listItem);

                    uriOpneWebPage = program.link_url;
                }
                else
                {
                    // Placeholder with no file list, shown when the program has neither
                    // detail_json nor link_url.
                    ProgramRadiruOnDemandListItem listItem = new ProgramRadiruOnDemandListItem();
                    listItem.headline = "情報無し";
                    items.Add(listItem);
                }

                // The list is assigned only after every entry is built; an exception anywhere
                // above is logged and leaves the previous list source in place, since
                // IniProgramInfos does not clear it.
                RadiruProgramOnDemandDetailItems.ItemsSource = items;
            }
            catch (System.Exception e)
            {
                Common.ErrorLogs.Write(e, "Radio.Station.SetStationInfos.SetProgramInfos");
            }
        }

        /// <summary>
        /// Builds the player title from the program name, the corner name when present, a line
        /// break and the passed name, then hands the stream's absolute URI to PlayM3U8 with this
        /// page's station. Any exception stops the player and shows the message.
        /// </summary>
        private async void Play(Uri address, string name)
        {
            try
            {
                string titleName = "";

                if (!string.IsNullOrEmpty(program.corner_name))
                {
                    titleName = program.program_name + " " + program.corner_name + System.Environment.NewLine + name;
                }
                else
                {
                    titleName = program.program_name + System.Environment.NewLine + name;
                }

                mainWindow.LinePlayer.PlayM3U8(address.AbsoluteUri, titleName, station, default, true);
            }
            catch (Exception)
            {
                mainWindow.LinePlayer.Stop();
                Common.ErrorMessage.Show("ラジオ配信データが取得できませんでした。\n時間外の可能性や当ソフトウェアがインターネット通信が可能な状態かご確認ください。");
            }
        }

        private void Rec(ProgramRadiruOnDemandListFileItem item)
        {
            try
            {
                string title = "";
                if (!string.IsNullOrEmpty(program.corner_name))
                {
                    // The parts are trimmed and joined with spaces; with a corner name, the title
                    // is program, corner and file title.
                    title = program.program_name.Trim() + " " + program.corner_name.Trim() + " " + item.title.Trim();
                }
                else
                {
                    title = program.program_name + " " + item.title.Trim();
                }

                // Queued with the entry's start and end and isRadiruOnDemand set, so entries built
                // from link_url go in with default start and end values.
                var downloadRecordItem = new DownloadRecordItem
                {
                    Service = station.Service,
                    StationId = station.Id,
                    StationName = station.Name,
                    Title = title,
                    ProgramName = title,
                    FileUrl = item.file,
                    StartTime = item.start,
                    EndTime = item.end,
                    RecordingTime = DateTime.Now,
                    Pfm = "",
                    Size = "録音開始待ち",
                    isRadiruOnDemand = true,
                };

                // Only adds the item to the recording page's download queue; Size holds the
                // waiting label until the download starts.
                mainWindow.RadioPage.RecordingPage.AddDownloadRec(downloadRecordItem);


            }
            catch (Exception)
            {
                mainWindow.LinePlayer.Stop();
                Common.ErrorMessage.Show("ラジオ配信データが取得できませんでした。\n時間外の可能性や当ソフトウェアがインターネット通信が可能な状態かご確認ください。");
            }
        }

        /// <summary>
        /// オンデマンド番組情報から放送開始・終了時間取得
        /// </summary>
        /// <param name="onairStartEndStr">オンデマンド番組情報の"aa_vinfo4"</param>
        private Dictionary<string, DateTime> getOnAirStartEndDateTime(string onairStartEndStr)
        {
            Dictionary<string, DateTime> dic = new Dictionary<string, DateTime>();
            try
            {
                string[] times = onairStartEndStr.Split('_');

                if (times.Length == 2)
                {
                    // DateTime.Parse uses the current culture with no fixed format.
                    DateTime start = DateTime.Parse(times[0]);
                    DateTime end = DateTime.Parse(times[1]);

                    dic.Add("start", start);
                    dic.Add("end", end);
                }
            }
            catch(System.Exception)
            {
            }

            return dic;
        }


        private void OpneWebPageButton_Click(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrEmpty(uriOpneWebPage))
            {

                try
                {
                    // Process.Start is given the URL itself, leaving it to the system's default
                    // handler to open the page; a failure shows the message with the exception
                    // text.
                    Process.Start(uriOpneWebPage);
                }
                catch (System.Exception ex)
                {
                    Common.ErrorMessage.Show("ご利用のパソコンに設定されている標準Webブラウザでホームページを開くことが出来ませんでした。\n" + ex.Message);
                }
            }
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            PageScrollViewer.Focus();
            PageScrollViewer.ScrollToTop();
            Common.WebAnalytics.Send(this.GetType().Name, mainWindow.physicalAddress);
        }

        private void PlayButton_Click(object sender, RoutedEventArgs e)
        {
            ProgramRadiruOnDemandListFileItem item = (ProgramRadiruOnDemandListFileItem)((Button)sender).Tag;
            string name = item.title;
            if (!string.IsNullOrEmpty(item.headline))
            {
                name = item.headline + " " + item.title;
            }
            // item.file must be an absolute URI; the Uri is built here, before Play's own error
            // handling.
            Play(new Uri(item.file), name);
        }

        private void RecordButton_Click(object sender, RoutedEventArgs e)
        {
            Button recButton = (Button)sender;
            ProgramRadiruOnDemandListFileItem item = (ProgramRadiruOnDemandListFileItem)recButton.Tag;
            Rec(item);
            // The button is hidden after Rec returns, including when Rec caught an error and
            // showed its message.
            recButton.Visibility = Visibility.Hidden;
        }

        private async void ReturnSearchButton_Click(object sender, RoutedEventArgs e)
        {
            // Navigates back to the on-demand search sub page without arguments.
            await mainWindow.RadioPage.NavigateSubPage("searchradiruondemand", null);
        }
    }
}
