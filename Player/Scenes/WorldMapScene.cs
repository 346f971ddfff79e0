// The WorldMap scene's inspector values beyond what the wiring sets.
using System;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using QuameVio.Frameworks.Localization;
using QuameVio.Minimap;
using QuameVio.ZallaVan;

namespace Player
{
	public static class WorldMapScene
	{
		public static void Setup(GameObject[] roots)
		{
			WorldMapInitializer init = null;
			foreach (GameObject root in roots)
				if (init == null) init = root.GetComponent<WorldMapInitializer>();

			LocalLevelDatabase levels = LocalLevelDatabase.instance;
			TreasureHuntItemDatabase treasures = Resources.Load<TreasureHuntItemDatabase>("TreasureHuntItemDatabase");

			// The map: its databases, and the scroll content that holds one button per level.
			WorldMap2 map = SceneTable.Get<WorldMap2>(init, "worldmap");
			SceneTable.Set(map, "localLevelDatabase", levels);
			SceneTable.Set(map, "treasureHuntItemDatabase", treasures);
			map.scrollArea.SetParent(map.scrollRect.transform, false);
			map.scrollRect.content = map.scrollArea;
			float spacing = LevelManager.mapHeight / (float)LevelManager.levelCap;
			for (int i = 0; i < levels.levelCount; i++)
				LevelButton(map.scrollArea, i, spacing);

			// The scene's controller is the map hub, a MapController subclass, on its own object
			// (wired with its HUD after this setup). The map and the HUD are the two canvas groups
			// it locks while popups show.
			UnityEngine.Object.DestroyImmediate(SceneTable.Get<MapController>(init, "mapController").gameObject);
			GameObject hud = new GameObject("WorldMapController", typeof(RectTransform));
			WorldMapController controller = hud.AddComponent<WorldMapController>();
			SceneTable.Set(init, "mapController", controller);
			SceneTable.Set(controller, "localLevelDatabase", levels);
			SceneTable.Set(controller, "treasureItemDatabase", treasures);
			SceneTable.Set(controller, "mapCanvasGroup", map.gameObject.AddComponent<CanvasGroup>());
			SceneTable.Set(controller, "hudCanvasGroup", hud.AddComponent<CanvasGroup>());

			// The lives display and its count label.
			LifeHud lifeHud = Child(hud.transform, "lifeHud").AddComponent<LifeHud>();
			SceneTable.Set(lifeHud, "lifeCountTextList", new[] { Child(lifeHud.transform, "lifeCount").AddComponent<Text>() });
			SceneTable.Set(controller, "lifeHud", lifeHud);

			// The invite-friends button's label (a localizer on a Text).
			GameObject invite = Child(hud.transform, "inviteFriendsText");
			invite.AddComponent<Text>();
			SceneTable.Set(controller, "m_inviteFriendsText", invite.AddComponent<TextWithFieldLocalizer>());

			// The in-app-message sale button (it hides itself unless a sale is on).
			GameObject sale = Child(hud.transform, "iamSaleButton");
			sale.AddComponent<Button>();
			sale.AddComponent<IamSaleButton>();

			SceneTable.Set(controller, "m_eventTabController", EventTab());
			SceneTable.Set(controller, "m_starCollectionIcon", StarChest(hud.transform));

			// The cruise event's button (its view model on the HUD) and beside it the model that keeps
			// the event's state in the scene's save.
			MinimapMetaViewModel minimapMeta = Child(hud.transform, "m_minimapMetaViewModel").AddComponent<MinimapMetaViewModel>();
			SceneTable.Set(controller, "m_minimapMetaViewModel", minimapMeta);
			MinimapMetaModel minimapMetaModel = minimapMeta.gameObject.AddComponent<MinimapMetaModel>();
			SceneTable.Set(minimapMetaModel, "m_viewModel", minimapMeta);
			SceneTable.Set(minimapMetaModel, "m_saveService", SceneTable.Get<SaveService>(init, "saveService"));

			// The connecting overlay shown while the gifts and friends are fetched: a popup of its
			// own on the HUD, run by its animator's IsOn bool.
			GameObject connecting = Popups.Popup("connectingPopup", typeof(QuameVio.BubbleShooter.AnimatorPopup));
			connecting.transform.SetParent(hud.transform, false);
			SceneTable.Set(controller, "connectingPopup", connecting.GetComponent<QuameVio.BubbleShooter.AnimatorPopup>());

			Popups.Configure(SceneTable.Get<QuameVio.BubbleShooter.PopupService>(init, "popupService"));
			GameplayScene.Background();
		}

