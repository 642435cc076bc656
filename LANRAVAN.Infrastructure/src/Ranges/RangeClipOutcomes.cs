/*
 * Four values, with Removed first, so it is the default.
 */
namespace LANRAVAN.Infrastructure.Ranges
{
    public enum RangeClipOutcomes
    {
        Removed,
        Clipped,
        Contains,
        NotClipped
    }
}
