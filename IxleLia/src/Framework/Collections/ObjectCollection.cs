/*
 * A non-generic class over Collection<object>, adding no members of its own.
 */
using System.Collections.ObjectModel;

namespace IxleLia.Framework.Collections
{
    public class ObjectCollection : Collection<object> { }
}
