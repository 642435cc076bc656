// Stand-in for midi-dot-net (Pitch): a MIDI note number, named where the program names it. Middle C
// (C4) is note 60; a note without a name here is still a valid Pitch value (0..127).
namespace Midi
{
    public enum Pitch
    {
        C3 = 48, CSharp3, D3, DSharp3, E3, F3, FSharp3, G3, GSharp3, A3, ASharp3, B3,
        C4 = 60, CSharp4, D4, DSharp4, E4, F4, FSharp4, G4, GSharp4, A4, ASharp4, B4,
        C5 = 72, CSharp5, D5, DSharp5, E5, F5, FSharp5, G5, GSharp5, A5, ASharp5, B5
    }
}
