/*
 * Fills static tables of tuning constants from the GameConstants JSON text asset in Resources,
 * first on Init and again each time OnSwrveResourcesUpdated is called. Each load parses the whole
 * file and builds new ints, strings and customizedRewards dictionaries, assigning each one only
 * after it is fully built. A missing or unparsable file is logged and leaves the previous values
 * untouched. After a successful load ConstantsLoaded becomes true and ConstantsLoadedEvent fires,
 * on every reload and not only the first.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

// Server-tuned constants. Swrve serves them as resources; the defaults in Resources/GameConstants
// are what it serves until it answers, and here they are all it serves.
public class GameConstants : MonoBehaviour
{
	[Serializable]
	public class IamSaleInfo
	{
		public string saleId;
		public string triggerName;
		public string saleSku;
		public int maxPurchases;
		public DateTimeOffset endDate;
	}

	[Serializable]
	public class NotificationRuleSet
	{
		public bool allowFirstSession = true;
		public bool allowCoinsLeft = true;
		public bool allowTreasureHunt = true;
		public bool allowHeartsFull = true;
		public bool allowDailySpin = true;
		public bool allowCompleteMap = true;
	}

	private const string DefaultsResourcePath = "GameConstants";

	/// <summary>
	/// Replaced with a new dictionary on each load, so code holding the old reference keeps seeing
	/// the old values.
	/// </summary>
	public static Dictionary<string, int> ints = new Dictionary<string, int>();
	public static Dictionary<string, string> strings = new Dictionary<string, string>();
	// Each value is the JSON text of a customizable reward, as Swrve serves it.
	public static Dictionary<string, string> customizedRewards = new Dictionary<string, string>();
	/// <summary>
	/// Null when the JSON has no iamSaleInfo entry or that entry is JSON null.
	/// </summary>
	public static IamSaleInfo iamSaleInfo;
	/// <summary>
	/// Goes back to the all-true defaults when a load finds no notificationRules entry.
	/// </summary>
	public static NotificationRuleSet NotificationRules = new NotificationRuleSet();

	public static bool ConstantsLoaded { get; private set; }
	public static event Action ConstantsLoadedEvent;

	public void Init()
	{
		LoadConstants();
	}

	public static void OnSwrveResourcesUpdated()
	{
		LoadConstants();
	}

	// Coin packs are sold as "coinspack1" to "coinspack6", possibly behind a store prefix.
	public static int GetCurrencyRewardForProductId(string productId)
	{
		if (string.IsNullOrEmpty(productId))
		{
			return 0;
		}
		// Example: "store.CoinsPack3" matches pack 3 (case is ignored) and returns
		// ints["COINPACK3_AMOUNT"], or 0 when that key is absent.
		for (int pack = 1; pack <= 6; pack++)
		{
			if (productId.EndsWith("coinspack" + pack, StringComparison.OrdinalIgnoreCase))
			{
				int amount;
				return ints.TryGetValue("COINPACK" + pack + "_AMOUNT", out amount) ? amount : 0;
			}
		}
		return 0;
	}

	private static void LoadConstants()
	{
		TextAsset defaults = Resources.Load<TextAsset>(DefaultsResourcePath);
		if (defaults == null)
		{
			LogIt.Error(nameof(GameConstants), "Missing Resources/" + DefaultsResourcePath);
			return;
		}

		JObject root;
		try
		{
			root = JObject.Parse(defaults.text);
		}
		catch (JsonException e)
		{
			LogIt.Error(nameof(GameConstants), "Unable to parse " + DefaultsResourcePath + ": " + e.Message);
			return;
		}

		Dictionary<string, int> newInts = new Dictionary<string, int>();
		Dictionary<string, string> newStrings = new Dictionary<string, string>();
		Dictionary<string, string> newRewards = new Dictionary<string, string>();
		foreach (JProperty property in Section(root, "ints"))
		{
			newInts[property.Name] = property.Value.Value<int>();
		}
		foreach (JProperty property in Section(root, "strings"))
		{
			newStrings[property.Name] = property.Value.Value<string>();
		}
		foreach (JProperty property in Section(root, "customizedRewards"))
		{
			// A reward given as a JSON object rather than a string is stored as its compact JSON
			// text, so every value is JSON text.
			newRewards[property.Name] = property.Value.Type == JTokenType.String
				? property.Value.Value<string>()
				: property.Value.ToString(Formatting.None);
		}

		ints = newInts;
		strings = newStrings;
		customizedRewards = newRewards;
		JToken sale = root["iamSaleInfo"];
		iamSaleInfo = sale == null || sale.Type == JTokenType.Null ? null : sale.ToObject<IamSaleInfo>();
		JToken rules = root["notificationRules"];
		NotificationRules = rules == null ? new NotificationRuleSet() : rules.ToObject<NotificationRuleSet>();

		ConstantsLoaded = true;
		LogIt.Log(nameof(GameConstants), "Loaded " + ints.Count + " ints and " + strings.Count + " strings.");
		// Fires after every successful load, including reloads.
		if (ConstantsLoadedEvent != null)
		{
			ConstantsLoadedEvent();
		}
	}

	private static IEnumerable<JProperty> Section(JObject root, string name)
	{
		JObject section = root[name] as JObject;
		// A missing section, or one that is not a JSON object, yields no properties, so its
		// dictionary ends up empty.
		return section == null ? new JProperty[0] : section.Properties();
	}
}
