/*
 * Three difficulties; MissionRewardEnumHelpers maps each one to a reward tier.
 */
namespace QuameVio.ZallaVan
{
	public enum MissionDifficultyEnum
	{
		Easy,
		Medium,
		Hard
	}
}
