using UnityEngine;

// Waits the given seconds of game time, or less if the player clicks or touches the screen first.
public class WaitForSecondsOrClick : CustomYieldInstruction
{
	private readonly float m_endTime;

	public WaitForSecondsOrClick(float seconds)
	{
		m_endTime = Time.time + seconds;
	}

	public override bool keepWaiting
	{
		get { return Time.time < m_endTime && !Input.GetMouseButtonDown(0); }
	}
}
