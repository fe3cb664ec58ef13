/*
 * Represents one notification for display and turns rows read from the NOTIFICATION table into an
 * ObservableCollection for binding. SetNotificationItemFromDataView copies each column into an
 * item. It picks an icon URI from the image type and a relative time label from the timestamp.
 * Only isRead raises PropertyChanged, so it is the one property whose later changes reach bound
 * views.
 */
using System;
using System.Data;
using System.ComponentModel;
using System.Collections.ObjectModel;

namespace CyviMex.Common
{
    class NotificationItem : System.ComponentModel.INotifyPropertyChanged
    {
        public string id { get; set; }
        public string title { get; set; }
        public string msg { get; set; }
        public string imgtype { get; set; }
        public Uri imageSrc { get; set; }
        public string acttype { get; set; }
        public string actvalue { get; set; }
        public string timestamp { get; set; }
        public string timeText { get; set; }
        /// <summary>
        /// Backing value for isRead, defaulting to true; it is a public auto-property, so setting
        /// it directly raises no change notification.
        /// </summary>
        public bool _isRead { get; set; } = true;
        public bool isRead {
            get { 
                return _isRead; }
            set { 
                _isRead = value;
                // Notifies bound views, for example when an item is marked read after it was
                // loaded.
                OnPropertyChanged("isRead");
            }
        }
        public bool isImportant { get; set; } = false;

        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(string name)
        {
            // Returns when nothing is subscribed, since invoking a null event would throw.
            if (PropertyChanged == null)
                return;

            PropertyChanged(this, new PropertyChangedEventArgs(name));
        }
        public static ObservableCollection<NotificationItem> SetNotificationItemFromDataView(DataView dv)
        {
            ObservableCollection<NotificationItem> notificationItems = new ObservableCollection <NotificationItem>();
            foreach (DataRowView drv in dv)
            {
                NotificationItem item = new NotificationItem();
                // The row indexer gives DBNull rather than null for SQL NULL, so such values pass
                // these checks and become empty strings through ToString.
                if (drv["id"] != null)
                    item.id = drv["id"].ToString();
                if (drv["title"] != null)
                    item.title = drv["title"].ToString();
                if (drv["msg"] != null)
                    item.msg = drv["msg"].ToString();
                if (drv["imgtype"] != null)
                {
                    item.imgtype = drv["imgtype"].ToString();
                    // A NULL image type arrives here as an empty string, matches no case, and
                    // leaves imageSrc null.
                    item.imageSrc = GetImageSouce(drv["imgtype"].ToString());
                }

                if (drv["acttype"] != null)
                    item.acttype = drv["acttype"].ToString();
                if (drv["actvalue"] != null)
                    item.actvalue = drv["actvalue"].ToString();
                if (drv["timestamp"] != null)
                {
                    item.timestamp = drv["timestamp"].ToString();
                    item.timeText = GetTimeText(drv["timestamp"].ToString());
                }
                // Text containing 0 means unread, so "0" gives false and "1" gives true; NULL
                // becomes empty text and therefore counts as read.
                if (drv["isRead"] != null)
                    if (drv["isRead"].ToString().Contains("0"))
                        item.isRead = false;
                    else
                        item.isRead = true;
                // Uses the same rule as isRead: text containing 0 gives false, and anything else,
                // including NULL, gives true.
                if (drv["isImportant"] != null)
                    if (drv["isImportant"].ToString().Contains("0"))
                        item.isImportant = false;
                    else
                        item.isImportant = true;

                notificationItems.Add(item);
            }
            return notificationItems;
        }
        /// <summary>
        /// Maps a known image type to a packed resource icon. Unknown types yield null, and only a
        /// null type yields the loading animation. Several types share an icon: question and update
        /// use info.png, and video and music use movie.png.
        /// </summary>
        private static Uri GetImageSouce(string imgtype)
        {
            Uri imageSrc=null;
            if (imgtype != null)
            {
                switch (imgtype)
                {
                    case "infomation":
                        imageSrc = new Uri("pack://application:,,,/CyviMex;component/Images/notification/info.png", UriKind.RelativeOrAbsolute);
                        break;
                    case "library":
                        imageSrc = new Uri("pack://application:,,,/CyviMex;component/Images/notification/library.png", UriKind.RelativeOrAbsolute);
                        break;
                    case "video":
                        imageSrc = new Uri("pack://application:,,,/CyviMex;component/Images/notification/movie.png", UriKind.RelativeOrAbsolute);
                        break;
                    case "music":
                        imageSrc = new Uri("pack://application:,,,/CyviMex;component/Images/notification/movie.png", UriKind.RelativeOrAbsolute);
                        break;
                    case "radio":
                        imageSrc = new Uri("pack://application:,,,/CyviMex;component/Images/notification/radio.png", UriKind.RelativeOrAbsolute);
                        break;
                    case "question":
                        imageSrc = new Uri("pack://application:,,,/CyviMex;component/Images/notification/info.png", UriKind.RelativeOrAbsolute);
                        break;
                    case "setting":
                        imageSrc = new Uri("pack://application:,,,/CyviMex;component/Images/notification/setting.png", UriKind.RelativeOrAbsolute);
                        break;
                    case "update":
                        imageSrc = new Uri("pack://application:,,,/CyviMex;component/Images/notification/info.png", UriKind.RelativeOrAbsolute);
                        break;
                }
            }
            else
            {
                imageSrc = new Uri("pack://application:,,,/CyviMex;component/Images/notification/ajax-loader.gif", UriKind.RelativeOrAbsolute);
                
            }
            return imageSrc;

        }
        /// <summary>
        /// Turns parseable date-time text into a label. Under a minute old gives the just-now text,
        /// under an hour gives minutes, and under a day gives hours. Anything older gets a month,
        /// day and time stamp, and unparseable text gives an empty string. Example: a timestamp 90
        /// minutes old takes the hour branch and gives 1時間前.
        /// </summary>
        public static string GetTimeText(string timespan)
        {

            string timeText = "";
            DateTime dt;
            if (DateTime.TryParse(timespan, out dt))
            {
                TimeSpan ts = DateTime.Now - dt;
                if (dt > DateTime.Now.AddMinutes(-1))
                {
                    timeText = "たった今";
                }
               else  if (dt > DateTime.Now.AddHours(-1))
                {
                    // %m prints only the minutes component, for example 5 for a gap of 5 minutes
                    // 40 seconds; this branch keeps the hours at zero.
                    timeText = ts.ToString(@"%m") + "分前";
                }
               else if (dt > DateTime.Now.AddDays(-1))
                {
                    // %h prints only the hours component; this branch keeps the gap under a day,
                    // so whole days are zero.
                    timeText = ts.ToString(@"%h") + "時間前";
                }
               else  {
                    timeText = dt.ToString(@"MM月dd日 HH:mm");
                }

            }

            return timeText;



        }


    }
}
