// Stand-in for Microsoft.WindowsAPICodePack.Dialogs (WindowsAPICodePack, not served here): the
// file/folder picker the GUI calls, built on the WinForms dialogs.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Forms;

namespace Microsoft.WindowsAPICodePack.Dialogs
{
    public enum CommonFileDialogResult
    {
        None,
        Ok,
        Cancel
    }

    public class CommonFileDialogFilter
    {
        public string DisplayName { get; private set; }
        public string Extensions { get; private set; }

        /// <param name="extensions">"*.mp3;*.m4a" or "mp3,m4a"</param>
        public CommonFileDialogFilter(string displayName, string extensions)
        {
            DisplayName = displayName;
            Extensions = string.Join(";", extensions.Split(',', ';').Select(e => e.Trim()).Select(e => e.StartsWith("*") ? e : "*." + e.TrimStart('.')));
        }
    }

    public class CommonOpenFileDialog
    {
        public string Title { get; set; }
        public bool IsFolderPicker { get; set; }
        public bool Multiselect { get; set; }
        public bool RestoreDirectory { get; set; }
        public string InitialDirectory { get; set; }
        public string DefaultDirectory { get; set; }
        public string FileName { get { return FileNames.FirstOrDefault(); } }
        public IEnumerable<string> FileNames { get; private set; } = new string[0];
        public Collection<CommonFileDialogFilter> Filters { get; } = new Collection<CommonFileDialogFilter>();

        public CommonOpenFileDialog(string title)
        {
            Title = title;
        }

        public CommonFileDialogResult ShowDialog()
        {
            string start = !string.IsNullOrEmpty(InitialDirectory) ? InitialDirectory : DefaultDirectory;
            if (IsFolderPicker)
            {
                using (var dialog = new FolderBrowserDialog { Description = Title, SelectedPath = start ?? "" })
                {
                    if (dialog.ShowDialog() != DialogResult.OK) return CommonFileDialogResult.Cancel;
                    FileNames = new[] { dialog.SelectedPath };
                    return CommonFileDialogResult.Ok;
                }
            }
            using (var dialog = new OpenFileDialog { Title = Title, Multiselect = Multiselect, RestoreDirectory = RestoreDirectory, InitialDirectory = start ?? "" })
            {
                dialog.Filter = string.Join("|", Filters.Select(f => f.DisplayName + "|" + f.Extensions));
                if (dialog.ShowDialog() != DialogResult.OK) return CommonFileDialogResult.Cancel;
                FileNames = dialog.FileNames;
                return CommonFileDialogResult.Ok;
            }
        }
    }
}
