using System;
using System.Collections.Generic;

namespace IxleLia.CLR {

	public class AudioFileReaderSettings {
		public bool MP3DecodeVBRTagFrame;
		public bool MP3KeepPadding;
		/// <summary>
		/// Turns on both decoding options together; a new instance leaves both off until this is
		/// called.
		/// </summary>
		public void SetCompliantMp3Mode() {
			MP3DecodeVBRTagFrame = true;
			MP3KeepPadding = true;
		}
		public AudioFileReaderSettings() {
			MP3DecodeVBRTagFrame = false;
			MP3KeepPadding = false;
		}
	}

	public class CuePoint {
		public double Time;
		public CuePoint() {
		}
	}

	public class CuePointAnalysisResults {
		/// <summary>
		/// Null until assigned, since the constructor leaves every field at its default.
		/// </summary>
		public List<CuePoint> CuePoints;
		public List<double> PhraseStarts;
		public double Tempo;
		public CuePointAnalysisResults() {
		}
	}

	public class CuePointAnalysisParameter {
		public string Algorithm;
		public string Id;
		public string Name;
		public CuePointAnalysisParameterType Type;
		public double Value;
		public double Minimum;
		public double Maximum;
		public double DefaultValue;
		public CuePointAnalysisParameter() {
		}
		/// <summary>
		/// Stores the value without checking it against Minimum or Maximum.
		/// </summary>
		public void SetValue(double v) {
			Value = v;
		}
		public double GetValue() {
			return Value;
		}
	}

	public class CuePointAnalysisWaveformRenderMode {
		public string Algorithm;
		public string Id;
		public string Name;
		public CuePointAnalysisWaveformRenderMode() {
		}
	}

	public class CuePointAnalysis {
		public static int GetAnalysisUnitCount() {
			return CuePointAnalysisNative.GetAnalysisUnitCount();
		}
		/// <summary>
		/// Returns the native renderer pointer as an IntPtr without wrapping or ownership, so
		/// callers must not assume this class frees it.
		/// </summary>
		public static unsafe IntPtr GetExternalWaveformRenderer() {
			return (IntPtr)CuePointAnalysisNative.GetExternalWaveformRenderer();
		}
		public CuePointAnalysis() {
		}
	}
}
