/*
 * Wraps one SQLite library database file in a class that reads and writes media rows (video, music
 * and radio tables), categories, tags and the TAGMAP table that links tags to media. Every method
 * shares a single connection field: if it is null, the method opens it, does its work and closes
 * it again; if it is already set, the method reuses it and leaves it open. Because of this, nested
 * calls such as AddVideo calling AddTags, or GetAllCategory calling GetCntCategory, run on the
 * caller's connection. Query results come back as DataViews over freshly filled DataSets, so
 * callers get detached copies that do not hold the connection.
 */
using CyviMex.Common;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Linq;
using System.Windows.Forms;

namespace CyviMex.DB.Sqlite {
	/// <summary>
	/// Not thread-safe by construction: all methods read and replace the same connection field, so
	/// one instance should be used from one thread at a time.
	/// </summary>
	internal class Library
	{
		/// <summary>
		/// Path of the SQLite file, copied from Constants.DbFileLibrary when the object is built.
		/// </summary>
		private string dbFile;
		/// <summary>
		/// Shared connection. A null value means "nobody owns an open connection", which is what
		/// every method checks to decide whether it must open and later close it.
		/// </summary>
		private SQLiteConnection connection;
		/// <summary>
		/// Built once in the constructor; later methods only pass it to new SQLiteConnection
		/// instances.
		/// </summary>
		private string connectionString = string.Empty;

		public Library()
		{
			dbFile = Constants.DbFileLibrary;
			// Version=3 and Compress=True are handed to System.Data.SQLite with the file path,
			// e.g. a path of lib.db gives "DATA Source=lib.db;Version=3;Compress=True;".
			connectionString = "DATA Source=" + dbFile + ";Version=3;Compress=True;";
		}

		/// <summary>
		/// Open接続
		/// </summary>
		/// <returns></returns>
		public SQLiteConnection ConnectionOpen()
		{
			// A connection that exists and is not in the Closed state is returned as is, so
			// repeated calls do not stack up new connections.
			if (connection != null)
			{
				if (connection.State != ConnectionState.Closed)
				{
					return connection;
				}
			}

			// Reached when there is no connection yet or the old one is closed; the old object is
			// replaced, not reopened.
			connection = new SQLiteConnection(connectionString);
			connection.Open();

			return connection;
		}
        
		/// <summary>
		/// Close接続
		/// </summary>
		public void ConnectionClose()
		{
			// Safe to call when nothing is open: a null field, or a connection already in the
			// Closed state, leaves everything unchanged.
			if (connection != null)
			{
				if (connection.State != ConnectionState.Closed)
				{
                    connection.Close();
					// Clearing the field after Close is what lets the next method see null and
					// take ownership of a fresh connection.
					connection = null;
				}
			}
		}

		/// <summary>
		/// 指定ファイルパスのデータ存在チェック
		/// </summary>
		/// <param name="table"></param>
		/// <param name="filepath"></param>
		/// <returns></returns>
		public bool IsExistsMedia(string table, string filepath)
		{
			// Holds the row count for the given filepath; any count above zero means the media is
			// already stored.
			int ret = 0;
            bool isLocalConnection = false;

			// データベース接続チェック
			if (connection == null)
			{
				// This method opened the connection, so it is also the one that must close it
				// before returning.
				ConnectionOpen();
				isLocalConnection = true;
			}

			// 目的のファイルが存在するかをチェック（個数取得）
			using (SQLiteCommand cmd = connection.CreateCommand())
			{
				// The table name is spliced into the SQL text because identifiers cannot be bound
				// as parameters; only filepath is passed as a parameter.
				cmd.CommandText =
					"SELECT count(id) FROM " + table +
					" WHERE filepath = @filepath"
				;
				cmd.Parameters.AddWithValue("@filepath", filepath);
				cmd.CommandType = CommandType.Text;
				// count() always returns one row, so ExecuteScalar never yields null here; Convert
				// turns SQLite's 64-bit integer into an int.
				ret = Convert.ToInt32(cmd.ExecuteScalar());
			}

			if (isLocalConnection) ConnectionClose();
			// Example: two rows with the same filepath give ret = 2 and the method returns true;
			// no rows give 0 and false.
			if (ret > 0) return true; else return false;
		}

		/// <summary>
		/// 全部の取得個数を取得
		/// </summary>
		/// <param name="table"></param>
		/// <returns></returns>
		public int GetCount(string table)
		{
			int ret = 0;
            bool isLocalConnection = false;

			// データベース接続チェック
			if (connection == null)
			{
				ConnectionOpen();
				isLocalConnection = true;
			}

			// 全部の取得個数を継承
			using (SQLiteCommand cmd = connection.CreateCommand())
			{
				// Counts every row of the given table with a non-null id; there is no filter by
				// category or media type.
				cmd.CommandText = "SELECT count(id) FROM " + table;
				cmd.CommandType = CommandType.Text;
				ret = Convert.ToInt32(cmd.ExecuteScalar());
			}

			if (isLocalConnection) ConnectionClose();
			return ret;
		}

		/// <summary>
		/// 全ファイル情報をデータベースから取得
		/// </summary>
		/// <returns></returns>
		public DataView GetAllMedia(string table)
		{
			// Starts as an empty view so that a failed query still returns a usable, row-less
			// DataView instead of null.
			var dataView = new DataView();

			bool isLocalConnection = false;
            try
            {
                // データベース接続チェック
                if (connection == null)
                {
                    ConnectionOpen();
                    isLocalConnection = true;
                }

                // テーブルから全部取得
                using (SQLiteCommand cmd = connection.CreateCommand())
                {
                    // Newest rows first, ordered by the table's timestamp column.
                    cmd.CommandText = "SELECT * FROM " + table + " ORDER BY timestamp DESC";
                    SQLiteDataAdapter da = new SQLiteDataAdapter();
                    da.SelectCommand = cmd;
                    cmd.Connection = connection;
                    DataSet ds = new DataSet();
                    da.Fill(ds);
                    dataView = ds.Tables[0].DefaultView;
                }
            }catch ( Exception ex) {
                // Any database error is logged and swallowed; the caller then receives the empty
                // view created above.
                ErrorLogs.Write(ex, "Library.GetAllMedia");
            }
            finally
            {
                if (isLocalConnection) ConnectionClose();
            }
            // The finally block has already closed a connection this method opened, whether the
            // query succeeded or not.
            return dataView;
        }

