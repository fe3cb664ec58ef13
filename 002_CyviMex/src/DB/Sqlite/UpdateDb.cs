using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;

namespace CyviMex.DB.Sqlite
{
    /// <summary>
    /// ライブラリ DB を今の形（InitializeDb が作る表）に合わせる。DB の版は SQLite の user_version に持つ。
    /// 版 0 は InitializeDb が作ったばかりの DB と、版を持たない古い DB。
    /// </summary>
    public class UpdateDb
    {
        /// <summary>
        /// 今の DB の版
        /// </summary>
        public const int CurrentVersion = 1;

        /// <summary>
        /// 版 1 の列：後から加わった列と、その型。古い DB の表に無ければ足す。
        /// </summary>
        private static readonly Dictionary<string, string[][]> version1Columns = new Dictionary<string, string[][]>
        {
            { "RADIO", new[] {
                new[] { "radioUrl", "TEXT" }, new[] { "service", "TEXT" }, new[] { "station", "TEXT" },
                new[] { "description", "TEXT" }, new[] { "categories", "TEXT" }, new[] { "photo", "TEXT" },
                new[] { "duration", "TEXT" }, new[] { "isPlay", "INT DEFAULT 0" }, new[] { "pfm", "TEXT" },
                new[] { "extra", "TEXT" }, new[] { "onairtime", "TIMESTAMP" } } },
            { "NOTIFICATION", new[] {
                new[] { "imgtype", "TEXT" }, new[] { "acttype", "TEXT" }, new[] { "actvalue", "TEXT" },
                new[] { "isRead", "INT DEFAULT 1" }, new[] { "isImportant", "INT DEFAULT 0" } } },
        };

        private string connectionString;

        public UpdateDb()
        {
            connectionString = "DATA Source=" + CyviMex.Common.Constants.DbFileLibrary + ";Version=3;Compress=True;";
        }

        /// <summary>
        /// 版が古ければ足りない列を加えて、今の版にする。
        /// </summary>
        public void UpdateDatabase()
        {
            // A missing file is left to InitializeDb, which creates the tables with the file.
            if (!File.Exists(CyviMex.Common.Constants.DbFileLibrary) || GetDatabaseVersion() >= CurrentVersion)
            {
                return;
            }
            InitializeDb initializeDb = new InitializeDb();
            using (SQLiteConnection cn = new SQLiteConnection(connectionString))
            {
                cn.Open();
                foreach (var table in version1Columns)
                {
                    if (!initializeDb.IsExsitTable(table.Key))
                    {
                        continue;
                    }
                    foreach (string[] column in table.Value)
                    {
                        if (!initializeDb.IsExsitColumn(table.Key, column[0]))
                        {
                            using (SQLiteCommand cmd = cn.CreateCommand())
                            {
                                cmd.CommandText = "ALTER TABLE " + table.Key + " ADD COLUMN " + column[0] + " " + column[1];
                                cmd.ExecuteNonQuery();
                            }
                        }
                    }
                }
            }
            SetDatabaseVersion(CurrentVersion);
        }

        public int GetDatabaseVersion()
        {
            using (SQLiteConnection cn = new SQLiteConnection(connectionString))
            {
                cn.Open();
                using (SQLiteCommand cmd = cn.CreateCommand())
                {
                    cmd.CommandText = "PRAGMA user_version";
                    return Convert.ToInt32(cmd.ExecuteScalar());
                }
            }
        }

        public void SetDatabaseVersion(int version)
        {
            using (SQLiteConnection cn = new SQLiteConnection(connectionString))
            {
                cn.Open();
                using (SQLiteCommand cmd = cn.CreateCommand())
                {
                    // PRAGMA takes no parameters; the value is an int.
                    cmd.CommandText = "PRAGMA user_version = " + version.ToString();
                    cmd.ExecuteNonQuery();
                }
            }
        }
    }
}