		// The event tab (events and missions panel), an object of its own in the scene: one tab
		// slot, no banner art, and the entry templates (kept under an inactive holder, as the
		// panel's prefabs) with their art lists empty.
		static ButtonEventController EventTab()
		{
			GameObject go = new GameObject("EventTab", typeof(RectTransform));
			ButtonEventController tab = go.AddComponent<ButtonEventController>();
			SceneTable.Set(tab, "m_tabArtwork", new[] { Child(go.transform, "tabArtwork").AddComponent<Image>() });
			SceneTable.Set(tab, "m_tabTimer", new[] { Child(go.transform, "tabTimer").AddComponent<Text>() });
			EmptyList(tab, "m_bkgImageList");

			ButtonEventPopupController panel = Child(go.transform, "m_popupController").AddComponent<ButtonEventPopupController>();
			SceneTable.Set(tab, "m_popupController", panel);
			GameObject templates = Child(go.transform, "templates");
			templates.SetActive(false);
			EventDisplayObject eventEntry = Child(templates.transform, "EventDisplayObject").AddComponent<EventDisplayObject>();
			EmptyList(eventEntry, "m_bkgImageList");
			SceneTable.Set(panel, "m_eventPrefab", eventEntry);
			SceneTable.Set(panel, "m_missionPrefab", MissionEntry(templates.transform, "MissionDisplayObject"));
			SceneTable.Set(panel, "m_missionCompletePrefab", MissionEntry(templates.transform, "MissionCompleteDisplayObject"));
			return tab;
		}

		// The star chest: the HUD meter with its chest, the star burst it copies on the level node (its
		// three stars, each with the clip whose animation event starts that star's flight) and the
		// flying star it copies, both kept under an inactive holder as the icon's prefabs; and the
		// scene's reward system with its reward database asset.
		internal static StarChestHudIcon StarChest(Transform hud)
		{
			StarChestHudIcon icon = Child(hud, "starChestHudIcon").AddComponent<StarChestHudIcon>();
			SceneTable.Set(icon, "m_chestOpenTime", ChestOpenTime);
			GameObject templates = Child(icon.transform, "templates");
			templates.SetActive(false);
			StarAnimationParent burst = Child(templates.transform, "StarAnimationParent").AddComponent<StarAnimationParent>();
			burst.star1 = Star(burst.transform, "star1");
			burst.star2 = Star(burst.transform, "star2");
			burst.star3 = Star(burst.transform, "star3");
			SceneTable.Set(icon, "m_starAnimationParent", burst);
			GameObject flyingStar = Child(templates.transform, "flyingStar");
			flyingStar.AddComponent<Image>();
			SceneTable.Set(icon, "m_starCollectionObject", flyingStar);

			StarChestRewardSystem rewards = new GameObject("StarChestRewardSystem").AddComponent<StarChestRewardSystem>();
			rewards.database = Resources.Load<StarChestRewardDatabase>("StarChestRewardDatabase");
			return icon;
		}

		const float ChestOpenTime = 0.5f;

		static Animator Star(Transform parent, string name)
		{
			GameObject star = Child(parent, name);
			star.AddComponent<Image>();
			Animator animator = star.AddComponent<Animator>();
			animator.AddBehaviour(ScriptableObject.CreateInstance<StarFlightEvent>(), animator.defaultState);
			return animator;
		}

