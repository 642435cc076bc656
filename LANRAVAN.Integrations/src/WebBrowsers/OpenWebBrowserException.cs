using System;

namespace LANRAVAN.Integrations.WebBrowsers
{
	/// <summary>
	/// Default <see cref="Exception" /> for attempts to open a web browser.
	/// </summary>
	public class OpenWebBrowserException : Exception
	{
		private const string DefaultMessage = "Could not open web browser";

		/// <summary>
		/// Initializes a new instance of the <see cref="OpenWebBrowserException" /> class.
		/// </summary>
		public OpenWebBrowserException(Exception innerException)
			: base(DefaultMessage, innerException)
		{ }
	}
}
