using IxleLia.Framework.Extensions;
using System.Threading.Tasks;

namespace IxleLia.Services
{
    public interface IThirdPartyLibrarySynchronizer
    {
		/// <summary>
		/// Single asynchronous entry point for synchronising the third-party library.
		/// </summary>
		Task Synchronize();
    }
}
