using System;
using System.Runtime.Serialization;

namespace IxleLia.Online
{
	/// <summary>
	/// Derives from KeyDetectionException, so a catch for that type also catches license failures.
	/// </summary>
	class InvalidLicenseException : KeyDetectionException
	{
		/// <summary>
		/// Used when the service reports IsLicenseValid as false.
		/// </summary>
		public InvalidLicenseException()
		{
		}

		public InvalidLicenseException(string message) : base(message)
		{
		}

		public InvalidLicenseException(string message, Exception innerException) : base(message, innerException)
		{
		}

		protected InvalidLicenseException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}
	}
}
