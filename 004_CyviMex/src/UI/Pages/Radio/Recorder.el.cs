/*
 * Holds the rows of the in-progress download list and the collection that the list binds to. Each
 * DownloadRecordItem carries program metadata plus five display strings: status, time, size, speed
 * and bitrate. Setting any of those five strings raises PropertyChanged, so bound views refresh as
 * progress values are assigned. DownloadingCollection registers a private lock with WPF's binding
 * engine, and all of its mutation overrides take that same lock. This lets rows be added,
 * replaced, moved or removed off the UI thread while the list reads them. Exceptions from change
 * handlers, or from registering the lock, are written to ErrorLogs and go no further.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Data;

using CyviMex;
using CyviMex.Common;
using CyviMex.Radio;

namespace CyviMex.UI.Pages.Radio
{
    /// <summary>
    /// ダウンロード中のリストに記録する項目
    /// </summary>
    public class DownloadRecordItem : INotifyPropertyChanged
    {
        /// <summary>
        /// タイトル
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// 番組名(ntsのようなまとめてダウンロードする場合に使用)
        /// </summary>
        public string ProgramName { get; set; }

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
        /// 番組開始時刻(型なし日時時刻)
        /// </summary>
        public DateTime StartTime { get; set; }

        /// <summary>
        /// 番組終了時刻(型なし日時時刻)
        /// </summary>
        public DateTime EndTime { get; set; }

        /// <summary>
        /// 実行時刻
        /// </summary>
        public DateTime RecordingTime { get; set; }

        /// <summary>
        /// URL
        /// </summary>
        public string FileUrl { get; set; }

        /// <summary>
        /// ダウンロード中にキャンセルしたい場合に使用
        /// </summary>
        public RadioRecorder Recorder { get; set; }

        /// <summary>
        /// ステータスラベル
        /// </summary>
        private string _StatusText { get; set; }
        /// <summary>
        /// Raises the notification on every assignment, even when the new text equals the old one,
        /// so re-setting the same status still refreshes the bound view.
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
        /// ダウンロード終了までにかかる時間(文字列で)
        /// </summary>
        private string _time { get; set; }
        /// <summary>
        /// Time, Size, Speed and Bitrate follow the same pattern, and each notifies under its own
        /// property name.
        /// </summary>
        public string Time
        {
            get { return _time; }
            set
            {
                _time = value;
                OnPropertyChanged("Time");
            }
        }
        
        /// <summary>
        /// ダウンロード済みのサイズ(文字列で)
        /// </summary>
        private string _size { get; set; }
        /// <summary>
        /// Each assignment replaces the whole string, so whoever sets it decides how the size is
        /// formatted.
        /// </summary>
        public string Size
        {
            get { return _size; }
            set
            {
                _size = value;
                OnPropertyChanged("Size");
            }
        }

        /// <summary>
        /// ダウンロード速度(文字列で)
        /// </summary>
        private string _speed { get; set; }
        public string Speed
        {
            get { return _speed; }
            set
            {
                _speed = value;
                OnPropertyChanged("Speed");
            }
        }

        /// <summary>
        /// ビットレート(文字列で)
        /// </summary>
        private string _bitrate { get; set; }
        public string Bitrate
        {
            get { return _bitrate; }
            set
            {
                _bitrate = value;
                OnPropertyChanged("Bitrate");
            }
        }

        /// <summary>
        /// 聴取無料フラグ
        /// </summary>
        public bool isTimeFree { get; set; }

        /// <summary>
        /// らじるらじるオンデマンドフラグ
        /// </summary>
        public bool isRadiruOnDemand { get; set; }

        /// <summary>
        /// らじるらじるオンデマンドのトークン
        /// </summary>
        public string authToken { get; set; }
        
        /// <summary>
        /// Bound WPF controls subscribe to this event to learn which of the five display strings
        /// changed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Returns early when nothing is subscribed. Otherwise it raises the event, and any
        /// exception thrown by a handler is logged and swallowed, so a failing binding never
        /// escapes into the setter that assigned the value.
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
            catch(Exception ex)
            {
                ErrorLogs.Write(ex, "CyviMex.UI.Pages.Radio.Recording.OnPropertyChanged", null);
            }
        }
    }

    /// <summary>
    /// ダウンロード中リストのItemsSource用
    /// </summary>
    public class DownloadingCollection : ObservableCollection<DownloadRecordItem>
    {
        /// <summary>
        /// The same lock is shared by the binding engine, after registration, and by every mutation
        /// override below, so reads and writes from different threads are serialized.
        /// </summary>
        private object _lockObject = new object();

        public DownloadingCollection()
        {
            try
            {
                // Registers the lock so WPF takes it while reading this collection and handling
                // its change notifications, which allows changes from threads other than the UI
                // thread.
                BindingOperations.EnableCollectionSynchronization(this, _lockObject);
            }
            catch (Exception ex)
            {
                // If registration throws, the collection is still constructed and usable, but WPF
                // does not use the lock.
                ErrorLogs.Write(ex, "CyviMex.UI.Pages.Radio.Recording.DownloadingCollection", null);
            }
        }

        protected override void InsertItem(int index, DownloadRecordItem item)
        {
            // Collection<T>.Add also goes through InsertItem, at index Count, so adds are locked
            // too; CollectionChanged is raised inside the lock.
            lock (_lockObject) { base.InsertItem(index, item); }
        }

        protected override void RemoveItem(int index)
        {
            // Remove(item) and RemoveAt both end up here, under the same lock.
            lock (_lockObject) { base.RemoveItem(index); }
        }

        protected override void SetItem(int index, DownloadRecordItem item)
        {
            // An indexer assignment replaces the item under the lock.
            lock (_lockObject) { base.SetItem(index, item); }
        }

        protected override void MoveItem(int oldIndex, int newIndex)
        {
            // Moving an item raises a Move change notification while the lock is held.
            lock (_lockObject) { base.MoveItem(oldIndex, newIndex); }
        }

        protected override void ClearItems()
        {
            // Clear raises a single Reset notification inside the lock.
            lock (_lockObject) { base.ClearItems(); }
        }
    }
}
