// The popup prefabs that the two popup services load from Resources, and the services' configs, as
// the prefab and scene files would hold them. Each popup is its class on an object that also holds
// the Animator it runs on (its "IsOn" bool enters the states that AnimatorPopupIntro/Outro watch) and
// the CanvasGroup it blocks input with; the wiring adds the children its serialized fields name.
using System;
using System.Collections.Generic;
using System.Reflection;
using QuameVio.BubbleShooter;
using QuameVio.Frameworks.Localization;
using QuameVio.Lannodex;
using QuameVio.Minimap;
using QuameVio.Popups;
using QuameVio.ZallaVan;
using UnityEngine;
using UnityEngine.UI;
using ClosePopup = QuameVio.BubbleShooter.ClosePopup;
using ConfirmPopup = QuameVio.BubbleShooter.ConfirmPopup;
using ConfirmCancelPopup = QuameVio.BubbleShooter.ConfirmCancelPopup;
using PopupService = QuameVio.BubbleShooter.PopupService;

namespace Player
{
	public static class Popups
	{
		const string Folder = "Popups/";
		const string IsOn = "IsOn";
		const string DimPopup = Folder + "DimPopup";

		// Each key the code opens, and the class its callers ask for.
		static readonly Dictionary<string, Type> s_popups = new Dictionary<string, Type>
		{
			{ "AboutPopup", typeof(AboutPopup) },
			{ "AddBubblesPopup", typeof(PurchaseConfirmationPopup) },
			{ "AskForLivesPopup", typeof(SendOrRequestLivesPopup) },
			{ "AskFriendsPopup", typeof(ConfirmCancelPopup) },
			{ "BonusModeHintPopup", typeof(BonusModeHintPopup) },
			{ "BonusSolvePopup", typeof(ConfirmCancelPopup) },
			{ "BoosterFTUE", typeof(ConfirmPopup) },
			{ "BoosterFTUEGiftPopup", typeof(BoosterFTUEGiftPopup) },
			{ "BuyHeartsPopup", typeof(BuyHeartsPopup) },
			{ "BuySpinComfirmPopup", typeof(ConfirmCancelPopup) },
			{ "BuySpinPopup", typeof(PurchaseConfirmationPopup) },
			{ "CollectionFTUE", typeof(CollectionFTUEPopup) },
			{ "CollectionPopup", typeof(CollectionPopup) },
			{ "CollectionRewardFTUE", typeof(CollectionCompletePopup) },
			{ "ConnectingPopup", typeof(AnimatorPopup) },
			{ "ConnectionFailedPopup", typeof(ConfirmPopup) },
			{ "CurrencyStorePopup", typeof(TempCurrencyStorePopup) },
			{ "DailyGiftWheelPopup", typeof(DailyWheelPopup) },
			{ "DailySpinTutorialPopup", typeof(ConfirmPopup) },
			{ "DebugMenuPopup", typeof(DebugPopup) },
			{ "EventTabFTUE", typeof(CloseWithPointerPopup) },
			{ "ExpandingStorePopup", typeof(ExpandingStorePopup) },
			{ "FacebookPopup", typeof(FacebookPopup) },
			{ "FreeCoinsPopup", typeof(PurchaseSuccessfulPopup) },
			{ "GuessALetterKeyboard", typeof(GuessALetterKeyboard) },
			{ "InboxPopup", typeof(InboxPopup) },
			{ "LannodexMinimapEventCollectPrizePopup", typeof(LannodexMinimapEventCollectPrizePopup) },
			{ "LannodexMinimapEventFTUEPopup", typeof(MinimapMetaFtuePopup) },
			{ "LannodexMinimapEventTimeRunningOutPopup", typeof(MinimapMetaTimeRunningOutPopup) },
			{ "LevelInfoPopup", typeof(LevelInfoPopup) },
			{ "LosePopup", typeof(SoClosePopup) },
			{ "LowBubblesFTUEPopup", typeof(ConfirmPopup) },
			{ "MinimapMetaEventEnded", typeof(ClosePopup) },
			{ "MinimapMetaFtuePopup", typeof(MinimapMetaFtuePopup) },
			{ "MinimapMetaTimeRunningOutPopup", typeof(MinimapMetaTimeRunningOutPopup) },
			{ "MultiRewardPopup", typeof(MultiRewardPopup) },
			{ "NewWorldPopup", typeof(NewWorldPopup) },
			{ "NoConnectionPopup", typeof(ConfirmPopup) },
			{ "PausePopup", typeof(PausePopup) },
			{ "PurchaseFailPopup", typeof(ConfirmPopup) },
			{ "PurchaseInitiatedPopup", typeof(ConfirmPopup) },
			{ "PurchaseSuccessfulPopup", typeof(PurchaseSuccessfulPopup) },
			{ "PushNotificationPopup", typeof(PushNotificationPopup) },
			{ "RequestSentPopup", typeof(ConfirmPopup) },
			{ "RescueStellaPopup", typeof(ConfirmCancelPopup) },
			{ "ReturnToMapPopup", typeof(ConfirmCancelPopup) },
			{ "ReturnToMapPopupLoseHeart", typeof(ConfirmCancelPopup) },
			{ "RewardPopup", typeof(RewardChestPopup) },
			{ "SecondChancePopup", typeof(SecondChancePopup) },
			{ "SendLivesPopup", typeof(SendOrRequestLivesPopup) },
			{ "SettingsPopup", typeof(SettingsPopup) },
			{ "SolveThePuzzleKeyboard", typeof(SolveThePuzzleKeyboard) },
			{ "SolveThePuzzlePopup", typeof(PurchaseConfirmationPopup) },
			{ "StarChestFTUE", typeof(CloseWithPointerPopup) },
			{ "StarChestFTUEPopUp", typeof(ClosePopup) },
			{ "StarRewardChestPopup", typeof(StarChestRewardPopup) },
			{ "StellaAvailablePopup", typeof(ConfirmCancelPopup) },
			{ "StellaRescuedPopup", typeof(ConfirmCancelPopup) },
			{ "TreasureHuntFTUE", typeof(ConfirmPopup) },
			{ "TreasureRewardPopup", typeof(TreasureRewardPopup) },
			{ "TreasureWinPopup", typeof(WinPopup) },
			{ "TreasureWinPopupMissions", typeof(WinPopup) },
			{ "TutorialPopup", typeof(TutorialTooltipPopup) },
			{ "UnlimitedHeartsPopup", typeof(ConfirmCancelPopup) },
			{ "VowelStorePopup", typeof(TempVowelStorePopup) },
			{ "WheelPopup", typeof(WheelPopup) },
			{ "WheelPopupFast", typeof(WheelPopupFast) },
			{ "WinPopup", typeof(WinPopup) },
			{ "WinPopupMissions", typeof(WinPopup) },
		};

