using System.Windows;
using System.Windows.Controls;
using System.ComponentModel.Composition;
using IxleLia.Framework.Extensions;
using IxleLia.UI.Framework.ViewModels;

namespace IxleLia.UI
{
    /// <summary>
    /// The choice made in the error window: exit or report.
    /// </summary>
    public enum ErrorWindowResult
    {
        Exit,
        Report
    }
}
