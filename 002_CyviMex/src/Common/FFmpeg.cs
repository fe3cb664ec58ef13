/*
 * Runs ffmpeg.exe from the libs folder beside the assembly to convert or remux media files.
 * Convert, AudioCopy and Copy2Mp4 each check that the source exists, build a command line with
 * quoted paths, and pass the output name through RenameIfFileExist. They then hand that command
 * line to execute, which starts the process hidden and blocks until it exits. A missing input or a
 * missing executable is reported on the console and the call returns. Exceptions raised while
 * running the process are caught in execute and are not rethrown.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;

namespace CyviMex.Common
{
    class FFmpeg
    {
        public delegate void MessageMethodDelegate(string status);
        public event MessageMethodDelegate MessageEvent;
        string flvfile;
        /// <summary>
        /// Resolved from the assembly's own location, so it does not depend on the current working
        /// directory.
        /// </summary>
        public string pathFfmpeg = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + @"\libs\ffmpeg.exe";

        private Process ffmpegProcess = new Process();

        void Ffmpeg_Exited(object sender, EventArgs e)
        {
            MessageEvent("Completed");
            if (File.Exists(flvfile))
            {
                File.Delete(flvfile);
            }
        }


        public void Convert(string file_before, string file_after, string addOptions = "")
        {
            if (!File.Exists(file_before))
            {
                Console.WriteLine("変換が行えませんでした。<Error:Convert 1>");
                return;
            }

            Console.WriteLine("変換中");
            flvfile = file_before;
            String opt = "";
            // -y answers ffmpeg's overwrite question up front, since the hidden process has no
            // window in which to ask it.
            opt += " -y";
            opt += " -i \"" + file_before + "\"";
            if (addOptions != "")
                opt += " " + addOptions;
            opt += " \"" + RecRadio.Common.Rename.RenameIfFileExist(file_after) + "\"";
            Console.WriteLine(opt);

            execute(opt);
        }


        public void AudioCopy(string file_before, string file_after, string addOptions = "")
        {

            if (!File.Exists(file_before))
            {
                Console.WriteLine("変換が行えませんでした。<Error:Convert 2>");
                return;
            }

            Console.WriteLine("変換中");
            flvfile = file_before;
            String opt = "";
            opt += " -i \"" + file_before + "\"";
            opt += " -acodec copy";
            opt += " -y";
            opt += " \"" + RecRadio.Common.Rename.RenameIfFileExist(file_after) + "\"";
            if (addOptions != "")
                opt += " " + addOptions;
            
            execute(opt);
        }


        //拡張子を.mp4に変換するだけ
        public void Copy2Mp4(string file, string addOptions = "")
        {
            if (!File.Exists(file))
            {
                Console.WriteLine("変換が行えませんでした。<Error:Copy2Mp4>");
                return;
            }

            String opt = "";
            opt += " -i \"" + file + "\"";
            opt += " -acodec copy";
            // The output keeps the folder and base name and swaps the extension, e.g. C:\rec\a.flv
            // gives C:\rec\a.mp4 before RenameIfFileExist sees it.
            opt += " \"" + RecRadio.Common.Rename.RenameIfFileExist(Path.GetDirectoryName(file) + "\\" + Path.GetFileNameWithoutExtension(file) + ".mp4") + "\"";
          
            if (addOptions != "")
                opt += " " + addOptions;
            Console.WriteLine(opt);
            execute(opt);
        }

        /// <summary>
        /// Each run creates a new Process that replaces the field, so the field only ever refers to
        /// the latest run.
        /// </summary>
        public void execute(string option)
        {
            if (!File.Exists(pathFfmpeg))
            {
                Console.WriteLine("Ffmpegが見つかりませんでした。<Error:Convert>");
                return;
            }

            try
            {
                ffmpegProcess = new Process();
                ffmpegProcess.StartInfo.CreateNoWindow = true;
                ffmpegProcess.StartInfo.UseShellExecute = false;
                ffmpegProcess.StartInfo.FileName = pathFfmpeg;
                ffmpegProcess.StartInfo.Arguments = option;
                ffmpegProcess.Start();
                // Makes every conversion synchronous: the calling thread waits for the whole
                // encode, and Close and Dispose run only after ffmpeg has ended.
                ffmpegProcess.WaitForExit();

                // リソースを解放する
                ffmpegProcess.Close();
                ffmpegProcess.Dispose();
            }
            catch (Exception ex)
            {
                // An exception whose Source is null is swallowed without any output.
                if (ex.Source != null)
                    Console.WriteLine("Exception source: {0}", ex.Source + " > Convert : " + ex.Message + "\n" + ex.ToString());
            }

        }
    }
}