		public static void Register()
		{
			foreach (KeyValuePair<string, Type> kv in s_popups)
			{
				string key = kv.Key;
				Type type = kv.Value;
				EngineHost.RegisterPrefab(Folder + key, () => Popup(key, type));
			}
			EngineHost.RegisterPrefab(DimPopup, () => Popup("DimPopup", typeof(AnimatorPopup)));
			EngineHost.RegisterPrefab("PopupService", NewService);
		}

		// Every popup service the scene holds (the wiring makes it a child of the scene's
		// initializer). Called from the scene's Setup.
		public static void Configure(GameObject[] roots)
		{
			foreach (GameObject root in roots)
				foreach (PopupService service in root.GetComponentsInChildren<PopupService>(true))
					Configure(service);
		}

		// A popup service's popup list and its dim popup.
		public static void Configure(PopupService service)
		{
			JsonUtility.FromJsonOverwrite(Resources.Load<TextAsset>(Folder + "PopupServiceConfig").text, service);
			SceneTable.Set(service, "dimPopupPrefab", Resources.Load<GameObject>(DimPopup));
		}

		// Arrays a popup's code fills by index: their children, as many as the code reads. A popup
		// class not listed takes what its nearest listed base class takes.
		static readonly Dictionary<Type, Action<Component>> s_extras = new Dictionary<Type, Action<Component>>
		{
			{ typeof(TempCurrencyStorePopup), p => { Texts(p, "buttonRewardLabels", 6); Texts(p, "buttonPriceLabels", 6); ButtonObject(p, "checkSaleButton"); } },
			{ typeof(TempVowelStorePopup), p => Texts(p, "costLabels", 5) },
			{ typeof(MultiRewardPopup), p => Texts(p, "m_text", RewardKinds) },
			{ typeof(PurchaseSuccessfulPopup), PurchaseSuccessful },
			{ typeof(RewardChestPopup), p => { PurchaseSuccessful(p); RewardChest(p); } },
			{ typeof(CollectionPopup), Collection },
			{ typeof(WinPopup), WinMissions },
			{ typeof(WheelPopup), Wheel },
			{ typeof(WheelPopupFast), Wheel },
			{ typeof(DailyWheelPopup), DailyWheel },
			{ typeof(PushNotificationPopup), PushNotification },
			{ typeof(ExpandingStorePopup), ExpandingStore },
			{ typeof(LevelInfoPopup), LevelInfo },
			{ typeof(StarChestRewardPopup), StarChestReward },
			{ typeof(InboxPopup), Inbox },
			{ typeof(GuessALetterKeyboard), Bubbles.SetUpGuessKeyboard },
			{ typeof(SolveThePuzzleKeyboard), Bubbles.SetUpSolveKeyboard },
		};

