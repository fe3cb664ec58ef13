/*
 * Shows the user's saved favourite radio stations as a list that can be reordered by dragging, and
 * writes the new order back to application settings. On construction the favourites are parsed
 * from a settings string collection into the stations field, which becomes the list's data
 * context. A mouse press records the item under the cursor, and a move past the system drag
 * threshold starts a drag-and-drop. Drag events show an insertion marker and a floating copy of
 * the item, and a drop moves the item and saves the order. Clicking an item opens it in the radio
 * page, and the delete button removes it and reloads the list.
 */
using System;
using System.Collections.Specialized;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Input;
using CyviMex.Common;
using CyviMex.Properties;
using CyviMex.Radio;
using System.Linq;
using System.Windows.Media.Animation;

namespace CyviMex.UI.Pages.Radio
{
    /// <summary>
    /// MyRadio.xaml の相互作用ロジック
    /// </summary>
    public partial class MyRadio : Page
    {
        /// <summary>
        /// Cast from the application's main window when the page is built, so it is null if that
        /// window is not a MainWindow.
        /// </summary>
        MainWindow mainWindow = System.Windows.Application.Current.MainWindow as MainWindow;

        /// <summary>
        /// Backing list for the items control; saving reads the order from here, so a drop must
        /// reorder this same collection for the new order to persist.
        /// </summary>
        private StationCollection stations;
        /// <summary>
        /// Drag state set on mouse press and reset by CleanUpData; a non-null value with an initial
        /// position means a drag may start.
        /// </summary>
        private object _draggedData;
        private int? _draggedItemIndex;
        private Point? _initialPosition;
        private InsertionAdorner _insertionAdorner;
        private DragContentAdorner _dragContentAdorner;
        private Point _mouseOffsetFromItem;

        public MyRadio()
        {
            InitializeComponent();
            SetStationList();
        }

        /// <summary>
        /// Rebuilds the stations list from settings and rebinds it; does nothing when the setting
        /// is null.
        /// </summary>
        public void SetStationList()
        {
            StringCollection fvs = Properties.Settings.Default.FavRadioStation;
            if (fvs != null)
            {
                RadioStation aStation = new RadioStation();
                RadioStationArea aArea = new RadioStationArea();
                stations = new StationCollection();
                try
                {
                    foreach (string favStation in fvs)
                    {
                        aStation = new RadioStation();
                        aArea = new RadioStationArea();
                        // Each entry holds fields joined by ":::", e.g. "R:::A1:::S1:::Name:::img"
                        // gives Service R, area Id A1, Id S1, Name "Name" and Image "img".
                        string[] sl = favStation.Split(new string[] { ":::" }, StringSplitOptions.None);
                        // An entry with fewer than four parts throws an index exception here,
                        // which the empty catch swallows, so later entries are skipped and the
                        // list is not rebound.
                        if (sl[0] != null && sl[1] != null && sl[2] != null && sl[3] != null)
                        {
                            aStation = new RadioStation();
                            aStation.Service = sl[0];
                            aStation.Area = aArea;
                            aStation.Area.Id = sl[1];
                            aStation.Id = sl[2];
                            aStation.Name = sl[3];
                            // The image part is optional, so entries with only four fields still
                            // load.
                            if (sl.Count() >= 5)
                            {
                                aStation.Image = sl[4];
                            }
                            aStation.fav = true;
                            stations.Add(aStation);
                        }
                    }
                    // Binding happens only after every entry parsed, so the list shown is never
                    // half-built.
                    StationItems.DataContext = stations;
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Opens the clicked station, taken from the Border's Tag, as a sub page of the radio page.
        /// </summary>
        private async void StationItem_PreviewMouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            var link = ((Border)sender).Tag as RadioStation;
            await mainWindow.RadioPage.NavigateSubPage("Station", link);
        }

        /// <summary>
        /// Asks for confirmation, removes the station through the radio page, then re-reads
        /// settings so the list shows the stored state.
        /// </summary>
        private void DelFavRadioStationButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (MessageBox.Show("マイラジオから削除してもよろしいですか？", "マイラジオ削除確認", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    RadioStation aStation = ((Button)sender).Tag as RadioStation;
                    mainWindow.RadioPage.DelFavRadioStation(aStation.Service, aStation.Area.Id, aStation.Id,
                    aStation.Name, aStation.Image);
                    SetStationList();
                }
            }
            catch (Exception ex)
            {
                ErrorLogs.Write(ex, "MyRadio.DelFavRadioStationButton_Click");
            }
        }

        /// <summary>
        /// Records where a possible drag began; nothing is dragged yet, because a click must stay a
        /// click until the mouse moves far enough.
        /// </summary>
        private void StationItems_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                var itemsControl = sender as ItemsControl;
                var element = e.OriginalSource as FrameworkElement;

                if (itemsControl == null || element == null)
                    return;

                //The data related to the item which the mouse is currently over
                _draggedData = itemsControl.GetItemData(element);

                if (_draggedData == null)
                    return;

                //The initial position of the mouse on the screen
                _initialPosition = this.PointToScreen(e.GetPosition(this));

                //The position of the mouse related to the item
                _mouseOffsetFromItem = itemsControl.PointToItem(element, _initialPosition.Value);

                //The index associated with the item we are currently dragging
                _draggedItemIndex = itemsControl.GetItemIndex(_draggedData);
            }
            catch (Exception ex)
            {
                ErrorLogs.Write(ex, "MyRadio.StationItems_PreviewMouseLeftButtonDown");
            }
        }

