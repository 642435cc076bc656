/*
 * Kinds of row change that DatabaseChangedListener reports to its subscribers.
 */
namespace IxleLia.Data
{
    public enum DatabaseChangeType
    {
        Insert,
        Update,
        Delete
    }
}