		// The reward icons and the prize label, whose text id shows the amount it is given.
		static void PurchaseSuccessful(Component popup)
		{
			Children<Image>(popup, "boosters", 8);
			Children<Image>(popup, "bonusBoosters", 6);
			Label(popup, "prizeLabelUI", "PurchaseSuccessful - PrizeAmount");
		}

		// The reward chest: the confirm button (its image) and the coin reward (icon and amount)
		// that fade in when the chest is opened.
		static void RewardChest(Component popup)
		{
			GameObject confirm = new GameObject("confirmButton", typeof(RectTransform), typeof(Image), typeof(Button));
			confirm.transform.SetParent(popup.transform, false);
			SceneTable.Set(popup, "confirmButton", confirm.GetComponent<Button>());
			GameObject currency = Obj(popup.transform, "currencyReward");
			Part<Image>(currency.transform, "coinIcon");
			Part<Text>(currency.transform, "coinAmount");
			SceneTable.Set(popup, "currencyReward", currency);
		}

		static void Texts(Component popup, string field, int count)
		{
			Children<Text>(popup, field, count);
		}

		static T[] Children<T>(Component popup, string field, int count) where T : Component
		{
			T[] items = new T[count];
			for (int i = 0; i < count; i++)
			{
				GameObject child = new GameObject(field + i, typeof(RectTransform), typeof(T));
				child.transform.SetParent(popup.transform, false);
				items[i] = child.GetComponent<T>();
			}
			SceneTable.Set(popup, field, items);
			return items;
		}

		static GameObject Obj(Transform parent, string name)
		{
			GameObject child = new GameObject(name, typeof(RectTransform));
			child.transform.SetParent(parent, false);
			return child;
		}

		static T Part<T>(Transform parent, string name) where T : Component
		{
			return Obj(parent, name).AddComponent<T>();
		}

		// The collection popup: the treasure database asset, one page per world (each with its
		// title's localizer, given the world's name, and one item slot per treasure of its world)
		// laid side by side a screen's width apart on the snap carousel's panel, and its close
		// button.
		const float PageWidth = 1080f;

