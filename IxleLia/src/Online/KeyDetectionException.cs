using System;
using System.Runtime.Serialization;

namespace IxleLia.Online
{
	/// <summary>
	/// Base type for key detection failures; its subclasses cover license and connection failures.
	/// </summary>
	[Serializable]
	class KeyDetectionException : IxleLiaException
	{
		/// <summary>
		/// Messages from this type are written for the user to read.
		/// </summary>
		public KeyDetectionException()
		{
		}

		public KeyDetectionException(string message) : base(message)
		{
		}

		public KeyDetectionException(string message, Exception innerException) : base(message, innerException)
		{
		}

		protected KeyDetectionException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}
	}
}
