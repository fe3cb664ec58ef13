/*
 * Reads and writes the NOTIFICATION table in the SQLite library database. Each method opens its
 * own connection from the shared connection string and closes it when done, so no connection state
 * is kept between calls. The constructor checks that the table exists and has InitializeDb reset
 * it when it is missing, or check it when that step throws. Query results come back as the
 * DefaultView of a filled DataSet, which NotificationItem.SetNotificationItemFromDataView turns
 * into display items.
 */
using CyviMex.Common;
using System;
using System.Data;
using System.Data.SQLite;
using System.Linq;

namespace CyviMex.DB.Sqlite
{
    class Notification
    {
        private string dbFile;
        string connectionString = string.Empty;
        //コンストラクタ
        public Notification()
        {
            // The path comes from Constants.DbFileLibrary, so every instance uses the same
            // database file.
            dbFile = Constants.DbFileLibrary;
            this.connectionString = "DATA Source=" + dbFile + ";" + "Version=3;Compress=True;";
            InitializeDb initializedb = new InitializeDb();
            try
            {
                // Any exception from opening the database, from the query, or from
                // ResetNotificationDB itself lands in the catch below.
                if (!CheckTableExist())
                {
                    initializedb.ResetNotificationDB();
                }
            }
            catch
            {
                initializedb.CheckNotificationTable();
            }
        }
        //Table 全カラム読み込み
        public DataView GetAll(int limit = 0)
        {
            DataView dataView;
            // データベース接続
            using (SQLiteConnection cn = new SQLiteConnection(connectionString))
            {
                cn.Open();
                // クエリ作成
                using (SQLiteCommand cmd = cn.CreateCommand())
                {
                    string query = "SELECT * FROM NOTIFICATION ORDER BY timestamp DESC";
                    // A limit of 0 adds no LIMIT clause; GetAll(20) appends Limit 20 and, given
                    // the descending order, returns the 20 newest rows.
                    if (limit != 0)
                        query += " Limit " + limit.ToString();
                    cmd.CommandText = query;
                    SQLiteDataAdapter adapter = new SQLiteDataAdapter();
                    adapter.SelectCommand = cmd;
                    cmd.Connection = cn;
                    DataSet ds = new DataSet();
                    // クエリを投げてDataTableに結果を格納
                    adapter.Fill(ds);
                    // The DataTable keeps the result rows in memory, so the returned view stays
                    // readable after the using blocks close the connection.
                    dataView = ds.Tables[0].DefaultView;

                }
            }

            return dataView;
        }
        //Table 全カラム読み込み
        public DataView GetNotificationItem(DateTime dt,int limit = 100)
        {
            DataView dataView;
            // データベース接続
            using (SQLiteConnection cn = new SQLiteConnection(connectionString))
            {
                cn.Open();
                // クエリ作成
                using (SQLiteCommand cmd = cn.CreateCommand())
                {
                    // The timestamp is compared as text in yyyy-MM-dd HH:mm:ss form. That follows
                    // time order only for stored values in the same layout. Rows strictly newer
                    // than dt come back newest first, at most limit of them.
                    string query = "SELECT * FROM NOTIFICATION WHERE timestamp > '" + dt.ToString("yyyy-MM-dd HH:mm:ss") + "' " +
                                    "ORDER BY timestamp DESC LIMIT " + limit.ToString();
                    cmd.CommandText = query;
                    SQLiteDataAdapter adapter = new SQLiteDataAdapter();
                    adapter.SelectCommand = cmd;
                    cmd.Connection = cn;
                    DataSet ds = new DataSet();
                    // クエリを投げてDataTableに結果を格納
                    adapter.Fill(ds);
                    dataView = ds.Tables[0].DefaultView;

                }
            }

            return dataView;
        }
        public int GetCountNewNotification(DateTime dt)
        {


            int count = 0;
            // データベース接続
            using (SQLiteConnection cn = new SQLiteConnection(connectionString))
            {
                cn.Open();
                // クエリ作成
                using (SQLiteCommand cmd = cn.CreateCommand())
                {
                    // Counts rows strictly newer than dt with the same text comparison; any error
                    // from the query gives 0.
                    string query = "SELECT COUNT(id) FROM NOTIFICATION WHERE timestamp > '" + dt.ToString("yyyy-MM-dd HH:mm:ss") + "'";

                    cmd.CommandText = query;
                    try
                    {
                        count = Convert.ToInt32(cmd.ExecuteScalar());
                    }
                    catch
                    {
                        count = 0;
                    }
                }
            }
            return count;
        }

