// The Gameplay scene's inspector values beyond what the wiring sets: the main camera the shooter aims
// through, the game prefab's shooter and HUD (Bubbles.cs), the level manager's level database, the
// tutorial (its overlay popups and its list of level tutorials) and the popup services' configs. The
// level played is the one GameInitializer reads from the level configuration
// (BaseGameInitializer.levelIndexKey), level 1 when none was set.
using System.Collections.Generic;
using QuameVio.BubbleShooter;
using QuameVio.ZallaVan;
using UnityEngine;
using UnityEngine.UI;

namespace Player
{
	public static class GameplayScene
	{
		public static void Setup(GameObject[] roots)
		{
			GameObject camera = new GameObject("Main Camera", typeof(Camera));
			camera.tag = "MainCamera";
			camera.transform.position = new Vector3(0f, 0f, -10f);
			camera.GetComponent<Camera>().orthographicSize = Bubbles.CameraSize;

			GameInitializer initializer = roots[1].GetComponent<GameInitializer>();
			SceneTable.Get<LevelManager>(initializer, "levelManager").localLevelDatabase = LocalLevelDatabase.instance;
			SceneTable.Set(initializer, "treasureItemDatabase", Resources.Load<TreasureHuntItemDatabase>("TreasureHuntItemDatabase"));

			SetUpTutorial(initializer, SceneTable.Get<Tutorial>(initializer, "tutorial"));

			Bubbles.SetUpGames(initializer);

			Popups.Configure(roots);
			Background();
		}

		// The world's background and music (BackgroundSetup, an object of the map and of a level):
		// the level database it asks; the wiring gives the mesh it puts the background on.
		public static void Background()
		{
			new GameObject("BackgroundSetup", typeof(BackgroundSetup)).GetComponent<BackgroundSetup>().m_levelDatabase = LocalLevelDatabase.instance;
		}

		// ---------- the tutorial ----------
		const string TutorialFolder = "Tutorial/";
		const string IsOn = "IsOn";

		// The Tutorial object's overlays, each a popup on its own animator (the wiring leaves the
		// animator on a child and finds one popup for all three AnimatorPopup fields): the dim scrim
		// (an Image, scrimSolid sets its raycastTarget), the tooltip (its localizer on the Text it
		// fills, its button), the arrow, the aiming hand and the three-panel popup with its content
		// attachment. The initializer's connecting popup, which the wiring took from these, is a
		// popup of its own. Then the level tutorials, the same in both cohorts' lists.
		static void SetUpTutorial(GameInitializer initializer, Tutorial tutorial)
		{
			var wired = new HashSet<GameObject>();
			foreach (string field in new[] { "dim", "tutorialTooltip", "tutorialArrow", "aimingAnimation", "threePanelPopup" })
			{
				Component c = SceneTable.Get<Component>(tutorial, field);
				if (c != null && c.transform.parent == tutorial.transform) wired.Add(c.gameObject);
			}
			AnimatorPopup connecting = SceneTable.Get<AnimatorPopup>(initializer, "connectingPopup");
			if (connecting == null || wired.Contains(connecting.gameObject))
				SceneTable.Set(initializer, "connectingPopup", Overlay<AnimatorPopup>(initializer.transform, "connectingPopup"));
			foreach (GameObject go in wired) Object.DestroyImmediate(go);

			tutorial.dim = Overlay<AnimatorPopup>(tutorial.transform, "dim");
			tutorial.dim.gameObject.AddComponent<Image>();

			TutorialTooltipPopup tooltip = Overlay<TutorialTooltipPopup>(tutorial.transform, "tutorialTooltip");
			tooltip.gameObject.AddComponent<Image>();
			GameObject label = new GameObject("localizer", typeof(RectTransform), typeof(Text), typeof(ZallaVanLocalizer));
			label.transform.SetParent(tooltip.transform, false);
			SceneTable.Set(tooltip, "localizer", label.GetComponent<ZallaVanLocalizer>());
			GameObject buttonObject = new GameObject("buttonObject", typeof(RectTransform));
			buttonObject.transform.SetParent(tooltip.transform, false);
			SceneTable.Set(tooltip, "buttonObject", buttonObject);
			GameObject close = new GameObject("closeButton", typeof(RectTransform), typeof(Image), typeof(Button));
			close.transform.SetParent(buttonObject.transform, false);
			SceneTable.Set(tooltip, "closeButton", close.GetComponent<Button>());
			tutorial.tutorialTooltip = tooltip;

			tutorial.tutorialArrow = Overlay<AnimatorPopup>(tutorial.transform, "tutorialArrow");
			tutorial.tutorialArrow.gameObject.AddComponent<Image>();
			tutorial.aimingAnimation = Overlay<AnimatorPopup>(tutorial.transform, "aimingAnimation");
			tutorial.aimingAnimation.gameObject.AddComponent<Image>();

			ThreePanelTutorialPopup threePanel = Overlay<ThreePanelTutorialPopup>(tutorial.transform, "threePanelPopup");
			threePanel.gameObject.AddComponent<Image>();
			GameObject attachment = new GameObject("contentAttachment", typeof(RectTransform));
			attachment.transform.SetParent(threePanel.transform, false);
			threePanel.contentAttachment = attachment.transform;
			GameObject panelClose = new GameObject("closeButton", typeof(RectTransform), typeof(Image), typeof(Button));
			panelClose.transform.SetParent(threePanel.transform, false);
			SceneTable.Set(threePanel, "closeButton", panelClose.GetComponent<Button>());
			tutorial.threePanelPopup = threePanel;

			RegisterTutorials();
			SceneTable.Set(tutorial, "tutorialList", TutorialList(s_levelTutorials));
			SceneTable.Set(tutorial, "tutorialListA", TutorialList(s_levelTutorialsA));
		}