		static void Collection(Component popup)
		{
			TreasureHuntItemDatabase treasures = Resources.Load<TreasureHuntItemDatabase>("TreasureHuntItemDatabase");
			SceneTable.Set(popup, "m_itemDatabase", treasures);
			SceneTable.Set(popup, "closeButtons", new List<Button> { Part<Button>(popup.transform, "closeButtons0") });

			ScrollRectSnap_CS snap = Part<ScrollRectSnap_CS>(popup.transform, "scrollSnap");
			snap.panel = (RectTransform)Part<Image>(snap.transform, "panel").transform;
			snap.center = (RectTransform)Part<Image>(snap.transform, "center").transform;
			snap.eventTrigger = snap.panel.gameObject.AddComponent<UnityEngine.EventSystems.EventTrigger>();
			SceneTable.Set(snap, "leftButton", Part<Button>(snap.transform, "leftButton"));
			SceneTable.Set(snap, "rightButton", Part<Button>(snap.transform, "rightButton"));
			SceneTable.Set(popup, "scrollSnap", snap);

			int worlds = LocalLevelDatabase.instance.WorldCount();
			var pages = new List<CollectionPage>();
			snap.gridElements = new RectTransform[worlds];
			for (int w = 0; w < worlds; w++)
			{
				RectTransform element = (RectTransform)Part<Image>(snap.panel, "page" + (w + 1)).transform;
				element.anchoredPosition = new Vector2(w * PageWidth, 0f);
				snap.gridElements[w] = element;
				var page = new CollectionPage
				{
					title = LocalLevelDatabase.instance.GetWorldSettings(w).worldName,
					titleText = Part<Text>(element, "titleText"),
					itemImages = new List<Image>(),
					progressBar = Part<Image>(element, "progressBar"),
					progressText = Part<Text>(element, "progressText"),
					suitcaseImage = Part<Image>(element, "suitcaseImage"),
					collectButton = Part<Button>(element, "collectButton"),
					descritionText = Part<Text>(element, "descritionText"),
					heartSlot2 = Part<Image>(element, "heartSlot2"),
					heartSlot3 = Part<Image>(element, "heartSlot3"),
				};
				TextWithFieldLocalizer title = page.titleText.gameObject.AddComponent<TextWithFieldLocalizer>();
				title.fields[0] = page.title;
				title.id = "Collection_World_Title";
				page.suitcaseAnimator = page.suitcaseImage.gameObject.AddComponent<Animator>();
				page.completeGO = Obj(element, "completeGO");
				page.normalGO = Obj(element, "normalGO");
				for (int i = 0; i < treasures.GetTreasures(w).Length; i++)
					page.itemImages.Add(Part<Image>(element, "item" + (i + 1)));
				pages.Add(page);
			}
			SceneTable.Set(popup, "collectionPages", pages);
		}

		// The win popup's mission card template (copied into the mission tab), kept in an inactive
		// holder inside the popup, with its reward and icon art lists empty.
		static void WinMissions(Component popup)
		{
			GameObject templates = Obj(popup.transform, "templates");
			templates.SetActive(false);
			MissionDisplayObject card = Obj(templates.transform, "MissionDisplayObject").AddComponent<MissionDisplayObject>();
			SceneTable.Set(card, "m_rewardArtwork", new List<MissionDisplayObject.RewardArtwork>());
			SceneTable.Set(card, "m_missionIconArtwork", new List<MissionDisplayObject.MissionIconArtwork>());
			SceneTable.Set(popup, "m_missionSpawnPrefab", card);
		}

		// The in-game wheels: what Bubbles gives every wheel (booster list, wedge, spin ease, fly-to
		// image) and the spin button, which runs on its own animator.
		static void Wheel(Component popup)
		{
			Bubbles.SetUpWheel(popup);
			Button spin = Part<Button>(popup.transform, "spinButton");
			spin.gameObject.AddComponent<Animator>();
			SceneTable.Set(popup, "spinButton", spin);
		}

		// The daily gift wheel: its wedge list asset, the spin's ease, and the wedge each loaded
		// wedge copies, with a normal and a rainbow face, each with its label and one icon per
		// reward slot that DailyWheelWedge.SetBooster shows.
		static void DailyWheel(Component popup)
		{
			SceneTable.Set(popup, "m_dailyGiftWheelDatabase", Resources.Load<DailyWheelWedgeDatabase>(Folder + "DailyWheelWedgeDatabase"));
			((DailyWheelPopup)popup).curve = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);
			GameObject wedge = new GameObject("wheelWedge", typeof(RectTransform), typeof(Image));
			DailyWheelWedge faces = wedge.AddComponent<DailyWheelWedge>();
			faces.normalParent = Obj(wedge.transform, "normalParent");
			faces.rainbowParent = Obj(wedge.transform, "rainbowParent");
			faces.rainbowParent.SetActive(false);
			faces.normalText = Part<Text>(faces.normalParent.transform, "normalText");
			faces.rainbowText = Part<Text>(faces.rainbowParent.transform, "rainbowText");
			faces.boosters = new Image[DailyWedgeSlots];
			faces.rainbowBoosters = new Image[DailyWedgeSlots];
			for (int i = 0; i < DailyWedgeSlots; i++)
			{
				faces.boosters[i] = Part<Image>(faces.normalParent.transform, "booster" + i);
				faces.rainbowBoosters[i] = Part<Image>(faces.rainbowParent.transform, "booster" + i);
			}
			SceneTable.Set(popup, "m_wheelWedgePrefab", wedge);
			Animator transition = Part<Animator>(popup.transform, "m_transitionAnimator");
			transition.AddBehaviour(ScriptableObject.CreateInstance<SpinButtonsClip>(), "Spin=false");
			SceneTable.Set(popup, "m_transitionAnimator", transition);
		}

