/*
 * Mission goals: popping or dropping bubbles (any or by colour), collecting letters, scoring,
 * levels, stars, supers, hearts, Facebook, treasures and missions.
 */
namespace QuameVio.ZallaVan
{
	// In the order MissionTypeEnumHelpers.GetNextValue cycles through them.
	public enum MissionTypeEnum
	{
		PopOrDropAnyBubbles,
		PopOrDropRedBubbles,
		PopOrDropBlueBubbles,
		PopOrDropGreenBubbles,
		PopOrDropYellowBubbles,
		PopOrDropPurpleBubbles,
		PopOrDropPinkBubbles,
		CollectAnyLetters,
		CollectVowels,
		CollectConsonants,
		ScorePoints,
		CompleteLevels,
		EarnNewStars,
		UseSupers,
		SendHearts,
		ConnectToFacebook,
		CollectTreasures,
		CompleteActiveMissions
	}
}