        /// <summary>
        /// 全ファイル情報をデータベースからカテゴリー別に数取得
        /// </summary>
        /// <returns></returns>
        public DataView GetAllCategory(string table, int mediaType)
		{
			DataView dataView;

			bool isLocalConnection = false;
			// データベース接続チェック
			if (connection == null)
			{
				ConnectionOpen();
				isLocalConnection = true;
			}

			// すべてのメディアの情報をカテゴリー別に数取得
			using (SQLiteCommand cmd = connection.CreateCommand())
			{
				// The correlated subquery counts, for each CATEGORY row of the given mediatype,
				// the media rows in the named table whose categories column matches that category
				// id, returned as column cnt.
				cmd.CommandText =
@"
SELECT id, name, (SELECT COUNT(id) FROM " + table + @" as Media WHERE CATEGORY.id = Media.categories) as cnt
FROM CATEGORY
WHERE mediatype = " + mediaType + @"
ORDER BY id DESC";

				SQLiteDataAdapter da = new SQLiteDataAdapter();
				da.SelectCommand = cmd;
				cmd.Connection = connection;
				DataSet ds = new DataSet();
				da.Fill(ds);
				dataView = ds.Tables[0].DefaultView;

				// 未分類の行を追加
				dataView.AllowNew = true;
				// AllowNew must be true before AddNew, otherwise DataView refuses to add rows. The
				// added row exists only in this in-memory view, not in the database.
				DataRowView dr = dataView.AddNew();
				dr["id"] = 0;
				dr["name"] = "未分類";
				// Category id 0 is the bucket that SetCategoryId falls back to when no category
				// matches, so its count is fetched separately and shown under the name 未分類. The
				// call reuses this method's open connection.
				dr["cnt"] = GetCntCategory(table, "0");
				dr.BeginEdit();
			}

			if (isLocalConnection) ConnectionClose();

			return dataView;
		}

		/// <summary>
		/// カテゴリーごとの個数取得
		/// </summary>
		/// <param name="table"></param>
		/// <returns></returns>
		public int GetCntCategory(string table, string categoryId)
		{
			int ret = 0;
            bool isLocalConnection = false;

			// データベース接続チェック
			if (connection == null)
			{
				ConnectionOpen();
				isLocalConnection = true;
			}

			// 指定したカテゴリーのメディアの個数を取得
			using (SQLiteCommand cmd = connection.CreateCommand())
			{
				// Counts the media rows whose categories column equals the given id;
				// GetAllCategory passes "0" to count uncategorised media.
				cmd.CommandText = "SELECT COUNT(id) FROM " + table + " WHERE categories = @categoryId";
				cmd.Parameters.AddWithValue("@categoryId", categoryId);
				cmd.CommandType = CommandType.Text;
				ret = Convert.ToInt32(cmd.ExecuteScalar());
			}

			if (isLocalConnection) ConnectionClose();
			return ret;
		}

		/// <summary>
		/// 指定カテゴリーのメディアに含まれるタグの情報をデータベースから取得
		/// </summary>
		/// <returns></returns>
		public DataView GetTagsByCategoryId(string table, string categoryId, int mediaType, string limit = "10", string[] tagIds = null)
		{
			// When tag ids are given, the tag list is narrowed to media carrying every one of
			// those tags. The media ids are fetched first with GetMediaIdByTagId, which opens and
			// closes its own connection if none is open yet.
			string[] mediaIdList = null;
			if (tagIds != null && tagIds.Length > 0)
			{
				mediaIdList = GetMediaIdByTagId(table, tagIds, categoryId);
			}

			DataView dataView;

			bool isLocalConnection = false;

			// データベース接続チェック
			if (connection == null)
			{
				ConnectionOpen();
				isLocalConnection = true;
			}

			// 指定したカテゴリーのメディアの情報をデータベースから取得
			using (SQLiteCommand cmd = connection.CreateCommand())
			{
				string sql = "";
				sql += "SELECT TAG.id, TAG.name";
				sql += ", COUNT(TAG.id) as cnt";
				sql += " FROM TAG INNER JOIN TAGMAP ON TAG.id = TAGMAP.tag_id";
				sql += " INNER JOIN " + table + " as MEDIA ON TAGMAP.media_id = MEDIA.id";
				sql += " WHERE";
				sql += " MEDIA.categories = @categoryId";
				cmd.Parameters.AddWithValue("@categoryId", categoryId);
				sql += " AND";
				sql += " TAGMAP.mediatype = " + mediaType;

				// Restricts the joined rows to the media found above, each id bound as its own
				// parameter, e.g. {"10","12"} becomes IN (@mediaId0, @mediaId1).
				if (mediaIdList != null)
				{
					sql += " AND";
					sql += " TAGMAP.media_id IN (";
					for (int i = 0; i < mediaIdList.Length; i++)
					{
						if (i != 0) sql += ", ";
						sql += "@mediaId" + i;
						cmd.Parameters.AddWithValue("@mediaId" + i, mediaIdList[i]);
					}
					sql += ")";
				}

				sql += " GROUP BY TAG.id";
				sql += " ORDER BY cnt DESC";
				// limit is inserted as text, so the default "10" gives "LIMIT 10" and a null limit
				// returns every tag.
				if (limit != null) sql += " LIMIT " + limit;

				cmd.CommandText = sql;
				SQLiteDataAdapter da = new SQLiteDataAdapter();
				da.SelectCommand = cmd;
				cmd.Connection = connection;
				DataSet ds = new DataSet();
				da.Fill(ds);
				dataView = ds.Tables[0].DefaultView;
			}

			if (isLocalConnection) ConnectionClose();
			return dataView;
		}

		/// <summary>
		/// 指定メディアのタグの情報をデータベースから取得
		/// </summary>
		/// <returns></returns>
		public DataView GetTagsByMediaId(int mediaType, string media_id)
		{
			DataView dataView;

			bool isLocalConnection = false;
			// データベース接続チェック
			if (connection == null)
			{
				ConnectionOpen();
				isLocalConnection = true;
			}

			// 指定したメディアのタグ情報をデータベースから取得
			using (SQLiteCommand cmd = connection.CreateCommand())
			{
				// Lists the tags mapped to one media id for the given media type, with cnt
				// counting how many TAGMAP rows link that tag to this media.
				string sql = "";
				sql += "SELECT TAG.id, TAG.name";
				sql += ", COUNT(TAG.id) as cnt";
				sql += " FROM TAG INNER JOIN TAGMAP ON TAG.id = TAGMAP.tag_id";
				sql += " WHERE";
				sql += " TAGMAP.media_id = @media_id";
				cmd.Parameters.AddWithValue("@media_id", media_id);
				sql += " AND";
				sql += " TAGMAP.mediatype = " + mediaType;
				sql += " GROUP BY TAG.id";
				sql += " ORDER BY cnt DESC";
				cmd.CommandText = sql;
				SQLiteDataAdapter da = new SQLiteDataAdapter();
				da.SelectCommand = cmd;
				cmd.Connection = connection;
				DataSet ds = new DataSet();
				da.Fill(ds);
				dataView = ds.Tables[0].DefaultView;
			}

			if (isLocalConnection) ConnectionClose();
			return dataView;
		}

