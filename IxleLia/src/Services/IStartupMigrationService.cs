using IxleLia.Domain;
using IxleLia.Framework.UI;

namespace IxleLia.Services
{
	public interface IStartupMigrationService
	{
		/// <summary>
		/// The minor-release migration reports success as a bool; the major-release one returns
		/// nothing.
		/// </summary>
		bool TryMigrateSettingsFromPreviousMinorRelease();
		void TryMigrateSettingsFromPreviousMajorRelease();
	}
}
