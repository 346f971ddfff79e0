/*
 * Turns a deeplink string into an action in the game. The link is routed by what it contains. A
 * link with "reward" is decoded as JSON and its rewards are shown in a popup, and a single coin
 * grant also credits the coins. A link with "iap" needs a "sku" and starts an impulse purchase.
 * Any other link must match one of a fixed set of names that open a screen or URL. The scene name
 * picks whether the Game or the WorldMapController found in the scene handles the action. The coin
 * amount from an iap link stays in currentRewardAmount until Analytics.Iap_Event uses it and
 * resets it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using QuameVio.ZallaVan;
using QuameVio.ZallaVan.GameEvents;
using UnityEngine;
using UnityEngine.SceneManagement;
using Messages = NowYouKnow.Compatibility.MiniJSON.Json;
using Hashtable = System.Collections.Hashtable;
using Sony;

namespace Sony
{
    public class Deeplinks : MonoBehaviour
    {
        /// <summary>
        /// The instance is only passed to logging calls. Process is static and does not require
        /// Init.
        /// </summary>
        private static Deeplinks instance;
        public static List<GenericRewardGiftInfo> deeplinkRewards = new List<GenericRewardGiftInfo>();
        /// <summary>
        /// Set by an "iap" deeplink and cleared by Analytics.Iap_Event once a purchase is reported.
        /// </summary>
        public static int currentRewardAmount = 0;
		private static Dictionary<string, int> wk;


        public void Init()
        {
            if (instance != null)
            {
                return;
            }
            instance = this;
        }

        public static void Process(string link)
        {
            SonyLog.Log(instance, "Processing deeplink: " + link);
            // Both objects are looked up by type in the loaded scene. A branch that uses one
            // assumes it exists, so a map action needs WorldMapController present, and vowelStore
            // or buyWheelSpin need Game.
            WorldMapController map = FindObjectOfType<WorldMapController>();
            Game game = FindObjectOfType<Game>();

            // This is a substring test checked before "iap", so any link that contains "reward"
            // anywhere takes this branch.
            if (link.Contains("reward"))
            {
                link = link.Replace("reward-", string.Empty);
                // Only the first "reward-" is meant to be removed. A decode that does not give an
                // object logs and stops without any popup.
                var data = MiniJSON.jsonDecode(link) as Hashtable;

                if (data == null)
                {
                    SonyLog.Error(instance, "Unable to decode rewards JSON.");
                    return;
                }
               
				int coins = data.ContainsKey("coins") ? Convert.ToInt32(data["coins"]) : 0;
				var rewards = ParseMessageRewards(data);

                
				//This is a weird case. A deeplink legacy creative that converted to the server sale. Backward compatibility
				if(coins > 0 && rewards.Count == 1) 
				{
					if (SceneManager.GetActiveScene().name == "Gameplay")
					{
						game.OpenPurchaseSuccessPopup (coins);
					} else
					{
						map.OpenPurchaseSuccessPopup (coins);
					}
						
					// Coins are credited only in this branch. The multi-reward branch only opens
					// the popup.
					QuameVio.ZallaVan.SaveService.instance.playerData.PurchaseCoins(coins, "gift", CoinEffector.REWARD);
				}
				else
				{
					
					if (SceneManager.GetActiveScene().name == "Gameplay")
					{
						game.OpenMultiRewardPopup(rewards.ToArray());
	                } else
					{
						map.OpenMultiRewardPopup(rewards.ToArray());
	                }
				}
            }
            else if (link.Contains("iap"))
            {
                link = link.Replace("iap-", string.Empty);
                var data = MiniJSON.jsonDecode(link) as Hashtable;

                if (data == null)
                {
                    SonyLog.Error(instance, "Unable to decode rewards JSON.");
                    return;
                }

                // Without a sku, the sale is dropped before any state changes.
                if (!data.ContainsKey("sku"))
                {
                    SonyLog.Error(instance, "Sku not supplied. Aborting sale deeplink.");
                    return;
                }

                var sku = data["sku"].ToString();

                var rewards = ParseMessageRewards(data);

               
                // If there is no coins key, currentRewardAmount keeps whatever value it already
                // had and that value is passed to the purchase.
                if (data.ContainsKey("coins"))
                {
                    currentRewardAmount = Convert.ToInt32(data["coins"]);
                }

                if (SceneManager.GetActiveScene().name == "Gameplay")
                {
                    game.OnImpulsePurchaseClicked(sku, rewards.ToArray(), currentRewardAmount);
                }
                else
                {
                    map.OnImpulsePurchaseClicked(sku, rewards.ToArray(), currentRewardAmount);
                }
            }
            else
            {
                // Names must match exactly. An unknown name does nothing.
                switch (link)
                {
                    case "Email_CS":
                        map.OnAboutPopupSupportClicked();
                        break;

                    case "Show_shop":
                        map.OnCurrencyStoreButtonClicked();
                        break;

                    case "Show_settings":
                        map.OpenSettingsPopup();
                        break;

                    case "Show_inbox":
                        map.OnInboxButtonClicked();
                        break;

                    case "Show_store":
                        Application.OpenURL("https://play.google.com/store/apps/details?id=com.example.wordpuzzle");
                        break;

                    case "Show_moregames":
                        Application.OpenURL("https://play.google.com/store/apps/developer?id=Example+Studio");
                        break;
                    case "requestPushPermission":
                        // Opens the app-settings URL scheme, not a web page.
                        Application.OpenURL("app-settings:");
                        break;
                    case "connectFacebook":
                        map.OnFacebookConnectDeeplinkClicked();
                        break;
                    case "partyboat":
                        map.OnCruiseShipButtonClicked();
                        break;
                    case "treasureHunt":
                        map.OpenCollectionPopup();
                        break;
                    case "saleIAM":
                        var iamSaleButton = FindObjectOfType<IamSaleButton>();
                        // The sale popup is shown only when the scene has an IamSaleButton. The
                        // method looks the button up a second time to call it.
                        if (iamSaleButton != null)
                        {
                            FindObjectOfType<IamSaleButton>().ShowIAM();
                        }
                        break;
                    case "startLevel":
                        // The level passed is one above the highest completed index.
                        var currentLevelNumber = SaveService.instance.playerData.highestLevelCompletedIndex + 1;
                        map.OnMapLevelButtonClicked(currentLevelNumber);
                        break;
                    case "spinWheel":
                        map.OpenDailyGiftWheelPopup();
                        break;
                    case "freeGoldenSpin":
                        map.OpenFreeGoldenSpin();
                        break;
                    case "vowelStore":
                        game.OnDeeplinkToVowelStore();
                        break;
                    case "buyWheelSpin":
                        game.OnDeeplinkToBuySpin();
                        break;
                }
            }
        }

        /// <summary>
        /// Builds one reward for each known key found, in a fixed order with coins first. Process
        /// relies on that order. Missing keys are skipped, so an empty payload gives an empty list.
        /// </summary>
        private static List<GenericRewardGiftInfo> ParseMessageRewards(Hashtable payload)
        {
            var rewards = new List<GenericRewardGiftInfo>();

            if (payload.ContainsKey("coins"))
            {
                rewards.Add(GenericRewardGiftInfo.GetInstance(GenericRewardType.COINS, Convert.ToInt32(payload["coins"])));
            }

            if (payload.ContainsKey("hearts"))
            {
                rewards.Add(GenericRewardGiftInfo.GetInstance(GenericRewardType.HEARTS, Convert.ToInt32(payload["hearts"])));
            }

            if (payload.ContainsKey("unlimitedHearts"))
            {
                // The value is multiplied by 60, so 2 becomes 120.
                rewards.Add(GenericRewardGiftInfo.GetInstance(GenericRewardType.UNLIMITED_HEART_HOURS, Convert.ToInt32(payload["unlimitedHearts"])*60));
            }

            // Booster keys are the enum member names as strings, so they must match the enum names
            // exactly.
            if (payload.ContainsKey(TrackedBoosterType.Ingame_MegaSpin.ToString()))
            {
                rewards.Add(GenericRewardGiftInfo.GetInstance(GenericRewardType.IN_GAME_MEGA_SPIN, Convert.ToInt32(payload[TrackedBoosterType.Ingame_MegaSpin.ToString()])));
            }

            if (payload.ContainsKey(TrackedBoosterType.Ingame_Solve.ToString()))
            {
                rewards.Add(GenericRewardGiftInfo.GetInstance(GenericRewardType.IN_GAME_SOLVE, Convert.ToInt32(payload[TrackedBoosterType.Ingame_Solve.ToString()])));
            }

            if (payload.ContainsKey(TrackedBoosterType.Ingame_Vowel.ToString()))
            {
                rewards.Add(GenericRewardGiftInfo.GetInstance(GenericRewardType.IN_GAME_VOWEL, Convert.ToInt32(payload[TrackedBoosterType.Ingame_Vowel.ToString()])));
            }

            if (payload.ContainsKey(TrackedBoosterType.Pregame_MegaSpin.ToString()))
            {
                rewards.Add(GenericRewardGiftInfo.GetInstance(GenericRewardType.PREMIUM_SPIN_BOOSTER, Convert.ToInt32(payload[TrackedBoosterType.Pregame_MegaSpin.ToString()])));
            }

            if (payload.ContainsKey(TrackedBoosterType.Pregame_PlusBubbles.ToString()))
            {
                rewards.Add(GenericRewardGiftInfo.GetInstance(GenericRewardType.PLUS_BUBBLE_BOOSTER, Convert.ToInt32(payload[TrackedBoosterType.Pregame_PlusBubbles.ToString()])));
            }

            if (payload.ContainsKey(TrackedBoosterType.Pregame_SpellCheck.ToString()))
            {
                rewards.Add(GenericRewardGiftInfo.GetInstance(GenericRewardType.SPELL_CHECKER_BOOSTER, Convert.ToInt32(payload[TrackedBoosterType.Pregame_SpellCheck.ToString()])));
            }

            if (payload.ContainsKey(TrackedBoosterType.Golden_Spins.ToString()))
            {
                rewards.Add(GenericRewardGiftInfo.GetInstance(GenericRewardType.GOLDEN_SPINS, Convert.ToInt32(payload[TrackedBoosterType.Golden_Spins.ToString()])));
            }

            return rewards;
        }
    }
}
