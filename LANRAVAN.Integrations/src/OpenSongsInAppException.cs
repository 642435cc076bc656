using System;

namespace LANRAVAN.Integrations
{
	/// <summary>
	/// Default <see cref="Exception" /> for errors when sending songs to another app.
	/// </summary>
	public class OpenSongsInAppException : Exception
	{
		private const string DefaultMessage = "An error occured opening the app. See inner exception for details.";

		/// <summary>
		/// Initializes a new instance of the <see cref="OpenSongsInAppException" /> class.
		/// </summary>
		public OpenSongsInAppException(Exception innerException)
			: base(DefaultMessage, innerException)
		{ }
	}
}
