using System;

namespace IxleLia.UI.ViewModels
{
    /// <summary>
    /// These are flags with power-of-two values, so FromFileName | FromTags gives 3.
    /// </summary>
    [Flags]
    public enum MetadataAdditionsRemovalOptions
    {
        FromFileName = 1,
        FromTags = 2
    }
}
