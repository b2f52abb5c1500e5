/*
 * Stores project configuration history, per-host configurations, numbered files and fault/repair
 * records in five SQL tables (history, config, hostConfig, soft, fault_repair), using the
 * connection and settings inherited from SqlStorage. Most methods lock the shared _connection and
 * open it if it is closed, so calls from several threads take turns on the one connection. Scalar
 * reads go through executeScalar and the getBytes, getInt and getTime wrappers, which turn a
 * missing row or NULL into an empty array, int.MinValue or DateTime.MinValue. A history id links
 * each history row to its config row. copy rebuilds this storage from another IProjectStorage
 * through the same read methods.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using weldeMex.ProjectControl;
using weldeMex.MnemoStorage;

namespace weldeMex.ProjectStorage
{
	public class SqlProjectStorage: SqlStorage, IProjectStorage
	{
		/// <summary>
		/// The constructor only accepts ProjectStorageData, so this cast matches the config passed
		/// in.
		/// </summary>
		public string name { get { return ((ProjectStorageData)_config).name; } }

		public SqlProjectStorage(ProjectStorageData config): base(config)
		{
		}

		/// <summary>
		/// Returns true without touching the database, whatever id is passed.
		/// </summary>
		public bool ping(int id)
		{
			return true;
		}

		/// <summary>
		/// id 0 means the newest entry: the subquery picks the highest history id, so with history
		/// ids 1..7 it returns config row 7. If no row matches, getBytes returns an empty array.
		/// </summary>
		public byte[] getConfig(int id)
		{
			return getBytes(
				id == 0 ? "SELECT bbytes FROM config WHERE id = (SELECT MAX(id) FROM history)" : 
					string.Format("SELECT bbytes FROM config WHERE id = {0}", id));
		}

		public byte[] getHostConfig(int id)
		{
			return getBytes(string.Format("SELECT bbytes FROM hostConfig WHERE id = {0}", id));
		}

		public byte[] getFile(int id)
		{
			return getBytes(string.Format("SELECT bbytes FROM soft WHERE id = {0}", id));	
		}

		/// <summary>
		/// Returns the blob of the row with the latest ttime, or an empty array when the table is
		/// empty.
		/// </summary>
		public byte[] getFaultRepair()
		{
			return getBytes("SELECT bbytes FROM fault_repair WHERE ttime = (SELECT MAX(ttime) FROM fault_repair)");
		}

		public HistoryData getHistory()
		{
			return new HistoryData { history = _getHistory(), structure = getConfigs() };
		}

		/// <summary>
		/// Columns are read by position in the order createDB declares them: ttime, uuser,
		/// ccomment, bbytes. Any exception is swallowed, and the rows read before it are returned.
		/// </summary>
		public FaultRepairItems[] getFaultRepairHistory()
		{
			List<FaultRepairItems> list = new List<FaultRepairItems>();
			try
			{
				lock (_connection)
				{
					if (_connection.State == System.Data.ConnectionState.Closed) _connection.Open();
					using (DbCommand command = _connection.CreateCommand())
					{
						command.CommandText = "SELECT * FROM fault_repair ORDER BY ttime";
						using (DbDataReader reader = command.ExecuteReader())
						{
							while (reader.Read())
							{
								FaultRepairItems item = new FaultRepairItems();
								list.Add(item);
								item.time = reader.GetDateTime(0);
								item.user = reader.GetString(1);
								item.comment = reader.GetString(2);
								item.items = FaultRepairItems.readItems((byte[])reader.GetValue(3));
							}
						}
					}
				}
			}
			catch {}
			return list.ToArray();
		}

		public int getFreeID()
		{
			// On an empty soft table MAX yields NULL, getInt maps it to int.MinValue, and the
			// first free id is 1. With a maximum of 12 it returns 13.
			int num = getInt("SELECT MAX(id) FROM soft");
			if (num == int.MinValue) return 1;
			return num + 1;
		}

		public int getHostMaxID()
		{
			// An empty table gives 0, so the host loop in copy, which runs from 1 to this value,
			// does nothing.
			int num = getInt("SELECT MAX(id) FROM hostConfig");
			if (num == int.MinValue) return 0;
			return num;
		}

		public DateTime getHostConfigTime(int id)
		{
			return getTime(string.Format("SELECT ttime FROM hostConfig WHERE id = {0}", id));
		}

		public DateTime getFileTime(int id)
		{
			return getTime(string.Format("SELECT ttime FROM soft WHERE id = {0}", id));
		}

		/// <summary>
		/// Returns DateTime.MinValue when fault_repair is empty.
		/// </summary>
		public DateTime getFaultRepairTime()
		{
			return getTime("SELECT MAX(ttime) FROM fault_repair");
		}

		public void saveConfig(DateTime time, string user, string comment, byte[] config, FileData[] files, ComputerData[] hosts)
		{
			lock (_connection)
			{
				if (_connection.State == System.Data.ConnectionState.Closed) _connection.Open();
				using (DbCommand command = _connection.CreateCommand())
				{
					command.CommandText = "SELECT MAX(id) FROM history";
					object obj = command.ExecuteScalar();
					// An empty history gives DBNull, so num is 0 and the new id becomes 1. With a
					// maximum of 7 the new entry gets id 8, which is shared by the history and
					// config rows.
					int num = obj is System.DBNull ? 0 : Convert.ToInt32(obj);
					// Oracle marks SQL parameters with ':' and the other servers use '@'.
					// createParameter names the parameters to match.
					char c = _config.server == SqlServer.Oracle ? ':' : '@';

					command.CommandText = string.Format("INSERT INTO history VALUES ({0}, {1}t, {1}u, {1}c)", ++num, c);
					command.Parameters.Add(createParameter("t", time));
					command.Parameters.Add(createParameter("u", user == null ? "" : user));
					command.Parameters.Add(createParameter("c", comment));
					command.ExecuteNonQuery();
					// The parameters are cleared so the next statement on this reused command does
					// not carry the previous statement's parameters.
					command.Parameters.Clear();

					command.CommandText = string.Format("INSERT INTO config VALUES ({0}, {1}b)", num, c);
					command.Parameters.Add(createParameter("b", config));
					command.ExecuteNonQuery();
					command.Parameters.Clear();

					// The parameters are created once with placeholder values that fix their
					// order. The loop then overwrites each Value by index for every file.
					command.CommandText = string.Format("INSERT INTO soft VALUES ({0}id, {0}p, {0}t, {0}b)", c);
					command.Parameters.Add(createParameter("id", 1));
					command.Parameters.Add(createParameter("p", ""));
					command.Parameters.Add(createParameter("t", DateTime.Now));
					command.Parameters.Add(createParameter("b", new byte[10]));
					foreach (FileData file in files)
					{
						command.Parameters[0].Value = file.id;
						command.Parameters[1].Value = file.path;
						command.Parameters[2].Value = file.time;
						command.Parameters[3].Value = file.bytes;
						command.ExecuteNonQuery();
					}
					command.Parameters.Clear();

					// The check also prevents an empty "IN ()" list, because getIDs returns "" for
					// an empty array.
					if (hosts != null && hosts.Length > 0)
					{
						// Existing rows with these ids are deleted first because hostConfig.id is
						// a primary key. For hosts 3 and 5 the clause is "IN (3,5)".
						command.CommandText = string.Format("DELETE FROM hostConfig WHERE id IN ({0})", getIDs(hosts));
						command.ExecuteNonQuery();
						command.CommandText = string.Format("INSERT INTO hostConfig VALUES ({0}id, {0}h, {0}t, {0}b)", c);
						command.Parameters.Add(createParameter("id", 1));
						command.Parameters.Add(createParameter("h", ""));
						command.Parameters.Add(createParameter("t", time));
						command.Parameters.Add(createParameter("b", new byte[10]));
						// Parameter 2 (ttime) keeps the saveConfig time for every host. Only id,
						// name and config change per row.
						foreach (ComputerData host in hosts)
						{
							command.Parameters[0].Value = host.id;
							command.Parameters[1].Value = host.name;
							command.Parameters[3].Value = host.config;
							command.ExecuteNonQuery();
						}
					}
				}
			}
		}

		/// <summary>
		/// Replaces one host's row by deleting it and then inserting it again. The id is written
		/// into the SQL text, and the other values are passed as parameters.
		/// </summary>
		public void saveHost(int id, string host, DateTime time, byte[] bytes)
		{
			lock (_connection)
			{
				if (_connection.State == System.Data.ConnectionState.Closed) _connection.Open();
				using (DbCommand command = _connection.CreateCommand())
				{
					command.CommandText = string.Format("DELETE FROM hostConfig WHERE id = {0}", id);
					command.ExecuteNonQuery();
					command.CommandText = string.Format("INSERT INTO hostConfig VALUES ({0}, {1}h, {1}t, {1}b)", id, _config.server == SqlServer.Oracle ? ':' : '@');
					command.Parameters.Add(createParameter("h", host));
					command.Parameters.Add(createParameter("t", time));
					command.Parameters.Add(createParameter("b", bytes));
					command.ExecuteNonQuery();
				}
			}
		}

		/// <summary>
		/// fault_repair has no key, so each call adds a new row.
		/// </summary>
		public void saveFaultRepair(FaultRepairItems items)
		{
			lock (_connection)
			{
				if (_connection.State == System.Data.ConnectionState.Closed) _connection.Open();
				using (DbCommand command = _connection.CreateCommand())
				{
					command.CommandText = string.Format("INSERT INTO fault_repair VALUES ({0}t, {0}u, {0}c, {0}b)", _config.server == SqlServer.Oracle ? ':' : '@');
					command.Parameters.Add(createParameter("t", items.time));
					command.Parameters.Add(createParameter("u", items.user));
					command.Parameters.Add(createParameter("c", items.comment));
					command.Parameters.Add(createParameter("b", items.itemsToBytes()));
					command.ExecuteNonQuery();
				}
			}
		}

		/// <summary>
		/// Deletes history and config rows with ids strictly below historyID. For example, 5 keeps
		/// ids 5 and above. The soft and hostConfig tables are not touched.
		/// </summary>
		public void trimHistory(int historyID)
		{
			lock (_connection)
			{
				if (_connection.State == System.Data.ConnectionState.Closed) _connection.Open();
				using (DbCommand command = _connection.CreateCommand())
				{
					command.CommandText = string.Format("DELETE FROM history WHERE id < {0}", historyID);
					command.ExecuteNonQuery();
					command.CommandText = string.Format("DELETE FROM config WHERE id < {0}", historyID);
					command.ExecuteNonQuery();
				}
			}
		}

		/// <summary>
		/// Deletes exactly one history entry and its config row.
		/// </summary>
		public void deleteHistory(int historyID)
		{
			lock (_connection)
			{
				if (_connection.State == System.Data.ConnectionState.Closed) _connection.Open();
				using (DbCommand command = _connection.CreateCommand())
				{
					command.CommandText = string.Format("DELETE FROM history WHERE id = {0}", historyID);
					command.ExecuteNonQuery();
					command.CommandText = string.Format("DELETE FROM config WHERE id = {0}", historyID);
					command.ExecuteNonQuery();
				}
			}
		}

		public bool dbExists()
		{
			try
			{
				lock (_connection)
				{
					if (_connection.State == System.Data.ConnectionState.Closed) _connection.Open();
					using (DbCommand command = _connection.CreateCommand())
					{
						// On SQL Server and MySQL, USE fails when the database is missing. Other
						// servers run a query whose WHERE 1=2 returns no rows, so it fails only if
						// the history table does not exist.
						switch (_config.server)
						{
							case SqlServer.Microsoft_SQL_Server:
							case SqlServer.MySql:
								command.CommandText = "USE " + _config.dbName;
								break;
							default:
								command.CommandText = "SELECT id FROM history WHERE 1=2";
								break;
						}
						command.ExecuteNonQuery();
						return true;
					}
				}
			}
			catch {}
			// Any failure, including failure to open the connection, counts as "does not exist".
			return false;
		}

		/// <summary>
		/// This method does not take the lock. On SQL Server and MySQL it creates the database and
		/// switches into it. On other servers the tables are created in the connection's current
		/// schema.
		/// </summary>
		public void createDB()
		{
			if (_connection.State == System.Data.ConnectionState.Closed)
				_connection.Open();
			using (DbCommand command = _connection.CreateCommand())
			{
				switch (_config.server)
				{
					case SqlServer.Microsoft_SQL_Server:
					case SqlServer.MySql:
						command.CommandText = "CREATE DATABASE " + _config.dbName;
						command.ExecuteNonQuery();
						command.CommandText = "USE " + _config.dbName;
						command.ExecuteNonQuery();
						break;
				}

				string dateTimeTypeName = kSql.DateTimeTypeName(_config.server);
				string blobTypeName = kSql.BlobTypeName(_config.server);
				command.CommandText = string.Format("CREATE TABLE history (id INT NOT NULL PRIMARY KEY,ttime {0}, uuser VARCHAR(100), ccomment VARCHAR(255))", dateTimeTypeName);
				command.ExecuteNonQuery();
				// Unlike the other id columns, config.id is not a primary key.
				command.CommandText = string.Format("CREATE TABLE config (id INT NOT NULL, bbytes {0})", blobTypeName);
				command.ExecuteNonQuery();
				command.CommandText = string.Format("CREATE TABLE hostConfig (id INT NOT NULL PRIMARY KEY,hhost VARCHAR(50), ttime {0}, bbytes {1})", dateTimeTypeName, blobTypeName);
				command.ExecuteNonQuery();
				command.CommandText = string.Format("CREATE TABLE soft (id INT NOT NULL PRIMARY KEY,ppath VARCHAR(255), ttime {0}, bbytes {1})", dateTimeTypeName, blobTypeName);
				command.ExecuteNonQuery();
				command.CommandText = string.Format("CREATE TABLE fault_repair (ttime {0},uuser VARCHAR(50), ccomment VARCHAR(255), bbytes {1})", dateTimeTypeName, blobTypeName);
				command.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// The connection is closed and reopened before the lock is taken, even if it was already
		/// open.
		/// </summary>
		public void dropDB()
		{
			_connection.Close();
			_connection.Open();
			lock (_connection)
			using (DbCommand command = _connection.CreateCommand())
			{
				switch (_config.server)
				{
					case SqlServer.Microsoft_SQL_Server:
					case SqlServer.MySql:
						command.CommandText = "DROP DATABASE " + _config.dbName;
						command.ExecuteNonQuery();
						break;
					// The tables are dropped one after another. If one is missing, ExecuteNonQuery
					// throws and the remaining drops do not run.
					default:
						command.CommandText = "DROP TABLE history";
						command.ExecuteNonQuery();
						command.CommandText = "DROP TABLE config";
						command.ExecuteNonQuery();
						command.CommandText = "DROP TABLE hostConfig";
						command.ExecuteNonQuery();
						command.CommandText = "DROP TABLE soft";
						command.ExecuteNonQuery();
						command.CommandText = "DROP TABLE fault_repair";
						command.ExecuteNonQuery();
						break;
				}
			}
		}

		/// <summary>
		/// Drops any existing schema and recreates it, then copies history, config, soft and
		/// hostConfig from source into it, all on one command under the lock.
		/// </summary>
		public void copy(IProjectStorage source)
		{
			if (dbExists()) dropDB();
			createDB();
			lock (_connection)
				using (DbCommand command = _connection.CreateCommand())
			{
				char c = _config.server == SqlServer.Oracle ? ':' : '@';
				command.CommandText = string.Format("INSERT INTO history VALUES ({0}id, {0}t, {0}u, {0}c)", c);
				command.Parameters.Add(createParameter("id", 1));
				command.Parameters.Add(createParameter("t", System.DateTime.Now));
				command.Parameters.Add(createParameter("u", ""));
				command.Parameters.Add(createParameter("c", ""));
				HistoryData data = source.getHistory();
				foreach (HistoryItem item in data.history)
				{
					command.Parameters[0].Value = item.id;
					command.Parameters[1].Value = item.time;
					command.Parameters[2].Value = item.user;
					command.Parameters[3].Value = item.comment;
					command.ExecuteNonQuery();
				}
				command.Parameters.Clear();

				command.CommandText = string.Format("INSERT INTO config VALUES ({0}id, {0}b)", c);
				command.Parameters.Add(createParameter("id", 1));
				command.Parameters.Add(createParameter("b", new byte[10]));
				foreach (StructureItem item in data.structure)
				{
					command.Parameters[0].Value = item.historyID;
					command.Parameters[1].Value = item.bytes;
					command.ExecuteNonQuery();
				}
				command.Parameters.Clear();

				command.CommandText = string.Format("INSERT INTO soft VALUES ({0}id, {0}p, {0}t, {0}b)", c);
				command.Parameters.Add(createParameter("id", 1));
				command.Parameters.Add(createParameter("p", ""));
				command.Parameters.Add(createParameter("t", System.DateTime.Now));
				command.Parameters.Add(createParameter("b", new byte[10]));
				// Probes soft ids from 1 up to source.getFreeID()-1. An id with no row gives
				// DateTime.MinValue from getFileTime and is skipped, so gaps in the ids are
				// allowed. For example, a free id of 4 probes ids 1, 2 and 3.
				int num = source.getFreeID();
				int i;
				for (i = 1; i < num; i++)
				{
					DateTime time = source.getFileTime(i);
					if (time != System.DateTime.MinValue)
					{
						byte[] file = source.getFile(i);
						command.Parameters[0].Value = i;
						command.Parameters[2].Value = time;
						command.Parameters[3].Value = file;
						command.ExecuteNonQuery();
					}
				}
				command.Parameters.Clear();

				command.CommandText = string.Format("INSERT INTO hostConfig VALUES ({0}id, {0}h, {0}t, {0}b)", c);
				command.Parameters.Add(createParameter("id", 1));
				command.Parameters.Add(createParameter("h", ""));
				command.Parameters.Add(createParameter("t", System.DateTime.Now));
				command.Parameters.Add(createParameter("b", new byte[10]));
				// Host ids run from 1 to the maximum inclusive. A maximum of 0 copies nothing.
				num = source.getHostMaxID();
				for (i = 1; i <= num; i++)
				{
					DateTime time = source.getHostConfigTime(i);
					if (time != System.DateTime.MinValue)
					{
						byte[] hostConfig = source.getHostConfig(i);
						command.Parameters[0].Value = i;
						command.Parameters[2].Value = time;
						command.Parameters[3].Value = hostConfig;
						command.ExecuteNonQuery();
					}
				}
				command.Parameters.Clear();
			}
		}

		/// <summary>
		/// Columns are read by position: id, ttime, uuser, ccomment. A NULL user or comment arrives
		/// as DBNull, and 'as string' turns it into null, which is then replaced by "".
		/// Convert.ToInt32 accepts whatever numeric type the provider returns for id.
		/// </summary>
		protected HistoryItem[] _getHistory()
		{
			lock (_connection)
			{
				if (_connection.State == System.Data.ConnectionState.Closed) _connection.Open();
				using (DbCommand command = _connection.CreateCommand())
				{
					command.CommandText = "SELECT * FROM history ORDER BY ttime";
					using (DbDataReader reader = command.ExecuteReader())
					{
						List<HistoryItem> list = new List<HistoryItem>();
						while (reader.Read())
						{
							string user = reader.GetValue(2) as string;
							if (user == null) user = "";
							string comment = reader.GetValue(3) as string;
							if (comment == null) comment = "";
							list.Add(new HistoryItem { id = Convert.ToInt32(reader.GetValue(0)), time = reader.GetDateTime(1), user = user, comment = comment });
						}
						return list.ToArray();
					}
				}
			}
		}

		/// <summary>
		/// Rows are ordered by id. A NULL blob arrives as DBNull and 'as byte[]' turns it into null
		/// bytes.
		/// </summary>
		protected StructureItem[] getConfigs()
		{
			lock (_connection)
			{
				if (_connection.State == System.Data.ConnectionState.Closed) _connection.Open();
				using (DbCommand command = _connection.CreateCommand())
				{
					command.CommandText = "SELECT * FROM config ORDER BY id";
					using (DbDataReader reader = command.ExecuteReader())
					{
						List<StructureItem> list = new List<StructureItem>();
						while (reader.Read())
						{
							list.Add(new StructureItem
							{
								historyID = Convert.ToInt32(reader.GetValue(0)),
								bytes = reader.GetValue(1) as byte[]
							});
						}
						return list.ToArray();
					}
				}
			}
		}

		/// <summary>
		/// Ids 3, 5 and 9 build ",3,5,9", and the leading comma is cut to give "3,5,9". An empty
		/// array gives "".
		/// </summary>
		protected string getIDs(ComputerData[] list)
		{
			string str = "";
			foreach (ComputerData item in list)
				str += string.Format(",{0}", item.id);
			if (str != "") str = str.Substring(1);
			return str;
		}

		protected DbParameter createParameter(string name, object obj)
		{
			return kSql.createParameter(_connection, (_config.server == SqlServer.Oracle ? "" : "@") + name, obj);
		}

		protected object executeScalar(string query)
		{
			lock (_connection)
			{
				if (_connection.State == System.Data.ConnectionState.Closed) _connection.Open();
				using (DbCommand command = _connection.CreateCommand())
				{
					command.CommandText = query;
					return command.ExecuteScalar();
				}
			}
		}

		/// <summary>
		/// Both a missing row (null) and a NULL value (DBNull) give an empty array.
		/// </summary>
		protected byte[] getBytes(string query)
		{
			byte[] bytes = executeScalar(query) as byte[];
			if (bytes == null) return new byte[0];
			return bytes;
		}

		/// <summary>
		/// int.MinValue stands for "no value". MAX queries always return one row, which is NULL
		/// when the table is empty.
		/// </summary>
		protected int getInt(string query)
		{
			object obj = executeScalar(query);
			if (obj is System.DBNull) return int.MinValue;
			return Convert.ToInt32(obj);
		}

		/// <summary>
		/// A missing row or NULL gives DateTime.MinValue. copy uses this to tell that an id has no
		/// row.
		/// </summary>
		protected DateTime getTime(string query)
		{
			object obj = executeScalar(query);
			if (obj == null || obj is System.DBNull) return DateTime.MinValue;
			return (DateTime)obj;
		}
	}
}