		/// <summary>
		/// タグごとの個数取得
		/// </summary>
		/// <param name="table"></param>
		/// <returns></returns>
		public int GetCntTagy(string table, string tagId)
		{
			int ret = 0;

			bool isLocalConnection = false;

			// データベース接続チェック
			if (connection == null)
			{
				ConnectionOpen();
				isLocalConnection = true;
			}

			// 指定したカテゴリーのメディアの個数を取得
			using (SQLiteCommand cmd = connection.CreateCommand())
			{
				cmd.CommandText = "SELECT COUNT(id) FROM " + table + " WHERE categories = @tagId";
				cmd.Parameters.AddWithValue("@tagId", tagId);
				cmd.CommandType = CommandType.Text;
				ret = Convert.ToInt32(cmd.ExecuteScalar());
			}

			if (isLocalConnection) ConnectionClose();
			return ret;
		}

		/// <summary>
		/// 指定タグのメディア一覧を取得
		/// </summary>
		/// <param name="table"></param>
		/// <param name="tagId"></param>
		/// <returns></returns>
		public string[] GetMediaIdByTagId(string table, string[] tagId, string categoryId = null)
		{
			DataView dataView;

			var mediaList = new List<string>();

			bool isLocalConnection = false;

			// データベース接続チェック
			if (connection == null)
			{
				ConnectionOpen();
				isLocalConnection = true;
			}

			// 指定したタグのメディアを取得
			using (SQLiteCommand cmd = connection.CreateCommand())
			{
				string sql = "";
				sql += "SELECT MEDIA.id";
				sql += " FROM " + table + " as MEDIA, TAGMAP, TAG";
				sql += " WHERE";
				sql += " TAGMAP.tag_id = TAG.id";
				sql += " AND";
				sql += " MEDIA.id = TAGMAP.media_id";
				sql += " AND";
				// Each requested tag id becomes its own parameter, so three ids produce IN
				// (@tagId0, @tagId1, @tagId2).
				sql += " TAGMAP.tag_id IN (";
				for (int i = 0; i < tagId.Length; i++)
				{
					if (i != 0) sql += ", ";
					sql += "@tagId" + i;
					cmd.Parameters.AddWithValue("@tagId" + i, tagId[i]);
				}
				sql += ")";
				sql += " GROUP BY MEDIA.id";
				// Keeps only media that matched all requested tags. Example: tags {"3","5"}; media
				// 10 maps to both, giving two joined rows and a count of 2, so it is kept; media
				// 11 maps only to 3, giving a count of 1, so it is dropped. This relies on each
				// media/tag pair appearing once in TAGMAP.
				sql += " HAVING COUNT(MEDIA.id) = " + tagId.Length;
				sql += " ORDER BY timestamp DESC";
				cmd.CommandText = sql;
				SQLiteDataAdapter da = new SQLiteDataAdapter();
				da.SelectCommand = cmd;
				cmd.Connection = connection;
				DataSet ds = new DataSet();
				da.Fill(ds);
				dataView = ds.Tables[0].DefaultView;

				// The ids are copied out as strings in the query's timestamp-descending order; no
				// matches give an empty array.
				foreach (DataRowView rowView in dataView)
				{
					mediaList.Add(rowView["id"].ToString());
				}
			}

			if (isLocalConnection) ConnectionClose();
			return mediaList.ToArray();
		}

        /// <summary>
        /// キーワード検索・メディア取得
        /// </summary>
        /// <param name="table"></param>
        /// <param name="words"></param>
        /// <param name="mediaType"></param>
        /// <returns></returns>
        public DataView SearchMediaByKeyword(string table, string words, int mediaType)
		{
			DataView dataView;

			bool isLocalConnection = false;
			// データベース接続チェック
			if (connection == null)
			{
				ConnectionOpen();
				isLocalConnection = true;
			}

			// タグ情報を取得
			using (SQLiteCommand cmd = connection.CreateCommand())
			{

				// 全角を半角に置き換え
				words = words.Replace('　', ' ');
				// 「半角スペース」と「全角スペース」で区切って、リスト化
				string[] wordsList = words.Split(' ');

				// Full-width spaces were turned into normal spaces above, so both kinds separate
				// words. Consecutive spaces produce empty words, which become the pattern "%%" and
				// match any non-null value. A null words argument throws before any SQL is built.
				string sql = "";
				sql += "SELECT *";
				sql += " FROM (" + table + " as MEDIA LEFT JOIN TAGMAP ON MEDIA.id = TAGMAP.media_id)";
				sql += " LEFT JOIN TAG ON TAG.id = TAGMAP.tag_id";
				sql += " WHERE";

				// タイトルから検索記載
				sql += " (";
				for (int i = 0; i < wordsList.Length; i++)
				{
					if (i != 0) sql += " AND ";
					sql += " MEDIA.title LIKE @word" + i;
					// Each word is wrapped in % for a substring match, e.g. "cat" becomes "%cat%".
					// These parameters are added only in this loop and are reused by name in the
					// description and tag conditions below.
					cmd.Parameters.AddWithValue("@word" + i, "%" + wordsList[i] + "%");
				}
				sql += ")";
				sql += " OR";

				// 概要から検索記載
				sql += " (";
				// Inside each of the title, description and tag groups every word must match
				// (AND), while the groups are joined with OR.
				for (int i = 0; i < wordsList.Length; i++)
				{
					if (i != 0) sql += " AND ";
					sql += " MEDIA.description LIKE @word" + i;
				}
				sql += ")";
				sql += " OR";

				// タグから検索記載
				sql += " (";
				for (int i = 0; i < wordsList.Length; i++)
				{
					if (i != 0) sql += " AND ";
					sql += " Tag.name LIKE @word" + i;
				}
				sql += ")";
				sql += " AND";
				sql += " TAGMAP.mediatype = " + mediaType;

				// The left joins produce one row per media/tag pair; grouping by MEDIA.id folds
				// them so each media appears once, with the tag columns taken from one of its
				// joined rows.
				sql += " GROUP BY MEDIA.id";
				sql += " ORDER BY timestamp DESC";
				cmd.CommandText = sql;
				SQLiteDataAdapter da = new SQLiteDataAdapter();
				da.SelectCommand = cmd;
				cmd.Connection = connection;
				DataSet ds = new DataSet();
				da.Fill(ds);
				dataView = ds.Tables[0].DefaultView;
			}

			if (isLocalConnection) ConnectionClose();
			return dataView;
		}

