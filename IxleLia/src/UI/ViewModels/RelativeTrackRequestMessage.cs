using IxleLia.Data;

namespace IxleLia.UI.ViewModels
{
    /// <summary>
    /// Request message whose Result is left settable so the handler can write back the answer; only
    /// CurrentTrack and Offset are fixed at construction.
    /// </summary>
    internal class RelativeTrackRequestMessage
    {
        public Song CurrentTrack { get; private set; }

        public int Offset { get; private set; }

        public Song Result { get; set; }

        public RelativeTrackRequestMessage(Song currentTrack, int offset)
        {
            this.CurrentTrack = currentTrack;
            this.Offset = offset;
        }
    }
}
