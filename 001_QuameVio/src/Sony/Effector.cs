namespace Sony
{
	/// <summary>
	/// Mission event effector. Analytics compares against the lower-case "started", while missions
	/// send STARTED, so the two are separate values.
	/// </summary>
	public enum Effector
	{
		started,
		STARTED,
		WON,
		REWARDED,
		TRASHED
	}
}
