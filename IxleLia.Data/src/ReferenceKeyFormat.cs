/*
 * Choice of sharp, flat or no reference key spelling.
 */
namespace IxleLia.Data
{
    public enum ReferenceKeyFormat
    {
        None,
        Sharps,
        Flats
    }
}
