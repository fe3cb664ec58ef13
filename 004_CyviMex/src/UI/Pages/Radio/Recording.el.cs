/*
 * Holds the rows for the reserved and waiting recording lists and the three observable collections
 * that list views bind to. Each RecordListItem holds schedule metadata, preformatted start and end
 * text, a Task Scheduler running-task reference and a time-free flag. Only StatusText raises
 * change notifications. RecordingCollection registers a private lock with WPF binding and takes it
 * in every mutation override. RecordedCollection registers its lock the same way but keeps the
 * base mutation methods.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Threading.Tasks;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Data;

using CyviMex;
using CyviMex.Common;

using Microsoft.Win32.TaskScheduler;

namespace CyviMex.UI.Pages.Radio
{
    /// <summary>
    /// 予約録音・待機中の録音一覧の項目
    /// </summary>
    public class RecordListItem : INotifyPropertyChanged
    {
        /// <summary>
        /// 番組名
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// ascii系サービス値
        /// </summary>
        public string Service { get; set; }

        /// <summary>
        /// 局名
        /// </summary>
        public string StationName { get; set; }

        /// <summary>
        /// 局ID
        /// </summary>
        public string StationId { get; set; }

        /// <summary>
        /// 出演者
        /// </summary>
        public string Pfm { get; set; }

        /// <summary>
        /// 開始時刻
        /// </summary>
        public DateTime StartTime { get; set; }

        /// <summary>
        /// 終了時刻
        /// </summary>
        public DateTime EndTime { get; set; }

        /// <summary>
        /// 予約開始を表示用文字列に整形したもの
        /// </summary>
        public string StartTimeText { get; set; }

        /// <summary>
        /// 予約終了を表示用文字列に整形したもの
        /// </summary>
        public string EndTimeText { get; set; }

        /// <summary>
        /// タスクスケジューラ内のタスク本体
        /// </summary>
        public Microsoft.Win32.TaskScheduler.RunningTask Task { get; set; }

        /// <summary>
        /// 予約ステータス(予約済み、放送中等)
        /// </summary>
        private string _StatusText { get; set; }
        /// <summary>
        /// This is the only property that notifies. The other fields raise no event, so changing
        /// them after the row is shown does not refresh bound views.
        /// </summary>
        public string StatusText
        {
            get { return _StatusText; }
            set
            {
                _StatusText = value;
                OnPropertyChanged("StatusText");
            }
        }

        /// <summary>
        /// 放送局の聴取無料フラグ
        /// </summary>
        public bool isTimeFree { get; set; }
        
        /// <summary>
        /// Bound controls listen here for StatusText changes, such as a change between reserved and
        /// on-air.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Skips raising the event when there is no subscriber, and logs and swallows any handler
        /// exception, so a status update never throws to its caller.
        /// </summary>
        protected virtual void OnPropertyChanged(string name)
        {
            if (PropertyChanged == null)
            {
                return;
            }
            try
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
            catch (Exception ex)
            {
                ErrorLogs.Write(ex, "CyviMex.UI.Pages.Radio.Recording.RecordListItem.OnPropertyChanged", null);
            }
        }
    }

    /// <summary>
    /// 予約録音中、待機中の一覧ItemsSource用
    /// GUIには更新通知が必須
    /// </summary>
    public class RecordingCollection : ObservableCollection<RecordListItem>
    {
        /// <summary>
        /// This lock is passed to the binding engine and also held by each override below, so UI
        /// reads and cross-thread edits never overlap.
        /// </summary>
        private object _lockObject = new object();

        public RecordingCollection()
        {
            try
            {
                // After this call, WPF takes the lock while it enumerates the collection or
                // handles CollectionChanged, so other threads may modify the collection.
                BindingOperations.EnableCollectionSynchronization(this, _lockObject);
            }
            catch (Exception ex)
            {
                // On failure the exception is logged and construction still finishes, without
                // synchronization registered.
                ErrorLogs.Write(ex, "CyviMex.UI.Pages.Radio.Recording.RecordingCollection", null);
            }
        }

        protected override void InsertItem(int index, RecordListItem item)
        {
            // Add and Insert both arrive here, with the change notification raised while the lock
            // is held.
            lock (_lockObject) { base.InsertItem(index, item); }
        }

        protected override void RemoveItem(int index)
        {
            // Covers Remove(item) and RemoveAt.
            lock (_lockObject) { base.RemoveItem(index); }
        }

        protected override void SetItem(int index, RecordListItem item)
        {
            // An indexer assignment swaps the row under the lock.
            lock (_lockObject) { base.SetItem(index, item); }
        }

        protected override void MoveItem(int oldIndex, int newIndex)
        {
            // Move notifications are raised inside the lock.
            lock (_lockObject) { base.MoveItem(oldIndex, newIndex); }
        }

        protected override void ClearItems()
        {
            // Clear raises one Reset notification while holding the lock.
            lock (_lockObject) { base.ClearItems(); }
        }
    }

    /// <summary>
    /// 録音済み一覧のItemsSource用
    /// GUIには更新通知が必須
    /// </summary>
    public class RecordedCollection : ObservableCollection<RecordListItem>
    {
        /// <summary>
        /// This lock is registered with the binding engine only. Mutations here use the base
        /// Collection methods, which do not take it.
        /// </summary>
        private object _lockObject = new object();

        public RecordedCollection()
        {
            try
            {
                // Lets WPF take this lock when it reads the recorded list.
                BindingOperations.EnableCollectionSynchronization(this, _lockObject);
            }
            catch (Exception ex)
            {
                // Logged, and the collection stays usable without registered synchronization.
                ErrorLogs.Write(ex, "CyviMex.UI.Pages.Radio.Recording.RecordedCollection", null);
            }
        }
    }
}
