using System;

namespace QuameVio.BubbleShooter
{
	/// <summary>
	/// The floating score shown where bubbles pop.
	/// </summary>
	public interface IScoreTextEffect
	{
		int score { get; set; }
		event Action<IScoreTextEffect> AnimationEndEvent;
		void Play();
	}
}
