/*
 * Stores mnemo-diagram data in a SQL database across three tables: mnemo_history (one row per
 * revision), mnemo_structure (one structure blob per revision, keyed by the same ID) and drafts
 * (named blobs). The SqlStorage base owns the connection. save calls dbExists and, when that
 * fails, createDB before writing; for Microsoft SQL Server and MySQL, dbExists also issues USE,
 * which selects the database that later statements run in. Readers fetch columns by position and
 * writers insert without column lists, so both depend on the column order that createDB defines.
 * HistoryData and HistoryItem move the read history through a BinaryWriter/BinaryReader stream.
 */
namespace weldeMex.MnemoStorage
{
	using System;
	using System.Collections.Generic;
	using System.Data.Common;

	public class SqlMnemoStorage : SqlStorage, IMnemoStorage
    {
        /// <summary>
        /// The cast cannot fail, because the constructor accepts only MnemoStorageData.
        /// </summary>
        public string name { get { return ((MnemoStorageData)_config).name; } }

		public SqlMnemoStorage(MnemoStorageData config) : base(config) { }

        /// <summary>
        /// historyID 0 selects the structure of the newest revision (the highest mnemo_history id);
        /// any other value selects that revision directly. The result is null when no row matches
        /// or the blob is NULL, since the as-cast turns both into null.
        /// </summary>
        public byte[] getStructure(int historyID)
        {
            using (DbCommand command = _connection.CreateCommand()) {
				command.CommandText = historyID == 0 ? "SELECT bbytes FROM mnemo_structure WHERE hhistory = " +
										"(SELECT MAX(id) FROM mnemo_history)" : 
										string.Format("SELECT bbytes FROM mnemo_structure WHERE hhistory = {0}", historyID);
				return command.ExecuteScalar() as byte[];
            }
        }

		/// <summary>
		/// Fills data in place from the drafts row whose id equals data.id, reading columns by
		/// position (id, name, time, bytes). If no row matches, data is left as it was.
		/// </summary>
		public void getDraft(MnemoStorageDraftData data)
		{
			using (DbCommand command = _connection.CreateCommand()) {
				command.CommandText = string.Format("SELECT * FROM drafts WHERE id = {0}", data.id);
				using (DbDataReader reader = command.ExecuteReader()) while (reader.Read()) {
					data.id = Convert.ToInt32(reader.GetValue(0));
					data.name = reader.GetString(1);
					data.time = reader.GetDateTime(2);
					data.bytes = reader.GetValue(3) as byte[];
					data.size = data.bytes.Length;
				}
			}
		}

		/// <summary>
		/// The next draft ID is one past the current maximum, so a maximum of 7 gives 8. On an
		/// empty table MAX returns NULL, which gives 1.
		/// </summary>
		public virtual int getFreeDraftID()
		{
			using (DbCommand command = _connection.CreateCommand()) {
				command.CommandText = "SELECT MAX(id) FROM drafts";
				object value = command.ExecuteScalar();
				return value is DBNull ? 1 : Convert.ToInt32(value) + 1;
			}
		}

		/// <summary>
		/// Returns every revision and every structure blob, each ordered by ID, in the shape
		/// HistoryData.write expects.
		/// </summary>
		public virtual HistoryData getHistory()
		{
			return new HistoryData() { history = _getHistory(), structure = _getStructure() };
		}


        /// <summary>
        /// Adds a new revision. With history false, all earlier revisions are wiped first, so the
        /// new revision gets ID 1 and only drafts referenced by the new structure survive. With
        /// history true, old revisions stay and the ID continues from the maximum.
        /// </summary>
        public virtual void save(string user, string comment,
                                 byte[] structure,
                                 MnemoStorageDraftData[] newDrafts, bool history)
        {
			// dbExists also opens the connection and, for Microsoft SQL Server and MySQL, switches
			// to the database, so it must run before any of the commands below.
			if (!dbExists()) createDB();
			using (DbCommand command = _connection.CreateCommand()) {
				if (!history) {
					command.CommandText = "DELETE FROM mnemo_history";
					command.ExecuteNonQuery();

					command.CommandText = "DELETE FROM mnemo_structure";
					command.ExecuteNonQuery();

					// Drafts still referenced by the new structure are kept. When the structure
					// references none, the WHERE clause is omitted and every draft row is deleted.
					int[] usingDraftIDs = MnemoStorages.extractDraftIDs(structure);
					command.CommandText = "DELETE FROM drafts ";
					if (usingDraftIDs.Length > 0) command.CommandText += string.Format("WHERE id NOT IN ({0})", getIDs(usingDraftIDs));
					command.ExecuteNonQuery();
				}

                if (newDrafts.Length > 0) foreach (MnemoStorageDraftData draft in newDrafts) writeDraft(draft.id, draft.name, draft.time, draft.bytes);

				command.CommandText = "SELECT MAX(id) FROM mnemo_history";
				object value = command.ExecuteScalar();
				// Uses the same MAX+1 rule as getFreeDraftID; after the wipe above the table is
				// empty, so this yields 1. The history row and the structure row share this id,
				// which is how getStructure links them.
				int id = value is DBNull ? 1 : Convert.ToInt32(value) + 1;
				writeHistory(id, DateTime.Now, user, comment);
				writeStructure(id, structure);
			}
        }

