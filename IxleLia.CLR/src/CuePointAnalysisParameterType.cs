namespace IxleLia.CLR {

	/// <summary>
	/// The kind of value a cue-point analysis parameter holds.
	/// </summary>
	public enum CuePointAnalysisParameterType {
		Double,
		Integer,
		Boolean
	}
}
