/*
 * Passes text straight through to Unity's Debug log at each severity.
 */
using UnityEngine;

public static class DebugLogger
{
	public static void Log(string text)
	{
		Debug.Log(text);
	}

	public static void LogWarning(string text)
	{
		Debug.LogWarning(text);
	}

	public static void LogError(string text)
	{
		Debug.LogError(text);
	}
}
