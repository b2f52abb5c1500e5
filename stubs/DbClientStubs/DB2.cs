// Stand-in for IBM.Data.DB2, which has no net48 package: the members kSql names. A connection refuses to open.
using DbClientStubs;

namespace IBM.Data.DB2
{
    public class DB2Connection : StubConnection
    {
        public DB2Connection() : base("DB2") { }
    }

    public class DB2Parameter : StubParameter
    {
        public DB2Parameter(string name, object value) : base(name, value) { }
    }
}