		// The star clip's animation event: once the star shows (its animator enters its clip), its
		// flight to the meter starts.
		class StarFlightEvent : StateMachineBehaviour
		{
			public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
			{
				StarAnimationParent burst = animator.GetComponentInParent<StarAnimationParent>();
				burst.OnStartFlyTo(animator == burst.star1 ? 1 : animator == burst.star2 ? 2 : 3);
			}
		}

		static MissionDisplayObject MissionEntry(Transform parent, string name)
		{
			MissionDisplayObject entry = Child(parent, name).AddComponent<MissionDisplayObject>();
			EmptyList(entry, "m_rewardArtwork");
			EmptyList(entry, "m_missionIconArtwork");
			return entry;
		}

		// A level node as the map's button prefab lays it out: the icons for each mode (off until
		// the button's state shows one), the number label inside the level text object (hidden
		// while locked), three stars, the active-level glow (off until PlayActive) and animators,
		// the unlock particle, and the friend's avatar place.
		static void LevelButton(Transform parent, int levelIndex, float spacing)
		{
			GameObject go = Child(parent, "Level" + (levelIndex + 1));
			go.transform.localPosition = new Vector3(0f, (levelIndex + 0.5f) * spacing, 0f);
			MapLevelButton button = go.AddComponent<MapLevelButton>();

			foreach (string icon in new[] { "regularUnlockedIcon", "regularLockedIcon", "treasureHuntUnlockedIcon", "treasureHuntLockedIcon",
				"treasureHuntCollectedIcon", "treasureHuntVanna", "hardLevelUnlockedIcon", "hardLevelLockedIcon", "hardLevelCompletedIcon" })
			{
				GameObject iconObject = Child(go.transform, icon);
				iconObject.AddComponent<Image>();
				iconObject.SetActive(false);
				SceneTable.Set(button, icon, iconObject);
			}

			GameObject textObject = Child(go.transform, "levelText");
			SceneTable.Set(button, "m_levelTextObject", textObject);
			SceneTable.Set(button, "levelLabel", Child(textObject.transform, "label").AddComponent<Text>());

			GameObject[] stars = new GameObject[3];
			for (int s = 0; s < stars.Length; s++)
			{
				stars[s] = Child(go.transform, "star" + (s + 1));
				stars[s].AddComponent<Image>();
				stars[s].SetActive(false);
			}
			SceneTable.Set(button, "stars", stars);

			GameObject glow = Child(go.transform, "wedgeGlow");
			glow.SetActive(false);
			SceneTable.Set(button, "m_wedgeGlow", glow);
			button.activeLevelAnimator = Child(go.transform, "activeLevelAnimator").AddComponent<Animator>();
			button.activeLevelAnimator2 = Child(go.transform, "activeLevelAnimator2").AddComponent<Animator>();
			button.unlockParticle = Child(go.transform, "unlockParticle");
			button.unlockParticle.AddComponent<Animator>();
			button.unlockParticle.SetActive(false);

			GameObject placement = Child(go.transform, "playerAvatarPlacement");
			button.playerAvatarPlacement = placement.transform;
			SceneTable.Set(button, "playerAvatar", Child(placement.transform, "playerAvatar").AddComponent<RawImage>());
			SceneTable.Set(button, "playerButton", Child(placement.transform, "playerButton").AddComponent<Button>());
			SceneTable.Set(button, "m_heartToggle", Child(placement.transform, "heartToggle").AddComponent<Toggle>());
			placement.SetActive(false);

			GameObject cat = Child(go.transform, "catIcon");
			SceneTable.Set(button, "m_catIcon", cat);
			cat.SetActive(false);

			button.levelIndex = levelIndex;
		}

		// A serialized list field as the inspector leaves it when nothing is added: empty.
		static void EmptyList(Component target, string field)
		{
			FieldInfo f = target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
			f.SetValue(target, Activator.CreateInstance(f.FieldType));
		}

		static GameObject Child(Transform parent, string name)
		{
			GameObject go = new GameObject(name, typeof(RectTransform));
			go.transform.SetParent(parent, false);
			return go;
		}
	}
}
