// Stand-in for Oracle's OracleCommand: Microsoft.Data.Sqlite runs the SQL as written, with its
// parameters bound by name.
using Microsoft.Data.Sqlite;

namespace Oracle.ManagedDataAccess.Client
{
    public class OracleCommand : SqliteCommand
    {
    }
}
