namespace QuameVio.ZallaVan
{
	// Reward tier of a mission; MissionRewardEnumHelpers maps each difficulty to one.
	public enum MissionRewardEnum
	{
		EasyReward,
		MediumReward,
		HardReward,
		MetaReward
	}
}
