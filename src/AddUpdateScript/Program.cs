/*
 * Console tool that sets up database objects. Main takes an optional connection string argument.
 * Execute then opens a connection inside a transaction scope and registers the user-defined table
 * and then the user-defined object for PmxProductionLineBN, completing the scope only if both
 * calls return. A second scope creates a PmxDbConnectionHana but only prints progress lines. The
 * private helpers add or update extensions, workflow scripts and report types by loading an
 * existing record or creating a new one, and run SQL scripts read from resources embedded in the
 * assembly that contains SboCommands; view scripts first pass through PreprocessSqlScript, which
 * picks database-specific blocks and rewrites syntax for HANA.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Data.SqlClient;
using System.Transactions;
using Fensanix.Foundation.Data.DatabaseDatatypes;
using Fensanix.Foundation.Data.Sbo;
using Fensanix.Foundation.Data.Sbo.BusinessObjects;
using Fensanix.Foundation.Data.Sbo.Enums;
using Fensanix.Foundation.Diagnostics;
using Fensanix.Foundation.Data.Sbo.Providers;
using Fensanix.Sbo.Logex.Data.Providers;
using Fensanix.Foundation.Reflection;
using Fensanix.Foundation.Data.Sbo.BusinessObjects.Definitions;
using Fensanix.Foundation.Data.Sbo.Providers.Generics;
using Fensanix.Foundation.Resources;
using Fensanix.Foundation.Data.Sbo.Utilities;
using Fensanix.Sbo.Logex.Data.BusinessObjects;
using Fensanix.Foundation.Data.Sbo.Attributes;
using Fensanix.Sbo.Logex.Data.Providers.Common;
using Fensanix.Sbo.Logex.Data.Providers.UDO;
using Fensanix.Sbo.Logex.Butternut;
using Fensanix.Sbo.Logex.Butternut.BusinessObjects;

namespace AddUpdateScript
{
    class Program
    {
        #region Data

        /// <summary>
        /// Default connection settings; Main replaces them with the first command-line argument
        /// when one is given, before Execute reads this field.
        /// </summary>
        private static string s_connectionString = @"Server=dbserver.example;CompanyDB=SBODemo_US_64;ExtraDb=PMX_SBODemo_US_64;UseTrusted=False;DbUserName=sa;DbPassword=<db-password>;UserName=manager;Password=<password>;Pooling=True;MinPoolSize=2;MaxPoolSize=10;ServerType=MSSQL2008;DBCultureInfo=en-US;LicenseServer=localhost:30000";

        /// <summary>
        /// Logger named for Program: in a static field initializer GetCurrentMethod returns the
        /// type initializer, whose declaring type is Program.
        /// </summary>
        private static readonly ILog s_log = LogProvider.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #endregion

        static void Main(string[] args)
        {
            try
            {
                LogProvider.SetConsoleAppender("WARN");

                // The connection string can be given as the first argument.
                if (args.Length > 0)
                {
                    s_connectionString = args[0];
                }

                Execute();
            }
            catch (Exception ex)
            {
                // Any exception from Execute is logged with an empty message and not rethrown, so
                // the process still reaches the debugger pause and returns normally.
                s_log.Error("", ex);
            }

            // The pause happens only under a debugger, so the console output stays visible before
            // the window closes.
            if (System.Diagnostics.Debugger.IsAttached)
            {
                Console.WriteLine("Press <Enter>");
                Console.ReadLine();
            }
        }

        private static void Execute()
        {
            #region SboConnection
            // Work in this scope commits only if Complete runs; an exception from any registration
            // call skips it, and disposing the scope then rolls the transaction back.
            using (TransactionScope scope = PmxDbConnection.GetNewTransactionScope())
            {
                using (SboConnection conn = new SboConnection(s_connectionString))
                {
                    conn.Open();

                    Console.WriteLine("Connection is open to database");
                    PmxDbVersionUpdaterProvider dbVersionUpdaterProvider = new PmxDbVersionUpdaterProvider(conn);

                    //table must be created before UDFs
                    dbVersionUpdaterProvider.AddUpdateUserDefinedTable(typeof(PmxProductionLineBN));
                    dbVersionUpdaterProvider.AddUpdateUserDefinedObject(typeof(PmxProductionLineBN));

                    Console.WriteLine("Creating UDFs");
                }
                // Called after the connection is disposed, so the transaction is marked to commit
                // only once every step inside has finished without throwing.
                scope.Complete();
            }
            #endregion

            #region PmxDbConnectionHana
            using (TransactionScope scope = PmxDbConnection.GetNewTransactionScope())
            {
                // This connection is not opened in this block; the block only writes progress
                // lines before the scope completes.
                using (PmxDbConnectionHana pmxConn = new PmxDbConnectionHana(s_connectionString))
                {
                    Console.WriteLine("Connection is open to database");

                    Console.WriteLine("Creating Tables");

                    Console.WriteLine("Creating Views");

                    Console.WriteLine("Creating Extensions");
                }
                scope.Complete();

                Console.WriteLine("Done ...");
            }
            #endregion
        }

        #region Methods

        /// <summary>
        /// Loads the extension by code, or creates a new one and gives it the code when none
        /// exists. Name, extension type code and the type's name with its assembly are written in
        /// both cases, and the record is then added or updated to match.
        /// </summary>
        private static void AddUpdateExtension(string code, string name, Type type, string extensionTypeCode, PmxDbConnectionSql conn)
        {
            PmxExtensionProvider prov = new PmxExtensionProvider(conn);
            PmxExtension ext = null;

            try
            {
                bool isNew = false;
                //load existing extension if exists
                ext = prov.GetBO(code);

                if (ext == null)
                {
                    isNew = true;
                    ext = prov.GetNewBO();
                    ext.Code = code;
                }

                ext.Name = name;
                ext.ExtensionTypeCode = extensionTypeCode;
                ext.Type = ReflectionHelper.GetTypeAndAssemblyName(type);

                //update or add
                if (isNew)
                {
                    prov.AddBO(ext);
                }
                else
                {
                    prov.UpdateBO(ext, false, false);
                }
            }
            finally
            {
                // The null check covers a throw from GetBO or GetNewBO before ext is assigned; the
                // business object is disposed whether saving succeeded or not.
                ext?.Dispose();
            }
        }

        /// <summary>
        /// Looks up a workflow by name. With none, a new script with that name is added first; with
        /// a workflow whose ObjType is PMX_WFSC, the script is loaded by its internal key. A
        /// workflow of any other type with that name leaves wfScript null, so nothing is updated.
        /// </summary>
        private static void AddUpdateWorkflowScript(string executionType, string name, string sourceFilePath, PmxDbConnectionSql sqlConn)
        {
            PmxWorkflowProvider wfProvider = new PmxWorkflowProvider(sqlConn);
            PmxWorkflow wf = wfProvider.GetWorkflowByName(name);

            PmxWorkflowScriptProvider wfScriptProvider = new PmxWorkflowScriptProvider(sqlConn);
            PmxWorkflowScript wfScript = null;

            if (wf == null)
            {
                wfScript = wfScriptProvider.GetNewBO();
                wfScript.Name = name;

                wfScriptProvider.AddBO(wfScript);
            }
            else if (wf.ObjType == "PMX_WFSC")
            {
                wfScript = wfScriptProvider.GetBO(wf.InternalKey);
            }

            if (wfScript != null)
            {
                // Both branches share this step, which sets the execution type before the source
                // file is read and compiled into the stored script.
                wfScript.ExecutionType = executionType;
                wfScriptProvider.UpdateSourceFromFileAndCompile(wfScript, sourceFilePath, sqlConn);
            }
        }

        /// <summary>
        /// The script name is appended to the resource prefix as given, so the caller must include
        /// the .sql extension, unlike RunTableOrViewSqlScript.
        /// </summary>
        private static void RunTableSqlScript(string tableScript, PmxDbConnection conn)
        {
            string content = ResourceHelper.ReadResourceContentAsString(Assembly.GetAssembly(typeof(SboCommands)), "Fensanix.Sbo.Logex.Butternut.Scripts.Tables." + tableScript);
            SboRecordsetHelper.RunSqlScript(s_log, content, conn);
        }

        private static void RunTableOrViewSqlScript(string tableOrViewName, PmxDbConnection conn, bool isView)
        {
            Console.WriteLine("Add" + (isView ? " view " : " table ") + tableOrViewName);
            // Example: PMX_V with isView true reads resource
            // Fensanix.Sbo.Logex.Butternut.Scripts.Views.PMX_V.sql. Unlike RunViewSqlScript, the
            // text runs without PreprocessSqlScript, so database tags and HANA rewrites are not
            // applied.
            string content = ResourceHelper.ReadResourceContentAsString(Assembly.GetAssembly(typeof(SboCommands)), "Fensanix.Sbo.Logex.Butternut.Scripts." + (isView ? "Views." : "Tables.") + tableOrViewName + ".sql");
            SboRecordsetHelper.RunSqlScript(s_log, content, conn);
        }
        
        /// <summary>
        /// View scripts pass through PreprocessSqlScript so database tags apply, and the HANA rewrites on HANA.
        /// </summary>
        private static void RunViewSqlScript(string viewScript, PmxDbConnection conn)
        {
            string content = PreprocessSqlScript(ResourceHelper.ReadResourceContentAsString(Assembly.GetAssembly(typeof(SboCommands)), "Fensanix.Sbo.Logex.Butternut.Scripts.Views." + viewScript), conn);
            // The text is logged at debug level before it runs, showing the script after tag
            // selection and rewrites.
            s_log.DebugFormat("content: {0}", content);
            SboRecordsetHelper.RunSqlScript(s_log, content, conn);
        }

        private static void AddUpdateUserFieldsNotInTransaction(SboConnection conn, params Type[] types)
        {
            new SboUserFieldMDProvider(conn).AddUpdateUserFields(types);
        }

        /// <summary>
        /// Follows the same load-or-create pattern as AddUpdateExtension, but Code is written in
        /// both cases and Locked is always set to true, so every run leaves the report type locked.
        /// </summary>
        private static void AddUpdateReportType(SboConnection conn, string code, string name)
        {
            PmxReportType rt = null;

            try
            {
                //add or update Fensanix report type
                PmxReportTypeProvider rtProv = new PmxReportTypeProvider(conn);
                rt = rtProv.GetBO(code);

                bool isNew;

                if (rt == null)
                {
                    rt = rtProv.GetNewBO();
                    isNew = true;
                }
                else
                {
                    isNew = false;
                }

                rt.Name = name;
                rt.Code = code;
                rt.Locked = true;

                //update or add
                if (isNew)
                {
                    rtProv.AddBO(rt);
                }
                else
                {
                    rtProv.UpdateBO(rt, false, false);
                }
            }
            finally
            {
                if (rt != null)
                {
                    rt.Dispose();
                }
            }
        }

        /// <summary>
        /// Runs a stored procedure script from the embedded resources.
        /// </summary>
        /// <param name="spScript">Stored procedure script file name</param>
        /// <param name="conn">SQL connection for running the stored procedure</param>
        private static void RunStoredProcedureSqlScript(string spScript, PmxDbConnection conn)
        {
            // As with the table helper, spScript must carry its own extension because it is
            // appended to the prefix unchanged.
            string content = ResourceHelper.ReadResourceContentAsString(Assembly.GetAssembly(typeof(SboCommands)), "Fensanix.Sbo.Logex.Butternut.Scripts.StoredProcedures." + spScript);
            SboRecordsetHelper.RunSqlScript(s_log, content, conn);
        }

        /// <summary>
        /// Adapts script text to the connection's server type in three passes. On HANA, the
        /// {DB-SCHEMA} placeholder first becomes the quoted schema name. Then each block between
        /// --&lt;?DB:TYPE and --?&gt; is kept without its tags when TYPE matches, or dropped whole
        /// otherwise. Last, on HANA only, ISNULL( becomes IFNULL( and @ parameters get a p_ prefix.
        /// Every server type other than HANADB counts as MSSQL, which leaves {DB-SCHEMA} untouched.
        /// </summary>
        private static string PreprocessSqlScript(string query, PmxDbConnection conn)
        {
            const string BEGIN_DB_TAG = "--<?DB:";
            const string END_DB_TAG = "--?>";

            string serverType;

            switch (conn.ConnectionStringObject.ServerType)
            {
                case SboServerType.HANADB:
                    serverType = "HANA";
                    query = query.Replace("{DB-SCHEMA}", "\"" + conn.ConnectionStringObject.CompanyDBSchema.SchemaName + "\"");
                    break;

                default:
                    serverType = "MSSQL";
                    break;
            }

            //process tags, that select which part of the script to use based on teh DB type
            int begin = query.IndexOf(BEGIN_DB_TAG);
            int end;

            while (begin >= 0)
            {
                // The end tag is searched from the begin tag, so it pairs with the first --?>
                // after it; a begin tag with no end tag stops processing and leaves the rest of
                // the text as it is.
                end = query.IndexOf(END_DB_TAG, begin);

                if (end < 0)
                {
                    break;
                }

                //check if the tags content is chosen
                if (query.Substring(begin + BEGIN_DB_TAG.Length, serverType.Length) == serverType)
                {
                    //remove begin and end tags
                    query = query.Substring(0, begin) + query.Substring(begin + BEGIN_DB_TAG.Length + serverType.Length, end - begin - BEGIN_DB_TAG.Length - serverType.Length) + query.Substring(end + END_DB_TAG.Length);
                    end -= BEGIN_DB_TAG.Length + serverType.Length + END_DB_TAG.Length;
                }
                else
                {
                    //remove whole tag part
                    query = query.Substring(0, begin) + query.Substring(end + END_DB_TAG.Length);
                    // Example on MSSQL: A--<?DB:HANA x--?>B becomes AB, and the search resumes at
                    // the removal point, so a block directly following is still found.
                    end = begin;
                }

                begin = query.IndexOf(BEGIN_DB_TAG, end); //we must not search from the beginning, because it could result in an infinite loop
            }

            // The rewrites below run after tag selection, so they apply only to text that survived
            // it.
            if (serverType == "HANA")
            {
                //HANA specific replacements

                //replace ISNULL function with IFNULL, be preserving the correct brackets
                int isnull = query.IndexOf("ISNULL(", StringComparison.OrdinalIgnoreCase);

                // Example: isnull(a, 0) becomes IFNULL(a, 0); the match ignores case but the
                // replacement is upper case, and the arguments and brackets stay as they were. The
                // search resumes after the opening bracket, so nested calls are converted too.
                while (isnull >= 0)
                {
                    int contentBegin = isnull + "ISNULL(".Length;
                    query = query.Substring(0, isnull) + "IFNULL(" + query.Substring(contentBegin);

                    isnull = query.IndexOf("ISNULL(", contentBegin, StringComparison.OrdinalIgnoreCase);
                }

                //replace the @ of parameter names with the p_ prefix
                int paramBegin = query.IndexOf("@");

                //process parameters
                while (paramBegin >= 0)
                {
                    //only replace when there is no quote before @ and a letter follows it
                    if (query[paramBegin - 1] != '"'
                        && char.IsLetter(query[paramBegin + 1]))
                    {
                        // Example: WHERE Code = @Code becomes WHERE Code = p_Code, while an @
                        // right after a double quote, as in "@x", and @@ROWCOUNT stay unchanged.
                        query = query.Substring(0, paramBegin) + "p_" + query.Substring(paramBegin + 1);
                    }

                    // Skipping two characters steps past the inserted p_, or past the character
                    // already checked after an unreplaced @; this is why the second @ of
                    // @@ROWCOUNT is never examined.
                    paramBegin = query.IndexOf("@", paramBegin + 2);
                }
            }

            return query;
        }

        #endregion



    }
}
