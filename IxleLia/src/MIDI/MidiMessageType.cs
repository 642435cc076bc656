/*
 * XmlEnum makes message kinds serialise as numeric strings, not member names.
 */
using System.Xml.Serialization;

namespace IxleLia.MIDI
{
    public enum MidiMessageType
    {
        [XmlEnum("159")]
        Note = 159,

        [XmlEnum("191")]
        ControlChange = 191
    }
}
