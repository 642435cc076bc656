/*
 * Reports whether the target app was found installed when songs were sent.
 */
namespace LANRAVAN.Integrations
{
	public class OpenSongsInAppResults
	{
		public OpenSongsInAppResults(bool isInstalled)
		{
			IsInstalled = isInstalled;
		}

		public bool IsInstalled { get; }
	}
}
