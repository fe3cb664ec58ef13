/*
 * Creates and checks the SQLite library database whose path comes from Constants.DbFileLibrary.
 * When the file is missing, Start creates the RADIO, TAG, TAGMAP and NOTIFICATION tables. It then
 * checks that RADIO and NOTIFICATION exist and offers, through a Yes/No dialog, to rebuild any
 * that is absent. Every method shares one connection field: a table helper opens it only when it
 * is null and closes it again afterwards, and otherwise reuses the connection its caller opened.
 * Start swallows exceptions, and the Reset methods turn them into a false result.
 */
using System;
using System.Linq;
using System.Management.Instrumentation;
using System.Text;
using System.IO;
using System.Data;
using System.Data.SQLite;
using System.Threading.Tasks;
using System.Windows;

using CyviMex.Common;
using MessageBox = System.Windows.MessageBox;

namespace CyviMex.DB.Sqlite
{
    public class InitializeDb
    {
        /// <summary>
        /// Path of the database file; Start also uses its existence to decide whether the tables
        /// must be created.
        /// </summary>
        private string dbFile;
        private string connectionString = string.Empty;
        /// <summary>
        /// Shared connection, where null means none is held. A helper that finds it null opens its
        /// own, remembers that in its local isClose flag, and closes it before returning.
        /// </summary>
        SQLiteConnection connection;
        UpdateDb updateDb;

        public InitializeDb()
        {
            dbFile = CyviMex.Common.Constants.DbFileLibrary;
            connectionString = "DATA Source=" + dbFile + ";Version=3;Compress=True;";
        }


        /// <summary>
        /// Returns the held connection while it is in any state other than Closed; otherwise
        /// replaces it with a newly opened connection on the same connection string.
        /// </summary>
        public SQLiteConnection ConnectionOpen()
        {
            //接続
            if (connection != null)
            {
                if (connection.State != ConnectionState.Closed)
                {
                    // すでに接続済みなのでそのまま返す
                    return connection;
                }
            }

            connection = new SQLiteConnection(connectionString);
            connection.Open();
            return connection;
        }

        /// <summary>
        /// Closes the connection and sets it to null, so the next helper call opens a fresh one; a
        /// null or already Closed connection is left untouched.
        /// </summary>
        public void ConnectionClose()
        {
            //切断 
            if (connection != null)
            {
                if (connection.State != ConnectionState.Closed)
                {
                    connection.Close();
                    connection = null;
                }
            }
        }

        /// <summary>
        /// The creation block runs only when the file is absent, but the check block runs every
        /// time, so tables left uncreated by a failed first block are still found and offered for
        /// rebuilding.
        /// </summary>
        public void Start()
        {
            // テーブル初期化
            if (File.Exists(dbFile) == false)
            {
                try
                {
                    // Opening creates the empty database file and leaves the connection non-null,
                    // so the creation helpers below reuse it instead of closing it between tables.
                    ConnectionOpen();

                    InitializeDbLibrary();
                    InitializeDbNotification();
                    updateDb = new UpdateDb();
                    updateDb.SetDatabaseVersion(0);
                }

                catch (Exception)
                {
                }
                finally
                {
                    // Runs even when a CREATE statement threw, which releases the file before the
                    // table check opens it again.
                    ConnectionClose();
                }
            }

            // テーブルチェック
            try
            {
                // A Reset method called from CheckTables closes and clears this connection in its
                // own finally, so any later check opens and closes its own, and the close below
                // then has nothing left to do.
                ConnectionOpen();
                CheckTables();

            }
            catch (Exception)
            {
            }
            finally
            {
                ConnectionClose();
            }
        }


        /// <summary>
        /// Runs InitializeDbLibrary on a thread-pool thread; the task faults if a CREATE fails, for
        /// example because the table already exists.
        /// </summary>
        Task InitializeDbLibraryAsync()
        {
            return Task.Run(() =>
            {
                InitializeDbLibrary();
            });
        }

        /// <summary>
        /// 各データベースを初期化する
        /// </summary>
        void InitializeDbLibrary()
        {
            InitializeDbLibraryRadio();
            InitializeDbTag();
        }


        public Task InitializeDbNotificationAsync()
        {
            return Task.Run(() =>
            {
                InitializeDbNotification();
            });
        }


        /// <summary>
        /// isRead defaults to 1, isImportant to 0, and timestamp to the local time of insertion.
        /// Without IF NOT EXISTS the statement throws when the table exists, so ResetNotificationDB
        /// drops the table first.
        /// </summary>
        public void InitializeDbNotification()
        {
            bool isClose = false;
            if (connection == null)
            {
                ConnectionOpen();
                isClose = true;
            }

            // お知らせテーブルの作成
            using (SQLiteCommand cmd = connection.CreateCommand())
            {
                cmd.CommandText = "create table NOTIFICATION(id INTEGER PRIMARY KEY AUTOINCREMENT, title TEXT, msg TEXT, imgtype TEXT, acttype TEXT, actvalue TEXT, isRead INT DEFAULT 1, isImportant INT DEFAULT 0, timestamp TIMESTAMP DEFAULT (DATETIME('now','localtime')))";
                cmd.ExecuteNonQuery();

            }

            if (isClose == true) ConnectionClose();
        }


