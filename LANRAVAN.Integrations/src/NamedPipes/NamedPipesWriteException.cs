/*
 * Wraps an exception raised while writing to a named pipe, keeping it as the inner exception under
 * a fixed message.
 */
using System;

namespace LANRAVAN.Integrations.NamedPipes
{
	public class NamedPipesWriteException : Exception
	{
		public const string DefaultMessage = "An error occured trying to write to a named pipe. See Inner Exception for details.";

		public NamedPipesWriteException(Exception innerException)
			: base(DefaultMessage, innerException)
		{ }
	}
}
