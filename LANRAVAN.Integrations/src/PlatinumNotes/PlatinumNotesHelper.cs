/*
 * Sends song file paths to a desktop app by trying three steps in turn. It first sends them over a
 * named pipe to a running instance. If that fails, it launches an installed copy and resends with
 * retries. If both fail, it opens the app's web page. The shared ProcessHelper and pipe client are
 * created once, in the static constructor. Any exception is rethrown wrapped in
 * OpenSongsInAppException.
 */
using System;
using System.Collections.Generic;
using System.IO;
using LANRAVAN.Infrastructure.Extensions;
using LANRAVAN.Infrastructure.Functional;
using LANRAVAN.Integrations.WebBrowsers;
using Microsoft.Win32;

namespace LANRAVAN.Integrations.PlatinumNotes
{
	public class PlatinumNotesHelper
	{
		private const string PNNotInstalledError = "PNNotInstalledError";
		private static readonly ProcessHelper _processHelper;
		private static readonly PlatinumNotesPipesClient _platinumNotesPipesClient;

		static PlatinumNotesHelper()
		{
			_processHelper = new ProcessHelper();
			_platinumNotesPipesClient = new PlatinumNotesPipesClient();
		}

		public static string PlatinumNotesUrl => @"http://www.audiotool.example/";

		public static OpenSongsInAppResults OpenSongsOrSendToWebsite(IEnumerable<string> songFilePaths)
		{
			try
			{
				Result result;

				// If the pipe send fails, no running instance took the connection, so launching is
				// tried next through OnFailureTry.
				result = _platinumNotesPipesClient
					.TryToSendSongsToOpenPN(songFilePaths)
					.OnFailureTry(() => LaunchPlatinumNotes(songFilePaths));

				if (result.IsSuccess)
					return new OpenSongsInAppResults(true);

				// Reached only when both sending and launching failed, so the result reports the
				// app as not installed.
				result.OnFailure(ShowPlatinumNotesWebsiteInBrowser);
				return new OpenSongsInAppResults(false);
			}
			catch (Exception exception)
			{
				throw new OpenSongsInAppException(exception);
			}
		}

		private static void ShowPlatinumNotesWebsiteInBrowser()
		{
			BrowserHelper.LaunchInBrowser(PlatinumNotesUrl);
		}

		/// <summary>
		/// Launches Platinum Notes and sends the given songs to it.
		/// </summary>
		public static Result LaunchPlatinumNotes(IEnumerable<string> songFilePaths)
		{
			// A freshly launched app may not have opened its pipe yet, so the resend uses retry
			// mode with waits of 2, 4, 8 and 16 seconds.
			Result result = LaunchWixInstalledPlatinumNotes()
				.OnFailureTry(() => LaunchOldPlatinumNotesInstallation())
				.OnSuccess(() => _platinumNotesPipesClient.TryToSendSongsToOpenPN(songFilePaths, true));

			// Every failure, including a failed send after a successful launch, is reported as the
			// single not-installed error.
			if (result.IsFailure)
				return Result.Fail(PNNotInstalledError);

			return result;
		}

		private static Result LaunchWixInstalledPlatinumNotes()
		{
			RegistryKey registryKey = Registry.CurrentUser.OpenSubKey(@"Software\IxleLia\Platinum Notes 4");
			if (registryKey == null) return Result.Fail("Registry key not found");

			string launchPath = registryKey.GetValue("Path")?.ToString();
			if (launchPath == null) return Result.Fail("Path not found");

			return _processHelper.TryLaunchProcess(launchPath);
		}

		private static Result LaunchOldPlatinumNotesInstallation()
		{
			RegistryKey registryKey =
				Registry.CurrentUser.OpenSubKey(@"Software\Platinum Notes")
				?? Registry.LocalMachine.OpenSubKey(@"Software\Platinum Notes")
				?? Registry.CurrentUser.OpenSubKey(@"Software\Wow6432Node\Platinum Notes")
				?? Registry.LocalMachine.OpenSubKey(@"Software\Wow6432Node\Platinum Notes");

			if (registryKey == null) return Result.Fail("Registry keys not found");

			// The key's default, unnamed value holds the install folder, not the executable path.
			string launchLocation = registryKey.GetValue("")?.ToString();
			if (launchLocation == null) return Result.Fail("Path not found");

			return _processHelper.TryLaunchProcess(Path.Combine(launchLocation, "Platinum Notes.exe"));
		}
	}
}
