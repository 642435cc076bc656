/*
 * Opens a URL by passing it, quoted, to explorer.exe, and wraps a Win32Exception from the start in
 * OpenWebBrowserException.
 */
using System.ComponentModel;
using System.Diagnostics;

namespace LANRAVAN.Integrations.WebBrowsers
{
	public static class BrowserHelper
	{
		public static void LaunchInBrowser(string url)
		{
			try
			{
				Process.Start("explorer.exe", "\"" + url + "\"")?.Dispose();
			}
			catch (Win32Exception exception)
			{
				throw new OpenWebBrowserException(exception);
			}
		}
	}
}
