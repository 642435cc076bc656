using System.Windows;
using System.Windows.Controls;
using System.ComponentModel.Composition;
using IxleLia.Framework.Extensions;

namespace IxleLia.UI.Controls
{    
}
