/*
 * Reports the application version string set in the player settings.
 */
using UnityEngine;

public static class CurrentBundleVersion
{
	public static string version
	{
		get { return Application.version; }
	}
}