		/// <summary>
		/// Keeps only the listed revisions and drafts and deletes all others. An empty draft list
		/// leaves no WHERE clause, so every draft is deleted.
		/// </summary>
		public virtual void trimHistory(int[] historyIDs, int[] draftsIDs)
		{
			string _historyIDs = getIDs(historyIDs);
			string _draftIDs = getIDs(draftsIDs);
			using (DbCommand command = _connection.CreateCommand()) {
				command.CommandText = string.Format("DELETE FROM mnemo_structure WHERE hhistory NOT IN ({0})", _historyIDs);
				command.ExecuteNonQuery();

				command.CommandText = string.Format("DELETE FROM mnemo_history WHERE id NOT IN ({0})", _historyIDs);
				command.ExecuteNonQuery();

				command.CommandText = "DELETE FROM drafts";
				if (_draftIDs != "") command.CommandText += string.Format(" WHERE id NOT IN ({0})", _draftIDs);
				command.ExecuteNonQuery();
			}
		}

        /// <summary>
        /// Any exception from opening the connection, from USE or from the probe query counts as
        /// "missing" and returns false. The lock serializes with dropDB, which locks the same
        /// connection object. WHERE 1=2 returns no rows but still fails when mnemo_history does not
        /// exist.
        /// </summary>
        public bool dbExists()
        {
			try {
				lock (_connection) {
					if (_connection.State == System.Data.ConnectionState.Closed) _connection.Open();
					using (DbCommand command = _connection.CreateCommand()) {
						switch (_config.server) {
							case SqlServer.Microsoft_SQL_Server:
							case SqlServer.MySql:
								command.CommandText = "USE " + quotedDbName();
								break;
							default:
								command.CommandText = "SELECT id FROM mnemo_history WHERE 1=2";
								break;
						}
						command.ExecuteNonQuery();
						return true;
					}
				}
			}
			catch { }
			return false;
        }

        /// <summary>
        /// For Microsoft SQL Server and MySQL, a database named by dbName is created and selected.
        /// Other servers get the tables in whatever database the connection already uses. Column
        /// types come from kSql per server, and the column order defined here is what the
        /// positional readers and INSERTs rely on.
        /// </summary>
        public void createDB()
        {
			using (DbCommand command = _connection.CreateCommand()) {
				switch (_config.server) {
					case SqlServer.Microsoft_SQL_Server:
                    case SqlServer.MySql:
						command.CommandText = "CREATE DATABASE " + quotedDbName();
						command.ExecuteNonQuery();
						command.CommandText = "USE " + quotedDbName();
						command.ExecuteNonQuery();
						break;
				}
                string dateTimeType = kSql.DateTimeTypeName(_config.server);
                string blobType = kSql.BlobTypeName(_config.server);
				command.CommandText = string.Format("CREATE TABLE mnemo_history (id INT NOT NULL PRIMARY KEY,ttime {0}, uuser VARCHAR(100), ccomment VARCHAR(255))",dateTimeType);
				command.ExecuteNonQuery();
				command.CommandText = string.Format("CREATE TABLE mnemo_structure (hhistory INT NOT NULL PRIMARY KEY, bbytes {0})",blobType);
				command.ExecuteNonQuery();
                command.CommandText = string.Format("CREATE TABLE drafts (id INT NOT NULL PRIMARY KEY,nname VARCHAR(255), ttime {0}, bbytes {1})",dateTimeType,blobType);
				command.ExecuteNonQuery();
			}
        }

