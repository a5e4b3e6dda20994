/*
 * Holds the table name and description that the production line type's attributes read, plus a
 * column set inheriting the master-data columns unchanged.
 */
using Fensanix.Foundation.Data.Sbo.BusinessObjects.Definitions.Tables;

namespace Fensanix.Sbo.Logex.Butternut.BusinessObjects.Definitions.Tables
{
    public static class PmxProductionLineTableBN
    {
        public const string NAME = "@PMX_BN_PRLI";
        public const string DESCR = "Butternut production line table";

        public class Columns : SboUserTableMasterDataColumns
        {
        }
    }
}
