using IxleLia.Framework.Extensions;
using System.ComponentModel;
using System.Windows;

namespace IxleLia.UI.Interactivity
{
    /// <summary>
    /// Implemented by behaviors that can set the list sort direction.
    /// </summary>
    internal interface IListSortDirectionConfigurable
    {
        /// <summary>
        /// Lets sorting code set the direction on a behavior without knowing the behavior's
        /// concrete type.
        /// </summary>
        ListSortDirection SortDirection { get; set; }
    }
}