        /// <summary>
        /// For Microsoft SQL Server and MySQL the whole database is dropped; for other servers only
        /// the three tables are dropped, with drafts first and mnemo_history last.
        /// </summary>
        public void dropDB()
        {
			lock (_connection) {	// Отключаем все потоки использующие соединение!
				_connection.Close();
				_connection.Open();
				using (DbCommand command = _connection.CreateCommand()) {
					switch (_config.server) {
						case SqlServer.Microsoft_SQL_Server:
                        case SqlServer.MySql:
                            command.CommandText = "DROP DATABASE " + quotedDbName();
							command.ExecuteNonQuery();
							break;
						default:
							command.CommandText = "DROP TABLE drafts";
							command.ExecuteNonQuery();
							command.CommandText = "DROP TABLE mnemo_structure";
							command.ExecuteNonQuery();
							command.CommandText = "DROP TABLE mnemo_history";
							command.ExecuteNonQuery();
							break;
					}
				}
			}
        }

		/// <summary>
		/// Quotes dbName as an identifier. MySQL uses backticks with embedded backticks doubled;
		/// other servers use square brackets with an embedded ] doubled, so a]b becomes [a]]b]. A
		/// null dbName becomes an empty identifier.
		/// </summary>
		private string quotedDbName()
		{
			string dbName = _config.dbName ?? "";
			switch (_config.server) {
				case SqlServer.MySql:
					return "`" + dbName.Replace("`", "``") + "`";
				default:
					return "[" + dbName.Replace("]", "]]") + "]";
			}
		}

