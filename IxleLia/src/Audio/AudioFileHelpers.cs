using System.IO;
using IxleLia.Audio;

namespace IxleLia.Audio {
	public static class AudioFileHelpers {
		/// <summary>
		/// The ".asd" sidecar follows the audio file, and only when it existed before the audio
		/// file was moved.
		/// </summary>
		public static void RenameAudioFile(string originalFileName, string newFileName) {
			var fileInfo = new FileInfo(originalFileName);
			var fileInfoASD = new FileInfo(originalFileName + ".asd");

			// The audio file moves first, so when this throws, the sidecar stays where it was.
			fileInfo.MoveTo(newFileName);
			if (fileInfoASD.Exists)
				fileInfoASD.MoveTo(newFileName + ".asd");
		}
	}
}
