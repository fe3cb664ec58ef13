/*
 * Shows Windows toast notifications for finished downloads and for errors. Each
 * SendDownloadCompleted overload and SendError puts an action and an actvalue into a dictionary
 * and calls Send. Send fills the ToastImageAndText02 template with the app icon, title and
 * message, writes the dictionary as attributes on the toast root, and shows it under APP_ID. When
 * the user clicks, ToastActivated reads those attributes back from the toast XML and starts the
 * app on a page, passes a value to Process.Start, or selects a file in Explorer.
 */
using static CyviMex.DB.Sqlite.Library;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;

namespace CyviMex.Common
{
    class Toast
    {
        /// <summary>
        /// Windows shows a toast from a desktop app only when this id matches the app's registered
        /// AppUserModelID.
        /// </summary>
        private const string APP_ID = "VelnoMex.CyviMex";

        public Toast()
        {
        }

        /// <summary>
        /// The GUI's form; the window is not needed to show a toast.
        /// </summary>
        public Toast(CyviMex.UI.MainWindow mainWindow) : this()
        {
        }

        /// <summary>
        /// Radio library items always send the click to Library.RADIO.
        /// </summary>
        public void SendDownloadCompleted(RadioLibraryDBItem item)
        {
            Dictionary<string, string> args = new Dictionary<string, string>();
            string fname = "Library.RADIO";
            args.Add("action", "page");
            args.Add("actvalue", fname);

            Send("ラジオの録音終了", item.title, args);
        }

        /// <summary>
        /// タイムフリー・聴き逃しのダウンロード（録音）が終わった。クリックでライブラリを開く。
        /// </summary>
        public void SendDownloadCompleted(CyviMex.UI.Pages.Radio.DownloadRecordItem item, string mediaType)
        {
            Dictionary<string, string> args = new Dictionary<string, string>();
            args.Add("action", "page");
            // The page name is built from the media type, e.g. "RADIO" gives "Library.RADIO".
            args.Add("actvalue", "Library." + mediaType);

            Send("ラジオの録音終了", item.Title, args);
        }

        /// <summary>
        /// 動画・音楽のダウンロードが終わった。クリックでその種類のライブラリを開く。
        /// </summary>
        public void SendDownloadCompleted(VideoInfos item)
        {
            Dictionary<string, string> args = new Dictionary<string, string>();
            args.Add("action", "page");
            args.Add("actvalue", "Library." + item.MediaType);

            Send(item.MediaTypeText + "のダウンロード終了", item.Title, args);
        }

        public void SendError(string msg)
        {
          Dictionary<string, string> args = new Dictionary<string, string>();
          // An error toast also opens the radio library page when clicked.
          string fname = "Library.RADIO";
          args.Add("action", "page");
          args.Add("actvalue", fname);

          Send("エラー通知", msg, args);
        }

        /// <summary>
        /// Every failure in building or showing the toast is swallowed, so a notification problem
        /// never reaches the caller.
        /// </summary>
        public void Send(string title, string Msg, Dictionary<string, string> args)
        {
            try
            {
                var templateType = Windows.UI.Notifications.ToastTemplateType.ToastImageAndText02;
                var template = Windows.UI.Notifications.ToastNotificationManager.GetTemplateContent(templateType);

                string fullPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                var imagePath = template.GetElementsByTagName("image");
                imagePath[0].Attributes.GetNamedItem("src").InnerText = "file:///" + Path.GetFullPath(fullPath + "\\Images\\CyviMex.png");

                var textNodes = template.GetElementsByTagName("text");
                // This template has two text elements: the first holds the title, the second the
                // message.
                textNodes[0].AppendChild(template.CreateTextNode(title));
                textNodes[1].AppendChild(template.CreateTextNode(Msg));

                Windows.Data.Xml.Dom.IXmlNode toastNode = template.SelectSingleNode("/toast");
                // Root attributes stay in the toast's XML, which is how ToastActivated gets back
                // the action and value after the click.
                foreach (var arg in args)
                {
                    ((Windows.Data.Xml.Dom.XmlElement)toastNode).SetAttribute(arg.Key, arg.Value);
                }

                var notification = new Windows.UI.Notifications.ToastNotification(template);
                // Handlers are attached to each notification; the dismissed and failed handlers do
                // nothing.
                notification.Activated += ToastActivated;
                notification.Dismissed += ToastDismissed;
                notification.Failed += ToastFaild;
                var notifier = Windows.UI.Notifications.ToastNotificationManager.CreateToastNotifier(APP_ID);
                notifier.Show(notification);

            }
            catch
            {

            }
        }


        /// <summary>
        /// An empty actvalue skips every action, and an unknown action does nothing; errors from
        /// starting a process go to ErrorLogs.Write.
        /// </summary>
        private void ToastActivated(Windows.UI.Notifications.ToastNotification sender, Object e)
        {
            Windows.Data.Xml.Dom.XmlDocument xDoc = new Windows.Data.Xml.Dom.XmlDocument();
            xDoc.LoadXml(sender.Content.GetXml());
            Windows.Data.Xml.Dom.XmlElement xEle = (Windows.Data.Xml.Dom.XmlElement)xDoc.SelectSingleNode("/toast");
            string action = xEle.GetAttribute("action");
            string value = xEle.GetAttribute("actvalue");
            if (!String.IsNullOrEmpty(value))
            {
                try
                {
                    switch (action)
                    {
                        case "page":
                              string curFolder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                              // Starts a new CyviMex.exe with --page; the page argument is the
                              // fixed Library.RADIO.
                              Process.Start(curFolder + "\\CyviMex.exe", "--page Library.RADIO");
                              break;

                        case "web":
                            Process.Start(value);
                            break;

                        case "folder":
                            // "/select," makes Explorer open the containing folder with the file
                            // highlighted; the quotes keep paths with spaces intact.
                            Process.Start("EXPLORER.EXE", string.Format("/select, \"{0}\"", value));
                            break;
                    }
                }
                catch (Exception ex)
                {
                    ErrorLogs.Write(ex, "ToastActivated");
                }
            }
        }

        private void ToastFaild(Windows.UI.Notifications.ToastNotification sender, Windows.UI.Notifications.ToastFailedEventArgs args)
        {
        }

        private void ToastDismissed(Windows.UI.Notifications.ToastNotification sender, Windows.UI.Notifications.ToastDismissedEventArgs args)
        {
        }
    }
}
