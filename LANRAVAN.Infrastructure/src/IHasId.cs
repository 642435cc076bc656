/*
 * Contract for a type that exposes a read-only string Id.
 */
namespace LANRAVAN.Infrastructure
{
    public interface IHasId
    {
        string Id { get; }
    }
}
