/*
 * A view message carrying a chord name.
 */
using System.Reactive.Subjects;
using IxleLia.MIDI;
using IxleLia.Framework.UI;
using IxleLia.Framework;

namespace IxleLia.UI.ViewModels {
	class PlayChordMessage : ViewMessage {
		public string ChordName { get; set; }
	}
}
