/*
 * Always throws a FileFormatException naming the reader's current node with its line and position;
 * the reader must implement IXmlLineInfo, or the cast throws InvalidCastException.
 */
using System.Xml;
using System.IO;

namespace IxleLia.Framework.Extensions
{
    public static class XmlReaderExtensions
    {
        public static void ThrowRequiredValueException(this XmlReader reader)
        {
            var xmlLineInfo = (IXmlLineInfo) reader;
            throw new FileFormatException(string.Format("Required value {0} not set in at line: {1}, position: {2}",
                reader.Name, xmlLineInfo.LineNumber, xmlLineInfo.LinePosition));
        }
    }
}
