// Stand-in for midi-dot-net (Channel): the sixteen MIDI channels, numbered from 0 on the wire.
namespace Midi
{
    public enum Channel
    {
        Channel1, Channel2, Channel3, Channel4, Channel5, Channel6, Channel7, Channel8,
        Channel9, Channel10, Channel11, Channel12, Channel13, Channel14, Channel15, Channel16
    }
}
