/*
 * AnyErrors queries the error indexer for each name from GetPublicPropertyNames and stops at the
 * first whose message is not IsNullOrEmpty.
 */
using System.ComponentModel;
using System.Linq;

namespace IxleLia.Framework.Extensions
{
    public static class IDataErrorInfoExtensions
    {
        public static bool AnyErrors(this IDataErrorInfo instance)
        {
            return instance.GetPublicPropertyNames().Any(name => instance.PropertyHasError(name));
        }

        public static bool PropertyHasError(this IDataErrorInfo instance, string propertyName)
        {
            return !instance[propertyName].IsNullOrEmpty();
        }
    }
}
