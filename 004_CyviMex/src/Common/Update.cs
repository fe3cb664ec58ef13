/*
 * Checks for and installs a newer release. CheckNewVersion compares the running assembly's
 * ProductVersion with a version string fetched once from uriNewVersion and cached, and it treats
 * any error as no update. JumpToUpdate opens the download page through the shell. ExeUpdate
 * downloads the installer to the temp folder, and its completion handler runs the installer or
 * shows the failure in a message box.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows;

namespace CyviMex.Common
{
    public class Update
    {
        public Uri uriNewVersion = new Uri("https://updates.example/files/cyvimex/version.txt");
        public Uri uriUpateFile = new Uri("https://updates.example/files/cyvimex/SetupCyviMex.exe");
        public Uri uriUpdate = new Uri("https://updates.example/dl-cyvimex/");

        /// <summary>
        /// Path.GetTempPath ends with a directory separator, so plain concatenation gives a full
        /// file path.
        /// </summary>
        public string pathUpdateFile = Path.GetTempPath() + "SetupCyviMex.exe";

        /// <summary>
        /// Cached remote version string: null until the first successful fetch, after which
        /// GetNewVersion returns it without another request.
        /// </summary>
        private string newVersion;

        public async Task<bool> CheckNewVersion()
        {
            var nowVersion = this.GetVersion();
            try
            {
                var newVersion = await this.GetNewVersion();
                // Exact string comparison: "1.0" against "1.0.0" counts as a new version, and so
                // does a null local version from a failed GetVersion.
                if (nowVersion != newVersion)
                {
                    return true; //新しいバージョンが存在する
                }
                return false;
            }
            catch (HttpRequestException)
            {
                // EnsureSuccessStatusCode throws HttpRequestException on non-success codes, so
                // HTTP errors, network errors and any other failure all return false instead of
                // throwing.
                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public async Task<string> GetNewVersion()
        {
            // A failed request leaves newVersion null, so the next call tries again.
            if (newVersion == null)
            {
                var get = new System.Net.Http.HttpClient
                {
                    Timeout = TimeSpan.FromMinutes(5)
                }.GetAsync(uriNewVersion);
                var res = await get;
                res.EnsureSuccessStatusCode();
                var result = await res.Content.ReadAsStringAsync();
                // Trim removes trailing newlines or spaces in the text file that would otherwise
                // break the exact comparison.
                newVersion = result.Trim();
            }
            return newVersion;
        }

        public string GetVersion()
        {
            try
            {
                // Reads the version resource of the executing assembly's file; on any failure the
                // error is logged and null is returned.
                var versionInfo = System.Diagnostics.FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetExecutingAssembly().Location);
                return versionInfo.ProductVersion;
            }
            catch (Exception e)
            {
                ErrorLogs.Write(e, "Update.JumpToUpdate");
                return null;
            }
        }

        public void JumpToUpdate()
        {
            try
            {
                // Failures to open the page are only logged, not shown to the user.
                Process.Start(uriUpdate.ToString()); //更新先へ遷移
            }
            catch (Exception e)
            {
                ErrorLogs.Write(e, "Update.JumpToUpdate");
            }
        }

        public void ExeUpdate()
        {
            using (var webClient = new WebClient())
            {
                // The handler is attached before the download starts, so both success and failure
                // reach Client_DownloadFileCompleted.
                webClient.DownloadFileCompleted += new System.ComponentModel.AsyncCompletedEventHandler(Client_DownloadFileCompleted);
                // FileInfo only turns pathUpdateFile into a full path for DownloadFileAsync.
                var _updateFile = new FileInfo(pathUpdateFile);
                webClient.DownloadFileAsync(uriUpateFile, _updateFile.FullName);
            }
        }

        private void Client_DownloadFileCompleted(object sender, System.ComponentModel.AsyncCompletedEventArgs e)
        {
            try
            {
                // A file may exist even after a failed download, so e.Error is checked next; the
                // installer runs only when both checks pass.
                if (File.Exists(pathUpdateFile))
                {
                    if (e.Error == null)
                    {
                        Process.Start(pathUpdateFile);
                    }
                    else
                    {
                        MessageBox.Show(e.Error.Message, "エラー", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
                else
                {
                    MessageBox.Show("ダウンロードされたファイルが見つかりまりません。ダウンロードに失敗している可能性や、セキュリティソフトが影響している可能性があります。", "エラー", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
            catch
            {
                // Any exception, including one from Process.Start, ends in this single generic
                // message.
                MessageBox.Show("インストーラーの実行に失敗しました。", "エラー", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }
}