		// The daily wheel's transition clip: as "Spin" turns false it shows the spin button again, the
		// golden one while "Gold" is set.
		class SpinButtonsClip : StateMachineBehaviour
		{
			public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
			{
				bool gold = animator.GetBool("Gold");
				DailyWheelPopup popup = animator.GetComponentInParent<DailyWheelPopup>();
				SceneTable.Get<Button>(popup, "spinButtonGold").gameObject.SetActive(gold);
				SceneTable.Get<Button>(popup, "spinButton").gameObject.SetActive(!gold);
			}
		}

		const int DailyWedgeSlots = 8;

		// The push popup: the coin reward and the deeplink message each in a section of its own
		// (the popup hides the section it doesn't use), and the accept button's label.
		static void PushNotification(Component popup)
		{
			GameObject reward = Obj(popup.transform, "rewardSection");
			SceneTable.Set(popup, "rewardMessageLbl", Part<Text>(reward.transform, "rewardMessageLbl"));
			SceneTable.Set(popup, "coinsAmountLabel", Part<Text>(reward.transform, "coinsAmountLabel"));
			GameObject deeplink = Obj(popup.transform, "deeplinkSection");
			SceneTable.Set(popup, "deeplinkMessageLbl", Part<Text>(deeplink.transform, "deeplinkMessageLbl"));
			Button accept = Part<Button>(popup.transform, "acceptButton");
			Part<Text>(accept.transform, "label");
			SceneTable.Set(popup, "acceptButton", accept);
		}

		// The coin store: its store database asset, and the item prefab it copies once per pack,
		// with its flag animator, labels and buy button, one coin icon per pack size and the five
		// booster icons SetBooster shows.
		static void ExpandingStore(Component popup)
		{
			SceneTable.Set(popup, "storeData", Resources.Load<StoreDatabase>(Folder + "StoreDatabase"));
			GameObject item = new GameObject("storeItem", typeof(RectTransform), typeof(ExpandingStoreItem));
			ExpandingStoreItem store = item.GetComponent<ExpandingStoreItem>();
			SceneTable.Set(store, "flagging", Part<Animator>(item.transform, "flagging"));
			SceneTable.Set(store, "coinAmount", Part<Text>(item.transform, "coinAmount"));
			SceneTable.Set(store, "purchaseButton", Part<Button>(item.transform, "purchaseButton"));
			SceneTable.Set(store, "hardCurrencyCost", Part<Text>(item.transform, "hardCurrencyCost"));
			SceneTable.Set(store, "boosterItemQuantity", Part<Text>(item.transform, "boosterItemQuantity"));
			Image[] coins = new Image[CoinIcons];
			for (int i = 0; i < coins.Length; i++) coins[i] = Part<Image>(item.transform, "coinIcon" + i);
			SceneTable.Set(store, "coinIcons", coins);
			Image[] boosters = new Image[BoosterIcons];
			for (int i = 0; i < boosters.Length; i++) boosters[i] = Part<Image>(item.transform, "boosterItemImage" + i);
			SceneTable.Set(store, "boosterItemImages", boosters);
			SceneTable.Set(popup, "storeItem", store);
		}

		const int CoinIcons = 6;
		const int BoosterIcons = 5;

