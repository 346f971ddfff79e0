using System.Collections.Generic;

namespace QuameVio.BubbleShooter
{
	/// <summary>
	/// A level as the loaders read and write it and the shooter plays it.
	/// </summary>
	public interface ILevelData : ILevelDataEvents
	{
		string version { get; }
		int rowCount { get; set; }
		List<BubbleTypeBubbleDataPair> bubbles { get; set; }
		ColorRandomizer[] colorRandomizers { get; set; }
		ObservedList<BubbleColorMask> startingBubbles { get; set; }
		ColorWeightPair[] colorWeights { get; set; }
		short bubbleCount { get; set; }
		short BubbleCount { get; set; }
		int starScore1 { get; set; }
		int starScore2 { get; set; }
		int starScore3 { get; set; }
	}
}
