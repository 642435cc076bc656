using System.IO;
using System.Text;
using System.Xml;

namespace IxleLia.Helpers
{
    /// <summary>
    /// Reads text for an XML parser, leaving out the characters XML does not allow (e.g. control
    /// characters that other programs write into their library files), so one bad title does not
    /// make the whole file unreadable.
    /// </summary>
    public class XmlSanitizingStream : StreamReader
    {
        public XmlSanitizingStream(Stream stream) : base(stream, Encoding.UTF8, true)
        {
        }

        private static bool IsAllowed(int character)
        {
            return character < 0 || XmlConvert.IsXmlChar((char)character) || char.IsSurrogate((char)character);
        }

        public override int Read()
        {
            int character;
            while (!IsAllowed(character = base.Read()))
            {
            }

            return character;
        }

        public override int Peek()
        {
            int character;
            while (!IsAllowed(character = base.Peek()))
            {
                base.Read();
            }

            return character;
        }

        public override int Read(char[] buffer, int index, int count)
        {
            int read;
            do
            {
                read = base.Read(buffer, index, count);
                var kept = 0;
                for (var i = 0; i < read; i++)
                {
                    if (IsAllowed(buffer[index + i]))
                        buffer[index + kept++] = buffer[index + i];
                }

                // A block of nothing but left-out characters is not the end of the text.
                if (kept > 0 || read == 0)
                    return kept;
            } while (true);
        }

        public override string ReadToEnd()
        {
            var text = new StringBuilder();
            var buffer = new char[4096];
            int read;
            while ((read = Read(buffer, 0, buffer.Length)) > 0)
            {
                text.Append(buffer, 0, read);
            }

            return text.ToString();
        }
    }
}
