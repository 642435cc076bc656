/*
 * Identifies library sources. The numbers 1–4 match the seeded LibraryType row ids, and
 * Description gives each display name.
 */
using System.ComponentModel;

namespace IxleLia.Data
{
    public enum LibraryTypes
    {
        [Description("IxleLia")]
        IxleLia = 1,

        [Description("Serato")]
        Serato = 2,

        [Description("Traktor")]
        Traktor = 3,

        [Description("iTunes")]
        ITunes = 4,

        [Description("All")]
        All = 5
    }
}
