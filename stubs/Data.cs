// Stand-in for the maker's Foundation data library: the SBO company connection, here a PostgreSQL
// database reached with Npgsql, and the attributes that describe user tables and objects.
using System;
using System.Data.Common;
using System.Transactions;
using Fensanix.Foundation.Data.DatabaseDatatypes;
using Fensanix.Foundation.Data.Sbo.BusinessObjects.Definitions;
using Fensanix.Foundation.Data.Sbo.Enums;
using Fensanix.Foundation.Data.Sbo.Providers.Common;
using Fensanix.Foundation.Diagnostics;
using Npgsql;

namespace Fensanix.Foundation.Data.Sbo.Enums
{
    public enum SboServerType
    {
        MSSQL2008,
        HANADB
    }
}

namespace Fensanix.Foundation.Data.DatabaseDatatypes
{
    public class DbSchema
    {
        public string SchemaName { get; set; }
    }
}

namespace Fensanix.Foundation.Data.Sbo
{
    /// <summary>
    /// What the connection string tells of the company database.
    /// </summary>
    public class SboConnectionString
    {
        public SboServerType ServerType { get; set; }

        public DbSchema CompanyDBSchema { get; set; }
    }

    /// <summary>
    /// A connection to the company database. It enlists in the ambient transaction scope when it
    /// opens, so its work is kept only when the scope completes.
    /// </summary>
    public class PmxDbConnection : IDisposable
    {
        #region Data

        private readonly NpgsqlConnection m_connection;

        #endregion

        public PmxDbConnection(string connectionString)
        {
            DbConnectionStringBuilder keys = new DbConnectionStringBuilder { ConnectionString = connectionString };
            ConnectionStringObject = new SboConnectionString
            {
                ServerType = Enum.Parse<SboServerType>((string)keys["ServerType"]),
                CompanyDBSchema = new DbSchema { SchemaName = (string)keys["CompanyDB"] }
            };
            m_connection = new NpgsqlConnection(new NpgsqlConnectionStringBuilder
            {
                Host = (string)keys["Server"],
                Database = ConnectionStringObject.CompanyDBSchema.SchemaName,
                Username = (string)keys["DbUserName"],
                Password = (string)keys["DbPassword"],
                Enlist = true
            }.ConnectionString);
        }

        public SboConnectionString ConnectionStringObject { get; }

        #region Methods

        public static TransactionScope GetNewTransactionScope()
        {
            return new TransactionScope(TransactionScopeOption.Required, new TransactionOptions { IsolationLevel = IsolationLevel.ReadCommitted });
        }

        protected void OpenConnection()
        {
            m_connection.Open();
        }

        /// <summary>
        /// A command on this connection, with the values as the positional parameters $1, $2, ...
        /// </summary>
        internal NpgsqlCommand Command(string sql, params object[] values)
        {
            NpgsqlCommand command = new NpgsqlCommand(sql, m_connection);

            foreach (object value in values)
            {
                command.Parameters.Add(new NpgsqlParameter { Value = value ?? DBNull.Value });
            }

            return command;
        }

        /// <summary>
        /// Runs one statement with the values as its positional parameters; returns the rows that
        /// it changed.
        /// </summary>
        internal int Execute(string sql, params object[] values)
        {
            using (NpgsqlCommand command = Command(sql, values))
            {
                return command.ExecuteNonQuery();
            }
        }

        public void Dispose()
        {
            m_connection.Dispose();
        }

        #endregion
    }

    /// <summary>
    /// The connection to the SBO company.
    /// </summary>
    public class SboConnection : PmxDbConnection
    {
        public SboConnection(string connectionString) : base(connectionString)
        {
        }

        public void Open()
        {
            OpenConnection();
        }
    }

    /// <summary>
    /// A direct connection to the company database, open once made.
    /// </summary>
    public class PmxDbConnectionSql : PmxDbConnection
    {
        public PmxDbConnectionSql(string connectionString) : base(connectionString)
        {
            OpenConnection();
        }
    }

    /// <summary>
    /// A direct connection to the company database, open once made.
    /// </summary>
    public class PmxDbConnectionHana : PmxDbConnection
    {
        public PmxDbConnectionHana(string connectionString) : base(connectionString)
        {
            OpenConnection();
        }
    }
}

namespace Fensanix.Foundation.Data.Sbo.Utilities
{
    public static class SboRecordsetHelper
    {
        /// <summary>
        /// Logs the script at debug level and runs it.
        /// </summary>
        public static void RunSqlScript(ILog log, string script, PmxDbConnection conn)
        {
            log.DebugFormat("Running script: {0}", script);

            conn.Execute(script);
        }
    }
}

namespace Fensanix.Foundation.Data.Sbo.BusinessObjects.Definitions
{
    public enum SboUserTableType
    {
        MasterData
    }
}

namespace Fensanix.Foundation.Data.Sbo.BusinessObjects.Definitions.Tables
{
    /// <summary>
    /// The standard columns of a master data user table, Code and Name, which the SBO company
    /// adds itself.
    /// </summary>
    public class SboUserTableMasterDataColumns
    {
    }
}

namespace Fensanix.Foundation.Data.Sbo.Providers.Common
{
    public enum SboFieldType
    {
        Alphanumeric
    }
}

namespace Fensanix.Foundation.Data.Sbo.Attributes
{
    [AttributeUsage(AttributeTargets.Class)]
    public class SboTableDefinitionAttribute : Attribute
    {
        public SboTableDefinitionAttribute(string name, string description, SboUserTableType tableType)
        {
            Name = name;
            Description = description;
            TableType = tableType;
        }

        public string Name { get; }

        public string Description { get; }

        public SboUserTableType TableType { get; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class SboUserDefinedObjectAttribute : Attribute
    {
        public SboUserDefinedObjectAttribute(string name, string description)
        {
            Name = name;
            Description = description;
        }

        public string Name { get; }

        public string Description { get; }

        public bool CanCreateDefaultForm { get; set; }

        public bool CanFind { get; set; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class SboColumnDefinitionAttribute : Attribute
    {
        public SboColumnDefinitionAttribute(string name, string description, SboFieldType fieldType)
        {
            Name = name;
            Description = description;
            FieldType = fieldType;
        }

        public string Name { get; }

        public string Description { get; }

        public SboFieldType FieldType { get; }

        public bool IsUserField { get; set; }

        public bool IsPrimaryKey { get; set; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class SboUserDefinedObjectFieldAttribute : Attribute
    {
        public SboUserDefinedObjectFieldAttribute(bool flag)
        {
            Flag = flag;
        }

        public bool Flag { get; }
    }
}
