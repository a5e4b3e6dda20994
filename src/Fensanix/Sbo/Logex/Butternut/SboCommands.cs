/*
 * Builds a query selecting every column of the named view through the DbTool's query builder;
 * Program also uses this type to find the assembly that holds the embedded SQL scripts.
 */
using Fensanix.Foundation.Data.DbClient;

namespace Fensanix.Sbo.Logex.Butternut
{
    public static class SboCommands
    {
        public static string GetQueryGetPickListRobotPickingRequirementsStatusChange(string viewName, DbTool dbTool)
        {
            DbQueryBuilder builder = dbTool.GetQueryBuilder(false);
            builder.AppendFormat("SELECT * FROM {0}", viewName);

            return builder.ToString();
        }
    }
}
