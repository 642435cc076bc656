namespace LANRAVAN.Music.BasicEntities
{
    /// <summary>
    /// The offset is taken as given, so 0 here also reports IsExactDegreeMatch.
    /// </summary>
    public class ShiftedDegreePosition : DegreePosition
    {
        public ShiftedDegreePosition(Degree degree, int halftoneOffset) : base(degree, halftoneOffset)
        {
        }
    }
}
