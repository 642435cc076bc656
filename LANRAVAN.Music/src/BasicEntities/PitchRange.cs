using LANRAVAN.Infrastructure.Ranges;

namespace LANRAVAN.Music.BasicEntities
{
    /// <summary>
    /// Size is the distance in semitones: pitches 60 to 72 give 12.
    /// </summary>
    public class PitchRange : Range<Pitch, int>
    {
        public PitchRange(Pitch item1, Pitch item2) : base(item1, item2)
        {
        }

        public override int Size => Maximum.Value - Minimum.Value;

        public override Range<Pitch, int> Create(Pitch item1, Pitch item2)
        {
            return new PitchRange(item1, item2);
        }
    }
}
