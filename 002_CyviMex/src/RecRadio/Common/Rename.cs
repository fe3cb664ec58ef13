using System.IO;

namespace CyviMex.RecRadio.Common
{
    class Rename
    {
        /// <summary>
        /// ファイルが既にあれば、名前の後ろに (2), (3) … を付けた、まだ無いパスを返す
        /// </summary>
        public static string RenameIfFileExist(string path)
        {
            if (!File.Exists(path))
            {
                return path;
            }
            string dir = Path.GetDirectoryName(path);
            string name = Path.GetFileNameWithoutExtension(path);
            string ext = Path.GetExtension(path);
            int n = 2;
            string newPath;
            do
            {
                newPath = Path.Combine(dir, name + "(" + n++ + ")" + ext);
            } while (File.Exists(newPath));
            return newPath;
        }
    }
}
