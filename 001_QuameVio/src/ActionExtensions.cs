/*
 * Extension methods that invoke a delegate only when it is non-null.
 */
using System;

public static class ActionExtensions
{
	public static void Dispatch(this Action action)
	{
		if (action != null)
		{
			action();
		}
	}

	public static void Dispatch<T>(this Action<T> action, T value)
	{
		if (action != null)
		{
			action(value);
		}
	}
}