		static LevelTutorialPair[] TutorialList(SortedDictionary<int, string> levels)
		{
			var list = new List<LevelTutorialPair>();
			foreach (KeyValuePair<int, string> kv in levels)
			{
				BaseTutorialController prefab = Resources.Load<GameObject>(TutorialFolder + kv.Value).GetComponent<BaseTutorialController>();
				// No three-panel content but TutorialLevel4's: the wiring's empty template would
				// open it, and only that lesson shows the popup.
				if (!(prefab is TutorialLevel4)) prefab.threePanelContentPrefab = null;
				list.Add(new LevelTutorialPair { level = kv.Key, tutorialPrefab = prefab });
			}
			return list.ToArray();
		}

		// A popup as the popup prefabs are made (Popups.cs): the class on an object with the
		// Animator whose "IsOn" bool enters the states AnimatorPopupIntro/Outro watch, and the
		// CanvasGroup it blocks input with.
		static T Overlay<T>(Transform parent, string name) where T : AnimatorPopup
		{
			GameObject go = new GameObject(name, typeof(RectTransform), typeof(Animator), typeof(CanvasGroup));
			go.transform.SetParent(parent, false);
			Animator animator = go.GetComponent<Animator>();
			animator.AddBehaviour(ScriptableObject.CreateInstance<AnimatorPopupIntro>(), IsOn + "=true");
			animator.AddBehaviour(ScriptableObject.CreateInstance<AnimatorPopupOutro>(), IsOn + "=false");
			T popup = go.AddComponent<T>();
			SceneTable.Set(popup, "animator", animator);
			SceneTable.Set(popup, "isOnParameter", IsOn);
			SceneTable.Set(popup, "canvasGroup", go.GetComponent<CanvasGroup>());
			return popup;
		}

		// Which tutorial prefab each level runs (the level, counted from 1, as LevelTutorialPair.level).
		static readonly SortedDictionary<int, string> s_levelTutorials = new SortedDictionary<int, string>
		{
			{ 1, "TutorialLevel1" },
			{ 2, "TutorialLevel2" },
			{ 3, "TutorialLevel3" },
			{ 4, "TutorialLevel4" },
			{ 5, "TutorialLevel5" },
			{ 6, "TutorialLevel6" },
			{ 7, "TutorialLevel7" },
			{ 8, "TutorialLevel8" },
			{ 15, "TutorialLevel15" },
		};

		// The tutorial test's cohort A (TUTORIAL_COHORT "A"): the same levels, with the other take
		// on four lessons where the code names no level: the half-full spin meter (level 4, the
		// spin meter's lesson), the super button copy (level 6, the spin lesson), the vowel button
		// copy (level 7, where the HUD first shows the vowel button) and the solve button copy
		// (level 8, the solve lesson).
		static readonly SortedDictionary<int, string> s_levelTutorialsA = new SortedDictionary<int, string>
		{
			{ 1, "TutorialLevel1" },
			{ 2, "TutorialLevel2" },
			{ 3, "TutorialLevel3" },
			{ 4, "TutorialLevelConditionalWheel" },
			{ 5, "TutorialLevel5" },
			{ 6, "TutorialLevelMegaSpin" },
			{ 7, "TutorialLevelBuyVowel" },
			{ 8, "TutorialLevelScaledSolve" },
			{ 15, "TutorialLevel15" },
		};

