using System.Windows;
using IxleLia.UI.Converters;
using IxleLia.Framework.Extensions;
using System.ComponentModel.Composition;
using IxleLia.Audio;
using IxleLia.Services;
using Autofac;

namespace IxleLia.UI.ViewModels
{
    /// <summary>
    /// EnergyRange and RecentlyAdded mark collections other than regular ones.
    /// </summary>
    public enum CollectionType
    {
        Regular,
        EnergyRange,
        RecentlyAdded
    }
}
