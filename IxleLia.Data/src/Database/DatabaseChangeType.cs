/*
 * Lists the three kinds of row change that database listeners report: insert, update and delete.
 */
namespace IxleLia.Data.Database
{
    public enum DatabaseChangeType
    {
        Insert,
        Update,
        Delete
    }
}
