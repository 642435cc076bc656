/*
 * A note or control-change event from a MIDI controller. For a note, ControlNumber is the
 * pitch number and Value the velocity.
 */
using System;
using Midi;

namespace IxleLia.MIDI
{
    public class MidiInputMessage
    {
        public MidiMessageType MessageType { get; set; }
        public bool IsNoteOn { get; set; }
        public Pitch Pitch { get; set; }
        public int Channel { get; set; }
        public int ControlNumber { get; set; }
        public int Value { get; set; }
        public DateTime DateTime { get; set; }
    }
}
