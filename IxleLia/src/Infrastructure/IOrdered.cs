/*
 * Exposes an integer Order for sorting implementations.
 */
namespace IxleLia.Infrastructure
{
    public interface IOrdered
    {
        int Order { get; }
    }
}
