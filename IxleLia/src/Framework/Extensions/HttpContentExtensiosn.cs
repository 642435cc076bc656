/*
 * The template is never read; it only lets the compiler infer T, such as an anonymous type.
 */
using System.Net.Http;
using System.Threading.Tasks;

namespace IxleLia.Framework.Extensions
{
    public static class HttpContentExtensiosn
    {
        public static Task<T> ReadAsAnonymousAsync<T>(this HttpContent content, T template)
        {
            return content.ReadAsAsync<T>();
        }
    }
}
