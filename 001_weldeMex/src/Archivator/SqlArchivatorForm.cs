/*
 * Stores tag values in a SQL database through the provider-neutral DbConnection, with dialect
 * choices for SQL Server, MySQL and Oracle. The base class drives it through overrides: connect
 * opens _connection; dbExists, createDB and checkTables build the schema; saveList appends rows to
 * archive tables; saveCurrents rewrites the currents_* tables; doCompress moves rows of past days
 * into zipped archive_history blobs. Database work in these methods locks the one shared
 * _connection, so calls from different threads run one at a time. The static getCurrents and
 * getCurrent read current values back through any connection passed in.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Globalization;
using MySql.Data.MySqlClient;
using Oracle.DataAccess.Client;
using weldeMex.Device;

namespace weldeMex.Archivator
{
  /// <summary>
  /// Архиватор в базу данных SQL. Таблицы (чтение: SqlArchive, SqlWorkSessions, UdpData):
  /// sessions(id, ttime); currents_INT|BIGINT|FLOAT|VARCHAR|DATETIME(device, id, quality, ttime, vvalue);
  /// по таблице на имя архивной таблицы (id, quality, ttime, vvalue) - только за сегодня;
  /// archive_history(yyear, mmonth, dday, ttable, bbytes) - сжатые записи Item прошедших дней.
  /// </summary>
  public class SqlArchivatorForm : ArchivatorForm
  {
    /// <summary>
    /// The single connection for all instance methods and also their lock object, so it must be set
    /// by connect before any locking method runs.
    /// </summary>
    private DbConnection _connection;

    public SqlArchivatorForm(BinaryReader reader) : base(reader)
    {
      run();
    }

    protected override void connect()
    {
      // The previous connection is disposed before it is replaced, so reconnecting after a broken
      // link does not leave it open.
      if (_connection != null) _connection.Dispose();
      _connection = kSql.CreateConnection(_config.server);
      _connection.ConnectionString = _config.connectionString;
      _connection.Open();
    }

    protected override bool dbExists()
    {
      // SQL Server and MySQL look the database name up in the catalog; for any other server the
      // presence of the sessions table stands for an existing database.
      switch (_config.server)
      {
        case SqlServer.Microsoft_SQL_Server: return kSql.dbExists((SqlConnection)_connection, _config.dbName);
        case SqlServer.MySql: return kSql.dbExists((MySqlConnection)_connection, _config.dbName);
      }
      return tableExists("sessions");
    }

    protected override void createDB()
    {
      lock (_connection)
      {
        switch (_config.server)
        {
          // Only SQL Server and MySQL create a named database; for other servers nothing happens
          // here, and checkTables alone builds the tables over the current connection.
          case SqlServer.Microsoft_SQL_Server:
          case SqlServer.MySql:
            execute("CREATE DATABASE " + quotedDbName());
            // USE makes the unqualified CREATE TABLE statements in checkTables land in the new
            // database.
            execute("USE " + quotedDbName());
            break;
        }
      }
      checkTables();
    }

    /// <summary>
    /// Недостающие таблицы создаются; существующие не меняются.
    /// </summary>
    protected override void checkTables()
    {
      string dateTimeType = kSql.DateTimeTypeName(_config.server);
      lock (_connection)
      {
        // Each CREATE runs only when tableExists fails, so repeated calls are harmless and
        // existing columns are never altered.
        if (!tableExists("sessions"))
          execute(String.Format("CREATE TABLE sessions (id INT, ttime {0})", dateTimeType));
        // The value column type is the name suffix after '_', e.g. currents_FLOAT gives "FLOAT"
        // and then DOUBLE PRECISION.
        foreach (string table in SqlArchive.CURRENT_TABLES)
          if (!tableExists(table))
            execute(String.Format("CREATE TABLE {0} (device INT, id INT, quality INT, ttime {1}, vvalue {2})",
              table, dateTimeType, getColumnType(table.Substring(table.IndexOf('_') + 1))));
        if (!tableExists("archive_history"))
          execute(String.Format("CREATE TABLE archive_history (yyear INT, mmonth INT, dday INT, ttable VARCHAR(255), bbytes {0})",
            kSql.BlobTypeName(_config.server)));
        // Archive tables take the common type of their tags, e.g. a table holding only ids 0x9xxx
        // gets a DOUBLE PRECISION value column.
        foreach (string table in _tables)
          if (!tableExists(table))
            execute(String.Format("CREATE TABLE {0} (id INT, quality INT, ttime {1}, vvalue {2})",
              table, dateTimeType, getColumnType(getTableType(table))));
      }
    }

    protected override void createSessions()
    {
      // The session store gets the connection and the table names before the base logic runs.
      _sessions = new SqlWorkSessions(_connection, _tables.ToArray());
      base.createSessions();
    }

    protected override void saveList(ArchivatorItem[] items, string table, int tickCount)
    {
      string type = getTableType(table);
      lock (_connection)
      {
        using (DbCommand command = _connection.CreateCommand())
        {
          // One command serves every item and only its parameters change; the value order id,
          // quality, ttime, vvalue matches the CREATE TABLE in checkTables.
          command.CommandText = String.Format("INSERT INTO {0} VALUES ({1}id, {1}q, {1}t, {1}v)", table, prefix(_connection));
          foreach (ArchivatorItem item in items)
          {
            // Parameters are cleared each time, otherwise the same names would be added twice.
            command.Parameters.Clear();
            command.Parameters.Add(param(_connection, "id", (int)item.item.id));
            command.Parameters.Add(param(_connection, "q", (int)item.item.measure.quality));
            command.Parameters.Add(param(_connection, "t", item.item.measure.time));
            // toColumn converts to the column's type, e.g. a ulong for a BIGINT column becomes a
            // long.
            command.Parameters.Add(param(_connection, "v", toColumn(type, item.item.measure.value)));
            command.ExecuteNonQuery();
          }
        }
      }
      // There is no transaction here: if an insert throws, rows already inserted stay and
      // base.saveList is skipped.
      base.saveList(items, table, tickCount);
    }

    /// <summary>
    /// Таблицы текущих значений переписываются целиком.
    /// </summary>
    protected override void saveCurrents()
    {
      lock (_connection)
      {
        // If any statement throws, the transaction is disposed without Commit and the DELETEs roll
        // back, leaving the previous current values.
        using (DbTransaction transaction = _connection.BeginTransaction())
        using (DbCommand command = _connection.CreateCommand())
        {
          // The command must carry the transaction explicitly; SqlClient refuses to run a command
          // on a connection with a pending transaction otherwise.
          command.Transaction = transaction;
          foreach (string table in SqlArchive.CURRENT_TABLES)
          {
            command.CommandText = "DELETE FROM " + table;
            command.ExecuteNonQuery();
          }
          foreach (ArchivatorItem item in _items)
          {
            Item v = item.item;
            // Items without a value get no row, so getCurrent returns null for them.
            if (v.measure.value == null) continue;
            // The table follows the tag id, e.g. id 0x9005 gives type 9 and table currents_FLOAT.
            string type = getType(v.id);
            command.CommandText = String.Format("INSERT INTO currents_{0} VALUES ({1}d, {1}id, {1}q, {1}t, {1}v)", type, prefix(_connection));
            command.Parameters.Clear();
            command.Parameters.Add(param(_connection, "d", (int)v.device));
            command.Parameters.Add(param(_connection, "id", (int)v.id));
            command.Parameters.Add(param(_connection, "q", (int)v.measure.quality));
            command.Parameters.Add(param(_connection, "t", v.measure.time));
            command.Parameters.Add(param(_connection, "v", toColumn(type, v.measure.value)));
            command.ExecuteNonQuery();
          }
          transaction.Commit();
        }
      }
    }

    /// <summary>
    /// Строки прошедших дней каждой таблицы переносятся в archive_history (сжатые записи Item
    /// за день, как их читает SqlArchive) и удаляются из таблицы.
    /// </summary>
    protected override void doCompress()
    {
      // An exception in any table stops the remaining tables; it is passed to onCompressError, and
      // onCompressEnd runs in every case.
      base.doCompress();
      try
      {
        // The boundary is local midnight, so today's rows stay in the tables.
        DateTime today = DateTime.Now.Date;
        foreach (string table in _tables)
          compressTable(table, today);
      }
      catch (Exception e)
      {
        onCompressError(e.Message);
      }
      finally
      {
        onCompressEnd();
      }
    }

    private void compressTable(string table, DateTime today)
    {
      // Прибор в строках таблицы не хранится; он берется из настроек тегов этой таблицы.
      Dictionary<ushort, byte> devices = new Dictionary<ushort, byte>();
      // If one id appears in several items, the last one wins; ids not found get device 0 from
      // TryGetValue.
      foreach (ArchivatorItem item in _items)
        if (item.table == table) devices[item.item.id] = item.item.device;

      string p = prefix(_connection);
      lock (_connection)
      {
        // Sorted by date, so days are written in calendar order.
        SortedDictionary<DateTime, List<Item>> days = new SortedDictionary<DateTime, List<Item>>();
        using (DbCommand command = _connection.CreateCommand())
        {
          // Columns are read by position: 0 id, 1 quality, 2 ttime, 3 vvalue, the order created by
          // checkTables.
          command.CommandText = String.Format("SELECT * FROM {0} WHERE ttime < {1}t ORDER BY ttime", table, p);
          command.Parameters.Add(param(_connection, "t", today));
          using (DbDataReader reader = command.ExecuteReader())
          {
            while (reader.Read())
            {
              ushort id = Convert.ToUInt16(reader.GetValue(0));
              DateTime time = reader.GetDateTime(2);
              byte device;
              devices.TryGetValue(id, out device);
              List<Item> list;
              if (!days.TryGetValue(time.Date, out list)) days.Add(time.Date, list = new List<Item>());
              // checkValue converts the column-typed value to the type of the tag, so Item.toBytes
              // writes it in the tag's format.
              list.Add(new Item(device, id, OpcDevice.checkValue(OpcDevice.GetTypeIndex(id), reader.GetValue(3)),
                Convert.ToUInt16(reader.GetValue(1)), time));
            }
          }
        }
        // With no old rows, no transaction is opened and nothing is written.
        if (days.Count == 0) return;

        // All days and the final DELETE share one transaction, so a failure leaves both the rows
        // and archive_history unchanged.
        using (DbTransaction transaction = _connection.BeginTransaction())
        using (DbCommand command = _connection.CreateCommand())
        {
          command.Transaction = transaction;
          foreach (DateTime day in days.Keys)
          {
            List<Item> items = days[day];
            command.Parameters.Clear();
            command.Parameters.Add(param(_connection, "y", day.Year));
            command.Parameters.Add(param(_connection, "m", day.Month));
            command.Parameters.Add(param(_connection, "d", day.Day));
            command.Parameters.Add(param(_connection, "n", table));
            // Уже сжатая часть того же дня (например, после перезапуска) объединяется с новой.
            command.CommandText = String.Format(
              "SELECT bbytes FROM archive_history WHERE yyear = {0}y AND mmonth = {0}m AND dday = {0}d AND ttable = {0}n", p);
            // ExecuteScalar gives null when no row matches, and the as cast also turns DBNull into
            // null.
            byte[] old = command.ExecuteScalar() as byte[];
            // Items compressed earlier for this day are placed before the new ones, and the whole
            // day is zipped again.
            if (old != null) items.InsertRange(0, Item.read(Zip.unzip(old)));
            // Parameter b is added after the SELECT, which does not use it; the UPDATE or INSERT
            // then uses all five.
            command.Parameters.Add(param(_connection, "b", Item.toBytes(items.ToArray())));
            command.CommandText = old != null
              ? String.Format("UPDATE archive_history SET bbytes = {0}b WHERE yyear = {0}y AND mmonth = {0}m AND dday = {0}d AND ttable = {0}n", p)
              : String.Format("INSERT INTO archive_history VALUES ({0}y, {0}m, {0}d, {0}n, {0}b)", p);
            command.ExecuteNonQuery();
          }
          command.Parameters.Clear();
          // Deletes with the same boundary as the SELECT, so exactly the compressed days leave the
          // table.
          command.CommandText = String.Format("DELETE FROM {0} WHERE ttime < {1}t", table, p);
          command.Parameters.Add(param(_connection, "t", today));
          command.ExecuteNonQuery();
          transaction.Commit();
        }
      }
    }

    /// <summary>
    /// Оборванное соединение открывается заново в следующем цикле записи.
    /// </summary>
    protected override void onWriteItemsError(Exception e)
    {
      // Only a connection that is no longer open resets _isConnected; errors on an open
      // connection, such as a failed conversion, keep it.
      if (_connection.State != ConnectionState.Open) _isConnected = false;
    }

    protected override void onSaveCurrentsError(Exception e)
    {
      onWriteItemsError(e);
    }

    public override void dropDB()
    {
      lock (_connection)
      {
        switch (_config.server)
        {
          case SqlServer.Microsoft_SQL_Server:
          case SqlServer.MySql:
            // The whole database is dropped with all its tables.
            execute("DROP DATABASE " + quotedDbName());
            break;
          // Other servers drop each known table: archive tables, currents_*, archive_history and
          // sessions; tableExists skips absent ones.
          default:
            List<string> tables = new List<string>(_tables);
            tables.AddRange(SqlArchive.CURRENT_TABLES);
            tables.Add("archive_history");
            tables.Add("sessions");
            foreach (string table in tables)
              if (tableExists(table))
                execute("DROP TABLE " + table);
            break;
        }
      }
    }

    public override void Free()
    {
      // The connection is set to null, so a second Free does not dispose it again; methods that
      // lock it would throw afterwards.
      base.Free();
      if (_connection != null)
      {
        _connection.Dispose();
        _connection = null;
      }
    }

    /// <summary>
    /// Текущие значения всех тегов (таблицы currents_*).
    /// </summary>
    public static Item[] getCurrents(DbConnection connection)
    {
      List<Item> items = new List<Item>();
      lock (connection)
      {
        using (DbCommand command = connection.CreateCommand())
        {
          // Rows of all currents_* tables are merged in the order of CURRENT_TABLES.
          foreach (string table in SqlArchive.CURRENT_TABLES)
          {
            command.CommandText = "SELECT * FROM " + table;
            using (DbDataReader reader = command.ExecuteReader())
              while (reader.Read())
                items.Add(readCurrent(reader));
          }
        }
      }
      return items.ToArray();
    }

    /// <summary>
    /// Текущее значение одного тега; null, если его нет.
    /// </summary>
    public static Item getCurrent(DbConnection connection, byte device, ushort id)
    {
      string p = prefix(connection);
      lock (connection)
      {
        using (DbCommand command = connection.CreateCommand())
        {
          // Only the table of the id's type is queried, since each tag has rows in one table only.
          command.CommandText = String.Format("SELECT * FROM currents_{0} WHERE device = {1}d AND id = {1}id", getType(id), p);
          command.Parameters.Add(param(connection, "d", (int)device));
          command.Parameters.Add(param(connection, "id", (int)id));
          using (DbDataReader reader = command.ExecuteReader())
            return reader.Read() ? readCurrent(reader) : null;
        }
      }
    }

    /// <summary>
    /// Positions 0 device, 1 id, 2 quality, 3 ttime, 4 vvalue follow checkTables; the value stays
    /// in the column's type.
    /// </summary>
    private static Item readCurrent(DbDataReader reader)
    {
      return new Item(
        Convert.ToByte(reader.GetValue(0)),
        Convert.ToUInt16(reader.GetValue(1)),
        reader.GetValue(4),
        Convert.ToUInt16(reader.GetValue(2)),
        reader.GetDateTime(3));
    }

    /// <summary>
    /// Тип столбца значения по типу тега (id >> 12): суффикс таблиц currents_*.
    /// </summary>
    private static string getType(ushort id)
    {
      // The top 4 bits of the id give the type index, e.g. 0xA123 gives 10 and "FLOAT"; every
      // index not listed, 0 included, gives "INT".
      switch (id >> 12)
      {
        case 4:
        case 5:
        case 8: return "BIGINT";
        case 9:
        case 10:
        case 11: return "FLOAT";
        case 12: return "VARCHAR";
        case 13: return "DATETIME";
      }
      return "INT";
    }

    /// <summary>
    /// Тип столбца значения архивной таблицы: общий тип ее тегов, VARCHAR при разных типах.
    /// </summary>
    private string getTableType(string table)
    {
      string type = null;
      foreach (ArchivatorItem item in _items)
      {
        if (item.table != table) continue;
        string t = getType(item.item.id);
        // E.g. tags 0x1001 (INT) and 0x9001 (FLOAT) give VARCHAR; a table with no tags also gets
        // VARCHAR.
        if (type == null) type = t;
        else if (type != t) return "VARCHAR";
      }
      return type ?? "VARCHAR";
    }

    private string getColumnType(string type)
    {
      switch (type)
      {
        case "VARCHAR": return "VARCHAR(255)";
        case "DATETIME": return kSql.DateTimeTypeName(_config.server);
        case "FLOAT": return "DOUBLE PRECISION";
        // Oracle has no BIGINT, and NUMBER(19) holds any 64-bit integer.
        case "BIGINT": return _config.server == SqlServer.Oracle ? "NUMBER(19)" : type;
      }
      return type;
    }

    private static object toColumn(string type, object value)
    {
      switch (type)
      {
        case "INT": return Convert.ToInt32(value);
        // A ulong is reinterpreted bit for bit instead of converted, which would throw above
        // long.MaxValue; ulong.MaxValue is stored as -1.
        case "BIGINT": return value is ulong ? unchecked((long)(ulong)value) : Convert.ToInt64(value);
        case "FLOAT": return Convert.ToDouble(value);
        case "DATETIME": return Convert.ToDateTime(value);
      }
      // Text uses the invariant culture, so numbers and dates read the same on every locale; null
      // becomes an empty string.
      return value is DateTime ? ((DateTime)value).ToString(CultureInfo.InvariantCulture) : Convert.ToString(value, CultureInfo.InvariantCulture);
    }

    private static string prefix(DbConnection connection)
    {
      // Oracle placeholders use ':', the others '@'.
      return connection is OracleConnection ? ":" : "@";
    }

    private static DbParameter param(DbConnection connection, string name, object value)
    {
      // Oracle parameters are named without a prefix, the others with '@', to match the
      // placeholders from prefix.
      return kSql.createParameter(connection, connection is OracleConnection ? name : "@" + name, value);
    }

    /// <summary>
    /// Any exception, a lost connection included, reads as a missing table.
    /// </summary>
    private bool tableExists(string table)
    {
      try
      {
        lock (_connection)
        {
          using (DbCommand command = _connection.CreateCommand())
          {
            // WHERE 1=2 matches no rows, so the query only checks that the table can be read.
            command.CommandText = String.Format("SELECT * FROM {0} WHERE 1=2", table);
            command.ExecuteNonQuery();
            return true;
          }
        }
      }
      catch { }
      return false;
    }

    /// <summary>
    /// No lock here; every caller already holds the lock on _connection.
    /// </summary>
    private void execute(string sql)
    {
      using (DbCommand command = _connection.CreateCommand())
      {
        command.CommandText = sql;
        command.ExecuteNonQuery();
      }
    }

    private string quotedDbName()
    {
      string dbName = _config.dbName ?? "";
      // MySQL quotes with backticks and doubles inner ones; other servers use brackets with ']'
      // doubled, e.g. a]b gives [a]]b].
      if (_config.server == SqlServer.MySql) return "`" + dbName.Replace("`", "``") + "`";
      return "[" + dbName.Replace("]", "]]") + "]";
    }
  }
}
