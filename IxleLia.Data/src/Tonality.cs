/*
 * Key mode: major, minor, or none when unknown.
 */
namespace IxleLia.Data
{
    public enum Tonality
    {
        None = 0,

        Minor = 1,

        Major = 2
    }
}
