namespace SetupUI
{
	/// <summary>
	/// Where the setup stands: before and after detection, while applying, and after it.
	/// </summary>
	public enum InstallState
	{
		Initializing,
		PreconditionCheckFailed,
		DetectedAbsent,
		DetectedPresent,
		DetectedNewer,
		DetectedDifferentBuildWithSameVersion,
		Applying,
		Applied,
		Failed
	}
}