        /// <summary>
        /// Returns every media row in the given category, one row per media, newest first.
        /// </summary>
        public DataView SearchMediaByCategoryId(string table, string categoryId)
        {
            DataView dataView;

            bool isLocalConnection = false;

            // データベース接続チェック
            if (connection == null)
            {
                ConnectionOpen();
                isLocalConnection = true;
            }

            // タグ情報を取得
            using (SQLiteCommand cmd = connection.CreateCommand())
            {
                string sql = "";
                sql += "SELECT *";
                // The LEFT JOINs keep media that have no tags at all, with their TAG and TAGMAP
                // columns set to null.
                sql += " FROM (" + table + " as MEDIA LEFT JOIN TAGMAP ON MEDIA.id = TAGMAP.media_id)";
                sql += " LEFT JOIN TAG ON TAG.id = TAGMAP.tag_id";
                sql += " WHERE";

                // カテゴリーから検索記載
                sql += " categories = @categoryId";
                cmd.Parameters.AddWithValue("@categoryId", categoryId);
                // Collapses the per-tag rows produced by the joins so each media id appears only
                // once.
                sql += " GROUP BY MEDIA.id";
                sql += " ORDER BY timestamp DESC";
                cmd.CommandText = sql;
                SQLiteDataAdapter da = new SQLiteDataAdapter();
                da.SelectCommand = cmd;
                cmd.Connection = connection;
                DataSet ds = new DataSet();
                da.Fill(ds);
                dataView = ds.Tables[0].DefaultView;
            }

            if (isLocalConnection) ConnectionClose();
            return dataView;
        }

		/// <summary>
		/// Returns full media rows (joined with TAGMAP and TAG columns) for media carrying every
		/// tag in tagId, using the same matching as GetMediaIdByTagId.
		/// </summary>
		public DataView SearchMediaByTagId(string table, string[] tagId, string categoryId = null)
		{
			DataView dataView;

			bool isLocalConnection = false;
			// データベース接続チェック
			if (connection == null)
			{
				ConnectionOpen();
				isLocalConnection = true;
			}

			// タグ情報を取得
			using (SQLiteCommand cmd = connection.CreateCommand())
			{
				string sql = "";
				sql += "SELECT *";
				sql += " FROM " + table + " as MEDIA, TAGMAP, TAG";
				sql += " WHERE";
				sql += " TAGMAP.tag_id = TAG.id";
				sql += " AND";
				sql += " MEDIA.id = TAGMAP.media_id";
				sql += " AND";
				sql += " TAGMAP.tag_id IN (";
				for (int i = 0; i < tagId.Length; i++)
				{
					if (i != 0) sql += ", ";
					sql += "@tagId" + i;
					cmd.Parameters.AddWithValue("@tagId" + i, tagId[i]);
				}
				sql += ")";
				sql += " GROUP BY MEDIA.id";
				// Count equal to the number of requested tags means all of them matched; e.g. two
				// tag ids need two joined rows per media.
				sql += " HAVING COUNT(MEDIA.id) = " + tagId.Length;
				sql += " ORDER BY timestamp DESC";
				cmd.CommandText= sql;
				SQLiteDataAdapter da = new SQLiteDataAdapter();
				da.SelectCommand = cmd;
				cmd.Connection = connection;
				DataSet ds = new DataSet();
				da.Fill(ds);
				dataView = ds.Tables[0].DefaultView;
			}

			if (isLocalConnection) ConnectionClose();
			return dataView;
		}
        
		/// <summary>
		/// 指定idのメディアを消去
		/// </summary>
		/// <param name="id"></param>
		public void DelItem(string id, string table)
		{
			bool isLocalConnection = false;

			// データベース接続チェック
			if (connection == null)
			{
				ConnectionOpen();
				isLocalConnection = true;
			}

			using (SQLiteCommand cmd = connection.CreateCommand())
			{
				// Deletes only the media row; TAGMAP entries pointing to this id are not touched
				// here.
				cmd.CommandText = "DELETE FROM " + table + " WHERE id = @id";
				cmd.Parameters.AddWithValue("@id", id);
				cmd.ExecuteNonQuery();
			}
			//コネクションが未接続の場合close
			//コネクションがすでに接続している場合は、そのまま利用
			if (isLocalConnection) ConnectionClose();
		}

		/// <summary>
		/// 指定カテゴリーを消去
		/// </summary>
		/// <param name="id"></param>
		public void DelCategory(string id)
		{
			bool isLocalConnection = false;

			// データベース接続チェック
			if (connection == null)
			{
				ConnectionOpen();
				isLocalConnection = true;
			}

			using (SQLiteCommand cmd = connection.CreateCommand())
			{
				// Deletes only the CATEGORY row; media that still hold this id in their categories
				// column keep it.
				cmd.CommandText = "DELETE FROM CATEGORY WHERE id = @id";
				cmd.Parameters.AddWithValue("@id", id);
				cmd.ExecuteNonQuery();
			}
			//コネクションが未接続の場合close
			//コネクションがすでに接続している場合は、そのまま利用
			if (isLocalConnection) ConnectionClose();
		}

		/// <summary>
		/// 指定idのメディアをアップデート
		/// </summary>
		/// <param name="id"></param>
		public void UpdateItem(string id, VideoInfos videoInfos, string table)
		{
			bool isLocalConnection = false;

			// データベース接続チェック
			if (connection == null)
			{
				ConnectionOpen();
				isLocalConnection = true;
			}

			using (SQLiteCommand cmd = connection.CreateCommand())
			{
				// Overwrites every stored field of the row with the matching id from videoInfos,
				// including isPlay; a missing id updates nothing and raises no error.
				cmd.CommandText = "UPDATE " + table + " SET filepath = @filepath, videoUrl = @videoUrl, extractor = @extractor, vid = @vid, title = @title, description = @description, categories = @categories, thumbnail = @thumbnail, filesize = @filesize, duration = @duration, isPlay = @isPlay WHERE id = @id";
				cmd.Parameters.AddWithValue("@id", id);
				cmd.Parameters.AddWithValue("@filepath", videoInfos.filepath);
				cmd.Parameters.AddWithValue("@videoUrl", videoInfos.videoUrl);
				cmd.Parameters.AddWithValue("@extractor", videoInfos.extractor);
				cmd.Parameters.AddWithValue("@vid", videoInfos.vid);
				cmd.Parameters.AddWithValue("@title", videoInfos.title);
				cmd.Parameters.AddWithValue("@description", videoInfos.description);
				cmd.Parameters.AddWithValue("@categories", videoInfos.categories);
				cmd.Parameters.AddWithValue("@thumbnail", videoInfos.thumbnail);
				cmd.Parameters.AddWithValue("@filesize", videoInfos.filesize);
				cmd.Parameters.AddWithValue("@duration", videoInfos.duration);
				cmd.Parameters.AddWithValue("@isPlay", videoInfos.isPlay);
				cmd.ExecuteNonQuery();
			}
			//コネクションが未接続の場合close
			//コネクションがすでに接続している場合は、そのまま利用
			if (isLocalConnection) ConnectionClose();
		}

