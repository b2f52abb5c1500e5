// Stand-in for Oracle.DataAccess.Client (ODP.NET), which has no net48 package: the members kSql and
// SqlWorkSessions name. A connection refuses to open.
using System.Data.Common;
using DbClientStubs;

namespace Oracle.DataAccess.Client
{
    public enum OracleDbType { }

    public class OracleConnection : StubConnection
    {
        public OracleConnection() : base("Oracle") { }
    }

    public abstract class OracleCommand : DbCommand { }

    public class OracleParameter : StubParameter
    {
        public OracleParameter(string name, object value) : base(name, value) { }
        public OracleParameter(string name, OracleDbType type) : base(name, null) { }
    }
}