		// The tutorial prefabs: each controller with its tooltip texts (Localization.csv keys), the
		// hint it shows over the dim and where its arrow points (canvas units from the screen's
		// centre, the Player's 1080x1920 screen: the launcher below, the board above). The vowel
		// button stays locked, as the HUD keeps it before level 6.
		static void RegisterTutorials()
		{
			if (Resources.Load<GameObject>(TutorialFolder + "TapToThrowHint") != null) return;
			EngineHost.RegisterPrefab(TutorialFolder + "TapToThrowHint", () => Hint("TapToThrowHint"));
			EngineHost.RegisterPrefab(TutorialFolder + "MatchThreeHint", () => Hint("MatchThreeHint"));
			EngineHost.RegisterPrefab(TutorialFolder + "WallBounceHint", () => Hint("WallBounceHint"));
			EngineHost.RegisterPrefab(TutorialFolder + "BankShotHint", () => Hint("BankShotHint"));
			EngineHost.RegisterPrefab(TutorialFolder + "TutorialLevel1", () =>
			{
				TutorialLevel1 t = Controller<TutorialLevel1>("TutorialLevel1");
				t.speechBubbleText1 = "Tutorial_Level1_TapToThrow";
				t.prefab1 = HintTransform("TapToThrowHint");
				t.speechBubbleText2 = "Tutorial_Level1_MatchThree";
				t.prefab2 = HintTransform("MatchThreeHint");
				t.arrowPosition = new Vector2(70f, 365f);
				return t.gameObject;
			});
			EngineHost.RegisterPrefab(TutorialFolder + "TutorialLevel2", () =>
			{
				TutorialLevel2 t = Controller<TutorialLevel2>("TutorialLevel2");
				t.speechBubbleText1 = "Tutorial_Level2_WallBounce";
				t.prefab1 = HintTransform("WallBounceHint");
				return t.gameObject;
			});
			EngineHost.RegisterPrefab(TutorialFolder + "TutorialLevel3", () =>
			{
				TutorialLevel3 t = Controller<TutorialLevel3>("TutorialLevel3");
				t.speechBubbleText1 = "Tutorial_Level3_BankShot";
				t.prefab1 = HintTransform("BankShotHint");
				t.arrowPos = new Vector2(-470f, 200f);
				return t.gameObject;
			});
			EngineHost.RegisterPrefab(TutorialFolder + "SpinMeterPanels", () => Hint("SpinMeterPanels"));
			EngineHost.RegisterPrefab(TutorialFolder + "SwapHint", () => Hint("SwapHint"));
			EngineHost.RegisterPrefab(TutorialFolder + "FakeBubbleLauncherFTUE", FakeLauncher);
			EngineHost.RegisterPrefab(TutorialFolder + "TutorialLevel4", () =>
			{
				TutorialLevel4 t = Controller<TutorialLevel4>("TutorialLevel4");
				t.threePanelContentPrefab = Resources.Load<GameObject>(TutorialFolder + "SpinMeterPanels");
				return t.gameObject;
			});
			EngineHost.RegisterPrefab(TutorialFolder + "TutorialLevel5", () =>
			{
				TutorialLevel5 t = Controller<TutorialLevel5>("TutorialLevel5");
				t.speechBubbleText1 = "Tutorial_Level5_Swap";
				t.prefab1 = HintTransform("SwapHint");
				t.fakeLauncherPrefab = Resources.Load<GameObject>(TutorialFolder + "FakeBubbleLauncherFTUE").GetComponent<FakeBubbleLauncherFTUE>();
				return t.gameObject;
			});
			EngineHost.RegisterPrefab(TutorialFolder + "TutorialLevel6", () =>
			{
				TutorialLevel6 t = Controller<TutorialLevel6>("TutorialLevel6");
				t.speechBubbleText1 = "Tutorial_Level6_Spin";
				return t.gameObject;
			});
			EngineHost.RegisterPrefab(TutorialFolder + "TutorialLevel7", () =>
			{
				TutorialLevel7 t = Controller<TutorialLevel7>("TutorialLevel7");
				t.disableVowelPurchase = false;
				t.speechBubbleText1 = "Tutorial_Level7_Vowel";
				return t.gameObject;
			});
			EngineHost.RegisterPrefab(TutorialFolder + "TutorialLevel8", () =>
			{
				TutorialLevel8 t = Controller<TutorialLevel8>("TutorialLevel8");
				t.disableVowelPurchase = false;
				SceneTable.Set(t, "m_speechBubbleText1", "Tutorial_Level8_Solve");
				return t.gameObject;
			});
			EngineHost.RegisterPrefab(TutorialFolder + "TutorialLevel15", () =>
			{
				TutorialLevel15 t = Controller<TutorialLevel15>("TutorialLevel15");
				t.disableVowelPurchase = false;
				t.speechBubbleText1 = "Tutorial_Level15_Spin";
				return t.gameObject;
			});
			EngineHost.RegisterPrefab(TutorialFolder + "TutorialLevelConditionalWheel", () =>
			{
				TutorialLevelConditionalWheel t = Controller<TutorialLevelConditionalWheel>("TutorialLevelConditionalWheel");
				t.speechBubbleTextHalfFull = "Tutorial_SpinMeter_HalfFull";
				t.speechBubbleText2 = "Tutorial_SpinMeter_Throw";
				t.arrowPos = new Vector2(0f, -20f);
				t.fakeLauncherPrefab = Resources.Load<GameObject>(TutorialFolder + "FakeBubbleLauncherFTUE").GetComponent<FakeBubbleLauncherFTUE>();
				return t.gameObject;
			});
			EngineHost.RegisterPrefab(TutorialFolder + "TutorialLevelMegaSpin", () =>
			{
				TutorialLevelMegaSpin t = Controller<TutorialLevelMegaSpin>("TutorialLevelMegaSpin");
				t.speechBubbleTextHalfFull = "Tutorial_MegaSpin";
				t.arrowPosition = new Vector2(-365f, 75f);
				return t.gameObject;
			});
			EngineHost.RegisterPrefab(TutorialFolder + "TutorialLevelBuyVowel", () =>
			{
				TutorialLevelBuyVowel t = Controller<TutorialLevelBuyVowel>("TutorialLevelBuyVowel");
				t.disableVowelPurchase = false;
				t.speechBubbleText1 = "Tutorial_Level7_Vowel";
				t.arrowPosition1 = new Vector2(350f, 100f);
				return t.gameObject;
			});
			EngineHost.RegisterPrefab(TutorialFolder + "TutorialLevelScaledSolve", () =>
			{
				TutorialLevelScaledSolve t = Controller<TutorialLevelScaledSolve>("TutorialLevelScaledSolve");
				t.disableVowelPurchase = false;
				t.speechBubbleTextHalfFull = "Tutorial_ScaledSolve";
				t.arrowPosition = new Vector2(-350f, 100f);
				return t.gameObject;
			});
		}

