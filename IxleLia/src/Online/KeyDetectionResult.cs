using System.Collections.Generic;
using IxleLia.Analysis5.Contracts;

namespace IxleLia.Online
{
	/// <summary>
	/// Never returns null Keys: reading the property creates an empty list the first time.
	/// </summary>
	public class KeyDetectionResult
	{
		IList<SongSegmentResult> _keys;

		public IList<SongSegmentResult> Keys
		{
			get { return _keys ?? (_keys = new List<SongSegmentResult>()); }
			set { _keys = value; }
		}
	}
}
