namespace QuameVio.ZallaVan
{
	// The prize wheel's segment kinds; a level's segmentWeights arrays (24 entries) are indexed by
	// TypeEnum.
	public class CWheelSegmentData
	{
		public enum TypeEnum
		{
			Star,
			Coins,
			Power_Boost,
			Spell_Check,
			Extra_Bubble,
			Color_Blaster,
			Wild_Blaster,
			Picker,
			Fill_Shot,
			Bubble_Bomb,
			Normal_3X,
			Normal_4X,
			Final_Shot_25,
			Hammer_500,
			Empty,
			Free_Spin,
			Sparker,
			ScratchPad,
			Expert,
			Chance,
			Bust,
			Master,
			Trash_1K,
			Trash_2K
		}
	}
}
