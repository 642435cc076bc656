/*
 * Shows the licence terms. The text is the License.rtf that the bundle carries beside the setup
 * program's assembly.
 */
using System.IO;
using System.Windows;
using System.Windows.Documents;

namespace SetupUI
{
	public partial class LicenseDialog : Window
	{
		public LicenseDialog()
		{
			InitializeComponent();

			string path = Path.Combine(Path.GetDirectoryName(typeof(LicenseDialog).Assembly.Location), "License.rtf");
			if (File.Exists(path))
			{
				using (var stream = File.OpenRead(path))
				{
					new TextRange(LicenseText.Document.ContentStart, LicenseText.Document.ContentEnd).Load(stream, DataFormats.Rtf);
				}
			}
		}
	}
}