		// The copy of the launcher the swap lessons show over the dim: its counter, the button over
		// it that takes the tap, the two bubbles' images, the swap arrow and animation.
		static GameObject FakeLauncher()
		{
			GameObject go = new GameObject("FakeBubbleLauncherFTUE", typeof(RectTransform), typeof(FakeBubbleLauncherFTUE));
			FakeBubbleLauncherFTUE fake = go.GetComponent<FakeBubbleLauncherFTUE>();
			fake.blockerButton = new GameObject("blockerButton", typeof(RectTransform), typeof(Image), typeof(Button)).GetComponent<Button>();
			fake.blockerButton.transform.SetParent(go.transform, false);
			fake.swapAnimator = new GameObject("swapAnimator", typeof(Animator)).GetComponent<Animator>();
			fake.swapAnimator.transform.SetParent(go.transform, false);
			return go;
		}

		static T Controller<T>(string name) where T : BaseTutorialController
		{
			T t = new GameObject(name, typeof(T)).GetComponent<T>();
			t.disableVowelPurchase = true;
			return t;
		}

		static GameObject Hint(string name)
		{
			return new GameObject(name, typeof(RectTransform), typeof(Image));
		}

		static Transform HintTransform(string name)
		{
			return Resources.Load<GameObject>(TutorialFolder + name).transform;
		}
	}
}
