using CyviMex.Common;
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;

namespace CyviMex.Radio
{
    /// <summary>
    /// 録音予約・再生予約の一覧の1行
    /// </summary>
    public class RadioReserveItem : INotifyPropertyChanged
    {
        public string TaskName { get; set; }
        public string Title { get; set; }
        public string Service { get; set; }
        public string AreaId { get; set; }
        public string AreaName { get; set; }
        public string StationId { get; set; }
        public string StationName { get; set; }
        public string Pfm { get; set; }
        public string Schedule { get; set; } = "";
        public string CopyPath { get; set; }
        public string CopyFormat { get; set; }
        public DateTime Starttime { get; set; }
        public DateTime Endtime { get; set; }
        public bool isTimeFree { get; set; }
        public bool doGetTitle { get; set; }
        public bool doCopy { get; set; }
        public bool doSuspend { get; set; }

        private string _status = "";
        public string Status
        {
            get { return _status; }
            set { _status = value; OnPropertyChanged("Status"); }
        }

        /// <summary>
        /// タスクから予約アイテムを作る。内容は TaskScheduler.MakeRadioRecorderDescription が書いた
        /// 説明文 ("Title=…,Service=…,…,TimeFree,Copy") から読み、スケジュールと状態はトリガーとタスクの状態から作る。
        /// </summary>
        public static RadioReserveItem SetItemFromTask(Microsoft.Win32.TaskScheduler.Task task)
        {
            RadioReserveItem item = FromDescription(task.Definition.RegistrationInfo.Description);
            TaskScheduler ts = new TaskScheduler();
            item.TaskName = task.Name;
            var trigger = task.Definition.Triggers.LastOrDefault();
            if (trigger != null) item.Schedule = ts.GetTriggerTypeText(trigger);
            item.Status = ts.GetStateText(task.State);
            return item;
        }

        /// <summary>
        /// 予約タスクの説明文を読む。"=" を含まない項目はフラグ (TimeFree, GetTitle, Copy, Suspend)。
        /// </summary>
        public static RadioReserveItem FromDescription(string description)
        {
            RadioReserveItem item = new RadioReserveItem();
            foreach (string cell in (description ?? "").Split(','))
            {
                int eq = cell.IndexOf('=');
                string key = eq < 0 ? cell : cell.Substring(0, eq);
                string value = eq < 0 ? "" : cell.Substring(eq + 1);
                switch (key)
                {
                    case "Title": item.Title = value; break;
                    case "Service": item.Service = value; break;
                    case "AreaId": item.AreaId = value; break;
                    case "AreaName": item.AreaName = value; break;
                    case "StationId": item.StationId = value; break;
                    case "StationName": item.StationName = value; break;
                    case "Pfm": item.Pfm = value; break;
                    case "CopyPath": item.CopyPath = value; break;
                    case "CopyFormat": item.CopyFormat = value; break;
                    case "Starttime": item.Starttime = ParseTime(value); break;
                    case "Endtime": item.Endtime = ParseTime(value); break;
                    case "TimeFree": item.isTimeFree = true; break;
                    case "GetTitle": item.doGetTitle = true; break;
                    case "Copy": item.doCopy = true; break;
                    case "Suspend": item.doSuspend = true; break;
                }
            }
            return item;
        }

        private static DateTime ParseTime(string value)
        {
            DateTime dt;
            DateTime.TryParseExact(value, "yyyyMMddHHmmss", CultureInfo.InvariantCulture, DateTimeStyles.None, out dt);
            return dt;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
