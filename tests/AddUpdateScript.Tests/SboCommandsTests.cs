/*
 * Checks that SboCommands builds its status change query as a plain SELECT * over the view name it
 * is given, quotes kept.
 */
using Fensanix.Foundation.Data.DbClient;
using Fensanix.Sbo.Logex.Butternut;
using Xunit;

namespace AddUpdateScript.Tests
{
    public class SboCommandsTests
    {
        [Fact]
        public void QueryReadsTheViewAsNamed()
        {
            Assert.Equal("SELECT * FROM \"PMX_BN_PLRS\"", SboCommands.GetQueryGetPickListRobotPickingRequirementsStatusChange("\"PMX_BN_PLRS\"", new DbTool()));
        }
    }
}
