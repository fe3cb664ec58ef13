/*
 * Starts and stops rtmpdump.exe and rtmpgw.exe from libs under the current working directory, each
 * held in its own long-lived Process field. Start and rtmpgwStart configure the stored process and
 * launch it with the caller's arguments without waiting; Stop and rtmpgwStop kill it. Each start
 * returns silently when its executable is missing. Failures inside the four methods are written to
 * the console, not thrown.
 */
using System;
using System.Diagnostics;
using System.IO;


namespace CyviMex.Common
{
    public class RtmpdumpController
    {
        public string pathRtmpdump = Directory.GetCurrentDirectory() + @"\libs\rtmpdump.exe";
        public string pathRtmpgw = Directory.GetCurrentDirectory() + @"\libs\rtmpgw.exe";


        /// <summary>
        /// Stop disposes this field and sets it to null, so Start works only before the first Stop
        /// on an instance; a later Start fails inside its try and is only logged.
        /// </summary>
        private Process rtmpdumpProcess = new Process();
        private Process rtmpgwProcess = new Process();

        public void Start(string option)
        {
            if (!File.Exists(pathRtmpdump))
            {
                return;
            }

            try
            {
                rtmpdumpProcess.StartInfo.CreateNoWindow = true;
                rtmpdumpProcess.StartInfo.UseShellExecute = false;
                rtmpdumpProcess.StartInfo.RedirectStandardOutput = true;
                rtmpdumpProcess.StartInfo.RedirectStandardInput = false;
                rtmpdumpProcess.StartInfo.FileName = pathRtmpdump;
                rtmpdumpProcess.StartInfo.Arguments = option;
                rtmpdumpProcess.Start();
                // No OutputDataReceived handler is attached here, so the redirected output is read
                // and discarded, which keeps the pipe from filling and blocking rtmpdump.
                rtmpdumpProcess.BeginOutputReadLine();
            }
            catch (Exception ex)
            {
                if (ex.Source != null)
                    Console.WriteLine("Exception source: {0}", ex.Source + " > recRadio : " + ex.Message + "\n" + ex.ToString());
            }
        }


        public void Stop()
        {
            try
            {
                if (rtmpdumpProcess != null)
                {
                    // Kill throws on a process that never started or has already exited; Close,
                    // Dispose and the null reset are then skipped and the error is logged.
                    rtmpdumpProcess.Kill();
                    rtmpdumpProcess.Close();
                    rtmpdumpProcess.Dispose();
                    rtmpdumpProcess = null;
                }
            }
            catch (Exception ex)
            {
                if (ex.Source != null)
                    Console.WriteLine("Exception source: {0}", ex.Source + " > recRadio : " + ex.Message + "\n" + ex.ToString());

            }
        }





        public void rtmpgwStart(string option)
        {
            if (!File.Exists(pathRtmpgw))
            {
                return;
            }

            try
            {
                rtmpgwProcess.StartInfo.CreateNoWindow = true;
                rtmpgwProcess.StartInfo.UseShellExecute = false;
                rtmpgwProcess.StartInfo.FileName = pathRtmpgw;
                rtmpgwProcess.StartInfo.Arguments = option;
                rtmpgwProcess.Start();
            }
            catch (Exception ex)
            {
                if (ex.Source != null)
                    Console.WriteLine("Exception source: {0}", ex.Source + " > rtmpgwStart : " + ex.Message + "\n" + ex.ToString());
            }
        }


        public void rtmpgwStop()
        {
            try
            {
                if (rtmpgwProcess != null)
                {
                    // The field is not set to null, so a second rtmpgwStop reaches Kill again and
                    // that failure is only logged.
                    rtmpgwProcess.Kill();
                    rtmpgwProcess.Close();
                }
            }
            catch (Exception ex)
            {
                if (ex.Source != null)
                    Console.WriteLine("Exception source: {0}", ex.Source + " > rtmpgwStop : " + ex.Message + "\n" + ex.ToString());
            }
        }
    }
}
