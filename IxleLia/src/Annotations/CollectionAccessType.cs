/*
 * Flags combine: UpdatedContent is 2 | 4 = 6, so it includes ModifyExistingContent.
 */
namespace IxleLia.Annotations
{
    [System.Flags]
    public enum CollectionAccessType
    {
        None = 0,
        Read = 1,
        ModifyExistingContent = 2,
        UpdatedContent = ModifyExistingContent | 4
    }
}
