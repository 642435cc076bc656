using System;
using System.ComponentModel.Composition;
using System.Windows.Controls;
using IxleLia.Domain;
using IxleLia.Framework.Extensions;
using IxleLia.Framework.UI;

namespace IxleLia.UI.ViewModels
{
    /// <summary>
    /// Metadata naming the view model type a part belongs to and the part's name.
    /// </summary>
    public interface IViewModelPartMetadata
    {
        Type PartOf { get; }
        string PartName { get; }
    }
}
