/*
 * Adds the file named by the first command-line argument to the iTunes library through the
 * disposable iTunes wrapper. On any failure it shows an error dialog naming the file and writes
 * the exception to the console. With no arguments it does nothing.
 */
using System;
using System.IO;
using System.Security.Principal;
using Microsoft.Win32.TaskScheduler;
using System.Windows;

namespace CyviMex.AddFile2iTunes {
    class Program {
        static void Main(string[] args) {
            // Only the first argument is used, and extra arguments are ignored.
            if (args.Length != 0) {
                string arg = args[0];
                try {
                    // The using block releases the COM object before the catch runs, even when
                    // AddFile throws.
                    using (iTunes iTunesApp = new iTunes()) {
                        iTunesApp.AddFile(arg);
                    }
                } catch (Exception ex) {
                    // DefaultDesktopOnly puts the dialog on the active desktop even though this
                    // console process owns no window.
                    MessageBox.Show(
                        "「" + Path.GetFileNameWithoutExtension(arg) + "」のiTunes登録に失敗しました。",
                        "エラー ＜らじれこ AddFile2iTunes＞",
                        MessageBoxButton.OK,
                        MessageBoxImage.Error,
                        MessageBoxResult.None,
                        MessageBoxOptions.DefaultDesktopOnly
                    );
                    Console.WriteLine(ex.ToString());
                }
            }
        }

        static private void DeleteTask(string filePath) {
            string TaskFolderPath = "\\CyviMex\\AddFile2iTunes";
            using (TaskService taskService = new TaskService()) {
                // GetFolder can return null when the folder is absent, and then nothing is
                // deleted.
                var taskFolder = taskService.GetFolder(TaskFolderPath);
                if (taskFolder != null) {
                    try {
                        MessageBox.Show(Path.GetFileName(filePath));
                        // The task name is the file name with its extension, and false keeps a
                        // missing task from raising an exception.
                        taskFolder.DeleteTask(Path.GetFileName(filePath), false);
                    } catch (Exception ex) {
                        MessageBox.Show(ex.ToString());
                    }
                }
            }
        }

        static public bool IsAdministrator() {
            WindowsPrincipal principal = new WindowsPrincipal(WindowsIdentity.GetCurrent());
            return principal.IsInRole(WindowsBuiltInRole.Administrator);
        }
    }
}