        /// <summary>
        /// 情報レコード追加
        /// </summary>
        public void Add(NotificationItem item)
        {
            // データベース接続
            using (SQLiteConnection cn = new SQLiteConnection(connectionString))
            {
                // The single insert runs in a transaction that commits only after ExecuteNonQuery
                // succeeds. If the insert throws, disposing the uncommitted transaction rolls it
                // back and the exception reaches the caller.
                cn.Open();
                // トランザクション開始
                using (SQLiteTransaction tran = cn.BeginTransaction())
                {
                    // クエリ作成
                    using (SQLiteCommand cmd = cn.CreateCommand())
                    {
                        // id and timestamp are left out of the column list, so their values come
                        // from the table definition rather than from the item.
                        cmd.CommandText = "INSERT INTO NOTIFICATION(title, msg, imgtype, acttype, actvalue, isRead, isImportant) VALUES (@title, @msg, @imgtype, @acttype, @actvalue, @isRead, @isImportant)";
                        cmd.Parameters.AddWithValue("@title", item.title);
                        cmd.Parameters.AddWithValue("@msg", item.msg);
                        cmd.Parameters.AddWithValue("@imgtype", item.imgtype);
                        cmd.Parameters.AddWithValue("@acttype", item.acttype);
                        cmd.Parameters.AddWithValue("@actvalue", item.actvalue);
                        cmd.Parameters.AddWithValue("@isRead", item.isRead);
                        cmd.Parameters.AddWithValue("@isImportant", item.isImportant);
                        // クエリを投げる
                        cmd.ExecuteNonQuery();
                    }

                    // コミットする
                    tran.Commit();
                }

                cn.Close();
            }
        }

        /// <summary>
        /// 情報レコード更新
        /// </summary>
        public void UpdateIsRead(string id, long isRead)
        {

            // データベース接続
            using (SQLiteConnection cn = new SQLiteConnection(connectionString))
            {
                // isRead is written into the SQL text as a number, 0 for unread and 1 for read,
                // while id is bound as a parameter; an id that matches nothing changes no rows.
                cn.Open();
                // クエリ作成
                using (SQLiteCommand cmd = cn.CreateCommand())
                {
                    // クエリ作成
                    cmd.CommandText = "UPDATE NOTIFICATION SET isRead = " + isRead.ToString() + " WHERE id = @id";
                    cmd.Parameters.AddWithValue("@id", id);

                    // クエリを投げる
                    cmd.ExecuteNonQuery();
                }

            }
        }
        /// <summary>
        /// 情報レコード削除
        /// </summary>
        public void DeleteItem(string id)
        {

            // データベース接続
            using (SQLiteConnection cn = new SQLiteConnection(connectionString))
            {
                // Deletes the row whose id equals the given text; an unknown id deletes nothing
                // and raises no error.
                cn.Open();
                // クエリ作成
                using (SQLiteCommand cmd = cn.CreateCommand())
                {
                    // クエリ作成
                    cmd.CommandText = "DELETE FROM NOTIFICATION WHERE id = @id";
                    cmd.Parameters.AddWithValue("@id", id);

                    // クエリを投げる
                    cmd.ExecuteNonQuery();
                }

            }
        }

        /// <summary>
        /// テーブル 全レコード削除
        /// </summary>
        public void ClearAll()
        {

            // データベース接続
            using (SQLiteConnection cn = new SQLiteConnection(connectionString))
            {
                // Removes every row but keeps the table, so the constructor's existence check
                // still passes afterwards.
                cn.Open();
                // クエリ作成
                using (SQLiteCommand cmd = cn.CreateCommand())
                {
                    // クエリ作成
                    cmd.CommandText = "DELETE FROM NOTIFICATION"; ;

                    // クエリを投げる
                    cmd.ExecuteNonQuery();
                }

            }
        }
        /// <summary>
        /// テーブルが存在するか確認
        /// </summary>
        bool CheckTableExist()
        {

            // Looks the table up in sqlite_master, where a count above 0 means it exists. Query
            // errors are printed and reported as absent, but a failure in cn.Open is thrown to the
            // constructor.
            bool isSuccess = false;
            // データベース接続
            using (SQLiteConnection cn = new SQLiteConnection(connectionString))
            {
                cn.Open();
                // クエリ作成
                using (SQLiteCommand cmd = cn.CreateCommand())
                {
                    // クエリ作成
                    string query = "select count(*) from sqlite_master where type='table' and name='NOTIFICATION'"; ;
                    cmd.CommandText = query;

                    try
                    {
                        int count = Convert.ToInt32(cmd.ExecuteScalar());
                        if (count > 0)
                            isSuccess = true;
                        else
                            isSuccess = false;
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(ex);
                        isSuccess = false;
                    }
                }

            }
            return isSuccess;
        }
    }
}
