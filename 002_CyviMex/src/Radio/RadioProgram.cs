using System;
using System.ComponentModel;

namespace CyviMex.Radio
{
    /// <summary>
    /// 番組（番組表の1行）。画面の表示ボタンはフラグに結び付くので、変更は通知する。
    /// </summary>
    public class RadioProgram : INotifyPropertyChanged
    {
        public string Title { get; set; }
        public string Subtitle { get; set; }
        public string Description { get; set; }
        public string Info { get; set; }
        public string Pfm { get; set; }
        public string Url { get; set; }
        public string Image { get; set; }
        public string OnAirTime { get; set; }
        public string StationName { get; set; }
        /// <summary>radiko の開始時刻 (yyyyMMddHHmmss)</summary>
        public string Ft { get; set; }
        public string Pid { get; set; }
        public DateTime Starttime { get; set; }
        public DateTime Endtime { get; set; }
        public RadioStation Staion { get; set; }

        private bool _canPlayTimefree, _canRadiTalk, _canRecord, _canReserve, _canReserveTimefree, _canTimefree;
        private bool _isReserved, _isReservedTimefree, _isTimeFree, _noTimefree, _noTimefreeReserve;

        public bool CanPlayTimefree { get { return _canPlayTimefree; } set { _canPlayTimefree = value; OnPropertyChanged("CanPlayTimefree"); } }
        public bool CanRadiTalk { get { return _canRadiTalk; } set { _canRadiTalk = value; OnPropertyChanged("CanRadiTalk"); } }
        public bool CanRecord { get { return _canRecord; } set { _canRecord = value; OnPropertyChanged("CanRecord"); } }
        public bool CanReserve { get { return _canReserve; } set { _canReserve = value; OnPropertyChanged("CanReserve"); } }
        public bool CanReserveTimefree { get { return _canReserveTimefree; } set { _canReserveTimefree = value; OnPropertyChanged("CanReserveTimefree"); } }
        public bool CanTimefree { get { return _canTimefree; } set { _canTimefree = value; OnPropertyChanged("CanTimefree"); } }
        public bool IsReserved { get { return _isReserved; } set { _isReserved = value; OnPropertyChanged("IsReserved"); } }
        public bool IsReservedTimefree { get { return _isReservedTimefree; } set { _isReservedTimefree = value; OnPropertyChanged("IsReservedTimefree"); } }
        public bool IsTimeFree { get { return _isTimeFree; } set { _isTimeFree = value; OnPropertyChanged("IsTimeFree"); } }
        public bool NoTimefree { get { return _noTimefree; } set { _noTimefree = value; OnPropertyChanged("NoTimefree"); } }
        public bool NoTimefreeReserve { get { return _noTimefreeReserve; } set { _noTimefreeReserve = value; OnPropertyChanged("NoTimefreeReserve"); } }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
