/*
 * Outcome of updating a file: completed, pending or error.
 */
namespace IxleLia.Services
{
    public enum FileUpdateStatus
    {
        Completed,
        Pending,
        Error
    }
}
