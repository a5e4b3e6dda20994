// Stand-in for the maker's Foundation providers: business objects kept as rows of one company
// table, and the user fields of user tables.
using System;
using System.Linq;
using System.Reflection;
using Fensanix.Foundation.Data.Sbo.Attributes;
using Fensanix.Foundation.Data.Sbo.BusinessObjects;
using Npgsql;

namespace Fensanix.Foundation.Data.Sbo.BusinessObjects
{
    /// <summary>
    /// The base of the business objects; the stand-in's objects hold no resources.
    /// </summary>
    public class SboBusinessObject : IDisposable
    {
        public void Dispose()
        {
        }
    }
}

namespace Fensanix.Foundation.Data.Sbo.Providers.Generics
{
    /// <summary>
    /// Reads and writes business objects as rows of one table, each property in the column of the
    /// same name.
    /// </summary>
    public class SboGenericProvider<T> where T : SboBusinessObject, new()
    {
        #region Data

        private static readonly PropertyInfo[] s_properties = typeof(T).GetProperties();

        private readonly PmxDbConnection m_conn;
        private readonly string m_table;
        private readonly PropertyInfo m_key;

        #endregion

        protected SboGenericProvider(PmxDbConnection conn, string table, string keyColumn)
        {
            m_conn = conn;
            m_table = table;
            m_key = typeof(T).GetProperty(keyColumn);
        }

        #region Methods

        /// <summary>
        /// The object with this key, or null where no row has it.
        /// </summary>
        public T GetBO(object key)
        {
            return GetBOWhere(m_key.Name, key);
        }

        protected T GetBOWhere(string column, object value)
        {
            using (NpgsqlCommand command = m_conn.Command("SELECT * FROM " + m_table + " WHERE " + column + " = $1", value))
            using (NpgsqlDataReader reader = command.ExecuteReader())
            {
                if (!reader.Read())
                {
                    return null;
                }

                T bo = new T();

                foreach (PropertyInfo property in s_properties)
                {
                    object columnValue = reader[property.Name];
                    property.SetValue(bo, columnValue is DBNull ? null : columnValue);
                }

                return bo;
            }
        }

        public T GetNewBO()
        {
            return new T();
        }

        /// <summary>
        /// Adds the object's row from its properties that hold a value; a key left empty is taken
        /// from the table.
        /// </summary>
        public void AddBO(T bo)
        {
            PropertyInfo[] properties = s_properties.Where(p => p.GetValue(bo) != null).ToArray();
            string sql = "INSERT INTO " + m_table + " (" + string.Join(", ", properties.Select(p => p.Name))
                + ") VALUES (" + string.Join(", ", properties.Select((p, i) => "$" + (i + 1))) + ") RETURNING " + m_key.Name;

            using (NpgsqlCommand command = m_conn.Command(sql, properties.Select(p => p.GetValue(bo)).ToArray()))
            {
                m_key.SetValue(bo, command.ExecuteScalar());
            }
        }

        /// <summary>
        /// Writes all the object's properties to its row; the two options are not used by the
        /// stand-in.
        /// </summary>
        public void UpdateBO(T bo, bool option1, bool option2)
        {
            string sql = "UPDATE " + m_table + " SET " + string.Join(", ", s_properties.Select((p, i) => p.Name + " = $" + (i + 2)))
                + " WHERE " + m_key.Name + " = $1";

            m_conn.Execute(sql, s_properties.Select(p => p.GetValue(bo)).Prepend(m_key.GetValue(bo)).ToArray());
        }

        #endregion
    }
}

namespace Fensanix.Foundation.Data.Sbo.Providers
{
    public class SboUserFieldMDProvider
    {
        private readonly SboConnection m_conn;

        public SboUserFieldMDProvider(SboConnection conn)
        {
            m_conn = conn;
        }

        /// <summary>
        /// Registers each user field column of the types' tables and adds its column U_&lt;name&gt;
        /// where the table lacks it.
        /// </summary>
        public void AddUpdateUserFields(params Type[] types)
        {
            foreach (Type type in types)
            {
                string table = type.GetCustomAttribute<SboTableDefinitionAttribute>().Name;

                foreach (SboColumnDefinitionAttribute column in type.GetProperties()
                    .Select(p => p.GetCustomAttribute<SboColumnDefinitionAttribute>())
                    .Where(c => c != null && c.IsUserField))
                {
                    m_conn.Execute("INSERT INTO user_field (table_name, name, description, field_type) VALUES ($1, $2, $3, $4) "
                        + "ON CONFLICT (table_name, name) DO UPDATE SET description = $3, field_type = $4",
                        table.TrimStart('@'), column.Name, column.Description, column.FieldType.ToString());
                    m_conn.Execute("ALTER TABLE \"" + table + "\" ADD COLUMN IF NOT EXISTS \"U_" + column.Name + "\" text");
                }
            }
        }
    }
}
