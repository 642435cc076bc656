using LANRAVAN.Infrastructure.Functional;

namespace LANRAVAN.Music.BasicEntities
{
    /// <summary>
    /// Failed Result of Degree that also keeps the text that could not be parsed.
    /// </summary>
    public class DegreeConstructionFromRomanFailure : Result<Degree>
    {
        private readonly string _input;

        /// <summary>
        /// Passes a null value and a false success flag to the base Result along with the error
        /// text.
        /// </summary>
        public DegreeConstructionFromRomanFailure(string error, string input) : base(null, false, error)
        {
            _input = input;
        }
    }
}