		/// <summary>
		/// 指定idのMEDIAのカテゴリをアップデート
		/// </summary>
		/// <param name="id"></param>
		public void UpdateMediaCategory(string id, string categories, string table)
		{
			bool isLocalConnection = false;

			// データベース接続チェック
			if (connection == null)
			{
				ConnectionOpen();
				isLocalConnection = true;
			}

			using (SQLiteCommand cmd = connection.CreateCommand())
			{
				// Changes only the categories column of one media row; no check is made that the
				// category exists.
				cmd.CommandText = "UPDATE " + table + " SET categories = @categories WHERE id = @id";
				cmd.Parameters.AddWithValue("@id", id);
				cmd.Parameters.AddWithValue("@categories", categories);
				cmd.ExecuteNonQuery();
			}
			//コネクションが未接続の場合close
			//コネクションがすでに接続している場合は、そのまま利用
			if (isLocalConnection) ConnectionClose();
		}

		/// <summary>
		/// 指定idのカテゴリをアップデート
		/// </summary>
		/// <param name="id"></param>
		public void UpdateCategory(string id, string name)
		{
			bool isLocalConnection = false;

			// データベース接続チェック
			if (connection == null)
			{
				ConnectionOpen();
				isLocalConnection = true;
			}

			using (SQLiteCommand cmd = connection.CreateCommand())
			{
				// Renames a category in place, so every media row pointing to this id shows the
				// new name.
				cmd.CommandText = "UPDATE CATEGORY SET name = @name WHERE id = @id";
				cmd.Parameters.AddWithValue("@id", id);
				cmd.Parameters.AddWithValue("@name", name);
				cmd.ExecuteNonQuery();
			}
			//コネクションが未接続の場合close
			//コネクションがすでに接続している場合は、そのまま利用
			if (isLocalConnection) ConnectionClose();
		}

		/// <summary>
		/// 指定idのisPlayをアップデート
		/// </summary>
		/// <param name="id"></param>
		public void UpdateIsPlay(string id, Int64 isPlay, string table)
		{
			bool isLocalConnection = false;

			// データベース接続チェック
			if (connection == null)
			{
				ConnectionOpen();
				isLocalConnection = true;
			}

			using (SQLiteCommand cmd = connection.CreateCommand())
			{
				// Sets only the isPlay value of one row; other columns are left as they are.
				cmd.CommandText = "UPDATE " + table + " SET isPlay = @isPlay WHERE id = @id";
				cmd.Parameters.AddWithValue("@id", id);
				cmd.Parameters.AddWithValue("@isPlay", isPlay);
				cmd.ExecuteNonQuery();
			}
			//コネクションが未接続の場合close
			//コネクションがすでに接続している場合は、そのまま利用
			if (isLocalConnection) ConnectionClose();
		}

		/// <summary>
		/// 指定idのtitile
		/// </summary>
		/// <param name="id"></param>
		public void UpdateTitle(string id, string title, string table)
		{
			bool isLocalConnection = false;

			// データベース接続チェック
			if (connection == null)
			{
				ConnectionOpen();
				isLocalConnection = true;
			}

			using (SQLiteCommand cmd = connection.CreateCommand())
			{
				// Changes only the title of one row.
				cmd.CommandText = "UPDATE " + table + " SET title = @title WHERE id = @id";
                cmd.Parameters.AddWithValue("@id", id);
                cmd.Parameters.AddWithValue("@title", title);
				cmd.ExecuteNonQuery();
			}
			//コネクションが未接続の場合close
			//コネクションがすでに接続している場合は、そのまま利用
			if (isLocalConnection) ConnectionClose();
		}
        
		/// <summary>
		/// 動画情報をDBに保存
		/// </summary>
		/// <param name="videoInfos"></param>
		public void AddVideo(VideoInfos videoInfos)
		{
			// カテゴリーの検索
			long categories = SetCategoryId(videoInfos.categories, 1);

			bool isLocalConnection = false;
			// データベース接続チェック
			if (connection == null)
			{
				ConnectionOpen();
				isLocalConnection = true;
			}
			// 基本データをすべて記録（呼び出し時はINSERT OR REPLACE INTO）
			long rowid = 0;
			// The insert, the rowid lookup and the tag writes all run inside this transaction on
			// the same connection.
			using (SQLiteTransaction tran = connection.BeginTransaction())
			{
				using (SQLiteCommand cmd = connection.CreateCommand())
				{
					// The id subselect looks up an existing row with the same filepath. If one
					// exists, REPLACE rewrites it under that id; if not, the subselect yields NULL
					// and a new row is inserted. So re-adding the same file updates it rather than
					// adding a second copy.
					cmd.CommandText = "INSERT OR REPLACE INTO VIDEO("
						+ "id, filepath, videoUrl, extractor, vid, title, description, categories, thumbnail, filesize, duration, isPlay" +
	")" +
	" VALUES (" +
		"(SELECT id FROM VIDEO WHERE filepath = @filepath)" +
		", @filepath" +
		", @videoUrl" +
		", @extractor" +
		", @vid" +
		", @title" +
		", @description" +
		", @categories" +
		", @thumbnail" +
		", @filesize" +
		", @duration" +
		", @isPlay" +
	")";
										
					cmd.Parameters.AddWithValue("@filepath", videoInfos.filepath);
					cmd.Parameters.AddWithValue("@videoUrl", videoInfos.videoUrl);
					cmd.Parameters.AddWithValue("@extractor", videoInfos.extractor);
					cmd.Parameters.AddWithValue("@vid", videoInfos.vid);
					cmd.Parameters.AddWithValue("@title", videoInfos.title);
					cmd.Parameters.AddWithValue("@description", videoInfos.description);
					cmd.Parameters.AddWithValue("@categories", categories);
					cmd.Parameters.AddWithValue("@thumbnail", videoInfos.thumbnail);
					cmd.Parameters.AddWithValue("@filesize", videoInfos.filesize);
					cmd.Parameters.AddWithValue("@duration", videoInfos.duration);
					// New or replaced rows always start with isPlay 0, whatever videoInfos.isPlay
					// holds.
					cmd.Parameters.AddWithValue("@isPlay", 0);
					cmd.ExecuteNonQuery();

					// last_insert_rowid returns the rowid written by the INSERT OR REPLACE on this
					// connection, and that id is used as the media id in TAGMAP.
					cmd.CommandText = "SELECT last_insert_rowid()";
					rowid = (long)cmd.ExecuteScalar();
					if (rowid != 0)
					{
						if (videoInfos.tags != null)
						{
							// Tags are stored with media type 1, the value this method also uses
							// when looking up the category. AddTags runs on this method's open
							// connection.
							if (videoInfos.tags.Length > 0) AddTags(rowid.ToString(), videoInfos.tags, 1);
						}
					}
				}
				tran.Commit();
			}
			// コネクションが未接続の場合close
			// コネクションがすでに接続している場合は、そのまま利用
			if (isLocalConnection) ConnectionClose();
		}

