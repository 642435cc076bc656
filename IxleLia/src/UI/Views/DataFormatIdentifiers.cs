namespace IxleLia.UI.Views
{
    /// <summary>
    /// Format names for drag-and-drop data; the drag source and the drop target must use the same
    /// string.
    /// </summary>
    public static class DataFormatIdentifiers
    {
        /// <summary>
        /// The serialized song list format.
        /// </summary>
        public static string Songs = "IxleLia.Songs";

        /// <summary>
        /// The data source ID of the Analyze Songs View.
        /// </summary>
        public static string AnalyzeSongsViewSourceId = "IxleLia.DataSources.AnalyzeSongsView";

        /// <summary>
        /// The serialized format used to represent a collection of tag inclusions.
        /// </summary>
        public static string TagInclusions = "IxleLia.TagInclusions";
    }
}
