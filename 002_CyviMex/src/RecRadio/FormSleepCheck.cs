using System;
using System.Drawing;
using System.Windows.Forms;

namespace CyviMex.RecRadio
{
    /// <summary>
    /// 録音の後でスリープする前の確認。「スリープしない」(Yes) でスリープを取りやめる。
    /// 答えが無いまま30秒たつと No（スリープする）で閉じる。
    /// </summary>
    class FormSleepCheck : Form
    {
        private int remaining = 30;
        private readonly Label message = new Label();
        private readonly Timer timer = new Timer();

        public FormSleepCheck()
        {
            Text = "らじれこ";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MaximizeBox = false;
            MinimizeBox = false;
            TopMost = true;
            ClientSize = new Size(360, 120);

            message.SetBounds(12, 12, 336, 50);
            Controls.Add(message);

            Button cancelSleep = new Button { Text = "スリープしない", DialogResult = DialogResult.Yes };
            cancelSleep.SetBounds(60, 76, 110, 30);
            Controls.Add(cancelSleep);

            Button sleep = new Button { Text = "スリープする", DialogResult = DialogResult.No };
            sleep.SetBounds(190, 76, 110, 30);
            Controls.Add(sleep);

            AcceptButton = cancelSleep;
            CancelButton = sleep;

            UpdateMessage();
            timer.Interval = 1000;
            timer.Tick += (s, e) =>
            {
                remaining--;
                UpdateMessage();
                if (remaining <= 0)
                {
                    timer.Stop();
                    DialogResult = DialogResult.No;
                }
            };
            timer.Start();
        }

        private void UpdateMessage()
        {
            message.Text = "録音が終了しました。パソコンをスリープします。" + Environment.NewLine + "(" + remaining + "秒後に自動でスリープします)";
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                timer.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
