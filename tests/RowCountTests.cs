/*
 * Runs the built RowCount program as a separate process against a SQLite file built fresh for each
 * test, and checks its printed output and exit code. The constructor makes the database, Run
 * starts the program with the given arguments and collects what it prints, and Dispose deletes the
 * folder. Each case pins the outcome for a given set of arguments: a plain count, counts that
 * leave out listed error codes, the usage message, and the failures.
 */
using System;
using System.Diagnostics;
using System.IO;
using Microsoft.Data.Sqlite;
using Xunit;

namespace QuavoVel.Tests
{
    /// <summary>
    /// Runs the built program as a process in a temporary folder holding test.db, whose table
    /// ERRORS has the codes E1, E2, E1 and E3, and whose table EMPTY has no rows.
    /// </summary>
    public class RowCountTests : IDisposable
    {
        private readonly string folder = Directory.CreateTempSubdirectory("rowcount").FullName;

        public RowCountTests()
        {
            // Pooling is off so that disposing the connection releases test.db, letting Dispose
            // delete the folder.
            using (SqliteConnection connection = new SqliteConnection("Data Source=" + Path.Combine(folder, "test.db") + ";Pooling=False"))
            {
                connection.Open();
                SqliteCommand create = connection.CreateCommand();
                create.CommandText = "CREATE TABLE ERRORS (ERROR_CODE TEXT); CREATE TABLE EMPTY (ERROR_CODE TEXT)";
                create.ExecuteNonQuery();
                foreach (string code in new[] { "E1", "E2", "E1", "E3" })
                {
                    SqliteCommand insert = connection.CreateCommand();
                    insert.CommandText = "INSERT INTO ERRORS (ERROR_CODE) VALUES ($code)";
                    insert.Parameters.AddWithValue("$code", code);
                    insert.ExecuteNonQuery();
                }
            }
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        /// <summary>
        /// Returns the exit code and everything written to standard output; the working directory
        /// is the temporary folder, so "test.db" resolves there.
        /// </summary>
        private (int, string) Run(params string[] args)
        {
            ProcessStartInfo start = new ProcessStartInfo("dotnet") { WorkingDirectory = folder, RedirectStandardOutput = true };
            start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "RowCount.dll"));
            foreach (string arg in args)
            {
                // ArgumentList passes each argument as one item, without any quoting.
                start.ArgumentList.Add(arg);
            }
            using (Process process = Process.Start(start))
            {
                // Reading all of the output before waiting keeps a full pipe from stalling the
                // child process.
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return (process.ExitCode, output);
            }
        }

        [Fact]
        public void CountsAllRows()
        {
            (int code, string output) = Run("SCOTT", "test.db", "errors");
            // A table with rows gives exit code 1, and the name is printed in upper case, as
            // "errors" becomes ERRORS.
            Assert.Equal(1, code);
            Assert.Equal("ERRORS row count is 4", output.Trim());

            (code, output) = Run("SCOTT", "test.db", "EMPTY");
            Assert.Equal(0, code);
            Assert.Equal("EMPTY row count is 0", output.Trim());
        }

        [Fact]
        public void LeavesOutAllowedErrorCodes()
        {
            (int code, string output) = Run("SCOTT", "test.db", "ERRORS", "E1,E2,E1");
            Assert.Equal(1, code);
            // E1 is listed twice but reported once, and only the E3 row is counted: 4 rows minus
            // two E1 and one E2 leaves 1.
            Assert.Equal("Errors with code [E1] are being ignored\nErrors with code [E2] are being ignored\nERRORS row count is 1", output.Trim());

            // Arguments after the fourth stay unused.
            (code, output) = Run("SCOTT", "test.db", "ERRORS", "E1", "E3");
            Assert.Equal(1, code);
            Assert.Equal("Errors with code [E1] are being ignored\nERRORS row count is 2", output.Trim());

            // An empty entry is no code.
            (code, output) = Run("SCOTT", "test.db", "ERRORS", "E1,");
            Assert.Equal(1, code);
            Assert.Equal("Errors with code [E1] are being ignored\nERRORS row count is 2", output.Trim());
        }

        [Fact]
        public void PrintsUsageForFewerThanThreeArguments()
        {
            (int code, string output) = Run("SCOTT", "test.db");
            // The exit code is compared by its low byte: -9002 & 0xFF is 214.
            Assert.Equal(-9002 & 0xFF, code);
            Assert.Equal("Usage: [user] [data source] [table name] [allowed error codes]", output.Trim());
        }

        [Theory]
        [InlineData("SCOTT", "test.db", "1BAD", "Invalid table name [1BAD]")]
        [InlineData("SCOTT", "test.db", "MISSING", "no such table: MISSING")]
        [InlineData("SCOTT", "absent.db", "ERRORS", "unable to open database file")]
        [InlineData("ADAMS", "test.db", "ERRORS", "No password for key [ADAMS]")]
        public void CannotDetermineRowCount(string login, string dataSource, string table, string message)
        {
            (int code, string output) = Run(login, dataSource, table);
            // Same masking: -9001 & 0xFF is 215.
            Assert.Equal(-9001 & 0xFF, code);
            Assert.Contains(message, output);
            Assert.EndsWith("Cannot determine row count for table [" + table + "]", output.Trim());
            // The read-only open must fail on a missing file rather than create absent.db.
            Assert.False(File.Exists(Path.Combine(folder, "absent.db")));
        }
    }
}
