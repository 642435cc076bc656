namespace LANRAVAN.Music.BasicEntities
{
    /// <summary>
    /// A scale degree plus a halftone shift away from it; a zero shift counts as an exact match.
    /// </summary>
    public abstract class DegreePosition
    {
        public Degree Degree { get; }
        public int HalftoneOffset { get; }
        public bool IsExactDegreeMatch => HalftoneOffset == 0;

        protected DegreePosition(Degree degree, int halftoneOffset)
        {
            Degree = degree;
            HalftoneOffset = halftoneOffset;
        }
    }
}
