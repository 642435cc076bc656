/*
 * Marks the program's services. LanraVanContainerBuilder registers every class carrying it, once
 * per application, under its interfaces and as itself.
 */
namespace IxleLia.Services
{
    public interface IService
    {
    }
}
