using Microsoft.Win32.TaskScheduler;

namespace CyviMex.Radio
{
    /// <summary>
    /// 録音・再生予約の内容。TaskScheduler がタスクに書き込む。
    /// </summary>
    public class RadioRecordingInfo
    {
        public RadioStation station;
        public RadioProgram program;
        public TaskTriggerType triggerType;
        public DaysOfTheWeek daysOfTheWeek;
        public bool isActive = true;
        public bool doGetTitle;
        public bool doCopy;
        public bool doSuspend;
        public string copyPath;
        public string copyFormat;
        public string description;
    }
}
