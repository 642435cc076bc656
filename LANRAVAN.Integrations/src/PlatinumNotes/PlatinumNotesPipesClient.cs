/*
 * Sends song file paths through a named pipe client bound to a fixed pipe name, choosing per call
 * between one connection attempt and retrying.
 */
using System.Collections.Generic;
using System.Linq;
using LANRAVAN.Infrastructure.Functional;
using LANRAVAN.Integrations.NamedPipes;

namespace LANRAVAN.Integrations.PlatinumNotes
{
	public class PlatinumNotesPipesClient
	{
		private readonly NamedPipesClient _namedPipesClient;

		public PlatinumNotesPipesClient()
		{
			_namedPipesClient = new NamedPipesClient("lanravan-pnpipe");
		}

		public Result TryToSendSongsToOpenPN(IEnumerable<string> songFilePaths, bool retryOnFail = false)
		{
			try
			{
				// This setting is stored on the shared client and stays until the next call sets
				// it again.
				_namedPipesClient.RetryConnection = retryOnFail;
				return _namedPipesClient.TryToSendData(songFilePaths.ToArray());
			}
			catch (NamedPipesWriteException exception)
			{
				throw new OpenSongsInAppException(exception);
			}
		}
	}
}
