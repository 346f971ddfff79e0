/*
 * Helpers on TrackedBoosterType: a cost lookup from GameConstants, naming, purchase quantity,
 * random selection and a two-way mapping to GenericRewardType. The two mapping methods pair the
 * same seven values in both directions. A round trip therefore returns the original for those
 * seven and None for any other value.
 */
using UnityEngine;
using System.Collections.Generic;
using QuameVio.ZallaVan;

public static class TrackedBoosterTypeHelpers
{
	/// <summary>
	/// Each priced type reads its own GameConstants key. Any other type, such as None, logs an
	/// error and costs 0.
	/// </summary>
	public static int GetBoosterCost(this TrackedBoosterType booster)
	{
		switch (booster)
		{
			case TrackedBoosterType.Pregame_MegaSpin:
				return GameConstants.ints["PREGAME_MEGASPIN"];
			case TrackedBoosterType.Pregame_PlusBubbles:
				return GameConstants.ints["PREGAME_PLUSBUBBLE"];
			case TrackedBoosterType.Pregame_SpellCheck:
				return GameConstants.ints["PREGAME_SPELLCHECK"];
			case TrackedBoosterType.Ingame_MegaSpin:
				return GameConstants.ints["IAP_SPIN_WHEEL_COST"];
			case TrackedBoosterType.Ingame_Solve:
				return GameConstants.ints["IAP_SOLVE_THE_PUZZLE_COST"];
			case TrackedBoosterType.Ingame_Vowel:
				return GameConstants.ints["IAP_VOWEL_COST"];
			case TrackedBoosterType.Golden_Spins:
				return GameConstants.ints["DAILYSPIN_SINGLE_BUTTON_COST"];

			default:
				Debug.LogError("Booster does not have a cost associated with it. - " + booster);
				return 0;
		}
	}

	/// <summary>
	/// Returns the enum identifier itself, for example Ingame_Vowel.
	/// </summary>
	public static string GetBoosterInternalName(this TrackedBoosterType booster)
	{
		return booster.ToString();
	}

	/// <summary>
	/// Every type is bought one at a time.
	/// </summary>
	public static int GetPurchaseQuantity(this TrackedBoosterType booster)
	{
		return 1;
	}

	/// <summary>
	/// Builds the candidate list from the flags and picks uniformly; Random.Range with int bounds
	/// excludes the upper bound. With all flags set there are 7 candidates, each with a 1/7 chance.
	/// With only goldenSpinValid set, the result is always Golden_Spins.
	/// </summary>
	public static TrackedBoosterType GetRandomBooster(bool preGameValid = true, bool inGameValid = true, bool goldenSpinValid = true)
	{
		List<TrackedBoosterType> validBoosters = new List<TrackedBoosterType>();

		if (preGameValid)
		{
			validBoosters.Add(TrackedBoosterType.Pregame_MegaSpin);
			validBoosters.Add(TrackedBoosterType.Pregame_PlusBubbles);
			validBoosters.Add(TrackedBoosterType.Pregame_SpellCheck);
		}
		
		if (inGameValid)
		{
			validBoosters.Add(TrackedBoosterType.Ingame_MegaSpin);
			validBoosters.Add(TrackedBoosterType.Ingame_Solve);
			validBoosters.Add(TrackedBoosterType.Ingame_Vowel);
		}

		if (goldenSpinValid)
			validBoosters.Add(TrackedBoosterType.Golden_Spins);

		if (validBoosters.Count > 0)
		{
			return validBoosters[UnityEngine.Random.Range(0, validBoosters.Count)];
		}

		// Reached only when every flag is false.
		Debug.LogError("GetRandomBooster() - no valid boosters were found.");

		return TrackedBoosterType.None;
	}

	public static GenericRewardType TrackedToGeneric(TrackedBoosterType booster)
	{
		switch (booster)
		{
			case TrackedBoosterType.Golden_Spins:
				return GenericRewardType.GOLDEN_SPINS;
			case TrackedBoosterType.Ingame_MegaSpin:
				return GenericRewardType.IN_GAME_MEGA_SPIN;
			case TrackedBoosterType.Ingame_Solve:
				return GenericRewardType.IN_GAME_SOLVE;
			case TrackedBoosterType.Ingame_Vowel:
				return GenericRewardType.IN_GAME_VOWEL;
			// Pregame_MegaSpin maps to PREMIUM_SPIN_BOOSTER, not to IN_GAME_MEGA_SPIN.
			case TrackedBoosterType.Pregame_MegaSpin:
				return GenericRewardType.PREMIUM_SPIN_BOOSTER;
			case TrackedBoosterType.Pregame_PlusBubbles:
				return GenericRewardType.PLUS_BUBBLE_BOOSTER;
			case TrackedBoosterType.Pregame_SpellCheck:
				return GenericRewardType.SPELL_CHECKER_BOOSTER;
			default:
				return GenericRewardType.NONE;
		}
	}

	public static TrackedBoosterType GenericToTracked(GenericRewardType reward)
	{
		switch (reward)
		{
			case GenericRewardType.GOLDEN_SPINS:
				return TrackedBoosterType.Golden_Spins;
			case GenericRewardType.IN_GAME_MEGA_SPIN:
				return TrackedBoosterType.Ingame_MegaSpin;
			case GenericRewardType.IN_GAME_SOLVE:
				return TrackedBoosterType.Ingame_Solve;
			case GenericRewardType.IN_GAME_VOWEL:
				return TrackedBoosterType.Ingame_Vowel;
			case GenericRewardType.PREMIUM_SPIN_BOOSTER:
				return TrackedBoosterType.Pregame_MegaSpin;
			case GenericRewardType.PLUS_BUBBLE_BOOSTER:
				return TrackedBoosterType.Pregame_PlusBubbles;
			case GenericRewardType.SPELL_CHECKER_BOOSTER:
				return TrackedBoosterType.Pregame_SpellCheck;
			default:
				return TrackedBoosterType.None;
		}
	}
}
