namespace LANRAVAN.Music.BasicEntities
{
    /// <summary>
    /// Degree position paired with the octave number of the root, so a pitch can be rebuilt after
    /// transposing.
    /// </summary>
    public class PitchTranposableCoordinates
    {
        public DegreePosition DegreePosition { get; }
        public int RootsOctaveNumber { get; }
        
        public PitchTranposableCoordinates(DegreePosition degreePosition, int rootsOctaveNumber)
        {
            DegreePosition = degreePosition;
            RootsOctaveNumber = rootsOctaveNumber;
        }
    }
}
