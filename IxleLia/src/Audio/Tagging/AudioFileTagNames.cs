using System;

namespace IxleLia.Audio.Tagging
{
	/// <summary>
	/// These are the display names of the tag fields that AudioFileTags reads and writes.
	/// </summary>
	public static class AudioFileTagNames
	{
		#region Public Fields

		public static readonly String Artist   = "Artist";
		public static readonly String Comments = "Comments";
		public static readonly String Title    = "Title";
		public static readonly String Genre    = "Genre";
		public static readonly String Album    = "Album";
		public static readonly String Grouping = "Grouping";
		public static readonly String Pictures = "Pictures";
		public static readonly String Year     = "Year";
        public static readonly String Key = "Key";

        #endregion
    }
}
