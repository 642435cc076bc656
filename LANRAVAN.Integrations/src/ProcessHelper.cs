/*
 * Starts an executable only if the file exists, wrapping each argument in double quotes and
 * joining them with spaces, so a and b c become "a" "b c".
 */
using System.Diagnostics;
using System.IO;
using System.Linq;
using LANRAVAN.Infrastructure.Extensions;
using LANRAVAN.Infrastructure.Functional;

namespace LANRAVAN.Integrations
{
	public class ProcessHelper
	{
		public Result TryLaunchProcess(string filePath, params string[] arguments)
		{
			if (!File.Exists(filePath))
				return Result.Fail("File not found");

			if (arguments.Any())
			{
				string argumentString = "\"" + arguments.Join("\" \"") + "\"";
				Process.Start(filePath, argumentString)?.Dispose();
			}
			else
				Process.Start(filePath)?.Dispose();

			return Result.Ok();
		}
	}
}
