/*
 * Declares the production line type through attributes only. Its master-data table and its
 * user-defined object both take their name and description from PmxProductionLineTableBN. Code,
 * the primary key, and Name map to built-in columns rather than user fields. Program passes this
 * type to the table and object registration calls, in that order.
 */
using Fensanix.Foundation.Data.Sbo.Attributes;
using Fensanix.Foundation.Data.Sbo.BusinessObjects.Definitions;
using Fensanix.Foundation.Data.Sbo.Providers.Common;
using Fensanix.Sbo.Logex.Butternut.BusinessObjects.Definitions.Tables;

namespace Fensanix.Sbo.Logex.Butternut.BusinessObjects
{
    [SboTableDefinition(PmxProductionLineTableBN.NAME, PmxProductionLineTableBN.DESCR, SboUserTableType.MasterData)]
    [SboUserDefinedObject(PmxProductionLineTableBN.NAME, PmxProductionLineTableBN.DESCR, CanCreateDefaultForm = true, CanFind = true)]
    public class PmxProductionLineBN
    {
        #region Attributes

        [SboColumnDefinition("Code", "Code", SboFieldType.Alphanumeric, IsUserField = false, IsPrimaryKey = true)]
        [SboUserDefinedObjectField(true)]
        public string Code { get; set; }

        [SboColumnDefinition("Name", "Name", SboFieldType.Alphanumeric, IsUserField = false)]
        [SboUserDefinedObjectField(true)]
        public string Name { get; set; }

        #endregion
    }
}
