/*
 * Counts the rows of an Oracle table and turns the count into the process exit code: 1 if there
 * are rows, 0 if there are none, or a negative ReturnCode on failure. Main checks the argument
 * count and builds a RowCount, whose constructor stores the arguments and sets the static
 * tableName. GetCount then reads the password from a configuration file beside the program,
 * validates the table name and runs a COUNT(*) query. Rows whose ERROR_CODE is in the allowed list
 * are left out of the count through bound parameters.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;

using ElredorEPLibrary;
using Oracle.ManagedDataAccess.Client;

/// <summary>
/// simple program to return the number of rows in a table
/// if there is an error, returns a negative code, if there are rows, returns a 1
/// </summary>
namespace QuavoVel
{
    class RowCount
    {
        /// <summary>
        /// Both codes are negative, so they can never be mistaken for a real count, which is zero
        /// or more.
        /// </summary>
        private enum ReturnCode
        {
            ARGUMENT_MISSING = -9002,
            CANNOT_DETERMINE = -9001
        }

        private static readonly Regex validTableName = new Regex(@"^[A-Z][A-Z0-9_$#]*(\.[A-Z][A-Z0-9_$#]*)?(@[A-Z0-9_$#.]+)?$");

        private readonly List<string> allowedErrorCodes = new List<string>();

        private readonly string configurationPath = String.Empty;
        private readonly string dataSource = String.Empty;
        private readonly string login = String.Empty;
        /// <summary>
        /// This is static so Main can still print it after a failure; it stays empty if the
        /// constructor never ran.
        /// </summary>
        private static string tableName = String.Empty;

        /// <summary>
        /// see the arguments below
        /// </summary>
        /// <param name="args"></param>
        private RowCount(string[] args)
        {
            login = args[0].Trim();
            dataSource = args[1].Trim();
            // The name is uppercased before the pattern check, so lowercase input is still
            // accepted.
            tableName = args[2].Trim().ToUpper();

            // The fourth argument holds the allowed error codes; further arguments stay unused.
            // Empty entries are dropped: Oracle binds an empty string as NULL, and NOT IN with a
            // NULL would count no rows.
            if (args.Length > 3) {
                // Duplicates are skipped while the order is kept, so "E1,,E2,E1" gives E1 and E2.
                foreach (string s in args[3].Split(',', StringSplitOptions.RemoveEmptyEntries)) {
                    if (!allowedErrorCodes.Contains(s)) {
                        allowedErrorCodes.Add(s);
                    }
                }
            }

            // The configuration file is found next to the entry assembly, not in the current
            // directory.
            string configurationDirectory = new FileInfo(Assembly.GetEntryAssembly().Location).Directory.ToString();
            configurationPath = Path.Combine(configurationDirectory, "EPBatchFacility.xml");
        }

        private int GetCount()
        {
            // This starts as the failure code, so an early return on an invalid table name reports
            // CANNOT_DETERMINE.
            int ret = (int)ReturnCode.CANNOT_DETERMINE;

            ConfigurationManager configurationManager = ConfigurationManager.Instance;
            configurationManager.Initialize(configurationPath);
            string password = configurationManager.PasswordForKey(login, login);

            string connectionString = String.Format("Data Source={0};User ID={1};Password={2}", dataSource, login, password);

            // Any error up to here comes from the configuration lookup and is caught in Main, not
            // by the catch below.
            OracleConnection dbConnect = new OracleConnection(connectionString);

            try
            {
                if (!validTableName.IsMatch(tableName))
                {
                    System.Console.WriteLine("Invalid table name [" + tableName + "]");
                    return ret;
                }

                dbConnect.Open();

                OracleCommand dbCmd = dbConnect.CreateCommand();

                StringBuilder where = new StringBuilder();
                int parameterIndex = 0;
                foreach (string errorCode in allowedErrorCodes)
                {
                    if (where.Length > 0)
                    {
                        where.Append(",");
                    }

                    // Two codes produce ":code0,:code1", and each one is bound as a parameter in
                    // the same order.
                    string parameterName = "code" + parameterIndex;
                    parameterIndex++;
                    where.Append(":" + parameterName);
                    dbCmd.Parameters.Add(new OracleParameter(parameterName, errorCode));
                    System.Console.WriteLine("Errors with code [" + errorCode + "] are being ignored");
                }

                // With no allowed codes there is no WHERE clause, and every row is counted.
                string whereToSkip = where.Length > 0 ? " WHERE ERROR_CODE NOT IN (" + where.ToString() + ")" : String.Empty;

                dbCmd.CommandText = "SELECT COUNT(*) FROM " + tableName + whereToSkip;

                object result = dbCmd.ExecuteScalar();

                if (result != null)
                {
                    // A count beyond the int range makes Convert throw, and the catch turns that
                    // into CANNOT_DETERMINE.
                    ret = Convert.ToInt32(result);
                }
            }
            catch (Exception e) {
                System.Console.WriteLine(e.Message);
                ret = (int)ReturnCode.CANNOT_DETERMINE;
            }

            finally {
                dbConnect.Close();
            }

            return ret;
        }

        static int Main(string[] args) {
            int count = (int)ReturnCode.CANNOT_DETERMINE;

            // Only three arguments are required; the fourth, the allowed error codes, is optional.
            if (args.Length < 3) {
                count = (int)ReturnCode.ARGUMENT_MISSING;
            }

            else {
                try {
                    RowCount rc = new RowCount(args);
                    count = rc.GetCount();
                }
                catch(Exception e)
                {
                    System.Console.WriteLine(e.Message);
                    count = (int)ReturnCode.CANNOT_DETERMINE;
                }
            }

            string table = "[" + tableName + "]";

            // now print the result

            switch (count) {
                case (int)ReturnCode.ARGUMENT_MISSING:
                    System.Console.WriteLine("Usage: [user] [data source] [table name] [allowed error codes]");
                    break;

                case (int)ReturnCode.CANNOT_DETERMINE:
                    System.Console.WriteLine("Cannot determine row count for table " + table);
                    break;

                default:
                    System.Console.WriteLine(tableName + " row count is " + count);
                    break;

            }

            // For example, 250 rows exit with 1, 0 rows with 0, and -9001 passes through
            // unchanged.
            return count > 0 ? 1 : count;
        }
    }
}
