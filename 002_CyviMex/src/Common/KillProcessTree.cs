/*
 * Ends a process together with the processes it started. KillTree prefers the system taskkill.exe
 * with /T /F, which ends the whole tree. When that file is absent, it scans every running process,
 * asks WMI for each one's parent id, and kills the direct children, killing the target too once a
 * child is found. KillChildren does the same scan but leaves the target running.
 */
using System;
using System.Management;           // ManagementObject, ManagementObjectCollection
using System.Diagnostics;          // Process
using System.IO;

namespace CyviMex.Common
{
    public static class KillProcessTree
    {

        /// <summary>
        /// taskkill でプロセスとその子プロセスを強制終了する
        /// </summary>
        public static void Taskkill(Process process)
        {
            // Built from the Windows system folder, so the path does not depend on PATH or the
            // current directory.
            string taskkillPath = System.IO.Path.Combine(
                        Environment.GetFolderPath(
                            Environment.SpecialFolder.System), "taskkill.exe");

            using (Process p2 = new Process())
            {
                p2.StartInfo.FileName = taskkillPath;
                p2.StartInfo.Arguments =
                    string.Format("/PID {0} /T /F", process.Id);
                p2.StartInfo.CreateNoWindow = true;
                p2.StartInfo.UseShellExecute = false;
                p2.Start();
                // Waiting lets Taskkill return only after taskkill has finished; its exit code is
                // not checked.
                p2.WaitForExit();
            }

        }


        public static void KillTree(Process process)
        {

            if (File.Exists(
                        Path.Combine(
                            Environment.GetFolderPath(
                                Environment.SpecialFolder.System), "taskkill.exe")))
            {
                Taskkill(process);
            }
            else
            {

                Process[] ps = Process.GetProcesses();
                foreach (Process p in ps)
                {
                    // Only direct children match, and the target itself is killed only inside this
                    // branch, that is, when at least one child is found.
                    if (process.Id == p.GetParentProcessId())
                    {
                        // With several children, this check stops a second Kill on a target that
                        // is already gone, which would throw.
                        if (!process.HasExited)
                        {
                            process.Kill();
                        }
                        p.Kill();
                    }
                }
            }
        }


        public static void KillChildren(Process process)
        {
            Process[] ps = Process.GetProcesses();
            foreach (Process p in ps)
            {
                if (process.Id == p.GetParentProcessId())
                {
                    p.Kill();
                }
            }
        }


        /// <summary>
        /// Looks up the Win32_Process whose handle equals the process id and reads ParentProcessId.
        /// Any failure, such as a process that ended during the scan, is printed and yields 0.
        /// </summary>
        private static int GetParentProcessId(this Process p)
        {
            int parentId = 0;
            try
            {
                ManagementObject mo
                    = new ManagementObject("win32_process.handle='" + p.Id.ToString() + "'");
                mo.Get();
                parentId = Convert.ToInt32(mo["ParentProcessId"]);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
                parentId = 0;
            }
            return parentId;
        }

    }
}
