/*
 * Progress report that also lets callers push a new progress value.
 */
namespace IxleLia.Framework.UI
{
   public interface IProgressReporter : IProgressReport
   {
      void ReportProgressChanged(int progress);
   }
}
