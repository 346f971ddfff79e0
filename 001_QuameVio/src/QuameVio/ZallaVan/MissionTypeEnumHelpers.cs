/*
 * Steps through mission types in a fixed cycle. It starts with the any-colour pop-or-drop mission
 * and the six colour missions from red to pink. Then come any letters, vowels and consonants, then
 * points, levels, stars, supers, hearts, Facebook and treasures, and the cycle ends on
 * CompleteActiveMissions.
 */
using UnityEngine;

namespace QuameVio.ZallaVan {
	public static class MissionTypeEnumHelpers 
	{	
		public static MissionTypeEnum GetNextValue(MissionTypeEnum currentValue) {
			switch (currentValue) {
			case MissionTypeEnum.PopOrDropAnyBubbles:
				return MissionTypeEnum.PopOrDropRedBubbles;
			case MissionTypeEnum.PopOrDropRedBubbles:
				return MissionTypeEnum.PopOrDropBlueBubbles;
			case MissionTypeEnum.PopOrDropBlueBubbles:
				return MissionTypeEnum.PopOrDropGreenBubbles;
			case MissionTypeEnum.PopOrDropGreenBubbles:
				return MissionTypeEnum.PopOrDropYellowBubbles;
			case MissionTypeEnum.PopOrDropYellowBubbles:
				return MissionTypeEnum.PopOrDropPurpleBubbles;
			case MissionTypeEnum.PopOrDropPurpleBubbles:
				return MissionTypeEnum.PopOrDropPinkBubbles;
			case MissionTypeEnum.PopOrDropPinkBubbles:
				return MissionTypeEnum.CollectAnyLetters;
			case MissionTypeEnum.CollectAnyLetters:
				return MissionTypeEnum.CollectVowels;
			case MissionTypeEnum.CollectVowels:
				return MissionTypeEnum.CollectConsonants;
			case MissionTypeEnum.CollectConsonants:
				return MissionTypeEnum.ScorePoints;
			case MissionTypeEnum.ScorePoints:
				return MissionTypeEnum.CompleteLevels;
			case MissionTypeEnum.CompleteLevels:
				return MissionTypeEnum.EarnNewStars;
			case MissionTypeEnum.EarnNewStars:
				return MissionTypeEnum.UseSupers;
			case MissionTypeEnum.UseSupers:
				return MissionTypeEnum.SendHearts;
			case MissionTypeEnum.SendHearts:
				return MissionTypeEnum.ConnectToFacebook;
			case MissionTypeEnum.ConnectToFacebook:
				return MissionTypeEnum.CollectTreasures;
			case MissionTypeEnum.CollectTreasures:
				return MissionTypeEnum.CompleteActiveMissions;
			// This covers CompleteActiveMissions and any value without a case, so the cycle
			// restarts at PopOrDropAnyBubbles; a new enum member needs its own case, or it jumps
			// back to the start.
			default:
				return MissionTypeEnum.PopOrDropAnyBubbles;
			}
		}
	}

}
