/*
 * Reads and writes rows of the SQLite NOTIFICATION table in the database file named by
 * Constants.DbFileLibrary. The constructor builds the connection string and makes sure the table
 * exists through InitializeDb. Every method then opens its own connection, runs one statement and
 * disposes it, so the connection string is the only state the methods share. Reads come back as a
 * DataView ordered newest first by timestamp. The time filters compare that column with a DateTime
 * written out as text.
 */
using System;
using System.Data;
using System.Data.SQLite;
using System.Windows.Documents.DocumentStructures;
using System.Linq;
using CyviMex.DB.Sqlite;
using CyviMex.Common;
using static System.Net.Mime.MediaTypeNames;



namespace CyviMex.DB.Sqlite
{
    class Notification
    {
        private string dbFile;
        private string connectionString = string.Empty;

        public Notification()
        {

            dbFile = Constants.DbFileLibrary;
            connectionString = "DATA Source=" + dbFile + ";Version=3;Compress=True;";


            InitializeDb initdb = new InitializeDb();
            try
            {
                // CheckTableExist catches failures of its own query and reports false, which leads
                // to ResetNotificationDB. An exception from opening the connection, or from the
                // reset itself, lands in the catch, which falls back to CheckNotificationTable.
                if (!CheckTableExist())
                {
                    initdb.ResetNotificationDB();
                }

            }
            catch
            {
                initdb.CheckNotificationTable();
            }
        }

        /// <summary>
        /// A limit of 0 returns every row. Any other value is appended as a LIMIT clause, so limit
        /// 20 ends the query with "Limit 20", and SQLite reads a negative LIMIT as no upper bound.
        /// </summary>
        public DataView GetAll(int limit = 0)
        {
            DataView result;
            using (SQLiteConnection cn = new SQLiteConnection(this.connectionString))
            {
                cn.Open();
                using (SQLiteCommand cmd = cn.CreateCommand())
                {

                    string sql = "SELECT * FROM NOTIFICATION ORDER BY timestamp DESC";
                    if (limit != 0)
                    {
                        sql += " Limit " + limit;
                    }

                    cmd.CommandText = sql;
                    SQLiteDataAdapter adapter = new SQLiteDataAdapter();
                    adapter.SelectCommand = cmd;
                    cmd.Connection = cn;
                    DataSet ds = new DataSet();
                    adapter.Fill(ds);
                    // The view is still usable after the connection is disposed, because the
                    // DataSet holds the rows in memory.
                    result = ds.Tables[0].DefaultView;
                }
            }
            return result;
        }

        /// <summary>
        /// Returns at most limit rows whose timestamp is strictly later than dt, newest first.
        /// Unlike GetAll, limit 0 here gives LIMIT 0 and so no rows. The format cuts dt to whole
        /// seconds, so 12:00:00.900 filters as 12:00:00 and a row stamped exactly 12:00:00 is left
        /// out.
        /// </summary>
        public DataView GetNotificationItem(DateTime dt, int limit = 100)
        {
            DataView result;
            using (SQLiteConnection cn = new SQLiteConnection(this.connectionString))
            {
                cn.Open();
                using (SQLiteCommand cmd = cn.CreateCommand())
                {
                    // The comparison is on text. The fixed-width, year-first format makes text
                    // order follow time order as long as the column holds values in the same
                    // layout.
                    string sql = "SELECT * FROM NOTIFICATION WHERE timestamp > '" + dt.ToString("yyyy-MM-dd HH:mm:ss") + "' ORDER BY timestamp DESC LIMIT " + limit;
                    cmd.CommandText = sql;
                    SQLiteDataAdapter adapter = new SQLiteDataAdapter();
                    adapter.SelectCommand = cmd;
                    cmd.Connection = cn;
                    DataSet ds = new DataSet();
                    adapter.Fill(ds);
                    result = ds.Tables[0].DefaultView;
                }
            }
            return result;
        }

