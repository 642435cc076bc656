namespace IxleLia.Models
{
	/// <summary>
	/// Identifies which item changed and the name of the property that changed.
	/// </summary>
	public class ChildPropertyChangedEventArgs<T> : System.EventArgs
	{
		public T Child { get; set; }

		public string Property { get; set; }
	}
}