		/// <summary>
		/// 音楽情報をDBに保存
		/// </summary>
		/// <param name="videoInfos"></param>
		public void AddMusic(VideoInfos videoInfos)
		{
			// カテゴリーの検索
			long categories = SetCategoryId(videoInfos.categories, 2);

			bool isLocalConnection = false;
			// データベース接続チェック
			if (connection == null)
			{
				ConnectionOpen();
				isLocalConnection = true;
			}

			// 基本データをすべて記録（呼び出し時はINSERT OR REPLACE INTO）
			long rowid = 0;
			using (SQLiteTransaction tran = connection.BeginTransaction())
			{
				using (SQLiteCommand cmd = connection.CreateCommand())
				{
					// Same upsert-by-filepath logic as AddVideo, but against the MUSIC table; the
					// category lookup and tag writes use media type 2.
					cmd.CommandText = "INSERT OR REPLACE INTO MUSIC("
						+ "id, filepath, videoUrl, extractor, vid, title, description, categories, thumbnail, filesize, duration, isPlay) VALUES ("
		+ "(SELECT id FROM MUSIC WHERE filepath = @filepath)"
		+ ", @filepath"
		+ ", @videoUrl"
		+ ", @extractor"
		+ ", @vid"
		+ ", @title"
		+ ", @description"
		+ ", @categories"
		+ ", @thumbnail"
		+ ", @filesize"
		+ ", @duration"
		+ ", @isPlay"
	+ ")";
										
					cmd.Parameters.AddWithValue("@filepath", videoInfos.filepath);
					cmd.Parameters.AddWithValue("@videoUrl", videoInfos.videoUrl);
					cmd.Parameters.AddWithValue("@extractor", videoInfos.extractor);
					cmd.Parameters.AddWithValue("@vid", videoInfos.vid);
					cmd.Parameters.AddWithValue("@title", videoInfos.title);
					cmd.Parameters.AddWithValue("@description", videoInfos.description);
					cmd.Parameters.AddWithValue("@categories", categories);
					cmd.Parameters.AddWithValue("@thumbnail", videoInfos.thumbnail);
					cmd.Parameters.AddWithValue("@filesize", videoInfos.filesize);
					cmd.Parameters.AddWithValue("@duration", videoInfos.duration);
					cmd.Parameters.AddWithValue("@isPlay", 0);
					cmd.ExecuteNonQuery();

					cmd.CommandText = "SELECT last_insert_rowid()";
					rowid = (long)cmd.ExecuteScalar();
					if (rowid != 0)
					{
						if (videoInfos.tags != null)
						{
							// Runs inside the transaction, as in AddVideo, so the tags are
							// committed together with the music row.
							if (videoInfos.tags.Length > 0) AddTags(rowid.ToString(), videoInfos.tags, 2);
						}
					}
				}
				tran.Commit();
			}
			// コネクションが未接続の場合close
			// コネクションがすでに接続している場合は、そのまま利用
			if (isLocalConnection) ConnectionClose();
		}

		/// <summary>
		/// ラジオ情報をDBに保存
		/// </summary>
		/// <param name="item"></param>
		public void AddRadio(RadioLibraryDBItem item)
		{
            // Every step, including opening the connection, is inside this try; any exception is
            // printed to the console and not rethrown, so callers cannot tell whether the save
            // succeeded.
            try { 
			bool isLocalConnection = false;
			// データベース接続チェック
			if (connection == null)
			{
				ConnectionOpen();
				isLocalConnection = true;
			}

			// 基本データをすべて記録（呼び出し時はINSERT OR REPLACE INTO）
			long rowid = 0;
			using (SQLiteTransaction tran = connection.BeginTransaction())
			{
				using (SQLiteCommand cmd = connection.CreateCommand())
				{
					cmd.CommandText = "INSERT OR REPLACE INTO RADIO("
						+ "id, filepath, radioUrl, service, station, title, description, categories, photo, duration, isPlay, pfm, extra, onairtime, timestamp ) VALUES ("
		+ "(SELECT id FROM RADIO WHERE filepath = @filepath)"
		+ ", @filepath"
		+ ", @radioUrl"
		+ ", @service"
		+ ", @station"
		+ ", @title"
		+ ", @description"
		+ ", @categories"
		+ ", @photo"
		+ ", @duration"
		+ ", @isPlay"
		+ ", @pfm"
		+ ", @extra"
		+ ", @onairtime"
		+ ", @timestamp"
	+ ")";

					cmd.Parameters.AddWithValue("@filepath", item.filepath);
					cmd.Parameters.AddWithValue("@radioUrl", item.radioUrl);
					cmd.Parameters.AddWithValue("@service", item.service);
					cmd.Parameters.AddWithValue("@station", item.station);
					cmd.Parameters.AddWithValue("@title", item.title);
					cmd.Parameters.AddWithValue("@description", item.description);
					// Radio rows are always stored with category 0, whatever item.categories
					// holds.
					cmd.Parameters.AddWithValue("@categories", 0);
                    cmd.Parameters.AddWithValue("@photo", item.photo);
                    cmd.Parameters.AddWithValue("@duration", item.duration);
					cmd.Parameters.AddWithValue("@isPlay", 0);
					// The timestamp column is taken from item.startDt, so the usual timestamp
					// ordering sorts radio rows by start time.
					cmd.Parameters.AddWithValue("@timestamp", item.startDt);
					cmd.Parameters.AddWithValue("@pfm", item.pfm);
					cmd.Parameters.AddWithValue("@extra", item.extra);
					cmd.Parameters.AddWithValue("@onairtime", item.onairtime);
					cmd.ExecuteNonQuery();

					cmd.CommandText = "SELECT last_insert_rowid()";
					rowid = (long)cmd.ExecuteScalar();
				}
				tran.Commit();
			}

			// Unlike AddVideo and AddMusic, tags are written after the commit, so the radio row
			// stays saved even if the tag writes fail. Tags use media type 3.
			if (rowid != 0)
			{
				if (item.tags != null)
				{
					if (item.tags.Length > 0) AddTags(rowid.ToString(), item.tags, 3);
				}
			}

			// コネクションが未接続の場合close
			// コネクションがすでに接続している場合は、そのまま利用
			if (isLocalConnection) ConnectionClose();
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }
		}

