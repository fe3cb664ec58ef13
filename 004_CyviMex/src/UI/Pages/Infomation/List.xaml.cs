/*
 * Shows recent notifications in a list view bound to an ObservableCollection, reloading them from
 * the Notification database class whenever the page loads, an item is clicked, or all items are
 * deleted. ResetNotificationListView empties the collection, queries on a background task, and
 * feeds the items back one at a time through the dispatcher. Clicking an item runs its action
 * through the main window, marks it read, then reloads the list.
 */
using CyviMex.Common;
using CyviMex.DB;
using CyviMex.DB.Sqlite;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace CyviMex.UI.Pages.Infomation
{
    /// <summary>
    /// List.xaml の相互作用ロジック
    /// </summary>
    public partial class List : Page
    {
        /// <summary>
        /// Bound as the list view's ItemsSource in the constructor, so it must only be changed on
        /// the UI thread; the background loader therefore goes through Dispatcher.Invoke.
        /// </summary>
        private ObservableCollection<NotificationItem> NotificationCollection;

        private MainWindow mainWindow = Application.Current.MainWindow as MainWindow;

        public List()
        {
            InitializeComponent();

            NotificationCollection = new ObservableCollection<NotificationItem>();
            NotificationListView.ItemsSource = NotificationCollection;
        }

        /// <summary>
        /// Declared async void, so callers cannot await it, and it returns to them at the first
        /// await. Errors from the awaited task surface here and are logged, not rethrown. The query
        /// passes the time three months before now and the value 100. A 10 ms delay between items
        /// makes the entries appear one by one, so 100 items take at least about one second.
        /// </summary>
        public async void ResetNotificationListView()
        {
            try
            {
                NotificationCollection.Clear();

                await Task.Run(async () =>
                {
                    var db = new Notification();
                    var cln = NotificationItem.SetNotificationItemFromDataView(db.GetNotificationItem(DateTime.Now.AddMonths(-3), 100));
                    foreach (var ni in cln)
                    {
                        await Task.Delay(10);
                        Dispatcher.Invoke(() =>
                        {
                            NotificationCollection.Add(ni);
                        });
                    }
                });
            }
            catch (Exception ex)
            {
                ErrorLogs.Write(ex, "Infomation.List.ResetNotificationListView");
            }
        }

        /// <summary>
        /// The list is reloaded even when clearing fails, because the reset call sits outside the
        /// try.
        /// </summary>
        public void ClearAllNotification()
        {
            try
            {
                var db = new Notification();
                db.ClearAll();
            }
            catch (Exception ex)
            {
                ErrorLogs.Write(ex, "Infomation.List.ClearAllNotification");
            }

            ResetNotificationListView();
        }


        #region Event
        /// <summary>
        /// The action runs before the item is marked read, so if NotificationAct throws, the item
        /// stays unread and the list is not reloaded.
        /// </summary>
        private void ItemBox_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                var ni = (NotificationItem)((Border)sender).Tag;
                mainWindow.NotificationAct(ni.acttype, ni.actvalue);

                new Notification().UpdateIsRead(ni.id, 1);

                ResetNotificationListView();
            }
            catch (Exception ex)
            {
                ErrorLogs.Write(ex, "Infomation.List.ItemBox_MouseLeftButtonDown");
            }
        }

        private void DeleteAllButton_Click(object sender, RoutedEventArgs e)
        {
            ClearAllNotification();
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            ResetNotificationListView();

            // Focusing the scroll viewer after starting the reload lets keyboard scrolling act on
            // the list without a click first.
            PageScrollViewer.Focus();
        }

        #endregion


    }
}
