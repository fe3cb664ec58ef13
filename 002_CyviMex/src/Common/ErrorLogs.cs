/*
 * Appends diagnostic text to ErrorLog.txt in the per-user application folder. There are three
 * kinds of entry: a full exception dump, a title with a message, or a PC information block. Each
 * write method creates the folder if needed, opens the file for appending, writes, closes it, and
 * swallows any exception, so logging never throws to its caller. The two titled entries begin with
 * a dashed separator and the title followed by the local time.
 */
using System;
using System.IO;

namespace CyviMex.Common
{
    class ErrorLogs
    {
        public static string PathErrorLog = Constants.PathAppDataFolder + "ErrorLog.txt";
        public static void Write(Exception ex, string title, Object sender =null)
        {
            try
            {
                // The folder must exist before StreamWriter can open the file; the append flag
                // true creates the file when absent and otherwise adds to its end.
                ErrorLogs.SafeCreateDirectory(Constants.PathAppDataFolder);
                var sw = new StreamWriter(PathErrorLog, true);

                sw.WriteLine("---------------------------------------------------------");
                sw.WriteLine("[" + title + "] " + DateTime.Now.ToString());
                sw.WriteLine("[Message]\r\n" + ex.Message);
                sw.WriteLine("[Source]\r\n" + ex.Source);
                // TargetSite and InnerException can be null, and the null-conditional operator
                // turns that case into empty text after the label.
                sw.WriteLine("[TargetSite]\r\n" + ex.TargetSite?.ToString());
                if (sender != null)
                    sw.WriteLine("[Sender]\r\n" + sender.ToString());

                sw.WriteLine("[InnerException]\r\n" + ex.InnerException?.ToString());
                sw.WriteLine("[StackTrace]\r\n" + ex.StackTrace);
                sw.WriteLine();
                sw.Close();
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// collect error message / エラーメッセージ収集
        /// </summary>
        public static void Write(string title, string message)
        {
            try
            {
                ErrorLogs.SafeCreateDirectory(Constants.PathAppDataFolder);
                var sw = new StreamWriter(PathErrorLog, true);

                sw.WriteLine("---------------------------------------------------------");
                sw.WriteLine("[" + title + "] " + DateTime.Now.ToString());
                sw.WriteLine("[Message]\r\n" + message);
                sw.WriteLine();
              
                sw.Close();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// write pc information / PC情報書き込み
        /// </summary>
        public static void WritePcInfo()
        {
            try
            {
                ErrorLogs.SafeCreateDirectory(Constants.PathAppDataFolder);
                // The PC information string is written as it is, without a separator or timestamp
                // line.
                var pcInfo = new PCInfomation();
                var sw = new StreamWriter(PathErrorLog, true);

                sw.WriteLine(pcInfo.GetPCInfoString());

                sw.Close();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// ファイル・フォルダにアクセスできない場合は、expでスロー
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static DirectoryInfo SafeCreateDirectory(string path)
        {
            // Returns null when the folder already exists and the new DirectoryInfo otherwise; the
            // write methods ignore the result, and access failures throw from CreateDirectory.
            if (Directory.Exists(path))
            {
                return null;
            }
            return Directory.CreateDirectory(path);
        }
     
    }
}