		/// <summary>
		/// カテゴリーを追加
		/// </summary>
		/// <param name="category"></param>
		/// <returns>Category Id</returns>
		public long AddCategory(string category, int mediaType)
		{
			bool isLocalConnection = false;
			// データベース接続チェック
			if (connection == null)
			{
				ConnectionOpen();
				isLocalConnection = true;
			}

			long rowid = 0;
			// Inserts with no explicit id; the new id comes from last_insert_rowid and is
			// returned, e.g. a third category added to an empty table would get the next rowid
			// SQLite assigns.
			using (SQLiteTransaction tran = connection.BeginTransaction())
			{
				using (SQLiteCommand cmd = connection.CreateCommand())
				{
					cmd.CommandText = "INSERT INTO CATEGORY(name, mediatype) VALUES (@name, @mediatype)";
					cmd.Parameters.Add("name", DbType.String);
					cmd.Parameters.Add("mediatype", DbType.Int32);
					cmd.Parameters["name"].Value = category;
					cmd.Parameters["mediatype"].Value = mediaType;
					cmd.ExecuteNonQuery();

					cmd.CommandText = "SELECT last_insert_rowid()";
					// The cast to long matches SQLite's 64-bit integer result for
					// last_insert_rowid.
					rowid = (long)cmd.ExecuteScalar();
				}
				tran.Commit();
			}

			// コネクションが未接続の場合close
			// コネクションがすでに接続している場合は、そのまま利用
			if (isLocalConnection) ConnectionClose();
			return rowid;
		}

		/// <summary>
		/// タグとマップを保存
		/// </summary>
		/// <param name="libraryId"></param>
		/// <param name="tags"></param>
		public void AddTags(string libraryId, string[] tags, int mediaType)
		{
			// タグをクリアにして一時的にためる
			ClearTagsByMediaId(libraryId, mediaType);

			// タグをDBに登録かつマップに保存
			long tagId = 0;
			// Existing mappings were cleared first, so after this loop the media's tags for this
			// type are exactly the non-empty strings in tags. Null or empty entries are skipped.
			foreach (string tag in tags)
			{
				if (!string.IsNullOrEmpty(tag))
				{
					// Returns 0 when no tag with this name and media type exists; 0 is taken as
					// "not found", and the tag is then created.
					tagId = GetTagId(tag, mediaType);
					if (tagId == 0)
					{
						// タグの登録がないので、DBにタグを追加
						tagId = AddTagDb(tag, mediaType);
					}
					// マップを保存
						AddTagMapDb(libraryId, tagId, mediaType);
				}
			}
		}

		/// <summary>
		/// 一時的にためたマップ情報を消去
		/// ぜんぶデータベースから消すとまずいかもしれないので
		/// </summary>
		/// <param name="mediaId"></param>
		private void ClearTagsByMediaId(string mediaId, int mediaType)
		{
			bool isLocalConnection = false;
			// データベース接続チェック
			if (connection == null)
			{
				ConnectionOpen();
				isLocalConnection = true;
			}

			// まとめてとっているデータベースから一時ファイル情報を削除する
			using (SQLiteCommand cmd = connection.CreateCommand())
			{
				// Removes only the links for this media id and type; the TAG rows themselves stay
				// so other media can keep using them.
				cmd.CommandText = "DELETE FROM TAGMAP WHERE media_id = @media_id AND mediatype = '" + mediaType + "'";
				cmd.Parameters.AddWithValue("@media_id", mediaId);
				cmd.ExecuteNonQuery();
			}

			// コネクションが未接続の場合close
			// コネクションがすでに接続している場合は、そのまま利用
			if (isLocalConnection) ConnectionClose();
		}

		/// <summary>
		/// 指定タグ情報がマップに存在するかを確認
		/// </summary>
		/// <param name="mediaId"></param>
		/// <param name="tagId"></param>
		/// <returns></returns>
		private bool isTagMapExist(string mediaId, long tagId, int mediaType)
		{
			bool isLocalConnection = false;
			// データベース接続チェック
			if (connection == null)
			{
				ConnectionOpen();
				isLocalConnection = true;
			}
			// 同一名のキーが存在しているかを確認
			bool isExist = false;
			using (SQLiteCommand cmd = connection.CreateCommand())
			{
				// Counts TAGMAP rows linking this media id to this tag id for the given media
				// type.
				cmd.CommandText = "SELECT count(*) as cnt  FROM TAGMAP WHERE media_id = @media_id AND tag_id = '" + tagId + "' AND mediatype='" + mediaType + "'";
				cmd.Parameters.AddWithValue("@media_id", mediaId);
				
				using (SQLiteDataReader sqlReader = cmd.ExecuteReader())
				{
					// count(*) always yields exactly one row, so the loop runs once and isExist
					// ends up as cnt > 0.
					while (sqlReader.Read())
					{
						Int64 cnt = (Int64)sqlReader["cnt"];
						if (cnt > 0)
							isExist = true;
						else
							isExist = false;
					}
				}
			}

			// コネクションが未接続の場合close
			// コネクションがすでに接続している場合は、そのまま利用
			if (isLocalConnection) ConnectionClose();
			return isExist;
		}

		/// <summary>
		/// 既存のタグを検索して取得
		/// </summary>
		/// <param name="tag"></param>
		/// <returns></returns>
		private long GetTagId(string tag, int mediaType)
		{
			long tagId = 0;
			bool isLocalConnection = false;
			// データベース接続チェック
			if (connection == null)
			{
				ConnectionOpen();
				isLocalConnection = true;
			}
			using (SQLiteCommand cmd = connection.CreateCommand())
			{
				cmd.CommandText = "SELECT id FROM TAG WHERE name=@name AND mediatype='" + mediaType + "'";
				// Any single quotes are removed from the name before the lookup, e.g. "rock'n" is
				// looked up as "rockn".
				cmd.Parameters.AddWithValue("@name", tag.Replace("\'", ""));

				using (SQLiteDataReader sqlReader = cmd.ExecuteReader())
				{
					// The first matching id is returned at once; if no row matches, the loop does
					// not run and 0 is returned.
					while (sqlReader.Read())
					{
						tagId = (long)sqlReader["id"];
						return tagId;
					}
				}
			}
			if (isLocalConnection) ConnectionClose();
			return tagId;
		}

		/// <summary>
		/// 既存のカテゴリーを検索して取得
		/// </summary>
		/// <param name="category"></param>
		/// <returns></returns>
		private long GetCategoryId(string category, int mediaType)
		{
			long tagId = 0;
			bool isLocalConnection = false;
			// データベース接続チェック
			if (connection == null)
			{
				ConnectionOpen();
				isLocalConnection = true;
			}
			using (SQLiteCommand cmd = connection.CreateCommand())
			{
				// Looks up a category by exact name within one media type; if none matches, 0 is
				// returned, the same id used for uncategorised media.
				cmd.CommandText = "SELECT id FROM CATEGORY WHERE name=@name AND mediatype='" + mediaType + "'";
				cmd.Parameters.AddWithValue("@name", category);

				using (SQLiteDataReader sqlReader = cmd.ExecuteReader())
				{
					while (sqlReader.Read())
					{
						tagId = (long)sqlReader["id"];
						return tagId;
					}
				}
			}
			if (isLocalConnection) ConnectionClose();
			return tagId;
		}

