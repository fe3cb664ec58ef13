/*
 * Passes a file path to the AddFile2iTunes.exe helper beside the executing assembly. It either
 * starts the helper directly or registers and runs a Windows Task Scheduler task through
 * Microsoft.Win32.TaskScheduler. Both routes do nothing if the helper is absent. Both async
 * wrappers are async void and run the blocking work on the thread pool, so callers get no
 * completion or error. AddFile uses the direct start.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using Microsoft.Win32.TaskScheduler;
using System.Threading.Tasks;


namespace CyviMex.Common
{
    class iTunes
    {
        public static string pathAddFile2iTunes = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\" +
                                           @"AddFile2iTunes.exe";
        /// <summary>
        /// iTunesにファイルを追加
        /// </summary>
        /// <param name="filePath"></param>
        public static void AddFile(string filePath)
        {
            // Not awaited, so AddFile returns before the helper has started.
            AddFileExeAsync(filePath);
        }

        public static async void AddFileExeAsync(string filePath)
        {
            await System.Threading.Tasks.Task.Run(() => AddFileExe(filePath));
        }
        public static void AddFileExe(string filePath)
        {
            if (!File.Exists(pathAddFile2iTunes))
            {
                return;
            }

            // Quoted so a path with spaces reaches the helper as one argument.
            string _filePath = "\"" + filePath + "\"";
            try
            {
                var info = new System.Diagnostics.ProcessStartInfo();
                info.CreateNoWindow = true;
                info.UseShellExecute = false;
                info.RedirectStandardOutput = true;
                info.RedirectStandardInput = false;
                info.FileName = pathAddFile2iTunes;
                info.Arguments = _filePath;
                // The started process is not waited on, and any launch failure is swallowed by the
                // empty catch.
                System.Diagnostics.Process p = System.Diagnostics.Process.Start(info);
            }
            catch (Exception)
            {
            }
    
        }

        public static async void AddFileByTaskServiceAsync(string filePath)
        {
            await System.Threading.Tasks.Task.Run(() => AddFileByTaskService(filePath));
        }

        public static void AddFileByTaskService(string filePath)
        {
            if (!File.Exists(pathAddFile2iTunes))
            {
                return;
            }

            addTaskService(filePath);

        }

        /// <summary>
        /// Tasks live in the \CyviMex\AddFile2iTunes folder and are named after the file name
        /// alone. A later request for a file with the same name is skipped while that task exists,
        /// even if it comes from another directory.
        /// </summary>
        private static void addTaskService(string filePath)
        {
            using (TaskService ts = new TaskService())
            {
                string folderName = "\\CyviMex" + "\\" + "AddFile2iTunes";
                string taskName = Path.GetFileName(filePath);

               
                // Registration goes ahead only when GetFolder yields a folder.
                var folder = ts.GetFolder(folderName);
                if (folder != null)
                {
                    if (!folder.Tasks.Exists(taskName))
                    {
                        // add new task to task scheduler
                        TaskDefinition td = ts.NewTask();
                        td.RegistrationInfo.Description = "Add file to iTunes";


                        // 実行するプログラムを指定
                        // 第2引数にコマンドライン引数を指定できる
                        td.Actions.Add(new ExecAction(pathAddFile2iTunes, "\"" + filePath + "\"", Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)));

                        // η) プロセスの優先度
                        td.Settings.Priority = System.Diagnostics.ProcessPriorityClass.Normal;

                        // θ) 実行するユーザーのレベルの設定
                        td.Principal.RunLevel = TaskRunLevel.LUA;

                        // task attribute
                        td.Settings.AllowDemandStart = true;
                        // These two settings let the task start, and keep running, on battery
                        // power.
                        td.Settings.DisallowStartIfOnBatteries = false;
                        td.Settings.StopIfGoingOnBatteries = false;

                        // register(create) task
                        try
                        {
                            // Registered through the root folder with the full path; failures are
                            // swallowed and caught by the lookup that follows.
                            Microsoft.Win32.TaskScheduler.Task task = ts.RootFolder.RegisterTaskDefinition(folderName + "\\" + taskName, td);

                        }
                        catch
                        {
                        }
                        Microsoft.Win32.TaskScheduler.Task t = ts.GetTask(folderName + "\\" + taskName);
                        if (t != null)
                        {
                            if (t.Enabled)
                            {
                                // Run starts the task, and the ten second sleep then holds this
                                // thread-pool thread and the open TaskService for that long.
                                t.Run();
                                Thread.Sleep(TimeSpan.FromSeconds(10));
                            }
                        }
                    }
                }
            }
        }
 
    }
}
