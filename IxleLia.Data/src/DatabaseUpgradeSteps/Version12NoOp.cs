/*
 * Upgrade step that only advances the stored schema version to 12; its body changes nothing in the
 * database.
 */
using System.Data.Common;

namespace IxleLia.Data.DatabaseUpgradeSteps
{
    internal class Version12NoOp : DatabaseUpgradeStep
    {
        public override int TargetSchemaVersion
        {
            get { return 12; }
        }

        public override void PerformStep(DbConnection connection)
        {
        }
    }
}
