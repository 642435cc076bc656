namespace LANRAVAN.Music.BasicEntities
{
    /// <summary>
    /// Position that sits exactly on its degree, so the offset is always 0.
    /// </summary>
    public class ExactDegreePosition : DegreePosition
    {
        public ExactDegreePosition(Degree degree) : base(degree, 0)
        {
        }
    }
}
