// Stand-in for midi-dot-net (Clock): the scheduling clock a device can be given when it starts
// receiving. The program always passes none, and the stand-in stamps messages with the time they
// arrive instead.
namespace Midi
{
    public class Clock
    {
    }
}
