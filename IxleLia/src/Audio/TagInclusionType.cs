/*
 * Which analysis values, key, tempo or energy, a tag includes.
 */
namespace IxleLia.Audio
{
    public enum TagInclusionType
    {
        Key,
        Tempo,
        Energy
    }
}
