/*
 * Upgrade step for schema version 19 whose body is empty, so running it only moves the stored
 * version to 19.
 */
using System.Data.Common;

namespace IxleLia.Data.DatabaseUpgradeSteps
{
    internal class Version19AddSongEnergySegmentTable : DatabaseUpgradeStep
    {
        public override int TargetSchemaVersion
        {
            get { return 19; }
        }

        public override void PerformStep(DbConnection connection)
        {
        }
    }
}
