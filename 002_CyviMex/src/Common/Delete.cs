/*
 * Deletes files and directory trees even when they carry the read-only attribute, because deleting
 * a read-only item throws. The attribute is cleared first in every case. Directory clears
 * attributes across the whole tree recursively and then deletes recursively. File handles one path
 * and does nothing if it is absent.
 */
using System.IO;

namespace CyviMex.Common
{
    class Delete
    {
        /// <summary>
        /// ディレクトリ削除
        /// </summary>
        public static void Directory(string dir)
        {
            // ディレクトリ内のファイルを強制的に削除
            DirectoryInfo dirInfo = new DirectoryInfo(dir);
            // This must run before Delete(true), which would otherwise fail at the first read-only
            // file anywhere in the tree.
            RemoveReadonlyAttribute(dirInfo);
            dirInfo.Delete(true);

        }
        /// <summary>
        /// 読み取り専用属性削除
        /// </summary>
        public static void RemoveReadonlyAttribute(DirectoryInfo dirInfo)
        {

            //ディレクトリの属性を削除
            if ((dirInfo.Attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
                dirInfo.Attributes = FileAttributes.Normal;
            //ディレクトリ内のすべてのファイルに対して
            foreach (FileInfo fi in dirInfo.GetFiles())
            {
                //ファイルの属性を削除
                if ((fi.Attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
                    fi.Attributes = FileAttributes.Normal;

            }
            //ディレクトリ内のすべてのディレクトリに対して再帰的に繰り返す
            foreach (DirectoryInfo di in dirInfo.GetDirectories()) 
            {
                // Recursion depth matches the nesting depth of the tree, so every subdirectory is
                // cleared before the delete starts.
                RemoveReadonlyAttribute(di);
            }

        }
        /// <summary>
        /// ファイル削除
        /// </summary>
        public static void File(string stFilePath)
        {
            var info = new FileInfo(stFilePath);


            // ファイルの存在チェック
            if (info.Exists)
            {
                // 読み取り専用属性を解除
                if ((info.Attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
                {
                    // Setting Normal replaces every other attribute as well, such as hidden, and
                    // not only read-only.
                    info.Attributes = FileAttributes.Normal;
                }
                 // ファイル削除
                info.Delete();
            }
        }
    }
}