		// The pre-level popup's three stars and three treasure stars, each row under its parent, and
		// its booster toggles, one per pre-game booster: the selection toggle and its "on"
		// background, the owned count (its text inside the count badge) and the buy button with
		// its cost.
		static void LevelInfo(Component popup)
		{
			SceneTable.Set(popup, "starGameObjects", Stars(popup, "starParent", "star"));
			SceneTable.Set(popup, "treasureStarGameObjects", Stars(popup, "treasureParent", "treasureStar"));
			TrackedBoosterType[] types = { TrackedBoosterType.Pregame_MegaSpin, TrackedBoosterType.Pregame_PlusBubbles, TrackedBoosterType.Pregame_SpellCheck };
			BoosterButton[] buttons = new BoosterButton[types.Length];
			for (int i = 0; i < types.Length; i++)
			{
				BoosterButton button = Part<BoosterButton>(popup.transform, "boosterButton_" + types[i]);
				SceneTable.Set(button, "m_boosterType", types[i]);
				SceneTable.Set(button, "m_selectionButton", Part<Toggle>(button.transform, "m_selectionButton"));
				SceneTable.Set(button, "m_bkgOn", Obj(button.transform, "m_bkgOn"));
				GameObject quantity = Obj(button.transform, "m_quantityObj");
				SceneTable.Set(button, "m_quantityObj", quantity);
				SceneTable.Set(button, "m_quantityText", Part<Text>(quantity.transform, "m_quantityText"));
				Button purchase = Part<Button>(button.transform, "m_purchaseButton");
				SceneTable.Set(button, "m_purchaseButton", purchase);
				SceneTable.Set(button, "m_costText", Part<Text>(purchase.transform, "m_costText"));
				buttons[i] = button;
			}
			SceneTable.Set(popup, "m_boosterButtons", buttons);
			// Its close button is its cancel button, the one the map listens to.
			Button cancel = Part<Button>(popup.transform, "cancelButton");
			SceneTable.Set(popup, "cancelButton", cancel);
			SceneTable.Set(popup, "closeButton", cancel);
		}

		static GameObject[] Stars(Component popup, string parentField, string name)
		{
			GameObject parent = Obj(popup.transform, parentField);
			SceneTable.Set(popup, parentField, parent);
			GameObject[] stars = new GameObject[3];
			for (int i = 0; i < stars.Length; i++) stars[i] = Obj(parent.transform, name + (i + 1));
			return stars;
		}

		// The star chest popup: one icon per reward kind on each side (the six that SetRewards
		// indexes), the coin reward with its icon and amount, and the close button with its image
		// and label, both of which fade in when the chest is tapped.
		static void StarChestReward(Component popup)
		{
			Children<Image>(popup, "m_boosterLeft", RewardIcons);
			Children<Image>(popup, "m_boosterRight", RewardIcons);
			Label(popup, "m_coinPrizeLabelUi", "Star Chest Popup - Coin Prize");
			Label(popup, "m_leftPrizeLabelUi", "Star Chest Popup - Booster Prize");
			Label(popup, "m_rightPrizeLabelUi", "Star Chest Popup - Booster Prize");
			GameObject currency = Obj(popup.transform, "m_currencyReward");
			Part<Image>(currency.transform, "coinIcon");
			Part<Text>(currency.transform, "coinAmount");
			SceneTable.Set(popup, "m_currencyReward", currency);
			Button close = Part<Button>(popup.transform, "closeButton");
			close.gameObject.AddComponent<Image>();
			Part<Text>(close.transform, "label");
			SceneTable.Set(popup, "closeButton", close);
		}

		const int RewardIcons = 6;

		// One text row per kind of reward (GenericRewardType but NONE) that a multi-reward popup lists.
		const int RewardKinds = 10;

		// The inbox: the row prefabs it copies for a friend's life and a friend's request, each with
		// the friend's picture, the selection toggle with its "on" mark, the exit animator and the
		// message that names the friend.
		static void Inbox(Component popup)
		{
			SceneTable.Set(popup, "m_giftMessagePrefab", InboxItem<GiftInboxPopupItem>("Inbox Popup - Gift"));
			SceneTable.Set(popup, "m_requestMessagePrefab", InboxItem<GiftRequestInboxPopupItem>("Inbox Popup - Request"));
		}

		static T InboxItem<T>(string messageId) where T : InboxPopupItem
		{
			GameObject item = new GameObject(typeof(T).Name, typeof(RectTransform), typeof(Animator), typeof(T));
			T row = item.GetComponent<T>();
			SceneTable.Set(row, "m_animator", item.GetComponent<Animator>());
			SceneTable.Set(row, "m_rawImage", Part<RawImage>(item.transform, "m_rawImage"));
			Toggle toggle = Part<Toggle>(item.transform, "m_toggle");
			SceneTable.Set(row, "m_toggle", toggle);
			GameObject selected = Obj(toggle.transform, "m_toggleSelectedObj");
			selected.SetActive(false);
			SceneTable.Set(row, "m_toggleSelectedObj", selected);
			Label(row, "m_messageLocalizer", messageId);
			return row;
		}