		public void deleteDrafts(int[] ids)
		{
			using (DbCommand command = _connection.CreateCommand()) {
                command.CommandText = string.Format("DELETE FROM drafts WHERE id IN ({0})", getIDs(ids));
				command.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Null user or comment columns become empty strings, so HistoryItem.write never receives
		/// null.
		/// </summary>
		protected HistoryItem[] _getHistory()
        {
			List<HistoryItem> list = new List<HistoryItem>();
            using (DbCommand command = _connection.CreateCommand()) {
				command.CommandText = "SELECT * FROM mnemo_history ORDER BY id";
				using (DbDataReader reader = command.ExecuteReader()) while (reader.Read()) {
					object user = reader.GetValue(2);
					object comment = reader.GetValue(3);
					list.Add(new HistoryItem {
						id = Convert.ToInt32(reader.GetValue(0)),
						time = reader.GetDateTime(1),
						user = user is DBNull ? "" : (string)user,
                        comment = comment is DBNull ? "" : (string)comment
					});
				}
            }
			return list.ToArray();
        }

		/// <summary>
		/// Rows come ordered by revision ID, and a NULL blob becomes a null bytes field.
		/// </summary>
		protected StructureItem[] _getStructure()
		{
			List<StructureItem> list = new List<StructureItem>();
            using (DbCommand command = _connection.CreateCommand()) {
				command.CommandText = "SELECT * FROM mnemo_structure ORDER BY hhistory";
				using (DbDataReader reader = command.ExecuteReader()) while (reader.Read()) {
					StructureItem item = new StructureItem();
					list.Add(item);
					item.historyID = Convert.ToInt32(reader.GetValue(0));
					item.bytes = reader.GetValue(1) as byte[];
				}
            }
			return list.ToArray();
		}

		/// <summary>
		/// Rebuilds the storage from scratch: existing data is dropped, the schema is recreated,
		/// and rows are inserted with their given IDs, so revision and structure IDs keep matching.
		/// </summary>
		internal void writeFullHistory(HistoryItem[] history, StructureItem[] structure, SqlFileItem[] files)
		{
			if (dbExists()) dropDB();
			createDB();

            foreach (HistoryItem item in history) writeHistory(item.id, item.time, item.user, item.comment);
			foreach (StructureItem item in structure) writeStructure(item.historyID, item.bytes);
			foreach (SqlFileItem item in files) writeDraft(item.id, item.name, item.time, item.bytes);
		}

		/// <summary>
		/// A NULL draft name becomes an empty string.
		/// </summary>
		internal SqlFileItem[] getDrafts()
		{
			List<SqlFileItem> list = new List<SqlFileItem>();
			using (DbCommand command = _connection.CreateCommand()) {
				command.CommandText = "SELECT * FROM drafts";
				using (DbDataReader reader = command.ExecuteReader()) while (reader.Read()) {
					object draftName = reader.GetValue(1);
					list.Add(new SqlFileItem {
						id = Convert.ToInt32(reader.GetValue(0)),
						name = draftName is DBNull ? "" : (string)draftName,
						time = reader.GetDateTime(2),
						bytes = reader.GetValue(3) as byte[]
					});
				}
			}
			return list.ToArray();
		}

		/// <summary>
		/// Builds the comma list for SQL IN clauses. For {3, 5, 9} it builds ",3,5,9" and drops the
		/// first character to give "3,5,9"; an empty array gives "".
		/// </summary>
		internal string getIDs(int[] list)
		{
			string text = "";
			foreach (int id in list) text += string.Format(",{0}", id);
            if (text != "") text = text.Substring(1);
			return text;
		}

		protected void writeDraft(int id, string name, DateTime time, byte[] bytes)
		{
			bool isOracle = _config.server == SqlServer.Oracle;

			using (DbCommand command = _connection.CreateCommand()) {
				command.CommandText = string.Format("INSERT INTO drafts VALUES ({0}, {1}n, {1}t, {1}b)", id, isOracle ? ":" : "@");
				command.Parameters.Add(kSql.createParameter(_connection, string.Format("{0}", isOracle ? "n" : "@n"), name));
				command.Parameters.Add(kSql.createParameter(_connection, string.Format("{0}", isOracle ? "t" : "@t"), time));
				command.Parameters.Add(kSql.createParameter(_connection, string.Format("{0}", isOracle ? "b" : "@b"), bytes));
				command.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Uses the same placeholder scheme as writeDraft, filling the id, time, user and comment
		/// columns in that order.
		/// </summary>
		protected void writeHistory(int id, DateTime time, string user, string comment)
		{
			bool isOracle = _config.server == SqlServer.Oracle;

			using (DbCommand command = _connection.CreateCommand()) {
				command.CommandText = string.Format("INSERT INTO mnemo_history VALUES ({0}, {1}t, {1}u, {1}c)", id, isOracle ? ":" : "@");
				command.Parameters.Add(kSql.createParameter(_connection, string.Format("{0}", isOracle ? "t" : "@t"), time));
				command.Parameters.Add(kSql.createParameter(_connection, string.Format("{0}", isOracle ? "u" : "@u"), user));
				command.Parameters.Add(kSql.createParameter(_connection, string.Format("{0}", isOracle ? "c" : "@c"), comment));
				command.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Stores one structure row per revision, because hhistory is the primary key; inserting a
		/// second row for the same revision ID fails.
		/// </summary>
		protected void writeStructure(int historyID, byte[] bytes)
		{
			bool isOracle = _config.server == SqlServer.Oracle;

			using (DbCommand command = _connection.CreateCommand()) {
                command.CommandText = string.Format("INSERT INTO mnemo_structure VALUES ({0}, {1}b)", historyID, isOracle ? ":" : "@");
				command.Parameters.Add(kSql.createParameter(_connection, string.Format("{0}", isOracle ? "b" : "@b"), bytes));
				command.ExecuteNonQuery();
			}
		}
    }

	/// <summary>
	/// The stream holds the history count, each history item, the structure count, then each
	/// structure item; read consumes them in exactly this order.
	/// </summary>
	public class HistoryData
	{
		public HistoryItem[] history;
		public StructureItem[] structure;

		public void write(System.IO.BinaryWriter writer)
		{
			writer.Write(history.Length);
            foreach (HistoryItem item in history) item.write(writer);
			writer.Write(structure.Length);
            foreach (StructureItem item in structure) item.write(writer);
		}

		public static HistoryData read(System.IO.BinaryReader reader)
		{
			HistoryItem[] history = new HistoryItem[reader.ReadInt32()];
			for (int i = 0; i < history.Length; i++) history[i] = HistoryItem.read(reader);
			StructureItem[] structures = new StructureItem[reader.ReadInt32()];
			for (int i = 0; i < structures.Length; i++) structures[i] = StructureItem.read(reader);
			return new HistoryData() { history = history, structure = structures };
		}
	}

	/// <summary>
	/// user and comment default to "" because BinaryWriter.Write(string) throws on null.
	/// </summary>
	public class HistoryItem
	{
		public int id;
        public DateTime time;
        public string user = "";
        public string comment = "";

		public void write(System.IO.BinaryWriter writer)
		{
			writer.Write(id);
			// ToBinary keeps the DateTime Kind, which FromBinary restores in read.
			writer.Write(time.ToBinary());
            writer.Write(user);
            writer.Write(comment);
		}

		public static HistoryItem read(System.IO.BinaryReader reader)
		{
			return new HistoryItem {
				id = reader.ReadInt32(),
				time = DateTime.FromBinary(reader.ReadInt64()),
                user = reader.ReadString(),
                comment = reader.ReadString()
			};
		}
	}
}
