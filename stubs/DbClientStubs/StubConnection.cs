// Stand-in: shared base of the Oracle and DB2 client stand-ins in stubs/. Neither client has a net48 package,
// so a connection to those servers is refused with a clear message; nothing else is emulated.
using System;
using System.Data;
using System.Data.Common;

namespace DbClientStubs
{
    public abstract class StubConnection : DbConnection
    {
        readonly string _server;
        string _connectionString = "";

        protected StubConnection(string server) { _server = server; }

        public override string ConnectionString { get { return _connectionString; } set { _connectionString = value ?? ""; } }
        public override string Database { get { return ""; } }
        public override string DataSource { get { return ""; } }
        public override string ServerVersion { get { return ""; } }
        public override ConnectionState State { get { return ConnectionState.Closed; } }
        /// <summary>
        /// Open, CreateCommand, BeginTransaction and ChangeDatabase all throw NotSupportedException
        /// naming the server, unlike the real Oracle and DB2 client connections, and State always
        /// reports Closed.
        /// </summary>
        public override void ChangeDatabase(string databaseName) { throw refuse(); }
        public override void Close() { }
        public override void Open() { throw refuse(); }
        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel) { throw refuse(); }
        protected override DbCommand CreateDbCommand() { throw refuse(); }

        Exception refuse()
        {
            return new NotSupportedException(_server + ": клиент этого сервера БД недоступен в этой сборке (stubs/DbClientStubs)");
        }
    }

    public class StubParameter : DbParameter
    {
        public StubParameter(string name, object value) { ParameterName = name; Value = value; }

        public override DbType DbType { get; set; }
        public override ParameterDirection Direction { get; set; }
        public override bool IsNullable { get; set; }
        public override string ParameterName { get; set; }
        public override int Size { get; set; }
        public override string SourceColumn { get; set; }
        public override bool SourceColumnNullMapping { get; set; }
        public override DataRowVersion SourceVersion { get; set; }
        public override object Value { get; set; }
        public override void ResetDbType() { }
    }
}
