using System;
using System.Collections.Generic;

namespace QuameVio.BubbleShooter
{
	/// <summary>
	/// One bubble of a level file: its type id in the BubbleDatabase and its saved state.
	/// </summary>
	[Serializable]
	public class BubbleTypeBubbleDataPair
	{
		public int bubbleType;
		public Dictionary<string, object> bubbleData;

		public static BubbleTypeBubbleDataPair FromBubble(IBubble bubble)
		{
			BubbleTypeBubbleDataPair pair = new BubbleTypeBubbleDataPair();
			pair.bubbleType = bubble.bubbleType;
			ISaveable saveable = bubble as ISaveable;
			pair.bubbleData = saveable != null ? saveable.GetSaveData() : new Dictionary<string, object>();
			return pair;
		}
	}
}
