/*
 * Names the notations in which a musical key can be shown.
 */
namespace IxleLia.Data
{
    public enum KeyFormat
    {
        Camelot,
        Sharps,
        Flats,
        Keys,
        Traktor,
        Numeric,
        Alpha,
        OpenKey,
        OpenKeyNotation,
        Id3,
        ShortName,
        Custom
    }
}
