/*
 * Startup task contract; DoTask runs the task and returns a bool result.
 */
namespace IxleLia.InitialisationTasks
{
    internal interface IInitialisationTask
    {
        /// <summary>
        /// Executes the method on any class implementing this interface
        /// </summary>
        bool DoTask();
    }
}
