/*
 * Data record for one saved video. Only isPlay and thumbnail raise PropertyChanged when set, so
 * bound views refresh just those two; changes to the other properties are not announced.
 */
using System.ComponentModel;

namespace CyviMex.Common
{
    public class VideoLibraryItem : INotifyPropertyChanged
    {
        public string id { get; set; }

        public string videoUrl { get; set; }

        public string extractor { get; set; }

        public string vid { get; set; }

        public string title { get; set; }

        public string description { get; set; }

        public string categories { get; set; }

        public string[] tags { get; set; }

        public long filesize { get; set; }

        public string duration { get; set; }

        public string filepath { get; set; }

        private bool _isPlay { get; set; }

        public bool isPlay
        {
            get
            {
                return this._isPlay;
            }
            set
            {
                // Raises the event on every set, even when the value is unchanged.
                this._isPlay = value;
                this.OnPropertyChanged("isPlay");
            }
        }

        private string _thumbnail { get; set; }

        public string thumbnail
        {
            get
            {
                return this._thumbnail;
            }
            set
            {
                this._thumbnail = value;
                this.OnPropertyChanged("thumbnail");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string name)
        {
            // With no subscribers, setting a notifying property just stores the value.
            if (this.PropertyChanged == null)
            {
                return;
            }
            this.PropertyChanged(this, new PropertyChangedEventArgs(name));
        }
    }
}
