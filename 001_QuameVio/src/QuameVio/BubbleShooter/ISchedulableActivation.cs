namespace QuameVio.BubbleShooter
{
	/// <summary>
	/// A bubble whose activation can be set off after a delay, e.g. by a neighbouring blast.
	/// </summary>
	public interface ISchedulableActivation
	{
		void ScheduleActivate(float howMuchTime);
	}
}
