/*
 * Builds analytics payloads for game events and passes each one to the inherited Finalize_*
 * methods on a single shared instance. Init registers the first caller as that instance, and
 * almost every static method then uses it without a null check, so Init must run before any event
 * is logged. GetStandardPayload adds player fields to the data when save data is available. A few
 * methods also send data to Swrve. Iap_Event reads and clears the coin amount that Deeplinks
 * stores for a pending sale.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DeltaDNA;
using Newtonsoft.Json;
using Facebook.Unity;
using UnityEngine.SceneManagement;
using NowYouKnow.Compatibility.MiniJSON;
using STP.Util;
using UnityEngine;
using UnityEngine.Networking;
using Random = UnityEngine.Random;
using UnityEngine.Purchasing;
using Product = UnityEngine.Purchasing.Product;
using QuameVio.ZallaVan;

namespace Sony
{
	public enum FPSTrackType
	{
		UNKNOWN,
		HOME,
		GAME
	}

	/// <summary>
	/// Each event is a dictionary built with Add, so a key added twice throws ArgumentException.
	/// </summary>
	public class Analytics : AnalyticsBase
	{
		private static Analytics instance;
		public static bool IsPlayingCruiseShip;

		public static string TREASURE_PREF_LEVELNUM = "LevelNumberTreasurePref";
		public static string TREASURE_PREF_TIMESTAMP = "LevelNumberTreasureTimeStamp";

		private static PlayerData playerData
		{
			// This returns null for the first two frames. Every caller checks for null and then
			// skips the player fields, so early events still send without them.
			get { return Time.frameCount <= 2 ? null : SaveService.instance.playerData; }
		}

		public override void Init()
		{
			// Only the first Init is kept. Later calls return before base.Init, so the base setup
			// runs once.
			if (instance != null)
			{
				return;
			}

			instance = this;

			base.Init();
		}

		protected override void RunWhenInitialized()
		{
		}

		protected override Dictionary<string, object> GetStandardPayload()
		{
			// The client version is always included. The player fields are added only when
			// playerData is not null.
			Dictionary<string, object> extraStandardData = new Dictionary<string, object>();

			extraStandardData.Add("clientVersion", CurrentBundleVersion.version);

			if (playerData != null)
			{
				// The value is two above the completed index, so an index of 4 is reported as
				// level 6.
				extraStandardData.Add("levelNumber", playerData.highestLevelCompletedIndex + 2);
				extraStandardData.Add("userCoins", playerData.GetCoins());
				extraStandardData.Add("userHearts", playerData.life);

				#region A/B COHORTS
				// These GameConstants lookups must have their keys present, or reading them fails
				// while the payload is being built.
				extraStandardData.Add("challengeCohort", GameConstants.strings["CHALLENGES_DATA_GROUP"]);
				extraStandardData.Add("levelDataCohort", GameConstants.strings["LEVEL_DATA_GROUP"]);
				extraStandardData.Add("cruiseShipCohort", GameConstants.strings["CRUISE_DATA_GROUP"]);
				#endregion
			}

			return extraStandardData;
		}

		/// <summary>
		/// Sends a "basicEvent" with the given name as itemName. Like most methods here, it needs
		/// Init to have run first.
		/// </summary>
		public static void Basic_Event(string elementName)
		{
			Dictionary<string, object> basic_event = new Dictionary<string, object>();

			basic_event.Add("eventName", "basicEvent");
			basic_event.Add("itemName", elementName);

			instance.Finalize_Game_Event(basic_event);
		}

		public static void Custom_Event(string eventName, Dictionary<string, object> payload = null)
		{
			// "eventName" is added first, so a payload that also has an "eventName" key throws
			// ArgumentException on Add. A null payload sends just the name.
			Dictionary<string, object> custom_event = new Dictionary<string, object>();

			custom_event.Add("eventName", eventName);

			if (payload != null)
			{
				foreach (KeyValuePair<string, object> pair in payload)
				{
					custom_event.Add(pair.Key, pair.Value);
				}
			}

			instance.Finalize_Game_Event(custom_event);
		}

		public static void VirtualPurchase_Event(string productName, int productPrice, int levelNumber)
		{
			Dictionary<string, object> virtualPurchase_event = new Dictionary<string, object>();
			// -1 means no level, and the levelNumber key is then left out of the payload.
			if (levelNumber != -1)
			{
				virtualPurchase_event.Add("levelNumber", levelNumber);
			}

			instance.Finalize_VirtualPurchase_Event(productName, productPrice, virtualPurchase_event);
			SonyLog.Log(instance, "Analytics Virtual Purchase event logged: " + productName);

			// Also send the virtual purchase to Swrve
			SwrveComponent.Instance.SDK.Purchase(productName, "coins", (long) productPrice, 1);
		}

		/// <summary>
		/// The coin amount comes from a pending deeplink sale if one is set, and from the product
		/// table otherwise.
		/// </summary>
		public static void Iap_Event(Product p)
		{
			SonyLog.Log(instance, "Received an analytics event to send for product purchased: " + p.definition.id);

			int coinsToAward = 0;
			// Deeplinks sets currentRewardAmount from an "iap" link. Resetting it to 0 here makes
			// it apply to only one purchase, so the next purchase falls back to GameConstants.
			if (Deeplinks.currentRewardAmount != 0)
			{
				coinsToAward = Deeplinks.currentRewardAmount;
				Deeplinks.currentRewardAmount = 0;
			}
			else
			{
				coinsToAward = GameConstants.GetCurrencyRewardForProductId(p.definition.id);
			}

			// An amount of zero or less is only logged. The event is still sent with that amount.
			if (coinsToAward <= 0)
			{
				SonyLog.Error(instance, "Got coinsToAward " + coinsToAward + " for " + p.definition.id);
			}

			var payload = new Dictionary<string, object>();
			instance.Finalize_Iap_Event(p, "coins", coinsToAward, payload);
		}

		//Coin events included in Economy Propensity
		public static void Coins_Event(QuameVio.ZallaVan.CoinEffector coinEffectorReason, int amount, string details = "")
		{
			// This is the only event method that checks for a missing instance. It logs and drops
			// the event instead of throwing.
			if (instance == null)
			{
				LogIt.Error(nameof(Analytics), "null instance");
				return;
			}

			Dictionary<string, object> coins_event = new Dictionary<string, object>();

			coins_event.Add("eventName", "coinsEvent");
			coins_event.Add("itemAmount", amount);
			coins_event.Add("coinsEffector", coinEffectorReason);
			// The details key is left out when the text is null or empty.
			if (!string.IsNullOrEmpty(details))
			{
				coins_event.Add("details", details);
			}

			instance.Finalize_Game_Event(coins_event);
		}

		public static void CruiseShip_Event(CruiseShipEffector effector, string id, int beatenLevelNumber)
		{
			// A null or empty id drops the event after logging.
			if (string.IsNullOrEmpty(id))
			{
				LogIt.Error(nameof(Analytics), "missing the CruiseShip_Event id.");
				return;
			}

			Dictionary<string, object> cruiseShip_event = new Dictionary<string, object>();

			cruiseShip_event.Add("eventName", "cruiseShipEvent");
			cruiseShip_event.Add("cruiseId", id);
			cruiseShip_event.Add("cruiseLevelNumber", beatenLevelNumber);
			cruiseShip_event.Add("cruiseShipEffector", effector);

			instance.Finalize_Game_Event(cruiseShip_event);
		}

		public static void FB_Connect_Attempt(string location)
		{
			// An empty location is logged and then sent as "unknown" rather than dropped.
			if (string.IsNullOrEmpty(location))
			{
				SonyLog.Error(instance, "We should not be sending an unknown 'location'.");
				location = "unknown";
			}

			Dictionary<string, object> FB_event = new Dictionary<string, object>();

			FB_event.Add("eventName", "facebookEvent");
			FB_event.Add("facebookEffector", FacebookEffector.ATTEMPT_LOGIN);
			// An attempt is always reported as successful. itemAmount carries the configured
			// incentive reward.
			FB_event.Add("isSuccess", true);
			FB_event.Add("location", location);
			FB_event.Add("itemAmount", GameConstants.ints["FACEBOOK_INCENTIVE_REWARD"]);

			instance.Finalize_Game_Event(FB_event);
		}

		public static void FB_Event(FacebookEffector effector, string location, bool success, int amount = 0, string error = "", string rewardName = "", int rewardAmount = 0, string facebookId = "")
		{
			Dictionary<string, object> FB_event = new Dictionary<string, object>();

			FB_event.Add("eventName", "facebookEvent");
			FB_event.Add("facebookEffector", effector);
			FB_event.Add("isSuccess", success);

			// Each optional field below is added only when it is non-empty or non-zero, so the
			// default arguments leave those keys out.
			if (effector == FacebookEffector.LOGIN)
			{
				FB_event.Add("itemAmount", GameConstants.ints["FACEBOOK_INCENTIVE_REWARD"]);
			}

			if (!string.IsNullOrEmpty(facebookId))
			{
				FB_event.Add("facebookId", facebookId);
			}

			if (!string.IsNullOrEmpty(location))
			{
				FB_event.Add("location", location);
			}

			if (!string.IsNullOrEmpty(error))
			{
				FB_event.Add("details", error);
			}

			if (!string.IsNullOrEmpty(rewardName))
			{
				FB_event.Add("itemName", rewardName);
			}

			if (rewardAmount != 0)
			{
				FB_event.Add("itemAmount", rewardAmount);
			}

			if (amount != 0)
			{
				FB_event.Add("amount", amount);
			}

			instance.Finalize_Game_Event(FB_event);
		}

		//Heart events included in Economy Propensity
		public static void Hearts_Event(HeartsEffector effector, int amount)
		{
			Dictionary<string, object> heart_event = new Dictionary<string, object>();

			heart_event.Add("eventName", "heartsEvent");
			heart_event.Add("itemAmount", amount);
			heart_event.Add("heartsEffector", effector);

			instance.Finalize_Game_Event(heart_event);
		}

		public static void Load_Track(LoadType type, float timeToLoad, int levelNumber = -1)
		{
			Dictionary<string, object> payload = new Dictionary<string, object>();

			// levelNumber defaults to -1 and is sent even then, unlike VirtualPurchase_Event,
			// which leaves it out.
			payload.Add("eventName", "loadTime");
			payload.Add("amount", timeToLoad);
			payload.Add("location", type);
			payload.Add("deviceName", ClientInfo.DeviceName);
			payload.Add("currentLevelNumber", levelNumber);

			instance.Finalize_Game_Event(payload);
		}

		public static void FPS_Track_Level(int levelNumber, float averageFPS, float averageMS, float lowestFPS, float lowestMS, float highestAverageRollingFPS, float highestAverageRollingMS, float lowestAverageRollingFPS, float lowestAverageRollingMS, int stutterFrameCount)
		{
			Dictionary<string, object> payload = new Dictionary<string, object>();

			payload.Add("eventName", "performance");
			// Every performance event from this method is tagged GAME.
			payload.Add("location", FPSTrackType.GAME.ToString());
			payload.Add("deviceName", ClientInfo.DeviceName);
			payload.Add("currentLevelNumber", levelNumber);
			payload.Add("averageFPS", averageFPS);
			payload.Add("averageMS", averageMS);
			payload.Add("lowestFPS", lowestFPS);
			payload.Add("lowestMS", lowestMS);
			payload.Add("highestAverageRollingFPS", highestAverageRollingFPS);
			payload.Add("highestAverageRollingMS", highestAverageRollingMS);
			payload.Add("lowestAverageRollingFPS", lowestAverageRollingFPS);
			payload.Add("lowestAverageRollingMS", lowestAverageRollingMS);
			payload.Add("stutterFrameCount", stutterFrameCount);

			instance.Finalize_Game_Event(payload);
		}

		public static void LogPlayerInventory()
		{
			// The month and day are joined with no separator in UTC, so 7 March becomes "37".
			string timeStamp = System.DateTime.UtcNow.Month.ToString() +
			                   System.DateTime.UtcNow.Day.ToString();

			// With no save data yet, nothing is sent and the PlayerPrefs timestamp is not updated.
			if (playerData != null)
			{
				Dictionary<string, object> userEvent = new Dictionary<string, object>();
				userEvent.Add("eventName", "userProperties");
				userEvent.Add("booster_prePlusBubbles", playerData.GetTrackedBoosterQuantity(TrackedBoosterType.Pregame_PlusBubbles));
				userEvent.Add("booster_preMegaSpin", playerData.GetTrackedBoosterQuantity(TrackedBoosterType.Pregame_MegaSpin));
				userEvent.Add("booster_preSpellCheck", playerData.GetTrackedBoosterQuantity(TrackedBoosterType.Pregame_SpellCheck));
				userEvent.Add("booster_megaSpin", playerData.GetTrackedBoosterQuantity(TrackedBoosterType.Ingame_MegaSpin));
				userEvent.Add("booster_solve", playerData.GetTrackedBoosterQuantity(TrackedBoosterType.Ingame_Solve));
				userEvent.Add("booster_vowel", playerData.GetTrackedBoosterQuantity(TrackedBoosterType.Ingame_Vowel));
				instance.Finalize_Game_Event(userEvent);
				// The timestamp is written only after the event has been handed off.
				PlayerPrefs.SetString("InventoryLastUpdatedOn", timeStamp);
			}
		}

		public static void Mission_Event(Effector effector, int missionId, string rewardType, string rewardQuantity, int minsSinceStart, int progress, int goal)
		{
			Dictionary<string, object> missionEvent = new Dictionary<string, object>();

			missionEvent.Add("eventName", "missionEvent");

			missionEvent.Add("effector", effector);

			// The mission id is sent as a string, not a number.
			missionEvent.Add("missionID", missionId.ToString());

			missionEvent.Add("rewardName", rewardType);

			missionEvent.Add("rewardDetails", rewardQuantity);

			missionEvent.Add("progress", progress);

			missionEvent.Add("goal", goal);

			// A started mission always reports 0 minutes. Any other effector reports
			// minsSinceStart.
			if (effector == Effector.started)
			{
				missionEvent.Add("amount", 0);
			}
			else
			{
				missionEvent.Add("amount", minsSinceStart);
			}

			instance.Finalize_Game_Event(missionEvent);
		}

		/*Used to track brief popups that open to remind players to solve
       The location can be the source of the open of the RUP...
       These are done with key locals and conditions within the scripts*/
		public static void Solve_Event(int cost, string location, int numberOfAttempts, bool isSuccess)
		{
			Dictionary<string, object> solve_event = new Dictionary<string, object>();

			solve_event.Add("eventName", "solveEvent");

			solve_event.Add("amount", cost); //Applies when successful or at outro

			solve_event.Add("location", location);

			solve_event.Add("itemAmount", numberOfAttempts); //Number of attempts

			solve_event.Add("isSuccess", isSuccess);

			instance.Finalize_Game_Event(solve_event);
		}

		//Spin event... complete Payload for Economy Propensity
		public static void Spin_Event(SpinType spinType, int levelNum, string rewardName, int rewardAmount = -1)
		{
			// An empty reward name is logged and replaced with "unknown". rewardAmount keeps its
			// default of -1 when it is not given.
			if (string.IsNullOrEmpty(rewardName))
			{
				SonyLog.Error(instance, "We should not be sending an 'unknown' reward name.");
				rewardName = "unknown";
			}

			Dictionary<string, object> spin_event = new Dictionary<string, object>();

			spin_event.Add("eventName", "spinEvent");
			spin_event.Add("spinType", spinType);
			spin_event.Add("itemName", rewardName);
			spin_event.Add("itemAmount", rewardAmount);

			instance.Finalize_Game_Event(spin_event);
		}

		public static void StarChest_Event(int chestNumber, int coinReward, List<BoosterRewardTouple> boosters)
		{
			Dictionary<string, object> chest_event = new Dictionary<string, object>();

			chest_event.Add("eventName", "starChest");
			chest_event.Add("itemAmount", chestNumber);
			chest_event.Add("amount", coinReward);

			// Each reward type maps to one fixed key. Types not listed in the switch are skipped.
			// Two entries of the same listed type throw on the second Add.
			for (int i = 0; i < boosters.Count; i++)
			{
				switch (boosters[i].reward)
				{
					case GenericRewardType.UNLIMITED_HEART_HOURS:
						chest_event.Add("booster_unlimitedHearts", boosters[i].quantity);
						break;
					// The spell-check booster is reported under the "booster_starBomb" key.
					case GenericRewardType.SPELL_CHECKER_BOOSTER:
						chest_event.Add("booster_starBomb", boosters[i].quantity);
						break;
					case GenericRewardType.PREMIUM_SPIN_BOOSTER:
						chest_event.Add("booster_preMegaSpin", boosters[i].quantity);
						break;
					case GenericRewardType.PLUS_BUBBLE_BOOSTER:
						chest_event.Add("booster_prePlusBubbles", boosters[i].quantity);
						break;
					case GenericRewardType.IN_GAME_VOWEL:
						chest_event.Add("booster_vowel", boosters[i].quantity);
						break;
				}
			}

			instance.Finalize_Game_Event(chest_event);
		}

		//Store events complete Payload for Economy Propensity
		public static void Store_Event(StoreType type, StoreEffector effector, string location, int amount = 0, string productName = "")
		{
			// This only logs when exactly one of amount and productName is given. The event is
			// still sent. A null productName does not equal string.Empty, so it counts as given.
			if (amount == 0 && productName != string.Empty || amount != 0 && productName == string.Empty)
			{
				SonyLog.Error(instance, "We should have BOTH 'amount' and 'productName', not one or the other.");
			}

			Dictionary<string, object> store_event = new Dictionary<string, object>();

			store_event.Add("eventName", "storeEvent");
			store_event.Add("storeEffector", effector);
			store_event.Add("itemType", type.ToString());
			store_event.Add("location", location);

			// itemName and itemAmount are each added only when given, so an event with neither has
			// just the effector, type and location.
			if (productName != string.Empty)
			{
				store_event.Add("itemName", productName);
			}

			if (amount != 0)
			{
				store_event.Add("itemAmount", amount);
			}

			instance.Finalize_Game_Event(store_event);
		}

		public static void WeeklyChallenge_Event(CruiseShipEffector effector, int progress = 0)
		{
		}

		public static void Tutorial_Event(TutorialNames tutorial)
		{
			Dictionary<string, object> payload = new Dictionary<string, object>();

			payload.Add("eventName", "tutorial");

			payload.Add("itemName", tutorial.ToString());

			// amount is the enum's integer value, and itemName is its name.
			payload.Add("amount", (int)tutorial);

			instance.Finalize_Game_Event(payload);
		}

		//A/B Testing Event... No payload
		public static void ABTest_Event()
		{
			// Sends one event for each of the six cohort strings. Any cohort set to "CONTROL" is
			// skipped.
			InternalABTestEvent(GameConstants.strings["AB_COHORT_1"]);
			InternalABTestEvent(GameConstants.strings["AB_COHORT_2"]);
			InternalABTestEvent(GameConstants.strings["AB_COHORT_3"]);
			InternalABTestEvent(GameConstants.strings["AB_COHORT_4"]);
			InternalABTestEvent(GameConstants.strings["AB_COHORT_5"]);
			InternalABTestEvent(GameConstants.strings["AB_COHORT_6"]);
		}

		private static void InternalABTestEvent(string value)
		{
			// The match is exact and case-sensitive.
			if (value == "CONTROL")
			{
				return;
			}

			Dictionary<string, object> ab_event = new Dictionary<string, object>();

			ab_event.Add("eventName", "abTest");

			ab_event.Add("abCohort", value);  //Value of the test... client should throw an event during session start for each test

			instance.Finalize_Game_Event(ab_event);
		}

		public static void SetCurrentPlayLevelForSwrve(int level)
		{
			// Also set the player's tag so we can use it in user segmentation
			Dictionary<string, string> userUpdate = new Dictionary<string, string>() {{"currentPlayLevel", level.ToString()}};
			SwrveComponent.Instance.SDK.UserUpdate(userUpdate);
		}

		public static void SwrveNamedEvent(string name, Dictionary<string, string> payload = null)
		{
			String log = String.Empty;

			if (payload != null)
			{
				foreach (KeyValuePair<string, string> pair in payload)
				{
					log += "--> " + pair.Key + " : " + pair.Value + "\n";
				}
			}

			// The payload may be null and is passed on as it is.
			SwrveComponent.Instance.SDK.NamedEvent(name, payload);
		}

		public static int GetGroupedLevelNumber(int level)
		{
			// everything <= 200 doesn't need grouping, but we can't always predict what levels they won't see
			// so we'll group <= 200 individually, and groups everything int = 10 after
			int levelNumber = level;
			// Levels above 200 round down to a multiple of 10, so 237 becomes 230 and 201 becomes
			// 200. Levels 101 to 200 round down to a multiple of 5, so 137 becomes 135. Level 100
			// and below, including zero and negatives, are returned unchanged.
			if (levelNumber > 200)
			{
				levelNumber = (int)(Mathf.Floor(levelNumber / 10.0f) * 10);
			}
			else if (levelNumber > 100)
			{
				// NOTE: this is a bit of an experimental thng... we're going to auto-group levels each 5 from 100 - 200 to see how it affects the swrve chart rendering
				levelNumber = (int)(Mathf.Floor(levelNumber / 5.0f) * 5);
			}

			return levelNumber;
		}

		public static int GetGroupedWorldNumber(int level)
		{
			// The world index counts from zero, so adding 1 gives a number that counts from one.
			int worldIndex = LocalLevelDatabase.GetWorldIndex(level);

			return worldIndex + 1;
		}
	}
}
