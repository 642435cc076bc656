/*
 * The cue entries of Serato's marker blocks: version 1 (fixed-size entries) and version 2
 * ("CUE" entries with a label). Positions are in milliseconds.
 */
namespace IxleLia.Audio.Serato
{
    public class SeratoCuePointV1
    {
        public int Position { get; set; }
        public int LoopPosition { get; set; }
        public byte LoopEnabled { get; set; }
        public int LoopIterations { get; set; }
        public uint Color { get; set; }
        /// <summary>1 for a cue point; other values are loops.</summary>
        public byte Type { get; set; }
        public byte LoopLocked { get; set; }
    }

    public class SeratoCuePointV2
    {
        public byte[] Header { get; set; }
        public int Size { get; set; }
        public short Index { get; set; }
        public int Position { get; set; }
        public int Color { get; set; }
        public byte LoopEnabled { get; set; }
        public byte LoopLocked { get; set; }
        public byte[] Label { get; set; }
    }
}
