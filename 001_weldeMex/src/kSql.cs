/*
 * Static helpers that hide differences between the ADO.NET providers for DB2, Firebird, SQL
 * Server, MySQL, Oracle and PostgreSQL. Callers create a connection from a SqlServer value and
 * take column type names from here when building DDL. They then pass connections or commands,
 * often typed as Object, to helpers that pick a branch by runtime type with is/as checks to create
 * parameters, run statements or dispose objects. The database-level exists and drop operations are
 * per-provider overloads that lock the connection object while their command runs. The provider
 * branches differ from helper to helper, so a caller on a given server must use the helpers that
 * name its provider types.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using MySql.Data.MySqlClient;
using NpgsqlTypes;
using Npgsql;
using FirebirdSql.Data;
using FirebirdSql.Data.FirebirdClient;
using Oracle.DataAccess.Client;
using IBM.Data.DB2;

namespace weldeMex
{
    public class kSql
    {
        /// <summary>
        /// Returns a new, closed connection with no connection string; the caller sets
        /// ConnectionString and opens it. An enum value outside the six cases throws a plain
        /// Exception.
        /// </summary>
        public static DbConnection CreateConnection(SqlServer server)
        {
            switch (server)
            {
                case SqlServer.DB2: return new DB2Connection();
	            case SqlServer.Firebird: return new FbConnection();
                case SqlServer.Microsoft_SQL_Server: return new SqlConnection();
                case SqlServer.MySql: return new MySqlConnection(); 
	            case SqlServer.Oracle: return new OracleConnection();
                case SqlServer.PostgreSql: return new NpgsqlConnection();
                default: throw new Exception();
            }
        }

        /// <summary>
        /// Picks the parameter class from the connection's runtime type and uses the name exactly
        /// as given. A null connection or any other provider matches no branch and throws.
        /// </summary>
        public static DbParameter createParameter(DbConnection connection, string name, Object value)
        {
            if (connection is DB2Connection)                        { return new DB2Parameter(name, value); }
            else if (connection is FbConnection)                    { return new FbParameter(name, value); }
            else if (connection is MySqlConnection)                 { return new MySqlParameter(name, value); }
            else if (connection is OracleConnection)                { return new OracleParameter(name, value); }
            else if (connection is NpgsqlConnection)                { return new NpgsqlParameter(name, value); }
            else if (connection is SqlConnection)                   { return new SqlParameter(name, value); }

            else    throw new Exception();
        }
        
        /// <summary>
        /// SQL Server and MySQL use DATETIME; DB2, Firebird, Oracle and PostgreSQL fall through to
        /// TIMESTAMP.
        /// </summary>
        public static String DateTimeTypeName(SqlServer server)
        {
            switch (server)
            {
                case SqlServer.Microsoft_SQL_Server:
                case SqlServer.MySql:
                    return "DATETIME";
            }
            return "TIMESTAMP";
        }

        /// <summary>
        /// DB2, Firebird and Oracle take the BLOB default. MySQL MEDIUMBLOB holds up to 16,777,215
        /// bytes.
        /// </summary>
        public static String BlobTypeName(SqlServer server)
        {
            switch (server)
            {
                case SqlServer.MySql: return "MEDIUMBLOB";
                case SqlServer.PostgreSql: return "BYTEA";
                case SqlServer.Microsoft_SQL_Server: return "IMAGE";
                default: return "BLOB";
            }
        }

        /// <summary>
        /// Brackets the name and doubles every closing bracket, so a]b becomes [a]]b]; null becomes
        /// [].
        /// </summary>
        private static String quoteSqlServerName(String name)
        {
            return "[" + (name ?? "").Replace("]", "]]") + "]";
        }

        /// <summary>
        /// Backticks the name and doubles every backtick, so my`db becomes `my``db`; null becomes
        /// ``.
        /// </summary>
        private static String quoteMySqlName(String name)
        {
            return "`" + (name ?? "").Replace("`", "``") + "`";
        }

        /// <summary>
        /// Probes existence by issuing USE: success returns true, and any exception, including one
        /// from a closed or broken connection, returns false. On success the connection's current
        /// database has been switched to dbName.
        /// </summary>
        public static bool dbExists(SqlConnection con, string dbName)
        {
            try
            {
                lock (con)
                {
                    using (SqlCommand cmd = con.CreateCommand())
                    {
                        cmd.CommandText = "USE " + quoteSqlServerName(dbName);
                        cmd.ExecuteNonQuery();
                        return true;
                    }
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Same probe as the SQL Server overload, with MySQL quoting; USE also changes the
        /// session's default database when it succeeds.
        /// </summary>
        public static bool dbExists(MySqlConnection con, string dbName)
        {
            try
            {
                lock (con)
                {
                    using (MySqlCommand cmd = con.CreateCommand())
                    {
                        cmd.CommandText = "USE " + quoteMySqlName(dbName);
                        cmd.ExecuteNonQuery();
                        return true;
                    }
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Unlike dbExists, errors from DROP DATABASE are not caught and reach the caller.
        /// </summary>
        public static void dropDb(SqlConnection con, string dbName)
        {
            lock (con)
            {
                using (SqlCommand cmd = con.CreateCommand())
                {
                    cmd.CommandText = "DROP DATABASE " + quoteSqlServerName(dbName);
                    cmd.ExecuteNonQuery();
                }
            }
        }

        public static void dropDb(MySqlConnection con, string dbName)
        {
            lock (con)
            {
                using (MySqlCommand cmd = con.CreateCommand())
                {
                    cmd.CommandText = "DROP DATABASE " + quoteMySqlName(dbName);
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// The name is placed in the statement unquoted, so PostgreSQL applies its unquoted
        /// identifier rules and folds it to lower case.
        /// </summary>
        public static void dropDb(NpgsqlConnection con, string dbName)
        {
            lock (con)
            {
                using (NpgsqlCommand cmd = con.CreateCommand())
                {
                    cmd.CommandText = "DROP DATABASE " + dbName;
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Firebird's DROP DATABASE takes no name; it removes the database this connection is
        /// attached to.
        /// </summary>
        public static void dropDb(FbConnection con, string dbName)
        {
            lock (con)
            {
                using (FbCommand cmd = con.CreateCommand())
                {
                    cmd.CommandText = "DROP DATABASE";
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Builds an input parameter with an explicit provider type, unlike createParameter, which
        /// lets the provider infer the type from the value. The typed helpers cover SQL Server,
        /// MySQL, PostgreSQL, Firebird and Oracle.
        /// </summary>
        public static SqlParameter createParam(String name, SqlDbType type, Object value)
        {
            return new SqlParameter(name, type) { Direction = ParameterDirection.Input, Value = value };
        }

        public static MySqlParameter createMySqlParam(String name, MySqlDbType type, Object value)
        {
            return new MySqlParameter(name, type) { Direction = ParameterDirection.Input, Value = value };
        }

        public static NpgsqlParameter createPostgreSqlParam(String name, NpgsqlDbType type, Object value)
        {
            return new NpgsqlParameter(name, type) { Direction = ParameterDirection.Input, Value = value };
        }

        public static FbParameter createFirebirdParam(String name, FbDbType type, Object value)
        {
            return new FbParameter(name, type) { Direction = ParameterDirection.Input, Value = value };
        }

        public static OracleParameter createOracleParam(String name, OracleDbType type, Object value)
        {
            return new OracleParameter(name, type) { Direction = ParameterDirection.Input, Value = value };
        }

        /// <summary>
        /// Takes Object so callers holding commands or readers of an unknown provider can release
        /// them; null is ignored. Commands and readers of SQL Server, MySQL, PostgreSQL and
        /// Firebird are disposed, and any other type is left as it is.
        /// </summary>
        public static void dispose(Object obj)
        {
            if (obj != null)
            {
                if (obj is SqlCommand) { (obj as SqlCommand).Dispose(); }
                else if (obj is MySqlCommand) { (obj as MySqlCommand).Dispose(); }
                else if (obj is NpgsqlCommand) { (obj as NpgsqlCommand).Dispose(); }
                else if (obj is FbCommand) { (obj as FbCommand).Dispose(); }
                else if (obj is SqlDataReader) { (obj as SqlDataReader).Dispose(); }
                else if (obj is MySqlDataReader) { (obj as MySqlDataReader).Dispose(); }
                else if (obj is NpgsqlDataReader) { (obj as NpgsqlDataReader).Dispose(); }
                else if (obj is FbDataReader) { (obj as FbDataReader).Dispose(); }
            }
        }

        /// <summary>
        /// Overwrites the command's CommandText and executes it; parameters already attached to the
        /// command stay and are sent with the new text. A null or unmatched command does nothing
        /// and raises no error.
        /// </summary>
        public static void executeNonQuery(String query, Object cmd)
        {
            SqlCommand sqlCmd = cmd as SqlCommand;
            if (sqlCmd != null)
            {
                sqlCmd.CommandText = query;
                sqlCmd.ExecuteNonQuery();
            }
            else
            {
                MySqlCommand mySqlCmd = cmd as MySqlCommand;
                if (mySqlCmd != null)
                {
                    mySqlCmd.CommandText = query;
                    mySqlCmd.ExecuteNonQuery();
                }
                else
                {
                    NpgsqlCommand ngsqlCmd = cmd as NpgsqlCommand;
                    if (ngsqlCmd != null)
                    {
                        ngsqlCmd.CommandText = query;
                        ngsqlCmd.ExecuteNonQuery();
                    }
                    else
                    {
                        FbCommand fbCmd = cmd as FbCommand;
                        if (fbCmd != null)
                        {
                            fbCmd.CommandText = query;
                            fbCmd.ExecuteNonQuery();
                        }
                        else
                        {
                            OracleCommand oraCmd = cmd as OracleCommand;
                            if (oraCmd != null)
                            {
                                oraCmd.CommandText = query;
                                oraCmd.ExecuteNonQuery();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the first column of the first row as the provider reports it, where ADO.NET
        /// gives null for an empty result and DBNull for a NULL value. This method also returns
        /// null when cmd is null or of no listed type, so null alone does not tell these cases
        /// apart.
        /// </summary>
        public static Object executeScalar(String query, Object cmd)
        {
            SqlCommand sqlCmd = cmd as SqlCommand;
            if (sqlCmd != null)
            {
                sqlCmd.CommandText = query;
                return sqlCmd.ExecuteScalar();
            }
            
            MySqlCommand mySqlCmd = cmd as MySqlCommand;
            if (mySqlCmd != null)
            {
                mySqlCmd.CommandText = query;
                return mySqlCmd.ExecuteScalar();
            }
            
            NpgsqlCommand ngsqlCmd = cmd as NpgsqlCommand;
            if (ngsqlCmd != null)
            {
                ngsqlCmd.CommandText = query;
                return ngsqlCmd.ExecuteScalar();
            }
            
            FbCommand fbCmd = cmd as FbCommand;
            if (fbCmd != null)
            {
                fbCmd.CommandText = query;
                return fbCmd.ExecuteScalar();
            }

            OracleCommand oraCmd = cmd as OracleCommand;
            if (oraCmd != null)
            {
                oraCmd.CommandText = query;
                return oraCmd.ExecuteScalar();
            }
            
            return null;
        }

        /// <summary>
        /// Returns the provider's open reader typed as Object, or null for a null or unmatched
        /// command. The caller owns the reader and must close it, for example through dispose,
        /// before reusing the connection, since SqlClient without MARS allows only one open reader
        /// per connection.
        /// </summary>
        public static Object executeReader(String query, Object cmd)
        {
            SqlCommand sqlCmd = cmd as SqlCommand;
            if (sqlCmd != null)
            {
                sqlCmd.CommandText = query;
                return sqlCmd.ExecuteReader();
            }
            else
            {
                MySqlCommand mySqlCmd = cmd as MySqlCommand;
                if (mySqlCmd != null)
                {
                    mySqlCmd.CommandText = query;
                    return mySqlCmd.ExecuteReader();
                }
                else
                {
                    NpgsqlCommand ngsqlCmd = cmd as NpgsqlCommand;
                    if (ngsqlCmd != null)
                    {
                        ngsqlCmd.CommandText = query;
                        return ngsqlCmd.ExecuteReader();
                    }
                    else
                    {
                        FbCommand fbCmd = cmd as FbCommand;
                        if (fbCmd != null)
                        {
                            fbCmd.CommandText = query;
                            return fbCmd.ExecuteReader();
                        }
                        else
                        {
                            OracleCommand oraCmd = cmd as OracleCommand;
                            if (oraCmd != null)
                            {
                                oraCmd.CommandText = query;
                                return oraCmd.ExecuteReader();
                            }
                        }
                    }
                }
            }
            return null;
        }
    }
}
