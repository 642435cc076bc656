/*
 * Code-behind for a spinner whose scale and rotation transforms are declared in markup.
 */
using System.Windows.Controls;
namespace IxleLia.UI.Controls
{
	public partial class LoadingIndicator : UserControl
	{
		public LoadingIndicator()
		{
			InitializeComponent();
		}
	}
}
