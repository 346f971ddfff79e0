/*
 * Reports held modifier keys; Ctrl also counts the Command keys, so one check covers both keyboard
 * layouts.
 */
using UnityEngine;

public static class InputHelper
{
	public static bool Ctrl
	{
		get
		{
			return Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl)
				|| Input.GetKey(KeyCode.LeftCommand) || Input.GetKey(KeyCode.RightCommand);
		}
	}

	public static bool Shift
	{
		get { return Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift); }
	}
}
