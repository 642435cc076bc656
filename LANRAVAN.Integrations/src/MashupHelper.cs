/*
 * Finds the install location of a desktop app in the registry and starts its executable with the
 * given arguments through ProcessHelper, returning a failed Result when lookup misses or an
 * exception is thrown.
 */
using System;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using LANRAVAN.Infrastructure.Extensions;
using LANRAVAN.Infrastructure.Functional;

namespace LANRAVAN.Integrations
{
	public class MashupHelper
	{
		private readonly ProcessHelper _processHelper;

		public MashupHelper(ProcessHelper processHelper)
		{
			_processHelper = processHelper;
		}

		public Result TryToLaunchMashup(params string[] args)
		{
			try
			{
				object mashupPath = null;
				// The first key path is tried in the machine-wide hive and then the per-user hive,
				// and the second path is used only when neither hive has the first.
				RegistryKey subkey = Registry.LocalMachine.OpenSubKey(@"Software\IxleLia\Mashup 2");
				if (subkey == null)
					subkey = Registry.CurrentUser.OpenSubKey(@"Software\IxleLia\Mashup 2");

				if (subkey != null)
					mashupPath = subkey.GetValue("Path");
				else
				{
					subkey = Registry.LocalMachine.OpenSubKey(@"Software\IxleLia LLC\Mashup");
					if (subkey == null)
						subkey = Registry.CurrentUser.OpenSubKey(@"Software\IxleLia LLC\Mashup");

					if (subkey != null)
						mashupPath = subkey.GetValue("Path");
				}

				if (mashupPath == null)
					return Result.Fail("Path not found");

				string mashupPathString = mashupPath.ToString();
				// The stored Path may be the executable itself or its folder: a value containing
				// Mashup.exe is launched as it is, and a folder gets Mashup.exe appended.
				if (Path.HasExtension(mashupPathString) && mashupPathString.Contains("Mashup.exe"))
					return _processHelper.TryLaunchProcess(mashupPathString, args);

				return _processHelper.TryLaunchProcess(Path.Combine(mashupPathString, "Mashup.exe"), args);
			}
			catch (Exception exception)
			{
				return Result.Fail(exception.Message);
			}
		}
	}
}
