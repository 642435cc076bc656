/*
 * Holds the selectable levels 1 through 10 as a read-only collection, so shared callers cannot
 * change the list.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace IxleLia.Domain
{
    public static class UserInterfaceConstants
    {
        public static readonly IList<int> AvailableLevels =
            new ReadOnlyCollection<int>(
                new List<int>()
                {
                    1,
                    2,3,4,5,6,7,8,9,10
                });
    }
}
