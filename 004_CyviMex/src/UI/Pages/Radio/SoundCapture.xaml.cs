/*
 * Starts and stops a sound-capture recording by registering it as a scheduled recording task
 * through the radio recording page. The running task is kept in RadioPage.SoundCaptureTask, which
 * both this page and the browser page read. IsSoundCaptureRacording guards start and stop, so
 * repeated calls do nothing. The toggle button on this page uses the default title, while the
 * browser page passes its page title.
 */
using System;
using System.Windows;
using CyviMex.Common;
using Microsoft.Win32.TaskScheduler;
using Task = Microsoft.Win32.TaskScheduler.Task;
using CyviMex.Radio;


namespace CyviMex.UI.Pages.Radio {
    public partial class SoundCapture {
        private readonly MainWindow mainWindow = Application.Current.MainWindow as MainWindow;

        public SoundCapture() => InitializeComponent();

        /// <summary>
        /// Builds a program on a "capture" station whose window runs from one second before now to
        /// one day after. For example, starting at 12:00:00 gives 11:59:59 to 12:00:00 the next
        /// day.
        /// </summary>
        public void StartSoundCapture(string title="サウンドキャプチャー") {
            if(!mainWindow.RadioPage.IsSoundCaptureRacording()) {
                var rec = new RadioRecordingInfo();
                var station = new RadioStation();
                var program = new RadioProgram();
                station.Service = "capture";
                station.Name    = "サウンドキャプチャー";
                program.Staion  = station;
                program.Title   = title;
                program.Starttime = DateTime.Now.AddSeconds(-1);
                program.Endtime   = DateTime.Now.AddDays(1);
                rec.station = station;
                rec.program = program;
                // The three copy options are taken from the user settings at start time, not when
                // recording ends.
                rec.doCopy   = Properties.Settings.Default.doRadioCopyAfterRecord;        // コピーを作る
                rec.copyPath = Properties.Settings.Default.RadioCopyDirectory;      // コピー先のフォルダ
                rec.copyFormat = Properties.Settings.Default.RadioCopyFormat;   // コピー形式
                Task rtask = mainWindow.RadioPage.RecordingPage.AddRecordTask(rec);
                // Stored on RadioPage so that StopSoundCapture and the buttons on both pages see
                // the same task.
                mainWindow.RadioPage.SoundCaptureTask = rtask;        // 同時録音できるように変数で持っておく
            }
        }

        public void StopSoundCapture() {
            if (mainWindow.RadioPage.IsSoundCaptureRacording()) { 
                // Errors from stopping the task or deleting it from the scheduler are ignored.
                try {
                    mainWindow.RadioPage.SoundCaptureTask.Stop();
                    TaskScheduler scheduler = new TaskScheduler();
                    scheduler.DeleteRadioRecorderTask(mainWindow.RadioPage.SoundCaptureTask.Name);
                } catch(Exception) { }
                // Cleared even when stop or delete fails, so the next start can register a new
                // task.
                mainWindow.RadioPage.SoundCaptureTask = null;   // 必ずタスクは上書きする
            }
        }

        public void SetSoundCaptureRecordingButton() {
            if (mainWindow.RadioPage.IsSoundCaptureRacording()) {
                SoundCaptureRecordingToggleButton.IsChecked = true;
            } else {
                SoundCaptureRecordingToggleButton.IsChecked = false;
            }
        }

        /// <summary>
        /// ライオンサイトに移動
        /// </summary>
        private async void LionLink_Click(object sender, RoutedEventArgs e) {
            await mainWindow.RadioPage.NavigateSubPage("Lion");
        }

        /// <summary>
        /// 録音ボタンクリック時
        /// </summary>
        private void SoundCaptureRecordingToggleButton_Checked(object sender, RoutedEventArgs e) {
            // Called with the default title, since this page has no document title to use.
            StartSoundCapture();
            SoundCaptureRecordingTextBlock.Text = "録音中";
        }

        private void SoundCaptureRecordingToggleButton_Unchecked(object sender, RoutedEventArgs e) {
            StopSoundCapture();
            SoundCaptureRecordingTextBlock.Text = "録音する";
        }

        private void Page_Loaded(object sender, RoutedEventArgs e) {
            // Gives the scroll viewer keyboard focus before reporting the page load.
            PageScrollViewer.Focus();
            WebAnalytics.Send(GetType().Name, mainWindow.physicalAddress);
        }
    }
}
