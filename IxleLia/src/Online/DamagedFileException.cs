using System;
using System.Runtime.Serialization;

namespace IxleLia.Online
{
	/// <summary>
	/// The default message is the one shown when an analysis has no segments.
	/// </summary>
	[Serializable]
	class DamagedFileException : IxleLiaException
	{
		/// <summary>
		/// Thrown before any request is sent, so no network cost is incurred.
		/// </summary>
		public DamagedFileException()
			: base("This file does not contain enough audio data to analyze.")
		{
		}

		public DamagedFileException(string message) : base(message)
		{
		}

		public DamagedFileException(string message, Exception innerException) : base(message, innerException)
		{
		}

		protected DamagedFileException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}
	}
}
