using System.Windows;
using IxleLia.UI.Converters;
using IxleLia.Framework.Extensions;
using System.ComponentModel.Composition;
using IxleLia.UI.Commands;
using IxleLia.Audio;
using IxleLia.Integrations;
using IxleLia.Services;
using Autofac;
using IxleLia.UI.Services;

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
