// Stand-in for Oracle's OracleConnection: no Oracle server can be had, so the Data Source names a
// SQLite file, opened read-only through Microsoft.Data.Sqlite. User ID and Password are taken and
// not checked: sign-in is the Oracle server's, which is not rebuilt.
using System.Data.Common;
using Microsoft.Data.Sqlite;

namespace Oracle.ManagedDataAccess.Client
{
    public class OracleConnection : SqliteConnection
    {
        public OracleConnection(string connectionString)
            : base(ToSqlite(connectionString))
        {
        }

        public new OracleCommand CreateCommand()
        {
            return new OracleCommand { Connection = this };
        }

        private static string ToSqlite(string connectionString)
        {
            DbConnectionStringBuilder oracle = new DbConnectionStringBuilder { ConnectionString = connectionString };
            SqliteConnectionStringBuilder sqlite = new SqliteConnectionStringBuilder
            {
                DataSource = (string)oracle["Data Source"],
                Mode = SqliteOpenMode.ReadOnly
            };
            return sqlite.ToString();
        }
    }
}