		// A text localizer field with the text id the prefab gives it.
		static void Label(Component owner, string field, string id)
		{
			GameObject child = new GameObject(field, typeof(RectTransform), typeof(Text), typeof(TextWithFieldLocalizer));
			child.transform.SetParent(owner.transform, false);
			TextWithFieldLocalizer label = child.GetComponent<TextWithFieldLocalizer>();
			label.id = id;
			SceneTable.Set(owner, field, label);
		}

		static void ButtonObject(Component popup, string field)
		{
			GameObject child = new GameObject(field, typeof(RectTransform), typeof(Image), typeof(Button));
			child.transform.SetParent(popup.transform, false);
			SceneTable.Set(popup, field, child);
		}

		public static GameObject Popup(string name, Type type)
		{
			GameObject go = new GameObject(name, typeof(RectTransform), typeof(Animator), typeof(CanvasGroup), type);
			Animator animator = go.GetComponent<Animator>();
			animator.AddBehaviour(ScriptableObject.CreateInstance<AnimatorPopupIntro>(), IsOn + "=true");
			animator.AddBehaviour(ScriptableObject.CreateInstance<AnimatorPopupOutro>(), IsOn + "=false");
			Component popup = go.GetComponent(type);
			SceneTable.Set(popup, "animator", animator);
			SceneTable.Set(popup, "isOnParameter", IsOn);
			SceneTable.Set(popup, "canvasGroup", go.GetComponent<CanvasGroup>());
			Action<Component> extra;
			for (Type t = type; t != null; t = t.BaseType)
				if (s_extras.TryGetValue(t, out extra)) { extra(popup); break; }
			Fields(popup);
			return go;
		}

		// What a prefab file gives the popup's serialized fields beyond the wiring: popups inside it
		// are popups too, text localizers sit on the Text they fill, animator parameter names are
		// set, and lists and arrays are empty rather than null.
		static void Fields(Component popup)
		{
			for (Type t = popup.GetType(); t != typeof(MonoBehaviour); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					bool serialized = f.IsPublic ? !f.IsNotSerialized : f.IsDefined(typeof(SerializeField), false);
					if (!serialized || f.GetValue(popup) != null) continue;
					if (typeof(AnimatorPopup).IsAssignableFrom(f.FieldType) && !f.FieldType.IsAbstract)
					{
						GameObject child = Popup(f.Name, f.FieldType);
						child.transform.SetParent(popup.transform, false);
						f.SetValue(popup, child.GetComponent(f.FieldType));
					}
					else if (f.FieldType == typeof(string) && f.Name.EndsWith("Parameter", StringComparison.Ordinal))
						f.SetValue(popup, char.ToUpperInvariant(f.Name[0]) + f.Name.Substring(1, f.Name.Length - "Parameter".Length - 1));
					else if (f.FieldType == typeof(TextWithFieldLocalizer) || f.FieldType == typeof(UITextLocalizer))
					{
						GameObject child = new GameObject(f.Name, typeof(RectTransform), typeof(Text), f.FieldType);
						child.transform.SetParent(popup.transform, false);
						f.SetValue(popup, child.GetComponent(f.FieldType));
					}
					else if (f.FieldType.IsArray)
						f.SetValue(popup, Array.CreateInstance(f.FieldType.GetElementType(), 0));
					else if (f.FieldType.IsGenericType && f.FieldType.GetGenericTypeDefinition() == typeof(List<>))
						f.SetValue(popup, Activator.CreateInstance(f.FieldType));
				}
		}

		// Resources/PopupService: the NewPopupService with its popup list (the PopupSettings asset
		// mirrors its fields), its scrim and its loading indicator.
		static GameObject NewService()
		{
			GameObject go = new GameObject("PopupService", typeof(NewPopupService));
			NewPopupService service = go.GetComponent<NewPopupService>();
			PopupSettings settings = Resources.Load<PopupSettings>(Folder + "PopupSettings");
			SceneTable.Set(service, "m_popupConfigs", new List<QuameVio.Popups.PopupConfig>(settings.m_popupConfigs));
			SceneTable.Set(service, "m_dimPopupPrefab", Resources.Load<GameObject>(DimPopup));
			SceneTable.Set(service, "m_loadingIndicatorObject", new GameObject("LoadingIndicator", typeof(Animator)));
			return go;
		}
	}
}
