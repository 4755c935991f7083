// Stand-in for Oracle's OracleParameter: a Microsoft.Data.Sqlite parameter, which binds a name such
// as code0 to the placeholder :code0.
using Microsoft.Data.Sqlite;

namespace Oracle.ManagedDataAccess.Client
{
    public class OracleParameter : SqliteParameter
    {
        public OracleParameter(string name, object value)
            : base(name, value)
        {
        }
    }
}
