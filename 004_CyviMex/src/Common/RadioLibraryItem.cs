using System;
using System.ComponentModel;

namespace CyviMex.Common
{
    /// <summary>
    /// ラジオライブラリの1行（RADIO テーブル）
    /// </summary>
    public class RadioLibraryItem : INotifyPropertyChanged
    {
        public string id { get; set; }
        public string service { get; set; }
        public string station { get; set; }
        public string description { get; set; }
        public string duration { get; set; }
        public string filepath { get; set; }
        public string pfm { get; set; }
        public string datetimeText { get; set; }
        public string onairtimeText { get; set; }
        public DateTime datetime { get; set; }
        public DateTime onairtime { get; set; }

        private string _title;
        public string title
        {
            get { return _title; }
            set { _title = value; OnPropertyChanged("title"); }
        }

        private bool _isPlay;
        public bool isPlay
        {
            get { return _isPlay; }
            set { _isPlay = value; OnPropertyChanged("isPlay"); }
        }

        private bool _isPlaying;
        public bool isPlaying
        {
            get { return _isPlaying; }
            set { _isPlaying = value; OnPropertyChanged("isPlaying"); }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
