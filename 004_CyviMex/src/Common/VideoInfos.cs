using System.ComponentModel;

namespace CyviMex.Common
{
    /// <summary>
    /// 動画・音楽ダウンロード待ちの1件。進捗の表示に結び付く項目は変更を通知する。
    /// </summary>
    public class VideoInfos : INotifyPropertyChanged
    {
        public string Id { get; set; }
        public string VideoUrl { get; set; }
        public string Extractor { get; set; }
        public string Description { get; set; }
        public string Duration { get; set; }
        public string Thumbnail { get; set; }
        public string MediaType { get; set; }
        public string MediaTypeText { get; set; }
        public string SavedFileFullPath { get; set; }
        public string[] Categories { get; set; }
        public string[] Tags { get; set; }
        public long Filesize { get; set; }

        private string _title, _statusText, _progressText, _estText, _fileSizeText, _backgroundColor;
        private double _progress;
        private bool _isProgressIndeterminate;

        public string Title { get { return _title; } set { _title = value; OnPropertyChanged("Title"); } }
        public string StatusText { get { return _statusText; } set { _statusText = value; OnPropertyChanged("StatusText"); } }
        public string ProgressText { get { return _progressText; } set { _progressText = value; OnPropertyChanged("ProgressText"); } }
        public string ESTText { get { return _estText; } set { _estText = value; OnPropertyChanged("ESTText"); } }
        public string FileSizeText { get { return _fileSizeText; } set { _fileSizeText = value; OnPropertyChanged("FileSizeText"); } }
        public string BackgroundColor { get { return _backgroundColor; } set { _backgroundColor = value; OnPropertyChanged("BackgroundColor"); } }
        public double Progress { get { return _progress; } set { _progress = value; OnPropertyChanged("Progress"); } }
        public bool IsProgressIndeterminate { get { return _isProgressIndeterminate; } set { _isProgressIndeterminate = value; OnPropertyChanged("IsProgressIndeterminate"); } }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