		/// <summary>
		/// Only finds an existing category and never creates one. Example: {"Live","Jazz"} looks up
		/// only "Live"; if "Live" is missing, or the array is null or empty, the result is 0 and
		/// the media falls into the uncategorised bucket.
		/// </summary>
		private long SetCategoryId(string[] catStrings, int mediaType)
		{
			string cat = "";
			long catId = 0;
			if (catStrings != null)
			{
				//複数カテゴリーの中で最初のカテゴリーのみを採用する
				if (catStrings.Length >= 1)
				{
					// Only the first entry is used; later categories in the array are ignored.
					cat = catStrings[0];
					catId = GetCategoryId(cat, mediaType);
				}
			}
			return catId;
		}

		/// <summary>
		/// カテゴリー無しを追加
		/// </summary>
		/// <returns>Category Id</returns>
		public long AddNoCategory(string category, int mediaType)
		{
			bool isLocalConnection = false;
			// データベース接続チェック
			if (connection == null)
			{
				ConnectionOpen();
				isLocalConnection = true;
			}

			using (SQLiteTransaction tran = connection.BeginTransaction())
			{
				using (SQLiteCommand cmd = connection.CreateCommand())
				{
					// Writes the category with a fixed id of 0, the id that SetCategoryId and
					// GetAllCategory treat as uncategorised, then returns 0 without reading it
					// back.
					cmd.CommandText = "INSERT INTO CATEGORY(id, name, mediatype) VALUES (@id, @name, @mediatype)";
					cmd.Parameters.Add("id", DbType.Int32);
					cmd.Parameters.Add("name", DbType.String);
					cmd.Parameters.Add("mediatype", DbType.Int32);
					cmd.Parameters["id"].Value = 0;
					cmd.Parameters["name"].Value = category;
					cmd.Parameters["mediatype"].Value = mediaType;
					cmd.ExecuteNonQuery();
				}
				tran.Commit();
			}
			// コネクションが未接続の場合close
			// コネクションがすでに接続している場合は、そのまま利用
			if (isLocalConnection) ConnectionClose();

			// 未分類のカテゴリーがあるので、常にカテゴリーidは0となる
			return 0;
		}

		/// <summary>
		/// DBにタグを追加
		/// </summary>
		/// <param name="tag"></param>
		/// <returns></returns>
		private long AddTagDb(string tag, int mediaType)
		{
			long tagId = 0;
			bool isLocalConnection = false;
			// データベース接続チェック
			if (connection == null)
			{
				ConnectionOpen();
				isLocalConnection = true;
			}

			using (SQLiteTransaction tran = connection.BeginTransaction())
			{
				using (SQLiteCommand cmd = connection.CreateCommand())
				{
					// Stores the tag name unchanged and returns its new id from last_insert_rowid,
					// which AddTags then uses for the mapping.
					cmd.CommandText = "INSERT INTO TAG(name, mediatype) VALUES (@name, @mediatype)";
					cmd.Parameters.Add("name", DbType.String);
					cmd.Parameters.Add("mediatype", DbType.Int32);
					cmd.Parameters["name"].Value = tag;
					cmd.Parameters["mediatype"].Value = mediaType;
					cmd.ExecuteNonQuery();

					cmd.CommandText = "SELECT last_insert_rowid()";
					tagId = (long)cmd.ExecuteScalar();
				}
				tran.Commit();
			}
			// コネクションが未接続の場合close
			// コネクションがすでに接続している場合は、そのまま利用
			if (isLocalConnection) ConnectionClose();

			return tagId;
		}

		/// <summary>
		/// DBにタグマップを追加
		/// </summary>
		/// <param name="mediaId"></param>
		/// <param name="tagId"></param>
		private void AddTagMapDb(string mediaId, long tagId, int mediaType)
		{
			bool isLocalConnection = false;
			// データベース接続チェック
			if (connection == null)
			{
				ConnectionOpen();
				isLocalConnection = true;
			}

			using (SQLiteTransaction tran = connection.BeginTransaction())
			{
				using (SQLiteCommand cmd = connection.CreateCommand())
				{
					// The media id arrives as a string but is bound as a 64-bit integer, so the
					// TAGMAP link matches the numeric id of the media row.
					cmd.CommandText = "INSERT OR REPLACE INTO TAGMAP(media_id, tag_id, mediatype) VALUES (@media_id, @tag_id, @mediatype)";
					cmd.Parameters.Add("media_id", DbType.Int64);
					cmd.Parameters.Add("tag_id", DbType.Int64);
					cmd.Parameters.Add("mediatype", DbType.Int32);
					cmd.Parameters["media_id"].Value = mediaId;
					cmd.Parameters["tag_id"].Value = tagId;
					cmd.Parameters["mediatype"].Value = mediaType;
					cmd.ExecuteNonQuery();


				}
				tran.Commit();
			}
			// コネクションが未接続の場合close
			// コネクションがすでに接続している場合は、そのまま利用
			if (isLocalConnection) ConnectionClose();
		}

		/// <summary>
		/// Carries one video or music entry into AddVideo, AddMusic and UpdateItem. Only the first
		/// element of categories is used when adding, and tags feed AddTags.
		/// </summary>
		public class VideoInfos
		{
			public string id { get; set; }
			public string videoUrl { get; set; }
			public string extractor { get; set; }
			public string vid { get; set; }
			public string title { get; set; }
			public string description { get; set; }
			public string[] categories { get; set; }
			public string[] tags { get; set; }
			public string thumbnail { get; set; }
			public long filesize { get; set; }
			public string duration { get; set; }
			public string filepath { get; set; }
			/// <summary>
			/// Written by UpdateItem; AddVideo and AddMusic ignore it and store 0.
			/// </summary>
			public long isPlay { get; set; }
		}

		/// <summary>
		/// Carries one radio entry into AddRadio. The categories and id values held here are not
		/// written by AddRadio, which stores category 0 and lets the filepath upsert choose the id.
		/// </summary>
		public class RadioLibraryDBItem
		{
			public string id { get; set; }
			public string radioUrl { get; set; }
			public string service { get; set; }
			public string station { get; set; }
			public string title { get; set; }
			public string description { get; set; }
			public string categories { get; set; }
			public string[] tags { get; set; }
			public string photo { get; set; }
			public string duration { get; set; }
			public string filepath { get; set; }
			/// <summary>
			/// Stored in the RADIO timestamp column, while onairtime goes to its own column.
			/// </summary>
			public DateTime startDt { get; set; }
			public string pfm { get; set; }
			public string extra { get; set; }
			public DateTime onairtime { get; set; }
		}
	}
}
