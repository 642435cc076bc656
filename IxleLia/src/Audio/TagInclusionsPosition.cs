/*
 * Where included values go in a tag: before, after, or overwriting.
 */
namespace IxleLia.Audio
{
    public enum TagInclusionsPosition
    {
        Before,
        After,
        Overwrite
    }
}
