/*
 * One progress report of a stepped operation: the overall percentage and the step now running.
 */
namespace IxleLia.Framework.ProgressReporting
{
    public class Progress
    {
        public int OverallProgress { get; set; }

        public ProgressStep Step { get; set; }
    }
}
