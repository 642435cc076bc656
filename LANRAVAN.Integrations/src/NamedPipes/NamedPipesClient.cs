using System;
using System.IO;
using System.IO.Pipes;
using LANRAVAN.Infrastructure.Extensions;
using LANRAVAN.Infrastructure.Functional;
using Polly;

namespace LANRAVAN.Integrations.NamedPipes
{
	public class NamedPipesClient
	{
		private readonly string _pipeName;
		private readonly Polly.Policy retryPolicy;
		public bool RetryConnection { get; set; }

		/// <summary>
		/// The error message for when a named pipe is unable to open.
		/// </summary>
		public string PipeNotOpenError = "Pipe not open";

		/// <param name="retryConnection">Whether or not the client should try to attempt the connection again after an error </param>
		public NamedPipesClient(string pipeName, bool retryConnection = false)
		{
			_pipeName = pipeName;
			RetryConnection = retryConnection;

			retryPolicy =
				Policy
					.Handle<TimeoutException>()
					.WaitAndRetry(
						4,
						retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt))
					);
		}

		/// <exception cref="NamedPipesWriteException">Thrown when there is an error trying to send the data.</exception>
		public Result TryToSendData(params string[] arguments)
		{
			using (NamedPipeClientStream pipeClient = new NamedPipeClientStream(".", _pipeName, PipeDirection.Out, PipeOptions.Asynchronous))
			{
				if (RetryConnection)
				{
					PolicyResult policyResult = retryPolicy.ExecuteAndCapture(() => SendDataInternal(pipeClient, 100, arguments));
					if (policyResult.Outcome == OutcomeType.Failure)
						return Result.Fail(policyResult.ExceptionType == ExceptionType.HandledByThisPolicy ? PipeNotOpenError : policyResult.FinalException.Message);
				}
				else
				{
					try
					{
						SendDataInternal(pipeClient, 1000, arguments);
					}
					catch (TimeoutException)
					{
						return Result.Fail(PipeNotOpenError);
					}
				}

				return Result.Ok();
			}
		}

		private void SendDataInternal(NamedPipeClientStream pipeClient, int connectTimeout, params string[] arguments)
		{
			pipeClient.Connect(connectTimeout);
			try
			{
				using (StreamWriter writer = new StreamWriter(pipeClient))
				{
					foreach (string argument in arguments)
					{
						writer.Write(argument);
						writer.Write("|");
					}
				}
			}
			catch (Exception exception)
			{
				throw new NamedPipesWriteException(exception);
			}
		}
	}
}
