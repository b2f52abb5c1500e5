/*
 * Reads an archive kept in an SQL database: live values come from the fixed currents_* tables, and
 * earlier days come from zipped snapshots in archive_history. The other tables are reached through
 * the connection and settings that the SqlStorage base provides. Every query that runs on the
 * shared _connection is wrapped in lock (_connection), so several callers never run commands on it
 * at the same time. getTable chooses the live path or the history path by date. Both paths return
 * Item arrays that are built from reader columns taken by position.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using weldeMex.Device;

namespace weldeMex.Archivator
{
    /// <summary>
    /// Касс описывает работу архива с базой данных Sql.
    /// Существующие таблицы имеют название currents_XXXX, где XXXX - тип.
    /// </summary>
    public class SqlArchive : SqlStorage, IArchive
    {
        /// <summary>
        /// getCurrents reads every table in this list in this order, so each name must be an
        /// existing table whose columns follow the positional layout that getCurrents reads.
        /// </summary>
        public static string[] CURRENT_TABLES = 
        {
            "currents_INT",
            "currents_BIGINT",
            "currents_FLOAT",
            "currents_VARCHAR",
            "currents_DATETIME"
        };

        public SqlArchive(ArchivatorData config) :
            base(config)
        {
        }

        public bool dbExists()
        {
            using (DbCommand command = _connection.CreateCommand())
            {
                // For SQL Server and MySql, the check is whether the database can be selected by
                // name. For any other server, it is whether the sessions table can be queried. The
                // condition 1=2 is never true, so that query returns no rows.
                switch (_config.server)
                {
                    case SqlServer.Microsoft_SQL_Server:
                    case SqlServer.MySql:
                        command.CommandText = "USE " + _config.dbName;
                        break;
                    default:
                        command.CommandText = "SELECT id FROM sessions WHERE 1=2";
                        break;
                }
                // Any exception, such as a missing database or table, is swallowed and reported as
                // false.
                try
                {
                    command.ExecuteScalar();
                    return true;
                }
                catch { }
            }
            return false;
        }

        public Range[] getWorkSessions()
        {
            SqlWorkSessions wsessions = new SqlWorkSessions(_connection, null);
            // Only the read is locked. ToArray runs after the lock is released, on data already
            // loaded into wsessions.
            lock (_connection)
            {
                wsessions.read();
            }
            return wsessions.ToArray();
        }

        public Item[] getCurrents()
        {
            List<Item> items = new List<Item>();
            using (DbCommand command = _connection.CreateCommand())
            {
                foreach (string table in CURRENT_TABLES)
                {
                    command.CommandText = string.Format("SELECT * FROM {0}", table);
                    lock (_connection)
                    {
                        using (DbDataReader reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                // Columns are taken by position, not by name: 0 as byte, 1 and 2
                                // as UInt16, 3 as DateTime, and 4 as the raw value. A column order
                                // that differs in any currents_* table would misplace values or
                                // throw on conversion.
                                items.Add(new Item(
                                    Convert.ToByte(reader.GetValue(0)),
                                    Convert.ToUInt16(reader.GetValue(1)),
                                    reader.GetValue(4),
                                    Convert.ToUInt16(reader.GetValue(2)),
                                    reader.GetDateTime(3)));
                            }
                            reader.Close();
                        }
                    }
                }
            }
            return items.ToArray();
        }

        public Item[] getTable(string table, DateTime time)
        {
            // Any time from midnight today onward reads the live table. Anything earlier reads
            // that day's snapshot. The time of day is ignored on both paths.
            if (time >= DateTime.Now.Date) return getCurrentTable(table);
            return getPastTable(table, time);
        }

        protected Item[] getCurrentTable(string table)
        {
            using (DbCommand command = _connection.CreateCommand())
            {
                List<Item> items = new List<Item>();
                lock (_connection)
                {
                    // The existence check and the query run under the same lock, so the schema
                    // read and the select use the connection together. An unknown or null name
                    // throws ArgumentException.
                    if (!tableExists(table))
                        throw new ArgumentException("Таблица не найдена: " + table, "table");
                    command.CommandText = string.Format("SELECT * FROM {0} ORDER BY ttime", table);
                    using (DbDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // These tables carry no leading byte column, so the first argument is
                            // fixed at 0 and columns 0 to 3 shift down by one compared with
                            // getCurrents.
                            items.Add(new Item(0,
                                Convert.ToUInt16(reader.GetValue(0)),
                                reader.GetValue(3),
                                Convert.ToUInt16(reader.GetValue(1)),
                                reader.GetDateTime(2)));
                        }
                        reader.Close();
                    }
                }
                return items.ToArray();
            }
        }

        protected Item[] getPastTable(string table, DateTime time)
        {
            using (DbCommand command = _connection.CreateCommand())
            {
                // Single quotes are doubled so the name can sit inside the quoted literal; for
                // example, a'b becomes a''b. On MySql, backslashes are also doubled, so a\b
                // becomes a\\b.
                string safeTable = table == null ? table : table.Replace("'", "''");
                if (safeTable != null && _config.server == SqlServer.MySql)
                    safeTable = safeTable.Replace("\\", "\\\\");
                command.CommandText = string.Format(
                    "SELECT bbytes FROM archive_history WHERE yyear = {0} AND mmonth = {1} AND dday = {2} AND ttable = '{3}'",
                    time.Year, time.Month, time.Day, safeTable);
                object ret = null;
                lock (_connection)
                {
                    ret = command.ExecuteScalar();
                }
                // ExecuteScalar yields null when no snapshot row exists and DBNull when bbytes is
                // NULL. Both cases fall through to an empty array.
                if (ret != null && !(ret is DBNull))
                {
                    byte[] bytes = (byte[])ret;
                    return Item.read(Zip.unzip(bytes));
                }
            }
            return new Item[0];
        }

        private bool tableExists(string table)
        {
            if (table == null) return false;
            // Names are compared ignoring case against the TABLE_NAME column of the provider's
            // "Tables" schema collection.
            DataTable tables = _connection.GetSchema("Tables");
            foreach (DataRow row in tables.Rows)
            {
                if (string.Equals(Convert.ToString(row["TABLE_NAME"]), table, StringComparison.OrdinalIgnoreCase))
                    return true;
            }
            return false;
        }
    }
}
