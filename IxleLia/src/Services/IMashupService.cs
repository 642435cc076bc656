namespace IxleLia.Services
{
	public interface IMashupService
	{
		/// <summary>
		/// params lets callers pass one path, several or none.
		/// </summary>
		void OpenMashupWithFiles(params string[] files);
	}
}