        /// <summary>
        /// Counts rows newer than dt with the same text comparison as GetNotificationItem.
        /// COUNT(id) skips rows whose id is null, and a failing query yields 0.
        /// </summary>
        public int GetCountNewNotification(DateTime dt)
        {
            int result = 0;
            using (SQLiteConnection cn = new SQLiteConnection(this.connectionString))
            {
                cn.Open();
                using (SQLiteCommand cmd = cn.CreateCommand())
                {
                    string sql = "SELECT COUNT(id) FROM NOTIFICATION WHERE timestamp > '" + dt.ToString("yyyy-MM-dd HH:mm:ss") + "'";
                    cmd.CommandText = sql;

                    try
                    {
                        result = Convert.ToInt32(cmd.ExecuteScalar());
                    }
                    catch
                    {
                        result = 0;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Inserts one row in its own transaction. id and timestamp are not in the column list, so
        /// their values come from the table definition. Each field of item is bound as a parameter.
        /// </summary>
        public void Add(NotificationItem item)
        {
            using (SQLiteConnection cn = new SQLiteConnection(this.connectionString))
            {
                cn.Open();

                using (SQLiteTransaction tran = cn.BeginTransaction())
                {
                    using (SQLiteCommand cmd = cn.CreateCommand())
                    {
                        cmd.CommandText = "INSERT INTO NOTIFICATION(title, msg, imgtype, acttype, actvalue, isRead, isImportant) VALUES (@title, @msg, @imgtype, @acttype, @actvalue, @isRead, @isImportant)";

                        cmd.Parameters.AddWithValue("@title", item.title);
                        cmd.Parameters.AddWithValue("@msg", item.msg);
                        cmd.Parameters.AddWithValue("@imgtype", item.imgtype);
                        cmd.Parameters.AddWithValue("@acttype", item.acttype);
                        cmd.Parameters.AddWithValue("@actvalue", item.actvalue);
                        cmd.Parameters.AddWithValue("@isRead", item.isRead);
                        cmd.Parameters.AddWithValue("@isImportant", item.isImportant);


                        cmd.ExecuteNonQuery();
                    }
                    // If Commit is not reached, disposing the transaction rolls the insert back.
                    tran.Commit();
                }

                cn.Close();
            }
        }
        public void UpdateIsRead(string id,long isRead)
        {
            using (SQLiteConnection cn = new SQLiteConnection(this.connectionString))
            {
                cn.Open();
                using (SQLiteCommand cmd = cn.CreateCommand())
                {
                    // isRead is written into the SQL as a number, while id is bound as a
                    // parameter. An id that matches no row updates nothing.
                    cmd.CommandText = "UPDATE NOTIFICATION SET isRead = " + isRead + " WHERE id = @id";
                    cmd.Parameters.AddWithValue("@id", id);
                    cmd.ExecuteNonQuery();
                }

            }
        }

        public void DeleteItem(string id)
        {
            using (SQLiteConnection cn = new SQLiteConnection(this.connectionString))
            {
                cn.Open();
                using (SQLiteCommand cmd = cn.CreateCommand())
                {
                    cmd.CommandText = "DELETE FROM NOTIFICATION WHERE id = @id";
                    cmd.Parameters.AddWithValue("@id", id);
                    cmd.ExecuteNonQuery();
                }

            }
        }

        /// <summary>
        /// Deletes every row but keeps the table, so the constructor's existence check still passes
        /// afterwards.
        /// </summary>
        public void ClearAll()
        {
            using (SQLiteConnection cn = new SQLiteConnection(this.connectionString))
            {
                cn.Open();
                using (SQLiteCommand cmd = cn.CreateCommand())
                {
                    cmd.CommandText = "DELETE FROM NOTIFICATION";
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Looks the table up by name in sqlite_master and returns true only when NOTIFICATION is
        /// listed. A failing query is printed to the console and reported as false, but a failure
        /// to open the connection is not caught here.
        /// </summary>
        private bool CheckTableExist()
        {
            bool result = false;
            using (SQLiteConnection cn = new SQLiteConnection(this.connectionString))
            {
                cn.Open();

                using (SQLiteCommand cmd = cn.CreateCommand())
                {
                    string sql = "select count(*) from sqlite_master where type='table' and name='NOTIFICATION'";
                    cmd.CommandText = sql;

                    try
                    {
                        if (Convert.ToInt32(cmd.ExecuteScalar()) > 0)
                        {
                            result = true;
                        }
                        else
                        {
                            result = false;
                        }

                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(ex);
                        result = false;
                    }

                }

            }
            return result;
        }
    }
}
