/*
 * Stores work sessions in a SQL table named sessions and rebuilds them as time ranges in the
 * inherited collection. Every query runs under a lock on the shared connection, so the range
 * reader, the row writer and the archive-time lookup never use it at the same time. read turns the
 * rows, taken in time order, into ranges; readLast reports the id of the newest row;
 * writeSessionTime inserts one row; getRecentTime scans the given archive tables for their newest
 * ttime.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data;

using FirebirdSql.Data.FirebirdClient;
using MySql.Data.MySqlClient;
using Npgsql;
using Oracle.DataAccess.Client;

namespace weldeMex.Archivator
{
    /// <summary>
    /// Сеансы работы в БД SQL
    /// </summary>
    public class SqlWorkSessions : WorkSessions
    {
        /// <summary>
        /// Shared by all methods and also used as the lock object; each query holds the lock for
        /// the whole life of its command.
        /// </summary>
        private DbConnection _connection;
        /// <summary>
        /// Имена таблиц
        /// </summary>
        private String[] _tables;
        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="connection">Соединение с БД</param>
        /// <param name="tables">Имена таблиц для запроса наибольшего времени</param>
        public SqlWorkSessions(
            DbConnection connection, 
            String[] tables)
        {
            _connection = connection;
            _tables = tables;
        }

        /// <summary>
        /// Прочесть сеансы из БД
        /// </summary>
        public override void read()
        {
            Clear();
            
            // Rows are collected first, in ascending ttime order; column 0 is the session id and
            // column 1 its time.
            List<Item> list = new List<Item>();
            lock (_connection)
            using (DbCommand command = _connection.CreateCommand())
            {
                command.CommandText = "SELECT * FROM sessions ORDER BY ttime";
                using (DbDataReader dr = command.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        list.Add(new Item() 
                        {
                            id = Convert.ToInt32(dr.GetValue(0)),
                            time = dr.GetDateTime(1)
                        });
                    }
                    dr.Close();
                }
            }

            // Placeholder that is never added to the collection: non-ON rows that come before the
            // first ON row only change this object, so they are dropped.
            Range range = new Range(DateTime.MinValue, DateTime.MaxValue);
            foreach (Item item in list)
            {
                // Each ON row opens a new range whose min is that row's time; every other id sets
                // max on the current range, so with several such rows the last one wins. Range
                // must be a class, because the object is changed after it was added.
                if (item.id == ON)
                {
                    range = new Range(DateTime.MaxValue, DateTime.MaxValue);
                    base.Add(range);
                    range.min = item.time;
                }
                else
                {
                    range.max = item.time;
                }
            }

            // Ranges that never got a closing row end where the next one starts, and the last such
            // range stays open at DateTime.MaxValue. Example: ON 10:00, OFF 11:00, ON 12:00, ON
            // 13:00 gives [10:00, 11:00], [12:00, 13:00] and [13:00, MaxValue].
            for (int i = 0; i < Count-1; i++)
            {
                if (this[i].max == DateTime.MaxValue)
                    this[i].max = this[i+1].min;
            }
        }

        /// <summary>
        /// Прочесть последний сеанс
        /// </summary>
        /// <returns>Последний сеанс</returns>
        public override int readLast()
        {
            int session;
            lock (_connection)
            using (DbCommand command = _connection.CreateCommand())
            {
                // On an empty table MAX is NULL, so no row matches and ExecuteScalar returns null,
                // which maps to OFF.
                command.CommandText = "SELECT id FROM sessions WHERE ttime = (SELECT MAX(ttime) FROM sessions)";
                object obj = command.ExecuteScalar();
                if (obj == null || obj is DBNull)
                    session = OFF;
                else
                    session = Convert.ToInt32(obj);
            }
            return session;
        }

        /// <summary>
        /// Записать в БД время сеанса работы.
        /// </summary>
        /// <param name="id">ID сеанса</param>
        /// <param name="time">Время начала сеанса</param>
        protected override void writeSessionTime(int id, DateTime time)
        {
            lock (_connection)
            {
                // Oracle binds with a colon prefix and a bare parameter name, the other providers
                // with @t, so the placeholder text and the parameter name are chosen together.
                bool oracle = _connection is OracleConnection;
                using (DbCommand command = _connection.CreateCommand())
                {
                    // Values are positional: the table's first column takes the id and the second
                    // the time. The id is an int, so formatting it into the text yields only
                    // digits.
                    command.CommandText = String.Format("INSERT INTO sessions VALUES ({0}, {1})",
                        id, oracle ? ":t" : "@t");
                    command.Parameters.Add(kSql.createParameter(_connection, oracle ? "t" : "@t", time));
                    command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Получить последнее время в архивах
        /// </summary>
        /// <returns>Последнее время (DateTime.MinValue, если нет записей)</returns>
        protected override DateTime getRecentTime()
        {
            DateTime max = DateTime.MinValue;
            lock (_connection)
            using (DbCommand command = _connection.CreateCommand())
            {
                // One command is reused and only its text changes per table. A NULL maximum means
                // an empty table and is skipped, so MinValue is returned when every table is empty
                // or the list is empty.
                foreach (String table in _tables)
                {
                    command.CommandText = "SELECT MAX(ttime) FROM " + table;
                    object obj = command.ExecuteScalar();
                    if (obj == null || obj is DBNull)
                        continue;
                    // The provider must return the column as DateTime; any other type makes this
                    // cast throw.
                    DateTime time = (DateTime)obj;
                    if (max < time)
                        max = time;
                }
            }
            return max;
        }

        /// <summary>
        /// Holds one sessions row between the query and range building.
        /// </summary>
        private class Item
        {
            public int id;
            public DateTime time;
        }
    }
}