        /// <summary>
        /// Starts the drag once the press has moved past the threshold; DoDragDrop runs until the
        /// drop ends, so state is cleared straight after it returns.
        /// </summary>
        private void StationItems_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            var itemsControl = sender as ItemsControl;

            //If we are not dragging any data we dont have to continue
            if (_draggedData == null || !_initialPosition.HasValue || itemsControl == null)
                return;

            var currentPosition = this.PointToScreen(e.GetPosition(this));

            //Ok we need to makesure that we have moved enough for it to count as a drag and not a click
            if (!MovedEnoughForDrag((_initialPosition - currentPosition).Value))
                return;
            // Floating copy of the item drawn with the list's item template, kept at the same
            // offset from the cursor as when it was grabbed.
            _dragContentAdorner = new DragContentAdorner(itemsControl, _draggedData, itemsControl.ItemTemplate, _mouseOffsetFromItem);

            _dragContentAdorner.SetScreenPosition(currentPosition);

            DragDrop.DoDragDrop(itemsControl, _draggedData, DragDropEffects.Move);
            this.CleanUpData();
        }

        /// <summary>
        /// Releasing without dragging clears the recorded press so a later move does not start a
        /// drag.
        /// </summary>
        private void StationItems_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            this.CleanUpData();
        }

        /// <summary>
        /// Finds the item under the drop point, moves the dragged item there and saves the new
        /// order at once.
        /// </summary>
        private void StationItems_PreviewDrop(object sender, DragEventArgs e)
        {
            var itemsControl = sender as ItemsControl;

            if (itemsControl == null)
                return;

            var droppedData = itemsControl.GetItemData(e.OriginalSource as DependencyObject);
            this.DropItemAt(itemsControl.GetItemIndex(droppedData), itemsControl);

            SaveFavRadioStation();

        }

        /// <summary>
        /// Shows where the item would land when the drag enters the list.
        /// </summary>
        private void StationItems_PreviewDragEnter(object sender, DragEventArgs e)
        {
            var itemsControl = sender as ItemsControl;

            if (itemsControl == null)
                return;
            this.CreateInsertionAdorner(e.OriginalSource as DependencyObject, itemsControl);
        }

        private void StationItems_PreviewDragLeave(object sender, DragEventArgs e)
        {
            if (_insertionAdorner != null)
                this.CreanUpInsertionAdorner();
        }

        /// <summary>
        /// Keeps the floating copy under the cursor while dragging.
        /// </summary>
        private void StationItems_PreviewDragOver(object sender, DragEventArgs e)
        {
            if (_dragContentAdorner == null)
                return;
            var currentPosition = this.PointToScreen(e.GetPosition(this));
            _dragContentAdorner.SetScreenPosition(currentPosition);
        }

        /// <summary>
        /// A drag starts only when the move is strictly larger than the system minimum on either
        /// axis, e.g. a 5-pixel sideways move with a 4-pixel minimum counts.
        /// </summary>
        private static bool MovedEnoughForDrag(Vector delta)
        {
            return SystemParameters.MinimumHorizontalDragDistance < Math.Abs(delta.X) || SystemParameters.MinimumVerticalDragDistance < Math.Abs(delta.Y);
        }

        /// <summary>
        /// Resets every piece of drag state and removes both adorners from the screen.
        /// </summary>
        private void CleanUpData()
        {
            _initialPosition = null;
            _draggedData = null;
            if (_insertionAdorner != null)
                _insertionAdorner.Detach();
            if (_dragContentAdorner != null)
                _dragContentAdorner.Detach();
            _insertionAdorner = null;
            _draggedItemIndex = null;
        }

        /// <summary>
        /// Places the insertion marker on the item container under the cursor, or after the last
        /// container when the cursor is over empty space.
        /// </summary>
        private void CreateInsertionAdorner(DependencyObject draggedItem, ItemsControl itemsControl)
        {
            var item = itemsControl.GetItemContainer(draggedItem);

            //If the container is null then the element is not an item.
            //It may possible that we have dragged outside the last item but inside the panel.
            //So since the last container could not be found let find the last visible item.
            //if that is the case then append the adorner to the end;
            bool isLastItem = false;
            if (item == null)
            {
                item = itemsControl.GetLastContainer();
                isLastItem = true;
            }

            _insertionAdorner = new InsertionAdorner(item, isLastItem);
        }

        private void CreanUpInsertionAdorner()
        {
            _insertionAdorner.Detach();
            _insertionAdorner = null;
        }

        /// <summary>
        /// Removes the dragged item first, then reinserts it at the drop index or appends it when
        /// no item was under the drop point.
        /// </summary>
        private void DropItemAt(int? droppedItemIndex, ItemsControl itemsControl)
        {
            //Remove the item for the bound collection
            itemsControl.RemoveItem(_draggedData);
            if (droppedItemIndex != null)
            {
                //if we have more items in the list we have to offset the index
                droppedItemIndex -= (droppedItemIndex > _draggedItemIndex && droppedItemIndex != null && _draggedItemIndex != null) ? 1 : 0;
                itemsControl.InsertItemAt(droppedItemIndex.Value, _draggedData);
            }
            else //The item has been dragged to far down, so just add it to the end of the line..
            {
                itemsControl.AddItem(_draggedData);
            }
        }

        /// <summary>
        /// Writes the stations in their current order using the same ":::" format read by
        /// SetStationList; any failure is ignored and the previous setting stays.
        /// </summary>
        public void SaveFavRadioStation()
        {
            try
            {
            StringCollection fvs = new StringCollection();

            foreach (RadioStation Station in stations)
            {
                // A null Image becomes an empty fifth field, which loads back as an empty image
                // string.
                string ss = Station.Service + ":::" + Station.Area.Id + ":::" +
                        Station.Id + ":::" + Station.Name + ":::" + Station.Image;
                fvs.Add(ss);
            }

            Properties.Settings.Default.FavRadioStation = fvs;
            Properties.Settings.Default.Save();
            }
            catch (Exception){}
        }
        
        /// <summary>
        /// Reports the page name to analytics and moves focus to the scroll viewer when the page
        /// loads.
        /// </summary>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            WebAnalytics.Send(this.GetType().Name, mainWindow.physicalAddress);

            PageScrollViewer.Focus();
        }

        /// <summary>
        /// Opens a help page in the default browser and shows the error text if it cannot be
        /// opened.
        /// </summary>
        private void LinkFaq1_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            string url = "https://support.example/qa-cyvimex/#3386";
            try
            {
                System.Diagnostics.Process.Start(url);
            }
            catch (Exception ex)
            {
                ErrorMessage.Show("ご利用のパソコンに設定されている標準Webブラウザでホームページを開くことが出来ませんでした。\n" + ex.Message);
            }
        }

        /// <summary>
        /// Same as the first help link but with a different help page.
        /// </summary>
        private void LinkFaq2_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            string url = "https://support.example/qa-cyvimex/#3385";
            try
            {
                System.Diagnostics.Process.Start(url);
            }
            catch (Exception ex)
            {
                ErrorMessage.Show("ご利用のパソコンに設定されている標準Webブラウザでホームページを開くことが出来ませんでした。\n" + ex.Message);
            }
        }
    }
}
