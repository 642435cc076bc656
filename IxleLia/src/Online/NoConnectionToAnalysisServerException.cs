using System;
using System.Runtime.Serialization;

namespace IxleLia.Online
{
	class NoConnectionToAnalysisServerException : KeyDetectionException
	{
		public NoConnectionToAnalysisServerException()
		{
		}

		public NoConnectionToAnalysisServerException(string message) : base(message)
		{
		}

		public NoConnectionToAnalysisServerException(string message, Exception innerException) : base(message, innerException)
		{
		}

		protected NoConnectionToAnalysisServerException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}
	}
}
