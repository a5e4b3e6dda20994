// Stand-in for the product's data layer: its business objects and providers, and the registration
// of user tables and objects in the SBO company.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Fensanix.Foundation.Data.Sbo;
using Fensanix.Foundation.Data.Sbo.Attributes;
using Fensanix.Foundation.Data.Sbo.BusinessObjects;
using Fensanix.Foundation.Data.Sbo.Providers.Generics;
using Fensanix.Sbo.Logex.Data.BusinessObjects;
using Npgsql;

namespace Fensanix.Sbo.Logex.Data.BusinessObjects
{
    public class PmxExtension : SboBusinessObject
    {
        public string Code { get; set; }

        public string Name { get; set; }

        public string ExtensionTypeCode { get; set; }

        /// <summary>
        /// The extension's type and assembly name.
        /// </summary>
        public string Type { get; set; }
    }

    public class PmxReportType : SboBusinessObject
    {
        public string Code { get; set; }

        public string Name { get; set; }

        public bool Locked { get; set; }
    }

    /// <summary>
    /// A workflow; one whose ObjType is PMX_WFSC is a workflow script.
    /// </summary>
    public class PmxWorkflow : SboBusinessObject
    {
        public int? InternalKey { get; set; }

        public string Name { get; set; }

        public string ObjType { get; set; }
    }

    public class PmxWorkflowScript : SboBusinessObject
    {
        public int? InternalKey { get; set; }

        public string Name { get; set; }

        public string ExecutionType { get; set; }

        public string Source { get; set; }
    }
}

namespace Fensanix.Sbo.Logex.Data.Providers.Common
{
    public class PmxReportTypeProvider : SboGenericProvider<PmxReportType>
    {
        public PmxReportTypeProvider(PmxDbConnection conn) : base(conn, "pmx_report_type", "Code")
        {
        }
    }
}

namespace Fensanix.Sbo.Logex.Data.Providers.UDO
{
    public class PmxWorkflowScriptProvider : SboGenericProvider<PmxWorkflowScript>
    {
        public PmxWorkflowScriptProvider(PmxDbConnection conn) : base(conn, "pmx_workflow", "InternalKey")
        {
        }

        /// <summary>
        /// Reads the file into the script's source and stores the script. Compiling it belongs to
        /// the workflow engine, which the stand-in does not rebuild.
        /// </summary>
        public void UpdateSourceFromFileAndCompile(PmxWorkflowScript script, string sourceFilePath, PmxDbConnection conn)
        {
            script.Source = File.ReadAllText(sourceFilePath);
            UpdateBO(script, false, false);
        }
    }
}

namespace Fensanix.Sbo.Logex.Data.Providers
{
    public class PmxExtensionProvider : SboGenericProvider<PmxExtension>
    {
        public PmxExtensionProvider(PmxDbConnection conn) : base(conn, "pmx_extension", "Code")
        {
        }
    }

    public class PmxWorkflowProvider : SboGenericProvider<PmxWorkflow>
    {
        public PmxWorkflowProvider(PmxDbConnection conn) : base(conn, "pmx_workflow", "InternalKey")
        {
        }

        /// <summary>
        /// The workflow with this name, or null where there is none.
        /// </summary>
        public PmxWorkflow GetWorkflowByName(string name)
        {
            return GetBOWhere("Name", name);
        }
    }

    /// <summary>
    /// Registers user-defined tables and objects in the SBO company.
    /// </summary>
    public class PmxDbVersionUpdaterProvider
    {
        private readonly SboConnection m_conn;

        public PmxDbVersionUpdaterProvider(SboConnection conn)
        {
            m_conn = conn;
        }

        #region Methods

        /// <summary>
        /// Registers the type's user table and creates its SQL table with the columns that the type
        /// declares; a table already registered gets its description and type updated.
        /// </summary>
        public void AddUpdateUserDefinedTable(Type type)
        {
            SboTableDefinitionAttribute table = type.GetCustomAttribute<SboTableDefinitionAttribute>();
            object[] values = { table.Name.TrimStart('@'), table.Description, table.TableType.ToString() };

            if (m_conn.Execute("UPDATE user_table SET description = $2, table_type = $3 WHERE name = $1", values) == 0)
            {
                m_conn.Execute("INSERT INTO user_table (name, description, table_type) VALUES ($1, $2, $3)", values);

                // Alphanumeric, the only field type, is text.
                string columns = string.Join(", ", type.GetProperties()
                    .Select(p => p.GetCustomAttribute<SboColumnDefinitionAttribute>())
                    .Where(c => c != null && !c.IsUserField)
                    .Select(c => "\"" + c.Name + "\" text" + (c.IsPrimaryKey ? " PRIMARY KEY" : "")));
                m_conn.Execute("CREATE TABLE \"" + table.Name + "\" (" + columns + ")");
            }
        }

        /// <summary>
        /// Registers the type's user-defined object on its user table, which must be registered
        /// first, with the columns of the properties marked as object fields.
        /// </summary>
        public void AddUpdateUserDefinedObject(Type type)
        {
            SboUserDefinedObjectAttribute udo = type.GetCustomAttribute<SboUserDefinedObjectAttribute>();
            string code = udo.Name.TrimStart('@');
            object tableType;

            using (NpgsqlCommand command = m_conn.Command("SELECT table_type FROM user_table WHERE name = $1", code))
            {
                tableType = command.ExecuteScalar();
            }

            if (tableType == null)
            {
                throw new InvalidOperationException("The user table " + udo.Name + " is not registered.");
            }

            object[] values = { code, udo.Description, code, tableType, udo.CanFind, udo.CanCreateDefaultForm };

            if (m_conn.Execute("UPDATE user_object SET name = $2, table_name = $3, object_type = $4, can_find = $5, can_create_default_form = $6 WHERE code = $1", values) == 0)
            {
                m_conn.Execute("INSERT INTO user_object (code, name, table_name, object_type, can_find, can_create_default_form) VALUES ($1, $2, $3, $4, $5, $6)", values);
            }

            m_conn.Execute("DELETE FROM user_object_field WHERE code = $1", code);

            foreach (PropertyInfo property in type.GetProperties())
            {
                SboUserDefinedObjectFieldAttribute field = property.GetCustomAttribute<SboUserDefinedObjectFieldAttribute>();

                if (field != null)
                {
                    string column = property.GetCustomAttribute<SboColumnDefinitionAttribute>()?.Name ?? property.Name;
                    m_conn.Execute("INSERT INTO user_object_field (code, column_name, flag) VALUES ($1, $2, $3)", code, column, field.Flag);
                }
            }
        }

        #endregion
    }
}
