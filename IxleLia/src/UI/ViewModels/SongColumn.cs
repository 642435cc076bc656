using IxleLia.Framework.Extensions;

namespace IxleLia.UI.ViewModels
{
	/// <summary>
	/// Serializable so column layouts can be stored with settings. Width is in WPF
	/// device-independent units, and CanBeHidden false keeps a column visible.
	/// </summary>
	[System.Serializable]
	public class SongColumn
	{
		public string Name { get; set; }
		public double Width { get; set; }
		public bool IsVisible { get; set; }
		public bool CanBeHidden { get; set; }
	}
}
