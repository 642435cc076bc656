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
    /// Selection and expansion are settable so that the view and the model stay in step.
    /// </summary>
    internal interface ITreeViewItemViewModel
    {
        bool IsSelected { get; set; }
        bool IsExpanded { get; set; }
        string Name { get; }        
    }
}
