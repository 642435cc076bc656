namespace IxleLia.UI
{
    /// <summary>
    /// Formats a tempo for display in the user interface.
    /// </summary>
    public interface ITempoPresenter 
    { 
        /// <summary>
        /// Presents the tempo as a rounded double as to not lose any information
        /// </summary>
        double AsNumber(double actualTempo);
        /// <summary>
        /// Takes a nullable tempo, unlike AsNumber and AsRoundedString, so a missing value can
        /// still be presented.
        /// </summary>
        string AsString(double? actualTempo);
        string AsRoundedString(double actualTempo);

    }
}
