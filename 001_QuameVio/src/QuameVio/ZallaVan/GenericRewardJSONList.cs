using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace QuameVio.ZallaVan
{
	// One package of rewards as the server configures it (GameConstants.customizedRewards holds the
	// JSON text of a list of these, each with a weight). unlimitedHearts is in minutes.
	[Serializable]
	public class GenericRewardJSONList
	{
		public int weight;
		public int coins;
		public int hearts;
		public int unlimitedHearts;
		public int goldenSpin;
		public int inGameVowel;
		public int inGameSpin;
		public int preGameSpin;
		public int preGamePlusBubble;
		public int inGameSolve;
		public int preGameSpellCheck;

		public static GenericRewardJSONList GetDefault()
		{
			return new GenericRewardJSONList();
		}

		// Picks one package from the JSON text (a list of packages or a single one). With useWeights
		// each package's chance follows its weight; otherwise all are equally likely. Invalid or empty
		// text logs an error and gives the empty default package.
		public static GenericRewardJSONList PerformRandomRoll(string json, bool useWeights)
		{
			List<GenericRewardJSONList> packages = Parse(json);
			if (packages.Count == 0)
			{
				Debug.LogError("GenericRewardJSONList.PerformRandomRoll() - no reward packages in: " + json);
				return GetDefault();
			}

			int totalWeight = 0;
			if (useWeights)
			{
				foreach (GenericRewardJSONList package in packages)
				{
					totalWeight += Mathf.Max(0, package.weight);
				}
			}
			if (totalWeight <= 0)
			{
				return packages[UnityEngine.Random.Range(0, packages.Count)];
			}

			int roll = UnityEngine.Random.Range(0, totalWeight);
			foreach (GenericRewardJSONList package in packages)
			{
				roll -= Mathf.Max(0, package.weight);
				if (roll < 0)
				{
					return package;
				}
			}
			return packages[packages.Count - 1];
		}

		// The package as gifts, coins first; rewards of 0 are left out.
		public static List<GenericRewardGiftInfo> ToArrayList(GenericRewardJSONList rewards)
		{
			List<GenericRewardGiftInfo> gifts = new List<GenericRewardGiftInfo>();
			if (rewards == null)
			{
				return gifts;
			}

			AddGift(gifts, GenericRewardType.COINS, rewards.coins);
			AddGift(gifts, GenericRewardType.UNLIMITED_HEART_HOURS, rewards.unlimitedHearts);
			AddGift(gifts, GenericRewardType.HEARTS, rewards.hearts);
			AddGift(gifts, GenericRewardType.GOLDEN_SPINS, rewards.goldenSpin);
			AddGift(gifts, GenericRewardType.IN_GAME_VOWEL, rewards.inGameVowel);
			AddGift(gifts, GenericRewardType.IN_GAME_MEGA_SPIN, rewards.inGameSpin);
			AddGift(gifts, GenericRewardType.PREMIUM_SPIN_BOOSTER, rewards.preGameSpin);
			AddGift(gifts, GenericRewardType.PLUS_BUBBLE_BOOSTER, rewards.preGamePlusBubble);
			AddGift(gifts, GenericRewardType.IN_GAME_SOLVE, rewards.inGameSolve);
			AddGift(gifts, GenericRewardType.SPELL_CHECKER_BOOSTER, rewards.preGameSpellCheck);
			return gifts;
		}

		private static void AddGift(List<GenericRewardGiftInfo> gifts, GenericRewardType type, int amount)
		{
			if (amount != 0)
			{
				gifts.Add(GenericRewardGiftInfo.GetInstance(type, amount));
			}
		}

		private static List<GenericRewardJSONList> Parse(string json)
		{
			List<GenericRewardJSONList> packages = new List<GenericRewardJSONList>();
			if (string.IsNullOrEmpty(json))
			{
				return packages;
			}

			try
			{
				JToken root = JToken.Parse(json);
				if (root.Type == JTokenType.Array)
				{
					foreach (JToken item in root)
					{
						if (item.Type == JTokenType.Object)
						{
							packages.Add(item.ToObject<GenericRewardJSONList>());
						}
					}
				}
				else if (root.Type == JTokenType.Object)
				{
					packages.Add(root.ToObject<GenericRewardJSONList>());
				}
			}
			catch (JsonException e)
			{
				Debug.LogError("GenericRewardJSONList - invalid reward JSON: " + e.Message);
			}
			return packages;
		}
	}
}
