/*
 * Long-running operation that signals completion by an event, has a name, and states whether it
 * reports progress and can be cancelled.
 */
using System;

namespace IxleLia.Framework.UI
{
   public interface IOperationProgressSource : IProgressReport
   {
      event EventHandler<EventArgs> IsCompletedChanged;

      bool IsCompleted { get; }

      string OperationName { get; }

      bool ReportsProgress { get; }

      bool SupportsCancellation { get; }

      void Cancel();
   }
}
