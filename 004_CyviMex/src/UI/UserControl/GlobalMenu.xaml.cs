/*
 * Code-behind for the global menu bar. It keeps the back and forward page history, drives a
 * notification popup filled from the local Notification store, shows an update button when a newer
 * version is found, and matches its window items to the main window's state. Every completed
 * navigation is reported through AddPageHistory, which updates two string stacks and the current
 * page key. BackPageHistory and ForwardPageHistory set a flag before they navigate, and the next
 * AddPageHistory call reads and clears that flag, so that call must follow the navigation they
 * start. Every public method except ChangePageHistory catches and logs its own exceptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Data;
using CyviMex.Common;
using CyviMex.DB.Sqlite;

namespace CyviMex.UI.UserControl
{
    /// <summary>
    /// GlobalMenu.xaml の相互作用ロジック
    /// </summary>
    public partial class GlobalMenu : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Taken from the application's main window when the control is created; UserControl_Loaded
        /// skips its setup when this is null, while the other handlers expect a MainWindow.
        /// </summary>
        MainWindow mainWindow = System.Windows.Application.Current.MainWindow as MainWindow;

        // ページ遷移履歴一覧
        public List<string> pageHistory = new List<string>();
        // 進むページ遷移履歴一覧
        public List<string> pageForwardHistory = new List<string>();
        // 現在のページ遷移名
        public string pageNow = null;
        // 戻るページ遷移履歴一覧の判別
        public bool isBackPage = false;
        // 進むページ遷移履歴一覧の判別
        public bool isForwardPage = false;

        public GlobalMenu()
        {
            InitializeComponent();
        }
        /// <summary>
        /// 通知ポップアップを開く
        /// </summary>
        public void OpenNotificationPopup()
        {
            try
            {
                // The list is filled before the popup opens, so stored notifications are visible
                // at once; the main window's notification check and the version check then run
                // while the popup is showing.
                ResetNotificationListView();
                NotificationPopup.IsOpen = true;
                mainWindow.CheckNotifications();
                CheckNewVersion();
            }
            catch (Exception e1) { ErrorLogs.Write(e1, "CyviMex.UI.UserControl.GlobalMenu."); }
        }

        /// <summary>
        /// 通知欄をリセットする
        /// </summary>
        public void ResetNotificationListView()
        {
            try
            {
                Notification notification = new Notification();
                DataView dv = notification.GetAll(6);
                // When the store returns no rows, the list keeps its previous ItemsSource and the
                // main window's last check time is not changed.
                if (dv.Count > 0)
                {
                    ObservableCollection<NotificationItem> items = NotificationItem.SetNotificationItemFromDataView(dv);
                    NotificationListView.ItemsSource = items;
                    DateTime recieveTime;
                    // Only row 0 sets the time, so GetAll's row order decides which notification
                    // counts as the latest. If the text does not parse, TryParse leaves
                    // DateTime.MinValue, and that value is stored anyway.
                    DateTime.TryParse(dv[0]["timestamp"].ToString(), out recieveTime);
                    mainWindow.NotificationLastCheckDateTime = recieveTime;
                }
            }
            catch (Exception e2) { ErrorLogs.Write(e2, "CyviMex.UI.UserControl.GlobalMenu.ResetNotificationListView"); }
        }

        /// <summary>
        /// 新しいバージョンがあるか確認
        /// </summary>
        public async void CheckNewVersion()
        {
            try
            {
                Update update = new Update();
                // Because this method is async void, callers carry on at once and the button
                // changes only when the check finishes; if the check throws, the button keeps its
                // current visibility and the error is logged.
                if (await update.CheckNewVersion())
                {
                    UpdateButton.Visibility = Visibility.Visible;
                }
                else
                {
                    UpdateButton.Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception e1) { ErrorLogs.Write(e1, "CyviMex.UI.UserControl.GlobalMenu.CheckNewVersion"); }
        }

        /// <summary>
        /// ページ遷移ボタンの有効無効処理
        /// </summary>
        public void ChangePageHistory()
        {
            // Each history button is enabled exactly when its stack holds at least one entry;
            // AddPageHistory calls this after every change to the stacks.
            if (pageHistory.Count == 0)
            {
                PageBackButton.IsEnabled = false;
            }
            else
            {
                PageBackButton.IsEnabled = true;
            }

            if (pageForwardHistory.Count == 0)
            {
                PageForwardButton.IsEnabled = false;
            }
            else
            {
                PageForwardButton.IsEnabled = true;
            }
        }

        /// <summary>
        /// ページ遷移処理
        /// </summary>
        /// <param name="page"></param>
        public void AddPageHistory(string page)
        {
            try
            {
                // A normal move pushes the page being left, unless no page was shown yet or the
                // key is unchanged. Example: with "home" shown, going to "radio" gives back [...,
                // home] and clears the forward stack. After Back from "radio", isBackPage is set,
                // so this branch is skipped: "radio" is not pushed, because BackPageHistory
                // already moved it to the forward stack.
                if (!isBackPage)
                {
                    if (!string.IsNullOrEmpty(pageNow) && pageNow != page)
                    {
                        pageHistory.Add(pageNow);
                    }

                    // Caps the back stack at 30 keys; the 31st push drops the oldest entry, at
                    // index 0.
                    if (pageHistory.Count > 30)
                    {
                        pageHistory.RemoveAt(0);
                    }

                    // A forward move keeps the remaining forward entries so Forward can be pressed
                    // again, while any other new navigation makes them stale and clears them.
                    // Unlike a back move, a forward move still pushes the page being left onto the
                    // back stack above.
                    if (!isForwardPage)
                    {
                        pageForwardHistory.Clear();
                    }
                    else
                    {
                        isForwardPage = false;
                    }
                }
                else
                {
                    isBackPage = false;
                }

                // This runs for every kind of move, so pageNow always names the page reported
                // last.
                pageNow = page;

                ChangePageHistory();
            }
            catch (Exception e1) { ErrorLogs.Write(e1, "CyviMex.UI.UserControl.GlobalMenu.AddPageHistory"); }
        }

        /// <summary>
        /// 戻るページ遷移処理
        /// </summary>
        public void BackPageHistory()
        {
            try
            {
                if (pageHistory.Count > 0)
                {
                    // Stays set until the next AddPageHistory call; that call treats its page as a
                    // back move and only clears the flag.
                    isBackPage = true;
                    // 次に進むページ遷移履歴一覧へ移行
                    if (!string.IsNullOrEmpty(pageNow))
                    {
                        // The page being left becomes the top of the forward stack, so Forward
                        // returns to it.
                        pageForwardHistory.Add(pageNow);
                    }
                    // The end of the list is the top of the stack: the most recent entry is read
                    // and then removed.
                    string page = pageHistory.Last();
                    pageHistory.RemoveAt(pageHistory.Count - 1);

                    // History moves go through NavigateStartPage, while the menu buttons use
                    // NavigatePage.
                    mainWindow.NavigateStartPage(page);
                }
            }
            catch (Exception e1) { ErrorLogs.Write(e1, "CyviMex.UI.UserControl.GlobalMenu.BackPageHistory"); }
        }

        /// <summary>
        /// 進むページ遷移処理
        /// </summary>
        public void ForwardPageHistory()
        {
            try
            {
                if (pageForwardHistory.Count > 0)
                {
                    // Tells the next AddPageHistory call to keep the rest of the forward stack
                    // instead of clearing it.
                    isForwardPage = true;

                    string page = pageForwardHistory.Last();
                    pageForwardHistory.RemoveAt(pageForwardHistory.Count - 1);

                    mainWindow.NavigateStartPage(page);
                }
            }
            catch (Exception e1) { ErrorLogs.Write(e1, "CyviMex.UI.UserControl.GlobalMenu.ForwardPageHistory"); }

        }

        // ウィンドウを閉じる
        private void Close_CmdExecuted(object sender, RoutedEventArgs e)
        {
            mainWindow.CloseMainWindow();
        }

        // ウィンドウの状態が変更した場合
        private void MainWindow_StateChanged(object sender, EventArgs e)
        {
            // Only Normal and Maximized switch the items; a Minimized state leaves them as they
            // were.
            if (mainWindow.WindowState == WindowState.Normal)
            {
                this.MenuItem_WindowNormal.Visibility = Visibility.Collapsed;
                this.MenuItem_WindowMaximize.Visibility = Visibility.Visible;
            }
            else if (mainWindow.WindowState == WindowState.Maximized)
            {
                this.MenuItem_WindowNormal.Visibility = Visibility.Visible;
                this.MenuItem_WindowMaximize.Visibility = Visibility.Collapsed;
            }
        }

        // ウインドウを最大化
        private void MenuItem_WindowMaximized_Click(object sender, RoutedEventArgs e)
        {
            this.mainWindow.WindowState = WindowState.Maximized;
        }
        // ウインドウを最小化
        private void MenuItem_WindowMinimized_Click(object sender, RoutedEventArgs e)
        {
            this.mainWindow.WindowState = WindowState.Minimized;
        }
        // ウインドウを復元
        private void MenuItem_WindowNormal_Click(object sender, RoutedEventArgs e)
        {
            this.mainWindow.WindowState = WindowState.Normal;
        }
        /// <summary>
        /// ラジオページに移動
        /// </summary>
        private void RadioButton_Click(object sender, RoutedEventArgs e)
        {
            mainWindow.NavigatePage("radio");
        }
        /// <summary>
        /// 画像配信ページに移動
        /// </summary>
        private void VideoButton_Click(object sender, RoutedEventArgs e)
        {
            mainWindow.NavigatePage("video");
        }
        /// <summary>
        /// お気に入り番組ページに移動
        /// </summary>
        private void LibraryButton_Click(object sender, RoutedEventArgs e)
        {
            mainWindow.NavigatePage("library");
        }
        /// <summary>
        /// 設定ページに移動
        /// </summary>
        private void SettingButton_Click(object sender, RoutedEventArgs e)
        {
            mainWindow.NavigatePage("settings");
        }
        /// <summary>
        /// インフォメーションページに移動
        /// </summary>
        private void InfomationButton_Click(object sender, RoutedEventArgs e)
        {
            mainWindow.NavigatePage("infomation");
        }
        /// <summary>
        /// ホームページに移動
        /// </summary>
        private void HomeButton_Click(object sender, RoutedEventArgs e)
        {
            mainWindow.NavigatePage("home");
        }

        /// <summary>
        /// 通知ボタンクリック
        /// </summary>
        private void NotificationButton_Click(object sender, RoutedEventArgs e)
        {
            // The same button opens the popup, with a fresh list and checks, or closes it if it is
            // already open.
            if (NotificationPopup.IsOpen)
            {
                NotificationPopup.IsOpen = false;
            }
            else
            {
                OpenNotificationPopup();
            }
        }

        /// <summary>
        /// 通知欄クリックで画面を遷移させる
        /// </summary>
        private void ItemBox_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                #region
                // The clicked Border carries its NotificationItem in Tag. The steps run in order:
                // perform the item's action, mark it read with 1, refresh the information page's
                // list, then close the popup. If a step throws, the later steps are skipped and
                // the error is logged.
                NotificationItem clickNotificationItem = (NotificationItem)((Border)sender).Tag;
                mainWindow.NotificationAct(clickNotificationItem.acttype, clickNotificationItem.actvalue);
                Notification notification = new Notification();
                notification.UpdateIsRead(clickNotificationItem.id, 1);
                mainWindow.InfomationPage.ListPage.ResetNotificationListView();
                NotificationPopup.IsOpen = false;
                #endregion
            }
            catch (Exception e1) { ErrorLogs.Write(e1, "CyviMex.UI.UserControl.GlobalMenu."); }
        }

        /// <summary>
        /// 通知ポップアップ非表示時
        /// </summary>
        private void NotificationPopup_Closed(object sender, EventArgs e)
        {
            
        }

        //インフォメーションページに移動
        private void OpenInfomationButton_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            mainWindow.NavigatePage("infomation");
            NotificationPopup.IsOpen = false;
        }

        //設定ページに移動
        private void UpdateButton_Click(object sender, RoutedEventArgs e)
        {
            // The second key makes the settings page open at its generalsettings section, and the
            // popup is closed in case the button was used from it.
            mainWindow.NavigatePage("settings", "generalsettings");
            NotificationPopup.IsOpen = false;
        }

        /// <summary>
        /// ページバック
        /// </summary>
        private void PageBackButton_Click(object sender, RoutedEventArgs e)
        {
            BackPageHistory();
        }
        /// <summary>
        /// ページフォワード
        /// </summary>
        private void PageForwardButton_Click(object sender, RoutedEventArgs e)
        {
            ForwardPageHistory();
        }
        /// <summary>
        /// ユーザコントロール　ロード完了時に実行します。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            #region
            // The window is set to Normal before StateChanged is subscribed, so this change does
            // not run MainWindow_StateChanged; a version check then starts without being awaited.
            if (mainWindow != null)
            {
                this.mainWindow.WindowState = WindowState.Normal;
                this.mainWindow.StateChanged += new EventHandler(MainWindow_StateChanged);
                CheckNewVersion();
            }
            #endregion
        }
    }
}
