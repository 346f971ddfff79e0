using System;

namespace QuameVio.BubbleShooter
{
	/// <summary>
	/// Change notifications of a level's settings, for editors that show them.
	/// </summary>
	public interface ILevelDataEvents
	{
		event Action<Int32> BubbleCountChangedEvent;
		event Action<Int32> StarScore1ChangedEvent;
		event Action<Int32> StarScore2ChangedEvent;
		event Action<Int32> StarScore3ChangedEvent;
	}
}