        #region テーブルチェック

        /// <summary>
        /// Checks only RADIO and NOTIFICATION, in that order; each check can block on a dialog.
        /// </summary>
        public void CheckTables()
        {
            CheckRadioTable();
            CheckNotificationTable();
        }

        public void CheckRadioTable()
        {
            if (IsExsitTable("RADIO") == false)
            {
                // The dialog has no owner window and Yes is its default button.
                MessageBoxResult result = MessageBox.Show("ラジオライブラリのデータベースが見つからない、もしくは損傷しています。\nラジオライブラリのデータベースを初期化しますか？", "確認", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes, MessageBoxOptions.DefaultDesktopOnly);
                if (result == MessageBoxResult.Yes) ResetRadioDB();
            }
        }

        /// <summary>
        /// Not called by CheckTables. Both this and CheckTagMapTable rebuild TAG and TAGMAP
        /// together, because ResetTagDB drops and recreates both tables.
        /// </summary>
        public void CheckTagTable()
        {
            if (IsExsitTable("TAG") == false)
            {
                MessageBoxResult result = MessageBox.Show("タグのデータベースが見つからない、もしくは損傷しています。\nタグのデータベースを初期化しますか？", "確認", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes, MessageBoxOptions.DefaultDesktopOnly);
                if (result == MessageBoxResult.Yes) ResetTagDB();
            }
        }

        public void CheckTagMapTable()
        {
            if (IsExsitTable("TAGMAP") == false)
            {
                MessageBoxResult result = MessageBox.Show("タグのデータベースが見つからない、もしくは損傷しています。\nタグのデータベースを初期化しますか？", "確認", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes, MessageBoxOptions.DefaultDesktopOnly);
                if (result == MessageBoxResult.Yes) ResetTagDB();
            }
        }

        public void CheckNotificationTable()
        {
            if (IsExsitTable("NOTIFICATION") == false)
            {
                MessageBoxResult result = MessageBox.Show("お知らせのデータベースが見つからない、もしくは損傷しています。\nお知らせのデータベースを初期化しますか？", "確認", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes, MessageBoxOptions.DefaultDesktopOnly);
                if (result == MessageBoxResult.Yes) ResetNotificationDB();
            }
        }


        // テーブルの存在チェック
        public bool IsExsitTable(string table)
        {
            // Counts the sqlite_master rows of type table with this name, which gives 1 if the
            // table exists and 0 if not. The name goes in as a parameter, so it is matched
            // literally.
            bool isClose = false;
            if (connection == null)
            {
                ConnectionOpen();
                isClose = true;
            }

            int intExists = 0;
            using (SQLiteCommand cmd = connection.CreateCommand())
            {
                cmd.CommandText = "select count(*) from sqlite_master where type = 'table' and name = @name";
                cmd.CommandType = CommandType.Text;
                cmd.Parameters.AddWithValue("@name", table);
                intExists = Convert.ToInt32(cmd.ExecuteScalar());

            }

            if(isClose == true) ConnectionClose();

            //テーブルが存在していたらTrueを返す
            if (intExists > 0)
            {
                return true;
            }

            //テーブルが存在しないのでFalseを返す
            return false;
        }

        #endregion


        #region カラムチェック

        public void CheckColumn()
        {
        }

        public void CheckRadioColumn()
        {
        }

        public bool IsExsitColumn(string tableName, string columnName)
        {
            bool isClose = false;
            if (connection == null)
            {
                ConnectionOpen();
                isClose = true;
            }

            bool isExist = false;
            using (SQLiteCommand cmd = connection.CreateCommand())
            {
                // Quotes the table name as an identifier and doubles any inner double quotes, so
                // a"b becomes "a""b" and stays one name.
                cmd.CommandText = string.Format("PRAGMA table_info(\"{0}\")", tableName.Replace("\"", "\"\""));
                using (SQLiteDataReader reader = cmd.ExecuteReader())
                {
                    int indx = reader.GetOrdinal("Name");

                    while (reader.Read())
                    {
                        if (reader.GetString(indx).Equals(columnName)) { isExist = true; break; }
                    }
                }
            }

            if (isClose == true) ConnectionClose();

            return isExist;
        }
        #endregion


        #region リセット

