/*
 * Holds a single integer version number in a settable virtual property.
 */
namespace IxleLia.Data
{
    public class SchemaVersion
    {
        public virtual int Version { get; set; }
    }
}
