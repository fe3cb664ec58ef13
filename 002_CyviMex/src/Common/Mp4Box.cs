/*
 * Runs mp4box.exe from libs under the current working directory to add a source file into an
 * output file. addBox builds -add "src" "dst" plus any extra options and calls execute. execute
 * starts the process without waiting and raises MessageEvent with "Completed" once Exited fires.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace CyviMex.Common
{
    class Mp4Box
    {
        public delegate void MessageMethodDelegate(string status);
        public event MessageMethodDelegate MessageEvent;
        /// <summary>
        /// Depends on the current directory, unlike FFmpeg, which looks beside the assembly.
        /// </summary>
        public string pathMp4Box = Directory.GetCurrentDirectory() + @"\libs\mp4box.exe";

        private Process ffmpegProcess = new Process();
        void Mp4Box_Exited(object sender, EventArgs e)
        {
            // Exited arrives on a thread-pool thread; copying the event to a local first stops a
            // handler removed in between from causing a null call.
            MessageMethodDelegate handler = MessageEvent;
            if (handler != null)
                handler("Completed");
        }


        public void addBox(string file_before, string file_after, string addOptions = "")
        {
            if (!File.Exists(file_before))
            {
                Console.WriteLine("変換が行えませんでした。<Error:Mp4Box.Convert>");
                return;
            }

            String opt = "";
            opt += " -add";
            opt += " \"" + file_before + "\"";
            opt += " \"" + file_after + "\"";
            if (addOptions != "")
                opt += " " + addOptions;

            execute(opt);
        }



        public void execute(string option)
        {
            if (!File.Exists(pathMp4Box))
            {
                Console.WriteLine("Mp4Boxが見つかりませんでした。<Error:Mp4Box.addBox>");
                return;
            }

            try
            {
                ffmpegProcess.StartInfo.CreateNoWindow = true;
                ffmpegProcess.StartInfo.UseShellExecute = false;
                ffmpegProcess.StartInfo.RedirectStandardOutput = true;
                ffmpegProcess.StartInfo.RedirectStandardInput = false;
                ffmpegProcess.StartInfo.FileName = pathMp4Box;
                // Without EnableRaisingEvents the Exited event never fires, so MessageEvent would
                // never be raised.
                ffmpegProcess.EnableRaisingEvents = true;
                ffmpegProcess.StartInfo.Arguments = option;
                ffmpegProcess.Exited += new EventHandler(Mp4Box_Exited);
                ffmpegProcess.Start();
            }
            catch (Exception)
            {
            }

        }
    }
}
