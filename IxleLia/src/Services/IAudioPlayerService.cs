using IxleLia.Audio;
using IxleLia.UI.ViewModels;

namespace IxleLia.Services
{
	/// <summary>
	/// Exposes the playback engine directly, so callers can drive playback beyond just opening a
	/// song.
	/// </summary>
	public interface IAudioPlayerService
	{
		void OpenSong(DisplaySongInAudioPlayerMessage message);
		AudioPlayerEngine Engine { get; }
	}
}
