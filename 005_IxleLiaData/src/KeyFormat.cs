namespace IxleLia.Data
{
    public enum KeyFormat
    {
        Camelot,
        Sharps,
        Flats,
        Keys,
        Traktor
    }
}
