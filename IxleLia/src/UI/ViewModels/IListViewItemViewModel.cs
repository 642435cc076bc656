using System.ComponentModel.Composition;
using IxleLia.Data;
using IxleLia.Domain;
using IxleLia.Framework.Extensions;
using IxleLia.Framework.UI;
using IxleLia.Projections;
using IxleLia.Services;
using Autofac;

namespace IxleLia.UI.ViewModels
{
    /// <summary>
    /// The view model for the collections that are in a CollectionsListView
    /// </summary>
    internal interface IListViewItemViewModel
    {
        /// <summary>
        /// Name is read-only. IsSelected is settable, so selection can be driven from either the
        /// view or the model.
        /// </summary>
        string Name { get; }
        bool IsSelected { get; set; }
        bool IsPlaylist { get; }
        /// <summary>
        /// IsPlaylist and IsAnalysisQueue let list items be told apart without type checks.
        /// </summary>
        bool IsAnalysisQueue { get;  }
    }
}
