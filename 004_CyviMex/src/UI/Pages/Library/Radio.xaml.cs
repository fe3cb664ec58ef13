/*
 * Shows the radio recordings stored in the library database as a paged list of 100 items and lets
 * the user sort, search, play, edit, delete, copy or convert, add to iTunes and import audio
 * files. A DataView comes from the Sqlite Library class and is ordered through its Sort string,
 * which is built from whichever sort menu items are checked. SetRadioLibrary then snapshots that
 * view and adds one RadioLibraryItem at a time to the ObservableCollection bound to the list,
 * running on a background task and passing each change through the Dispatcher. A generation
 * counter lets a newer load make older ones stop. The checked menu items, pageNum and the current
 * view are shared by every handler. Edits and deletions update the database, the view and the
 * collection as separate steps.
 */
using Microsoft.Win32;
using Microsoft.WindowsAPICodePack.Dialogs;
using CyviMex.Common;
using CyviMex.DB.Sqlite;
using CyviMex.Share;
using CyviMex.UI.Pages.Others;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace CyviMex.UI.Pages.Library
{
    /// <summary>
    /// Radio.xaml の相互作用ロジック
    /// </summary>
    public partial class Radio : Page
    {
        /// <summary>
        /// The as-cast gives null if the application's main window is some other type. This field
        /// supplies the playing id, the line player, the toast owner and the analytics value.
        /// </summary>
        MainWindow mainWindow = System.Windows.Application.Current.MainWindow as MainWindow;

        /// <summary>
        /// Holds the current result set, either the full RADIO library or a keyword search. Its
        /// Count sets the total shown in RadioCount and the number of pages, and its Sort order
        /// decides which rows fall on each page.
        /// </summary>
        DataView libraryDataView; 
        /// <summary>
        /// Holds only the rows of the current page. It is bound once as the list's ItemsSource, so
        /// later loads clear it and refill it rather than replacing it, and the binding stays in
        /// place.
        /// </summary>
        ObservableCollection<RadioLibraryItem> radioLibraryCollection;

        /// <summary>
        /// 編集モードかどうか
        /// </summary>
        private bool _isEditMod = false;
        /// <summary>
        /// The setter stores the new value and then restyles the edit button. It also sets the
        /// page-level EditModeVisibility resource to Visible or Collapsed.
        /// </summary>
        public bool isEditMod
        {
            get { return _isEditMod; }
            set
            {
                // The field is assigned before the try block, so the mode changes even if
                // restyling throws. Any such error is only logged.
                _isEditMod = value;
                try
                {

                    if (_isEditMod)
                    {
                        this.Resources["EditModeVisibility"] = Visibility.Visible;
                        EditModeButtonText.Text = "編集モード解除";
                        // The edit-on colours are parsed from hex strings each time the mode is
                        // switched on.
                        EditModeButton.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF4D4D4D"));
                        EditModeButtonText.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFFFFFFF"));
                        EditModeButtonBorder.BorderBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFD3494D"));
                        EditModeButtonImageBorder.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFD3494D"));
                    }
                    else
                    {
                        this.Resources["EditModeVisibility"] = Visibility.Collapsed;
                        EditModeButtonText.Text = "編集モード";
                        EditModeButton.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFFFFFFF"));
                        // The edit-off look reuses the page brushes BaseTextColor and BaseColor.
                        // Each as-cast gives null if that resource is not a SolidColorBrush.
                        EditModeButtonText.Foreground = this.Resources["BaseTextColor"] as SolidColorBrush;
                        EditModeButtonBorder.BorderBrush = this.Resources["BaseColor"] as SolidColorBrush;
                        EditModeButtonImageBorder.Background = this.Resources["BaseColor"] as SolidColorBrush;
                    }
                }
                catch(Exception e)
                {
                    ErrorLogs.Write(e, "Pages.Library.Radio.isEditMod");
                }
            }
        }


        /// <summary>
        /// Only ever raised while rows load: it takes a row's timestamp date whenever that date is
        /// on or after its current value.
        /// </summary>
        DateTime dtNewRadio;

        /// <summary>
        /// pageNum is one-based and perPage is the page size. For example, page 3 shows rows 200 to
        /// 299 of the sorted view.
        /// </summary>
        int pageNum = 1;
        int perPage = 100;

        /// <summary>
        /// ラジオページ初期化
        /// </summary>
        public Radio()
        {
            // InitializeComponent must run first, because everything below touches controls
            // defined in the markup.
            InitializeComponent();

            radioLibraryCollection = new ObservableCollection<RadioLibraryItem>();
            RadioListView.ItemsSource = radioLibraryCollection;
            
            // The default sort is recorded date, descending. This matches the fallback values in
            // SortRadioLivrary.
            MenuSortTargetDate.IsChecked = true;
            MenuSortOrderDesc.IsChecked = true;
            try
            {
                // ResetRadioLibrary is async void and logs its own errors, so this try only
                // catches a failure that happens before its first await.
                ResetRadioLibrary();
            }
            catch(Exception)
            {
            }
        }

        /// <summary>
        /// 録音ライブラリのリストをリセットする
        /// </summary>
        public async void ResetRadioLibrary()
        {
            // Loads all RADIO media into a new view, sorts it, and then fills the list. This also
            // throws away any keyword search result.
            try
            {
                CyviMex.DB.Sqlite.Library lib = new CyviMex.DB.Sqlite.Library();
                libraryDataView = lib.GetAllMedia("RADIO");
                // Sorting has to happen before loading, because the loader takes its page out of
                // the view in the view's current order.
                SortRadioLivrary();
                // SetRadioLibrary is async void, so the task awaited here finishes as soon as
                // SetRadioLibrary reaches its first await, not when the list is full.
                await SetRadioLibraryTaskAsync();
            }
            catch(Exception e)
            {
                ErrorLogs.Write(e, "Pages.Library.Radio.ResetRadioLibrary");
            }
        }

        /// <summary>
        /// Runs SetRadioLibrary on a thread-pool thread and wraps it in an awaitable task.
        /// </summary>
        public async Task SetRadioLibraryTaskAsync()
        {
            await Task.Run(() =>
            {
                SetRadioLibrary();
            });
        }


        /// <summary>
        /// These flags are set when the matching progress dialog closes. The import loops check
        /// them before each file.
        /// </summary>
        bool isImportFilesCanceled = false;
        bool isImportDirectoryCanceled = false;
        /// <summary>
        /// Each load takes a new value from this counter. A load whose number is no longer the
        /// latest stops adding rows.
        /// </summary>
        int loadGeneration = 0;
        /// <summary>
        /// ライブラリからリストに表示するアイテムを取得して表示する
        /// </summary>
        private async void SetRadioLibrary()
        {
            // Interlocked.Increment gives each call its own generation number. Example: a sort
            // click moves the counter from 4 to 5, and the load that holds 4 breaks out at its
            // next row check.
            int generation = System.Threading.Interlocked.Increment(ref loadGeneration);
            try
            {
                await Task.Run(async () =>
                {
                    
                    List<DataRowView> rows = null;
                    // The view and the bound collection are used only on the UI thread. The rows
                    // are copied into a list there, so the background loop never enumerates the
                    // DataView itself.
                    Dispatcher.Invoke(() =>
                    {
                        // If a newer load has already started, rows stays null and the early
                        // return below ends this load without clearing anything.
                        if (generation != System.Threading.Volatile.Read(ref loadGeneration)) return;
                        radioLibraryCollection.Clear();
                        RadioCount.Text = libraryDataView.Count.ToString();
                        rows = libraryDataView.Cast<DataRowView>().ToList();
                    });
                    if (rows == null) return;

                    // pageNum is read and adjusted here on a background thread; the pager handlers
                    // change the same field on the UI thread.
                    if (pageNum <= 0) pageNum = 1;
                    // Example: pageNum 2 with 100 per page gives startIndex 100 and endIndex 200.
                    int startIndex = (pageNum - 1) * perPage;
                    int endIndex = 0;
                    if (startIndex <= 0) startIndex = 0;
                    // Clamps a page past the end back onto the last page. For example, 250 rows
                    // with pageNum 5 gives startIndex 400, so pageNum becomes 3 and startIndex 200,
                    // and the last page is shown instead of an empty one.
                    if (startIndex >= libraryDataView.Count) { pageNum = Math.Max(1, GetLastPageNum()); startIndex = (pageNum - 1) * perPage; }
                    endIndex = startIndex + perPage;
                    // Shortens the last page. Example: with 250 rows on page 3, startIndex is 200
                    // and 200 + 100 reaches 250, so endIndex becomes 250.
                    if ((startIndex + perPage) >= libraryDataView.Count) endIndex = libraryDataView.Count;


                    // Counts every row of the snapshot, including skipped ones, so it is a row's
                    // position in sort order. This is what gets compared with startIndex and
                    // endIndex.
                    var cnt = 0;

                    DateTime dt;
                    DateTime dt2;
                    DateTime dt3;

                    // The loop walks the whole snapshot. Rows before startIndex and at or after
                    // endIndex only move the counter forward.
                    foreach (DataRowView row in rows)
                    {
                        // Checked once per row, so a superseded load stops within one row.
                        if (generation != System.Threading.Volatile.Read(ref loadGeneration)) break;
                        if (cnt < startIndex || cnt >= endIndex)
                        {
                            cnt++;
                            continue;
                        }

                        cnt++;

                        RadioLibraryItem item = new RadioLibraryItem();

                        // A database NULL comes back from the row indexer as DBNull.Value, not
                        // null, so it passes these checks and becomes an empty string. The extra
                        // column is stored as the item's description.
                        if (row["id"] != null) item.id = row["id"].ToString();
                        if (row["service"] != null) item.service = row["service"].ToString();
                        if (row["station"] != null) item.station = row["station"].ToString();
                        if (row["duration"] != null) item.duration = row["duration"].ToString();
                        if (row["filepath"] != null) item.filepath = row["filepath"].ToString();
                        if (row["title"] != null) item.title = row["title"].ToString();
                        if (row["pfm"] != null) item.pfm = row["pfm"].ToString();
                        if (row["extra"] != null) item.description = row["extra"].ToString();
                        if (row["isPlay"] != null)
                        {
                            // Only the exact text "0" marks an item as unplayed. Any other value,
                            // including an empty string, marks it as played.
                            if (row["isPlay"].ToString() == "0")
                            {
                                item.isPlay = false;
                            }
                            else
                            {
                                item.isPlay = true;
                            }
                        }

                        if (row["onairtime"] != null)
                        {
                            // If parsing fails, the out value is DateTime.MinValue, and that value
                            // is shown as the dashed placeholder. A parsed value is shown with a
                            // 24-hour clock, so 2:05 pm appears as 14:05.
                            DateTime.TryParse(row["onairtime"].ToString(), out dt);
                            item.onairtime = dt;
                            if (dt == DateTime.MinValue)
                            {
                                item.onairtimeText = "----.--.-- --:--";
                            }
                            else
                            {
                                try
                                {
                                    item.onairtimeText = dt.ToString("yyyy.MM.dd HH:mm");
                                }
                                catch (Exception e)
                                {
                                    ErrorLogs.Write(e, "CyviMex.UI.Pages.Library.SetRadioLibrary");
                                }
                            }
                        }

                        // When a timestamp column is present, onairtime is parsed again in this
                        // block, so both display texts for such rows come from here.
                        if (row["timestamp"] != null)
                        {
                            DateTime.TryParse(row["timestamp"].ToString(), out dt2);
                            // Here the onairtime column is read without a null check of its own.
                            DateTime.TryParse(row["onairtime"].ToString(), out dt3);
                            item.datetime = dt2;
                            item.onairtime = dt3;

                            if (dt2 == DateTime.MinValue)
                            {
                                item.datetimeText = "----.--.-- --:--";
                            }
                            else
                            {
                                try
                                {
                                    item.datetimeText = dt2.ToString("yyyy.MM.dd HH:mm");
                                }
                                catch (Exception e)
                                {
                                    ErrorLogs.Write(e, "CyviMex.UI.Pages.Library.SetRadioLibrary");
                                }
                            }

                            if (dt3 == DateTime.MinValue)
                            {
                                item.onairtimeText = "----.--.-- --:--";
                            }
                            else
                            {
                                try
                                {
                                    item.onairtimeText = dt3.ToString("yyyy.MM.dd HH:mm");
                                }
                                catch (Exception e)
                                {
                                    ErrorLogs.Write(e, "CyviMex.UI.Pages.Library.SetRadioLibrary");
                                }
                            }

                            // Compares dates only. A later time on the same day leaves the stored
                            // value unchanged.
                            if(dtNewRadio.Date <= dt2.Date)
                            {
                                dtNewRadio = dt2.Date;
                            }
                        }
                        // Waits 10 ms per added item, so a full page of 100 fills over at least
                        // one second and the UI thread gets turns between additions.
                        await Task.Delay(10);
                        // The generation is checked again when the item is added, because a newer
                        // load may have cleared the collection since the check at the top of the
                        // loop.
                        Dispatcher.Invoke(new Action(() => {
                            if (generation == System.Threading.Volatile.Read(ref loadGeneration)) radioLibraryCollection.Add(item);
                        }));
                    }

                });
                
                // Only the newest load updates the playing marker and the pager.
                if (generation != System.Threading.Volatile.Read(ref loadGeneration)) return;
                Dispatcher.Invoke(() =>
                {
                    // The playing marker is restored first, on the rows just added. The dropdown
                    // of page numbers is then rebuilt, and the pager buttons are set for the
                    // current pageNum.
                    SetListIsPlaying();
                    SetPageSelector();
                    SetPager();
                });
            }
            catch (Exception e)
            {
                ErrorLogs.Write(e, "Pages.Library.Radio.SetRadioLibrary");
            }
        }

        /// <summary>
        /// Builds the DataView sort expression "column direction" from the checked menu items. With
        /// a null or empty view it does nothing, so the breadcrumb and header arrows stay as they
        /// were.
        /// </summary>
        private void SortRadioLivrary()
        {
            if (libraryDataView != null && libraryDataView.Count > 0)
            {
                string value = "timestamp";
                string dir = "DESC";

                try
                {
                    // If more than one target were checked, the last matching check would win. The
                    // menu handlers uncheck all targets first, so normally only one is set.
                    if (MenuSortTargetTitle.IsChecked) value = "title";
                    if (MenuSortTargetStation.IsChecked) value = "station";
                    if (MenuSortTargetOnAireDate.IsChecked) value = "onairtime";
                    if (MenuSortTargetDate.IsChecked) value = "timestamp";
                    if (MenuSortTargetIsPlay.IsChecked) value = "isPlay";
                    if (MenuSortOrderAsc.IsChecked)
                    {
                        dir = "ASC";
                        breadcrumbSort.Text = "昇順";
                        breadcrumbSortMark.Text = "▲ ";
                        // The played flag is sorted the other way round. Choosing ascending with
                        // the isPlay target gives "isPlay DESC", while the breadcrumb still shows
                        // ascending.
                        if (value == "isPlay") dir = "DESC";
                    }
                    if (MenuSortOrderDesc.IsChecked)
                    {
                        dir = "DESC";
                        breadcrumbSort.Text = "降順";
                        breadcrumbSortMark.Text = "▼ ";
                        if (value == "isPlay") dir = "ASC";
                    }
                    ShowSortOrderMark();
                    // Setting Sort reorders the view straight away. An unknown column name throws,
                    // and the error is logged below.
                    libraryDataView.Sort = value + " " + dir;
                }
                catch (Exception e)
                {
                    ErrorLogs.Write(e, "Pages.Library.Radio.SortRadioLivrary");
                }
            }
        }

        /// <summary>
        /// Only the title, on-air time and recorded-date headers have arrows. With the station or
        /// isPlay target, every arrow stays hidden.
        /// </summary>
        private void ShowSortOrderMark()
        {
            //ソートの矢印を全て消しておいて、
            SortTitleOrderAsc.Visibility = Visibility.Hidden;
            SortTitleOrderDesc.Visibility = Visibility.Hidden;
            SortOnAirTimeOrderAsc.Visibility = Visibility.Hidden;
            SortOnAirTimeOrderDesc.Visibility = Visibility.Hidden;
            SortDatetimeOrderAsc.Visibility = Visibility.Hidden;
            SortDatetimeOrderDesc.Visibility = Visibility.Hidden;

            //ソートターゲット名が指定されていたら、その矢印を描画する
            if (MenuSortTargetTitle.IsChecked)
            {
                // Whenever ascending is not checked, the descending arrow is shown.
                if (MenuSortOrderAsc.IsChecked)
                {
                    SortTitleOrderAsc.Visibility = Visibility.Visible;
                }
                else
                {
                    SortTitleOrderDesc.Visibility = Visibility.Visible;
                }
            }
            if (MenuSortTargetOnAireDate.IsChecked)
            {
                if (MenuSortOrderAsc.IsChecked)
                {
                    SortOnAirTimeOrderAsc.Visibility = Visibility.Visible;
                }
                else
                {
                    SortOnAirTimeOrderDesc.Visibility = Visibility.Visible;
                }
            }
            if (MenuSortTargetDate.IsChecked)
            {
                if (MenuSortOrderAsc.IsChecked)
                {
                    SortDatetimeOrderAsc.Visibility = Visibility.Visible;
                }
                else
                {
                    SortDatetimeOrderDesc.Visibility = Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// タイトルに特定の文字列を含むアイテムを検索して、リストに表示する
        /// </summary>
        /// <param name="keyword">検索文字列</param>
        private void SearchByKeyword(string keyword)
        {
            // Replaces the view with the search result and reloads the page. The view is not
            // passed through SortRadioLivrary here, and pageNum is kept, so the loader moves it
            // back if the result has fewer pages.
            try
            {
                CyviMex.DB.Sqlite.Library lib = new CyviMex.DB.Sqlite.Library();
                libraryDataView = lib.SearchMediaByKeyword("RADIO", keyword, 3);
                SetRadioLibrary();
            }
            catch (Exception e)
            {
                ErrorLogs.Write(e, "Pages.Library.Radio.SearchByKeyword");
            }
        }

        /// <summary>
        /// Stores the played flag, 1 or 0, for the id in the given table. The displayed list is
        /// left unchanged.
        /// </summary>
        private void SetIsPlay(string id,long isPlay, string table)
        {
            try
            {
                CyviMex.DB.Sqlite.Library lib = new CyviMex.DB.Sqlite.Library();
                lib.UpdateIsPlay(id, isPlay, table);
            }
            catch(Exception e)
            {
                ErrorLogs.Write(e, "Pages.Library.Radio.SetIsPlay");
            }
        }

        /// <summary>
        /// Updates only the in-memory item on the current page. SingleOrDefault throws if two items
        /// share an id, and that error is logged.
        /// </summary>
        public void SetListIsPlay(string id, bool isPlay)
        {
            if (!string.IsNullOrEmpty(id))
            {
                try
                {
                    var rlItem = radioLibraryCollection.SingleOrDefault(x => x.id == id);
                    if (rlItem != null) rlItem.isPlay = isPlay;
                }
                catch (Exception e)
                {
                    ErrorLogs.Write(e, "Pages.Library.Radio.SetIsPlay");
                }
            }
        }

        /// <summary>
        /// When no library item is playing, nothing changes. Otherwise every marker is cleared
        /// first and the first item with the playing id is marked. If that item is on another page,
        /// no row stays marked.
        /// </summary>
        public void SetListIsPlaying()
        {
            if (!string.IsNullOrEmpty(mainWindow.LibraryPlayingId))
            {
                try
                {
                    ClearListIsPlaying();

                    var rlItem = radioLibraryCollection.FirstOrDefault(x => x.id == mainWindow.LibraryPlayingId);
                    if (rlItem != null) rlItem.isPlaying = true;
                }
                catch (Exception e)
                {
                    ErrorLogs.Write(e, "Pages.Library.Radio.SetListIsPlaying");
                }
            }
        }

        public void ClearListIsPlaying()
        {
            try
            {
                // LINQ Select is lazy, so ToList is what forces each assignment to run. The
                // resulting list itself is not kept.
                radioLibraryCollection.Select(r => r.isPlaying = false).ToList();
            }
            catch (Exception e)
            {
                ErrorLogs.Write(e, "Pages.Library.Radio.ClearListIsPlaying");
            }
        }

        /// <summary>
        /// ライブラリから項目を削除する
        /// </summary>
        /// <param name="item">削除するアイテム</param>
        private void DeleteItem(RadioLibraryItem item)
        {
            // Asks for confirmation, then stops the player if it is running this item's file. It
            // then removes the item from the database, from the view and from the current page,
            // and finally offers to delete the file.
            if(MessageBox.Show(item.title + "\n\nをライブラリから削除しますか？", "確認", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
            {
                try
                {
                    // Playback is stopped only when the player's current file is this item's path
                    // and its media player reports that it is running.
                    if (mainWindow.LinePlayer.nowPlaying == item.filepath && mainWindow.LinePlayer.MediaPlayer != null && mainWindow.LinePlayer.MediaPlayer.MplayerRunning)
                    {
                        mainWindow.LinePlayer.Closing();
                    }
                    CyviMex.DB.Sqlite.Library lib = new CyviMex.DB.Sqlite.Library();
                    lib.DelItem(item.id, "RADIO");
                    if (libraryDataView != null)
                    {
                        // Removes the matching row from the loaded view, so the count and the
                        // paging reflect the deletion without a reload.
                        for (var i = 0; i < libraryDataView.Count; i++)
                        {
                            if (libraryDataView[i]["id"].ToString() == item.id)
                            {
                                libraryDataView.Delete(i);
                            }
                        }
                    }
                    DeleteFromCollection(item);
                    // Asks a separate question. Answering No keeps the recording on disk even
                    // though its library entry is gone.
                    DeleteFile(item.filepath, item.title);
                }
                catch(Exception e)
                {
                    ErrorLogs.Write(e, "Pages.Library.Radio.DeleteItem");
                }
            }
        }

        /// <summary>
        /// 実ファイルも削除する
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="title"></param>
        private async void DeleteFile(string filePath, string title)
        {
            if(MessageBox.Show(title + "\n\nの録音ファイルも削除しますか？", "確認", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                try
                {
                    System.IO.FileInfo delfile = new System.IO.FileInfo(filePath);
                    if (delfile.Exists)
                    {
                        // Clears a read-only flag first, because deleting a read-only file through
                        // FileInfo.Delete throws.
                        if ((delfile.Attributes & System.IO.FileAttributes.ReadOnly) == System.IO.FileAttributes.ReadOnly)
                        {
                            delfile.Attributes = System.IO.FileAttributes.Normal;
                        }
                        delfile.Delete();
                        // After a 500 ms pause, it tries to remove the file's folder.
                        // Directory.Delete without the recursive flag only removes an empty
                        // folder, so a folder still holding other files stays, and that failure is
                        // ignored.
                        await Task.Delay(500);
                        try
                        {
                            Directory.Delete(System.IO.Path.GetDirectoryName(filePath));
                        }
                        catch
                        {
                        }
                    }
                }
                catch (Exception e)
                {
                    ErrorLogs.Write(e, "Library.Radio.DeleteFile:ファイルの削除に失敗しました");
                    ErrorMessage.Show("ファイルの削除に失敗しました");
                }
            }
        }

        /// <summary>
        /// リストの表示アイテムから削除する
        /// </summary>
        /// <param name="deleteitem">削除するアイテム</param>
        private void DeleteFromCollection(RadioLibraryItem deleteitem)
        {
            // Removes every item on the current page whose id matches the deleted item.
            if (deleteitem != null)
            {
                try
                {
                    for (var i = 0; i < radioLibraryCollection.Count; i++)
                    {
                        if(deleteitem.id == radioLibraryCollection[i].id)
                        {
                            radioLibraryCollection.RemoveAt(i);
                        }
                    }
                }
                catch (Exception e)
                {
                    ErrorLogs.Write(e, "Pages.Library.Radio.DeleteFromCollection");
                }
            }
        }

        /// <summary>
        /// ライブラリアイテムの情報を取得するステータス欄を表示する
        /// </summary>
        private void ShowEditMediaInfoPopup(RadioLibraryItem item)
        {
            // Fills the edit popup from the item and stores the item in the OK button's Tag.
            // EditMediaInfoOKButton_Click reads it back from there.
            try
            {
                EditMediaInfoTitle.Text = item.title;
                if (item.isPlay) EditPlayedCheckBox.IsChecked = true;
                else EditNotPlayCheckBox.IsChecked = true;
                EditMediaInfoOKButton.Tag = item;
                EditMediaInfoDetailTitleTextBox.Text = item.title;
                EditMediaInfoLayer.Visibility = Visibility.Visible;
            }
            catch(Exception e)
            {
                ErrorLogs.Write(e, "Pages.Library.Radio.ShowEditMediaInfoPopup");
            }
        }

        /// <summary>
        /// ライブラリアイテムの情報を更新実行
        /// </summary>
        private void EditMediaInfoExecute(RadioLibraryItem item)
        {
            // The played state is written to the item and to the database in every case. A title
            // is written only when the text box is not empty, so a blank box keeps the old title.
            if (EditPlayedCheckBox.IsChecked.Value)
            {
                item.isPlay = true;
                SetIsPlay(item.id, 1, "RADIO");
            }
            else
            {
                item.isPlay = false;
                SetIsPlay(item.id, 0, "RADIO");
            }

            if(!string.IsNullOrEmpty(EditMediaInfoDetailTitleTextBox.Text))
            {
                CyviMex.DB.Sqlite.Library lib = new CyviMex.DB.Sqlite.Library();
                lib.UpdateTitle(item.id, EditMediaInfoDetailTitleTextBox.Text, "RADIO");
            }

            try
            {
                // Copies the same values onto the item with this id on the current page, so the
                // list shows the change without a reload.
                var rlItem = radioLibraryCollection.SingleOrDefault(x => x.id == item.id);
                if (rlItem != null)
                {
                    rlItem.isPlay = item.isPlay;
                    if (!string.IsNullOrEmpty(EditMediaInfoDetailTitleTextBox.Text)) rlItem.title = EditMediaInfoDetailTitleTextBox.Text;
                }
            }
            catch (Exception e)
            {
                ErrorLogs.Write(e, "Pages.Library.Radio.EditMediaInfoExecute");
            }

            // Closes the popup once the update has run.
            EditMediaInfoLayer.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Offers four save formats. Choosing the first copies the file as it is; the others
        /// convert it through VideoConvert with tag options, and the chosen format index is saved
        /// as the next default.
        /// </summary>
        private void ConvertSave(RadioLibraryItem item)
        {

            SaveFileDialog dialog = new SaveFileDialog();
            dialog.RestoreDirectory = true;
            dialog.AddExtension = true;

            //保存名指定の文字列
            string filter = "無変換|*" + System.IO.Path.GetExtension(item.filepath) + "|MP3形式|*.mp3|AAC形式|*.m4a|WMA形式|*.wma";
            //保存名に付ける拡張子（filterと同順）
            string[] ext = new string[] { System.IO.Path.GetExtension(item.filepath), System.IO.Path.GetExtension(item.filepath), ".mp3", ".m4a", ".wma" };
            //ダイアログのタイトルを指定する
            dialog.Title = "ファイルを保存";
            //何も選択しないときのファイルの種類を指定する
            dialog.Filter = filter;

            // Restores the format chosen last time. The same index picks the extension of the
            // suggested file name below.
            dialog.FilterIndex = CyviMex.Properties.Settings.Default.RadioCopyFormatIndex;

            string title = item.title;

            // The cleaned title is used both for the suggested name and, in the conversion branch,
            // for the tag title.
            if (CyviMex.Properties.Settings.Default.RemoveTimeFreeFromTitle)
            {
                //タイトルからタイムフリーらしき文字列を削除
                title = FileName.RemoveTimefee(title);
            }

            string title2 = title;

            // Removing the station name affects only title2, the suggested file name, not the
            // title used for tags.
            if (Properties.Settings.Default.RemoveStationNameFromTitle)
            {
                title2 = FileName.RemoveStationName(title2);
            }

            // The suggested name is built from the on-air time. The conversion branch builds its
            // tag title from the recorded timestamp instead.
            title2 = FileName.GetRadioCopyFileName(title2, item.onairtime) + ext[dialog.FilterIndex];

            dialog.FileName = title2;

            //ダイアログを表示する
            if (dialog.ShowDialog() == true)
            {
                //「保存」ボタンが押されたとき
                if (dialog.FilterIndex == 1)
                {
                    try
                    {
                        File.Copy(item.filepath, dialog.FileName, true);
                        SendAnyNotification(item.title, "「" + item.title + "」のコピーが終了しました。", "folder", dialog.FileName, "ラジオのコピー完了");
                    }
                    catch (FileNotFoundException)
                    {
                        ErrorMessage.Show("コピー元のファイルが見つからなかったため、コピーに失敗しました。");
                    }
                    catch (DirectoryNotFoundException)
                    {
                        ErrorMessage.Show("コピー先のフォルダが存在しないため、コピーに失敗しました。");
                    }
                    catch (UnauthorizedAccessException)
                    {
                        ErrorMessage.Show("コピー先のファイルへのアクセスが拒否されたため、コピーに失敗しました。");
                    }
                    catch (Exception)
                    {
                        ErrorMessage.Show("コピーに失敗しました。");
                    }
                }
                else
                {
                    try
                    {
                        VideoConvert video = new VideoConvert();
                        // In the conversion branch, the completion notification is sent from the
                        // ConvertCompleted event, not right after Start.
                        video.ConvertCompleted += (s, e) =>
                        {
                            SendAnyNotification(item.title, "「" + item.title + "」のコピーが終了しました。", "folder", dialog.FileName, "ラジオのコピー完了");
                        };

                        string station = "";
                        // Takes the text inside square brackets in the original title. When there
                        // are several bracketed parts, the last one wins; for "A [X] B [Y]" the
                        // station is Y, and "[Y]" is then removed from the title.
                        Regex regSta = new Regex(@"\[(?<station>.*?)\]", RegexOptions.Singleline | RegexOptions.IgnoreCase);
                        for (Match m = regSta.Match(item.title); m.Success; m = m.NextMatch())
                        {
                            station = m.Groups["station"].Value;
                        }

                        if (!string.IsNullOrEmpty(station))
                        {
                            title = title.Replace("[" + station + "]", "");
                        }

                        string pfm = "";
                        if (!string.IsNullOrEmpty(item.pfm))
                        {
                            pfm = item.pfm;
                        }

                        // The tag options combine the cleaned title reformatted with the recorded
                        // timestamp, the station, pfm and that timestamp.
                        string opt = ID3.GetRadioFfmpegOptions(FileName.GetRadioCopyFileName(title, item.datetime), station, pfm, item.datetime);
                        video.Start(item.filepath, dialog.FileName, "RADIO", opt, true, false, item);

                    }
                    catch(Exception e)
                    {
                        ErrorLogs.Write(e, "Radio.ConvertSave:コピーに失敗しました");
                        ErrorMessage.Show("コピーに失敗しました。");
                    }
                }
                //フィルタのインデックスを更新
                CyviMex.Properties.Settings.Default.RadioCopyFormatIndex = dialog.FilterIndex;
                CyviMex.Properties.Settings.Default.Save();
            }
        }

        /// <summary>
        /// コンテキストメニューのアイテムから録音アイテムを取得
        /// </summary>
        /// <param name="mi">メニューアイテム</param>
        /// <returns>録音アイテム</returns>
        private RadioLibraryItem GetRadioItemFromContextMenuItem(MenuItem mi)
        {
            // Follows the chain from menu item to ContextMenu (through CommandParameter), then to
            // the row's Border (through PlacementTarget), then to the item in its Tag. Any other
            // shape along the way gives null.
            RadioLibraryItem item = null;
            if(mi != null)
            {
                try
                {
                    if (mi.CommandParameter is ContextMenu cm)
                    {
                        if (cm.PlacementTarget is Border border)
                        {
                            item = border.Tag as RadioLibraryItem;

                            return item;
                        }
                    }
                }
                catch (Exception e)
                {
                    ErrorLogs.Write(e, "Pages.Library.Radio.GetRadioItemFromContextMenuItem");
                }
            }
            return item;
        }

        /// <summary>
        /// Every notification made here has the fixed title "ラジオ" and the image type "radio", and
        /// is marked as read and not important.
        /// </summary>
        private NotificationItem SetAnyNotification(string title, string msg, string actiontype, string actvalue)
        {
            NotificationItem toastNotify = new NotificationItem
            {
                title = "ラジオ",
                imgtype = "radio",
                msg = msg,
                acttype = actiontype,
                actvalue = actvalue,
                isRead = true,
                isImportant = false
            };
            return toastNotify;
        }

        /// <summary>
        /// Stores the notification in the database, then sends a toast. Launch arguments are added
        /// only when actvalue is not empty, so a toast with an empty actvalue carries no action.
        /// </summary>
        private void SendAnyNotification(string title, string msg, string actiontype, string actvalue, string toastMsg)
        {
            try
            {
                NotificationItem toastNotify = SetAnyNotification(title, msg, actiontype, actvalue);
                var notify = new DB.Sqlite.Notification();
                notify.Add(toastNotify);
                var launchargs = new Dictionary<string, string>();

                if (!string.IsNullOrEmpty(actvalue))
                {
                    launchargs.Add("action", actiontype);
                    launchargs.Add("actvalue", actvalue);
                }
                CyviMex.Common.Toast toast = new CyviMex.Common.Toast(mainWindow);
                toast.Send(toastMsg, title, launchargs);
            }
            catch(Exception e)
            {
                ErrorLogs.Write(e, "Pages.Library.Radio.SendAnyNotification");
            }
        }

        /// <summary>
        /// ファイルインポートダイアログの表示
        /// </summary>
        private async void ShowImportFilesDialog()
        {
            // Lets the user pick several audio files and imports them one by one with a progress
            // dialog.
            var dialog = new CommonOpenFileDialog("音声ファイル選択");
            dialog.RestoreDirectory = true;
            dialog.Multiselect = true;
            dialog.Filters.Add(new CommonFileDialogFilter("音声ファイル", "*.mp3;*.flv;*.m4a;*.wav;*.mp4"));
            if(dialog.ShowDialog() == CommonFileDialogResult.Ok)
            {
                if(dialog.FileNames.Count() > 0)
                {
                    try
                    {
                        // Reset on every run. Closing the progress dialog sets it, and that
                        // includes the Close call after the loop.
                        isImportFilesCanceled = false;
                        //プログレスバー準備
                        ProgressDialog pd = new ProgressDialog();
                        pd.Closed += (s, e) =>
                        {
                            isImportFilesCanceled = true;
                        };
                        pd.TitleTextBlock.Text = "ファイルインポート";
                        var cntall = dialog.FileNames.Count();
                        pd.ProgressBar.Maximum = cntall;
                        pd.Show();

                        // Starts at 1, so the first file shows as [1/N] and the progress bar
                        // reaches N on the last file.
                        var cnt = 1;
                        foreach (var af in dialog.FileNames)
                        {
                            if (isImportFilesCanceled)
                            {
                                break;
                            }
                            pd.PrograssText.Text = "[" + cnt.ToString() + "/" + cntall.ToString() + "] " + System.IO.Path.GetFileNameWithoutExtension(af) + "をインポート";
                            pd.ProgressBar.Value = cnt;
                            // Each file is imported on a background thread, and the files are
                            // awaited one after another. The list is reloaded after each one; each
                            // reload starts a new generation, so an unfinished earlier reload
                            // stops.
                            await ImportFileAsync(af);
                            ResetRadioLibrary();
                            cnt++;
                        }

                        pd.Close();

                        // Sent after the loop ends, whether every file was imported or the dialog
                        // was closed early.
                        SendAnyNotification("ラジオ", "インポートが終了しました", "page", "library.RADIO", "インポートが終了しました");
                    }
                    catch(Exception e)
                    {
                        ErrorLogs.Write(e, "Pages.Library.Radio.ShowImportFilesDialog");
                        ErrorMessage.Show("インポートに失敗しました。" + Environment.NewLine + e.Message);
                    }
                }
            }
        }

        /// <summary>
        /// ディレクトリインポートダイアログの表示
        /// </summary>
        private async void ShowImportDirectoryDialog()
        {
            // Lets the user pick folders, collects every matching audio file beneath them, and
            // imports those files the same way as the file dialog does.
            var dialog = new CommonOpenFileDialog("ディレクトリを選択");
            dialog.IsFolderPicker = true;
            dialog.RestoreDirectory = true;
            dialog.Multiselect = true;
            if (dialog.ShowDialog() == CommonFileDialogResult.Ok)
            {
                if (dialog.FileNames.Count() > 0)
                {
                    try
                    {
                        isImportDirectoryCanceled = false;
                        ProgressDialog pd = new ProgressDialog();
                        pd.Closed += (s, e) =>
                        {
                            isImportDirectoryCanceled = true;
                        };
                        pd.TitleTextBlock.Text = "ファイルインポート";
                        pd.PrograssText.Text = "音声ファイルを検索中";
                        pd.Show();
                        var tgtfiles = new List<string>();
                        foreach (var af in dialog.FileNames)
                        {
                            // Searches all subfolders on the UI thread. EndsWith here is
                            // case-sensitive, so a file ending in .MP3 is skipped, and .mp4, which
                            // the file dialog accepts, is not in this list.
                            IEnumerable<string> divfiles = Directory.EnumerateFiles($@"{af}", "*.*", SearchOption.AllDirectories).Where(s => s.EndsWith(".mp3") || s.EndsWith(".flv") || s.EndsWith(".m4a") || s.EndsWith(".wav"));
                            tgtfiles.AddRange(divfiles);
                        }

                        // The total is known only after every folder has been searched, so the
                        // progress maximum is set here.
                        var cntall = tgtfiles.Count;
                        pd.ProgressBar.Maximum = cntall;
                        var cnt = 1;
                        foreach (var af in tgtfiles)
                        {
                            if (isImportDirectoryCanceled)
                            {
                                break;
                            }
                            pd.PrograssText.Text = "[" + cnt.ToString() + "/" + cntall.ToString() + "] " + System.IO.Path.GetFileNameWithoutExtension(af) + "をインポート";
                            pd.ProgressBar.Value = cnt;
                            await ImportFileAsync(af);
                            ResetRadioLibrary();
                            cnt++;
                        }


                        pd.Close();
                        SendAnyNotification("ラジオ", "インポートが終了しました", "page", "library.RADIO", "インポートが終了しました");
                    }
                    catch(Exception e)
                    {
                        ErrorLogs.Write(e, "Pages.Library.Radio.ShowImportDirectoryDialog");
                        ErrorMessage.Show("インポートに失敗しました。" + Environment.NewLine + e.Message);
                    }
                }
            }
        }

        /// <summary>
        /// Runs ImportFile on a thread-pool thread, so the import loops can await each file in
        /// turn.
        /// </summary>
        private async Task ImportFileAsync(string filePath)
        {
            await Task.Run(() =>
            {
                ImportFile(filePath);
            });
        }

        /// <summary>
        /// ファイルをインポートする
        /// </summary>
        /// <param name="filePath">インポートするファイルのパス</param>
        private void ImportFile(string filePath) {
            // Adds one file to the RADIO table. The title is the file name, the start time is the
            // last write time, duration comes from ffmpeg, and extra is "import". Any error is
            // logged and the file is skipped.
            CyviMex.DB.Sqlite.Library lib = new DB.Sqlite.Library();
            var ff = new FfmpegController();
            TimeSpan duration = new TimeSpan();
            // If ffmpeg fails or its duration does not parse, duration stays at zero and is stored
            // as 00:00:00.
            try { TimeSpan.TryParse(ff.GetVideoInfo(filePath).duration, out duration); } catch { }


            try
            {
                    // A RadioLibraryDBItem is filled here and passed to lib.AddRadio.
                    DB.Sqlite.Library.RadioLibraryDBItem item = new DB.Sqlite.Library.RadioLibraryDBItem();

                    // タイトル取得
                    item.title = Path.GetFileNameWithoutExtension(filePath);

                    //  ファイルパス取得
                    item.filepath = filePath;

                    //  開始時間を初期化
                    item.startDt = DateTime.MinValue;

                    //  開始時間に指定したファイルの作成時間を代入する
                    item.startDt = File.GetLastWriteTime(filePath);

                    //  ファイルパスからFFmpegを使って再生時間を取得、秒から時間のフォーマットに変更
                    item.duration = duration.ToString(@"hh\:mm\:ss");

                    //  extraを"import"とする
                    item.extra = "import";

                    //  放送時間を初期化
                    DateTime onairtime = getOnairTimeFromFileName(item.title);

                    // When the name contains an underscore followed by fourteen digits in
                    // yyyyMMddHHmmss form, those digits become the on-air time. Every run of an
                    // underscore and fourteen digits is then removed from the title.
                    if (onairtime != DateTime.MinValue)
                    {
                        item.onairtime = onairtime;
                        item.title = Regex.Replace(item.title, "_\\d{14}", string.Empty);
                    }
                    else
                    {
                        // Without such a suffix, the on-air time stays at DateTime.MinValue, and
                        // the list shows that as the dashed placeholder.
                        item.onairtime = DateTime.MinValue;
                    }

                    //DBにItemのデータを書き込む

                    lib.AddRadio(item);
            }

            catch (Exception e)
            {
                ErrorLogs.Write(e, "Pages.Library.Radio.ImportFile");
            }
        }

        /// <summary>
        /// ファイル名 [放送局]_yyyyMMddHHmmss から放送開始時間を取得する
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        private DateTime getOnairTimeFromFileName(string filename)
        {
            // Uses the first underscore followed by fourteen digits. With no match, the group
            // value is empty, TryParseExact fails, and DateTime.MinValue is returned. The same
            // happens for digits that do not form a valid date and time.
            Match match = Regex.Match(filename, @"_(?<datetime>\d{14})");
            DateTime dt = DateTime.MinValue;
            DateTime.TryParseExact(match.Groups["datetime"].Value, "yyyyMMddHHmmss", new CultureInfo("ja-JP"), DateTimeStyles.AssumeLocal, out dt);
            return dt;
        }

        /// <summary>
        /// Unchecks all five sort targets and leaves the order items as they are. Every caller then
        /// checks exactly one target.
        /// </summary>
        private void resetSotrTarget()
        {
            MenuSortTargetTitle.IsChecked = false;
            MenuSortTargetStation.IsChecked = false;
            MenuSortTargetOnAireDate.IsChecked = false;
            MenuSortTargetDate.IsChecked = false;
            MenuSortTargetIsPlay.IsChecked = false;
        }

        /// <summary>
        /// ページャー表示
        /// </summary>
        private void SetPager()
        {
            // Hides every pager control, then shows only those that apply. An empty page leaves
            // them all hidden.
            PageTopPanel.Visibility = Visibility.Hidden;
            PageButtomPanel.Visibility = Visibility.Hidden;

            //一度全てコントローラーを非表示状態にしておいて
            PageTop_top.Visibility = Visibility.Collapsed;
            PageBack_top.Visibility = Visibility.Collapsed;
            PageForward_top.Visibility = Visibility.Collapsed;
            PageLast_top.Visibility = Visibility.Collapsed;
            PageTop_buttom.Visibility = Visibility.Collapsed;
            PageBack_buttom.Visibility = Visibility.Collapsed;
            PageForward_buttom.Visibility = Visibility.Collapsed;
            PageLast_buttom.Visibility = Visibility.Collapsed;
            PageSelector_top.Visibility = Visibility.Collapsed;
            PageSelector_buttom.Visibility = Visibility.Collapsed;

            if (radioLibraryCollection.Count > 0)
            {
                // The page panels and dropdowns appear only when there is more than one page.
                // Example: 250 rows make 3 pages; on page 1 only forward and last are shown.
                if (1 < this.GetLastPageNum())
                {
                    PageTopPanel.Visibility = Visibility.Visible;
                    PageButtomPanel.Visibility = Visibility.Visible;
                    PageSelector_top.Visibility = Visibility.Visible;
                    PageSelector_buttom.Visibility = Visibility.Visible;
                }

                if (pageNum > 1)
                {
                    PageBack_top.Visibility = Visibility.Visible;
                    PageTop_top.Visibility = Visibility.Visible;
                    PageBack_buttom.Visibility = Visibility.Visible;
                    PageTop_buttom.Visibility = Visibility.Visible;
                }
                if (pageNum < this.GetLastPageNum())
                {
                    PageForward_top.Visibility = Visibility.Visible;
                    PageLast_top.Visibility = Visibility.Visible;
                    PageForward_buttom.Visibility = Visibility.Visible;
                    PageLast_buttom.Visibility = Visibility.Visible;
                }
            }

            // Both dropdowns are kept on the same page number.
            PageSelector_top.SelectedValue = pageNum;
            PageSelector_buttom.SelectedValue = pageNum;
        }

        /// <summary>
        /// Clears both dropdowns on the UI thread, then adds the numbers 1 to the last page from a
        /// background task. Dispatcher.Invoke is synchronous, so each lambda reads i before the
        /// loop increments it.
        /// </summary>
        private async void SetPageSelector()
        {
            var lastPageNum = this.GetLastPageNum();
            PageSelector_top.Items.Clear();
            PageSelector_buttom.Items.Clear();
            await Task.Run(() =>
            {
                for (int i = 1; lastPageNum >= i; i++)
                {
                    Dispatcher.Invoke(new Action(() =>
                    {
                        PageSelector_top.Items.Add(i);
                        PageSelector_buttom.Items.Add(i);
                    }));
                }
            });
        }

        /// <summary>
        /// Returns ceiling(Count / perPage). Examples: 250 rows give 3, 200 give 2 and 0 give 0. A
        /// result of 0 is why the loader clamps pageNum to at least 1.
        /// </summary>
        private int GetLastPageNum()
        {
            return Convert.ToInt32(Math.Ceiling((double)libraryDataView.Count / perPage));
        }

        private void RadioLiblaryButton_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Pressing Enter searches when there is text. With an empty box, it reloads and resorts
        /// the full library.
        /// </summary>
        private void KeywordTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                if (!string.IsNullOrEmpty(KeywordTextBox.Text))
                {
                    SearchByKeyword(KeywordTextBox.Text);
                }
                else
                {
                    ResetRadioLibrary();
                }
            }
        }


        private void KeywordTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {

        }

        /// <summary>
        /// Behaves the same as pressing Enter in the keyword box.
        /// </summary>
        private void KeywordSearchButton_Click(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrEmpty(KeywordTextBox.Text))
            {
                SearchByKeyword(KeywordTextBox.Text);
            }
            else
            {
                ResetRadioLibrary();
            }
        }

        /// <summary>
        /// Each sort-target handler leaves only its own target checked, resorts the current view
        /// and reloads the current page. A keyword search result is kept, and so is pageNum.
        /// </summary>
        private void MenuSortTargetTitle_Click(object sender, RoutedEventArgs e)
        {
            resetSotrTarget();
            MenuSortTargetTitle.IsChecked = true;
            SortRadioLivrary();
            SetRadioLibrary();
        }

        private void MenuSortTargetStation_Click(object sender, RoutedEventArgs e)
        {
            resetSotrTarget();
            MenuSortTargetStation.IsChecked = true;
            SortRadioLivrary();
            SetRadioLibrary();
        }

        private void MenuSortTargetOnAireDate_Click(object sender, RoutedEventArgs e)
        {
            resetSotrTarget();
            MenuSortTargetOnAireDate.IsChecked = true;
            SortRadioLivrary();
            SetRadioLibrary();
        }

        private void MenuSortTargetDate_Click(object sender, RoutedEventArgs e)
        {
            resetSotrTarget();
            MenuSortTargetDate.IsChecked = true;
            SortRadioLivrary();
            SetRadioLibrary();
        }

        /// <summary>
        /// With this target the requested order is inverted when the sort string is built.
        /// </summary>
        private void MenuSortTargetIsPlay_Click(object sender, RoutedEventArgs e)
        {
            resetSotrTarget();
            MenuSortTargetIsPlay.IsChecked = true;
            SortRadioLivrary();
            SetRadioLibrary();
        }

        /// <summary>
        /// The two order handlers keep ascending and descending mutually exclusive, then resort and
        /// reload.
        /// </summary>
        private void MenuSortOrderAsc_Click(object sender, RoutedEventArgs e)
        {
            MenuSortOrderAsc.IsChecked = true;
            MenuSortOrderDesc.IsChecked = false;
            SortRadioLivrary();
            SetRadioLibrary();
        }

        private void MenuSortOrderDesc_Click(object sender, RoutedEventArgs e)
        {
            MenuSortOrderAsc.IsChecked = false;
            MenuSortOrderDesc.IsChecked = true;
            SortRadioLivrary();
            SetRadioLibrary();
        }

        /// <summary>
        /// Opens the button's context menu at the button on a normal left click.
        /// </summary>
        private void SortButton_Click(object sender, RoutedEventArgs e)
        {
            ContextMenu cm = SortButton.ContextMenu;
            cm.PlacementTarget = (sender as Button);
            cm.IsOpen = true;
        }

        private void ImportButton_Click(object sender, RoutedEventArgs e)
        {
            ContextMenu cm = ImportButton.ContextMenu;
            cm.PlacementTarget = (sender as Button);
            cm.IsOpen = true;
        }

        private void ImportFilesButton_Click(object sender, RoutedEventArgs e)
        {
            ShowImportFilesDialog();
        }

        private void ImportDirectoryButton_Click(object sender, RoutedEventArgs e)
        {
            ShowImportDirectoryDialog();
        }

        /// <summary>
        /// The second click of a double click returns early, so only the first click starts
        /// playback.
        /// </summary>
        private void ItemBox_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if(e.ClickCount >= 2)
                {
                    return;
                }
                Border border = (Border)sender;
                RadioLibraryItem item = (RadioLibraryItem)border.Tag;
                // When the SavePlayaerDirectory setting names an existing file, that program is
                // started with the item's quoted path. Otherwise the built-in player gets the
                // whole current page and this item's index.
                if (!string.IsNullOrEmpty(CyviMex.Properties.Settings.Default.SavePlayaerDirectory) && System.IO.File.Exists(CyviMex.Properties.Settings.Default.SavePlayaerDirectory))
                {
                    System.Diagnostics.Process p = new System.Diagnostics.Process();
                    ProcessStartInfo pInfo = new ProcessStartInfo();
                    pInfo.FileName = CyviMex.Properties.Settings.Default.SavePlayaerDirectory;
                    pInfo.Arguments = "\"" + item.filepath + "\"";
                    p.StartInfo = pInfo;
                    p.Start();
                }
                else
                {
                    var index = radioLibraryCollection.IndexOf(item);
                    mainWindow.LinePlayer.PlayRadioList(radioLibraryCollection,index,true, "RADIO");
                }

                // Marks the item as played in memory and in the database and records it as playing
                // on the main window. The later SetListIsPlaying call, and every reload, uses that
                // id to restore the marker.
                item.isPlay = true;
                SetListIsPlay(item.id, true);
                SetIsPlay(item.id, 1, "RADIO");
                mainWindow.LibraryPlayingId = item.id;
                item.isPlaying = true;
                SetListIsPlaying();
            }
            catch(Exception ex)
            {
                ErrorLogs.Write(ex, "Pages.Library.Radio.ItemBox_MouseLeftButtonDown");
            }
        }

        /// <summary>
        /// 編集モードボタンわ押したとき
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void EditModeButton_Click(object sender, RoutedEventArgs e)
        {
            // Flips edit mode. The setter restyles the button and switches the edit controls'
            // visibility resource.
            if (!isEditMod)
            {
                isEditMod = true;
            }
            else
            {
                isEditMod = false;
            }
        }

        /// <summary>
        /// 編集モードでごみ箱ボタンわ押したとき
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void EditModeDeleteMediaButton_Click(object sender, RoutedEventArgs e)
        {
            // In edit mode, the delete and edit buttons carry their row's item in Tag.
            Button button = (Button) sender;
            RadioLibraryItem item = (RadioLibraryItem)button.Tag;

            DeleteItem(item);
        }

        /// <summary>
        /// ライブラリアイテムの編集ボタンを押したとき
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void EditModeMediaInfoEditButton_Click(object sender, RoutedEventArgs e)
        {
            Button button = (Button)sender;
            RadioLibraryItem item = (RadioLibraryItem)button.Tag;
            ShowEditMediaInfoPopup(item);
        }

        private void EditMediaInfoLayerCloseButton_Click(object sender, RoutedEventArgs e)
        {
            EditMediaInfoLayer.Visibility = Visibility.Collapsed;
        }

        private void EditMediaInfoCancelButton_Click(object sender, RoutedEventArgs e)
        {
            EditMediaInfoLayer.Visibility = Visibility.Collapsed;
        }

        private void EditMediaInfoOKButton_Click(object sender, RoutedEventArgs e)
        {
            Button button = (Button)sender;
            RadioLibraryItem item = (RadioLibraryItem)button.Tag;
            EditMediaInfoExecute(item);
        }

        /// <summary>
        /// A button with no item in its Tag does nothing.
        /// </summary>
        private void ConvertSaveButton_Click(object sender, RoutedEventArgs e)
        {
            Button button = (Button)sender;
            RadioLibraryItem item = (RadioLibraryItem)button.Tag;

            if (item != null)
            {
                ConvertSave(item);
            }
        }

        private void MenuItem_Copy_Click(object sender, RoutedEventArgs e)
        {
            var item = GetRadioItemFromContextMenuItem((sender as MenuItem));
            if (item != null)
            {
                ConvertSave(item);
            }
        }

        /// <summary>
        /// Files ending in .flv or .mp4 are first converted to an mp3 beside the original, with the
        /// same base name, and that mp3 is added. Other files are added as they are. The extension
        /// check is case-sensitive.
        /// </summary>
        private async void MenuItem_AddiTunes_Click(object sender, RoutedEventArgs e)
        {
            var item = GetRadioItemFromContextMenuItem((sender as MenuItem));
            if (item != null)
            {
                try
                {
                    string filepath = item.filepath;
                    var ext = Path.GetExtension(filepath);

                    if (ext == ".flv" || ext == ".mp4")
                    {
                        string newFileName = Path.GetDirectoryName(filepath) + "\\" + Path.GetFileNameWithoutExtension(filepath) + ".mp3";
                        // The tag title is built from the item title and the recorded timestamp,
                        // and then has the last bracketed station removed.
                        string title = FileName.GetRadioCopyFileName(item.title, item.datetime);

                        string station = "";
                        Regex regSta = new Regex(@"\[(?<station>.*?)\]", RegexOptions.Singleline | RegexOptions.IgnoreCase);
                        for (Match m = regSta.Match(item.title); m.Success; m = m.NextMatch())
                        {
                            station = m.Groups["station"].Value;
                        }

                        if (!string.IsNullOrEmpty(station))
                        {
                            title = title.Replace("[" + station + "]", "");
                        }

                        string pfm = "";
                        if (!string.IsNullOrEmpty(item.pfm))
                        {
                            pfm = item.pfm;
                        }

                        string opt = ID3.GetRadioFfmpegOptions(title, station, pfm, item.datetime);
                        await MusicConvert.StartAsync(filepath, newFileName, "RADIO", opt, true);
                        filepath = newFileName;
                    }
                    iTunes.AddFile(filepath);
                }
                catch
                {
                    SendAnyNotification(item.title, "「" + item.title + "」のiTunes登録に失敗しました。", "error", "", "動画のiTunes登録に失敗");
                }
            }
        }

        private void MenuItem_Edit_Click(object sender, RoutedEventArgs e)
        {
            var item = GetRadioItemFromContextMenuItem((sender as MenuItem));

            if (item != null)
            {
                ShowEditMediaInfoPopup(item);
            }
        }

        private void MenuItem_Delete_Click(object sender, RoutedEventArgs e)
        {
            var item = GetRadioItemFromContextMenuItem((sender as MenuItem));

            if (item != null)
            {
                DeleteItem(item);
            }
        }

        /// <summary>
        /// Clicking the header of the current sort column flips the order. Clicking another column
        /// switches to it and keeps the order. Either way ResetRadioLibrary reloads from the
        /// database, which drops any keyword search.
        /// </summary>
        private void ColumnHeaderTitle_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (MenuSortTargetTitle.IsChecked)
            {
                if (MenuSortOrderAsc.IsChecked)
                {
                    resetSotrTarget();
                    MenuSortOrderAsc.IsChecked = false;
                    MenuSortOrderDesc.IsChecked = true;
                }
                else
                {
                    resetSotrTarget();
                    MenuSortOrderAsc.IsChecked = true;
                    MenuSortOrderDesc.IsChecked = false;
                }
            }
            else
            {
                resetSotrTarget();
            }
            MenuSortTargetTitle.IsChecked = true;
            this.ResetRadioLibrary();
        }

        /// <summary>
        /// Same header rule as the title column, for the on-air time.
        /// </summary>
        private void ColumnHeaderOnAirTime_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (MenuSortTargetOnAireDate.IsChecked)
            {
                if (MenuSortOrderAsc.IsChecked)
                {
                    resetSotrTarget();
                    MenuSortOrderAsc.IsChecked = false;
                    MenuSortOrderDesc.IsChecked = true;
                }
                else
                {
                    resetSotrTarget();
                    MenuSortOrderAsc.IsChecked = true;
                    MenuSortOrderDesc.IsChecked = false;
                }
            }
            else
            {
                resetSotrTarget();
            }
            MenuSortTargetOnAireDate.IsChecked = true;
            this.ResetRadioLibrary();
        }

        /// <summary>
        /// Same header rule as the title column, for the recorded date.
        /// </summary>
        private void ColumnHeaderDatetime_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (MenuSortTargetDate.IsChecked)
            {
                if (MenuSortOrderAsc.IsChecked)
                {
                    resetSotrTarget();
                    MenuSortOrderAsc.IsChecked = false;
                    MenuSortOrderDesc.IsChecked = true;
                }
                else
                {
                    resetSotrTarget();
                    MenuSortOrderAsc.IsChecked = true;
                    MenuSortOrderDesc.IsChecked = false;
                }
            }
            else
            {
                resetSotrTarget();
            }
            MenuSortTargetDate.IsChecked = true;
            this.ResetRadioLibrary();
        }

        private void PageTop_Click(object sender, RoutedEventArgs e)
        {
            pageNum = 1;
            this.SetRadioLibrary();
        }

        /// <summary>
        /// Stops at page 1.
        /// </summary>
        private void PageBack_Click(object sender, RoutedEventArgs e)
        {
            pageNum--;
            if (pageNum <= 1)
            {
                pageNum = 1;
            }

            this.SetRadioLibrary();
        }

        /// <summary>
        /// On an empty library this sets pageNum to 0, and the loader raises it back to 1.
        /// </summary>
        private void PageLast_Click(object sender, RoutedEventArgs e)
        {
            pageNum = this.GetLastPageNum();
            this.SetRadioLibrary();
        }
        /// <summary>
        /// Moves forward only while the page is below the last one. The list is reloaded either
        /// way.
        /// </summary>
        private void PageForward_Click(object sender, RoutedEventArgs e)
        {
            if (this.GetLastPageNum() > pageNum)
            {
                pageNum++;
            }
            this.SetRadioLibrary();
        }

        private void PageSelector_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        /// <summary>
        /// The dropdown holds boxed ints, so the cast matches. The list reloads even if the same
        /// page was chosen.
        /// </summary>
        private void PageSelector_top_DropDownClosed(object sender, EventArgs e)
        {
            if (PageSelector_top.SelectedValue != null)
            {
                pageNum = (int)PageSelector_top.SelectedValue;
            }

            this.SetRadioLibrary();
        }

        private void PageSelector_buttom_DropDownClosed(object sender, EventArgs e)
        {
            if (PageSelector_buttom.SelectedValue != null)
            {
                pageNum = (int)PageSelector_buttom.SelectedValue;
            }
            this.SetRadioLibrary();
        }

        /// <summary>
        /// Gives keyboard focus to the scroll viewer. It then reports "Library/" plus this class
        /// name, "Library/Radio", together with mainWindow.physicalAddress.
        /// </summary>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            PageScrollViewer.Focus();

            WebAnalytics.Send("Library/" + this.GetType().Name, mainWindow.physicalAddress);
        }
    }
}
