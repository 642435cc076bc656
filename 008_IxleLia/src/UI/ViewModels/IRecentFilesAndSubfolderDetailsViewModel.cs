using IxleLia.Framework.Extensions;
using IxleLia.Framework.UI;
using IxleLia.Services;
using IxleLia.UI.Framework.Services;
using IxleLia.UI.Framework.ViewModels;

namespace IxleLia.UI.ViewModels
{
}
