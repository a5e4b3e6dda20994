/*
 * Runs the AddUpdateScript program against company databases on the local PostgreSQL server. Each
 * database is first rebuilt by the stubs/company-db.sh shell script. The program's private static
 * Main and PreprocessSqlScript are then called by reflection, with the console output captured.
 * Afterwards the result is read back through plain Npgsql queries. A test must call CreateCompany
 * before RunMain, because Main only connects to a database that already exists.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using Npgsql;
using Xunit;

namespace AddUpdateScript.Tests
{
    /// <summary>
    /// Runs the program's Main against company databases on this machine's PostgreSQL.
    /// </summary>
    public class ProgramTests
    {
        #region Methods

        private static string ConnectionString(string database)
        {
            // These keys are the ones the PmxDbConnection constructor reads, and ServerType must
            // parse as an SboServerType. Query connects with the same host and credentials.
            return "Server=localhost;CompanyDB=" + database + ";DbUserName=sa;DbPassword=sbo;ServerType=MSSQL2008";
        }

        /// <summary>
        /// Makes the company database anew with stubs/company-db.sh.
        /// </summary>
        private static string CreateCompany(string database)
        {
            DirectoryInfo dir = new DirectoryInfo(AppContext.BaseDirectory);

            // Walks up from the build output folder to the first folder that holds the script. If
            // no folder holds it, the walk reaches the root, where Parent is null and the next
            // check throws.
            while (!File.Exists(Path.Combine(dir.FullName, "stubs", "company-db.sh")))
            {
                dir = dir.Parent;
            }

            using (Process process = Process.Start("bash", new[] { Path.Combine(dir.FullName, "stubs", "company-db.sh"), database }))
            {
                process.WaitForExit();
                // A non-zero exit fails the test here, before Main ever runs.
                Assert.Equal(0, process.ExitCode);
            }

            return ConnectionString(database);
        }

        /// <summary>
        /// Runs Main with the connection string and returns what it wrote on the console.
        /// </summary>
        private static string RunMain(string connectionString)
        {
            TextWriter console = Console.Out;
            StringWriter output = new StringWriter();
            // Main's console writes go into this StringWriter. The finally block puts the real
            // console back even when Invoke throws a TargetInvocationException wrapping Main's own
            // exception.
            Console.SetOut(output);

            try
            {
                Type.GetType("AddUpdateScript.Program, AddUpdateScript")
                    .GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static)
                    .Invoke(null, new object[] { new[] { connectionString } });
            }
            finally
            {
                Console.SetOut(console);
            }

            return output.ToString();
        }

        /// <summary>
        /// The query's rows, one a line, with their values separated by |.
        /// </summary>
        private static string Query(string database, string sql)
        {
            using (NpgsqlConnection conn = new NpgsqlConnection("Host=localhost;Database=" + database + ";Username=sa;Password=sbo"))
            {
                conn.Open();

                using (NpgsqlDataReader reader = new NpgsqlCommand(sql, conn).ExecuteReader())
                {
                    string rows = "";

                    while (reader.Read())
                    {
                        // string.Join calls ToString on each value, so booleans read True or
                        // False, and a NULL comes out empty because DBNull's text is empty.
                        rows += string.Join("|", Enumerable.Range(0, reader.FieldCount).Select(reader.GetValue)) + "\n";
                    }

                    return rows;
                }
            }
        }

        #endregion

        [Fact]
        public void RegistersTheProductionLineTableAndObjectOnce()
        {
            string connectionString = CreateCompany("AddUpdateScriptTest");

            Assert.EndsWith("Done ..." + Environment.NewLine, RunMain(connectionString));
            // The second run must also succeed, and the single-row expectations below show that it
            // adds no duplicate registration.
            Assert.EndsWith("Done ..." + Environment.NewLine, RunMain(connectionString));

            // Code is NOT NULL because it is the primary key; Name allows nulls.
            Assert.Equal("Code|text|NO\nName|text|YES\n", Query("AddUpdateScriptTest",
                "SELECT column_name, data_type, is_nullable FROM information_schema.columns WHERE table_name = '@PMX_BN_PRLI' ORDER BY 1"));
            Assert.Equal("Code\n", Query("AddUpdateScriptTest",
                "SELECT column_name FROM information_schema.key_column_usage WHERE table_name = '@PMX_BN_PRLI'"));
            Assert.Equal("PMX_BN_PRLI|Butternut production line table|MasterData\n", Query("AddUpdateScriptTest", "SELECT * FROM user_table"));
            // The columns are code, name, table_name, object_type, can_find and
            // can_create_default_form; the two flags read True.
            Assert.Equal("PMX_BN_PRLI|Butternut production line table|PMX_BN_PRLI|MasterData|True|True\n", Query("AddUpdateScriptTest", "SELECT * FROM user_object"));
            Assert.Equal("PMX_BN_PRLI|Code|True\nPMX_BN_PRLI|Name|True\n", Query("AddUpdateScriptTest", "SELECT * FROM user_object_field ORDER BY 2"));
        }

        [Fact]
        public void KeepsOnlyTheMssqlPartOfAViewScriptOnMssql()
        {
            object script = Type.GetType("AddUpdateScript.Program, AddUpdateScript")
                .GetMethod("PreprocessSqlScript", BindingFlags.NonPublic | BindingFlags.Static)
                .Invoke(null, new object[] { "SELECT ISNULL(@Code, '')--<?DB:MSSQL FROM A--?>--<?DB:HANA FROM DUMMY--?>",
                    new Fensanix.Foundation.Data.Sbo.PmxDbConnection(ConnectionString("AddUpdateScriptTest")) });

            // With ServerType MSSQL2008, the MSSQL block keeps its text without its markers, and
            // the HANA block is dropped whole. The PmxDbConnection constructor does not open the
            // connection.
            Assert.Equal("SELECT ISNULL(@Code, '') FROM A", script);
        }

        [Fact]
        public void LogsTheErrorWhenTheCompanyDatabaseIsMissing()
        {
            // No CreateCompany call here, so the database does not exist, and Npgsql's message
            // names it in quotes.
            string output = RunMain(ConnectionString("AddUpdateScriptMissing"));

            Assert.Contains("ERROR", output);
            Assert.Contains("\"AddUpdateScriptMissing\" does not exist", output);
            Assert.DoesNotContain("Done ...", output);
        }

        [Fact]
        public void KeepsNoRegistrationWhenTheObjectFails()
        {
            string connectionString = CreateCompany("AddUpdateScriptRollbackTest");
            // Dropping user_object makes the object registration fail after the table registration
            // has run. Since PmxDbConnection enlists in the ambient transaction scope, the empty
            // user_table and the missing SQL table show that the earlier work was rolled back.
            Query("AddUpdateScriptRollbackTest", "DROP TABLE user_object CASCADE");

            string output = RunMain(connectionString);

            Assert.Contains("ERROR", output);
            Assert.DoesNotContain("Done ...", output);
            Assert.Equal("", Query("AddUpdateScriptRollbackTest", "SELECT * FROM user_table"));
            Assert.Equal("0\n", Query("AddUpdateScriptRollbackTest", "SELECT count(*) FROM information_schema.tables WHERE table_name = '@PMX_BN_PRLI'"));
        }
    }
}
