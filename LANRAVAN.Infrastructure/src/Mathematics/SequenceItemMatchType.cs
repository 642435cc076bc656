/*
 * Three values: Match, Insertion and Deletion; Match is the default.
 */
namespace LANRAVAN.Infrastructure.Mathematics
{
    public enum SequenceItemMatchType
    {
        Match,
        Insertion,
        Deletion
    }
}
