/*
 * Gives the value at elapsedTime of a move from start by distance over duration; a zero or
 * negative duration, or a time at or past the end, gives start + distance.
 */
using UnityEngine;

public static class Interpolate
{
	public static float Linear(float start, float distance, float elapsedTime, float duration)
	{
		if (duration <= 0f || elapsedTime >= duration)
		{
			return start + distance;
		}
		return distance * (elapsedTime / duration) + start;
	}

	public static float EaseOutCirc(float start, float distance, float elapsedTime, float duration)
	{
		if (duration <= 0f || elapsedTime >= duration)
		{
			return start + distance;
		}
		float t = elapsedTime / duration - 1f;
		return distance * Mathf.Sqrt(1f - t * t) + start;
	}
}