        /// <summary>
        /// DBファイルからしなおす
        /// </summary>
        public bool ResetDB()
        {
            // Deletes the file, then recreates the radio, tag and notification tables in a new one
            // and returns true. Any exception returns false once the connection has been closed.
            try
            {
                FileInfo fileInfo = new FileInfo(dbFile);
                fileInfo.Delete();
                System.IO.File.Delete(dbFile);
                ConnectionOpen();
                InitializeDbLibrary();
                InitializeDbNotification();
                return true;
            }
            catch (Exception)
            {
            }
            finally
            {
                ConnectionClose();
            }

            return false;
        }

        /// <summary>
        /// ラジオデータベースを初期化する
        /// </summary>
        public bool ResetRadioDB()
        {
            // The drop and the create run on one connection, so all rows in RADIO are lost. The
            // finally closes and clears the shared connection even when a caller had opened it
            // beforehand.
            try
            {
                ConnectionOpen();
                DropTable("RADIO");
                InitializeDbLibraryRadio();
                return true;
            }
            catch
            {

            }
            finally
            {
                ConnectionClose();
            }

            return false;
        }

        public bool ResetTagDB()
        {
            try
            {
                // Both tables are dropped because InitializeDbTag creates both and would throw on
                // whichever still existed. Dropping a table also drops its indexes, so the index
                // names are free again.
                ConnectionOpen();
                DropTable("TAG");
                DropTable("TAGMAP");
                InitializeDbTag();
                return true;
            }
            catch
            {

            }
            finally
            {
                ConnectionClose();
            }

            return false;
        }

        public bool ResetNotificationDB()
        {
            try
            {
                ConnectionOpen();
                DropTable("NOTIFICATION");
                InitializeDbNotification();
                return true;
            }
            catch
            {

            }
            finally
            {
                ConnectionClose();
            }

            return false;
        }

        #endregion


        #region まとめ

        /// <summary>
        /// IF EXISTS makes dropping an absent table a no-op. The name is quoted with its inner
        /// double quotes doubled, as in IsExsitColumn.
        /// </summary>
        private void DropTable(string tableName)
        {
            bool isClose = false;
            if (connection == null)
            {
                ConnectionOpen();
                isClose = true;
            }

            using (SQLiteCommand cmd = connection.CreateCommand())
            {
                cmd.CommandText = "drop table if exists \"" + tableName.Replace("\"", "\"\"") + "\"";
                cmd.ExecuteNonQuery();
            }

            if (isClose == true) ConnectionClose();
        }
        #endregion

        /// <summary>
        /// ラジオテーブルを作成する
        /// </summary>
        public void InitializeDbLibraryRadio()
        {
            bool isClose = false;
            if (connection == null)
            {
                ConnectionOpen();
                isClose = true;
            }

            using (SQLiteCommand cmd = connection.CreateCommand())
            {
                // isPlay defaults to 0 and timestamp to the local time of insertion; onairtime has
                // no default and stays null unless it is written.
                cmd.CommandText = "create table RADIO(id INTEGER PRIMARY KEY AUTOINCREMENT, filepath TEXT, radioUrl TEXT, service TEXT, station TEXT, title TEXT, description TEXT, categories TEXT,  photo TEXT, duration TEXT, isPlay INT DEFAULT 0, pfm TEXT, extra TEXT, onairtime TIMESTAMP, timestamp TIMESTAMP DEFAULT (DATETIME('now','localtime')))";
                cmd.ExecuteNonQuery();
            }

            if (isClose == true) ConnectionClose();
        }

        /// <summary>
        /// タグを初期化
        /// </summary>
        private void InitializeDbTag()
        {
            bool isClose = false;
            if (connection == null)
            {
                ConnectionOpen();
                isClose = true;
            }

            using (SQLiteCommand cmd = connection.CreateCommand())
            {
                // Index names must be unique across the whole database, so each index here has its
                // own name.
                cmd.CommandText = "create table TAG(id INTEGER PRIMARY KEY AUTOINCREMENT, name TEXT, mediatype INTEGER)";
                cmd.ExecuteNonQuery();

                cmd.CommandText = "create index name on TAG(name)";
                cmd.ExecuteNonQuery();

                // Each TAGMAP row pairs a media_id with a tag_id and a mediatype. No foreign keys
                // are declared, so deleting a TAG row leaves its TAGMAP rows in place.
                cmd.CommandText = "create table TAGMAP(id INTEGER PRIMARY KEY AUTOINCREMENT, media_id INTEGER, tag_id INTEGER, mediatype INTEGER)";
                cmd.ExecuteNonQuery();

                cmd.CommandText = "create index media_id on TAGMAP(media_id)";
                cmd.ExecuteNonQuery();

                cmd.CommandText = "create index tag_id on TAGMAP(tag_id)";
                cmd.ExecuteNonQuery();
            }

            if (isClose == true) ConnectionClose();
        }
    }
}
